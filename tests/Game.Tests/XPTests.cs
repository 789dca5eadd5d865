/*
 * Tests of the XP flow: each test launches a fresh World, gives XP through XPManager, steps frames
 * until the game reacts, and reads private fields by name to check the bar, the reward screen, the
 * equipped model and saved counters. The using block matters because World.Dispose resets the
 * engine and statics, stops the server and deletes the device folder, so no test sees another's
 * state. Open and Take wrap the reward screen's fixed order of calls: wait for the screen, wait
 * out its animation, press unlock, wait again, then choose.
 */
using Core.Events;
using Core.Utils;
using Core.XP;
using Evrario;
using Evrario.Market;
using EvrarioObjects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class XPTests
    {
        private static T Get<T>(object target, string field)
        {
            // The cast fails at run time when the named field holds a value of another type than
            // T.
            return (T)Host.Scene.Get(target, field);
        }

        // Opens the reward screen's box once its intro has played.
        private static XPRewardScreen Open(World world)
        {
            // Each RunUntil here keeps the default limit of 600 frames; a false result fails the
            // test rather than letting it go on with a screen that never came.
            Assert.True(world.RunUntil(() => World.Find<XPRewardScreen>() != null));
            XPRewardScreen screen = World.Find<XPRewardScreen>();
            Assert.True(world.RunUntil(() => !Get<bool>(screen, "m_isUnlockAnimPlaying")));
            screen.OnUnlockItemPressed();
            // Unlocking plays a second animation, so the item is only settled once the flag drops
            // again.
            Assert.True(world.RunUntil(() => !Get<bool>(screen, "m_isUnlockAnimPlaying")));
            return screen;
        }

        // Levels up, opens the box, presses "no thanks" then the button; returns the prize once closed.
        private static InventoryItem Take(World world, System.Action<XPRewardScreen> press)
        {
            // The tests treat this amount as exactly one level's worth: at level 1 it is 50, the
            // figure the bar shows.
            XPManager.Instance.GiveXP(XPManager.Instance.GetNextLevelXPForLevel());
            XPRewardScreen screen = Open(world);
            screen.OnNoThanksPressed();
            press(screen);
            Assert.True(world.RunUntil(() => World.Find<XPRewardScreen>() == null));
            // Read after closing, through the local reference, so callers get the final item,
            // including a rerolled one.
            return Get<InventoryItem>(screen, "m_item");
        }

        private static string ModelName()
        {
            // An equipped prize shows up as a player model whose name begins with the item's
            // clientID.
            return Get<PlayerModel>(World.Find<PlayerPawn>(), "m_playerModel").name;
        }

        [Fact]
        public void XPFillsTheBarAndLevelUpShowsTheRewardScreenCarryingTheLeftover()
        {
            using (World world = new World().Start())
            {
                PlankXpBar bar = World.Find<PlankXpBar>();
                Text xpText = Get<Text>(bar, "m_XPText");
                XPManager.Instance.GiveXP(29);
                // 29 of the 50 needed at level 1, so no level-up yet.
                Assert.True(world.RunUntil(() => xpText.text == "29"));
                Assert.Equal("50", Get<Text>(bar, "m_xpBarText").text);

                // 29 + 41 = 70 passes 50: level 2 with 70 - 50 = 20 carried over, against a new
                // bar of 100.
                XPManager.Instance.GiveXP(41);
                Assert.True(world.RunUntil(() => XPManager.Instance.GetLevel() == 2));
                // The reward screen comes a few frames after the level-up, but within 16.
                Assert.Null(World.Find<XPRewardScreen>());
                Assert.True(world.RunUntil(() => World.Find<XPRewardScreen>() != null, 16));
                XPRewardScreen screen = Open(world);
                screen.OnNoThanksPressed();
                screen.OnClosePressed();
                Assert.True(world.RunUntil(() => World.Find<XPRewardScreen>() == null && xpText.text == "20"));
                Assert.Equal("100", Get<Text>(bar, "m_xpBarText").text);
            }
        }

        [Fact]
        public void RewardScreenRevealsRerollsThroughAVideoOrOfflineShowsNoConnectionAndEquips()
        {
            // The handler is attached for this test only and counts every ad that starts showing.
            using (World world = new World().Start())
            {
                int videos = 0;
                AdEvents.AdStartedShow += () => videos++;
                XPManager.Instance.GiveXP(50);
                XPRewardScreen screen = Open(world);
                InventoryItem first = Get<InventoryItem>(screen, "m_item");
                // xUnit takes the expected end first, so this checks that the clientID ends with
                // the lower-cased cup name.
                Assert.EndsWith(Get<Text>(screen, "m_cupName").text.ToLower(), first.clientID);
                Assert.Matches("^(Common|Rare|Epic) Character$", Get<Text>(screen, "m_chanceText").text);
                Assert.True(Get<GameObject>(screen, "m_rerollButton").activeSelf);

                Application.internetReachability = NetworkReachability.NotReachable;
                // With no network a reroll opens the no-connection popup at once and plays no
                // video.
                screen.OnRerollPressed();
                Assert.NotNull(World.Find<PopupNoConnection>());
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                screen.OnRerollPressed();
                // Online, a reroll goes through one video and swaps in a new item.
                Assert.True(world.RunUntil(() => Get<InventoryItem>(screen, "m_item") != first));
                Assert.Equal(1, videos);

                // The rerolled item has to be revealed again before it can be equipped.
                InventoryItem item = Get<InventoryItem>(Open(world), "m_item");
                screen.OnEquipPressed();
                Assert.StartsWith(item.clientID, ModelName());
                Assert.True(world.RunUntil(() => World.Find<XPRewardScreen>() == null));
                Assert.Equal(1, SaveDataManager.GetLong("number_of_prize_unlocks", 0));
                Assert.Equal(1, InventoryItemManager.Instance.GetPlayerInventoryQuantityOfInventoryItem(item));
            }
        }

        [Fact]
        public void EquipTakesAVideoOnceLaterIsShownUnlessNoAdsAndLaterOwnsWithoutEquipping()
        {
            using (World world = new World().Start())
            {
                int videos = 0;
                AdEvents.AdStartedShow += () => videos++;
                GameSettingsManager.Instance.GetGameSettings().xpSystemSettings.watchVideoToEquip = true;
                // Seeding 2 unlocks makes the count after three Takes 2 + 3 = 5.
                SaveDataManager.SetLong("number_of_prize_unlocks", 2);

                // An ad closed without reward leaves the item unequipped, so the button is left by
                // closing instead.
                IronSource.Agent.RewardedOrder = IronSourceRewardedOrder.ClosedWithoutReward;
                InventoryItem item = Take(world, s =>
                {
                    s.OnEquipPressed();
                    world.RunFrames(90);
                    s.OnClosePressed();
                });
                Assert.DoesNotContain(item.clientID, ModelName());
                IronSource.Agent.RewardedOrder = IronSourceRewardedOrder.RewardedThenClosed;
                item = Take(world, s => s.OnEquipPressed());
                // Both equip attempts started a video, whether or not it paid out.
                Assert.Equal(2, videos);
                Assert.StartsWith(item.clientID, ModelName());

                // Closing without equipping still adds the item to the inventory.
                item = Take(world, s => s.OnClosePressed());
                Assert.Equal(1, InventoryItemManager.Instance.GetPlayerInventoryQuantityOfInventoryItem(item));
                Assert.DoesNotContain(item.clientID, ModelName());
                Assert.Equal(5, SaveDataManager.GetLong("number_of_prize_unlocks", 0));

                UnityEngine.Purchasing.UnityPurchasing.TestPaymentsSucceed = true;
                World.Find<NoAdsButton>().OnNoAdsPressed();
                Assert.True(world.RunUntil(() => ProductManager.Instance.HasPurchasedNoAds()));
                Assert.StartsWith(Take(world, s => s.OnEquipPressed()).clientID, ModelName());
                // With no-ads bought, equipping starts no further video: the count stays at 2.
                Assert.Equal(2, videos);
            }
        }

        [Fact]
        public void CustomiseButtonShowsItsFTUEOnceFromTheLevelAndPushesTheScreenWhoseCellsLayOutItems()
        {
            using (World world = new World().Start())
            {
                Assert.Null(World.Find<CustomiseFTUE>());
                XPManager.Instance.GiveXP(50);
                Assert.True(world.RunUntil(() => XPManager.Instance.GetLevel() == 2));
                // The FTUE only appears on a launch made after level 2 has been reached.
                world.Restart();
                Assert.NotNull(World.Find<CustomiseFTUE>());
                World.Find<CustomiseButton>().OnCustomisePressed();
                world.RunFrames(2);
                Assert.Null(World.Find<CustomiseFTUE>());
                // The pushed screen is found by a name that begins with the scene's customise
                // screen constant.
                Assert.Contains(Engine.FindAll<UI.Screen>(), s => s.name.StartsWith(Host.Scene.SCREEN_CUSTOMISE));
                // After it has been shown once, a further relaunch does not show it again.
                world.Restart();
                Assert.Null(World.Find<CustomiseFTUE>());

                CustomiseMonoCategoryCell cell = Host.Scene.Create<CustomiseMonoCategoryCell>("Cell", null).GetComponent<CustomiseMonoCategoryCell>();
                cell.Init(3, 3, InventoryItemManager.Instance.GetInventoryItemsByCategory(PlayerPawn.INVENTORY_CATEGORY));
                InventoryItemCellBase[] cells = Get<InventoryItemCellBase[]>(cell, "m_levelCells");
                GameObject[] dummies = Get<GameObject[]>(cell, "m_dummy");
                Assert.Equal("Penguin", Get<Text>(cells[0], "m_name").text);
                // With these arguments the third cell is hidden and its dummy slot is shown, while
                // the first dummy stays hidden.
                Assert.False(cells[2].gameObject.activeSelf || dummies[0].activeSelf);
                Assert.True(dummies[2].activeSelf);
            }
        }

        [Fact]
        public void XPGivenBeforeAQuitLevelsUpOnReturningWillLevelUpAtTheNeedAndTheLastLevelIsTheCap()
        {
            using (World world = new World().Start())
            {
                XPManager.Instance.GiveXP(60);
                // The level-up is saved, so the relaunch shows the reward screen for it.
                world.Restart();
                XPManager xp = XPManager.Instance;
                Assert.Equal(2, xp.GetLevel());
                // 60 - 50 = 10 left over at level 2.
                Assert.Equal(10, xp.GetXP());
                Assert.NotNull(World.Find<XPRewardScreen>());
                Assert.False(xp.WillLevelUp(89));
                // 10 + 90 = 100, exactly the need at level 2, so 89 falls short.
                Assert.True(xp.WillLevelUp(90));

                // At saved level 5 no amount of XP levels up, and XP stops at 300 instead of
                // reaching 1000.
                SaveDataManager.SetInt(BucketXP.LEVEL, 5);
                Assert.False(xp.WillLevelUp(1000));
                xp.GiveXP(1000);
                Assert.Equal(300, xp.GetXP());
            }
        }

        [Fact]
        public void CalculateItemToUnlockNeverRepeatsTheRerolledItemAndIsNullWhenAllAreOwned()
        {
            using (World world = new World().Start())
            {
                XPManager xp = XPManager.Instance;
                MutationHistoryManager owned = MutationHistoryManager.Instance;
                owned.DoInventoryTransaction("char_fox", 1);
                owned.DoInventoryTransaction("char_panda", 1);
                // With penguin excluded as the rerolled item and fox and panda owned, robot is the
                // only candidate left, checked over 20 random draws.
                for (int i = 0; i < 20; i++)
                {
                    Assert.Equal("pawn_robot", xp.CalculateItemToUnlock("pawn_penguin", true).clientID);
                }
                owned.DoInventoryTransaction("char_robot", 1);
                // Once robot is owned too nothing is left, so the result is null rather than the
                // excluded item.
                Assert.Null(xp.CalculateItemToUnlock("pawn_penguin", true));
                owned.DoInventoryTransaction("char_penguin", 1);
                Assert.Null(xp.CalculateItemToUnlock());
            }
        }
    }
}
