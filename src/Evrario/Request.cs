/*
 * One request to the game's server as the request files fill it in. The server client builds the
 * URL from endpoint, uriObject and action, and the JSON body from requestData.args merged with
 * unAuthPayload.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evrario
{
    public class Request
    {
        public class RequestData
        {
            public Hashtable args = new Hashtable();
        }

        public string method = "GET";
        public string endpoint;
        public string action;
        public string uriObject;

        // The answer is kept in the cache (and on disk when the cache is written out).
        public bool cacheToDisk = false;
        // When set, only these hit or helper ids of the answer are cached.
        public string[] cacheObjectIDs;
        // When set, the cache callback gets the objects of this type found in every cached answer.
        public CacheSearchCriteria hitCacheSearch;
        public bool onlyUseCache = false;
        // Kept on disk until the server has taken it, and sent again at the next start.
        public bool retryRequestFromDisk = false;
        // Sent even before the player is authenticated.
        public bool ignoreFrozenRequestsFlag = false;
        // Sent without a player; its keys are added to the body and win over the args.
        public Hashtable unAuthPayload;

        public RequestData requestData = new RequestData();

        public string GetPath()
        {
            string path = endpoint == null ? string.Empty : endpoint;
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (!string.IsNullOrEmpty(uriObject))
            {
                path += "/" + uriObject;
            }
            if (!string.IsNullOrEmpty(action))
            {
                path += "/" + action;
            }
            return path;
        }

        public string GetBody()
        {
            Hashtable body = new Hashtable(requestData.args);
            if (unAuthPayload != null)
            {
                foreach (DictionaryEntry entry in unAuthPayload)
                {
                    body[entry.Key] = entry.Value;
                }
            }
            return JSON.JsonEncode(Canonical(body));
        }

        // Keys sorted, so the same request always gives the same body (it is part of the cache key).
        private static object Canonical(object value)
        {
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                SortedDictionary<string, object> sorted = new SortedDictionary<string, object>(StringComparer.Ordinal);
                foreach (DictionaryEntry entry in dictionary)
                {
                    sorted[entry.Key.ToString()] = Canonical(entry.Value);
                }
                return sorted;
            }
            IList list = value as IList;
            if (list != null)
            {
                List<object> items = new List<object>();
                foreach (object item in list)
                {
                    items.Add(Canonical(item));
                }
                return items;
            }
            return value;
        }
    }
}
