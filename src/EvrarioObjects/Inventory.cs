/*
 * The player's inventory (balance per item code) and the catalogue of inventory items with their
 * groups, categories and rarities.
 */
using System.Collections.Generic;

namespace EvrarioObjects
{
    [System.Serializable]
    public class Inventory
    {
        /// <summary>
        /// Keyed by item code, matching InventoryItem.code.
        /// </summary>
        public Dictionary<string, int> balances = new Dictionary<string, int>();

        /// <summary>
        /// A code that is absent, or null balances, reads as 0. Callers therefore cannot tell an
        /// unknown item from a zero balance.
        /// </summary>
        public int GetInventoryItemBalance(string code)
        {
            if (balances != null && balances.ContainsKey(code))
            {
                return balances[code];
            }
            return 0;
        }
    }

    [System.Serializable]
    public class InventoryItem
    {
        public string code;
        public string clientID;
        public string categoryID;
        public string itemRarityID;
    }

    [System.Serializable]
    public class InventoryGroup
    {
        public string objectID;
    }

    [System.Serializable]
    public class InventoryCategory
    {
        public string objectID;
        public string code;
    }

    [System.Serializable]
    public class ItemRarity
    {
        public string objectID;
        public string code;
        public string name;
    }
}
