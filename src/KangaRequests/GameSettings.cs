/*
 * Queues the request that fetches game settings through the shared server singleton, with disk
 * caching on and the cached object tagged "settings". Results come back through the error, success
 * and cache callbacks.
 */
using System.Collections;

namespace KangaRequests
{
    public static class GameSettings
    {
        public static void RequestGameSettings(BaseOptions options, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                                System.Action<Evrario.ResponseObjectHandler> cacheCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "games-settings";
            request.cacheToDisk = true;
            request.cacheObjectIDs = new string[] { "settings" };

            // The options write the request's args before the request is queued, and the group id
            // and cache timeout handed on also come from them.
            options.UpdateArgs(request.requestData.args);
            string requestGroupId = options.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, options.cacheTimeOut, null);
        }
    }
}
