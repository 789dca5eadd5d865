/*
 * The game's client for its server. QueueRequest sends each request over HTTP (JSON body) on a
 * background worker, one at a time in queue order, and calls the callbacks on the main thread from
 * Update. It honours the request flags:
 * - cacheToDisk: the answer is kept in the cache, keyed by method, path and body; the cache is
 *   written to disk by WriteOutCache and when the app pauses, quits or the server object goes.
 *   A cached answer younger than cacheTimeOut ms answers the success callback and nothing is sent;
 *   otherwise the cache callback gets the cached answer (if any) and the request goes out.
 * - hitCacheSearch: the cache callback gets only the objects of the asked type found in every
 *   cached answer; the network answer is handed on whole.
 * - requests wait until a player is authenticated (SetAuthPlayer) unless ignoreFrozenRequestsFlag
 *   is set or they carry an unAuthPayload (how a player is created).
 * - retryRequestFromDisk: kept in a file until the server has taken it, and sent again (without
 *   callbacks) at the next start.
 * The base address comes from the GAME_SERVER_URL environment variable.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Evrario
{
    public class Server : Core.Utils.MonoSingleton<Server>
    {
        public class ServerAuthDetails
        {
            public string authPlayerId;
        }

        private class CacheEntry
        {
            public long time;
            public string body;
        }

        private class StoredRequest
        {
            public string method;
            public string path;
            public string body;
            public string playerId;
            public bool ignoreFrozen;
        }

        private class PendingRequest
        {
            public string method;
            public string path;
            public string body;
            public string cacheKey;
            public bool ignoreFrozen;
            public string playerId;
            public string groupId;
            public bool cancelled;
            public Request request;
            public StoredRequest stored;
            public Action<Hashtable> errorCallback;
            public Action<ResponseObjectHandler> successCallback;
            public int status;
            public string responseText;
        }

        private const string DEFAULT_URL = "http://127.0.0.1:8642/";
        private const string CACHE_FILE = "evrario_cache.json";
        private const string RETRY_FILE = "evrario_retry.json";

        public ServerAuthDetails AuthDetails = new ServerAuthDetails();

        private static JsonSerializerOptions s_fileOptions = new JsonSerializerOptions { IncludeFields = true };

        private string m_baseUrl;
        private string m_cachePath;
        private string m_retryPath;
        private HttpClient m_client;
        private BlockingCollection<PendingRequest> m_sendQueue = new BlockingCollection<PendingRequest>();
        private ConcurrentQueue<Action> m_mainThread = new ConcurrentQueue<Action>();
        private List<PendingRequest> m_live = new List<PendingRequest>();
        private List<PendingRequest> m_held = new List<PendingRequest>();
        private Dictionary<string, CacheEntry> m_cache = new Dictionary<string, CacheEntry>();
        private List<StoredRequest> m_retry = new List<StoredRequest>();
        private bool m_writeCache = false;

        protected override void Init()
        {
            m_baseUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(m_baseUrl))
            {
                m_baseUrl = DEFAULT_URL;
            }
            if (!m_baseUrl.EndsWith("/"))
            {
                m_baseUrl += "/";
            }

            m_cachePath = Path.Combine(Application.persistentDataPath, CACHE_FILE);
            m_retryPath = Path.Combine(Application.persistentDataPath, RETRY_FILE);
            if (File.Exists(m_cachePath))
            {
                m_cache = JsonSerializer.Deserialize<Dictionary<string, CacheEntry>>(File.ReadAllText(m_cachePath), s_fileOptions);
            }

            m_client = new HttpClient();
            m_client.Timeout = TimeSpan.FromSeconds(10);
            BlockingCollection<PendingRequest> sendQueue = m_sendQueue;
            Task.Factory.StartNew(() => SendLoop(sendQueue), TaskCreationOptions.LongRunning);

            // Requests kept from an earlier run go out again.
            if (File.Exists(m_retryPath))
            {
                m_retry = JsonSerializer.Deserialize<List<StoredRequest>>(File.ReadAllText(m_retryPath), s_fileOptions);
                foreach (StoredRequest stored in m_retry)
                {
                    PendingRequest pending = new PendingRequest();
                    pending.method = stored.method;
                    pending.path = stored.path;
                    pending.body = stored.body;
                    pending.playerId = stored.playerId;
                    pending.ignoreFrozen = stored.ignoreFrozen || !string.IsNullOrEmpty(stored.playerId);
                    pending.stored = stored;
                    Dispatch(pending);
                }
            }
        }

        public bool IsCurrentEnvironmentLive()
        {
            // The server stand-in is never the live environment.
            return false;
        }

        // true while a request waits for its answer (those held for a player are not counted).
        public bool HasPendingRequests()
        {
            foreach (PendingRequest pending in m_live)
            {
                if (!m_held.Contains(pending))
                {
                    return true;
                }
            }
            return false;
        }

        public void SetAuthPlayer(string playerId)
        {
            AuthDetails.authPlayerId = playerId;

            List<PendingRequest> held = new List<PendingRequest>(m_held);
            m_held.Clear();
            foreach (PendingRequest pending in held)
            {
                Dispatch(pending);
            }
        }

        public void QueueRequest(Request request, string requestGroupId, Action<Hashtable> errorCallback,
                                 Action<ResponseObjectHandler> successCallback, Action<ResponseObjectHandler> cacheCallback,
                                 int cacheTimeOut, object last = null)
        {
            PendingRequest pending = new PendingRequest();
            pending.request = request;
            pending.method = request.method;
            pending.path = request.GetPath();
            pending.body = request.GetBody();
            pending.cacheKey = pending.method + " " + pending.path + " " + pending.body;
            pending.ignoreFrozen = request.ignoreFrozenRequestsFlag || request.unAuthPayload != null;
            pending.groupId = requestGroupId;
            pending.errorCallback = errorCallback;
            pending.successCallback = successCallback;
            m_live.Add(pending);

            CacheEntry entry = m_cache.ContainsKey(pending.cacheKey) ? m_cache[pending.cacheKey] : null;
            if (request.onlyUseCache)
            {
                if (entry != null)
                {
                    Answer(pending, successCallback, new ResponseObjectHandler(entry.body));
                }
                else
                {
                    Fail(pending, 0, "nothing cached");
                }
                return;
            }

            if (entry != null && cacheTimeOut > 0 && Core.Utils.Date.GetEpochTimeMills() - entry.time < cacheTimeOut)
            {
                Answer(pending, successCallback, new ResponseObjectHandler(entry.body));
                return;
            }

            if (cacheCallback != null)
            {
                ResponseObjectHandler cached = null;
                if (request.hitCacheSearch != null && request.hitCacheSearch.type != null)
                {
                    cached = SearchCache(request.hitCacheSearch.type.Name);
                }
                else if (entry != null)
                {
                    cached = new ResponseObjectHandler(entry.body);
                }
                if (cached != null)
                {
                    ResponseObjectHandler cachedAnswer = cached;
                    m_mainThread.Enqueue(() => Deliver(pending, cacheCallback, cachedAnswer, false));
                }
            }

            if (request.retryRequestFromDisk)
            {
                StoredRequest stored = new StoredRequest();
                stored.method = pending.method;
                stored.path = pending.path;
                stored.body = pending.body;
                stored.playerId = AuthDetails.authPlayerId;
                stored.ignoreFrozen = pending.ignoreFrozen;
                pending.stored = stored;
                m_retry.Add(stored);
                SaveRetries();
            }

            Dispatch(pending);
        }

        // Drops the callbacks still to come for that group's requests.
        public void CancelRequestGroup(string requestGroupId)
        {
            if (string.IsNullOrEmpty(requestGroupId))
            {
                return;
            }
            foreach (PendingRequest pending in m_live)
            {
                if (pending.groupId == requestGroupId)
                {
                    pending.cancelled = true;
                }
            }
        }

        // true writes the cache to disk now; false at the next frame.
        public void WriteOutCache(bool immediately)
        {
            if (immediately)
            {
                SaveCache();
            }
            else
            {
                m_writeCache = true;
            }
        }

        protected override void Update()
        {
            base.Update();

            Action action;
            while (m_mainThread.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            if (m_writeCache)
            {
                m_writeCache = false;
                SaveCache();
            }
        }

        protected override void OnDestroy()
        {
            m_sendQueue.CompleteAdding();
            SaveCache();
            base.OnDestroy();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                SaveCache();
            }
        }

        private void OnApplicationQuit()
        {
            SaveCache();
        }

        private void Dispatch(PendingRequest pending)
        {
            if (!pending.ignoreFrozen && string.IsNullOrEmpty(AuthDetails.authPlayerId))
            {
                m_held.Add(pending);
                return;
            }
            if (pending.playerId == null)
            {
                pending.playerId = AuthDetails.authPlayerId;
            }
            if (!m_sendQueue.IsAddingCompleted)
            {
                m_sendQueue.Add(pending);
            }
        }

        // Runs on the worker: sends the requests one by one and hands each answer to the main thread.
        private void SendLoop(BlockingCollection<PendingRequest> sendQueue)
        {
            foreach (PendingRequest pending in sendQueue.GetConsumingEnumerable())
            {
                try
                {
                    HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(pending.method), m_baseUrl + pending.path);
                    message.Content = new StringContent(pending.body, Encoding.UTF8, "application/json");
                    if (!string.IsNullOrEmpty(pending.playerId))
                    {
                        message.Headers.Add("X-Player-Id", pending.playerId);
                    }
                    HttpResponseMessage response = m_client.SendAsync(message).GetAwaiter().GetResult();
                    pending.status = (int)response.StatusCode;
                    pending.responseText = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    pending.status = 0;
                    pending.responseText = e.Message;
                }
                m_mainThread.Enqueue(() => HandleResult(pending));
            }
        }

        private void HandleResult(PendingRequest pending)
        {
            if (pending.stored != null && (pending.status == 200 || (pending.status >= 400 && pending.status < 500)))
            {
                m_retry.Remove(pending.stored);
                SaveRetries();
            }

            if (pending.status != 200)
            {
                Fail(pending, pending.status, pending.responseText);
                return;
            }

            ResponseObjectHandler response;
            try
            {
                response = new ResponseObjectHandler(pending.responseText);
            }
            catch (JsonException e)
            {
                Fail(pending, 0, e.Message);
                return;
            }

            if (pending.request != null && pending.request.cacheToDisk)
            {
                CacheEntry entry = new CacheEntry();
                entry.time = Core.Utils.Date.GetEpochTimeMills();
                entry.body = KeepObjects(pending.responseText, pending.request.cacheObjectIDs);
                m_cache[pending.cacheKey] = entry;
            }

            Deliver(pending, pending.successCallback, response, true);
        }

        private void Answer(PendingRequest pending, Action<ResponseObjectHandler> callback, ResponseObjectHandler response)
        {
            m_mainThread.Enqueue(() => Deliver(pending, callback, response, true));
        }

        private void Fail(PendingRequest pending, int status, string text)
        {
            Hashtable error = null;
            if (status != 0 && !string.IsNullOrEmpty(text))
            {
                try
                {
                    error = JSON.JsonDecode(text) as Hashtable;
                }
                catch (Exception)
                {
                    error = null;
                }
            }
            if (error == null)
            {
                error = new Hashtable();
                error["message"] = text;
            }
            error["status"] = status;

            Hashtable errorTable = error;
            m_mainThread.Enqueue(() =>
            {
                m_live.Remove(pending);
                if (!pending.cancelled && pending.errorCallback != null)
                {
                    pending.errorCallback(errorTable);
                }
            });
        }

        // final: the request's own answer (not a cache answer), after which it is no longer live.
        private void Deliver(PendingRequest pending, Action<ResponseObjectHandler> callback, ResponseObjectHandler response, bool final)
        {
            if (final)
            {
                m_live.Remove(pending);
            }
            if (!pending.cancelled && callback != null)
            {
                callback(response);
            }
        }

        private ResponseObjectHandler SearchCache(string typeName)
        {
            List<KeyValuePair<string, JsonElement>> found = new List<KeyValuePair<string, JsonElement>>();
            foreach (CacheEntry entry in m_cache.Values)
            {
                found.AddRange(new ResponseObjectHandler(entry.body).FindObjects(typeName));
            }
            if (found.Count == 0)
            {
                return null;
            }
            return new ResponseObjectHandler(found);
        }

        // Only the asked ids of an answer are cached.
        private static string KeepObjects(string text, string[] ids)
        {
            if (ids == null)
            {
                return text;
            }
            JsonObject root = JsonNode.Parse(text).AsObject();
            foreach (string section in new string[] { "hits", "helpers" })
            {
                JsonObject objects = root[section] as JsonObject;
                if (objects != null)
                {
                    foreach (string id in new List<string>(GetKeys(objects)))
                    {
                        if (Array.IndexOf(ids, id) < 0)
                        {
                            objects.Remove(id);
                        }
                    }
                }
            }
            JsonArray order = root["order"] as JsonArray;
            if (order != null)
            {
                JsonArray kept = new JsonArray();
                foreach (JsonNode id in order)
                {
                    if (Array.IndexOf(ids, (string)id) >= 0)
                    {
                        kept.Add((string)id);
                    }
                }
                root["order"] = kept;
            }
            return root.ToJsonString();
        }

        private static List<string> GetKeys(JsonObject objects)
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, JsonNode> pair in objects)
            {
                keys.Add(pair.Key);
            }
            return keys;
        }

        private void SaveCache()
        {
            if (m_cachePath != null)
            {
                File.WriteAllText(m_cachePath, JsonSerializer.Serialize(m_cache, s_fileOptions));
            }
        }

        private void SaveRetries()
        {
            File.WriteAllText(m_retryPath, JsonSerializer.Serialize(m_retry, s_fileOptions));
        }
    }
}
