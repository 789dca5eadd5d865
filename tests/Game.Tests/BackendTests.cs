/*
 * Tests that drive the game's request wrappers and the quest system. Each backend test starts a
 * World, sends requests whose callbacks store the answer, and pumps frames with RunUntil until
 * those callbacks have run. It then compares the answer with what world.Server kept: its requests,
 * players, scores and analytics events. The analytics test switches
 * Application.internetReachability to check where events go while offline. The quest tests use
 * either the running world's QuestSystem.Instance or a new QuestSystem, to see when trigger and
 * objective events count and when they are held for Initialize.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrario;
using EvrarioObjects;
using GameServer;
using KangaRequests;
using Quests;
using UnityEngine;
using Xunit;
using Element = EvrarioObjects.GDPRConsentRecord.Element;
using Mutation = Evrario.MutationHistoryManager.Mutation;
using ObjectType = Evrario.MutationHistoryManager.MutationObjectType;

namespace Game.Tests
{
    public class BackendTests
    {
        [Fact]
        public void LeaderboardScoresArePostedAndReadBackBestFirst()
        {
            using (World world = new World())
            {
                world.Start();
                string[] codes = { "weekly" };
                ResponseObjectHandler read = null;
                // The two posts have no callbacks. Only the read is awaited, so the test relies on
                // both posts being handled before the read answers.
                Leaderboard.PostLeaderboardScore(new Leaderboard.PostLeaderboard(40, codes), null, null, null);
                Leaderboard.PostLeaderboardScore(new Leaderboard.PostLeaderboard(70, codes), null, null, null);
                Leaderboard.RequestLeaderboardScore(new Leaderboard.GetLeaderboard(codes), null, r => read = r, null);
                Assert.True(world.RunUntil(() => read != null));
                List<ScoreRecord> scores = world.Server.GetScores("weekly");
                // The server ranks best first: 70 comes ahead of 40 even though 40 was posted
                // first.
                Assert.Equal(new int[] { 70, 40 }, scores.Select(s => s.score));
                // The read's order of object IDs must match the server's ranking exactly.
                Assert.Equal(scores.Select(s => s.objectID), read.GetOrder());
            }
        }

        [Fact]
        public void UsersProfileAcquisitionAndFacebookSignInReachTheServer()
        {
            using (World world = new World())
            {
                world.Start();
                string id = world.Server.GetPlayerIds()[0];
                int answers = 0;
                Player read = null;
                // The Facebook ID is an empty string, and the check on the PUT body below expects
                // no facebook_id field, so an empty ID is left out of the request.
                Users.UpdateUser(new Users.UpdateOptions(countryCode: "NZ", name: "Kim", facebookID: ""), null, r => answers++);
                Users.UpdatePlayerAcquisitionData(new Users.UpdatePlayerAcquisitionDataOptions(id, new Player.Acquisition { campaign = "spring" }), null, r => answers++);
                Users.FacebookaAuthenticate(new Users.FBAuthOptions(id, "fb1", "biz", "auth", "install", "en", "plank", "ed", "1"), null, r => answers++);
                // An empty ID list is sent and the first hit is taken as the player, which the
                // name and country checks expect to be the one just updated.
                Users.GetUsers(new Users.UsersOptions(new string[0]), null, r => read = r.GetHitFromIndex<Player>(0));
                // answers counts the three update callbacks, so this waits for all of them as well
                // as the read.
                Assert.True(world.RunUntil(() => read != null && answers == 3));
                Assert.True(read.name == "Kim" && read.country == "NZ");
                Assert.DoesNotContain("facebook_id", world.Server.GetRequests().First(r => r.method == "PUT" && r.path == "/users/" + id).body);
                PlayerRecord player = world.Server.GetPlayer(id);
                // The fourth FBAuthOptions argument, "auth", has to appear in the request body as
                // facebook_auth_code, and the request has to end with status 200.
                Assert.True((string)player.acquisition["campaign"] == "spring" && world.Server.GetRequests().Exists(r => r.path == "/users/facebook-authenticate" && r.status == 200 && r.body.Contains("\"facebook_auth_code\":\"auth\"")));
            }
        }

        [Fact]
        public void GdprConsentListIsKeptByTheServer()
        {
            using (World world = new World())
            {
                world.Start();
                // The second consent keeps the defaults: agreed is false and no time is set.
                Element[] consents = { new Element { consentType = "terms", agreed = true, timeAgreed = 5 }, new Element { consentType = "ads" } };
                GDPRConsentRecord answer = null;
                GDPR.Update(new GDPR.GDPROptions(consents), null, r => answer = r.GetHitFromIndex<GDPRConsentRecord>(0));
                Assert.True(world.RunUntil(() => answer != null));
                Assert.Equal(new string[] { "terms", "ads" }, answer.consentList.Select(e => e.consentType));
                // The flags and the time must survive the round trip, and the list must keep its
                // order.
                Assert.True(answer.consentList[0].agreed && answer.consentList[0].timeAgreed == 5 && !answer.consentList[1].agreed);
            }
        }

        [Fact]
        public void PartialOnlineDataChangesBankAndInventoryAndReturnsThem()
        {
            using (World world = new World())
            {
                world.Start();
                PlayerRecord before = world.Server.GetPlayer(world.Server.GetPlayerIds()[0]);
                // The coin mutation leaves mutationIndex at its default, and the fox takes index
                // 1.
                Mutation coins = new Mutation { amount = 50, objectType = ObjectType.BANK, objectKey = "coin" };
                Mutation fox = new Mutation { mutationIndex = 1, amount = 1, objectType = ObjectType.INVENTORY, objectKey = "char_fox" };
                // The order of this list fixes the hit indexes read below: bank at 0 and inventory
                // at 1.
                string[] returned = { PartialOnlineData.BANK_OBJECT, PartialOnlineData.INVENTORY_OBJECT };
                ResponseObjectHandler answer = null;
                PartialOnlineData.SendPartialOnlineData(new PartialOnlineData.PartialOnlineDataOptions(new List<Mutation> { coins, fox }, returned), null, r => answer = r);
                Assert.True(world.RunUntil(() => answer != null));
                // The result is the balance seen before the send plus 50. For example, 120 coins
                // before gives 170 in the answer.
                Assert.Equal(before.bank["coin"] + 50, answer.GetHitFromIndex<Bank>(0).balances["coin"]);
                Assert.Equal(1, answer.GetHitFromIndex<Inventory>(1).GetInventoryItemBalance("char_fox"));
            }
        }

        [Fact]
        public void AnalyticsAreSentOnlineAndKeptOfflineUntilTheSettingsNextArrive()
        {
            using (World world = new World())
            {
                world.Start();
                // While online, the first press reaches the server as one cosmetics_pressed event.
                World.Find<CustomiseButton>().OnCustomisePressed();
                Assert.True(world.RunUntil(() => CosmeticsPressedEvents(world) == 1));
                // While offline, the second press is written to cached_analytics_0 in the device
                // folder and the server count stays at 1.
                Application.internetReachability = NetworkReachability.NotReachable;
                World.Find<CustomiseButton>().OnCustomisePressed();
                world.RunFrames(30);
                string page = Path.Combine(world.Folder, "cached_analytics_0");
                Assert.True(File.Exists(page) && CosmeticsPressedEvents(world) == 1);
                // Emptying the page drops the second press, so after the restart only the third
                // press arrives and the count becomes 2.
                File.WriteAllText(page, string.Empty);
                World.Find<CustomiseButton>().OnCustomisePressed();
                world.RunFrames(30);
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                world.Restart();
                Assert.True(world.RunUntil(() => CosmeticsPressedEvents(world) == 2));
                // Once the cached events are sent, no page file is left: neither _0 nor _1.
                Assert.False(File.Exists(page) || File.Exists(page.Replace("_0", "_1")));
            }
        }

        private static int CosmeticsPressedEvents(World world)
        {
            // Counts the server's analytics events whose name field is cosmetics_pressed.
            return world.Server.GetAnalyticsEvents().Count(e => (string)e["name"] == "cosmetics_pressed");
        }

        [Fact]
        public void QuestsStartCompleteAndChainAndEarlyEventsAreReplayed()
        {
            using (World world = new World())
            {
                world.Start();
                QuestSystem quests = QuestSystem.Instance;
                Assert.True(quests.Active);
                quests.AddQuest(new Quest("first", "run", "rescue"));
                // "next" waits for a QuestComplete trigger that names "first". Completing "first"
                // therefore starts it, as the check below shows.
                quests.AddQuest(new Quest("next", "QuestComplete", "level", "first"));
                quests.SendQuestTriggerEvent("run");
                Assert.True(quests.IsQuestActive("first") && !quests.IsQuestActive("next"));
                quests.SendQuestObjectiveEvent("rescue");
                Assert.True(quests.IsQuestCompleted("first") && quests.IsQuestActive("next"));
            }

            // A QuestSystem that has not been initialized, used to check that events sent before
            // Initialize are held.
            QuestSystem early = new QuestSystem();
            Quest saved = new Quest("saved", "run", "rescue");
            // Started before it is added, so "saved" is already active, while "held" still waits
            // for its trigger.
            saved.Start();
            early.AddQuest(saved);
            early.AddQuest(new Quest("held", "run", "level"));
            early.SendQuestTriggerEvent("run");
            early.SendQuestObjectiveEvent("rescue");
            // Before Initialize, "run" starts nothing and "rescue" completes nothing.
            Assert.True(early.IsQuestActive("saved") && !early.IsQuestActive("held"));
            // Initialize replays the held run and rescue events: "saved" completes and "held"
            // starts.
            early.Initialize();
            Assert.True(early.IsQuestCompleted("saved") && early.IsQuestActive("held"));
        }

        [Fact]
        public void IntValueComparissonBranches()
        {
            System.Func<int, int, string, bool> compare = QuestSystem.IntValueComparisson;
            Assert.True(compare(5, 5, ">=") && compare(5, 5, "<=") && compare(6, 5, ">") && compare(4, 5, "<") && compare(5, 5, "=="));
            // An operator that is not handled, such as "!=", gives false.
            Assert.False(compare(4, 5, ">=") || compare(6, 5, "<=") || compare(5, 5, ">") || compare(5, 5, "<") || compare(3, 5, "!="));
        }

        [Fact]
        public void ResetQuestReturnsItToWaitingOnce()
        {
            QuestSystem quests = new QuestSystem();
            quests.Initialize();
            Quest quest = new Quest("first", "run", "rescue");
            quests.AddQuest(quest);
            quests.SendQuestTriggerEvent("run");
            quests.SendQuestObjectiveEvent("rescue");
            quests.ResetQuest(quest);
            // Resetting a second time changes nothing more: the completed count is 0 and the quest
            // can be started again.
            quests.ResetQuest(quest);
            Assert.Equal(0, quests.GetCompletedQuestCount());
            // The first StartQuest returns the quest. The second returns null because the quest is
            // already active, and only one quest counts as active.
            Assert.True(quests.StartQuest("first") == quest && quests.StartQuest("first") == null && quests.GetActiveQuestCount() == 1);
        }

        [Fact]
        public void ForceCompleteQuestsStartsNoChainedQuest()
        {
            QuestSystem quests = new QuestSystem();
            quests.Initialize();
            quests.AddQuest(new Quest("first", "run", "rescue"));
            quests.AddQuest(new Quest("next", "QuestComplete", "level", "first"));
            // The unknown name is passed over. Force-completing "first" does not fire the chain,
            // so "next" stays waiting and nothing is active.
            quests.ForceCompleteQuests(new List<string> { "first", "unknown" });
            Assert.True(quests.IsQuestCompleted("first") && quests.SearchWaitingQuestByName("first") == null);
            Assert.True(quests.GetActiveQuestCount() == 0 && quests.SearchWaitingQuestByName("next") != null);
        }
    }
}
