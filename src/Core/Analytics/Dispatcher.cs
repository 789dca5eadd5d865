/*
 * Each SendEvent overload ends in the params form. That form builds one event table with the name,
 * a params table and a millisecond timestamp, and logs it. It then wraps the event in a one-item
 * list, because both the live send and the local store take lists. The store is either handed in
 * through SetLocalStorage or made and initialised here the first time an event cannot be sent.
 */
using System.Collections;
using System.Text;
using Core.Utils;
using UnityEngine;

namespace Core.Analytics
{
    /// <summary>
    /// Records analytics events (name, parameters, time) and sends each one at once through
    /// KangaAnalytics when the player exists and the device is online; otherwise the event is
    /// handed to AnalyticLocalStorage, which sends the saved pages when the settings next arrive.
    /// </summary>
    public static class Dispatcher
    {
        /// <summary>
        /// A name/value pair for one event parameter; a pair whose name is null is dropped by
        /// SendEvent.
        /// </summary>
        public class Param
        {
            public string name;
            public object value;

            public Param()
            {
            }

            public Param(string name, object value)
            {
                this.name = name;
                this.value = value;
            }
        }

        /// <summary>
        /// Stays null until SetLocalStorage is called or GetLocalStorage first needs it.
        /// </summary>
        private static AnalyticLocalStorage s_localStorage;

        /// <summary>
        /// The local storage the start has created and initialised.
        /// </summary>
        public static void SetLocalStorage(AnalyticLocalStorage localStorage)
        {
            s_localStorage = localStorage;
        }

        public static void SendEvent(string name)
        {
            // An empty array gives an event whose params table is empty, not missing.
            SendEvent(name, new Param[0]);
        }

        public static void SendEvent(string name, string key, object value)
        {
            SendEvent(name, new Param(key, value));
        }

        public static void SendEvent(string name, params Param[] parameters)
        {
            Hashtable eventParams = new Hashtable();
            StringBuilder log = new StringBuilder("Analytics: " + name);
            // A null array, as from SendEvent(name, (Param[])null), is treated like an empty one.
            if (parameters != null)
            {
                foreach (Param param in parameters)
                {
                    if (param == null || param.name == null)
                    {
                        continue;
                    }
                    // The indexer overwrites, so a repeated name keeps its last value:
                    // ("a",1),("a",2) stores a=2, while the log line shows both.
                    eventParams[param.name] = param.value;
                    log.Append(" " + param.name + "=" + param.value);
                }
            }

            Hashtable evt = new Hashtable();
            evt["name"] = name;
            evt["params"] = eventParams;
            // Taken when the call is made, so an event saved offline keeps the time it happened
            // rather than the time it is sent.
            evt["timestamp"] = Date.GetEpochTimeMills();
            Debug.Log(log.ToString());

            ArrayList events = new ArrayList();
            events.Add(evt);

            if (CanSend())
            {
                // Both callbacks are null, so nothing here learns whether the send succeeded, and
                // the event is not also saved.
                KangaRequests.KangaAnalytics.Send(new KangaRequests.KangaAnalytics.AnalyticsOptions(events), null, null);
            }
            else
            {
                GetLocalStorage().SaveEvents(events);
            }
        }

        private static bool CanSend()
        {
            // All three must hold. The && short-circuits, so PlayerHandler.Instance is read only
            // when HasInstance is true. Reachability only says a network route exists, not that
            // the request will get through.
            return Application.internetReachability != NetworkReachability.NotReachable
                && MonoSingleton<PlayerHandler>.HasInstance
                && MonoSingleton<PlayerHandler>.Instance.HasAuthPlayer();
        }

        private static AnalyticLocalStorage GetLocalStorage()
        {
            // Init must run before SaveEvents can use a store made here.
            if (s_localStorage == null)
            {
                s_localStorage = new AnalyticLocalStorage();
                s_localStorage.Init();
            }
            return s_localStorage;
        }
    }
}
