/*
 * Adds two save buckets to the base SaveDataManager and syncs every bucket with the player's
 * GameStorage on the server. When game settings enable sending data, LoadFromServer first asks for
 * legacy storage, hands it over once and clears it, and then, whether that request succeeds or
 * fails, requests each bucket by its key. Each bucket carries a received flag that is reset before
 * its request and set on success or failure; after every response the flags are checked, and when
 * all are set the stored finish callback is called and cleared. SaveToServer uploads the
 * compressed data of buckets that ask to be saved to the cloud, without waiting for any result.
 */
using System;
using System.Collections;
using Core.Utils;
using KangaRequests;
using EvrarioObjects;

namespace Evrario.Utils
{
    public class EvrarioSaveDataManager : SaveDataManager
    {
        private Action m_finishedLoadingDataCallback;

        public EvrarioSaveDataManager() : base()
        {
        }

        protected override void CreateBuckets()
        {
            // The two buckets are added before base.CreateBuckets runs.
            AddBucket(new BucketCrossPromotion());
            AddBucket(new BucketAnalyticsUAEvents());
            base.CreateBuckets();
        }

        public static EvrarioSaveDataManager Instance
        {
            get
            {
                // Returns the shared SaveDataManager singleton typed as this subclass.
                return MonoSingleton<SaveDataManager>.GetTypedInstance<EvrarioSaveDataManager>();
            }
        }

        public override void LoadFromServer(Action finishLoadCallback = null)
        {
            EvrarioObjects.GameSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
            if (settings != null && settings.saveDataManagerSettings.sendDataToServer)
            {
                // The callback is also passed to the base class, and it is stored here as well, so
                // the bucket loading can call it when it finishes.
                base.LoadFromServer(finishLoadCallback);
                if (finishLoadCallback != null)
                {
                    m_finishedLoadingDataCallback = finishLoadCallback;
                }

                // Clear legacy data
                KangaRequests.GameStorage.LoadLegacyPlayerGameStorage(new BaseOptions(),
                    (Hashtable error) =>
                    {
                        FailLegacyCallback(error);
                    },
                    (ResponseObjectHandler response) =>
                    {
                        SuccessLegacyCallback(response);
                    });
            }
            else if (finishLoadCallback != null)
            {
                // When syncing is off or settings are missing, loading finishes at once, so the
                // caller is not left waiting.
                finishLoadCallback();
            }
        }

        private void SuccessLegacyCallback(ResponseObjectHandler objHandler)
        {
            // Only the first hit is read. Legacy data is handled and cleared only while it lacks
            // the marker key; bucket loading continues in every case.
            EvrarioObjects.GameStorage gameStorage = objHandler.GetHitFromIndex<EvrarioObjects.GameStorage>(0);
            if (gameStorage != null)
            {
                Hashtable data = gameStorage.data;
                if (data != null && !data.ContainsKey("LECACY_DATA_CLEARED"))
                {
                    HandleLegacyServerData(data);

                    ClearLegacyServerData();
                }
            }

            LoadBucketsFromServer();
        }

        private void FailLegacyCallback(Hashtable error)
        {
            // A failed legacy request does not block the bucket loads.
            LoadBucketsFromServer();
        }

        private void LoadBucketsFromServer()
        {
            foreach (BucketBase bucket in m_buckets)
            {
                LoadBucket(bucket);
            }
        }

        private void LoadBucket(BucketBase bucket)
        {
            // The flag is reset before the request, so the completion check waits for this
            // bucket's response.
            bucket.SetRecievedServerDataFlag(false);
            KangaRequests.GameStorage.StorageLoadOptions storageLoadOptions = new KangaRequests.GameStorage.StorageLoadOptions(bucket.GetBucketKey());
            KangaRequests.GameStorage.LoadPlayerGameStorage(storageLoadOptions,
                (Hashtable error) =>
                {
                    FailBucketCallback(error, bucket);
                    CheckForAllBucketsRecieved();
                },
                (ResponseObjectHandler response) =>
                {
                    SuccessBucketCallback(response, bucket);
                    CheckForAllBucketsRecieved();
                });
        }

        private void SuccessBucketCallback(ResponseObjectHandler objHandler, BucketBase bucket)
        {
            bucket.SetRecievedServerDataFlag(true);
            EvrarioObjects.GameStorage gameStorage = objHandler.GetHitFromIndex<EvrarioObjects.GameStorage>(0);
            if (gameStorage != null)
            {
                Hashtable data = gameStorage.data;
                if (data != null)
                {
                    HandleBucketServerData(data, gameStorage.storageKey);
                }
            }
        }

        private void FailBucketCallback(Hashtable error, BucketBase bucket)
        {
            // A failed request still counts as received, so one failing bucket does not keep the
            // finish callback from ever firing.
            bucket.SetRecievedServerDataFlag(true);
        }

        /// <summary>
        /// Stops at the first bucket still waiting. The callback is cleared after it runs, so
        /// responses that arrive later do not call it again.
        /// </summary>
        private void CheckForAllBucketsRecieved()
        {
            if (m_finishedLoadingDataCallback != null)
            {
                bool didFinish = true;
                foreach (BucketBase bucket in m_buckets)
                {
                    if (!bucket.GetRecievedServerDataFlag())
                    {
                        didFinish = false;
                        break;
                    }
                }
                if (didFinish)
                {
                    m_finishedLoadingDataCallback();
                    m_finishedLoadingDataCallback = null;
                }
            }
        }

        private void ClearLegacyServerData()
        {
            // Sent with no callbacks, so the outcome is not checked.
            KangaRequests.GameStorage.ClearLegacyPlayerGameStorage(null, null);
        }

        protected override void SaveToServer()
        {
            // The base save runs first, whatever the settings; the upload to the server depends on
            // sendDataToServer.
            base.SaveToServer();
            EvrarioObjects.GameSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();
            if (settings != null && settings.saveDataManagerSettings.sendDataToServer)
            {
                foreach (BucketBase bucket in m_buckets)
                {
                    if (bucket.ShouldSaveToCloud())
                    {
                        // Each bucket is stored under its own key with its compressed data; the
                        // requests pass no callbacks, so failures are not reported here.
                        KangaRequests.GameStorage.StorageSaveOptions storageSaveOptions = new KangaRequests.GameStorage.StorageSaveOptions(bucket.GetCompressedData(), bucket.GetBucketKey());
                        KangaRequests.GameStorage.SavePlayerGameStorage(storageSaveOptions, null, null);
                    }
                }
            }
        }

    }
}
