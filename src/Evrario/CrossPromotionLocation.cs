/*
 * Keeps a rotating list of cross-promotion ads for one named placement and decides when one may be
 * shown. The current position in the list, a hash of the ad list, the day stamp and the show
 * counters live in SaveDataManager under keys built from the placement name, so they persist
 * between sessions. Init must run first: it resets the index to 0 if the ads changed (or a daily
 * reset is due), loads the saved index, selects the current ad and starts caching its video. The
 * CanShow methods each check one rule from the placement's integer parameters; BumpIndex followed
 * by UpdateAd moves to the next ad.
 */
using System;
using System.Collections.Generic;
using EvrarioObjects;
using Core.Utils;
using UnityEngine;

namespace Evrario {
  public class CrossPromotionLocation {
    List<CrossPromotionAd> m_ads;
    CrossPromotionAd m_currentAd;
    CrossPromotionLocationInfo m_locationInfo;
    int m_index;
    string m_name;
    CrossPromotionCache m_cache;

    public const string EXTRAPARAM_BOOTSBETWEEN = "bootsBetween";
    public const string EXTRAPARAM_BOOTSBEFOREFIRST = "bootsBeforeFirst";
    public const string EXTRAPARAM_ADSBETWEEN = "adsBetween";
    public const string EXTRAPARAM_TIMEBEFORE = "timeBefore";
    public const string EXTRAPARAM_ADSBEFOREFIRST = "adsBeforeFirst";
    public const string EXTRAPARAM_COOLDOWN = "coolDown";
    public const string EXTRAPARAM_MINIMUNADSBEFOREPERSESSION = "minimumAdsBeforePerSession";

    public CrossPromotionLocation(string name, CrossPromotionLocationInfo info, List<CrossPromotionAd> ads,
      CrossPromotionCache cache) {
      m_name = name;
      m_locationInfo = info;
      m_ads = ads;
      m_cache = cache;
    }

    #region get properties

    public int AdsCount {
      get { return m_ads.Count; }
    }

    public bool ShowAds {
      get { return m_locationInfo.showAds; }
    }

    public string Name {
      get { return m_name; }
    }

    public int Index {
      get { return m_index; }
    }

    public bool Muted {
      get { return m_locationInfo.mute; }
    }

    #endregion

    #region Init

    /// <summary>
    /// Needs at least one ad, since the index is used to read the list directly. CheckExpiracy has
    /// to run before the saved index is read, so a stale index is reset before it is used.
    /// </summary>
    public void Init() {
      CheckExpiracy();
      m_index = SaveDataManager.GetInt("CrossPromotionLocIndex", m_name);
      CheckIndexInLimits();
      m_currentAd = m_ads[m_index];

      m_cache.CacheVideo(m_currentAd.videoUrl);
    }

    public void AddAd(CrossPromotionAd ad) {
      m_ads.Add(ad);
    }

    public void ClearAds() {
      m_ads.Clear();
    }

    public CrossPromotionAd GetAd() {
      return m_currentAd;
    }

    public bool IsEmptyAd() {
      return m_currentAd.status == "empty";
    }

    public int GetLoopCount() {
      return m_currentAd.loopCount;
    }

    public long GetTimer() {
      return m_currentAd.timer;
    }

    public string GetActionUrl() {
      return m_currentAd.actionUrl;
    }

    /// <summary>
    /// Looks one slot ahead and wraps to the start, so the video can be downloaded before it is
    /// needed; for example, with 3 ads and index 2 it caches the ad at index 0.
    /// </summary>
    public void CacheNext() {
      int index = m_index + 1;
      if (index >= m_ads.Count) {
        index = 0;
      }

      m_cache.CacheVideo(m_ads[index].videoUrl);
    }

    /// <summary>
    /// Hands the cache the ad's video URL and returns whatever the cache gives back; returns null
    /// when the ad has no video URL.
    /// </summary>
    public string GetVideo() {
      string actualUrl = m_currentAd.videoUrl;
      if (!string.IsNullOrEmpty(actualUrl)) {
        return m_cache.GetVideo(actualUrl);
      }

      return null;
    }

    public string GetImage() {
      string backupUrl = m_currentAd.backupImageUrl;
      if (!string.IsNullOrEmpty(backupUrl)) {
        return "files.example/" + backupUrl;
      }

      return null;
    }

    #endregion

    #region Index

    //the ad that should be current might not be best anymore, nws/ws could have received news about it.
    public void CheckExpiracy() {
      // The ads are serialized to JSON, joined with commas and hashed with MD5, so any change to
      // any ad field, or to their order, gives a different hash.
      string hash = SaveDataManager.GetString("CrossPromotionLocHash", m_name);
      string jsonAds = string.Join(",", m_ads.ConvertAll(ad => JsonUtility.ToJson(ad)).ToArray());
      string hashAds = StringExtensions.CalculateMD5Hash(jsonAds);
      // Because of short-circuiting, IsNewDay is only checked when the hash matches and dailyReset
      // is on, so the day stamp is only updated then.
      if (hash != hashAds || (m_locationInfo.dailyReset && IsNewDay())) {
        SaveDataManager.SetString("CrossPromotionLocHash", m_name, hashAds);
        //restart index
        SaveDataManager.SetInt("CrossPromotionLocIndex", m_name, 0);
      }
    }

    /// <summary>
    /// Only the day of the year is compared. On the first call it stores today and returns false;
    /// later it returns true once per day change and stores the new day.
    /// </summary>
    private bool IsNewDay() {
      string locationKey = "CrossPromotionLocDay" + Name;
      int today = DateTime.Now.DayOfYear;
      int savedDayOfYear = SaveDataManager.GetInt(locationKey, -1);

      if (savedDayOfYear == -1) {
        savedDayOfYear = today;
        SaveDataManager.SetInt(locationKey, today);
      }
      if (today != savedDayOfYear) {
        SaveDataManager.SetInt(locationKey, today);
        return true;
      }
      return false;
    }

    /// <summary>
    /// BumpIndex does not change the current ad; call this afterwards to select the ad at the new
    /// index.
    /// </summary>
    public void UpdateAd() {
      m_currentAd = m_ads[m_index];
    }

    public int BumpIndex() {
      m_index += 1;
      CheckIndexInLimits();

      return m_index;
    }

    /// <summary>
    /// An index past the end resets to 0 instead of wrapping by modulo, so a saved index of 5 with
    /// 3 ads becomes 0. The result is always saved.
    /// </summary>
    private void CheckIndexInLimits() {
      if (m_index >= m_ads.Count) {
        m_index = 0;
      }
      SaveDataManager.SetInt("CrossPromotionLocIndex", m_name, m_index);
    }

    #endregion

    public int GetIntParam(string param) {
      return m_locationInfo.GetIntParam(param);
    }

    #region showLogic

    public bool CanShow() {
      if (AdsCount > 0 && ShowAds) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// realtimeSinceStartup is in seconds, so it is scaled to milliseconds before being compared
    /// with the timeBefore parameter; with timeBefore 30000, the check passes after 30 seconds of
    /// play.
    /// </summary>
    public bool CanShow_TimeBefore() {
      long timestamp = GetIntParam(EXTRAPARAM_TIMEBEFORE);
      if (Time.realtimeSinceStartup * 1000 > timestamp) {
        return true;
      }
      return false;
    }

    public bool m_hasCounterIncreased;
    public bool m_canShowCrossPromotionBootsBetween;

	/// <summary>
	/// Counts each boot only once per instance: the first call updates the stored counter and
	/// caches the result, and later calls return the cached value. With bootsBeforeFirst 2, the
	/// first boot stores 1, the second stores 2, the third reaches the threshold, sets the
	/// first-seen flag and resets the counter to 0; after that bootsBetween is the threshold.
	/// </summary>
	public bool CanShow_BootsBetween() {
      if (!m_hasCounterIncreased) {
        bool crossPromotionBootsThresholdReached = false;

        string locationName = Name;
        int counter = SaveDataManager.GetInt("interstitial_boot_counter", locationName);

        bool firstSeen = SaveDataManager.GetBool("interstitial_boot_first", locationName);
        if (!firstSeen) {
          if (counter >= GetIntParam(EXTRAPARAM_BOOTSBEFOREFIRST)) {
            SaveDataManager.SetBool("interstitial_boot_first", locationName, true);
            crossPromotionBootsThresholdReached = true;
          }
        } else {
          if (counter >= GetIntParam(EXTRAPARAM_BOOTSBETWEEN)) {
            crossPromotionBootsThresholdReached = true;
          }
        }

        if (crossPromotionBootsThresholdReached) {
          m_canShowCrossPromotionBootsBetween = true;
          counter = 0;
        } else {
          counter++;
        }
        SaveDataManager.SetInt("interstitial_boot_counter", locationName, counter);
		m_hasCounterIncreased = true;

      }
      return m_canShowCrossPromotionBootsBetween;
    }

    /// <summary>
    /// Raises both the stored counter and the per-session count that CanShow_AdsBetween checks.
    /// </summary>
    public void IncreaseAdsBetweenCounter() {
      string locationName = Name;
      int counter = SaveDataManager.GetInt("banner_counter", locationName);
      counter++;
      SaveDataManager.SetInt("banner_counter", locationName, counter);
      IncreaseAdsThisSession();
    }

    /// <summary>
    /// Until the first show, only the stored counter is compared with adsBeforeFirst. After that,
    /// the counter must reach adsBetween and the session count must reach
    /// minimumAdsBeforePerSession. A show resets the stored counter to 0 but not the session count.
    /// </summary>
    public bool CanShow_AdsBetween() {
      string locationName = Name;
      bool show = false;

      int counter = SaveDataManager.GetInt("banner_counter", locationName);

      bool firstSeen = SaveDataManager.GetBool("banner_first", locationName);
      if (!firstSeen) {
        if (counter >= m_locationInfo.GetIntParam(EXTRAPARAM_ADSBEFOREFIRST)) {
          SaveDataManager.SetBool("banner_first", locationName, true);
          SaveDataManager.SetInt("banner_counter", locationName, 0);
          show = true;

        }
      } else {
        int limitBefore = m_locationInfo.GetIntParam(EXTRAPARAM_ADSBETWEEN);
        int limitSession = m_locationInfo.GetIntParam(EXTRAPARAM_MINIMUNADSBEFOREPERSESSION);
        if (counter >= limitBefore && GetAdsThisSession() >= limitSession) {
          show = true;
          SaveDataManager.SetInt("banner_counter", locationName, 0);
        }
      }
      return show;
    }

    /// <summary>
    /// Kept in memory only, so it starts at 0 for each new instance.
    /// </summary>
    public int m_adsThisSession;
    private void IncreaseAdsThisSession() {
      m_adsThisSession++;
    }

    private int GetAdsThisSession() {
      return m_adsThisSession;
    }

    #endregion
  }
}
