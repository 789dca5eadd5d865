/*
 * Offers a button that plays a rewarded ad in exchange for the stored XP amount. Config stores the
 * amount and decides visibility through TryShowDoubleXpButton. That method hides the button when
 * there is no internet, no ad is available for the double_xp location, or the grant would level
 * the player up; otherwise it shows the button by a configured percentage chance. Pressing the
 * button sends analytics and requests the ad. The ad's result callback grants the XP, runs the
 * optional callback and hides the button, or it shows a no-connection popup.
 */
using Core.Ads;
using Core.Analytics;
using Core.Audio;
using Core.Utils;
using Core.XP;
using Evrario;
using EvrarioObjects;
using System;
using UnityEngine;

namespace UI
{
    public class DoubleXPButton : BaseBehaviour
    {
        public const string LOCATION_DOUBLE_XP = "double_xp";
        public const string AUDIO_DOUBLE_XP = "double_xp";

        [SerializeField] GameObject m_doubleXPButton;

        int m_xpToGive;

        Action m_videoCallback;

        public void Config(int xpToGive, Action callBack = null)
        {
            m_xpToGive = xpToGive;

            TryShowDoubleXpButton();

            // The callback is stored after the visibility check; only the ad result handler reads
            // it.
            m_videoCallback = callBack;
        }

        public void OnDoubleXPPressed()
        {
            AudioManager.Instance.PlayOneShot(AUDIO_DOUBLE_XP);
            SendDoubleXPPressedAnalytics();

            AdsManager.Instance.ShowUserRequestedAd(
                (result) =>
                {
                    // This runs when the ad reports back, so m_xpToGive and m_videoCallback are
                    // read at that moment, as set by the latest Config.
                    switch (result)
                    {
                        case AdsManager.VideoResult.Finished:
                            XPManager.Instance.GiveXP(m_xpToGive);
                            if (m_videoCallback != null)
                            {
                                m_videoCallback();
                            }
                            m_doubleXPButton.SetActive(false);
                            break;
                        case AdsManager.VideoResult.Failed:
                            break;
                        case AdsManager.VideoResult.FailedNoInternet:
                            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
                            break;
                        default:
                            break;
                    }
                },
                LOCATION_DOUBLE_XP
            );
        }

        void SendDoubleXPAnalytics()
        {
            Dispatcher.SendEvent("double_xp_displayed");
        }

        void SendDoubleXPPressedAnalytics()
        {
            Dispatcher.SendEvent("double_xp_accepted");
        }

        public void TryShowDoubleXpButton()
        {
            // Zero or negative XP leaves the button in whatever state it already had.
            if (m_xpToGive <= 0)
            {
                return;
            }

            bool canShowDoubleXPButton = CanShowDoubleXPButton();
            bool canshowUserRequestedAd = AdsManager.Instance.CanShowUserRequestedAd(LOCATION_DOUBLE_XP);
            bool willLevelUp = XPManager.Instance.WillLevelUp(m_xpToGive);
			var isDeviceConnectedToInternet = Application.internetReachability != NetworkReachability.NotReachable;

            if(!isDeviceConnectedToInternet)
            {
                m_doubleXPButton.SetActive(false);
                return;
            }

            if (!canshowUserRequestedAd)
            {
                m_doubleXPButton.SetActive(false);
                return;
            }

            if (willLevelUp)
            {
                m_doubleXPButton.SetActive(false);
                return;
            }

            // A failed roll also leaves the button state unchanged, and the displayed event is
            // sent only when the button is shown.
            if (canShowDoubleXPButton)
            {
                SendDoubleXPAnalytics();
                m_doubleXPButton.SetActive(true);
            }
        }

        public bool CanShowDoubleXPButton()
        {
            GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
            GameSettings.XPSystemSettings xPToGiveSettings = gameSettings.xpSystemSettings;
            // The integer overload excludes the maximum, so rand is 1 to 99. A percentage of 0
            // never shows the button, 99 or more always does, and 50 shows it for 50 of the 99
            // values.
            int rand = UnityEngine.Random.Range(1, 100);
            if (rand <= xPToGiveSettings.xpDoubleButtonShowPercentage)
            {
                return true;
            }

            return false;
        }
    }
}
