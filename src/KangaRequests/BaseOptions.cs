/*
 * What every request's options share: the request group (whose callbacks are dropped when its
 * owner goes), the cache timeout in milliseconds, and the args every request carries.
 */
using System.Collections;

namespace KangaRequests
{
    public class BaseOptions
    {
        public const string GAME_ID = "plank";
        public const string CLIENT_VERSION = "1.0";

        public string requestGroupId = string.Empty;
        public int cacheTimeOut = 0;

        public BaseOptions()
        {
        }

        public virtual void UpdateArgs(Hashtable args)
        {
            args["game_id"] = GAME_ID;
            args["client_version"] = CLIENT_VERSION;
        }
    }
}
