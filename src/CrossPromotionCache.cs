/*
 * Keeps a saved list of video URLs, each with the time it was cached and its file extension. Each
 * URL maps to a local file named by the MD5 hash of the URL, in the app's persistent data folder.
 * Init must run first: it reloads the list and drops entries older than the expiry. CacheVideo
 * records a URL, saves the list, then downloads the bytes in a coroutine on the promotion manager,
 * and a failed download removes the entry again. GetVideo returns the local path once the file
 * exists, otherwise the original URL.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using EvrarioObjects;
using UnityEngine;

public class CrossPromotionCache
{
    /// <summary>
    /// Lower bound for the expiry: 3 days is 259,200 seconds.
    /// </summary>
    const long     MIN_EXPIRE_TIME_SECONDS = 3 * 24 * 60 * 60;

	const string   LIST_PATH               = "/crossPromoCachedList";
    const string   VIDEO_PATH              = "/crossPromoCachedVideo";

    private long                m_expireTimeSeconds;

    /// <summary>
    /// In-memory list of cached entries; every change is written back through SaveListToDisk so the
    /// list survives restarts.
    /// </summary>
    List<CPCacheData>           m_knowUrls      = new List<CPCacheData>();

    [Serializable]
    struct CPCacheData
    {
        public string               URL;
        public long                 timeStamp;
        public string               format;
    };

    [Serializable]
    class CPCacheList
    {
        public List<CPCacheData>    items;
    };

    public CrossPromotionCache()
    {
        
    }

    public void Init()
    {
        // Loading must come before the cleanup, otherwise the expiry check would run against an
        // empty list.
        LoadListFromDisk();
        
        CleanOutDates();
    }
    private void CleanOutDates()
    {
        CalculateExpireDate();

        bool bListUpdated = false;
        // Walks backwards so that removing an entry doesn't shift the entries still to be checked.
        for ( int i = m_knowUrls.Count - 1 ; i >= 0 ; i-- )
        {
            CPCacheData data = m_knowUrls[i];

            long elapsedSeconds = Core.Utils.Date.GetEpochTimeSeconds() - data.timeStamp;

            if ( elapsedSeconds > m_expireTimeSeconds )
            {
                DeleteFromDisk( data.URL );

                // Remove matches by struct value equality, so it takes the first entry with the
                // same URL, time stamp and format.
                m_knowUrls.Remove( data );
                bListUpdated = true;
            }
        }

        if ( bListUpdated )
        {
            SaveListToDisk();
        }
    }

    private void CalculateExpireDate()
    {
        // get expire time from settings
        GameSettings gs = Core.Utils.MonoSingleton<Evrario.GameSettingsManager>.Instance.GetGameSettings();
        GameSettings.CrossPromotionSettings cpSettings = gs.crossPromotionSettings;
        // The setting is divided by 1000, so it is read as milliseconds; for example 86,400,000
        // gives 86,400 seconds, which is below the minimum and is raised to 259,200.
        m_expireTimeSeconds = cpSettings.videoCacheExpireTime / 1000;

        // ensure that time is not too short
        if ( m_expireTimeSeconds < MIN_EXPIRE_TIME_SECONDS )
        {
            m_expireTimeSeconds = MIN_EXPIRE_TIME_SECONDS;
        }
    }   

    private void PrintKnowUrls()
    {
        string txt = "know URLS\n";
        for ( int i = 0 ; i < m_knowUrls.Count ; i ++ )
        {
            txt += m_knowUrls[i].URL + " - " + m_knowUrls[i].timeStamp + "\n";
        }
    }

    public void CacheVideo( string url )
    {
        // A URL already in the list is not downloaded again, but its time stamp is refreshed so
        // its expiry starts over from now.
        if ( string.IsNullOrEmpty( url ) || IsVideoCached( url, true ) )
        {
            return;
        }

        string[]    urlArray    = url.Substring( url.LastIndexOf( '/' ) + 1 ).Split( '.' );
        string      format      = urlArray[urlArray.Length - 1];

        CPCacheData data;
        data.timeStamp      = Core.Utils.Date.GetEpochTimeSeconds();
        data.URL            = url;
        data.format         = format;
        
        // The entry is saved before the download finishes, which is why GetVideo also checks that
        // the file exists.
        m_knowUrls.Add( data );
        SaveListToDisk();

        // This class is not a MonoBehaviour, so it runs the coroutine on the manager singleton
        // instead.
        Core.Utils.MonoSingleton<Evrario.CrossPromotionManager>.Instance.StartCoroutine(DownloadVideo(url, format));
    }

    private IEnumerator DownloadVideo( string url, string format )
    {
        WWW www = new WWW( url );

        while ( ! www.isDone )
        {
            yield return null;
        }

        if ( string.IsNullOrEmpty( www.error ) )
        {
            string path     = ComposeVideoPath( url, format );

            File.WriteAllBytes( path, www.bytes );
        }
        else
        {
            // A failed download drops the entry, so a later CacheVideo call for the same URL tries
            // again.
            RemoveUrlFromCachedList( url );
        }
    }

    public string GetVideo( string url )
    {
        if ( IsVideoCached( url ) )
        {
            string path     = GetVideoPath( url );

            if ( File.Exists( path ) )
            {
                return path;
            }
        }

        // Falls back to the remote URL so the caller can stream the video when no local copy
        // exists.
        return url;
    }

    bool IsVideoCached( string url, bool updateTimeStamp = false )
    {
        for ( int i = 0 ; i < m_knowUrls.Count ; i ++ )
        {
            CPCacheData data = m_knowUrls[i];
            if ( data.URL == url )
            {
                if (updateTimeStamp)
                {
                    data.timeStamp = Core.Utils.Date.GetEpochTimeSeconds();
                    m_knowUrls[i] = data;
                    SaveListToDisk();
                }

                return true;
            }
        }

        return false;
    }

    string GetVideoPath( string url )
    {
        for ( int i = 0 ; i < m_knowUrls.Count ; i ++ )
        {
            CPCacheData data = m_knowUrls[i];
            if ( data.URL == url )
            {
                return ComposeVideoPath( data.URL, data.format );
            }
        }

        return null;
    }

    string ComposeVideoPath( string url, string format )
    {
        // Hashing the URL gives a file name free of the slashes and other characters in the URL,
        // and the same URL always maps to the same file.
        string key = Core.Utils.StringExtensions.CalculateMD5Hash( url );

        return Application.persistentDataPath + VIDEO_PATH + key + "." + format;
    }

    void RemoveUrlFromCachedList( string url )
    {
        for ( int i = 0 ; i < m_knowUrls.Count ; i ++ )
        {
            CPCacheData data = m_knowUrls[i];
            if ( data.URL == url )
            {
                m_knowUrls.Remove( data );
            }
        }

        SaveListToDisk();
    }

    private void DeleteFromDisk( string url )
    {
        if ( IsVideoCached( url ) )
        {
            string path = GetVideoPath( url );

            if ( File.Exists( path ) )
            {
                File.Delete( path );
            }
        }
    }

	void LoadListFromDisk()
	{
		string path = Application.persistentDataPath + LIST_PATH;

        //--- check if file exists
        if ( File.Exists( path ) )
        {
            try
            {
                CPCacheList list            = JsonUtility.FromJson<CPCacheList>( File.ReadAllText( path ) );

                if ( list != null && list.items != null )
                {
                    // Replaces the in-memory list only when the file parsed into a list; a missing
                    // or unreadable file leaves the current list as it is.
                    m_knowUrls              = list.items;
                }
            }
            catch ( Exception )
            {
            }
	    }
	}

    private void SaveListToDisk()
    {
        CPCacheList list    = new CPCacheList();
        list.items          = m_knowUrls;

        // Overwrites the whole list file each time.
        File.WriteAllText( Application.persistentDataPath + LIST_PATH, JsonUtility.ToJson( list ) );
    }



}
