/*
 * Builds and queues cloud-save requests: saving and loading named buckets on the multi-storage
 * endpoint, and loading or clearing the older single-storage record. Each method creates a fresh
 * request and lets an options object write its args. It then hands the request, the options' group
 * id and cache timeout, and the callbacks to the shared server singleton. Bucket names travel as
 * the request action, so the multi-storage calls depend on GetBucketName; the legacy calls set no
 * action. All four methods set ignoreFrozenRequestsFlag.
 */
using System.Collections;

namespace KangaRequests
{
    public class GameStorage
    {
        /// <summary>
        /// Key written as true by ClearLegacyPlayerGameStorage. The string's exact spelling is what
        /// gets sent, so changing it changes the stored key.
        /// </summary>
        public const string LECACY_DATA_CLEARED = "LECACY_DATA_CLEARED";

        public static void SavePlayerGameStorage(StorageSaveOptions requestOptions, System.Action<Hashtable> errorCallback,
                                    System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "PUT";
            request.endpoint = "player-game-multi-storage";
            // The bucket name becomes the request action, and a null bucket leaves the action
            // null.
            request.action = requestOptions.GetBucketName();
            request.ignoreFrozenRequestsFlag = true;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, requestOptions.cacheTimeOut, null);
        }

        public static void ClearLegacyPlayerGameStorage(System.Action<Hashtable> errorCallback,
                                    System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            // The clear is a save of a one-key record, LECACY_DATA_CLEARED set to true, to the
            // legacy endpoint, not a delete.
            Hashtable recordData = new Hashtable();
            recordData.Add(LECACY_DATA_CLEARED, true);

            // The bucket is null because this request sets no action. The group id and timeout
            // used below are those of a freshly built options object.
            StorageSaveOptions resquestOptions = new StorageSaveOptions(recordData, null);

            Evrario.Request request = new Evrario.Request();
            request.method = "PUT";
            request.endpoint = "player-game_storage";
            request.ignoreFrozenRequestsFlag = true;

            resquestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = resquestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, resquestOptions.cacheTimeOut, null);
        }

        public static void LoadPlayerGameStorage(StorageLoadOptions requestOptions, System.Action<Hashtable> errorCallback,
                                    System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "player-game-multi-storage";
            request.action = requestOptions.GetBucketName();
            request.ignoreFrozenRequestsFlag = true;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, requestOptions.cacheTimeOut, null);
        }

        public static void LoadLegacyPlayerGameStorage(BaseOptions requestOptions, System.Action<Hashtable> errorCallback,
                                    System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "player-game_storage";
            request.ignoreFrozenRequestsFlag = true;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, requestOptions.cacheTimeOut, null);
        }

        /// <summary>
        /// Options for a save: they hold the record and the bucket, and add the record under
        /// "stored_data" after the base args. Hashtable.Add throws on a key already present, so
        /// UpdateArgs should run once on a fresh args table.
        /// </summary>
        public class StorageSaveOptions : BaseOptions
        {
            private Hashtable m_storeData;
            private string m_bucketName;

            public StorageSaveOptions(Hashtable data, string bucketName)
            {
                m_storeData = data;
                m_bucketName = bucketName;
            }

            public string GetBucketName()
            {
                return m_bucketName;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                args.Add("stored_data", m_storeData);
            }
        }

        public class StorageLoadOptions : BaseOptions
        {
            private string m_bucketName;

            public StorageLoadOptions(string bucketName)
            {
                m_bucketName = bucketName;
            }

            public string GetBucketName()
            {
                return m_bucketName;
            }

            /// <summary>
            /// Adds nothing beyond the base args; LoadPlayerGameStorage reads the bucket separately
            /// for the action.
            /// </summary>
            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
            }
        }
    }
}
