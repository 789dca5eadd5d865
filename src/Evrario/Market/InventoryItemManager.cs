/*
 * Holds the client's copy of the inventory item catalog and the player's inventory balances, and
 * answers lookups against them. On init, and again whenever a new player or account swap event
 * fires, it asks InventoryServer for both the catalog and the inventory. Results come back through
 * the IDelegate callbacks and SetInventoryItems, which store the data and raise fetched events.
 * Quantity and ownership checks combine the cached server balance with local mutations from
 * MutationHistoryManager. Purchases record those local mutations and send one analytics event per
 * product cost.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvrarioObjects;
using KangaServer;
using Evrario.Utils;
using Core.Utils;
using Core.Analytics;

namespace Evrario.Market
{
    public class InventoryItemManager : MonoSingleton<InventoryItemManager>, InventoryServer.IDelegate
    {
        private const int INVENTORY_REQUEST_CACHE_TIME = 540000;
        /// <summary>
        /// Created in Init with this manager as its delegate, so responses arrive in the callback
        /// methods below.
        /// </summary>
        private InventoryServer m_inventoryServer;
        private List<InventoryItem>m_inventoryItems;
        /// <summary>
        /// Same items as m_inventoryItems, keyed by item code for constant-time lookup in
        /// GetInventoryItem.
        /// </summary>
        private Dictionary<string, InventoryItem>m_inventoryItemsByCode;
        /// <summary>
        /// Groups are keyed by objectID, while categories below are keyed by code, so the two
        /// dictionaries are looked up differently.
        /// </summary>
        private Dictionary<string, InventoryGroup>m_inventoryGroups;
        private Dictionary<string, InventoryCategory>m_inventoryCategories;
        private List<ItemRarity>m_itemRarities;
        /// <summary>
        /// Only assigned through SetInventoryItemControlOverride, so it stays null until a caller
        /// supplies one.
        /// </summary>
        private InventoryItems m_inventoryItemControl;
        /// <summary>
        /// Latest inventory response from either the live or the cached callback; all balance reads
        /// go through it.
        /// </summary>
        private ResponseObjectHandler m_responseObjectHandler;


        protected override void Init()
        {
            // The server must exist before the requests below, and it needs this instance to
            // deliver its callbacks.
            m_inventoryServer = new InventoryServer(this);
            m_inventoryServer.GetInventoryItems(0);
            m_inventoryServer.GetInventory(0);
            // A player change makes both the catalog and the balances stale, so the handlers below
            // repeat the two startup requests.
            EvrarioEvents.NewPlayer += HandleNewPlayer;
            EvrarioEvents.PlayerSwappedAccount += HandleSwappedAccount;
        }

        public void SetInventoryItemControlOverride(InventoryItems items)
        {
            // A null argument is ignored, so an existing override is kept.
            if (items != null)
                m_inventoryItemControl = items;
        }

        public InventoryItems GetInventoryItemControl()
        {
            return m_inventoryItemControl;
        }

        private void HandleNewPlayer(Player player)
        {
            m_inventoryServer.GetInventoryItems(0);
            m_inventoryServer.GetInventory(0);
        }

        private void HandleSwappedAccount(Player player)
        {
            m_inventoryServer.GetInventoryItems(0);
            m_inventoryServer.GetInventory(0);
        }


        /// <summary>
        /// Prefers the first hit in the response and falls back to the handler's helper object.
        /// Returns null when no response has arrived yet or neither source holds an Inventory.
        /// </summary>
        private Inventory GetInventoryObjectFromCache()
        {
            Inventory inventoryObject = null;

            if (m_responseObjectHandler != null)
            {
                inventoryObject = m_responseObjectHandler.GetHitFromIndex<Inventory>(0);

                if (inventoryObject == null)
                    inventoryObject = m_responseObjectHandler.GetHelperObject<Inventory>();
            }

            return inventoryObject;
        }

        /// <summary>
        /// Returns true on the first code whose server balance or local mutation is positive. The
        /// two are checked separately, not summed, so server 2 with local -2 still counts as
        /// purchased. A product with no codes, or no cached inventory, gives false.
        /// </summary>
        public bool HasPurchasedProduct(Product product)
        {
            List<string> invItemCodes = product.GetInventoryItemCodes();
            Inventory inventoryObject = GetInventoryObjectFromCache();

            if (inventoryObject != null && invItemCodes != null && invItemCodes.Count > 0)
            {
                foreach (string code in invItemCodes)
                {
                    int serverMutationAmount = inventoryObject.GetInventoryItemBalance(code);

                    int clientMutationAmount = MutationHistoryManager.Instance.GetInventoryMutation(code);

                    if (serverMutationAmount > 0 || clientMutationAmount > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public List<InventoryItem> GetInventoryItemsByCategory(string categoryCode)
        {
            List<InventoryItem> categoryItems = new List<InventoryItem>();

            if (m_inventoryItems != null)
            {
                // categoryCode must be a key in m_inventoryCategories, because the dictionary
                // indexer throws KeyNotFoundException otherwise.
                InventoryCategory category = m_inventoryCategories[categoryCode];

                foreach (InventoryItem item in m_inventoryItems)
                {
                    // Items reference their category by objectID, not by code, so the code is
                    // translated to an ID first.
                    if (item.categoryID == category.objectID)
                    {
                        categoryItems.Add(item);
                    }
                }
            }

            return categoryItems;
        }

        public List<InventoryItem>GetInventoryItemsByRarity(string rarity)
        {
            List<InventoryItem>items = new List<InventoryItem>();

            if (m_inventoryItems != null)
            {
                ItemRarity selectedRarity = null;

                // The loop has no break, so if several rarities share a code the last one is used.
                // The rarity must exist for the comparison below.
                foreach (ItemRarity r in m_itemRarities)
                {
                    if (r.code == rarity)
                    {
                        selectedRarity = r;
                    }
                }

                foreach (InventoryItem item in m_inventoryItems)
                {
                    if (item.itemRarityID == selectedRarity.objectID)
                    {
                        items.Add(item);
                    }
                }        
            }

            return items;
        }

        /// <summary>
        /// Reverse lookup from objectID to code by scanning every category. It returns an empty
        /// string when nothing matches, and the last match when several do.
        /// </summary>
        public string GetCategoryCode(string categoryID)
        {
            string categoryCode = string.Empty;

            foreach (KeyValuePair<string, InventoryCategory> pair in m_inventoryCategories)
            {
                InventoryCategory category = pair.Value;

                if (category.objectID == categoryID)
                {
                    categoryCode = category.code;
                }
            }        

            return categoryCode;
        }

        public InventoryItem GetInventoryItemWithClientID(string clientID)
        {
            if (m_inventoryItems != null)
            {
                foreach (InventoryItem i in m_inventoryItems)
                {
                    if (i.clientID == clientID)
                    {
                        return i;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// The result is server balance plus local mutation. For example, 3 on the server and -1
        /// locally gives 2. Without a cached response, or without a balance entry for the code,
        /// only the local mutation is returned.
        /// </summary>
        public int GetPlayerInventoryQuantityOfInventoryItem(InventoryItem invItem)
        {
            int result = 0;

            Inventory inventoryObject = GetInventoryObjectFromCache();

            if (inventoryObject != null && inventoryObject.balances.ContainsKey(invItem.code))
            {
                result = inventoryObject.balances[invItem.code]; 
            }

            result += MutationHistoryManager.Instance.GetInventoryMutation(invItem.code);

            return result;
        }

        /// <summary>
        /// Returns null before the catalog has loaded or for an unknown code.
        /// </summary>
        public InventoryItem GetInventoryItem(string code)
        {
            if (m_inventoryItemsByCode != null && m_inventoryItemsByCode.ContainsKey(code))
                return m_inventoryItemsByCode[code];

            return null;
        }

        /// <summary>
        /// Scans items with the given client ID in order and returns the rarity of the first one
        /// whose rarity ID matches. Items with no matching rarity are skipped.
        /// </summary>
        public ItemRarity GetInventoryItemRarietyWithClientID(string clientID)
        {
            if (m_inventoryItems != null)
            {
                foreach (InventoryItem i in m_inventoryItems)
                {
                    if (i.clientID == clientID)
                    {
                        foreach (ItemRarity r in m_itemRarities)
                        {
                            if (i.itemRarityID == r.objectID)
                            {
                                return r;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the keys one by one. The result is the same as a direct lookup by objectID, and
        /// null when the ID is absent.
        /// </summary>
        public InventoryGroup GetInventoryItemGroupWithGroupID(string groupID)
        {
            foreach (KeyValuePair<string, InventoryGroup> pair in m_inventoryGroups)
            {
                if (groupID == pair.Key)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored list itself, so any changes a caller makes alter the manager's
        /// catalog. It is null before SetInventoryItems runs.
        /// </summary>
        public List<InventoryItem> GetInventoryItems()
        {
            return m_inventoryItems;
        }


        /// <summary>
        /// Each side effect is applied as a local inventory transaction by related code and
        /// quantity. The analytics event is sent only when sideEffects is non-null, and costs are
        /// reported but not deducted here.
        /// </summary>
        public void PurchaseInventoryItemsFromProduct(Product product)
        {
            if (product.sideEffects != null)
            {
                for (int i = 0; i < product.sideEffects.Length; i++)
                {
                    Product.SideEffect sideEffect = product.sideEffects[i];

                    if (sideEffect != null)
                    {
                        MutationHistoryManager.Instance.DoInventoryTransaction(sideEffect.relatedCode, sideEffect.quantity);
                    }
                }
                SendPurchaseAnalyticEvent(product);
            }
        }

        private void SendPurchaseAnalyticEvent(Product product)
        {
            if (product == null || product.costs == null )
                return;

            // One ID is shared by every cost event of this purchase so the events can be grouped.
            Guid id = Guid.NewGuid();
            string purchaseId = id.ToString();

            foreach (Product.Cost cost in product.costs)
            {
                var productCodeParam = new Dispatcher.Param { name = "product_code", value = product.code };
                var purchaseIDParam = new Dispatcher.Param { name = "purchase_id", value = purchaseId };
                // Every event is flagged as a non-cash spend with a USD value of 0.
                var isCashSpendParam = new Dispatcher.Param { name = "is_cash_spend", value = false };
                var costCodeParam = new Dispatcher.Param { name = "cost_code", value = cost.relatedCode };
                var costTypeParam = new Dispatcher.Param { name = "cost_type", value = cost.relatedObjectType };
                var costValueParam = new Dispatcher.Param { name = "cost_value", value = cost.value };
                var costValueUSDParam = new Dispatcher.Param { name = "cost_value_usd", value = 0 };

                Dispatcher.SendEvent("evrario_purchase_spend", productCodeParam, purchaseIDParam, isCashSpendParam, costCodeParam, costTypeParam, costValueParam, costValueUSDParam);
            }
        }

        #region InventoryServer Callback

        /// <summary>
        /// The live and cached paths behave the same: they replace the stored response and announce
        /// that inventory was fetched.
        /// </summary>
        public void InventorySuccess(ResponseObjectHandler responseObjectHandler)
        {
            m_responseObjectHandler = responseObjectHandler;

            Core.Events.InventoryEvents.SendInventoryFetchedEvent();
        }

        public void InventoryCacheSuccess(ResponseObjectHandler responseObjectHandler)
        {
            m_responseObjectHandler = responseObjectHandler;

            Core.Events.InventoryEvents.SendInventoryFetchedEvent();
        }

        /// <summary>
        /// On failure the previous response stays in place, so balance reads keep using older data.
        /// </summary>
        public void FailedInventory()
        {
            
        }

        #endregion


        /// <summary>
        /// Rebuilds every collection from scratch, replacing the previous catalog. Null entries are
        /// skipped. A duplicate item code, group objectID or category code makes Dictionary.Add
        /// throw ArgumentException. The rarities list is stored as passed, not copied.
        /// </summary>
        public void SetInventoryItems(List<InventoryItem>inventoryitems, List<InventoryGroup>inventoryGroups, List<InventoryCategory> inventoryCategories, List<ItemRarity>itemRarities)
        {
            m_inventoryItems = new List<InventoryItem>();
            m_inventoryItemsByCode = new Dictionary<string, InventoryItem>();
            for (int i = 0; i < inventoryitems.Count; i++)
            {
                InventoryItem item = inventoryitems[i];

                if (item != null)
                {
                    m_inventoryItems.Add(item);
                    m_inventoryItemsByCode.Add(item.code, item);
                }
            }

            m_inventoryGroups = new Dictionary<string, InventoryGroup>();
            for (int i = 0; i < inventoryGroups.Count; i++)
            {
                InventoryGroup group = inventoryGroups[i];

                if (group != null)
                {
                    m_inventoryGroups.Add(group.objectID, group);
                }
            }

            m_inventoryCategories = new Dictionary<string, InventoryCategory>();
            for (int i = 0; i < inventoryCategories.Count; i++)
            {
                InventoryCategory cat = inventoryCategories[i];

                if (cat != null)
                {
                    m_inventoryCategories.Add(cat.code, cat);
                }
            }

            m_itemRarities = itemRarities;

            // Raised only after all collections are filled, so listeners can query any lookup.
            EvrarioEvents.SendInventoryItemsFetchedEvent();
        }

        /// <summary>
        /// On failure the previously loaded catalog, if any, remains in use.
        /// </summary>
        public void FailedInventoryItems()
        {

        }
    }

    /// <summary>
    /// Carries no members here. It is only held and returned by InventoryItemManager through the
    /// override setter and getter.
    /// </summary>
    public class InventoryItems
    {

    }

}
