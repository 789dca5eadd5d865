using System.Collections.Generic;
using Core.Events;
using Core.Utils;
using Evrario.Market;
using EvrarioObjects;
using UnityEngine;

namespace Core.Market
{
    /// <summary>
    /// Keeps the special offers that come with the products. Once the store has listed the
    /// products, it shows SpecialOfferPopup for the first offer whose product has a store price,
    /// at most once a session.
    /// </summary>
    public class SpecialOfferManager : MonoSingleton<SpecialOfferManager>
    {
        private List<ProductSpecialOffer> m_specialOffers = new List<ProductSpecialOffer>();
        private int m_sessionLastShown = -1;

        protected override void Init()
        {
            MarketEvents.ProductsFetched += HandleProductsFetched;
        }

        protected override void OnDestroy()
        {
            MarketEvents.ProductsFetched -= HandleProductsFetched;
            base.OnDestroy();
        }

        public void SetSpecialOffers(List<ProductSpecialOffer> specialOffers)
        {
            m_specialOffers = specialOffers != null ? specialOffers : new List<ProductSpecialOffer>();
        }

        void HandleProductsFetched()
        {
            int session = MonoSingleton<UseStatsManager>.Instance.GetNumberOfSessions();
            if (session == m_sessionLastShown)
            {
                return;
            }

            foreach (ProductSpecialOffer specialOffer in m_specialOffers)
            {
                // The store price is filled in only for the products the app store lists.
                Product product = MonoSingleton<ProductManager>.Instance.GetProductFromProductCode(specialOffer.productCode);
                if (product != null && !string.IsNullOrEmpty(product.localizedPrice))
                {
                    SpecialOfferPopup popup = PopupBase.ShowPopup<SpecialOfferPopup>(SpecialOfferPopup.PREFAB_NAME, HandlePopupResult);
                    if (popup != null)
                    {
                        m_sessionLastShown = session;
                        popup.Initialise(specialOffer, null);
                    }
                    return;
                }
            }
        }

        void HandlePopupResult(int result)
        {
            Debug.Log("Special offer popup result: " + result);
        }
    }
}
