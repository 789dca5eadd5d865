/*
 * Sends the player's privacy-consent choices. GDPROptions turns each consent element into a
 * hashtable, and Update queues a PUT to the consent action with those args.
 */
using System.Collections;

namespace KangaRequests
{
    public class GDPR
    {
        public class GDPROptions : BaseOptions
        {
            private EvrarioObjects.GDPRConsentRecord.Element[] m_consentList;

            public GDPROptions(EvrarioObjects.GDPRConsentRecord.Element[] consentList)
            {
                m_consentList = consentList;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);

                // Builds one hashtable per element, in list order. An empty list sends an empty
                // array, and a null list throws NullReferenceException.
                Hashtable[] consentHash = new Hashtable[m_consentList.Length];
                for (int i = 0; i < m_consentList.Length; i++)
                {
                    consentHash[i] = m_consentList[i].GenerateHashTable(true);
                }
                args.Add("consent_list", consentHash);
            }
        }

        public static void Update(GDPROptions options, 
            System.Action<Hashtable> errorCallback,
            System.Action<Evrario.ResponseObjectHandler> successCallback,
            System.Action<Evrario.ResponseObjectHandler> cacheCallback = null)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "PUT";
            request.endpoint = "gdpr";
            request.action = "consent";
            request.onlyUseCache = false;
            request.retryRequestFromDisk = true;
            request.ignoreFrozenRequestsFlag = true;

            options.UpdateArgs(request.requestData.args);
            // The group id is always empty and the cache timeout always 0 here, so the options'
            // requestGroupId and cacheTimeOut are not used.
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, string.Empty, errorCallback, successCallback, cacheCallback, 0, null);
        }
    }
}
