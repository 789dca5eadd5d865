/*
 * A bucket stored under "BUCKET_HAPTIC_MANAGER" that claims the single "haptic_enabled" key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class BucketHaptic : BucketBase
	{
		private const string BUCKET_KEY = "BUCKET_HAPTIC_MANAGER";

		public const string HAPTIC_ENABLED = "haptic_enabled";

		/// <summary>
		/// Base keys are registered first; a duplicate key string makes Dictionary.Add throw.
		/// </summary>
		public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
            base.AddKeys(keyBucketDict);
            keyBucketDict.Add(HAPTIC_ENABLED, this);
        }

        public override string GetBucketKey()
        {
            return BUCKET_KEY;
        }
    }
}
