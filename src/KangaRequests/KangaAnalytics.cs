/*
 * Posts a batch of analytics events. AnalyticsOptions writes the event list, plus an optional
 * force flag, into the request args, and Send queues the POST with retryRequestFromDisk and
 * ignoreFrozenRequestsFlag set.
 */
using System.Collections;

namespace KangaRequests
{
    public static class KangaAnalytics
    {
        public class AnalyticsOptions : BaseOptions
        {
            private bool m_forceRecordAnalytics;
            /// <summary>
            /// The constructor always replaces this initial empty list, so a null events argument
            /// is sent as null.
            /// </summary>
            private ArrayList m_events = new ArrayList();

            public AnalyticsOptions(ArrayList events, bool forceRecordAnalytics = false)
            {
                m_events = events;
                m_forceRecordAnalytics = forceRecordAnalytics;
            }

            public override void UpdateArgs(Hashtable args)
            {
                base.UpdateArgs(args);
                args.Add("events", m_events);

                // The key is added only when the flag is true, so a false flag sends no
                // force_record_analytics key at all.
                if (m_forceRecordAnalytics)
                {
                    args.Add("force_record_analytics", m_forceRecordAnalytics);
                }
            }
        }

        public static void Send(AnalyticsOptions requestOptions, System.Action<Hashtable> errorCallback,
                                   System.Action<Evrario.ResponseObjectHandler> successCallback)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "POST";
            request.endpoint = "analytics_events";
            request.retryRequestFromDisk = true;
            request.ignoreFrozenRequestsFlag = true;

            requestOptions.UpdateArgs(request.requestData.args);
            string requestGroupId = requestOptions.requestGroupId;
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, requestGroupId, errorCallback, successCallback, null, requestOptions.cacheTimeOut, null);
        }
    }
}
