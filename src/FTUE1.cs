/*
 * Runs the first tutorial variant. On Start it skips to the start screen if "tutorial_played" is
 * saved. Otherwise it shows its content, switches to the gameplay screen with a disabled play
 * button and starts the Gameplay FTUE1 loop. While it runs, FTUE forwards hold and release
 * instructions that animate a hand, and later enables the play button. Pressing that button hides
 * the button and the hand and records the press for FTUE.PlayHasBeenPressed.
 */
using Core.Utils;
using Evrario.Utils;
using UnityEngine;
using UI;
using Core.Audio;

public class FTUE1 : MonoSingleton<FTUE1>
{
    const string ANIM_HANDPRESSING = "HandPress";
    const string ANIM_HANDWAITING = "HandIdle";

    const string ANIM_NORMAL = "Normal";
    const string ANIM_HIGHLIGHTED = "Highlighted";
    const string ANIM_PRESSED = "Pressed";
    const string ANIM_DISABLED = "Disabled";

    GameObject m_ftueGameObject;
    bool m_onCooldown = false;
    public const int HOLD_INSTRUCTION = 0;
    public const int RELEASE_INSTRUCTION = 1;
    public const int AIM_INSTRUCTION = 2;

    [SerializeField]
    private UIAnimator m_letsPlayButton;

    [SerializeField]
    private UIAnimator m_ftueHand;

    [SerializeField]
    private GameObject m_ftueContent;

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
	
	/// <summary>
	/// Ignores whether this object is active; only the saved flag matters.
	/// </summary>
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
        PlankScreenManager.PushScreen(ScreenID.GAMEPLAY_SCREEN, false);

        // The button stays in its disabled animation state until EnableLetsPlayButton plays the
        // normal state.
        m_letsPlayButton.PlayAnimation(ANIM_DISABLED);
        transform.SetAsLastSibling();
        m_ftueTheme.ApplyAll(1f);

        Gameplay.Instance.StartFTUE1Loop();
    }

    /// <summary>
    /// Only HOLD and RELEASE change the hand; AIM_INSTRUCTION and any other value are ignored.
    /// Nothing plays while the hand is inactive, for example after the play button was pressed.
    /// </summary>
    public void UpdateFTUEHand(int instruction)
    {
        if (instruction == HOLD_INSTRUCTION)
        {
            if(m_ftueHand.isActiveAndEnabled) m_ftueHand.PlayAnimation(ANIM_HANDPRESSING);
        }
        else if (instruction == RELEASE_INSTRUCTION)
        {
            if(m_ftueHand.isActiveAndEnabled) m_ftueHand.PlayAnimation(ANIM_HANDWAITING); 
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



    public void EnableLetsPlayButton()
    {
        m_letsPlayButton.PlayAnimation(ANIM_NORMAL);
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Nothing in this class resets the flag, so once pressed it stays true for this instance.
    /// </summary>
    public void OnLetsPlayPressed()
    {
        MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, AudioManager.CHANNEL_SFX, 1f);
		m_playHasBeenPressed = true;
        m_letsPlayButton.gameObject.SetActive(false);
        m_ftueHand.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the content is hidden and the object stays active, so FTUE still routes calls here;
    /// GetActive now returns false because of the saved flag.
    /// </summary>
    public void CancelFTUE()
    {
        m_ftueContent.SetActive(false);
        SaveDataManager.SetBool("tutorial_played", true);
    }
    
}
