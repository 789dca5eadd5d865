/*
 * A static event raised on request; nothing happens when it has no subscribers.
 */
using System;

namespace Core.Events
{
    public static class InventoryEvents
    {
        public static event Action InventoryFetched;
        public static void SendInventoryFetchedEvent()
        {
            if (InventoryFetched != null)
                InventoryFetched();
        }
    }
}
