/*
 * A bucket stored under "GDPR" that claims the "agreed_" and "time_agreed_" keys for itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class BucketGDPR : BucketBase
{
    private const string BUCKET_KEY = "GDPR";

    public const string AGREED = "agreed_";
    public const string TIME_AGREED = "time_agreed_";

    public override string GetBucketKey()
    {
        return BUCKET_KEY;
    }

    /// <summary>
    /// Each string is registered exactly as written, trailing underscore included; Dictionary.Add
    /// throws on a duplicate key.
    /// </summary>
    public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        base.AddKeys(keyBucketDict);
        keyBucketDict.Add(AGREED, this);
        keyBucketDict.Add(TIME_AGREED, this);
    }
}
