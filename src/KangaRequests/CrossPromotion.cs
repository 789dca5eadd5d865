/*
 * Fetches the cross-promotion ads (hits, in show order) and their locations (helper objects keyed
 * by each ad's locationId). The answer is cached, so the cache callback gets the last one first.
 */
using System.Collections;

namespace KangaRequests
{
    public static class CrossPromotion
    {
        public static void RequestCrossPromotion(BaseOptions options, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                                System.Action<Evrario.ResponseObjectHandler> cacheCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "cross-promotion";
            request.cacheToDisk = true;

            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, options.requestGroupId, errorCallback, successCallback, cacheCallback, options.cacheTimeOut, null);
        }
    }
}
