/*
 * A static event for the device back key; Send raises it only when something has subscribed.
 */
using System;

namespace Core.Events
{
    public static class GeneralEvents
    {
        /// <summary>
        /// The device's back key.
        /// </summary>
        public static event Action SystemBackPressed;
        public static void SendSystemBackPressedEvent()
        {
            if (SystemBackPressed != null)
                SystemBackPressed();
        }
    }
}
