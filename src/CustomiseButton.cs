/*
 * Shows a one-time tutorial overlay for the customise button, and opens the customise screen when
 * the button is pressed. On Start the overlay is scheduled only if the prefab is set, the saved
 * flag is unset and the player's level has reached the configured threshold. ShowFTUE runs
 * ShowFTUEPart2 a tenth of a second later, and that method spawns the overlay under the screen
 * canvas. m_ftueObject holds the live overlay, pressing the button destroys it, and FTUEIsPlaying
 * reports whether it still exists.
 */
using Core.Analytics;
using Core.Audio;
using Core.Utils;
using Core.XP;
using Evrario;
using EvrarioObjects;
using UI;
using UnityEngine;

public class CustomiseButton : BaseBehaviour
{
	[SerializeField]
	GameObject m_ftue;
    [SerializeField]
    string m_customiseScreenName;

    const string AUDIO_MENU_SELECT = "MENU_SELECT";

    GameObject m_ftueObject;

    protected override void Start() 
    {
        bool seenTheFTUE = SaveDataManager.GetBool("has_seen_ftue");
        if (m_ftue != null && !seenTheFTUE)
        {
            GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
            GameSettings.XPSystemSettings xPToGiveSettings = gameSettings.xpSystemSettings;
            
            bool forceAccessToCustomizeInMinLevel = XPManager.Instance.GetLevel() >= xPToGiveSettings.forceFTUEAfterXLevels;
            bool isOnFTUE = !seenTheFTUE;

            if (forceAccessToCustomizeInMinLevel && isOnFTUE)
            {
                ShowFTUE();
                // The flag is written at once, not when the delayed spawn runs.
                SaveDataManager.SetBool("has_seen_ftue", true);
            }
        }
    }

#region Button
    public void OnCustomisePressed() 
    {
        AudioManager.Instance.PlayOneShot(AUDIO_MENU_SELECT);
        Dispatcher.SendEvent("cosmetics_pressed");
        if (m_ftueObject != null) 
        {
            // The button copy inside the overlay has its m_ftueObject set to the overlay itself,
            // so pressing the copy removes the whole overlay.
            Destroy(m_ftueObject);
        }
        ScreenManager.Instance.PushScreen(m_customiseScreenName);
    }
#endregion

#region FTUE
    private void ShowFTUE() 
    {
        Invoke(ShowFTUEPart2, 0.1f);
    }

    private void ShowFTUEPart2()
    {
        Canvas canvas = ScreenManager.Instance.GetCanvas();
        Transform parent = canvas.transform;
        m_ftueObject = Instantiate(m_ftue, parent);
        CustomiseFTUE ftue = m_ftueObject.GetComponent<CustomiseFTUE>();
        ftue.Init(gameObject, m_ftueObject);
    }

    public void SetFTUEObject(GameObject ftue)
    {
        m_ftueObject = ftue;
    }

    public bool FTUEIsPlaying()
    {
        return (m_ftueObject != null);
    }

#endregion FTUE
}
