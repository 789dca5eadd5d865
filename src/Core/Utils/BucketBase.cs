using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Core.Utils;
using UnityEngine;

/// <summary>
/// A named group of saved keys. Values live in m_data: key -> value, or key -> Hashtable
/// (sub-key -> value) for keys used with a sub-key. The bucket is kept on the device as one
/// JSON file (bucket_KEY.json under Application.persistentDataPath), written on every change.
/// </summary>
public abstract class BucketBase
{
    protected Hashtable m_data = new Hashtable();

    /// <summary>
    /// True until the data has been taken for upload; starts true so each session uploads once.
    /// </summary>
    private bool m_changedSinceUpload = true;

    /// <summary>
    /// False while a load from the server is under way, so that no upload overwrites the
    /// cloud copy before it has been merged.
    /// </summary>
    private bool m_recievedServerData = true;

    public abstract string GetBucketKey();

    /// <summary>
    /// Registers this bucket's keys in the shared key -> bucket dictionary.
    /// </summary>
    public virtual void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
    }

    public virtual bool GetAllowsCloudSave()
    {
        return true;
    }

    public bool ShouldSaveToCloud()
    {
        return GetAllowsCloudSave() && m_changedSinceUpload && m_recievedServerData;
    }

    public void SetRecievedServerDataFlag(bool recieved)
    {
        m_recievedServerData = recieved;
    }

    public bool GetRecievedServerDataFlag()
    {
        return m_recievedServerData;
    }

    /// <summary>
    /// A copy of the data for upload; the bucket then counts as uploaded.
    /// </summary>
    public Hashtable GetCompressedData()
    {
        m_changedSinceUpload = false;
        return (Hashtable)Normalise(m_data);
    }

    /// <summary>
    /// Merges data from the server: keys and sub-keys the device lacks are taken, the device's
    /// own values stay.
    /// </summary>
    public virtual void HandleBucketServerData(Hashtable data)
    {
        Hashtable serverData = (Hashtable)Normalise(data);
        foreach (DictionaryEntry entry in serverData)
        {
            string key = entry.Key.ToString();
            Hashtable serverSubs = entry.Value as Hashtable;
            Hashtable localSubs = m_data[key] as Hashtable;
            if (!m_data.ContainsKey(key))
            {
                m_data[key] = entry.Value;
            }
            else if (serverSubs != null && localSubs != null)
            {
                foreach (DictionaryEntry sub in serverSubs)
                {
                    if (!localSubs.ContainsKey(sub.Key))
                    {
                        localSubs[sub.Key] = sub.Value;
                    }
                }
            }
        }
        SaveToDisk();
    }

    /// <summary>
    /// Moves each key this bucket holds but another bucket registers (or, for a key nobody
    /// registers, BucketDefault) to that bucket.
    /// </summary>
    public virtual void TransferAnyKeysToAnotherBucket()
    {
        ArrayList keys = new ArrayList(m_data.Keys);
        foreach (object key in keys)
        {
            BucketBase owner = SaveDataManager.GetBucketForKey(key.ToString());
            if (owner != null && owner != this)
            {
                if (!owner.m_data.ContainsKey(key))
                {
                    owner.m_data[key] = m_data[key];
                    owner.MarkChanged();
                }
                DeleteKey(key.ToString());
            }
        }
    }

    /// <summary>
    /// Keeps the greater of the device's and the server's value of key (under subKey) on both
    /// sides.
    /// </summary>
    protected void CompareKeysGreater(Hashtable data, string key, string subKey)
    {
        object local = GetValue(key, subKey);
        object server = GetValue(data, key, subKey);
        if (server == null)
        {
            if (local != null)
            {
                SetValue(data, key, subKey, local);
            }
            return;
        }
        server = Normalise(server);
        if (local == null || Convert.ToDouble(server, CultureInfo.InvariantCulture) > Convert.ToDouble(local, CultureInfo.InvariantCulture))
        {
            SetValue(key, subKey, server);
        }
        else
        {
            SetValue(data, key, subKey, local);
        }
    }

    protected void DeleteKey(string key)
    {
        if (m_data.ContainsKey(key))
        {
            m_data.Remove(key);
            MarkChanged();
        }
    }

    /// <summary>
    /// The stored value, or null when absent. An empty or null subKey means no sub-key.
    /// </summary>
    public object GetValue(string key, string subKey)
    {
        return GetValue(m_data, key, subKey);
    }

    public void SetValue(string key, string subKey, object value)
    {
        SetValue(m_data, key, subKey, value);
        MarkChanged();
    }

    /// <summary>
    /// Sets the key only when this bucket has no value for it yet.
    /// </summary>
    public void MergeValue(string key, object value)
    {
        if (!m_data.ContainsKey(key))
        {
            m_data[key] = Normalise(value);
            MarkChanged();
        }
    }

    public void LoadFromDisk()
    {
        string path = GetFilePath();
        if (!File.Exists(path))
        {
            return;
        }
        Hashtable data = JSON.JsonDecode(File.ReadAllText(path)) as Hashtable;
        if (data != null)
        {
            m_data = (Hashtable)Normalise(data);
        }
    }

    public void SaveToDisk()
    {
        File.WriteAllText(GetFilePath(), JSON.JsonEncode(m_data));
    }

    private void MarkChanged()
    {
        m_changedSinceUpload = true;
        SaveToDisk();
    }

    private string GetFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "bucket_" + GetBucketKey() + ".json");
    }

    private static object GetValue(Hashtable data, string key, string subKey)
    {
        if (data == null || key == null)
        {
            return null;
        }
        if (string.IsNullOrEmpty(subKey))
        {
            return data[key];
        }
        Hashtable subs = data[key] as Hashtable;
        return subs == null ? null : subs[subKey];
    }

    private static void SetValue(Hashtable data, string key, string subKey, object value)
    {
        if (string.IsNullOrEmpty(subKey))
        {
            data[key] = value;
            return;
        }
        Hashtable subs = data[key] as Hashtable;
        if (subs == null)
        {
            subs = new Hashtable();
            data[key] = subs;
        }
        subs[subKey] = value;
    }

    /// <summary>
    /// A copy of the value in which JSON's doubles that are whole numbers are int again (or
    /// long when too large), so values read as they were stored.
    /// </summary>
    private static object Normalise(object value)
    {
        Hashtable table = value as Hashtable;
        if (table != null)
        {
            Hashtable result = new Hashtable();
            foreach (DictionaryEntry entry in table)
            {
                result[entry.Key.ToString()] = Normalise(entry.Value);
            }
            return result;
        }
        ArrayList list = value as ArrayList;
        if (list != null)
        {
            ArrayList result = new ArrayList();
            foreach (object item in list)
            {
                result.Add(Normalise(item));
            }
            return result;
        }
        if (value is double || value is float || value is decimal)
        {
            double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (Math.Floor(d) == d)
            {
                if (d >= int.MinValue && d <= int.MaxValue)
                {
                    return (int)d;
                }
                if (d >= long.MinValue && d <= long.MaxValue)
                {
                    return (long)d;
                }
            }
        }
        return value;
    }
}
