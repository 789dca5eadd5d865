// Stands in for the game's backend server: its catalogue (settings, products, currencies, items, cross promotion) read from catalogue.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Catalogue
    {
        public JsonObject settings;
        public Dictionary<string, int> startingBank = new Dictionary<string, int>();
        public Dictionary<string, int> startingInventory = new Dictionary<string, int>();
        public List<JsonObject> currencies;
        public List<JsonObject> products;
        public List<JsonObject> specialOffers;
        public List<JsonObject> inventoryItems;
        public List<JsonObject> groups;
        public List<JsonObject> categories;
        public List<JsonObject> rarities;
        public List<JsonObject> crossPromotionLocations;
        public List<JsonObject> crossPromotionAds;
        public List<JsonObject> quests;

        public static Catalogue Load(string path)
        {
            JsonObject root = (JsonObject)JsonNode.Parse(File.ReadAllText(path));
            Catalogue catalogue = new Catalogue();
            catalogue.settings = root["settings"] as JsonObject;
            if (catalogue.settings == null)
            {
                catalogue.settings = new JsonObject();
            }
            ReadBalances(root["startingBank"] as JsonObject, catalogue.startingBank);
            ReadBalances(root["startingInventory"] as JsonObject, catalogue.startingInventory);
            catalogue.currencies = ReadList(root, "currencies");
            catalogue.products = ReadList(root, "products");
            catalogue.specialOffers = ReadList(root, "specialOffers");
            catalogue.inventoryItems = ReadList(root, "inventoryItems");
            catalogue.groups = ReadList(root, "inventoryGroups");
            catalogue.categories = ReadList(root, "inventoryCategories");
            catalogue.rarities = ReadList(root, "itemRarities");
            catalogue.crossPromotionLocations = ReadList(root, "crossPromotionLocations");
            catalogue.crossPromotionAds = ReadList(root, "crossPromotionAds");
            catalogue.quests = ReadList(root, "quests");
            return catalogue;
        }

        private static void ReadBalances(JsonObject obj, Dictionary<string, int> balances)
        {
            if (obj == null)
            {
                return;
            }
            foreach (KeyValuePair<string, JsonNode> pair in obj)
            {
                balances[pair.Key] = (int)Server.GetLong(obj, pair.Key);
            }
        }

        private static List<JsonObject> ReadList(JsonObject root, string key)
        {
            List<JsonObject> list = new List<JsonObject>();
            JsonArray array = root[key] as JsonArray;
            if (array != null)
            {
                foreach (JsonNode node in array)
                {
                    JsonObject obj = node as JsonObject;
                    if (obj != null)
                    {
                        list.Add(obj);
                    }
                }
            }
            return list;
        }

        /// <summary>The product whose code (the store's product id) is given, or null.</summary>
        public JsonObject FindProduct(string code)
        {
            foreach (JsonObject product in products)
            {
                if (Server.GetString(product, "code") == code)
                {
                    return product;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether only app-store products grant the item: every item of its category is granted by products
        /// that require a store receipt and by nothing else the catalogue names. The game's own prizes are not in
        /// the catalogue; a category holding an item sold for coins, a starting item or one no product grants
        /// is one the game hands out itself.
        /// </summary>
        public bool IsSoldOnlyInStore(string itemCode)
        {
            JsonObject item = inventoryItems.Find((JsonObject i) => Server.GetString(i, "code") == itemCode);
            string category = Server.GetString(item, "categoryID");
            return category != null && inventoryItems.TrueForAll((JsonObject i) => Server.GetString(i, "categoryID") != category || IsGrantedOnlyByStore(Server.GetString(i, "code")));
        }

        private bool IsGrantedOnlyByStore(string itemCode)
        {
            bool granted = false;
            foreach (JsonObject product in products)
            {
                JsonArray sideEffects = product["sideEffects"] as JsonArray;
                if (sideEffects == null)
                {
                    continue;
                }
                foreach (JsonNode sideEffect in sideEffects)
                {
                    if (Server.GetString(sideEffect as JsonObject, "relatedCode") == itemCode)
                    {
                        if (Server.GetString(product, "requiresStoreReceipt") != "true")
                        {
                            return false;
                        }
                        granted = true;
                    }
                }
            }
            return granted && !startingInventory.ContainsKey(itemCode);
        }

        public bool IsCurrency(string code)
        {
            foreach (JsonObject currency in currencies)
            {
                if (Server.GetString(currency, "code") == code)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
