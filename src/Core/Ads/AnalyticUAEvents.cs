using System.Collections.Generic;
using Core.Analytics;
using Core.Utils;

namespace Core.Ads
{
    /// <summary>
    /// User-acquisition events: each counted action (ad watched, interstitial, rewarded ad, ad
    /// click) stores its time in BucketAnalyticsUAEvents; when Y of them fall within the last X
    /// milliseconds, the event "Y_..._X_Milliseconds" is sent and the count starts again.
    /// </summary>
    public static class AnalyticUAEvents
    {
        private const string ADS_WATCHED = "_Y_AdsWatchedIn_X_Milliseconds";
        private const string INTER_ADS_WATCHED = "_Y_InterAdsWatchedIn_X_Milliseconds";
        private const string REWARD_ADS_WATCHED = "_Y_RewardAdsWatchedIn_X_Milliseconds";
        private const string ADS_CLICKED = "_Y_AdsClickedIn_X_Milliseconds";

        public static void TryToSendEventYAdsWatchedInXHours()
        {
            CountAndTryToSend(ADS_WATCHED, GetSettings().adsWatched);
        }

        public static void TryToSendEventYInterAdsWatchedInXHours()
        {
            CountAndTryToSend(INTER_ADS_WATCHED, GetSettings().interAdsWatched);
        }

        public static void TryToSendEventYRewardAdsWatchedInXHours()
        {
            CountAndTryToSend(REWARD_ADS_WATCHED, GetSettings().rewardAdsWatched);
        }

        public static void TryToSendEventYAdsClickedInXHours()
        {
            CountAndTryToSend(ADS_CLICKED, GetSettings().adsClicked);
        }

        private static EvrarioObjects.GameSettings.AnalyticsUAEventsSettings GetSettings()
        {
            return MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings().analyticsUAEventsSettings;
        }

        /// <summary>
        /// The times are kept as a comma-separated list under the timestamps key, with the
        /// event's key as sub-key.
        /// </summary>
        private static void CountAndTryToSend(string eventKey, int count)
        {
            long now = Date.GetEpochTimeMills();
            long window = GetSettings().windowMilliseconds;
            List<string> times = new List<string>();
            string stored = SaveDataManager.GetString(BucketAnalyticsUAEvents.ANALYTICS_UA_EVENTS_TIMESTAMPS, eventKey);
            foreach (string time in stored.Split(','))
            {
                long timeStamp;
                if (long.TryParse(time, out timeStamp) && now - timeStamp < window)
                {
                    times.Add(time);
                }
            }
            times.Add(now.ToString());

            if (times.Count >= count)
            {
                string eventName = eventKey.Replace("_Y_", count + "_").Replace("_X_", "_" + window + "_");
                Dispatcher.SendEvent(eventName);
                times.Clear();
            }

            SaveDataManager.SetString(BucketAnalyticsUAEvents.ANALYTICS_UA_EVENTS_TIMESTAMPS, eventKey, string.Join(",", times));
        }
    }
}
