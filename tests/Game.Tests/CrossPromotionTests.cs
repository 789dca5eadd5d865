/*
 * Tests cross-promotion locations built from world.Server.Catalogue. They cover ad rotation and
 * the saved index, video caching in the device folder with retry and expiry, and the boots,
 * ads-between and daily rules for showing ads. Each test edits the catalogue first, then starts or
 * restarts the World with 10 and calls Launch, which waits until the "game_over" location exists
 * before anything is checked. Location looks up the manager again on every call, so it always
 * reads the one from the current start. AgeCachedEntry rewrites timestamps in the
 * crossPromoCachedList file to make cached videos look older.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Core.Utils;
using Evrario;
using Xunit;

namespace Game.Tests
{
    public class CrossPromotionTests
    {
        [Fact]
        public void LocationsFromTheServerRotateTheirAdsAndKeepTheIndex()
        {
            using (World world = new World())
            {
                // The 10 passed to Start shows up as CrossPromotionManager.MaxWaitTime.
                Launch(world.Start(10));
                Assert.Equal(10, CrossPromotionManager.MaxWaitTime);
                CrossPromotionLocation home = Location("home");
                Assert.Equal(2, home.AdsCount);
                Assert.EndsWith("/videos/cp_ad_1.mp4", home.GetAd().videoUrl);
                // BumpIndex returns the new index, but GetAd only moves to the second ad after
                // UpdateAd. With two ads the index wraps: 1, then 0, then 1.
                Assert.Equal(1, home.BumpIndex());
                home.UpdateAd();
                Assert.EndsWith("/videos/cp_ad_2.mp4", home.GetAd().videoUrl);
                Assert.Equal(0, home.BumpIndex());
                Assert.Equal(1, home.BumpIndex());

                // The index of 1 reached above is kept across the restart.
                Launch(world.Restart(10));
                Assert.Equal(1, Location("home").Index);
                Assert.EndsWith("/videos/cp_ad_2.mp4", Location("home").GetAd().videoUrl);

                // With a timer on the second ad, the saved index of 1 goes back to 0 while the
                // world runs.
                world.Server.Catalogue.crossPromotionAds[1]["timer"] = 3000;
                Launch(world.Restart(10));
                Assert.True(world.RunUntil(() => Location("home").Index == 0));
            }
        }

        [Fact]
        public void VideosAreCachedInTheDeviceFolderRetriedAndExpired()
        {
            using (World world = new World())
            {
                world.Server.Catalogue.settings["crossPromotionSettings"]["videoCacheExpireTime"] = 1000;
                // The game-over ad points to late.mp4, which cannot be cached yet. Only the two
                // other videos land, and GetVideo gives back the remote URL.
                JsonObject gameOverAd = world.Server.Catalogue.crossPromotionAds[2];
                gameOverAd["videoUrl"] = world.Server.BaseUrl + "videos/late.mp4";
                Launch(world.Start(10));
                Location("home").CacheNext();
                Assert.True(world.RunUntil(() => CachedVideos(world).Length == 2));
                string video = Location("home").GetVideo();
                Assert.StartsWith(world.Folder, video);
                Assert.True(File.Exists(video));
                Assert.Equal(gameOverAd["videoUrl"].ToString(), Location("game_over").GetVideo());

                // served from now on: the next start tries again
                gameOverAd["videoUrl"] = "/videos/late.mp4";
                // Two days old is inside the expiry, so the entry stays, and the retry of late.mp4
                // raises the count to 3.
                AgeCachedEntry(world, "cp_ad_2.mp4", 2);
                Launch(world.Restart(10));
                Assert.True(world.RunUntil(() => CachedVideos(world).Length == 3));
                Assert.StartsWith(world.Folder, Location("game_over").GetVideo());

                // older than the expiry, which is never less than three days
                AgeCachedEntry(world, "cp_ad_2.mp4", 4);
                Launch(world.Restart(10));
                // Going from 3 files to 2 means only the aged cp_ad_2 video was removed.
                Assert.Equal(2, CachedVideos(world).Length);
            }
        }

        [Fact]
        public void ShowRulesCountBootsAdsAndDays()
        {
            using (World world = new World())
            {
                // Daily reset is turned on for the first location in the catalogue.
                world.Server.Catalogue.crossPromotionLocations[0]["dailyReset"] = true;
                Launch(world.Start(10));
                // On the first start the boots rule fails. The ads rule passes after one increment
                // and fails again after three.
                Assert.False(Location("home").CanShow_BootsBetween());
                Assert.False(Location("home").CanShow_AdsBetween());
                Location("home").IncreaseAdsBetweenCounter();
                Assert.True(Location("home").CanShow_AdsBetween());
                Location("home").IncreaseAdsBetweenCounter();
                Location("home").IncreaseAdsBetweenCounter();
                Assert.False(Location("home").CanShow_AdsBetween());
                Location("home").IncreaseAdsBetweenCounter();
                Location("home").BumpIndex();

                Launch(world.Restart(10));
                // Checking the boots rule does not use it up: it passes twice in a row. The index
                // of 1 is also kept.
                Assert.True(Location("home").CanShow_BootsBetween());
                Assert.True(Location("home").CanShow_BootsBetween());
                Assert.Equal(1, Location("home").Index);
                // enough ads between, but fewer than the minimum this session
                Assert.False(Location("home").CanShow_AdsBetween());
                Location("home").IncreaseAdsBetweenCounter();
                Assert.True(Location("home").CanShow_AdsBetween());
                // Saving yesterday's day under the location's key makes the next start a new day.
                // The index resets to 0, and the boots rule fails on that start and the next, then
                // passes on the third.
                SaveDataManager.SetInt("CrossPromotionLocDayhome", DateTime.Now.DayOfYear - 1);

                Launch(world.Restart(10));
                Assert.Equal(0, Location("home").Index);
                Assert.False(Location("home").CanShow_BootsBetween());
                Launch(world.Restart(10));
                Assert.False(Location("home").CanShow_BootsBetween());
                Launch(world.Restart(10));
                Assert.True(Location("home").CanShow_BootsBetween());
            }
        }

        private static void Launch(World world)
        {
            // The "game_over" location existing is taken as the sign that the locations are
            // loaded.
            Assert.True(world.RunUntil(() => Location("game_over") != null));
        }

        private static CrossPromotionLocation Location(string name)
        {
            CrossPromotionManager manager = World.Find<CrossPromotionManager>();
            return manager == null ? null : manager.GetLocationSettings(name);
        }

        private static string[] CachedVideos(World world)
        {
            return Directory.GetFiles(world.Folder, "crossPromoCachedVideo*");
        }

        private static void AgeCachedEntry(World world, string video, int days)
        {
            string path = Path.Combine(world.Folder, "crossPromoCachedList");
            JsonNode list = JsonNode.Parse(File.ReadAllText(path));
            foreach (JsonNode item in list["items"].AsArray())
            {
                if (item["URL"].ToString().EndsWith(video))
                {
                    // The new stamp is now minus days × 86400 seconds. For example, 2 days sets it
                    // 172800 seconds back.
                    item["timeStamp"] = Date.GetEpochTimeSeconds() - days * 24 * 60 * 60L;
                }
            }
            File.WriteAllText(path, list.ToJsonString());
        }
    }
}
