/*
 * Fetches the inventory catalogue (items as hits; groups, categories and rarities as helper
 * objects) and the player's inventory, both cached, and hands them to its delegate.
 */
using System.Collections;
using System.Collections.Generic;
using EvrarioObjects;

namespace KangaServer
{
    public class InventoryServer : BaseServer
    {
        public interface IDelegate
        {
            void SetInventoryItems(List<InventoryItem> inventoryItems, List<InventoryGroup> inventoryGroups, List<InventoryCategory> inventoryCategories, List<ItemRarity> itemRarities);
            void FailedInventoryItems();
            void InventorySuccess(Evrario.ResponseObjectHandler objHandler);
            void InventoryCacheSuccess(Evrario.ResponseObjectHandler objHandler);
            void FailedInventory();
        }

        private IDelegate m_delegate;

        /// <summary>
        /// As in BankServer, a delegate that is not a RequestBaseBehaviour leaves these requests
        /// with an empty request group.
        /// </summary>
        public InventoryServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            m_delegate = myDelegate;
        }

        /// <summary>
        /// The same handler serves both the cached answer and the live one, so SetInventoryItems
        /// can run twice: first from the cache, then with fresh data.
        /// </summary>
        public void GetInventoryItems(int cacheTime)
        {
            QueueGet("inventory-items", true,
                (Hashtable error) => m_delegate.FailedInventoryItems(),
                HandleInventoryItems,
                HandleInventoryItems, cacheTime);
        }

        /// <summary>
        /// The caller's cacheTime is passed through unchanged. Cached and live answers go to
        /// separate delegate methods.
        /// </summary>
        public void GetInventory(int cacheTime)
        {
            QueueGet("inventory", true,
                (Hashtable error) => m_delegate.FailedInventory(),
                m_delegate.InventorySuccess,
                m_delegate.InventoryCacheSuccess, cacheTime);
        }

        private void HandleInventoryItems(Evrario.ResponseObjectHandler objHandler)
        {
            List<InventoryItem> items = new List<InventoryItem>();
            // Null hits are skipped, and the server's order is kept.
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                InventoryItem item = objHandler.GetHitFromIndex<InventoryItem>(i);
                if (item != null)
                {
                    items.Add(item);
                }
            }
            // The helper objects are handed on as the response returns them.
            m_delegate.SetInventoryItems(items,
                objHandler.GetHelperObjects<InventoryGroup>(),
                objHandler.GetHelperObjects<InventoryCategory>(),
                objHandler.GetHelperObjects<ItemRarity>());
        }
    }
}
