using Core.Utils;
using UnityEngine;

namespace Core.Notifications
{
    /// <summary>
    /// Local notifications. There is no notification service here, so a notification is logged.
    /// </summary>
    public class NotificationRefresher : MonoSingleton<NotificationRefresher>
    {
        public void SendLocalNotification(string clientID, string category)
        {
            Debug.Log("Local notification: " + category + " " + clientID);
        }
    }
}
