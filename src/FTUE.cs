/*
 * Coordinates two alternative first-time tutorials by activating one child object according to the
 * A/B group from FTUEABGameSettings. It then routes gameplay instructions, the play-button unlock
 * and cancellation to whichever child is active. Start picks the tutorial. For the group that uses
 * both, the first tutorial plays, and TransitionOrEndTutorial later swaps in the second; every
 * other group ends through Gameplay.FinishFTUE. Activity checks combine each child's hierarchy
 * state with the saved "tutorial_played" flag, so a cancelled tutorial reads as inactive even
 * while its object stays enabled.
 */
using Core.Localisation;
using Core.Utils;
using Evrario.Utils;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UI;

public class FTUE : MonoSingleton<FTUE>
{

    [SerializeField]
    private FTUE1 m_ftue1;
    [SerializeField]
    private FTUE2 m_ftue2;
    public const int FTUE1_ID = 0;
    public const int FTUE2_ID = 1;
	public const int FTUEBOTH_ID = 2;
    public const int FTUE_NULL_ID = -1;

    protected override void Init()
    {
		
    }
	
	/// <summary>
	/// Only the first tutorial tracks the play button; while only the second tutorial is shown this
	/// stays false.
	/// </summary>
	public bool PlayHasBeenPressed
	{
		get
		{
			if (m_ftue1.gameObject.activeInHierarchy)
			{
				return m_ftue1.PlayHasBeenPressed;
			}
			return false;
		}
	}

    /// <summary>
    /// With the default FTUEBOTH_ID this is true when either child is active. For example,
    /// GetActive(FTUE2_ID) returns false once "tutorial_played" is saved, even if the second
    /// tutorial's object is still active.
    /// </summary>
    public bool GetActive(int ftueNum = FTUEBOTH_ID)
    {
        bool retVal;
        if (ftueNum == FTUEBOTH_ID)
        {
            retVal = (FTUEIsActive(FTUE1_ID) || FTUEIsActive(FTUE2_ID));
        }
        else
        {
            retVal = FTUEIsActive(ftueNum);
        }

        return (retVal && !SaveDataManager.GetBool("tutorial_played", false));
    }

    /// <summary>
    /// Any ID other than FTUE1_ID, including FTUE_NULL_ID, reads the second tutorial's state.
    /// </summary>
    bool FTUEIsActive(int ftueNum)
    {
        if (ftueNum == FTUE1_ID)
        {
            return m_ftue1.gameObject.activeInHierarchy;
        }
        else
        {
            return m_ftue2.gameObject.activeInHierarchy;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
        // Being the last sibling makes this object draw above its siblings in the UI hierarchy.
        transform.SetAsLastSibling();
		EnableCorrectTutorial();

    }

	private void EnableCorrectTutorial()
	{
		int ftueID = MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID();

		//if we're doing both just play one for now
		if(ftueID == FTUEBOTH_ID){
			ftueID = FTUE1_ID;
		}

		EnableTutorial(ftueID);

		// Reached with FTUE_NULL_ID; EnableTutorial has just deactivated both children, so the
		// start screen is pushed here instead of a tutorial flow.
		if(ftueID != FTUE1_ID && ftueID != FTUE2_ID)
		{
			PlankScreenManager.PushScreen(ScreenID.START_SCREEN, false);
		}
	}

	/// <summary>
	/// For the group that plays both tutorials, this activates the second one and deactivates the
	/// first; every other group, including the null ID, ends the tutorial in Gameplay.
	/// </summary>
	public void TransitionOrEndTutorial()
	{
		int ftueID = MonoSingleton<FTUEABGameSettings>.Instance.GetChosenFTUEID();
		if(ftueID == FTUEBOTH_ID)
		{
			EnableTutorial(FTUE2_ID);
		}
		else
		{
			// tuorial has finished. CLeanup
			Gameplay.Instance.FinishFTUE();
		}
	}

	/// <summary>
	/// For a valid ID exactly one child stays active; any other value, such as -1, deactivates
	/// both.
	/// </summary>
	private void EnableTutorial(int ftueID)
	{
		m_ftue1.gameObject.SetActive(ftueID == FTUE1_ID);
		m_ftue2.gameObject.SetActive(ftueID == FTUE2_ID);
	}

    /// <summary>
    /// The same instruction goes to each active child: the first tutorial only moves its hand,
    /// while the second also switches its text message.
    /// </summary>
    public void UpdateTutorialState(int instruction)
    {
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.UpdateFTUEHand(instruction);
        }
        if (m_ftue2.gameObject.activeInHierarchy)
        {
            m_ftue2.ShowTutorial(instruction);
        }
    }
    

    public void EnableLetsPlayButton()
    {
        transform.SetAsLastSibling();
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.EnableLetsPlayButton();
        }
    }

    /// <summary>
    /// Both children are cancelled if both are active; each saves "tutorial_played", so later
    /// GetActive calls return false.
    /// </summary>
    public void CancelFTUE()
    {
        if (m_ftue1.gameObject.activeInHierarchy)
        {
            m_ftue1.CancelFTUE();
        }
        if (m_ftue2.gameObject.activeInHierarchy)
        {
            m_ftue2.CancelFTUE();
        }
    }
}
