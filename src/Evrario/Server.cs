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
using System.Threading.Tasks;
using UnityEngine;

namespace Evrario
{
    /// <summary>
    /// Holds the only client state: requests are added to m_sendQueue on the calling thread and
    /// sent by one worker running SendLoop. Every callback and every change to m_live, m_held,
    /// m_cache and m_retry after an answer is made inside an action on m_mainThread, which Update
    /// drains. Because that queue is first-in first-out, a cache callback queued by QueueRequest
    /// always runs before the same request's network answer.
    /// </summary>
    public class Server : Core.Utils.MonoSingleton<Server>
    {
        public class ServerAuthDetails
        {
            public string authPlayerId;
        }

        /// <summary>
        /// One request's state from queueing to its answer. The worker writes status and
        /// responseText, then queues HandleResult, so the main thread reads them only after they
        /// are set.
        /// </summary>
        private class PendingRequest
        {
            public string method;
            public string path;
            public string body;
            public string cacheKey;
            /// <summary>
            /// When true, Dispatch sends the request even while no player is authenticated.
            /// </summary>
            public bool ignoreFrozen;
            /// <summary>
            /// Sent as the X-Player-Id header. Dispatch fills it from AuthDetails only when it is
            /// still null, so an id saved in the retry file is kept.
            /// </summary>
            public string playerId;
            public string groupId;
            /// <summary>
            /// Set by CancelRequestGroup. Deliver and Fail then skip the callbacks but still take
            /// the request out of m_live.
            /// </summary>
            public bool cancelled;
            /// <summary>
            /// Null for requests rebuilt from the retry file, so HandleResult never caches their
            /// answers.
            /// </summary>
            public Request request;
            // In the retry file: method, path, body, playerId, ignoreFrozen.
            public Hashtable stored;
            public Action<Hashtable> errorCallback;
            public Action<ResponseObjectHandler> successCallback;
            /// <summary>
            /// 0 means sending threw, for example on the 10 second timeout, and responseText then
            /// holds the exception message.
            /// </summary>
            public int status;
            public string responseText;
        }

        private const string DEFAULT_URL = "http://127.0.0.1:8642/";
        private const string CACHE_FILE = "evrario_cache.json";
        private const string RETRY_FILE = "evrario_retry.json";

        public ServerAuthDetails AuthDetails = new ServerAuthDetails();

        private string m_baseUrl;
        private string m_cachePath;
        private string m_retryPath;
        private HttpClient m_client;
        /// <summary>
        /// Filled by Dispatch and drained by SendLoop. After CompleteAdding the loop ends once the
        /// items already queued are done.
        /// </summary>
        private BlockingCollection<PendingRequest> m_sendQueue = new BlockingCollection<PendingRequest>();
        private ConcurrentQueue<Action> m_mainThread = new ConcurrentQueue<Action>();
        /// <summary>
        /// Requests from QueueRequest that are waiting for their final answer, held ones included.
        /// Requests restored from the retry file never enter it.
        /// </summary>
        private List<PendingRequest> m_live = new List<PendingRequest>();
        /// <summary>
        /// Requests waiting for SetAuthPlayer. They stay in m_live as well.
        /// </summary>
        private List<PendingRequest> m_held = new List<PendingRequest>();
        // Cache key -> { "time", "body" }.
        private Hashtable m_cache = new Hashtable();
        /// <summary>
        /// The same Hashtable objects are kept in PendingRequest.stored, so HandleResult can remove
        /// an entry by reference.
        /// </summary>
        private ArrayList m_retry = new ArrayList();
        /// <summary>
        /// Set by WriteOutCache(false) and cleared by Update after it writes the file.
        /// </summary>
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
                m_cache = (Hashtable)JSON.JsonDecode(File.ReadAllText(m_cachePath));
            }

            m_client = new HttpClient();
            m_client.Timeout = TimeSpan.FromSeconds(10);
            // The worker is handed this collection object directly instead of reading the field.
            BlockingCollection<PendingRequest> sendQueue = m_sendQueue;
            // LongRunning gives the blocking loop its own thread instead of keeping a pool thread
            // busy.
            Task.Factory.StartNew(() => SendLoop(sendQueue), TaskCreationOptions.LongRunning);

            // Requests kept from an earlier run go out again.
            if (File.Exists(m_retryPath))
            {
                m_retry = (ArrayList)JSON.JsonDecode(File.ReadAllText(m_retryPath));
                foreach (Hashtable stored in m_retry)
                {
                    PendingRequest pending = new PendingRequest();
                    pending.method = (string)stored["method"];
                    pending.path = (string)stored["path"];
                    pending.body = (string)stored["body"];
                    pending.playerId = stored["playerId"] as string;
                    // A stored request with a player id goes out at once under that id, even
                    // before anyone signs in. One stored without an id is held until SetAuthPlayer
                    // and is then sent as the new player.
                    pending.ignoreFrozen = (bool)stored["ignoreFrozen"] || !string.IsNullOrEmpty(pending.playerId);
                    pending.stored = stored;
                    // No callbacks and no request object are attached, so the answer only updates
                    // the retry file.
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
            // A request that is still held does not count, e.g. a single live request waiting for
            // a player gives false.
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

            // Works on a copy and clears first, because Dispatch can add the same request back to
            // m_held. For example, SetAuthPlayer(null) holds every request again.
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
            // Requests that differ in method, path or body get separate entries, e.g. two GETs of
            // one path with different bodies are cached apart.
            pending.cacheKey = pending.method + " " + pending.path + " " + pending.body;
            pending.ignoreFrozen = request.ignoreFrozenRequestsFlag || request.unAuthPayload != null;
            pending.groupId = requestGroupId;
            pending.errorCallback = errorCallback;
            pending.successCallback = successCallback;
            // Added before the cache check, so even an answer served from the cache passes through
            // m_live and is removed by the final Deliver.
            m_live.Add(pending);

            Hashtable entry = m_cache[pending.cacheKey] as Hashtable;
            // Fresh-cache test: with cacheTimeOut 60000 and an entry 45000 ms old, 45000 < 60000,
            // so the cached body answers and no request is sent or saved for retry. A cacheTimeOut
            // of 0 or less never serves from the cache. Convert.ToInt64 accepts whatever numeric
            // type the stored time holds.
            if (entry != null && cacheTimeOut > 0 && Core.Utils.Date.GetEpochTimeMills() - Convert.ToInt64(entry["time"]) < cacheTimeOut)
            {
                Answer(pending, successCallback, new ResponseObjectHandler((string)entry["body"]));
                return;
            }

            if (cacheCallback != null)
            {
                ResponseObjectHandler cached = null;
                // A type search takes precedence over this key's own entry. When the search finds
                // nothing, no cache callback is made.
                if (request.hitCacheSearch != null && request.hitCacheSearch.type != null)
                {
                    cached = SearchCache(request.hitCacheSearch.type.Name);
                }
                else if (entry != null)
                {
                    cached = new ResponseObjectHandler((string)entry["body"]);
                }
                if (cached != null)
                {
                    // final is false, so the request stays live until its network answer.
                    m_mainThread.Enqueue(() => Deliver(pending, cacheCallback, cached, false));
                }
            }

            if (request.retryRequestFromDisk)
            {
                Hashtable stored = new Hashtable();
                stored["method"] = pending.method;
                stored["path"] = pending.path;
                stored["body"] = pending.body;
                // Saves the player authenticated at queueing time, which may be null.
                stored["playerId"] = AuthDetails.authPlayerId;
                stored["ignoreFrozen"] = pending.ignoreFrozen;
                pending.stored = stored;
                m_retry.Add(stored);
                SaveRetries();
            }

            Dispatch(pending);
        }

        // Drops the callbacks still to come for that group's requests.
        public void CancelRequestGroup(string requestGroupId)
        {
            // A null or empty group id does nothing, so requests queued without a group cannot be
            // cancelled.
            if (string.IsNullOrEmpty(requestGroupId))
            {
                return;
            }
            foreach (PendingRequest pending in m_live)
            {
                if (pending.groupId == requestGroupId)
                {
                    // Only requests still live are marked. A held request is still sent later;
                    // only its callbacks are skipped.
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
            // Each action runs inside its own try, so one throwing callback is logged and the rest
            // of the queue still runs this frame.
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

            // The deferred write runs after the drain, so answers cached by this frame's
            // HandleResult are included.
            if (m_writeCache)
            {
                m_writeCache = false;
                SaveCache();
            }
        }

        protected override void OnDestroy()
        {
            // Stops new sends: after this, Dispatch no longer adds to the queue.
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
            // Held when the request needs a player and none is authenticated. SetAuthPlayer
            // dispatches it again.
            if (!pending.ignoreFrozen && string.IsNullOrEmpty(AuthDetails.authPlayerId))
            {
                m_held.Add(pending);
                return;
            }
            if (pending.playerId == null)
            {
                pending.playerId = AuthDetails.authPlayerId;
            }
            // Adding after CompleteAdding would throw InvalidOperationException, so requests
            // dispatched after OnDestroy are dropped.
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
                    // Every method, GET included, carries the body as UTF-8 JSON content.
                    message.Content = new StringContent(pending.body, Encoding.UTF8, "application/json");
                    if (!string.IsNullOrEmpty(pending.playerId))
                    {
                        message.Headers.Add("X-Player-Id", pending.playerId);
                    }
                    // Blocking here is on the worker thread only. Each request waits for the
                    // previous one's answer, which keeps requests in queue order.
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
            // The retry entry is dropped on 200 or any 4xx, e.g. 404. Status 0 and 5xx keep it for
            // the next start.
            if (pending.stored != null && (pending.status == 200 || (pending.status >= 400 && pending.status < 500)))
            {
                m_retry.Remove(pending.stored);
                SaveRetries();
            }

            // Only exactly 200 counts as success. A 201 or 204 reaches the error callback.
            if (pending.status != 200)
            {
                Fail(pending, pending.status, pending.responseText);
                return;
            }

            ResponseObjectHandler response = new ResponseObjectHandler(pending.responseText);
            if (pending.request != null && pending.request.cacheToDisk)
            {
                Hashtable entry = new Hashtable();
                entry["time"] = Core.Utils.Date.GetEpochTimeMills();
                // The stored time is the moment of the answer, and the stored body keeps only the
                // ids in cacheObjectIDs when those are given.
                entry["body"] = KeepObjects(pending.responseText, pending.request.cacheObjectIDs);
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
            // The error object is the JSON body when it decodes to an object, otherwise {message:
            // text}. The status is always added. E.g. a 500 with plain-text "Internal" gives
            // {message: "Internal", status: 500}, and a timeout gives the exception message with
            // status 0.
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

            // Removal from m_live and the callback both run on the main thread, like Deliver.
            m_mainThread.Enqueue(() =>
            {
                m_live.Remove(pending);
                if (!pending.cancelled && pending.errorCallback != null)
                {
                    pending.errorCallback(error);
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

        /// <summary>
        /// Merges the objects of the given type from every cache entry, whatever its key. Returns
        /// null when none are found, so no cache callback is made.
        /// </summary>
        private ResponseObjectHandler SearchCache(string typeName)
        {
            List<KeyValuePair<string, Hashtable>> found = new List<KeyValuePair<string, Hashtable>>();
            foreach (Hashtable entry in m_cache.Values)
            {
                found.AddRange(new ResponseObjectHandler((string)entry["body"]).FindObjects(typeName));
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
            Hashtable root = (Hashtable)JSON.JsonDecode(text);
            foreach (string section in new string[] { "hits", "helpers" })
            {
                Hashtable objects = root[section] as Hashtable;
                if (objects != null)
                {
                    // Iterates over a copy of the keys, because removing from the Hashtable while
                    // enumerating its Keys would throw.
                    foreach (string id in new ArrayList(objects.Keys))
                    {
                        if (Array.IndexOf(ids, id) < 0)
                        {
                            objects.Remove(id);
                        }
                    }
                }
            }
            ArrayList order = root["order"] as ArrayList;
            if (order != null)
            {
                ArrayList kept = new ArrayList();
                foreach (string id in order)
                {
                    if (Array.IndexOf(ids, id) >= 0)
                    {
                        kept.Add(id);
                    }
                }
                root["order"] = kept;
            }
            return JSON.JsonEncode(root);
        }

        private void SaveCache()
        {
            // Stays null until Init runs, so a save before that writes nothing.
            if (m_cachePath != null)
            {
                File.WriteAllText(m_cachePath, JSON.JsonEncode(m_cache));
            }
        }

        private void SaveRetries()
        {
            File.WriteAllText(m_retryPath, JSON.JsonEncode(m_retry));
        }
    }
}
