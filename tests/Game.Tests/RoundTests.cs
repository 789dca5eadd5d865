/*
 * Plays rounds through the InputTouchArea. Plank holds the touch for a number of frames, releases
 * it, then runs more frames so the pawn can cross or fall. Played starts the World once, marks the
 * tutorial as played and restarts, giving a start without the tutorial. Private fields and
 * animator states are read through Host.Scene.Get. The tests cover both tutorial variants, scoring
 * and failing, rescues, prizes, widgets, input while the pawn turns, and how continuing after a
 * fail puts the trail back.
 */
using System;
using System.Linq;
using Core.Utils;
using Host;
using PlankServerObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RoundTests
    {
        // Frames of touch: the plank grows 0.1 a frame; the next platform is 2 to 3 away.
        private const int GOOD = 25;
        /// <summary>
        /// Worked through: GOOD makes 2.5 and lands, SHORT makes 1.0 and falls into the gap, LONG
        /// makes 4.0 and overshoots.
        /// </summary>
        private const int SHORT = 10;
        private const int LONG = 40;
        /// <summary>
        /// The distance from one platform to the next, used below to place positions along z.
        /// </summary>
        private const float NEXT = Gameplay.PLATFORM_WIDTH + Gameplay.PLATFORM_GAP;

        private static void Plank(World world, int holdFrames, int afterFrames = 60)
        {
            // The pointer goes down to start the plank growing and up to drop it. afterFrames, 60
            // by default, gives the pawn time to walk or fall.
            World.Find<InputTouchArea>().OnPointerDown(new PointerEventData());
            world.RunFrames(holdFrames);
            World.Find<InputTouchArea>().OnPointerUp(new PointerEventData());
            world.RunFrames(afterFrames);
        }

        // The next start of a device that has played the tutorial.
        private static World Played()
        {
            World world = new World().Start();
            // The flag only changes behaviour on the next start, hence the restart.
            SaveDataManager.SetBool("tutorial_played", true);
            return world.Restart();
        }

        private static void Press(World world, Action button)
        {
            button();
            world.RunFrames(30);
        }

        private static string Anim(object owner, string uiAnimator)
        {
            // Takes the Animator held in m_animator of the UI animator field and returns its
            // current state name.
            return ((Animator)Scene.Get(Scene.Get(owner, uiAnimator), "m_animator")).GetCurrentStateName();
        }

        private static bool StartScreenShown()
        {
            // Instantiated objects carry a "(Clone)" suffix, so the name is matched with it.
            return Engine.FindAll<UI.Screen>().Any(s => s.name == PlankScreenManager.START_SCREEN_NAME + "(Clone)");
        }

        private static string TextOf(Component owner, string field = "m_text")
        {
            return ((Text)Scene.Get(owner, field)).text;
        }

        [Fact]
        public void Ftue1ShowsTheHandThenLetsPlayEndsIt()
        {
            using World world = new World().Start();
            FTUE1 ftue1 = World.Find<FTUE1>();
            // A fresh start is put in group "A", which shows FTUE1.
            Assert.Equal("A", SaveDataManager.GetString("FTUE_AB", string.Empty));
            Assert.Equal("HandPress", Anim(ftue1, "m_ftueHand"));
            Plank(world, GOOD, 0);
            // The hand goes idle while the plank is dropped and returns to HandPress 60 frames
            // later.
            Assert.Equal("HandIdle", Anim(ftue1, "m_ftueHand"));
            world.RunFrames(60);
            Assert.Equal("HandPress", Anim(ftue1, "m_ftueHand"));
            Assert.Equal("Normal", Anim(ftue1, "m_letsPlayButton"));

            Press(world, ftue1.OnLetsPlayPressed);
            // Let's Play saves the tutorial as played and shows the start screen with a score of
            // 0. Because of the saved flag, a restart shows the start screen again.
            Assert.True(SaveDataManager.GetBool("tutorial_played", false) && StartScreenShown());
            Assert.Equal("0", TextOf(World.Find<ScoreUI>(), "m_scoreUI"));
            world.Restart();
            Assert.True(StartScreenShown());
        }

        [Fact]
        public void Ftue2MessagesFollowTheInstructionsUntilItEnds()
        {
            using World world = new World().Start();
            // Group "B" shows FTUE2 after the restart.
            SaveDataManager.SetString("FTUE_AB", "B");
            world.Restart();
            GameObject[] messages = (GameObject[])Scene.Get(World.Find<FTUE2>(), "m_text_messages");
            // The index of the message that is currently active, or -1 if none is.
            Func<int> shown = () => Array.FindIndex(messages, m => m.activeSelf);
            Assert.Equal(FTUE2.HOLD_INSTRUCTION, shown());
            Plank(world, GOOD);
            Assert.Equal(FTUE2.HOLD2_INSTRUCTION, shown());

            Plank(world, GOOD);
            // After the second good plank the tutorial is marked as played and the start screen
            // appears.
            Assert.True(SaveDataManager.GetBool("tutorial_played", false) && StartScreenShown());
        }

        [Fact]
        public void ThreeCrossingsScoreThreeATooLongPlankFailsAndResetStartsAtZero()
        {
            using World world = Played();
            Press(world, Gameplay.Instance.OnContinuePressed);
            // a character with no turning sounds still turns
            PlayerModelAccessor accessor = (PlayerModelAccessor)InventoryItemThemeManager.Instance.GetCurrentlyEquippeditemFromCatagory(PlayerPawn.INVENTORY_CATEGORY);
            // With both sound lists empty, the turns during the crossings below still have to
            // complete.
            accessor.turningSounds = accessor.nonVocalTurningSounds = new Core.Audio.AudioClipReference[0];
            Plank(world, GOOD);
            Plank(world, GOOD);
            Plank(world, GOOD);
            Assert.Equal("3", TextOf(World.Find<ScoreUI>(), "m_scoreUI"));
            // The 90 frames after release let the fall finish before WasTooLong is checked.
            Plank(world, LONG, 90);
            Assert.True(Gameplay.Instance.WasTooLong());

            Press(world, Gameplay.Instance.OnRestartPressed);
            Assert.Equal("0", TextOf(World.Find<ScoreUI>(), "m_scoreUI"));
            Plank(world, GOOD);
            world.Restart();
            // The round after the reset scored 1, but after the restart the score shows 0 and the
            // best stays 3.
            Assert.Equal("0", TextOf(World.Find<ScoreUI>(), "m_scoreUI"));
            Assert.Equal(3, ScoreManager.Instance.bestScore);
        }

        [Fact]
        public void ReachingACagedAnimalRescuesItAndItFollows()
        {
            using World world = Played();
            // The first round, begun before the inventory came: a caged animal waits on platform 3.
            FollowController animal = World.Find<FollowController>();
            int events = 0;
            GameEvents.AnimalUnlocked += a => events++;
            GameEvents.AnimalUnlockAnimComplete += a => events++;
            Plank(world, GOOD);
            Plank(world, GOOD);
            Plank(world, GOOD, 0);
            // The rescue fires AnimalUnlocked first. The heart animation is the animal's last
            // child and is shown while the unlock animation plays. Its completion brings the count
            // to 2.
            Assert.True(world.RunUntil(() => events == 1, 60));
            Transform heart = animal.transform.GetChild(animal.transform.childCount - 1);
            Assert.True(heart.name.StartsWith("m_heartAnim") && heart.gameObject.activeInHierarchy);
            world.RunFrames(60);
            Assert.Equal(2, events);

            Plank(world, GOOD);
            // After the next crossing the rescued animal stays within 2 units of the pawn.
            Assert.True((World.Find<PlayerPawn>().transform.position - animal.transform.position).magnitude < 2f);
        }

        [Fact]
        public void ThePawnTouchingAPrizeCollectsIt()
        {
            using World world = Played();
            // One crossing fewer than PRIZE_INTERVAL, so the next plank reaches the prize.
            for (int i = 1; i < Gameplay.PRIZE_INTERVAL; i++)
            {
                Plank(world, GOOD, 90);
            }
            Prize prize = World.Find<Prize>();
            int bonus = 0;
            GameEvents.BonusCollected += () => bonus++;

            Plank(world, GOOD, 0);
            Assert.True(world.RunUntil(() => bonus == 1, 60));
            // The bonus flag is saved while the prize still exists. It is destroyed within 20
            // frames, which the Unity null check below sees.
            Assert.True(SaveDataManager.GetBool("bonus_prize_available", false) && prize != null);
            world.RunFrames(20);
            Assert.True(prize == null);
        }

        [Fact]
        public void RescueWidgetAndMultiplierTextShowThenGo()
        {
            using World world = new World().Start();
            bool called = false;
            var widget = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Widgets/RescueAnimalWidget") as GameObject).GetComponent<RescueAnimalWidget>();
            widget.Configure("Fox rescued!", () => called = true);
            Assert.Equal("Fox rescued!", TextOf(widget));
            world.RunFrames(20);
            // Within 20 frames the widget calls back and destroys itself.
            Assert.True(called && widget == null);

            var multiplier = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Widgets/MultiplierText") as GameObject).GetComponent<MultiplierText>();
            // Its life is shortened to 0.5 so it is gone within 20 frames. The text is "x"
            // followed by the multiplier.
            Scene.Set(multiplier, "m_lifeSpan", 0.5f);
            multiplier.SetMultiplier(1.5f);
            Assert.Equal("x1.5", TextOf(multiplier));
            world.RunFrames(20);
            Assert.True(multiplier == null);
        }

        [Fact]
        public void ATooShortPlankDropsThePawnInTheGap()
        {
            using World world = Played();
            Plank(world, SHORT);
            // A short plank is a fail that is not too long, and the pawn stops short of the next
            // platform's z.
            Assert.True(Gameplay.Instance.HasFailed() && !Gameplay.Instance.WasTooLong() && World.Find<PlayerPawn>().transform.position.z < NEXT);
        }

        [Fact]
        public void WhileThePawnTurnsInputWaitsAsSetAndTheSoundIsNeverVocalTwiceRunning()
        {
            using World world = Played();
            Plank(world, GOOD, 0);
            world.RunUntil(() => Gameplay.Instance.GetNumPlatforms() == 1);
            // By default a plank pressed while the pawn turns does nothing: one platform is still
            // passed and there is no fail.
            Plank(world, GOOD);
            Assert.True(Gameplay.Instance.GetNumPlatforms() == 1 && !Gameplay.Instance.HasFailed());

            PlankGameSettingsManager.Instance.GetGameSettings().gameplaySettings.plankWaitsForPlayerToTurn = false;
            Plank(world, GOOD, 0);
            world.RunUntil(() => Gameplay.Instance.GetNumPlatforms() == 2);
            Plank(world, GOOD);
            // With the wait off, the plank pressed during the turn counts, giving 3 platforms.
            Assert.Equal(3, Gameplay.Instance.GetNumPlatforms());

            PlayerPawn pawn = World.Find<PlayerPawn>();
            string vocal = string.Empty;
            for (int i = 0; i < 30; i++)
            {
                pawn.RotateToFacePlatform(pawn.GetTargetPlatfrom());
                world.RunFrames(4);
                // Records V when the last turning sound was vocal. Across 30 turns there must be
                // some V and never two in a row.
                vocal += (bool)Scene.Get(pawn, "m_lastTurningSoundWasVocal") ? "V" : "-";
            }
            Assert.Contains("V", vocal);
            Assert.DoesNotContain("VV", vocal);
        }

        [Fact]
        public void AfterAFailContinueRevertsTheTrailToItsStoredState()
        {
            using World world = Played();
            Press(world, Gameplay.Instance.OnRestartPressed);
            PlayerPawn pawn = World.Find<PlayerPawn>();
            FollowController animal = World.Find<FollowController>();
            GameObject model = ((Transform)Scene.Get(animal, "m_modelContainer")).gameObject;
            Plank(world, GOOD);
            Plank(world, GOOD);
            // Too long from platform 2: the pawn runs over the animal on platform 3 and falls.
            Plank(world, LONG, 90);
            Press(world, Gameplay.Instance.OnContinuePressed);
            // Continuing puts the animal on the pawn with its model hidden. After the next
            // crossing the model shows again and the animal is past the second platform at normal
            // scale.
            Assert.True(animal.transform.position.Equals(pawn.transform.position) && !model.activeSelf);
            Plank(world, GOOD);
            Assert.True(model.activeSelf && animal.transform.position.z > 2 * NEXT);
            Assert.Equal(Vector3.one, animal.transform.localScale);

            Vector3 stored = animal.transform.position;
            Plank(world, LONG, 90);
            // A second too-long fail moves the animal away from the position it had after the
            // crossing.
            Assert.NotEqual(stored, animal.transform.position);
            // Ended at 2, continued, ended at 3: 3 XP in all, one game, best 3.
            Assert.True(Core.XP.XPManager.Instance.GetXP() == 3 && SaveDataManager.GetInt(BucketGameplay.GAMES_PLAYED, 0) == 1 && ScoreManager.Instance.bestScore == 3);
            Press(world, Gameplay.Instance.OnContinuePressed);
            // Continuing puts the animal back at the stored position, and play goes on to a fourth
            // platform.
            Assert.Equal(stored, animal.transform.position);
            Plank(world, GOOD);
            Assert.Equal(4, Gameplay.Instance.GetNumPlatforms());
        }
    }
}
