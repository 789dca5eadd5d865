/*
 * A bucket stored under "BUCKET_SPECIAL_OFFER" that is excluded from cloud save and claims nine
 * keys: four private counters and timestamps, plus public keys for the last offer time and
 * repeat-cooldown tracking. Its transfer step moves any of the four private values it still holds
 * into SaveDataManager under "stats_"-prefixed names, then deletes them from this bucket.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;

namespace Core
{
    public class BucketSpecialOffer : BucketBase
    {
        private const string BUCKET_KEY = "BUCKET_SPECIAL_OFFER";

        private const string SESSION_COUNT = "session_count";
        private const string BOOT_COUNT = "boot_count";
        private const string INSTALL_TIME = "install_time";
        private const string SESSION_START_TIME = "session_start_time";

        public const string LAST_OFFER_TIME = "last_offer_time";

        public const string REPEAT_COOLDOWN_BOOTS_AT_LAST_SHOWN = "repeat_cooldown_boots_at_last_shown";
        public const string REPEAT_COOLDOWN_SESSIONS_AT_LAST_SHOWN = "repeat_cooldown_sessions_at_last_shown";
        public const string REPEAT_COOLDOWN_LAST_SHOWN_TIME = "repeat_cooldown_last_shown_time";
        public const string REPEAT_SHOWN_COUNT = "repeat_shown_count";

        public override string GetBucketKey()
        {
            return BUCKET_KEY;
        }

        /// <summary>
        /// Any caller of GetAllowsCloudSave sees false for this bucket.
        /// </summary>
        public override bool GetAllowsCloudSave()
        {
            return false;
        }

        /// <summary>
        /// The private keys are still registered, so this bucket stays their owner until the
        /// transfer deletes them.
        /// </summary>
        public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
            base.AddKeys(keyBucketDict);

            keyBucketDict.Add(SESSION_COUNT, this);
            keyBucketDict.Add(BOOT_COUNT, this);
            keyBucketDict.Add(INSTALL_TIME, this);
            keyBucketDict.Add(SESSION_START_TIME, this);

            keyBucketDict.Add(LAST_OFFER_TIME, this);

            keyBucketDict.Add(REPEAT_COOLDOWN_BOOTS_AT_LAST_SHOWN, this);
            keyBucketDict.Add(REPEAT_COOLDOWN_SESSIONS_AT_LAST_SHOWN, this);
            keyBucketDict.Add(REPEAT_COOLDOWN_LAST_SHOWN_TIME, this);
            keyBucketDict.Add(REPEAT_SHOWN_COUNT, this);
        }

        /// <summary>
        /// In each case the new value is written before DeleteKey, so the data exists under its new
        /// name before the old entry is removed. Keys that are absent are skipped.
        /// </summary>
        public override void TransferAnyKeysToAnotherBucket()
        {
            base.TransferAnyKeysToAnotherBucket();

            if (m_data.ContainsKey(SESSION_COUNT))
            {
                // The stored value is unboxed as int and copied into the "stats_session_count"
                // key.
                SaveDataManager.SetInt("stats_session_count", (int) m_data[SESSION_COUNT]);
                DeleteKey(SESSION_COUNT);
            }

            if (m_data.ContainsKey(BOOT_COUNT))
            {
                SaveDataManager.SetInt("stats_boot_count", (int) m_data[BOOT_COUNT]);
                DeleteKey(BOOT_COUNT);
            }

            if (m_data.ContainsKey(INSTALL_TIME))
            {
                // Unlike the two counters above, the time values are read back through
                // SaveDataManager.GetLong, not from m_data; m_data is only checked for the key.
                long installTime = SaveDataManager.GetLong(INSTALL_TIME);
                SaveDataManager.SetLong("stats_install_time", installTime);
                DeleteKey(INSTALL_TIME);
            }

            if (m_data.ContainsKey(SESSION_START_TIME))
            {
                long sessionStartTime = SaveDataManager.GetLong(SESSION_START_TIME);
                SaveDataManager.SetLong("stats_session_start_time", sessionStartTime);
                DeleteKey(SESSION_START_TIME);
            }
        }
    }
}
