/*
 * Builds the player-account requests: creating a player, reading players, updating profile fields,
 * updating acquisition data and signing in with Facebook. Each options class writes its own keys
 * into the args after the base ones, and each static method fills a fresh request and queues it on
 * the shared server singleton. Requests aimed at one player put its id in uriObject: the
 * authenticated player for reads and profile updates, and a caller-supplied id for acquisition
 * data. Account creation and Facebook sign-in carry their data in unAuthPayload instead.
 */
using System.Collections;
using EvrarioObjects;
using UnityEngine;

namespace KangaRequests
{
    public class Users
    {
        public class UsersOptions : BaseOptions
        {
            /// <summary>
            /// The ids are sent as one array under "player_ids". The player in the URI is separate
            /// and is always the authenticated one.
            /// </summary>
            private string[] m_playerIDs;

            public UsersOptions(string[] playerIDs)
            {
                m_playerIDs = playerIDs;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                args.Add("player_ids", m_playerIDs);
            }
        }

        public class UpdateOptions : BaseOptions
        {
            private string m_countryCode;
            private string m_facebookBusinessToken;
            private string m_name;
            private string m_notificationToken;
            private string m_facebookID;
            private string m_facebookAuthCode;

            /// <summary>
            /// Positional arguments follow this order, which differs from the field order: country,
            /// auth code, business token, name, Facebook id, notification token. Named arguments
            /// avoid mixing them up.
            /// </summary>
            public UpdateOptions(string countryCode = null, string facebookAuthCode = null, string businessToken = null, string name = null, string facebookID = null, string notificationToken = null)
            {
                m_countryCode = countryCode;
                m_facebookAuthCode = facebookAuthCode;
                m_facebookBusinessToken = businessToken;
                m_name = name;
                m_facebookID = facebookID;
                m_notificationToken = notificationToken;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);

                // Each field is sent only when it is neither null nor empty. An update therefore
                // changes just the fields given, and this class cannot send an empty string to
                // clear a value.
                if (!string.IsNullOrEmpty(m_countryCode))
                {
                    args.Add("country", m_countryCode);
                }

                if (!string.IsNullOrEmpty(m_facebookAuthCode))
                {
                    args.Add("facebook_auth_code", m_facebookAuthCode);
                }

                if (!string.IsNullOrEmpty(m_facebookID))
                {
                    args.Add("facebook_id", m_facebookID);
                }

                if (!string.IsNullOrEmpty(m_facebookBusinessToken))
                {
                    args.Add("facebook_business_token", m_facebookBusinessToken);
                }

                if (!string.IsNullOrEmpty(m_name))
                {
                    args.Add("name", m_name);
                }

                if (!string.IsNullOrEmpty(m_notificationToken))
                {
                    args.Add("push_notification_token", m_notificationToken);
                }
            }
        }

        /// <summary>
        /// Options for an acquisition update. UpdatePlayerAcquisitionData reads the player id for
        /// the URI and does not send it as an arg. The acquisition goes in as the hashtable its
        /// GenerateHashTable builds.
        /// </summary>
        public class UpdatePlayerAcquisitionDataOptions : BaseOptions
        {
            private string m_playerID;
            private Player.Acquisition m_acquisition;

            public UpdatePlayerAcquisitionDataOptions(string playerID, Player.Acquisition acquisition)
            {
                m_playerID = playerID;
                m_acquisition = acquisition;
            }

            public string GetPlayerID()
            {
                return m_playerID;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);

                // A null acquisition throws NullReferenceException here.
                args.Add("acquisition", m_acquisition.GenerateHashTable());
            }
        }

        /// <summary>
        /// Sign-in details for Facebook authentication. All nine values go into a separate payload
        /// built by GeneratePayload, not through UpdateArgs.
        /// </summary>
        public class FBAuthOptions : BaseOptions
        {
            private string m_authPlayer;
            private string m_facebookID;
            private string m_businessToken;
            private string m_authToken;
            private string m_installID;
            private string m_locale;
            private string m_gameID;
            private string m_gameEditionID;
            private string m_gameEditionVersion;

            public FBAuthOptions(string authPlayerId, string facebookId, string businessToken, string authToken,
                                string isntallId, string locale, string gameId, string gameEditionId,
                                string gameEditionversion)
            {
                m_authPlayer = authPlayerId;
                m_facebookID = facebookId;
                m_businessToken = businessToken;
                m_authToken = authToken;
                m_installID = isntallId;
                m_locale = locale;
                m_gameID = gameId;
                m_gameEditionID = gameEditionId;
                m_gameEditionVersion = gameEditionversion;
            }

            /// <summary>
            /// Every key is added even when its value is null, since Hashtable accepts null values.
            /// The authToken argument is sent as "facebook_auth_code".
            /// </summary>
            public Hashtable GeneratePayload()
            {
                Hashtable args = new Hashtable();
                args.Add("auth_player_id", m_authPlayer);
                args.Add("facebook_id", m_facebookID);
                args.Add("facebook_business_token", m_businessToken);
                args.Add("facebook_auth_code", m_authToken);
                args.Add("install_id", m_installID);
                args.Add("locale", m_locale);
                args.Add("game_id", m_gameID);
                args.Add("game_edition_id", m_gameEditionID);
                args.Add("game_edition_version",m_gameEditionVersion);

                return args;
            }
        }

        public static void CreateUser(string locale, System.Action<Hashtable> errorCallback,
                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                System.Action<Evrario.ResponseObjectHandler> cacheCallback = null,
                                Hashtable abGroupHashTable = null)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "POST";
            request.endpoint = "users";
            request.onlyUseCache = false;

            // Account creation sends no options object, so requestData.args are left as created.
            // The locale always goes into the unauthenticated payload, and the A/B group table
            // only when it is not null.
            request.unAuthPayload = new Hashtable();
            request.unAuthPayload.Add("locale", locale);
            if (abGroupHashTable != null)
            {
                request.unAuthPayload.Add("client_ab_groups", abGroupHashTable);
            }

            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, string.Empty, errorCallback, successCallback, cacheCallback, 0, null);
        }

        public static void GetUsers(UsersOptions requestOptions, System.Action<Hashtable> errorCallback,
                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                System.Action<Evrario.ResponseObjectHandler> cacheCallback = null)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "users";
            // The URI player is read from the server's auth details at call time, so a call made
            // before authentication uses whatever id is stored then.
            request.uriObject = Core.Utils.MonoSingleton<Evrario.Server>.Instance.AuthDetails.authPlayerId;
            request.cacheToDisk = false;
            request.ignoreFrozenRequestsFlag = true;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, requestOptions.cacheTimeOut, null);
        }

        public static void UpdateUser(UpdateOptions requestOptions, System.Action<Hashtable> errorCallback,
                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                System.Action<Evrario.ResponseObjectHandler> cacheCallback = null)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "PUT";
            request.endpoint = "users";
            // Always updates the authenticated player, unlike UpdatePlayerAcquisitionData, which
            // targets the id it is given.
            request.uriObject = Core.Utils.MonoSingleton<Evrario.Server>.Instance.AuthDetails.authPlayerId;
            request.cacheToDisk = false;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, requestOptions.cacheTimeOut, null);
        }

        public static void UpdatePlayerAcquisitionData(UpdatePlayerAcquisitionDataOptions options,
            System.Action<Hashtable> errorCallback,
            System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "PUT";
            request.endpoint = "users";
            request.uriObject = options.GetPlayerID();

            options.UpdateArgs(request.requestData.args);
            string requestGroupId = options.requestGroupId;
            // The cache callback is null and the timeout 0 here, whatever the options hold; only
            // the group id comes from them.
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, 0, null);
        }

        public static void FacebookaAuthenticate(FBAuthOptions options,
            System.Action<Hashtable> errorCallback,
            System.Action<Evrario.ResponseObjectHandler> successCallback,
            System.Action<Evrario.ResponseObjectHandler> cacheCallback=null)
        {
            // The payload is built first and set as unAuthPayload, and UpdateArgs still adds the
            // base args to requestData.args.
            Hashtable generatedPayload = options.GeneratePayload();

            Evrario.Request request= new Evrario.Request();
            request.method="POST";
            request.endpoint = "users";
            request.action = "facebook-authenticate";
            request.unAuthPayload = generatedPayload;

            options.UpdateArgs(request.requestData.args);           
            // The group id is null here, where the other account calls pass an empty string or the
            // options' id.
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, null, errorCallback, successCallback, cacheCallback, 0, null);
        }
    }
}
