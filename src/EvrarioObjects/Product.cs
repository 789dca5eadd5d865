/*
 * Store products and what comes with them: the product (its costs and side effects), the
 * extension helpers the managers call on it, special offers and the server's purchase record.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvrarioObjects
{
    /// <summary>
    /// A store product. Its price, as GetCost and GetCostCurrency read it, is only its first Cost.
    /// </summary>
    [System.Serializable]
    public class Product
    {
        [System.Serializable]
        public class SideEffect
        {
            /// <summary>
            /// GetInventoryItemCodes collects these codes.
            /// </summary>
            public string relatedCode;
            public int quantity;
        }

        [System.Serializable]
        public class Cost
        {
            /// <summary>
            /// GetCostCurrency returns this code for the first cost.
            /// </summary>
            public string relatedCode;
            public string relatedObjectType;
            public int value;
        }

        public string code;
        public string name;
        public string clientID;
        public bool requiresStoreReceipt;
        public bool consumable;
        public bool showInShop;
        public SideEffect[] sideEffects;
        public Cost[] costs;

        // Filled from the app store.
        public string localizedPrice;
        public string currencyCode;
        public decimal price;
    }

    public static class ProductExtensions
    {
        /// <summary>
        /// Returns the first cost's relatedCode. A null or empty costs array gives an empty string,
        /// and later costs are ignored.
        /// </summary>
        public static string GetCostCurrency(this Product product)
        {
            if (product.costs != null && product.costs.Length > 0)
            {
                return product.costs[0].relatedCode;
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same rule as GetCostCurrency: the first cost's value, or 0 when there are no
        /// costs.
        /// </summary>
        public static int GetCost(this Product product)
        {
            if (product.costs != null && product.costs.Length > 0)
            {
                return product.costs[0].value;
            }
            return 0;
        }

        /// <summary>
        /// Builds a new list on each call from the relatedCode of every non-null side effect, in
        /// array order. Duplicates are kept, and a null array gives an empty list.
        /// </summary>
        public static List<string> GetInventoryItemCodes(this Product product)
        {
            List<string> codes = new List<string>();
            if (product.sideEffects != null)
            {
                foreach (Product.SideEffect sideEffect in product.sideEffects)
                {
                    if (sideEffect != null)
                    {
                        codes.Add(sideEffect.relatedCode);
                    }
                }
            }
            return codes;
        }

        public static void Print(this Product product, string prefix)
        {
            // A product with no costs prints cost=0 followed by an empty currency.
            Debug.Log(prefix + "name=" + product.name + " clientID=" + product.clientID + " cost=" + product.GetCost() + " " + product.GetCostCurrency());
        }
    }

    [System.Serializable]
    public class ProductSpecialOffer
    {
        public string objectID;
        public string productCode;
        public string oldProductCode;
        public string title;
        public string subtitle;
        public string body;
        public string previousPricingDescriptor;
        public string currentPricingDescriptor;
    }

    [System.Serializable]
    public class Purchase
    {
        public string productCode;
    }
}
