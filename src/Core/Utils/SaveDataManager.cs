using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Saved game data, split into buckets (every BucketBase class of the game). Each key belongs
    /// to the bucket that registers it in AddKeys, or to BucketDefault. The buckets are read from
    /// the device at start and written on every change; SaveToServer runs when the game is paused
    /// or quit, LoadFromServer when the start asks for it (the server side is in
    /// EvrarioSaveDataManager).
    /// </summary>
    public class SaveDataManager : MonoSingleton<SaveDataManager>
    {
        protected List<BucketBase> m_buckets = new List<BucketBase>();

        private Dictionary<string, BucketBase> m_keyBucketDict = new Dictionary<string, BucketBase>();

        private BucketBase m_defaultBucket;

        protected override void Init()
        {
            CreateBuckets();
            foreach (BucketBase bucket in m_buckets)
            {
                bucket.LoadFromDisk();
            }
            foreach (BucketBase bucket in m_buckets.ToArray())
            {
                bucket.TransferAnyKeysToAnotherBucket();
            }
        }

        /// <summary>
        /// Creates one of every bucket class; a bucket whose key is already present (added by a
        /// subclass first) is skipped.
        /// </summary>
        protected virtual void CreateBuckets()
        {
            List<Type> bucketTypes = new List<Type>();
            foreach (Type type in typeof(BucketBase).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(BucketBase)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    bucketTypes.Add(type);
                }
            }
            bucketTypes.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));

            foreach (Type type in bucketTypes)
            {
                AddBucket((BucketBase)Activator.CreateInstance(type));
            }
        }

        protected void AddBucket(BucketBase bucket)
        {
            foreach (BucketBase existing in m_buckets)
            {
                if (existing.GetBucketKey() == bucket.GetBucketKey())
                {
                    return;
                }
            }

            m_buckets.Add(bucket);
            bucket.AddKeys(m_keyBucketDict);
            if (bucket is BucketDefault)
            {
                m_defaultBucket = bucket;
            }
        }

        /// <summary>
        /// The bucket that registers the key, else BucketDefault.
        /// </summary>
        public static BucketBase GetBucketForKey(string key)
        {
            SaveDataManager manager = Instance;
            BucketBase bucket;
            if (manager.m_keyBucketDict.TryGetValue(key, out bucket))
            {
                return bucket;
            }
            return manager.m_defaultBucket;
        }

        public virtual void LoadFromServer(Action finishLoadCallback = null)
        {
            Debug.Log("Save data: loading from the server");
        }

        protected virtual void SaveToServer()
        {
            // Each bucket is already on the device (written on every change); the upload is the subclass's.
        }

        /// <summary>
        /// The old single record: each key is taken by its bucket unless the bucket already has it.
        /// </summary>
        protected void HandleLegacyServerData(Hashtable data)
        {
            foreach (DictionaryEntry entry in data)
            {
                string key = entry.Key.ToString();
                GetBucketForKey(key).MergeValue(key, entry.Value);
            }
        }

        protected void HandleBucketServerData(Hashtable data, string storageKey)
        {
            foreach (BucketBase bucket in m_buckets)
            {
                if (bucket.GetBucketKey() == storageKey)
                {
                    bucket.HandleBucketServerData(data);
                    return;
                }
            }
        }

        protected void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                SaveToServer();
            }
        }

        protected void OnApplicationQuit()
        {
            SaveToServer();
        }

        //===========================================================
        // Static API. An empty sub-key means no sub-key.
        //===========================================================

        public static bool GetBool(string key)
        {
            return GetBool(key, false);
        }

        public static bool GetBool(string key, bool defaultValue)
        {
            return ToBool(Get(key, null), defaultValue);
        }

        public static bool GetBool(string key, string subKey)
        {
            return ToBool(Get(key, subKey), false);
        }

        public static void SetBool(string key, bool value)
        {
            Set(key, null, value);
        }

        public static void SetBool(string key, string subKey, bool value)
        {
            Set(key, subKey, value);
        }

        public static int GetInt(string key, string subKey)
        {
            return ToInt(Get(key, subKey), 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return ToInt(Get(key, null), defaultValue);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, null, value);
        }

        public static void SetInt(string key, string subKey, int value)
        {
            Set(key, subKey, value);
        }

        public static long GetLong(string key)
        {
            return GetLong(key, 0L);
        }

        public static long GetLong(string key, long defaultValue)
        {
            return ToLong(Get(key, null), defaultValue);
        }

        public static void SetLong(string key, long value)
        {
            Set(key, null, value);
        }

        public static void SetLong(string key, string subKey, long value)
        {
            Set(key, subKey, value);
        }

        /// <summary>
        /// The second argument is a sub-key; an absent value reads as empty.
        /// </summary>
        public static string GetString(string key, string subKey)
        {
            object value = Get(key, subKey);
            if (value == null || value is Hashtable)
            {
                return string.Empty;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Set(key, null, value);
        }

        public static void SetString(string key, string subKey, string value)
        {
            Set(key, subKey, value);
        }

        private static object Get(string key, string subKey)
        {
            return GetBucketForKey(key).GetValue(key, subKey);
        }

        private static void Set(string key, string subKey, object value)
        {
            GetBucketForKey(key).SetValue(key, subKey, value);
        }

        private static bool ToBool(object value, bool defaultValue)
        {
            return value == null ? defaultValue : (bool)value;
        }

        private static int ToInt(object value, int defaultValue)
        {
            return value == null ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static long ToLong(object value, long defaultValue)
        {
            return value == null ? defaultValue : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }
    }
}
