/*
 * Maps four save-field keys to this bucket in a shared key-to-bucket dictionary and reports the
 * key under which the bucket itself is stored.
 */
using System.Collections.Generic; // Required for Collections
using UnityEngine;
using SimpleJSON;

namespace Core.XP
{
    public class BucketXP : BucketBase
    {

        private const string BUCKET_KEY = "BUCKET_XP";
        public const string EXPERIENCE = "experience";
        public const string LEVEL = "level";
        public const string HAS_SEEN_FTUE = "has_seen_ftue";
        public const string NUMBER_OF_PRIZE_UNLOCKS = "number_of_prize_unlocks";


        /// <summary>
        /// Base constructor.
        /// </summary>
        public BucketXP(){}

        /// <summary>
        /// Adds the keys we want to save.
        /// </summary>
        /// <param name="keyBucketDict">Key bucket dict.</param>
        public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
            // Runs the base registration before this bucket's own keys are added.
            base.AddKeys(keyBucketDict);

            // Dictionary.Add throws ArgumentException if a key is already present, so each of
            // these names must be unique across every bucket sharing the dictionary.
            keyBucketDict.Add(EXPERIENCE, this);
            keyBucketDict.Add(LEVEL, this);
            keyBucketDict.Add(HAS_SEEN_FTUE, this);
            keyBucketDict.Add(NUMBER_OF_PRIZE_UNLOCKS, this);
        }

        public override string GetBucketKey()
        {
            return BUCKET_KEY;
        }
    }
}
