using UnityEngine;
using System.Collections;
using EvrarioObjects;
using Core.Utils;
using KangaRequests;
using Evrario.Utils;

namespace Evrario
{
    public class GameSettingsManager : Core.Utils.MonoSingleton<GameSettingsManager>
    {
        // If a request for the game settings is made within this time of a previous request, the
        // data in this manager will be returned
        private const int GAME_SETTINGS_REQUEST_CACHE_TIME = 540000;

        // The amount of time to wait before requesting new game settings since the previous call. If this amount of
        // time has passed since the last request when a call is made for the game settings, a new request will be made.
        private const int GAME_SETTINGS_REQUEST_DELAY = 600000;

        // The settings that this manager holds and returns when asked. Ideally, this should always contain some data.
        protected EvrarioObjects.GameSettings m_gameSettings;

        // The time when the last settings request was sent to the server.
        private long m_lastGameSettingsRequestTime;

        // A flag that indicates that a settings request was sent to the server and we are 
        // awating a response.
        private bool m_requestSent = false;

        private bool m_hasSettings = false;

        protected override void Init()
        {
            EvrarioEvents.NewPlayer += HandleNewPlayer;
            Initialize();
        }

        protected virtual void Initialize()
        {
            m_gameSettings = new EvrarioObjects.GameSettings();
        }

        public void InvalidateSettings()
        {
            m_lastGameSettingsRequestTime = 0;
            m_hasSettings = false;
        }

        public bool HasSettings()
        {
            return m_hasSettings;
        }

        public EvrarioObjects.GameSettings GetGameSettings()
        {
            // If it has been the required amount of time since the last request is made, reload the settings.
            long currentTime = Date.GetEpochTimeMills();
            if (((currentTime - m_lastGameSettingsRequestTime) > GAME_SETTINGS_REQUEST_DELAY) && m_requestSent == false)
            {
                RequestGameSettings();
            }

            return m_gameSettings;
        }

        private void HandleNewPlayer(Player player)
        {
            InvalidateSettings();
            RequestGameSettings();
        }

        IEnumerator RepeatGameSettings()
        {
            while (m_requestSent)
            {
                yield return null;
            }

            GetGameSettings();
        }


        public void HandleGameSettingsRequestFail(Hashtable errorTable)
        {
            m_requestSent = false;
        }

        public void HandleGameSettingsCacheSuccess(ResponseObjectHandler objHandler)
        {
            m_hasSettings = true;
            HandleResponse("settings", objHandler);
        }

        public void HandleGameSettingsRequestSuccess(ResponseObjectHandler objHandler)
        {
            m_requestSent = false;
            m_hasSettings = true;
            
            // The time when this request was made.
            m_lastGameSettingsRequestTime = Date.GetEpochTimeMills();

            // Get the data.
            HandleResponse("settings", objHandler);

            // Serialize the response in the event that the app is closed unexpectedly
            Server.Instance.WriteOutCache(true);

            EvrarioEvents.SendGameSettingsUpdatedEvent();
        }

        private void HandleResponse(string key, ResponseObjectHandler objHandler)
        {
            // Get the data from the response.
            m_gameSettings = objHandler.GetHelperObject<EvrarioObjects.GameSettings>(key);

            if (m_gameSettings == null)
            {
                m_gameSettings = objHandler.GetHit<EvrarioObjects.GameSettings>(key);
            }
        }

        private void RequestGameSettings()
        {
            BaseOptions options = new BaseOptions();
            if (m_hasSettings == false)
            {
                options.cacheTimeOut = 0;
            }
            else
            {
                options.cacheTimeOut = GAME_SETTINGS_REQUEST_CACHE_TIME;
            }

            m_requestSent = true;
            KangaRequests.GameSettings.RequestGameSettings(options,
                                            HandleGameSettingsRequestFail,
                                            HandleGameSettingsRequestSuccess,
                                            HandleGameSettingsCacheSuccess);
        }
    }
}
