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

        public InventoryServer(IDelegate myDelegate) : base(myDelegate as Core.Utils.RequestBaseBehaviour)
        {
            m_delegate = myDelegate;
        }

        public void GetInventoryItems(int cacheTime)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "inventory-items";
            request.cacheToDisk = true;

            KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, GetRequestGroup(),
                (Hashtable error) => m_delegate.FailedInventoryItems(),
                HandleInventoryItems,
                HandleInventoryItems, cacheTime, null);
        }

        public void GetInventory(int cacheTime)
        {
            Evrario.Request request = new Evrario.Request();
            request.method = "GET";
            request.endpoint = "inventory";
            request.cacheToDisk = true;

            KangaRequests.BaseOptions options = new KangaRequests.BaseOptions();
            options.UpdateArgs(request.requestData.args);
            Core.Utils.MonoSingleton<Evrario.Server>.Instance.QueueRequest(request, GetRequestGroup(),
                (Hashtable error) => m_delegate.FailedInventory(),
                m_delegate.InventorySuccess,
                m_delegate.InventoryCacheSuccess, cacheTime, null);
        }

        private void HandleInventoryItems(Evrario.ResponseObjectHandler objHandler)
        {
            List<InventoryItem> items = new List<InventoryItem>();
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                InventoryItem item = objHandler.GetHitFromIndex<InventoryItem>(i);
                if (item != null)
                {
                    items.Add(item);
                }
            }
            m_delegate.SetInventoryItems(items,
                objHandler.GetHelperObjects<InventoryGroup>(),
                objHandler.GetHelperObjects<InventoryCategory>(),
                objHandler.GetHelperObjects<ItemRarity>());
        }
    }
}
