using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Core.Ads;
using Core.Audio;
using Core.Utils;
using Core.XP;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class AdsTests
    {
        // A player who has played the tutorial launches the game.
        private static World StartPastTutorial()
        {
            World world = new World();
            world.Start();
            // The flag is written after the first Start, so the Restart that follows is the launch
            // that sees the tutorial as played.
            SaveDataManager.SetBool("tutorial_played", true);
            world.Restart();
            return world;
        }

        // One round from its start: once the pawn has turned, a good plank (held ~25 frames), then one too short,
        // so the round ends on 1 point.
        private static void PlayRound(World world)
        {
            InputTouchArea touchArea = World.Find<InputTouchArea>();
            world.RunFrames(30);
            touchArea.OnPointerDown(new PointerEventData());
            world.RunFrames(25);
            touchArea.OnPointerUp(new PointerEventData());
            world.RunFrames(90);
            touchArea.OnPointerDown(new PointerEventData());
            world.RunFrames(1);
            touchArea.OnPointerUp(new PointerEventData());
            world.RunFrames(60);
        }

        private static bool DoubleXPShown()
        {
            // The button object sits in a non-public field, so it is read through reflection;
            // renaming m_doubleXPButton breaks every test that calls this.
            FieldInfo field = typeof(UI.DoubleXPButton).GetField("m_doubleXPButton", BindingFlags.Instance | BindingFlags.NonPublic);
            return ((GameObject)field.GetValue(World.Find<UI.DoubleXPButton>())).activeSelf;
        }

        [Fact]
        public void DoubleXPAfterARoundGivesTheXPAgain()
        {
            using (World world = StartPastTutorial())
            {
                // One round earns 1 XP and offers the double-XP button.
                PlayRound(world);
                Assert.Equal(1, XPManager.Instance.GetXP());
                Assert.True(DoubleXPShown());

                // Watching the ad grants the round's XP again: 1 + 1 = 2, and the button hides
                // within the 120 limit.
                World.Find<UI.DoubleXPButton>().OnDoubleXPPressed();
                Assert.True(world.RunUntil(() => !DoubleXPShown(), 120));
                Assert.Equal(2, XPManager.Instance.GetXP());

                World.Find<Gameplay>().OnRestartPressed();
                PlayRound(world);
                Assert.True(DoubleXPShown());
                // The next show fails with code 520, so a no-connection popup appears and XP stays
                // at 3, with no second grant.
                IronSource.Agent.FailNextShow(520, "No internet connection");
                World.Find<UI.DoubleXPButton>().OnDoubleXPPressed();
                Assert.True(world.RunUntil(() => World.Find<PopupNoConnection>() != null, 30));
                Assert.Equal(3, XPManager.Instance.GetXP());

                // With no network reachability the round still pays out (4 XP), but the double-XP
                // offer is not shown at all.
                Application.internetReachability = NetworkReachability.NotReachable;
                World.Find<Gameplay>().OnRestartPressed();
                PlayRound(world);
                Assert.Equal(4, XPManager.Instance.GetXP());
                Assert.False(DoubleXPShown());
            }
        }

        [Fact]
        public void UAEventIsSentWhenTheSettingsCountOfRewardedAdsFallsInTheWindow()
        {
            using (World world = new World())
            {
                // Set on the server catalogue before Start, so the settings the client fetches
                // already carry 2.
                world.Server.Catalogue.settings["analyticsUAEventsSettings"]["rewardAdsWatched"] = 2;
                world.Start();
                // The ads below are shown only once the client has the setting; earlier ones would
                // be counted against the default.
                Assert.True(world.RunUntil(() => PlankServerObjects.PlankGameSettingsManager.Instance.GetGameSettings().analyticsUAEventsSettings.rewardAdsWatched == 2));
                for (int i = 0; i < 3; i++)
                {
                    AdsManager.Instance.ShowUserRequestedAd(null, UI.DoubleXPButton.LOCATION_DOUBLE_XP);
                    world.RunFrames(30);
                }
                Assert.True(world.RunUntil(() => world.Server.GetAnalyticsEvents().Exists(e => (string)e["name"] == "2_RewardAdsWatchedIn_86400000_Milliseconds")));
                world.RunFrames(30);
                // After the third ad there is still exactly one event with this prefix, so
                // reaching the count fires the event once, not on each later ad.
                Assert.Single(world.Server.GetAnalyticsEvents(), e => ((string)e["name"]).StartsWith("2_RewardAds"));
            }
        }

        [Fact]
        public void RewardedVideoOutcomesAndSoundDuringTheAd()
        {
            using (World world = new World())
            {
                world.Start();
                AdsManager ads = AdsManager.Instance;
                List<AdsManager.VideoResult> results = new List<AdsManager.VideoResult>();
                Assert.True(AudioManager.Instance.AudioEnabled);

                // Both orders of the reward and close callbacks must give the same single Finished
                // result.
                IronSourceRewardedOrder[] orders = { IronSourceRewardedOrder.RewardedThenClosed, IronSourceRewardedOrder.ClosedThenRewarded };
                foreach (IronSourceRewardedOrder order in orders)
                {
                    IronSource.Agent.RewardedOrder = order;
                    ads.ShowUserRequestedAd(results.Add, UI.DoubleXPButton.LOCATION_DOUBLE_XP);
                    // Sound goes off as soon as the ad is requested and comes back only after the
                    // result.
                    Assert.False(AudioManager.Instance.AudioEnabled);
                    world.RunFrames(90);
                    Assert.Equal(new[] { AdsManager.VideoResult.Finished }, results);
                    Assert.True(AudioManager.Instance.AudioEnabled);
                    results.Clear();
                }

                IronSource.Agent.RewardedOrder = IronSourceRewardedOrder.ClosedWithoutReward;
                ads.ShowUserRequestedAd(results.Add, UI.DoubleXPButton.LOCATION_DOUBLE_XP);
                world.RunFrames(30);
                // A close without a reward reports nothing after 30 frames and Skipped by 90, so
                // the Skipped result is held back for a while after the close.
                Assert.Empty(results);
                world.RunFrames(60);
                Assert.Equal(new[] { AdsManager.VideoResult.Skipped }, results);
                results.Clear();

                // A failed show reports Failed within 10 frames and turns the sound back on.
                IronSource.Agent.FailNextShow(509, "No ads to show");
                ads.ShowUserRequestedAd(results.Add, UI.DoubleXPButton.LOCATION_DOUBLE_XP);
                world.RunFrames(10);
                Assert.Equal(new[] { AdsManager.VideoResult.Failed }, results);
                Assert.True(AudioManager.Instance.AudioEnabled);
            }
        }

        [Fact]
        public void BannerLoadsOnFetchRetriesAfterADoublingWaitAndGoesWithNoAds()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(world.RunUntil(() => IronSource.Agent.IsBannerShown));
                AdsManager.Instance.EnableBannerAds(false);
                Assert.False(IronSource.Agent.IsBannerShown);
                // The first two banner loads fail. The first runs when banners are enabled, the
                // retry after about 5 s also fails, and the next after about 10 s succeeds, so
                // each wait is double the previous one.
                IronSource.Agent.BannerLoadsToFail = 2;
                AdsManager.Instance.EnableBannerAds(true);
                float firstLoad = Time.time;
                Assert.True(world.RunUntil(() => IronSource.Agent.BannerLoadsToFail == 0, 200));
                float secondLoad = Time.time;
                Assert.True(world.RunUntil(() => IronSource.Agent.IsBannerShown, 350));
                Assert.InRange(secondLoad - firstLoad, 5f, 5.5f);
                Assert.InRange(Time.time - secondLoad, 10f, 10.5f);

                // Payments succeed, so the No Ads purchase goes through and the banner is taken
                // down.
                UnityEngine.Purchasing.UnityPurchasing.TestPaymentsSucceed = true;
                World.Find<NoAdsButton>().OnNoAdsPressed();
                Assert.True(world.RunUntil(() => !IronSource.Agent.IsBannerShown, 300));
            }
        }

        [Fact]
        public void BannerHeldBackByFreeNoAdsTimeUntilItEndsAndOnASlowDevice()
        {
            using (World world = new World())
            {
                world.Start();
                AdsManager ads = AdsManager.Instance;
                Assert.True(world.RunUntil(() => IronSource.Agent.IsBannerShown));
                Assert.False(ads.DoesUserHaveFreeAdTime());

                ads.GiveFreeNoAdsTime(300);
                long end = ads.GetFreeNoAdsTime();
                Assert.True(ads.DoesUserHaveFreeAdTime());
                Assert.False(IronSource.Agent.IsBannerShown);
                // A second grant extends the current end by 300 rather than counting from now.
                ads.GiveFreeNoAdsTime(300);
                Assert.Equal(end + 300, ads.GetFreeNoAdsTime());
                // A real-time sleep, not frames: the free time runs on the wall clock, and 800 ms
                // outlasts both grants.
                Thread.Sleep(800);
                Assert.False(ads.DoesUserHaveFreeAdTime());
                Assert.Equal(0, ads.GetFreeNoAdsTime());
                Assert.True(world.RunUntil(() => IronSource.Agent.IsBannerShown, 30));

                // With 1024 of system memory the enable request is refused outright; with 4096 it
                // is accepted and the banner returns.
                SystemInfo.systemMemorySize = 1024;
                ads.EnableBannerAds(true);
                Assert.False(ads.AreBannerAdsEnabled());
                Assert.False(IronSource.Agent.IsBannerShown);
                SystemInfo.systemMemorySize = 4096;
                ads.EnableBannerAds(true);
                Assert.True(world.RunUntil(() => IronSource.Agent.IsBannerShown, 30));
            }
        }

        [Fact]
        public void InterstitialShowsOnlyWithAdsOnNoFreeTimeUncappedAndReady()
        {
            using (World world = new World())
            {
                world.Start();
                AdsManager ads = AdsManager.Instance;
                // Every location is allowed, so only readiness, capping, free time and the no-ads
                // purchase decide.
                ads.SetCanShowIntersitialAtLocationDelegate(delegate { return true; });
                int finished = 0;
                System.Action onFinish = delegate { finished++; };

                Assert.False(ads.TryToShowInterstitial("level_end", onFinish));
                Assert.True(world.RunUntil(() => ads.IsInterstitialReady(), 30));
                IronSource.Agent.CappedInterstitialPlacements.Add("capped");
                Assert.False(ads.TryToShowInterstitial("capped", onFinish));
                ads.GiveFreeNoAdsTime(60000);
                Assert.False(ads.TryToShowInterstitial("level_end", onFinish));
                ads.SetFreeNoAdsTime(0);
                // Each of the three refused attempts called onFinish at once.
                Assert.Equal(3, finished);

                Assert.True(ads.TryToShowInterstitial("level_end", onFinish));
                // When the interstitial is shown, onFinish is not called straight away; it comes
                // when the ad closes, and another interstitial is then loaded.
                Assert.Equal(3, finished);
                Assert.True(world.RunUntil(() => finished == 4 && ads.IsInterstitialReady(), 30));

                ads.OnPurchasedNoAds();
                Assert.False(ads.TryToShowInterstitial("level_end", onFinish));
                // Once No Ads is bought the interstitial is refused, and onFinish is again called
                // at once.
                Assert.Equal(5, finished);
            }
        }
    }
}
