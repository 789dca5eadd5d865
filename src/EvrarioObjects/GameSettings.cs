/*
 * The game's settings as the server sends them (helper object "settings" of games-settings). A fresh
 * object holds the defaults the game runs on until the server has answered.
 */
namespace EvrarioObjects
{
    [System.Serializable]
    public class GameSettings
    {
        [System.Serializable]
        public class SaveDataManagerSettings
        {
            public bool sendDataToServer = true;
        }

        [System.Serializable]
        public class CrossPromotionSettings
        {
            // Both in milliseconds.
            public long maxAdDownloadTime = 5000;
            public long videoCacheExpireTime = 3L * 24 * 60 * 60 * 1000;
        }

        [System.Serializable]
        public class XPSystemSettings
        {
            public float xpBarValueToGivePerFrame = 1f;
            public float xpBarMaxWaitTime = 2f;
            public bool watchVideoToEquip = false;
            public int delayLaterButtonForXLevels = 2;
            public bool twoStageUnlockReroll = false;
            public int forceFTUEAfterXLevels = 2;
            public int xpDoubleButtonShowPercentage = 50;
            // The XP each level needs, in level order; the last level is the cap. The same as the server's
            // (the XP bar takes the first level's need as it wakes, before the server has answered).
            public int[] levels = new int[] { 50, 100, 150, 200, 300 };
        }

        [System.Serializable]
        public class AnalyticsUAEventsSettings
        {
            // The time window in milliseconds, and how many of each action in it send the event.
            public long windowMilliseconds = 24L * 60 * 60 * 1000;
            public int adsWatched = 5;
            public int interAdsWatched = 5;
            public int rewardAdsWatched = 3;
            public int adsClicked = 2;
        }

        public SaveDataManagerSettings saveDataManagerSettings = new SaveDataManagerSettings();
        public CrossPromotionSettings crossPromotionSettings = new CrossPromotionSettings();
        public XPSystemSettings xpSystemSettings = new XPSystemSettings();
        public AnalyticsUAEventsSettings analyticsUAEventsSettings = new AnalyticsUAEventsSettings();
    }
}
