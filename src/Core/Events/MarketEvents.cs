/*
 * A static event raised on request; SpecialOfferManager subscribes to it.
 */
using System;

namespace Core.Events
{
    public static class MarketEvents
    {
        public static event Action ProductsFetched;
        public static void SendProductsFetchedEvent()
        {
            if (ProductsFetched != null)
                ProductsFetched();
        }
    }
}
