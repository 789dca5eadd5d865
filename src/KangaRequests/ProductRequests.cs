/*
 * Fetches the store's product list. GetProductsOptions adds nothing beyond the base args, and
 * GetProducts queues a GET with disk caching on and the caller's cache search criteria attached as
 * hitCacheSearch.
 */
using EvrarioObjects;
using System.Collections;

namespace KangaRequests
{
    public static class ProductRequests
    {
        public class GetProductsOptions : BaseOptions
        {
            public GetProductsOptions()
            {
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
            }
        }

        public static void GetProducts(GetProductsOptions options, Evrario.CacheSearchCriteria cacheSearch, System.Action<Hashtable> errorCallback,
                                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                                System.Action<Evrario.ResponseObjectHandler> cacheCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "products";
            request.cacheToDisk = true;
            // The criteria are stored as passed, null included, and the success and cache
            // callbacks both receive a ResponseObjectHandler.
            request.hitCacheSearch = cacheSearch;

            options.UpdateArgs(request.requestData.args);
            string requestGroupId = options.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, cacheCallback, options.cacheTimeOut, null);
        }
    }
}
