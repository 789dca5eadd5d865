// Stands in for the game's backend server: HTTP on loopback, each player's data kept in memory, the catalogue read from catalogue.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// The server stand-in. Start(port) listens on http://127.0.0.1:port/ and answers on a background thread.
    /// Every answer is { "hits": {id: object}, "order": [id], "helpers": {id: object} }, each object carrying
    /// "type" (its EvrarioObjects class name); an error is {"status", "message"}.
    /// </summary>
    public class Server
    {
        private readonly object m_lock = new object();
        private HttpListener m_listener;
        private Thread m_thread;
        private int m_port;
        private Catalogue m_catalogue;

        private Dictionary<string, PlayerRecord> m_players = new Dictionary<string, PlayerRecord>();
        private List<ScoreRecord> m_scores = new List<ScoreRecord>();
        private List<JsonNode> m_analyticsEvents = new List<JsonNode>();
        private List<RequestRecord> m_requests = new List<RequestRecord>();
        private int m_nextObjectIndex = 1;

        private static readonly string[] PLAYER_ROUTES = new string[]
        {
            "GET player-game-multi-storage/*", "PUT player-game-multi-storage/*", "GET player-game_storage", "PUT player-game_storage",
            "GET high-score", "PUT high-score", "PUT gdpr/*", "GET bank", "GET inventory", "POST partial-online-data", "POST economy/*"
        };

        /// <summary>cataloguePath null reads catalogue.json beside this assembly.</summary>
        public Server(string cataloguePath = null)
        {
            if (string.IsNullOrEmpty(cataloguePath))
            {
                cataloguePath = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "catalogue.json");
            }
            m_catalogue = Catalogue.Load(cataloguePath);
        }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + m_port + "/"; }
        }

        public Catalogue Catalogue
        {
            get { return m_catalogue; }
        }

        public static int FindFreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start(int port)
        {
            m_port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            m_thread = new Thread(Listen);
            m_thread.IsBackground = true;
            m_thread.Start(m_listener);
        }

        public void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
                m_thread.Join(2000);
            }
        }

        private void Listen(object listenerObject)
        {
            HttpListener listener = (HttpListener)listenerObject;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // closed by Stop
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " failed: " + e.Message);
                }
            }
        }

        #region What the server keeps (read by tests)

        public List<string> GetPlayerIds()
        {
            lock (m_lock)
            {
                return new List<string>(m_players.Keys);
            }
        }

        /// <summary>A copy of the player's record (profile, storage, bank, inventory, purchases, consent list), or null.</summary>
        public PlayerRecord GetPlayer(string playerId)
        {
            lock (m_lock)
            {
                PlayerRecord player = FindPlayer(playerId);
                return player == null ? null : player.Copy();
            }
        }

        /// <summary>Puts a legacy record (player-game_storage) on the server, as an older game version would have left it.</summary>
        public void SetLegacyStorage(string playerId, JsonObject data)
        {
            lock (m_lock)
            {
                GetOrAdoptPlayer(playerId).legacyStorage = (JsonObject)data.DeepClone();
            }
        }

        /// <summary>Scores posted under a leaderboard code, best first (equal scores in the order posted).</summary>
        public List<ScoreRecord> GetScores(string code)
        {
            lock (m_lock)
            {
                List<ScoreRecord> sorted = new List<ScoreRecord>();
                foreach (ScoreRecord record in m_scores)
                {
                    if (record.code == code)
                    {
                        int index = 0;
                        while (index < sorted.Count && sorted[index].score >= record.score)
                        {
                            index++;
                        }
                        sorted.Insert(index, record);
                    }
                }
                return sorted;
            }
        }


        public List<JsonNode> GetAnalyticsEvents()
        {
            lock (m_lock)
            {
                return new List<JsonNode>(m_analyticsEvents);
            }
        }

        /// <summary>Every request answered, in order.</summary>
        public List<RequestRecord> GetRequests()
        {
            lock (m_lock)
            {
                return new List<RequestRecord>(m_requests);
            }
        }

        #endregion

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string bodyText;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                bodyText = reader.ReadToEnd();
            }

            Reply reply;
            RequestRecord record = new RequestRecord();
            lock (m_lock)
            {
                record.method = request.HttpMethod;
                record.path = path;
                record.playerId = string.IsNullOrEmpty(request.Headers["X-Player-Id"]) ? null : request.Headers["X-Player-Id"];
                record.body = bodyText;
                try
                {
                    JsonObject body = bodyText.Trim().Length > 0 ? JsonNode.Parse(bodyText) as JsonObject : new JsonObject();
                    reply = body == null ? Reply.Error(400, "the body is not a JSON object") : Route(record, body, request.Url.GetLeftPart(UriPartial.Authority));
                }
                catch (JsonException)
                {
                    reply = Reply.Error(400, "the body is not JSON");
                }
                record.status = reply.status;
                m_requests.Add(record);
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.status;
            response.ContentType = reply.contentType;
            response.ContentLength64 = reply.bytes.Length;
            response.OutputStream.Write(reply.bytes, 0, reply.bytes.Length);
            response.OutputStream.Close();
            Console.WriteLine(record.method + " " + path + " " + reply.status + (reply.note == null ? string.Empty : " " + reply.note));
        }

        /// <summary>The path is endpoint[/uriObject][/action].</summary>
        private Reply Route(RequestRecord request, JsonObject body, string authority)
        {
            List<string> segments = new List<string>();
            foreach (string part in request.path.Split('/'))
            {
                if (part.Length > 0)
                {
                    segments.Add(Uri.UnescapeDataString(part));
                }
            }
            string endpoint = segments.Count > 0 ? segments[0] : string.Empty;
            string second = segments.Count > 1 ? segments[1] : null;
            string route = request.method + " " + endpoint + (segments.Count > 1 ? "/*" : string.Empty);

            switch (route)
            {
                case "POST users": return CreateUser(body);
                case "POST users/*": return second == "facebook-authenticate" ? FacebookAuthenticate(body) : NotFound(request);
                case "GET users": return GetUsers(body, request.playerId);
                case "GET users/*": return GetUsers(body, second);
                case "PUT users/*": return UpdateUser(body, GetOrAdoptPlayer(second));
                case "GET games-settings": return GetGameSettings();
                case "GET products": return GetProducts();
                case "GET currencies": return CatalogueHits(m_catalogue.currencies, "Currency").Build();
                case "GET inventory-items": return GetInventoryItems();
                case "GET quests": return CatalogueHits(m_catalogue.quests, "Quest").Build();
                case "GET cross-promotion": return GetCrossPromotion(authority);
                case "GET videos/*": return GetVideo(second);
                case "POST analytics_events": return AnalyticsEvents(body);
            }

            // the rest are the player's own
            if (Array.IndexOf(PLAYER_ROUTES, route) < 0)
            {
                return NotFound(request);
            }
            if (request.playerId == null)
            {
                return Reply.Error(401, "no player: the X-Player-Id header is missing");
            }
            PlayerRecord player = GetOrAdoptPlayer(request.playerId);
            switch (route)
            {
                case "GET player-game-multi-storage/*": return Storage(player, second, null);
                case "PUT player-game-multi-storage/*": return Storage(player, second, body);
                case "GET player-game_storage": return Storage(player, null, null);
                case "PUT player-game_storage": return Storage(player, null, body);
                case "GET high-score": return HighScore(body, null);
                case "PUT high-score": return HighScore(body, player);
                case "PUT gdpr/*": return second == "consent" ? GdprConsent(body, player) : NotFound(request);
                case "GET bank": return OneHit(Balances("Bank", player), null);
                case "GET inventory": return OneHit(Balances("Inventory", player), null);
                case "POST partial-online-data": return PartialOnlineData(body, player);
                case "POST economy/*": return second == "app-store-purchase" ? AppStorePurchase(body, player) : NotFound(request);
            }
            return NotFound(request);
        }

        private static Reply NotFound(RequestRecord request)
        {
            return Reply.Error(404, "no endpoint " + request.method + " " + request.path);
        }

        #region Players

        private PlayerRecord FindPlayer(string playerId)
        {
            PlayerRecord player;
            return playerId != null && m_players.TryGetValue(playerId, out player) ? player : null;
        }

        /// <summary>
        /// An id the server has not seen (kept on a device from an earlier run of the server) is taken as a
        /// new player with that id.
        /// </summary>
        private PlayerRecord GetOrAdoptPlayer(string playerId)
        {
            PlayerRecord player = FindPlayer(playerId);
            if (player == null)
            {
                player = new PlayerRecord();
                player.objectID = playerId;
                player.bank = new Dictionary<string, int>(m_catalogue.startingBank);
                player.inventory = new Dictionary<string, int>(m_catalogue.startingInventory);
                m_players[playerId] = player;
            }
            return player;
        }

        private Reply CreateUser(JsonObject body)
        {
            PlayerRecord player = GetOrAdoptPlayer(Guid.NewGuid().ToString("N"));
            player.locale = GetString(body, "locale");
            // The country code as a real server would find it; here, the locale's region.
            string[] localeParts = (player.locale ?? string.Empty).Split('-', '_');
            player.country = localeParts.Length > 1 ? localeParts[localeParts.Length - 1] : player.country;
            JsonObject groups = body["client_ab_groups"] as JsonObject;
            if (groups != null)
            {
                foreach (KeyValuePair<string, JsonNode> pair in groups)
                {
                    player.clientABGroups[pair.Key] = NodeToString(pair.Value);
                }
            }
            Reply reply = OneHit(PlayerJson(player), null);
            reply.note = "client_ab_groups " + (groups == null ? "none" : groups.ToJsonString());
            return reply;
        }

        /// <summary>The players named by player_ids, or else the one in the path.</summary>
        private Reply GetUsers(JsonObject body, string uriPlayerId)
        {
            List<string> ids = GetStringList(body, "player_ids");
            if (ids.Count == 0 && uriPlayerId != null)
            {
                ids.Add(uriPlayerId);
            }
            ResponseBuilder builder = new ResponseBuilder();
            foreach (string id in ids)
            {
                PlayerRecord player = FindPlayer(id);
                if (player != null)
                {
                    builder.AddHit(player.objectID, PlayerJson(player), "Player");
                }
            }
            return builder.Build();
        }

        private Reply UpdateUser(JsonObject body, PlayerRecord player)
        {
            player.country = GetString(body, "country", player.country);
            player.name = GetString(body, "name", player.name);
            if (body["acquisition"] is JsonObject)
            {
                player.acquisition = (JsonObject)body["acquisition"].DeepClone();
            }
            return OneHit(PlayerJson(player), null);
        }

        /// <summary>The Facebook sign-in is joined to the player auth_player_id names.</summary>
        private Reply FacebookAuthenticate(JsonObject body)
        {
            string authPlayerId = GetString(body, "auth_player_id");
            if (string.IsNullOrEmpty(authPlayerId))
            {
                return Reply.Error(400, "auth_player_id is missing");
            }
            return OneHit(PlayerJson(GetOrAdoptPlayer(authPlayerId)), null);
        }

        private static JsonObject PlayerJson(PlayerRecord player)
        {
            JsonObject obj = new JsonObject();
            obj["type"] = "Player";
            obj["objectID"] = player.objectID;
            obj["name"] = player.name;
            obj["country"] = player.country;
            return obj;
        }

        #endregion

        #region Catalogue

        private static ResponseBuilder CatalogueHits(List<JsonObject> objects, string type)
        {
            ResponseBuilder builder = new ResponseBuilder();
            foreach (JsonObject obj in objects)
            {
                builder.AddHit(GetString(obj, "objectID"), obj, type);
            }
            return builder;
        }

        private Reply GetGameSettings()
        {
            ResponseBuilder builder = new ResponseBuilder();
            builder.AddHelper("settings", m_catalogue.settings, "GameSettings");
            return builder.Build();
        }

        private Reply GetProducts()
        {
            ResponseBuilder builder = CatalogueHits(m_catalogue.products, "Product");
            foreach (JsonObject offer in m_catalogue.specialOffers)
            {
                builder.AddHelper(GetString(offer, "objectID"), offer, "ProductSpecialOffer");
            }
            return builder.Build();
        }

        private Reply GetInventoryItems()
        {
            ResponseBuilder builder = CatalogueHits(m_catalogue.inventoryItems, "InventoryItem");
            builder.AddHelpers(m_catalogue.groups, "InventoryGroup");
            builder.AddHelpers(m_catalogue.categories, "InventoryCategory");
            builder.AddHelpers(m_catalogue.rarities, "ItemRarity");
            return builder.Build();
        }

        /// <summary>
        /// Ads as hits in order, each location as a helper under its id. A videoUrl that is not absolute is
        /// served here, so it is made absolute with the address the client asked.
        /// </summary>
        private Reply GetCrossPromotion(string authority)
        {
            ResponseBuilder builder = new ResponseBuilder();
            foreach (JsonObject ad in m_catalogue.crossPromotionAds)
            {
                JsonObject copy = (JsonObject)ad.DeepClone();
                string videoUrl = GetString(copy, "videoUrl");
                if (videoUrl != null && videoUrl.StartsWith("/"))
                {
                    copy["videoUrl"] = authority + videoUrl;
                }
                builder.AddHit(GetString(ad, "objectID"), copy, "CrossPromotionAd");
            }
            builder.AddHelpers(m_catalogue.crossPromotionLocations, "CrossPromotionLocationInfo");
            return builder.Build();
        }

        /// <summary>Some bytes for a video an ad of the catalogue names; other names are not found.</summary>
        private Reply GetVideo(string name)
        {
            foreach (JsonObject ad in m_catalogue.crossPromotionAds)
            {
                if (GetString(ad, "videoUrl") == "/videos/" + name)
                {
                    Reply reply = new Reply();
                    reply.status = 200;
                    reply.contentType = "video/mp4";
                    reply.bytes = Encoding.ASCII.GetBytes("\0\0\0\x18" + "ftypmp42 stand-in video " + name);
                    return reply;
                }
            }
            return Reply.Error(404, "no video " + name);
        }

        #endregion

        #region The player's data

        /// <summary>
        /// A bucket, or with bucket null the legacy record; a body stores its stored_data first. The answer is
        /// the stored record as a GameStorage hit (none when nothing is stored).
        /// </summary>
        private Reply Storage(PlayerRecord player, string bucket, JsonObject body)
        {
            if (body != null)
            {
                JsonObject data = body["stored_data"] as JsonObject;
                data = data == null ? new JsonObject() : (JsonObject)data.DeepClone();
                if (bucket == null)
                {
                    player.legacyStorage = data;
                }
                else
                {
                    player.storage[bucket] = data;
                }
            }
            JsonObject stored = bucket == null ? player.legacyStorage : (player.storage.ContainsKey(bucket) ? player.storage[bucket] : null);
            if (stored == null)
            {
                return new ResponseBuilder().Build();
            }
            JsonObject obj = new JsonObject();
            obj["type"] = "GameStorage";
            obj["storageKey"] = bucket;
            obj["data"] = stored.DeepClone();
            return OneHit(obj, bucket == null ? "legacy" : bucket);
        }

        private Reply AnalyticsEvents(JsonObject body)
        {
            JsonArray events = body["events"] as JsonArray;
            if (events != null)
            {
                foreach (JsonNode e in events)
                {
                    m_analyticsEvents.Add(e == null ? null : e.DeepClone());
                }
            }
            return new ResponseBuilder().Build();
        }

        /// <summary>A player posts score under each code; the answer is each code's scores, best first.</summary>
        private Reply HighScore(JsonObject body, PlayerRecord poster)
        {
            List<string> codes = GetStringList(body, "code");
            if (poster != null)
            {
                foreach (string code in codes)
                {
                    ScoreRecord record = new ScoreRecord();
                    record.objectID = "score_" + m_nextObjectIndex++;
                    record.code = code;
                    record.playerID = poster.objectID;
                    record.score = (int)GetLong(body, "score");
                    m_scores.Add(record);
                }
            }
            ResponseBuilder builder = new ResponseBuilder();
            foreach (string code in codes)
            {
                foreach (ScoreRecord record in GetScores(code))
                {
                    JsonObject obj = new JsonObject();
                    obj["code"] = record.code;
                    obj["playerID"] = record.playerID;
                    obj["score"] = record.score;
                    builder.AddHit(record.objectID, obj, "HighScore");
                }
            }
            return builder.Build();
        }

        private Reply GdprConsent(JsonObject body, PlayerRecord player)
        {
            JsonArray list = body["consent_list"] as JsonArray;
            player.consentList = list == null ? new JsonArray() : (JsonArray)list.DeepClone();
            JsonArray elements = new JsonArray();
            foreach (JsonNode node in player.consentList)
            {
                JsonObject sent = node as JsonObject;
                JsonObject element = new JsonObject();
                element["consentType"] = GetString(sent, "consent_type");
                element["agreed"] = sent != null && IsTrue(sent["agreed"]);
                element["timeAgreed"] = GetLong(sent, "time_agreed");
                elements.Add(element);
            }
            JsonObject obj = new JsonObject();
            obj["type"] = "GDPRConsentRecord";
            obj["consentList"] = elements;
            return OneHit(obj, "consent_" + player.objectID);
        }

        private static JsonObject Balances(string type, PlayerRecord player)
        {
            JsonObject table = new JsonObject();
            foreach (KeyValuePair<string, int> pair in type == "Bank" ? player.bank : player.inventory)
            {
                table[pair.Key] = pair.Value;
            }
            JsonObject obj = new JsonObject();
            obj["type"] = type;
            obj["objectID"] = type.ToLowerInvariant() + "_" + player.objectID;
            obj["balances"] = table;
            return obj;
        }

        /// <summary>
        /// Applies each queued mutation (object_type "bank": parameters.currency_code, else parameters.item_code;
        /// by parameters.amount) and answers the asked returned_object_types ("bank", "base_inventory" or
        /// "inventory") as Bank / Inventory hits. A mutation that would take a balance below zero, or that changes
        /// an item only the app store sells, is refused: left out, answered as an error under "errors" (its
        /// mutation_index and a message) and named on the request's printed line. The answer stays a success with the
        /// server's balances, as the client drops every mutation it sent on a success and keeps them all (still
        /// counted in its balances) on a failure.
        /// </summary>
        private Reply PartialOnlineData(JsonObject body, PlayerRecord player)
        {
            ResponseBuilder builder = new ResponseBuilder();
            List<string> refused = new List<string>();
            JsonArray queue = body["queue"] as JsonArray;
            if (queue != null)
            {
                foreach (JsonNode node in queue)
                {
                    JsonObject parameters = node == null ? null : node["parameters"] as JsonObject;
                    if (parameters == null)
                    {
                        continue;
                    }
                    bool bank = GetString((JsonObject)node, "object_type") == "bank";
                    string code = GetString(parameters, bank ? "currency_code" : "item_code");
                    int amount = (int)GetLong(parameters, "amount");
                    bool storeOnly = !bank && m_catalogue.IsSoldOnlyInStore(code);
                    if (storeOnly || !AddTo(bank ? player.bank : player.inventory, code, amount))
                    {
                        refused.Add(code + " " + amount);
                        JsonObject error = new JsonObject();
                        error["mutation_index"] = GetLong((JsonObject)node, "mutation_index");
                        error["message"] = storeOnly ? "sold only in the app store" : "balance below zero";
                        builder.errors.Add(error);
                    }
                }
            }
            foreach (string type in GetStringList(body, "returned_object_types"))
            {
                JsonObject balances = Balances(type == "bank" ? "Bank" : "Inventory", player);
                builder.AddHit(GetString(balances, "objectID"), balances, null);
            }
            Reply reply = builder.Build();
            reply.note = refused.Count == 0 ? null : "refused " + string.Join(", ", refused);
            return reply;
        }

        /// <summary>
        /// The receipt's payload must pass IsReceiptValid, else the purchase is refused (403). The product
        /// (product_definition_id = its code) grants its side effects:
        /// a currency code goes to the bank, anything else to the inventory; a non-consumable bought before
        /// (a restore) grants nothing again. The answer is a Purchase hit, with the player's Bank and Inventory
        /// as helper objects.
        /// </summary>
        private Reply AppStorePurchase(JsonObject body, PlayerRecord player)
        {
            string code = GetString(body, "product_definition_id");
            JsonObject product = m_catalogue.FindProduct(code);
            if (product == null)
            {
                return Reply.Error(404, "no product " + code);
            }
            if (!IsReceiptValid(GetString(body, "payload", string.Empty)))
            {
                return Reply.Error(403, "receipt refused: the store has no such purchase");
            }
            bool boughtBefore = player.purchases.Exists((PurchaseRecord p) => p.productCode == code);
            JsonArray sideEffects = product["sideEffects"] as JsonArray;
            if (sideEffects != null && (!boughtBefore || IsTrue(product["consumable"])))
            {
                foreach (JsonNode sideEffect in sideEffects)
                {
                    string related = GetString((JsonObject)sideEffect, "relatedCode");
                    AddTo(m_catalogue.IsCurrency(related) ? player.bank : player.inventory, related, (int)GetLong((JsonObject)sideEffect, "quantity"));
                }
            }

            PurchaseRecord record = new PurchaseRecord();
            record.objectID = "purchase_" + m_nextObjectIndex++;
            record.productCode = code;
            player.purchases.Add(record);

            JsonObject obj = new JsonObject();
            obj["productCode"] = code;
            ResponseBuilder builder = new ResponseBuilder();
            builder.AddHit(record.objectID, obj, "Purchase");
            builder.AddHelpers(new List<JsonObject> { Balances("Bank", player), Balances("Inventory", player) }, null);
            return builder.Build();
        }

        /// <summary>
        /// The store's check of a receipt. The store stand-in answers every purchase unpaid, so no receipt is one
        /// of a purchase it knows: all are refused. Only the tests take the store stand-in's own receipts.
        /// </summary>
        protected virtual bool IsReceiptValid(string payload)
        {
            return false;
        }

        /// <summary>False (nothing added) when the change would take the balance below zero.</summary>
        private static bool AddTo(Dictionary<string, int> balances, string code, int amount)
        {
            if (!string.IsNullOrEmpty(code))
            {
                int current;
                balances.TryGetValue(code, out current);
                if (current + amount < 0)
                {
                    return false;
                }
                balances[code] = current + amount;
            }
            return true;
        }

        #endregion

        #region JSON

        /// <summary>An answer of one hit, an object already typed, under id (null: its objectID).</summary>
        private static Reply OneHit(JsonObject hit, string id)
        {
            ResponseBuilder builder = new ResponseBuilder();
            builder.AddHit(id != null ? id : GetString(hit, "objectID"), hit, null);
            return builder.Build();
        }

        private static bool IsTrue(JsonNode node)
        {
            return node != null && node.GetValueKind() == JsonValueKind.True;
        }

        private static string NodeToString(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        /// <summary>The key's value as text; when the key is absent (or null or empty), the fallback.</summary>
        internal static string GetString(JsonObject obj, string key, string fallback = null)
        {
            string value = obj == null ? null : NodeToString(obj[key]);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        internal static long GetLong(JsonObject obj, string key)
        {
            JsonNode node = obj == null ? null : obj[key];
            return node != null && node.GetValueKind() == JsonValueKind.Number ? (long)Math.Round(node.GetValue<double>()) : 0;
        }

        /// <summary>A JSON array of strings, or a single string, as a list.</summary>
        private static List<string> GetStringList(JsonObject obj, string key)
        {
            List<string> list = new List<string>();
            JsonNode node = obj[key];
            if (node is JsonArray)
            {
                foreach (JsonNode item in (JsonArray)node)
                {
                    if (item != null)
                    {
                        list.Add(NodeToString(item));
                    }
                }
            }
            else if (node != null)
            {
                list.Add(NodeToString(node));
            }
            return list;
        }

        #endregion
    }

    /// <summary>One answer: status, content type and bytes.</summary>
    public class Reply
    {
        public int status;
        public string contentType;
        public byte[] bytes;
        // printed after the request's line
        public string note;

        public static Reply Json(int status, JsonNode node)
        {
            Reply reply = new Reply();
            reply.status = status;
            reply.contentType = "application/json";
            reply.bytes = Encoding.UTF8.GetBytes(node.ToJsonString());
            return reply;
        }

        public static Reply Error(int status, string message)
        {
            JsonObject obj = new JsonObject();
            obj["status"] = status;
            obj["message"] = message;
            return Json(status, obj);
        }
    }

    /// <summary>Builds { "hits", "order", "helpers" } (and "errors" when there are); each object is copied and given its "type" (null keeps the object's own).</summary>
    public class ResponseBuilder
    {
        private JsonObject m_hits = new JsonObject();
        private JsonArray m_order = new JsonArray();
        private JsonObject m_helpers = new JsonObject();
        // Left out of the answer while empty.
        public JsonArray errors = new JsonArray();

        public void AddHit(string id, JsonObject obj, string type)
        {
            m_hits[id] = Typed(obj, type);
            m_order.Add(id);
        }

        public void AddHelper(string id, JsonObject obj, string type)
        {
            m_helpers[id] = Typed(obj, type);
        }

        /// <summary>Each object as a helper under its objectID.</summary>
        public void AddHelpers(List<JsonObject> objects, string type)
        {
            foreach (JsonObject obj in objects)
            {
                AddHelper(Server.GetString(obj, "objectID"), obj, type);
            }
        }

        private static JsonObject Typed(JsonObject obj, string type)
        {
            JsonObject copy = (JsonObject)obj.DeepClone();
            if (type != null)
            {
                copy["type"] = type;
            }
            return copy;
        }

        public Reply Build()
        {
            JsonObject root = new JsonObject();
            root["hits"] = m_hits;
            root["order"] = m_order;
            root["helpers"] = m_helpers;
            if (errors.Count > 0)
            {
                root["errors"] = errors;
            }
            return Reply.Json(200, root);
        }
    }
}
