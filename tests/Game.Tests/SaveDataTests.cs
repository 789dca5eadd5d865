/*
 * Tests of save data check that values set through SaveDataManager survive restarts, land in the
 * right per-bucket JSON file under world.Folder, and travel to and from the test server's
 * multi-storage endpoint. The helpers filter the server's recorded requests by method and path
 * prefix, wait until every bucket reports a server answer, and broadcast OnApplicationQuit to
 * force the cloud upload. Several tests start the world more than once, so request counts build up
 * across starts and the waits are scaled by the start number.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Core;
using Core.Utils;
using Evrario.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveDataTests
    {
        /// <summary>
        /// The bucket names expected in the upload, kept in ordinal order so they can be compared
        /// directly with the sorted PUT paths; the array length is also the number of PUTs Quit
        /// waits for.
        /// </summary>
        private static readonly string[] CLOUD_BUCKETS = { "BUCKET_BANK", "BUCKET_DEFAULT", "BUCKET_GAMEPLAY", "BUCKET_HAPTIC_MANAGER", "BUCKET_PRODUCTS", "BUCKET_XP", "GDPR" };

        private static List<string> Requests(World world, string method, string pathStart)
        {
            // Returns what follows the prefix, so a PUT to /player-game-multi-storage/BUCKET_XP
            // yields BUCKET_XP. Recorded requests build up over the whole World, across every
            // start.
            return world.Server.GetRequests().Where(r => r.method == method && r.path.StartsWith(pathStart)).Select(r => r.path.Substring(pathStart.Length)).ToList();
        }

        // Waits until the cloud load of the given start has been answered for every bucket.
        private static void WaitForCloudLoad(World world, int start)
        {
            // Reads the manager's m_buckets field through Host.Scene.Get, so the count follows
            // whatever buckets the manager holds.
            List<BucketBase> buckets = (List<BucketBase>)Host.Scene.Get(EvrarioSaveDataManager.Instance, "m_buckets");
            // Each start sends one GET per bucket, so the second start needs at least 2 × bucket
            // count GETs in total. The count alone would pass as soon as the requests were sent,
            // so the flag check also requires every bucket to report received server data.
            Assert.True(world.RunUntil(() => Requests(world, "GET", "/player-game-multi-storage/").Count >= start * buckets.Count && buckets.All(b => b.GetRecievedServerDataFlag())));
        }

        // Quits the app (the host's `quit`) once the first start's cloud load is done and waits for the uploads.
        private static string Quit(World world)
        {
            WaitForCloudLoad(world, 1);
            // Broadcasts the quit message the way the engine would; the next line waits for one
            // PUT per cloud bucket.
            Engine.SendMessageToAll("OnApplicationQuit");
            Assert.True(world.RunUntil(() => Requests(world, "PUT", "/player-game-multi-storage/").Count >= CLOUD_BUCKETS.Length));
            // These tests create a single player, so the first id is that player.
            return world.Server.GetPlayerIds()[0];
        }

        private static bool FTUEShown()
        {
            // The tutorial counts as shown when its m_ftueContent object is active.
            return ((GameObject)Host.Scene.Get(World.Find<FTUE1>(), "m_ftueContent")).activeSelf;
        }

        [Fact]
        public void TutorialPlayedSurvivesARestart()
        {
            using (World world = new World())
            {
                world.Start();
                Assert.True(FTUEShown());
                World.Find<FTUE1>().OnLetsPlayPressed();
                // A few frames let the press be stored before the restart reads it back.
                world.RunFrames(5);
                world.Restart();
                Assert.True(SaveDataManager.GetBool("tutorial_played", false));
                Assert.False(FTUEShown());
            }
        }

        [Fact]
        public void QuitUploadsEveryCloudBucketAndNoLocalOne()
        {
            using (World world = new World())
            {
                world.Start();
                // best_score is expected to belong to BUCKET_GAMEPLAY, which the server check
                // below reads.
                SaveDataManager.SetInt("best_score", 9);
                string id = Quit(world);
                // Extra frames after the wait expose any late or duplicate PUT, which would break
                // the exact equality with CLOUD_BUCKETS.
                world.RunFrames(10);
                Assert.Equal(CLOUD_BUCKETS, Requests(world, "PUT", "/player-game-multi-storage/").OrderBy(b => b, System.StringComparer.Ordinal));
                Assert.Equal(9, (int)world.Server.GetPlayer(id).storage["BUCKET_GAMEPLAY"]["best_score"]);
            }
        }

        [Fact]
        public void CloudLoadRestoresTheBucketsAndMergesTheLegacyRecordOnce()
        {
            using (World world = new World())
            {
                world.Start();
                SaveDataManager.SetBool("tutorial_played", true);
                SaveDataManager.SetInt("best_score", 9);
                string id = Quit(world);
                // Deleting the local bucket files leaves the server copy as the only source, so
                // the values read after the next start must come from the cloud load.
                foreach (string file in Directory.GetFiles(world.Folder, "bucket_*.json"))
                {
                    File.Delete(file);
                }
                // A server-side legacy record with experience 30 is expected to be merged into
                // local data during the load and then marked cleared.
                world.Server.SetLegacyStorage(id, new JsonObject { ["experience"] = 30 });

                world.Start();
                WaitForCloudLoad(world, 2);
                Assert.True(SaveDataManager.GetBool("tutorial_played", false));
                Assert.Equal(9, SaveDataManager.GetInt("best_score", 0));
                Assert.Equal(30, SaveDataManager.GetInt("experience", 0));
                Assert.True((bool)world.Server.GetPlayer(id).legacyStorage["LECACY_DATA_CLEARED"]);

                world.Restart();
                WaitForCloudLoad(world, 3);
                // Only one legacy write across both loads: the cleared mark stops a second merge.
                Assert.Single(Requests(world, "PUT", "/player-game_storage"));
                Assert.False(SaveDataManager.GetBool("LECACY_DATA_CLEARED"));

                bool loaded = false;
                // With sending to the server turned off, LoadFromServer is expected to call back
                // before returning, without running a frame.
                Evrario.GameSettingsManager.Instance.GetGameSettings().saveDataManagerSettings.sendDataToServer = false;
                EvrarioSaveDataManager.Instance.LoadFromServer(() => loaded = true);
                Assert.True(loaded);
            }
        }

        [Fact]
        public void KeysFindTheirBucketAndOldSpecialOfferKeysMoveToStats()
        {
            using (World world = new World())
            {
                Directory.CreateDirectory(world.Folder);
                // Files are seeded before the first start: best_score sits in the default bucket,
                // and old stats keys sit in the special offer bucket.
                File.WriteAllText(Path.Combine(world.Folder, "bucket_BUCKET_DEFAULT.json"), "{\"best_score\":12}");
                File.WriteAllText(Path.Combine(world.Folder, "bucket_BUCKET_SPECIAL_OFFER.json"), "{\"boot_count\":6,\"session_count\":4,\"install_time\":1700000000000}");
                world.Start();
                SaveDataManager.SetString("no_bucket_registers_this", "x");
                // The second start reloads the rewritten files. A key that no bucket registers
                // stays in the default bucket, while best_score leaves it but keeps the value 12.
                world.Start();

                string home = File.ReadAllText(Path.Combine(world.Folder, "bucket_BUCKET_DEFAULT.json"));
                Assert.Contains("\"no_bucket_registers_this\":\"x\"", home);
                Assert.DoesNotContain("best_score", home);
                Assert.Equal(12, ScoreManager.Instance.bestScore);
                // Seeded with a boot_count of 6, then two starts give the expected 8; install_time
                // comes back under stats_install_time.
                Assert.Equal(8, MonoSingleton<UseStatsManager>.Instance.GetNumberOfBoots());
                Assert.Equal(1700000000000L, SaveDataManager.GetLong("stats_install_time"));
                string offer = File.ReadAllText(Path.Combine(world.Folder, "bucket_BUCKET_SPECIAL_OFFER.json"));
                Assert.DoesNotContain("\"boot_count\"", offer);
                Assert.DoesNotContain("\"install_time\"", offer);
            }
        }

        [Fact]
        public void SubKeysKeepValuesApartAndAnAbsentStringReadsEmpty()
        {
            using (World world = new World())
            {
                world.Start();
                // Sub-keys split one key into independent values; an unset sub-key reads as an
                // empty string or 0.
                SaveDataManager.SetString("equipped_item", "hat", "cap");
                SaveDataManager.SetString("equipped_item", "shoes", "boots");
                SaveDataManager.SetInt("shown_count", "home", 3);
                world.Restart();
                Assert.Equal("cap", SaveDataManager.GetString("equipped_item", "hat"));
                Assert.Equal("boots", SaveDataManager.GetString("equipped_item", "shoes"));
                Assert.Equal(string.Empty, SaveDataManager.GetString("equipped_item", "scarf"));
                Assert.Equal(3, SaveDataManager.GetInt("shown_count", "home"));
                Assert.Equal(0, SaveDataManager.GetInt("shown_count", "shop"));
                // FTUE_AB holds the group drawn at start, and the test world is expected to draw
                // A.
                Assert.Equal("A", SaveDataManager.GetString("FTUE_AB", string.Empty));
            }
        }

        [Fact]
        public void ServerBankAmountMergesKeepingTheGreater()
        {
            using (World world = new World())
            {
                world.Start();
                SaveDataManager.SetInt(BucketBank.BANK_CURRENCY_AMMOUNT, "0", 500);
                // Quit uploads 500, and the local value is lowered to 100 afterwards.
                Quit(world);
                SaveDataManager.SetInt(BucketBank.BANK_CURRENCY_AMMOUNT, "0", 100);
                world.Start();
                WaitForCloudLoad(world, 2);
                // The server's 500 beats the local 100 because the greater value is kept.
                Assert.Equal(500, SaveDataManager.GetInt(BucketBank.BANK_CURRENCY_AMMOUNT, "0"));
                SaveDataManager.SetInt(BucketBank.BANK_CURRENCY_AMMOUNT, "0", 900);
                world.Start();
                WaitForCloudLoad(world, 3);
                // The local 900 is greater than the server's 500, so it survives the third load.
                Assert.Equal(900, SaveDataManager.GetInt(BucketBank.BANK_CURRENCY_AMMOUNT, "0"));
            }
        }
    }
}
