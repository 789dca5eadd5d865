/*
 * Tests of start-up against the test server cover player creation with an A/B group, the settings
 * fetch, cached answers, and requests made while the server is down or the player not yet created.
 * Sent matches recorded requests against a "METHOD path" string. AdDownloadTime reads one settings
 * field whose value shows where the settings came from: 5000 with none loaded, 10000 from the
 * catalogue, and 20000 after a test edits the server's catalogue.
 */
using System.Collections;
using System.Collections.Generic;
using Evrario;
using EvrarioObjects;
using PlankServerObjects;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        private static List<GameServer.RequestRecord> Sent(World world, string line)
        {
            // Method and path are joined with one space and compared exactly.
            return world.Server.GetRequests().FindAll(r => r.method + " " + r.path == line);
        }

        private static long AdDownloadTime()
        {
            return PlankGameSettingsManager.Instance.GetGameSettings().crossPromotionSettings.maxAdDownloadTime;
        }

        private static void SetServerAdDownloadTime(World world, long value)
        {
            // Edits the catalogue the test server answers from, so only later settings fetches see
            // the new value.
            world.Server.Catalogue.settings["crossPromotionSettings"]["maxAdDownloadTime"] = value;
        }

        [Fact]
        public void FirstStartCreatesThePlayerWithItsGroupAndFetchesTheSettings()
        {
            using (World world = new World())
            {
                world.Start();
                // Waits for the settings and for no request in flight, so every start-up request
                // is recorded before the checks.
                Assert.True(world.RunUntil(() => PlankGameSettingsManager.Instance.HasSettings() && !Evrario.Server.Instance.HasPendingRequests()));

                string playerId = Assert.Single(world.Server.GetPlayerIds());
                Assert.Equal("A", world.Server.GetPlayer(playerId).clientABGroups["FTUE_ABTEST_ID"]);
                Assert.True(PlankPlayerHandler.Instance.HasAuthPlayer());
                Assert.NotEmpty(Sent(world, "GET /games-settings"));
                Assert.Equal(10000, AdDownloadTime());
                Assert.Equal("GAMEPLAY_SCREEN", world.LoggedScreen());

                // each new player draws a group by weight
                HashSet<string> groups = new HashSet<string>();
                for (int i = 0; i < 20; i++)
                {
                    // Destroying the settings object and clearing FTUE_AB makes the next
                    // GetCurrentGroupID draw again instead of reusing the saved group; 20 draws
                    // are expected to hit all three groups.
                    UnityEngine.Object.Destroy(FTUEABGameSettings.Instance.gameObject);
                    world.RunFrames(1);
                    Core.Utils.SaveDataManager.SetString("FTUE_AB", string.Empty);
                    groups.Add(FTUEABGameSettings.Instance.GetCurrentGroupID());
                }
                Assert.Equal(3, groups.Count);
            }
        }

        [Fact]
        public void SecondStartReusesThePlayerAndReadsTheSettingsFromTheCacheThenTheServer()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));
                string playerId = Assert.Single(world.Server.GetPlayerIds());
                // Counts the first start's fetches, so the fetch from the restart can be picked
                // out by index.
                int settingsSent = Sent(world, "GET /games-settings").Count;

                // the server's answer comes after the cached one and wins
                SetServerAdDownloadTime(world, 20000);
                world.Restart();
                // Exactly one more settings fetch must follow the restart.
                Assert.True(world.RunUntil(() => Sent(world, "GET /games-settings").Count == settingsSent + 1 && !Evrario.Server.Instance.HasPendingRequests()));
                // Still one player creation: the restart reuses the stored id, and the new fetch
                // carries it.
                Assert.Single(Sent(world, "POST /users"));
                Assert.Equal(playerId, Sent(world, "GET /games-settings")[settingsSent].playerId);
                Assert.Equal(20000, AdDownloadTime());

                // the cached answer, kept on disk
                world.StopServer();
                // With the server stopped, the settings must come from the cached answer; 20000
                // shows the cache holds the latest server answer and not the first one.
                world.Restart();
                Assert.True(PlankGameSettingsManager.Instance.HasSettings());
                Assert.Equal(20000, AdDownloadTime());
            }
        }

        [Fact]
        public void WithTheServerDownTheGameRunsOnDefaultsUntilTheServerIsBack()
        {
            // The world starts without a reachable server, so creation fails and defaults apply.
            using (World world = new World(false))
            {
                world.Start();
                Assert.False(PlankPlayerHandler.Instance.HasAuthPlayer());
                Assert.False(PlankGameSettingsManager.Instance.HasSettings());
                Assert.Equal(5000, AdDownloadTime());
                Assert.Equal("GAMEPLAY_SCREEN", world.LoggedScreen());

                // the failed creation is tried again and the held settings request follows
                world.StartServer();
                // The larger limit gives time for the failed creation to be retried and for the
                // held settings request to follow.
                Assert.True(world.RunUntil(() => PlankGameSettingsManager.Instance.HasSettings(), 900));
                Assert.True(PlankPlayerHandler.Instance.HasAuthPlayer());
                Assert.Equal(10000, AdDownloadTime());
            }
        }

        [Fact]
        public void CachedAnswerYoungerThanTheTimeoutAnswersWithoutSending()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));
                int settingsSent = Sent(world, "GET /games-settings").Count;

                ResponseObjectHandler answer = null;
                KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
                // A timeout longer than the age of the start-up answer lets the cache serve the
                // request, so the sent count stays the same.
                options.cacheTimeOut = 540000;
                KangaRequests.GameSettings.RequestGameSettings(options, null, r => answer = r, null);
                Assert.True(world.RunUntil(() => answer != null));
                Assert.NotNull(answer.GetHelperObject<GameSettings>("settings"));
                Assert.Equal(settingsSent, Sent(world, "GET /games-settings").Count);

                answer = null;
                // A timeout of 1 is shorter than the cached answer's age, so this request goes to
                // the server.
                options.cacheTimeOut = 1;
                KangaRequests.GameSettings.RequestGameSettings(options, null, r => answer = r, null);
                Assert.True(world.RunUntil(() => answer != null));
                Assert.Equal(settingsSent + 1, Sent(world, "GET /games-settings").Count);
            }
        }

        [Fact]
        public void RequestsWaitForThePlayerUnlessTheyIgnoreTheFreeze()
        {
            using (World world = new World())
            {
                // queued while the player is being created: no frame has run yet
                world.Start(0);
                KangaRequests.KangaAnalytics.Send(new KangaRequests.KangaAnalytics.AnalyticsOptions(new ArrayList()), null, null);
                Assert.True(world.RunUntil(() => Sent(world, "GET /games-settings").Count > 0));
                // The analytics request goes out with no player id, so it did not wait for the
                // player; every settings fetch carries the created id, so those waited.
                Assert.Null(Sent(world, "POST /analytics_events")[0].playerId);
                Assert.All(Sent(world, "GET /games-settings"), r => Assert.Equal(Evrario.Server.Instance.AuthDetails.authPlayerId, r.playerId));
            }
        }

        [Fact]
        public void RetryRequestFailedOfflineIsSentAgainAtTheNextStart()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));
                // With the server stopped the send fails; waiting for no pending requests shows
                // this run has given up on it.
                world.StopServer();
                Core.Analytics.Dispatcher.SendEvent("sent_offline");
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));

                world.StartServer();
                world.Restart();
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));
                // Exactly one copy arrives after the next start, so the retried event is sent once
                // and not duplicated.
                Assert.Single(world.Server.GetAnalyticsEvents(), e => (string)e["name"] == "sent_offline");
            }
        }

        [Fact]
        public void CacheSearchAnswersOnlyTheAskedType()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(world.RunUntil(() => !Evrario.Server.Instance.HasPendingRequests()));

                ResponseObjectHandler cached = null;
                CacheSearchCriteria criteria = new CacheSearchCriteria();
                // Restricting the search to Product: every hit must read back as a Product, and no
                // special offer objects may come back.
                criteria.type = typeof(Product);
                KangaRequests.ProductRequests.GetProducts(new KangaRequests.ProductRequests.GetProductsOptions(), criteria, null, null, r => cached = r);
                Assert.True(world.RunUntil(() => cached != null));
                Assert.Equal(world.Server.Catalogue.products.Count, cached.GetNumHits());
                for (int i = 0; i < cached.GetNumHits(); i++)
                {
                    Assert.NotNull(cached.GetHitFromIndex<Product>(i));
                }
                Assert.Empty(cached.GetHelperObjects<ProductSpecialOffer>());
            }
        }
    }
}
