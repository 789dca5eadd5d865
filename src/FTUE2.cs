/*
 * Runs the second tutorial variant, which guides the player with hand animations and one text
 * message per instruction. Start skips straight to the start screen if "tutorial_played" is saved;
 * otherwise it shows the content and starts the Gameplay FTUE2 loop. FTUE calls ShowTutorial with
 * each instruction, and that one value picks both the hand animation and the visible message.
 * CancelFTUE hides the content and saves the completion flag that suppresses the tutorial on later
 * launches. Unlike the first variant, it has no play button.
 */
using Core.Utils;
using Evrario.Utils;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UI;

public class FTUE2 : MonoSingleton<FTUE2>
{
    const string ANIM_HANDPRESSING = "HandPressingRepeatedly2";
    const string ANIM_HANDHOLDING = "HandPress";
    const string ANIM_HANDRELEASING = "HandLiftOff";
    const string ANIM_HIDE = "HandHiding";

    GameObject m_ftueGameObject;
    bool m_onCooldown = false;
    public const int HOLD_INSTRUCTION = 0;
    public const int RELEASE_INSTRUCTION = 1;
    public const int KEEP_HOLDING_INSTRUCTION = 2;
    public const int HOLD2_INSTRUCTION = 3;
    public const int NULL_INSTRUCTION = 4;
    

    [SerializeField]
    private UIAnimator m_ftueHand;

    [SerializeField]
    private GameObject m_ftueContent;

    /// <summary>
    /// Indexed by instruction value: element i is shown only when the instruction equals i.
    /// </summary>
    [SerializeField]
    private GameObject[] m_text_messages;

    [SerializeField]
    private Theme m_ftueTheme;
	
	private bool m_playHasBeenPressed;
	public bool PlayHasBeenPressed
	{
		get
		{
			return m_playHasBeenPressed;
		}
	}

    protected override void Init()
    {
        
    }
	
	public bool GetActive()
    {
        return (!SaveDataManager.GetBool("tutorial_played", false));
    }

    protected override void Awake()
    {
        base.Awake();
        EvrarioEvents.GameSettingsUpdated += HandleRecievedGameSettings;
    }

    protected override void Start()
    {
        base.Start();
		
		if (SaveDataManager.GetBool("tutorial_played", false))
        {
            m_ftueContent.SetActive(false);
            PlankScreenManager.PushScreen(ScreenID.START_SCREEN, false);
        }
        else
        {
            Begin();
        }
		
    }

	private void Begin()
	{
		m_ftueContent.SetActive(true);
        // In the group that plays both tutorials, the first tutorial's Begin has already pushed
        // the gameplay screen, so it is not pushed a second time.
        if (MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID() != FTUE.FTUEBOTH_ID)
        {
            PlankScreenManager.PushScreen(ScreenID.GAMEPLAY_SCREEN, false);
        }

        transform.SetAsLastSibling();
		m_ftueTheme.ApplyAll(1f);
		
		Gameplay.Instance.StartFTUE2Loop();
	}
	
    /// <summary>
    /// KEEP_HOLDING and HOLD2 play the same holding clip; values outside 0 to 4 leave the current
    /// animation unchanged, and nothing plays while the hand is inactive.
    /// </summary>
    public void UpdateFTUEHand(int instruction)
    {
        if (m_ftueHand.isActiveAndEnabled)
        {
            if (instruction == HOLD_INSTRUCTION)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDPRESSING);
            }
            else if (instruction == HOLD2_INSTRUCTION)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDHOLDING);
            }
            else if (instruction == RELEASE_INSTRUCTION)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDRELEASING);
            }
            else if (instruction == KEEP_HOLDING_INSTRUCTION)
            {
                m_ftueHand.PlayAnimation(ANIM_HANDHOLDING);
            }
            else if(instruction == NULL_INSTRUCTION)
            {
                m_ftueHand.PlayAnimation(ANIM_HIDE);
            }
        }
    }
	
    protected override void OnDestroy()
    {
        base.OnDestroy();
        EvrarioEvents.GameSettingsUpdated -= HandleRecievedGameSettings;
    }

    private void HandleRecievedGameSettings()
    {

    }
	
	
	/// <summary>
	/// For example, instruction 1 (RELEASE_INSTRUCTION) plays the lift-off clip and leaves only
	/// m_text_messages[1] visible. NULL_INSTRUCTION (4) hides the hand and, if there are fewer than
	/// five messages, hides every message.
	/// </summary>
	public void ShowTutorial(int instruction)
    {
        UpdateFTUEHand(instruction);

        // Clearing every message first ensures that at most one remains visible after the second
        // loop.
        for (int i = 0; i < m_text_messages.Length; ++i)
        {
            m_text_messages[i].SetActive(false);
        }

        for (int i = 0; i < m_text_messages.Length; ++i)
        {
            if(i == instruction)
            {
                m_text_messages[i].SetActive(true);
            }
        }
    }
    

    public void CancelFTUE()
    {
        m_ftueContent.SetActive(false);
        SaveDataManager.SetBool("tutorial_played", true);
    }
    
}
