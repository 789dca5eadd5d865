/*
 * What every request's options share: the request group (whose callbacks are dropped when its
 * owner goes) and the cache timeout in milliseconds.
 */
using System.Collections;

namespace KangaRequests
{
    public class BaseOptions
    {
        public string requestGroupId = string.Empty;
        public int cacheTimeOut = 0;

        public virtual void UpdateArgs(Hashtable args)
        {
        }
    }
}
