/*
 * Connects Unity IAP to a delegate. Initialise must come first, because every callback goes
 * through m_delegate. The first FetchProducts configures the store and calls
 * UnityPurchasing.Initialize. OnInitialized then keeps the controller and extensions and reports
 * the products. Later fetches add products through the controller instead. A non-null m_controller
 * is what marks the store as ready.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Core.Market
{
    /// <summary>
    /// The app store through Unity IAP. FetchProducts initialises the store with the asked products
    /// (or adds them once it is initialised) and hands the store's products to the delegate.
    /// BuyProductID and RestorePurchases answer through the delegate: a completed purchase, a
    /// restored one included, comes to OnAppStorePurchasedComplete, a failed one to
    /// OnAppStorePurchasedFailed. A restore asked before the store is initialised is handed back
    /// with RestorePurchasesOnInitialised once it is.
    /// </summary>
    public class AppStore : IStoreListener
    {
        public interface IDelegate
        {
            void OnFetchedAppStoreProducts(ProductCollection appStoreProducts);
            void OnAppStorePurchasedComplete(UnityEngine.Purchasing.Product product);
            void OnAppStorePurchasedFailed();
            void RestorePurchasesOnInitialised();
        }

        private IDelegate m_delegate;
        /// <summary>
        /// Null until OnInitialized. FetchProducts and BuyProductID both branch on it.
        /// </summary>
        private IStoreController m_controller;
        private IExtensionProvider m_extensions;
        /// <summary>
        /// Set when a restore is asked before the extensions exist. OnInitialized clears it and
        /// asks the delegate to restore again.
        /// </summary>
        private bool m_restoreOnInitialised = false;

        public void Initialise(IDelegate appStoreDelegate)
        {
            m_delegate = appStoreDelegate;
        }

        public void FetchProducts(List<string> nonConsumables, List<string> consumables)
        {
            if (m_controller == null)
            {
                ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                foreach (string productID in nonConsumables)
                {
                    builder.AddProduct(productID, ProductType.NonConsumable);
                }
                foreach (string productID in consumables)
                {
                    builder.AddProduct(productID, ProductType.Consumable);
                }
                UnityPurchasing.Initialize(this, builder);
            }
            else
            {
                HashSet<ProductDefinition> definitions = new HashSet<ProductDefinition>();
                foreach (string productID in nonConsumables)
                {
                    definitions.Add(new ProductDefinition(productID, ProductType.NonConsumable));
                }
                foreach (string productID in consumables)
                {
                    definitions.Add(new ProductDefinition(productID, ProductType.Consumable));
                }
                // On success the delegate gets the whole product collection, not just the added
                // products. On failure the error is only logged and the delegate is not told.
                m_controller.FetchAdditionalProducts(definitions, HandleProductsFetched, HandleFetchFailed);
            }
        }

        public void BuyProductID(string productID)
        {
            if (m_controller == null)
            {
                Debug.LogWarning("AppStore: cannot buy " + productID + ", the store is not initialised");
                // The delegate is called before BuyProductID returns, so callers must cope with a
                // failure arriving synchronously.
                m_delegate.OnAppStorePurchasedFailed();
                return;
            }

            UnityEngine.Purchasing.Product product = m_controller.products.WithID(productID);
            if (product == null || !product.availableToPurchase)
            {
                Debug.LogWarning("AppStore: " + productID + " is not available to purchase");
                m_delegate.OnAppStorePurchasedFailed();
                return;
            }

            // The outcome arrives later, through ProcessPurchase or OnPurchaseFailed.
            m_controller.InitiatePurchase(productID);
        }

        public void RestorePurchases()
        {
            if (m_extensions == null)
            {
                m_restoreOnInitialised = true;
                return;
            }

            // Uses the Apple extension. Restored purchases come back through ProcessPurchase, and
            // the finished callback only logs the result.
            m_extensions.GetExtension<IAppleExtensions>().RestoreTransactions(HandleRestoreFinished);
        }

        void HandleProductsFetched()
        {
            m_delegate.OnFetchedAppStoreProducts(m_controller.products);
        }

        void HandleFetchFailed(InitializationFailureReason reason)
        {
            Debug.LogWarning("AppStore: fetching products failed: " + reason);
        }

        void HandleRestoreFinished(bool result)
        {
            Debug.Log("AppStore: restore finished: " + result);
        }

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            m_controller = controller;
            m_extensions = extensions;

            // The first product list reaches the same delegate method as later fetches.
            m_delegate.OnFetchedAppStoreProducts(m_controller.products);

            if (m_restoreOnInitialised)
            {
                m_restoreOnInitialised = false;
                // The delegate, not this class, repeats the restore; its call to RestorePurchases
                // now finds m_extensions set.
                m_delegate.RestorePurchasesOnInitialised();
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Failure is only logged. m_controller stays null, so purchases fail at once and the
            // next FetchProducts calls Initialize again.
            Debug.LogWarning("AppStore: initialising failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            m_delegate.OnAppStorePurchasedComplete(e.purchasedProduct);
            // Complete tells Unity IAP the purchase is finished, so the delegate must grant the
            // content during its call.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason reason)
        {
            // The product may be null here, in which case an empty id is logged.
            Debug.Log("AppStore: purchase failed: " + (product != null ? product.definition.id : string.Empty) + " " + reason);
            m_delegate.OnAppStorePurchasedFailed();
        }
        #endregion IStoreListener
    }
}
