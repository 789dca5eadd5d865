/*
 * Static events act as a bus between ad code and listeners. Each Send method raises its event only
 * when it has subscribers, because raising a null event would throw. Handlers run synchronously on
 * the caller's thread. An exception in one handler stops the remaining ones and reaches the
 * caller.
 */
using System;

namespace Core.Events
{
    public static class AdEvents
    {
        public static event Action CrossPromotionAdStartedShow;
        public static void SendCrossPromotionAdStartedShowEvent()
        {
            if (CrossPromotionAdStartedShow != null)
                CrossPromotionAdStartedShow();
        }

        public static event Action AdStartedShow;
        public static void SendAdStartedShowEvent()
        {
            if (AdStartedShow != null)
                AdStartedShow();
        }

        public static event Action CrossPromotionAdShown;
        public static void SendCrossPromotionAdShownEvent()
        {
            if (CrossPromotionAdShown != null)
                CrossPromotionAdShown();
        }

        /// <summary>
        /// The bool is passed through unchanged, so listeners get both "now available" and "now
        /// unavailable".
        /// </summary>
        public static event Action<bool> AdsAvailable;
        public static void SendAdsAvailableEvent(bool available)
        {
            if (AdsAvailable != null)
                AdsAvailable(available);
        }

        /// <summary>
        /// Reports interstitial availability separately from AdsAvailable; each Send method raises
        /// only its own event.
        /// </summary>
        public static event Action<bool> InterstitialAdAvailability;
        public static void SendInterstitialAdAvailabilityEvent(bool available)
        {
            if (InterstitialAdAvailability != null)
                InterstitialAdAvailability(available);
        }

        public static event Action InterstitialAdShown;
        public static void SendInterstitialAdShownEvent()
        {
            if (InterstitialAdShown != null)
                InterstitialAdShown();
        }

        public static event Action AdShown;
        public static void SendAdShownEvent()
        {
            if (AdShown != null)
                AdShown();
        }

        public static event Action RewardAdShown;
        public static void SendRewardAdShownEvent()
        {
            if (RewardAdShown != null)
                RewardAdShown();
        }

        public static event Action<bool> RewardAdAvailability;
        public static void SendRewardAdAvailabilityEvent(bool available)
        {
            if (RewardAdAvailability != null)
                RewardAdAvailability(available);
        }
    }
}
