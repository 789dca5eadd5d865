/*
 * Keeps the game's product catalogue, runs purchases and carries store receipts through to the
 * game server. Product data arrives from the product server, is held as the catalogue, and the
 * codes that need a store receipt are sent to the app store, whose reply adds localized prices and
 * marks those products as store-verified. A purchase either spends in-game currency at once or
 * goes through the app store, whose receipt is forwarded to the purchase server; the server's
 * reply completes the purchase. When no authenticated player exists, receipts are queued in
 * PlayerPrefs as JSON and resent later. `m_purchaseInProgress` and `m_finishedCallback` are shared
 * by all these paths, so only one purchase or restore runs at a time.
 */
using System.Collections.Generic;
using Core.Analytics;
using Core.Events;
using Core.Market;
using Core.Utils;
using Evrario.Utils;
using EvrarioObjects;
using KangaServer;
using UnityEngine;
using UnityEngine.Purchasing;
using Product = EvrarioObjects.Product;
using ProductExtensions = EvrarioObjects.ProductExtensions;

namespace Evrario.Market
{
    /// <summary>
    /// Singleton that receives the callbacks of the app store, the product server and the purchase
    /// server, and reports each outcome through a single stored callback.
    /// </summary>
    public class ProductManager : MonoSingleton<ProductManager>, AppStore.IDelegate, ProductServer.IDelegate, PurchaseServer.IDelegate
    {
        /// <summary>
        /// One app store receipt waiting for the purchase server, kept in a form JsonUtility can
        /// write to and read from PlayerPrefs.
        /// </summary>
        [System.Serializable]
        public class ProductData
        {
            public string productDefID;
            public string receipt;
            public bool restore;
            public string localisedPrice;
            public string currencyCode;
        }

        /// <summary>
        /// The queue of receipts that the purchase server has not yet confirmed; the list starts
        /// empty so new entries can be added right away.
        /// </summary>
        [System.Serializable]
        public class RestoreProductsData
        {
            public List<ProductData> products = new List<ProductData>();
        }


        /// <summary>
        /// Outcome handed to the purchase callback; CANNOT_AFFORD comes only from currency
        /// purchases.
        /// </summary>
        public enum PurchaseResult
        {
            SUCCESS,
            CANNOT_AFFORD,
            ERROR
        };
        /// <summary>
        /// Evaluates to 540000 (9 × 60000).
        /// </summary>
        private const int PRODUCTS_REQUEST_CACHE_TIME = 9 * 60000;
        /// <summary>
        /// Catalogue products that the app store listed as available, holding the store's localized
        /// price; a receipt purchase only starts for products in this list.
        /// </summary>
        private List<Product> m_storeVerifiedProducts = new List<Product>();
        /// <summary>
        /// Full catalogue from the last product server response, in the order of that response,
        /// with store-verified products moved to the end.
        /// </summary>
        private List<Product> m_evrarioProducts = new List<Product>();

        private Products m_products;
        private AppStore m_appStore;
        /// <summary>
        /// Callback for the current purchase or restore; it is replaced by each BuyProduct or
        /// RestorePurchases call and is not cleared by Finish.
        /// </summary>
        private System.Action<Product, PurchaseResult> m_finishedCallback;

        private ProductServer m_productServer;
        private PurchaseServer m_purchaseServer;

        private bool m_evrarioProductsReady = false;

        /// <summary>
        /// Product being bought, or null when idle; while set, new purchases and restores are
        /// ignored, and when the app store reports a purchase it decides whether that purchase
        /// counts as a restore.
        /// </summary>
        private Product m_purchaseInProgress;

        /// <summary>
        /// Receipts loaded from PlayerPrefs at start and added to while no authenticated player
        /// exists.
        /// </summary>
        private RestoreProductsData m_productsToRestore; 
        private const string RESTORE_PREFS_KEY = "products_restore";

        /// <summary>
        /// Loads pending receipts first, so that a player who is already authenticated can resend
        /// them at the end of this method.
        /// </summary>
        protected override void Init()
        {
            if (PlayerPrefs.HasKey(RESTORE_PREFS_KEY))
            {
                string s = PlayerPrefs.GetString(RESTORE_PREFS_KEY, string.Empty);
                m_productsToRestore = JsonUtility.FromJson<RestoreProductsData>(s);
            }

            m_productServer = new ProductServer(this);
            m_purchaseServer = new PurchaseServer(this);

            m_products = new Products();

            m_appStore = new AppStore();
            m_appStore.Initialise(this);
            // Requests the catalogue with time 0; the reply comes back through GetProductsSuccess
            // or GetProductsCacheSuccess.
            GetServerProducts(0);

            EvrarioEvents.NewPlayer += HandleNewPlayer;
            EvrarioEvents.PlayerSwappedAccount += HandleSwappedAccount;

            if (MonoSingleton<PlayerHandler>.Instance.HasAuthPlayer())
            {
                TryToRestoreSavedRestores();
            }
        }

        /// <summary>
        /// Starts a store restore and sets a flag that makes OnFetchedAppStoreProducts restore
        /// again; OnAppStorePurchasedComplete clears the flag once any store purchase arrives.
        /// </summary>
        public void RestorePurchasesOnInitialised()
        {
            RestorePurchases(null);
            SaveDataManager.SetBool("upgrade_restore_required", true);
        }

        void HandleNewPlayer(Player player)
        {
            GetServerProducts(0);
            TryToRestoreSavedRestores();
        }

        /// <summary>
        /// An account swap reloads the catalogue but does not resend queued receipts, unlike
        /// HandleNewPlayer.
        /// </summary>
        void HandleSwappedAccount(Player player)
        {
            GetServerProducts(0);
        }

        void GetServerProducts(int time)
        {
            m_productServer.GetProducts(time);
        }

        /// <summary>
        /// Rebuilds the catalogue from the server hits, skipping null hits, and passes on the
        /// special offers found in the same response. Only products with requiresStoreReceipt are
        /// sent to the app store, split by consumable; currency-only products stay in the catalogue
        /// only.
        /// </summary>
        private void TryFetchProducts(ResponseObjectHandler objHandler)
        {
            // m_storeVerifiedProducts is cleared only when the store answers, so until then it can
            // still hold products from the previous catalogue.
            m_evrarioProducts.Clear();
            MonoSingleton<SpecialOfferManager>.Instance.SetSpecialOffers(objHandler.GetHelperObjects<ProductSpecialOffer>());

            List<string> consumables = new List<string>();
            List<string> nonConsumables = new List<string>();


            int numHits = objHandler.GetNumHits();
            for (int i = 0; i < numHits; i++)
            {
                Product product = objHandler.GetHitFromIndex<Product>(i);
                if (product != null)
                {
                    product.Print("Evrario product: " + product.code + " ");
                    if (product.requiresStoreReceipt)
                    {
                        if (product.consumable)
                        {
                            consumables.Add(product.code);
                        }
                        else
                        {
                            nonConsumables.Add(product.code);
                        }
                    }

                    m_evrarioProducts.Add(product);
                }
            }

            m_appStore.FetchProducts(nonConsumables, consumables);
        }

        public void RegisterProducts(Products products)
        {
            m_products = products;
        }

        /// <summary>
        /// Looks up the no-ads product by its client ID, not its code, and returns false when there
        /// is no ID or no matching product.
        /// </summary>
        public bool HasPurchasedNoAds()
        {
            bool hasPurchasedNoAds = false;
            string noAdsProduct = m_products.GetNoAdsProduct();
            if (!string.IsNullOrEmpty(noAdsProduct))
            {
                Product product = GetProductWithClientID(noAdsProduct);
                if (product != null)
                {
                    hasPurchasedNoAds = MonoSingleton<InventoryItemManager>.Instance.HasPurchasedProduct(product);
                }
            }
            return hasPurchasedNoAds;
        }

        public Product GetNoAdsProduct()
        {
            Product noAdsProduct = null;
            string noAdsID = m_products.GetNoAdsProduct();
            if (!string.IsNullOrEmpty(noAdsID))
            {
                noAdsProduct = GetProductWithClientID(noAdsID);
            }
            return noAdsProduct;
        }

        /// <summary>
        /// When no no-ads product is found, the callback is called at once with a null product and
        /// ERROR.
        /// </summary>
        public void BuyNoAds(System.Action<Product, PurchaseResult> finishedCallback)
        {
            Product noAdsProduct = GetNoAdsProduct();
            if (noAdsProduct != null)
            {
                BuyProduct(noAdsProduct, finishedCallback);
            }
            else
            {
                finishedCallback(noAdsProduct, PurchaseResult.ERROR);
            }
        }

        /// <summary>
        /// A new list of showInShop products, in catalogue order, so store-verified products come
        /// after the others.
        /// </summary>
        public List<Product> GetAllShopProducts()
        {
            List<Product> shopItems = new List<Product>();

            foreach (Product evrarioProduct in m_evrarioProducts)
            {
                if (evrarioProduct.showInShop)
                {
                    shopItems.Add(evrarioProduct);
                }
            }

            return shopItems;
        }

        /// <summary>
        /// Returns the first product with that client ID, or null; GetEvrarioProduct does the same
        /// lookup by code.
        /// </summary>
        public Product GetProductWithClientID(string clientID)
        {
            foreach (Product evrarioProduct in m_evrarioProducts)
            {
                if (evrarioProduct.clientID == clientID)
                {
                    return evrarioProduct;
                }
            }

            return null;
        }

        Product GetEvrarioProduct(string productCode)
        {
            Product item = null;

            if (m_evrarioProducts != null)
            {
                item = m_evrarioProducts.Find(delegate(Product candidate) { return candidate.code == productCode; });
            }
            return item;
        }

        public Product GetProductFromProductCode(string productCode)
        {
            return (GetEvrarioProduct(productCode));
        }

        Product GetStoreVerifiedProduct(string productCode)
        {
            Product item = null;

            if (m_storeVerifiedProducts != null)
            {
                item = m_storeVerifiedProducts.Find(delegate (Product candidate) { return candidate.code == productCode; });
            }
            return item;
        }

        /// <summary>
        /// A null product, or a receipt product the store has not verified, returns without calling
        /// the callback. A call made while a purchase is in progress is ignored, but its callback
        /// still replaces the stored one.
        /// </summary>
        public void BuyProduct(Product product, System.Action<Product, PurchaseResult> finishedCallback)
        {
            if (product != null)
            {
                m_finishedCallback = finishedCallback;

                if (m_purchaseInProgress == null)
                {
                    if (product.requiresStoreReceipt)
                    {
                        // Receipt purchases end asynchronously through OnAppStorePurchasedComplete
                        // and the purchase server, or through OnAppStorePurchasedFailed.
                        if (GetStoreVerifiedProduct(product.code) != null)
                        {
                            m_purchaseInProgress = product;
                            m_appStore.BuyProductID(product.code);
                        }
                    }
                    else
                    {
                        // Currency purchase: items are granted and the bank is debited by the
                        // negated cost (for example, a cost of 50 is passed as -50), then the
                        // purchase finishes at once.
                        if (MonoSingleton<BankManager>.Instance.CanAffordProduct(product))
                        {
                            m_purchaseInProgress = product;
                            MonoSingleton<InventoryItemManager>.Instance.PurchaseInventoryItemsFromProduct(m_purchaseInProgress);

                            MonoSingleton<MutationHistoryManager>.Instance.DoBankTransaction(ProductExtensions.GetCostCurrency(product), -ProductExtensions.GetCost(product), "none");

                            Finish(PurchaseResult.SUCCESS);
                        }
                        else
                        {
                            // m_purchaseInProgress is still null here, so the callback receives a
                            // null product with CANNOT_AFFORD.
                            Finish(PurchaseResult.CANNOT_AFFORD);
                        }
                    }
                }
            }
        }

        public void BuyProduct(string productID, System.Action<Product, PurchaseResult> finishedCallback)
        {
            Product p = GetEvrarioProduct(productID);

            BuyProduct(p, finishedCallback);
        }

        public Product GetProduct(string productID)
        {
            return GetEvrarioProduct(productID);
        }

        // The caller can pass null for finishedCallback if the result is not needed
        public void RestorePurchases(System.Action<Product, PurchaseResult> finishedCallback)
        {
            // Store restores arrive through OnAppStorePurchasedComplete with m_purchaseInProgress
            // null, so each one is sent to the server flagged as a restore.
            if (m_purchaseInProgress == null)
            {
                m_finishedCallback = finishedCallback;
                m_appStore.RestorePurchases();
            }
        }

        /// <summary>
        /// Calls the stored callback with the current product, which is null after a restore, then
        /// frees the slot for the next purchase.
        /// </summary>
        void Finish(PurchaseResult result)
        {
            if (m_finishedCallback != null)
            {
                m_finishedCallback(m_purchaseInProgress, result);
            }
            m_purchaseInProgress = null;
        }

        /// <summary>
        /// Each confirmed purchase removes its matching queued receipt. Attribution events are sent
        /// only in the live environment and only when BuyProduct started the purchase.
        /// </summary>
        public void PurchaseSuccess(ResponseObjectHandler objHandler)
        {
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                Purchase purchase = objHandler.GetHitFromIndex<Purchase>(i);

                if (purchase != null)
                {
                    RemoveProductDataFromRestore(purchase.productCode);
                }
            }
            if (m_purchaseInProgress != null && MonoSingleton<Server>.Instance.IsCurrentEnvironmentLive())
            {
                MonoSingleton<AppsFlyerSetup>.Instance.ProductPurchased(m_purchaseInProgress.price, m_purchaseInProgress.currencyCode, m_purchaseInProgress.name);

                var dispatcherParams = new List<Dispatcher.Param>();
                dispatcherParams.Add(new Dispatcher.Param("cost_value", m_purchaseInProgress.price));
                dispatcherParams.Add(new Dispatcher.Param("cost_code", m_purchaseInProgress.currencyCode));
                dispatcherParams.Add(new Dispatcher.Param("name", m_purchaseInProgress.name));
                Dispatcher.SendEvent("appsflyer_product_purchased", dispatcherParams.ToArray());
            }
            // Finish runs before the products-fetched event, so listeners see m_purchaseInProgress
            // already cleared.
            Finish(PurchaseResult.SUCCESS);
            MarketEvents.SendProductsFetchedEvent();
            MonoSingleton<Server>.Instance.WriteOutCache(false);
        }

        public void PurchaseFail()
        {
            Finish(PurchaseResult.ERROR);
        }


        public void GetProductsSuccess(ResponseObjectHandler objHandler)
        {
            TryFetchProducts(objHandler);
        }

        public void GetProductsCacheSuccess(ResponseObjectHandler objHandler)
        {
            TryFetchProducts(objHandler);
        }

        /// <summary>
        /// On failure the catalogue and store lists keep their previous contents.
        /// </summary>
        public void GetProductsFail()
        {
        }

        /// <summary>
        /// Each available store product that matches a catalogue code gets the store's price
        /// string, currency code and numeric price, and joins the verified list.
        /// </summary>
        public void OnFetchedAppStoreProducts(ProductCollection appStoreProducts)
        {
            // While the upgrade flag is still set, every store reply starts another restore, until
            // a purchase callback clears the flag.
            if (SaveDataManager.GetBool("upgrade_restore_required", false))
            {
                RestorePurchases(null);
            }
            m_storeVerifiedProducts.Clear();
            for (int i = 0; i < appStoreProducts.all.Length; i++)
            {
                UnityEngine.Purchasing.Product appStoreProduct = appStoreProducts.all[i];
                if (appStoreProduct.availableToPurchase)
                {
                    Product product = m_evrarioProducts.Find(delegate(Product item) { return item.code == appStoreProduct.definition.id; });
                    if (product != null)
                    {
                        product.localizedPrice = appStoreProduct.metadata.localizedPriceString;
        				product.currencyCode = appStoreProduct.metadata.isoCurrencyCode;                        
        				product.price = appStoreProduct.metadata.localizedPrice;
        				m_storeVerifiedProducts.Add(product);
        				// Removing and re-adding moves the product to the end of the catalogue, so
        				// verified products end up last, in the store's order.
        				m_evrarioProducts.Remove(product);
        				m_evrarioProducts.Add(product);
                    }
                }
            }

            MarketEvents.SendProductsFetchedEvent();
        }

        /// <summary>
        /// Resends every queued receipt but leaves it in the queue; PurchaseSuccess removes each
        /// one once the server confirms it.
        /// </summary>
        void TryToRestoreSavedRestores()
        {
            if(m_productsToRestore != null && m_productsToRestore.products != null && m_productsToRestore.products.Count >0)
            {
                for(int i = 0; i < m_productsToRestore.products.Count; i++)
                {
                    ProductData item = m_productsToRestore.products[i];
                    m_purchaseServer.PurchaseAppStoreProduct(item.productDefID, item.receipt, item.restore, item.localisedPrice, item.currencyCode);
                }
            }
        }

        /// <summary>
        /// Removes the first queued receipt with this code and saves the queue again, or deletes
        /// the key once the queue is empty. For example, with A and B queued, confirming A saves a
        /// queue holding only B, and confirming B then deletes the key. If no entry matches,
        /// PlayerPrefs is left as it was.
        /// </summary>
        void RemoveProductDataFromRestore(string code)
        {
            bool productFound = false;
            if (m_productsToRestore != null && m_productsToRestore.products != null && m_productsToRestore.products.Count > 0)
            {
                for (int i = 0; i < m_productsToRestore.products.Count; i++)
                {
                    ProductData item = m_productsToRestore.products[i];
                    if (item.productDefID == code)
                    {
                        productFound = true;
                        m_productsToRestore.products.Remove(item);
                        break;
                    }
                }
            }

            if (productFound && m_productsToRestore != null && m_productsToRestore.products != null && m_productsToRestore.products.Count == 0)
            {
                PlayerPrefs.DeleteKey(RESTORE_PREFS_KEY);
            }
            else if (productFound && m_productsToRestore != null && m_productsToRestore.products != null)
            {
                string save = JsonUtility.ToJson(m_productsToRestore);
                PlayerPrefs.SetString(RESTORE_PREFS_KEY, save);
            }
        }

        /// <summary>
        /// Any store purchase, whether bought or restored, clears the upgrade-restore flag.
        /// </summary>
        public void OnAppStorePurchasedComplete(UnityEngine.Purchasing.Product product)
        {
            if (SaveDataManager.GetBool("upgrade_restore_required", false))
            {
                SaveDataManager.SetBool("upgrade_restore_required", false);
            }
            if (MonoSingleton<PlayerHandler>.Instance.HasAuthPlayer())
            {
                // The restore flag is true when no BuyProduct purchase is in progress, which means
                // the store sent this receipt on its own, as in a restore.
                m_purchaseServer.PurchaseAppStoreProduct(product.definition.id, product.receipt, m_purchaseInProgress == null, product.metadata.localizedPrice.ToString(), product.metadata.isoCurrencyCode);
            }
            else
            {
                // With no authenticated player, the receipt is queued and saved at once, so it is
                // still there after a restart; TryToRestoreSavedRestores sends it once a player is
                // authenticated.
                if(m_productsToRestore == null)
                {
                    m_productsToRestore = new RestoreProductsData();
                }
                ProductData data = new ProductData();
                data.productDefID = product.definition.id;
                data.receipt = product.receipt;
                data.restore = m_purchaseInProgress == null;
                data.localisedPrice = product.metadata.localizedPrice.ToString();
                data.currencyCode = product.metadata.isoCurrencyCode;
                m_productsToRestore.products.Add(data);

                string save = JsonUtility.ToJson(m_productsToRestore);
                PlayerPrefs.SetString(RESTORE_PREFS_KEY, save);
            }
        }

        public void OnAppStorePurchasedFailed()
        {
            Finish(PurchaseResult.ERROR);
        }

    }
}

/// <summary>
/// Static event hub for special offer purchase results, reusing ProductManager's result type.
/// </summary>
public class SpecialOfferEvents : MonoBehaviour
{
    public delegate void SpecialOfferPurchasedDelegate(EvrarioObjects.Product product, Evrario.Market.ProductManager.PurchaseResult result);

    public static event SpecialOfferPurchasedDelegate SpecialOfferPurchased;
    public static void SendSpecialOfferPurchased(EvrarioObjects.Product product, Evrario.Market.ProductManager.PurchaseResult result)
    {
        // The null check skips raising the event when nothing is subscribed, which would otherwise
        // throw.
        if (SpecialOfferPurchased != null)
            SpecialOfferPurchased(product, result);
    }
}
