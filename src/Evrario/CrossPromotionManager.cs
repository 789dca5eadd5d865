/*
 * Keeps cross-promotion ads grouped by location name and answers whether an ad can be shown at a
 * location. A request goes out at Init and again on new-player and country-code events. Each
 * successful response clears the ads of every known location and re-adds hits in response order.
 * It then initializes the shared cache before initializing each location that received hits.
 * Locations are only ever added, so one missing from the latest response keeps its entry with
 * cleared ads.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using EvrarioObjects;
using Core.Utils;
using KangaRequests;
using Evrario.Utils;

namespace Evrario
{
    public class CrossPromotionManager : Core.Utils.MonoSingleton<CrossPromotionManager>
    {
        /// <summary>
        /// Derived from the game settings' maxAdDownloadTime in milliseconds; it stays 0 when those
        /// settings have no cross-promotion section.
        /// </summary>
        private static long			s_maxWaitTime;
        /// <summary>
        /// Every location built here is given this same cache, which is re-initialized on each
        /// successful response.
        /// </summary>
        private CrossPromotionCache m_cache = new CrossPromotionCache();
        private Dictionary<string, CrossPromotionLocation> m_locationInfo = new Dictionary<string, CrossPromotionLocation>();

        public static long MaxWaitTime 
        { 
            get 
            {
                return s_maxWaitTime; 
            } 
        }

        protected override void Init()
        {
            RequestCrossPromotion();

            EvrarioEvents.NewPlayer += HandleNewPlayer;
            EvrarioEvents.ServerRecievedCountryCode += HandleServerRecievedCountryCode;

            EvrarioObjects.GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
            EvrarioObjects.GameSettings.CrossPromotionSettings settings = gameSettings.crossPromotionSettings;
            if (settings != null)
            {
               // Integer division truncates, so 2500 becomes 2 and 999 becomes 0.
               s_maxWaitTime = settings.maxAdDownloadTime/1000L;
            }
        }

        private void HandleNewPlayer(Player player)
        {
            RequestCrossPromotion();
        }

        private void HandleServerRecievedCountryCode() 
        {
            RequestCrossPromotion();
        }

        private void RequestCrossPromotion()
        {
            BaseOptions options = new BaseOptions();
            // The same handler fills both success slots, so either kind of success rebuilds the
            // locations.
            KangaRequests.CrossPromotion.RequestCrossPromotion(options,
                                            HandleRequestFail,
                                            HandleRequestSuccess,
                                            HandleRequestSuccess);
        }

        /// <summary>
        /// Returns null for a location that never appeared in any response.
        /// </summary>
        public CrossPromotionLocation GetLocationSettings(string location)
        {
            if (m_locationInfo.ContainsKey(location))
            {
                return m_locationInfo[location];
            }
            else
            {
                return null;
            }
        }

        private void ClearLocationAds()
        {
            foreach (KeyValuePair<string, CrossPromotionLocation> pair in m_locationInfo)
            {
                pair.Value.ClearAds();
            }
        }

        /// <summary>
        /// The first hit for a name creates the location holding that ad. Later hits with the same
        /// name are appended, which keeps them in response order.
        /// </summary>
        private void AddLocation(string location, CrossPromotionLocationInfo info, CrossPromotionAd ad)
        {
            if (!m_locationInfo.ContainsKey(location))
            {
                List<CrossPromotionAd> ads = new List<CrossPromotionAd>();
                ads.Add(ad);
                CrossPromotionLocation newLocation = new CrossPromotionLocation(location, info, ads, m_cache);
                m_locationInfo.Add(location, newLocation);
            }
            else
            {
                m_locationInfo[location].AddAd(ad);
            }
        }

        // This will be the callback functions for the requestCrossPromotion funciton.
        public void HandleRequestFail(Hashtable errorTable)
        {

        }

        public void HandleRequestSuccess(ResponseObjectHandler objHandler)
        {
            int numberOfHits = objHandler.GetNumHits();

            // Use the ordering so we can keep the two or more hits per location in the order they came down.
            string[] ordering = objHandler.GetOrder();

            List<string> locationNames = new List<string>();

            // Reset the locations
            ClearLocationAds();

            // Reading keys from the ordering array assumes it holds at least numberOfHits entries.
            for (int i = 0; i < numberOfHits; ++i)
            {
                string key = ordering[i];
                CrossPromotionAd ad = objHandler.GetHit<CrossPromotionAd>(key);

                // Get the cross promotion id
                string crossPromoId = ad.locationId;

                // Get the corresponding cross promo helper object
                CrossPromotionLocationInfo info = objHandler.GetHelperObject<CrossPromotionLocationInfo>(crossPromoId);
                string locationName = info.name;                
                // Several hits can share a location name. The list keeps each name once, in
                // first-seen order, so each location is initialized once below.
                if (!locationNames.Contains(locationName))
                {
                    locationNames.Add(locationName);
                }
                AddLocation(locationName, info, ad);
            }

            // The cache is initialized before any location, and that order is kept.
            m_cache.Init();
            for (int i = 0; i < locationNames.Count; ++i )
            {
                string name = locationNames[i];
                m_locationInfo[name].Init();
            }
        }

        public bool CanShowCrossPromotionAtLocation(string location)
        {
            // This looks the location up through the singleton instance rather than through this
            // object.
            CrossPromotionLocation crossPromo = Core.Utils.MonoSingleton<CrossPromotionManager>.Instance.GetLocationSettings(location);            
            return crossPromo != null && crossPromo.CanShow();
        }
    }

}
