// Stands in for the game's backend server: what it keeps per player and per request, as the tests read it.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class PlayerRecord
    {
        public string objectID;
        public string name;
        public string country;
        public string locale;
        public Dictionary<string, string> clientABGroups = new Dictionary<string, string>();
        public JsonObject acquisition;
        // stored_data per bucket (player-game-multi-storage/<bucket>)
        public Dictionary<string, JsonObject> storage = new Dictionary<string, JsonObject>();
        // stored_data of player-game_storage
        public JsonObject legacyStorage;
        public Dictionary<string, int> bank = new Dictionary<string, int>();
        public Dictionary<string, int> inventory = new Dictionary<string, int>();
        public List<PurchaseRecord> purchases = new List<PurchaseRecord>();
        public JsonArray consentList;

        /// <summary>A copy for readers outside the server's lock.</summary>
        public PlayerRecord Copy()
        {
            PlayerRecord copy = (PlayerRecord)MemberwiseClone();
            copy.clientABGroups = new Dictionary<string, string>(clientABGroups);
            copy.acquisition = acquisition == null ? null : (JsonObject)acquisition.DeepClone();
            copy.storage = new Dictionary<string, JsonObject>();
            foreach (KeyValuePair<string, JsonObject> pair in storage)
            {
                copy.storage[pair.Key] = (JsonObject)pair.Value.DeepClone();
            }
            copy.legacyStorage = legacyStorage == null ? null : (JsonObject)legacyStorage.DeepClone();
            copy.bank = new Dictionary<string, int>(bank);
            copy.inventory = new Dictionary<string, int>(inventory);
            copy.purchases = new List<PurchaseRecord>(purchases);
            copy.consentList = consentList == null ? null : (JsonArray)consentList.DeepClone();
            return copy;
        }
    }

    public class ScoreRecord
    {
        public string objectID;
        public string code;
        public string playerID;
        public int score;
    }

    public class PurchaseRecord
    {
        public string objectID;
        public string productCode;
    }

    public class RequestRecord
    {
        public string method;
        public string path;
        public int status;
        public string playerId;
        public string body;

        public override string ToString()
        {
            return method + " " + path + " " + status;
        }
    }
}
