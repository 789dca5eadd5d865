/*
 * Base of the server wrappers: the behaviour they work for, whose request group tags their
 * requests so its callbacks are dropped when it goes.
 */
using System.Collections;

namespace KangaServer
{
    public class BaseServer
    {
        private Core.Utils.RequestBaseBehaviour m_owner;

        public BaseServer(Core.Utils.RequestBaseBehaviour owner)
        {
            m_owner = owner;
        }

        public string GetRequestGroup()
        {
            if (m_owner == null)
            {
                return string.Empty;
            }
            return m_owner.GetRequestGroup();
        }

        // Queues a GET of an endpoint with the base args, tagged with this server's request group.
        protected void QueueGet(string endpoint, bool cacheToDisk, System.Action<Hashtable> errorCallback,
                                System.Action<Evrario.ResponseObjectHandler> successCallback,
                                System.Action<Evrario.ResponseObjectHandler> cacheCallback, int cacheTime)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = endpoint;
            request.cacheToDisk = cacheToDisk;

            KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, GetRequestGroup(),
                errorCallback, successCallback, cacheCallback, cacheTime, null);
        }
    }
}
