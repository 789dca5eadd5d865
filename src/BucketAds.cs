/*
 * A save-data bucket stored under "BUCKET_ADS" that claims three ad-related keys for itself and
 * answers false when asked whether it allows cloud save.
 */
using System.Collections.Generic;
using UnityEngine;

public class BucketAds : BucketBase
{
    private const string BUCKET_KEY = "BUCKET_ADS";

    public const string ADS_WATCHED = "ads_watched";
    public const string FREE_NO_ADS_TIME = "free_no_ads_time";
    public const string HAS_PURCHASED_NO_ADS = "has_purchased_no_ads";

    public override string GetBucketKey()
    {
        return BUCKET_KEY;
    }

    /// <summary>
    /// Runs the base registration first, then maps each key string to this bucket; Dictionary.Add
    /// throws if any bucket already registered the same string.
    /// </summary>
    public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        base.AddKeys(keyBucketDict);

        keyBucketDict.Add(ADS_WATCHED, this);
        keyBucketDict.Add(FREE_NO_ADS_TIME, this);
        keyBucketDict.Add(HAS_PURCHASED_NO_ADS, this);
    }

    /// <summary>
    /// Any caller of GetAllowsCloudSave sees false for this bucket.
    /// </summary>
    public override bool GetAllowsCloudSave()
    {
        return false;
    }
}
