/*
 * A bucket stored under "BUCKET_PRODUCTS" that claims only the "upgrade_restore_required" key.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace Core
{
    public class BucketProducts : BucketBase
    {
        private const string BUCKET_KEY = "BUCKET_PRODUCTS";

        public const string UPGRADE_RESTORE_REQUIRED = "upgrade_restore_required";

        public override string GetBucketKey()
        {
            return BUCKET_KEY;
        }

        /// <summary>
        /// Base registration runs first, then this single key maps to this bucket; Dictionary.Add
        /// throws if the key is already taken.
        /// </summary>
        public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
            base.AddKeys(keyBucketDict);

            keyBucketDict.Add(UPGRADE_RESTORE_REQUIRED, this);
        }
    }
}
