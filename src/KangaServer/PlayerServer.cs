/*
 * Creates the player on the server. On success the new player's id is kept on the device, the
 * server client is authenticated with it (so held requests go out), NewPlayer is raised, and
 * ServerRecievedCountryCode when the server answered the player's country.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using EvrarioObjects;

namespace KangaServer
{
    public class PlayerServer : BaseServer
    {
        public interface IDelegate
        {
            void CreatePlayerFail();
        }

        /// <summary>
        /// The PlayerPrefs key that holds the created player's id.
        /// </summary>
        public const string PLAYER_ID_KEY = "evrario_auth_player_id";

        private IDelegate m_delegate;

        public PlayerServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            m_delegate = myDelegate;
        }

        /// <summary>
        /// Returns an empty string when no player has been created on this device.
        /// </summary>
        public static string GetStoredPlayerId()
        {
            return PlayerPrefs.GetString(PLAYER_ID_KEY, string.Empty);
        }

        public void CreatePlayer(Hashtable abGroups)
        {
            // The invariant culture's name is empty, which is why en-GB serves as the fallback.
            string locale = CultureInfo.CurrentCulture.Name;
            if (string.IsNullOrEmpty(locale))
            {
                locale = "en-GB";
            }

            // The request passes no cache callback. abGroups goes along with the locale.
            KangaRequests.Users.CreateUser(locale,
                (Hashtable error) =>
                {
                    Debug.LogWarning("Player not created: " + error["message"]);
                    m_delegate.CreatePlayerFail();
                },
                (Evrario.ResponseObjectHandler objHandler) =>
                {
                    Player player = objHandler.GetHitFromIndex<Player>(0);
                    // A missing player or an empty id is treated like a request error.
                    if (player == null || string.IsNullOrEmpty(player.objectID))
                    {
                        m_delegate.CreatePlayerFail();
                        return;
                    }

                    // The id is saved and flushed before the client is authenticated and NewPlayer
                    // is raised, so handlers such as GameStart's cloud load run with it in place.
                    PlayerPrefs.SetString(PLAYER_ID_KEY, player.objectID);
                    PlayerPrefs.Save();
                    Core.Utils.MonoSingleton<Evrario.Server>.Instance.SetAuthPlayer(player.objectID);
                    Evrario.Utils.EvrarioEvents.SendNewPlayerEvent(player);
                    // The country event is raised only when the answer carries a non-empty
                    // country.
                    if (!string.IsNullOrEmpty(player.country))
                    {
                        Evrario.Utils.EvrarioEvents.SendServerRecievedCountryCodeEvent();
                    }
                },
                null, abGroups);
        }
    }
}
