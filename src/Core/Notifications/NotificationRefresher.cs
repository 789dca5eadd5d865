using Core.Utils;
using UnityEngine;

namespace Core.Notifications
{
    /// <summary>
    /// Local notifications; each one is logged.
    /// </summary>
    public class NotificationRefresher : MonoSingleton<NotificationRefresher>
    {
        public void SendLocalNotification(string clientID, string category)
        {
            Debug.Log("Local notification: " + category + " " + clientID);
        }
    }
}
