/*
 * A small state machine drives the round. A press in WAITING starts GROWING; the release lays the
 * plank and starts CROSSING; and Update moves the pawn each frame until it reaches the walk
 * target. At that point Cross appends a platform and returns to WAITING, or Fall starts FALLING,
 * which becomes OVER through EndRound after FALL_TIME. Every platform, the plank and anything
 * placed on a platform are children of m_world, so HandleReset can clear a round by destroying
 * that one object before StartRound builds the next. HandleContinue keeps the world, the score and
 * the platform counters, and replaces only the pawn and the plank. Event handlers are added in
 * Init and removed in OnDestroy.
 */
using System.Collections.Generic;
using Core.Utils;
using Core.XP;
using UI;
using UnityEngine;

/// <summary>
/// The round. Platforms stand in a row along +z, PLATFORM_WIDTH wide with PLATFORM_GAP between
/// them. While the touch is held a plank grows from the pawn's platform at PLANK_GROWTH_SPEED;
/// on release it is laid across the gap. A plank that reaches the next platform without
/// overshooting it (PLATFORM_GAP to PLATFORM_GAP + PLATFORM_WIDTH long) takes the pawn across and
/// scores a point; a shorter one drops the pawn into the gap, a longer one (WasTooLong) throws it
/// past the platform. After a fall the round ends: the score is given as XP (after a continue, the
/// points scored since the previous end; the round counts once as a game played). Every
/// CAGED_ANIMAL_INTERVAL-th platform holds a caged animal the player does not own yet (placed when
/// the inventory arrives if the round began before it), every PRIZE_INTERVAL-th a prize.
/// GameEvents.Reset starts a new round, GameEvents.Continue puts the pawn back after a fall.
/// In the tutorial the round tells FTUE what to show and starts again after a fall; its end starts a new round.
/// </summary>
public class Gameplay : MonoSingleton<Gameplay>
{
    public const float PLATFORM_WIDTH = 1f;
    public const float PLATFORM_GAP = 2f;
    public const float PLANK_GROWTH_SPEED = 3f;
    public const float WALK_SPEED = 3f;
    /// <summary>
    /// The number of seconds the round stays in FALLING before EndRound runs.
    /// </summary>
    public const float FALL_TIME = 1f;
    /// <summary>
    /// StartRound builds PLATFORMS_AHEAD + 1 platforms, at indices 0 to 3, and each crossing
    /// appends one more. The pawn therefore always has three platforms ahead of it, so
    /// m_currentPlatform + 1 always exists.
    /// </summary>
    public const int PLATFORMS_AHEAD = 3;
    public const int CAGED_ANIMAL_INTERVAL = 3;
    /// <summary>
    /// Both intervals test the platform index. For example, platform 15 is a multiple of both 3 and
    /// 5, so it gets a caged animal and a prize.
    /// </summary>
    public const int PRIZE_INTERVAL = 5;
    public const float FOLLOW_DISTANCE = 1f;
    public const int FTUE2_CROSSINGS = 2;
    public const string FOLLOWER_PREFAB = "Prefabs/FollowController";
    public const string PRIZE_PREFAB = "Prefabs/Prize";

    private enum State
    {
        WAITING,
        GROWING,
        CROSSING,
        FALLING,
        OVER
    }

    [SerializeField]
    private PlayerPawn m_playerPawn;

    private State m_state = State.WAITING;
    private Transform m_world;
    private List<Transform> m_platforms = new List<Transform>();
    private int m_currentPlatform;
    /// <summary>
    /// Starts at 0 in StartRound and goes up together with m_currentPlatform in Cross, so it counts
    /// the crossings made this round. Continue does not reset it.
    /// </summary>
    private int m_numPlatforms;
    private Transform m_plank;
    /// <summary>
    /// Length in world units. It is also the plank's z scale.
    /// </summary>
    private float m_plankLength;
    private Vector3 m_walkTarget;
    private float m_fallTimer;
    private bool m_hasFailed;
    private bool m_wasTooLong;
    /// <summary>
    /// False until the first EndRound of a round. Its negation goes to ScoreManager.EndRound, so
    /// any later end after a continue passes false.
    /// </summary>
    private bool m_hasEnded;
    /// <summary>
    /// The part of the score already given as XP. For example, a round that ends at 4, continues
    /// and ends again at 7 gives 4 and then 7 - 4 = 3, leaving this at 7.
    /// </summary>
    private int m_scoreGiven;
    /// <summary>
    /// FTUE_NULL_ID outside the tutorials. ShowInstruction only reaches FTUE when this matches the
    /// tutorial it names.
    /// </summary>
    private int m_tutorialID = FTUE.FTUE_NULL_ID;

    protected override void Init()
    {
        InputEvents.Input += HandleInput;
        GameEvents.Reset += HandleReset;
        GameEvents.Continue += HandleContinue;
        Core.Events.InventoryEvents.InventoryFetched += HandleInventoryFetched;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        InputEvents.Input -= HandleInput;
        GameEvents.Reset -= HandleReset;
        GameEvents.Continue -= HandleContinue;
        Core.Events.InventoryEvents.InventoryFetched -= HandleInventoryFetched;
    }

    protected override void Start()
    {
        base.Start();
        StartRound();
    }

    public PlayerPawn GetPlayerPawn()
    {
        return m_playerPawn;
    }

    public bool HasFailed()
    {
        return m_hasFailed;
    }

    public bool WasTooLong()
    {
        return m_wasTooLong;
    }

    public int GetNumPlatforms()
    {
        return m_numPlatforms;
    }

    #region Buttons
    public void OnRestartPressed()
    {
        GameEvents.SendResetEvent();
    }

    /// <summary>
    /// Continue is sent only after a failed crossing, when m_plank still exists for HandleContinue
    /// to destroy.
    /// </summary>
    public void OnContinuePressed()
    {
        if (m_hasFailed)
        {
            GameEvents.SendContinueEvent();
        }
    }
    #endregion

    #region Tutorial
    public void StartFTUE1Loop()
    {
        m_tutorialID = FTUE.FTUE1_ID;
        ShowWaitingInstruction();
    }

    public void StartFTUE2Loop()
    {
        m_tutorialID = FTUE.FTUE2_ID;
        ShowWaitingInstruction();
    }

    public void FinishFTUE()
    {
        // The id is cleared before the reset, so the round that the reset starts sends no tutorial
        // instructions.
        m_tutorialID = FTUE.FTUE_NULL_ID;
        FTUE.Instance.CancelFTUE();
        GameEvents.SendResetEvent();
        PlankScreenManager.PushScreen(ScreenID.START_SCREEN, false);
    }

    // Tells the tutorial what to show while its loop runs, in that tutorial's own instructions.
    private void ShowInstruction(int tutorialID, int instruction)
    {
        // Callers often ask for both tutorials in a row, and this check makes only the running
        // tutorial's instruction take effect.
        if (m_tutorialID == tutorialID)
        {
            FTUE.Instance.UpdateTutorialState(instruction);
        }
    }

    private void ShowWaitingInstruction()
    {
        ShowInstruction(FTUE.FTUE1_ID, FTUE1.HOLD_INSTRUCTION);
        // FTUE2 shows HOLD before its first crossing and HOLD2 after it.
        ShowInstruction(FTUE.FTUE2_ID, m_numPlatforms == 0 ? FTUE2.HOLD_INSTRUCTION : FTUE2.HOLD2_INSTRUCTION);
    }
    #endregion

    private void StartRound()
    {
        // A new parent is made for each round. HandleReset destroys the previous one before
        // calling this.
        m_world = new GameObject("World").transform;
        m_platforms.Clear();
        m_currentPlatform = 0;
        m_numPlatforms = 0;
        MonoSingleton<ScoreManager>.Instance.ResetScore();
        m_hasFailed = false;
        m_wasTooLong = false;
        m_hasEnded = false;
        m_scoreGiven = 0;
        m_state = State.WAITING;

        for (int i = 0; i <= PLATFORMS_AHEAD; i++)
        {
            AddPlatform();
        }

        PlacePawnOnCurrentPlatform();
        ShowWaitingInstruction();
    }

    private void AddPlatform()
    {
        int index = m_platforms.Count;
        Transform platform = new GameObject("Platform " + index).transform;
        platform.SetParent(m_world);
        // Platform centres are index × 3 apart, so platform 2 sits at z = 6. With a width of 1,
        // the edge-to-edge gap is 2.
        platform.position = Vector3.forward * index * (PLATFORM_WIDTH + PLATFORM_GAP);
        m_platforms.Add(platform);

        // The index > 0 test keeps the starting platform empty.
        if (index > 0 && index % CAGED_ANIMAL_INTERVAL == 0)
        {
            AddCagedAnimal(platform);
        }

        if (index > 0 && index % PRIZE_INTERVAL == 0)
        {
            Instantiate<GameObject>(Resources.Load(PRIZE_PREFAB) as GameObject, platform, false);
        }
    }

    // The inventory arrived after the round began: the platforms ahead that should hold a caged animal get one.
    private void HandleInventoryFetched()
    {
        // The scan starts past the pawn's platform, so the platform it stands on and those behind
        // it are skipped. The FollowController check stops a second animal from being added where
        // AddPlatform already placed one.
        for (int i = m_currentPlatform + 1; i < m_platforms.Count; i++)
        {
            if (i % CAGED_ANIMAL_INTERVAL == 0 && m_platforms[i].GetComponentInChildren<FollowController>() == null)
            {
                AddCagedAnimal(m_platforms[i]);
            }
        }
    }

    private void AddCagedAnimal(Transform platform)
    {
        EvrarioObjects.InventoryItem item = MonoSingleton<XPManager>.Instance.CalculateItemToUnlock();
        // When XPManager gives no item, the platform stays empty. HandleInventoryFetched may fill
        // it later.
        if (item == null)
        {
            return;
        }

        PlayerModelAccessor accessor = (PlayerModelAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);
        FollowController animal = Instantiate<GameObject>(Resources.Load(FOLLOWER_PREFAB) as GameObject, platform, false).GetComponent<FollowController>();
        animal.Config(m_playerPawn, accessor, FOLLOW_DISTANCE, true);
    }

    private void PlacePawnOnCurrentPlatform()
    {
        m_playerPawn.transform.position = m_platforms[m_currentPlatform].position;
        // This needs the next platform, which PLATFORMS_AHEAD guarantees.
        m_playerPawn.RotateToFacePlatform(m_platforms[m_currentPlatform + 1], true);
    }

    private void HandleInput(InputEvents.PressType pressType)
    {
        if (pressType == InputEvents.PressType.DOWN)
        {
            // Presses in any other state, or while the pawn refuses input, are ignored.
            if (m_state == State.WAITING && m_playerPawn.AllowInput())
            {
                m_state = State.GROWING;
                m_plankLength = 0f;
                m_plank = new GameObject("Plank").transform;
                m_plank.SetParent(m_world);
                // The plank starts at the far edge of the current platform and is scaled along +z
                // from there. It reaches the next platform at a length of 2 and that platform's
                // far edge at a length of 3.
                m_plank.position = m_platforms[m_currentPlatform].position + Vector3.forward * PLATFORM_WIDTH * 0.5f;
                ShowInstruction(FTUE.FTUE2_ID, FTUE2.KEEP_HOLDING_INSTRUCTION);
            }
        }
        else if (m_state == State.GROWING)
        {
            LayPlank();
        }
    }

    protected override void Update()
    {
        base.Update();

        if (m_state == State.GROWING)
        {
            // wasShort is taken before growing, so RELEASE is shown once, on the frame the length
            // crosses PLATFORM_GAP. For example, going from 1.98 to 2.03 at 0.05 per frame
            // triggers it.
            bool wasShort = m_plankLength < PLATFORM_GAP;
            m_plankLength += PLANK_GROWTH_SPEED * Time.deltaTime;
            m_plank.localScale = new Vector3(1f, 1f, m_plankLength);

            if (wasShort && m_plankLength >= PLATFORM_GAP)
            {
                ShowInstruction(FTUE.FTUE1_ID, FTUE1.RELEASE_INSTRUCTION);
                ShowInstruction(FTUE.FTUE2_ID, FTUE2.RELEASE_INSTRUCTION);
            }
        }
        else if (m_state == State.CROSSING)
        {
            Walk();
        }
        else if (m_state == State.FALLING)
        {
            m_fallTimer += Time.deltaTime;
            if (m_fallTimer >= FALL_TIME)
            {
                EndRound();
            }
        }

        // Checked every frame. FTUE1 ends as soon as Play has been pressed.
        if (m_tutorialID == FTUE.FTUE1_ID && FTUE.Instance.PlayHasBeenPressed)
        {
            m_tutorialID = FTUE.FTUE_NULL_ID;
            FTUE.Instance.TransitionOrEndTutorial();
        }
    }

    private void LayPlank()
    {
        // Both bounds count as success. A length of 2.5 crosses, 1.9 falls short, and 3.2 is too
        // long because it exceeds 3.
        m_hasFailed = m_plankLength < PLATFORM_GAP || m_plankLength > PLATFORM_GAP + PLATFORM_WIDTH;
        m_wasTooLong = m_plankLength > PLATFORM_GAP + PLATFORM_WIDTH;

        if (m_hasFailed)
        {
            // After a failed lay, the pawn walks to the plank's far end instead of the next
            // platform.
            m_walkTarget = m_plank.position + Vector3.forward * m_plankLength;
        }
        else
        {
            m_walkTarget = m_platforms[m_currentPlatform + 1].position;
        }

        MonoSingleton<TrailController>.Instance.StoreState();
        m_state = State.CROSSING;
        m_playerPawn.Walk();
        ShowInstruction(FTUE.FTUE2_ID, FTUE2.NULL_INSTRUCTION);
    }

    private void Walk()
    {
        Vector3 toTarget = m_walkTarget - m_playerPawn.transform.position;
        float step = WALK_SPEED * Time.deltaTime;

        // The pawn moves at most one step per frame and snaps to the target once it is within that
        // step.
        if (toTarget.magnitude > step)
        {
            m_playerPawn.transform.position += toTarget.normalized * step;
            return;
        }

        m_playerPawn.transform.position = m_walkTarget;

        if (m_hasFailed)
        {
            Fall();
        }
        else
        {
            Cross();
        }
    }

    private void Cross()
    {
        // The pawn advances and a platform is appended, which keeps three platforms ahead.
        m_currentPlatform++;
        m_numPlatforms++;
        AddPlatform();
        MonoSingleton<ScoreManager>.Instance.AddScore(1);

        m_state = State.WAITING;
        m_playerPawn.IdleInGame();
        m_playerPawn.RotateToFacePlatform(m_platforms[m_currentPlatform + 1], true);

        if (m_tutorialID == FTUE.FTUE1_ID && m_numPlatforms == 1)
        {
            FTUE.Instance.EnableLetsPlayButton();
        }

        // FTUE2 ends after FTUE2_CROSSINGS crossings. Until then, the waiting instruction is shown
        // again.
        if (m_tutorialID == FTUE.FTUE2_ID && m_numPlatforms >= FTUE2_CROSSINGS)
        {
            m_tutorialID = FTUE.FTUE_NULL_ID;
            FTUE.Instance.TransitionOrEndTutorial();
        }
        else
        {
            ShowWaitingInstruction();
        }
    }

    private void Fall()
    {
        m_state = State.FALLING;
        m_fallTimer = 0f;

        if (m_wasTooLong)
        {
            m_playerPawn.ThrowForward();
            m_playerPawn.Falling();
        }
        else
        {
            // The gap's middle lies 1.5 past the platform centre. For example, a platform at z = 6
            // gives z = 7.5, and the pawn is thrown one unit below that point.
            Vector3 gapMiddle = m_platforms[m_currentPlatform].position + Vector3.forward * (PLATFORM_WIDTH + PLATFORM_GAP) * 0.5f;
            m_playerPawn.ThrowIntoTheAbyss(gapMiddle + Vector3.down);
        }
    }

    private void EndRound()
    {
        m_state = State.OVER;

        // Tutorial rounds give no score or XP and restart straight away.
        if (m_tutorialID != FTUE.FTUE_NULL_ID)
        {
            GameEvents.SendResetEvent();
            return;
        }

        // Only the points scored since the previous end of this round are given.
        int score = MonoSingleton<ScoreManager>.Instance.Score - m_scoreGiven;
        MonoSingleton<ScoreManager>.Instance.EndRound(!m_hasEnded);
        m_hasEnded = true;
        m_scoreGiven += score;

        // The double-XP button may be absent. When it is present, it gets the same score as
        // GiveXP.
        DoubleXPButton doubleXPButton = FindObjectOfType<DoubleXPButton>();
        if (doubleXPButton != null)
        {
            doubleXPButton.Config(score);
        }

        MonoSingleton<XPManager>.Instance.GiveXP(score);
    }

    private void HandleReset()
    {
        // Destroying the world removes every platform, the plank, the animals and the prizes
        // together.
        Destroy(m_world.gameObject);
        StartRound();
    }

    private void HandleContinue()
    {
        // Fall never advanced m_currentPlatform, so the pawn goes back to the platform it fell
        // from. The score, m_numPlatforms and m_hasEnded are kept.
        Destroy(m_plank.gameObject);
        m_hasFailed = false;
        m_wasTooLong = false;
        m_state = State.WAITING;
        m_playerPawn.Reset();
        PlacePawnOnCurrentPlatform();
        ShowWaitingInstruction();
    }
}
