/*
 * A bucket stored under "BUCKET_BANK" that claims the currency amount and registration-gift keys.
 * When server data arrives, it runs the base handling first and then passes the amount key to
 * CompareKeysGreater.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace Core
{
    public class BucketBank : BucketBase
    {
        private const string BUCKET_KEY = "BUCKET_BANK";

        public const string BANK_CURRENCY_AMMOUNT = "bank_currency_ammount";
        public const string BANK_CURRENCY_GIFT_REGISTRATION = "bank_currency_gift_registration";

        public override string GetBucketKey()
        {
            return BUCKET_KEY;
        }

        public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
        {
            base.AddKeys(keyBucketDict);

            keyBucketDict.Add(BANK_CURRENCY_AMMOUNT, this);
            keyBucketDict.Add(BANK_CURRENCY_GIFT_REGISTRATION, this);
        }

        /// <summary>
        /// Base handling runs first, then the bank-specific comparison.
        /// </summary>
        public override void HandleBucketServerData(Hashtable data)
        {
            base.HandleBucketServerData(data);
            HandleServerData(data);
        }

        private void HandleServerData(Hashtable data)
        {
            // The loop body runs once, with i = 0, so "0" is the only key string passed along with
            // BANK_CURRENCY_AMMOUNT.
            for (int i = 0; i < 1; i++)
            {
                string key = i.ToString();

                CompareKeysGreater(data, BANK_CURRENCY_AMMOUNT, key);
            }
        }
    }
}
