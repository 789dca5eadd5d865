/*
 * Cross-promotion answers: each ad (a hit) and the location it belongs to (a helper object keyed
 * by the ad's locationId).
 */
using System.Collections.Generic;

namespace EvrarioObjects
{
    [System.Serializable]
    public class CrossPromotionAd
    {
        public string locationId;
        public string status;
        public string videoUrl;
        public string backupImageUrl;
        public string actionUrl;
        public int loopCount;
        public long timer;
    }

    [System.Serializable]
    public class CrossPromotionLocationInfo
    {
        public string name;
        public bool showAds;
        public bool mute;
        public bool dailyReset;
        public Dictionary<string, int> extraParams = new Dictionary<string, int>();

        // An absent parameter reads as 0.
        public int GetIntParam(string param)
        {
            if (extraParams != null && extraParams.ContainsKey(param))
            {
                return extraParams[param];
            }
            return 0;
        }
    }
}
