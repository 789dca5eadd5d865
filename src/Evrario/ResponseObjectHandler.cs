/*
 * A server answer: hits in order and helper objects by id, each a JSON object with a "type" naming
 * its EvrarioObjects class. Objects are read as T only when their type is T's class name; a
 * subclass registered for T (RegisterSubclass) is read instead of T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evrario
{
    public class ResponseObjectHandler
    {
        // Hashtable fields are read by the game's JSON decoder from the raw text of the property.
        private class HashtableConverter : JsonConverter<Hashtable>
        {
            public override Hashtable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                {
                    return JSON.JsonDecode(document.RootElement.GetRawText()) as Hashtable;
                }
            }

            public override void Write(Utf8JsonWriter writer, Hashtable value, JsonSerializerOptions options)
            {
                JsonSerializer.Serialize(writer, (IDictionary)value);
            }
        }

        private static JsonSerializerOptions s_options;
        private static Dictionary<Type, Type> s_subclasses = new Dictionary<Type, Type>();

        private List<string> m_order = new List<string>();
        private Dictionary<string, JsonElement> m_hits = new Dictionary<string, JsonElement>();
        private List<string> m_helperOrder = new List<string>();
        private Dictionary<string, JsonElement> m_helpers = new Dictionary<string, JsonElement>();
        private Dictionary<string, object> m_read = new Dictionary<string, object>();

        public static void RegisterSubclass(Type baseType, Type subclass)
        {
            s_subclasses[baseType] = subclass;
        }

        public ResponseObjectHandler(string json)
        {
            JsonElement root = JsonDocument.Parse(json).RootElement;
            JsonElement section;
            if (root.TryGetProperty("hits", out section) && section.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in section.EnumerateObject())
                {
                    m_hits[property.Name] = property.Value;
                }
            }
            if (root.TryGetProperty("order", out section) && section.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement id in section.EnumerateArray())
                {
                    m_order.Add(id.GetString());
                }
            }
            else
            {
                m_order.AddRange(m_hits.Keys);
            }
            if (root.TryGetProperty("helpers", out section) && section.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty property in section.EnumerateObject())
                {
                    m_helperOrder.Add(property.Name);
                    m_helpers[property.Name] = property.Value;
                }
            }
        }

        // An answer made of the given objects as hits, in the given order.
        public ResponseObjectHandler(List<KeyValuePair<string, JsonElement>> hits)
        {
            foreach (KeyValuePair<string, JsonElement> hit in hits)
            {
                if (!m_hits.ContainsKey(hit.Key))
                {
                    m_order.Add(hit.Key);
                    m_hits[hit.Key] = hit.Value;
                }
            }
        }

        // Every hit and helper object whose type is typeName, hits first.
        public List<KeyValuePair<string, JsonElement>> FindObjects(string typeName)
        {
            List<KeyValuePair<string, JsonElement>> found = new List<KeyValuePair<string, JsonElement>>();
            foreach (string id in m_order)
            {
                if (m_hits.ContainsKey(id) && GetTypeName(m_hits[id]) == typeName)
                {
                    found.Add(new KeyValuePair<string, JsonElement>(id, m_hits[id]));
                }
            }
            foreach (string id in m_helperOrder)
            {
                if (GetTypeName(m_helpers[id]) == typeName)
                {
                    found.Add(new KeyValuePair<string, JsonElement>(id, m_helpers[id]));
                }
            }
            return found;
        }

        public int GetNumHits()
        {
            return m_order.Count;
        }

        public string[] GetOrder()
        {
            return m_order.ToArray();
        }

        public T GetHit<T>(string key) where T : class
        {
            if (key == null || !m_hits.ContainsKey(key))
            {
                return null;
            }
            return Read<T>("hit:" + key, m_hits[key]);
        }

        public T GetHitFromIndex<T>(int index) where T : class
        {
            if (index < 0 || index >= m_order.Count)
            {
                return null;
            }
            return GetHit<T>(m_order[index]);
        }

        public T GetHelperObject<T>(string key) where T : class
        {
            if (key == null || !m_helpers.ContainsKey(key))
            {
                return null;
            }
            return Read<T>("helper:" + key, m_helpers[key]);
        }

        public T GetHelperObject<T>() where T : class
        {
            foreach (string id in m_helperOrder)
            {
                T helper = GetHelperObject<T>(id);
                if (helper != null)
                {
                    return helper;
                }
            }
            return null;
        }

        public List<T> GetHelperObjects<T>() where T : class
        {
            List<T> helpers = new List<T>();
            foreach (string id in m_helperOrder)
            {
                T helper = GetHelperObject<T>(id);
                if (helper != null)
                {
                    helpers.Add(helper);
                }
            }
            return helpers;
        }

        private static string GetTypeName(JsonElement element)
        {
            JsonElement type;
            if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("type", out type) && type.ValueKind == JsonValueKind.String)
            {
                return type.GetString();
            }
            return null;
        }

        // The same object is handed out each time the same id is read as the same type.
        private T Read<T>(string readKey, JsonElement element) where T : class
        {
            if (GetTypeName(element) != typeof(T).Name)
            {
                return null;
            }
            readKey += ":" + typeof(T).FullName;
            if (!m_read.ContainsKey(readKey))
            {
                Type target = s_subclasses.ContainsKey(typeof(T)) ? s_subclasses[typeof(T)] : typeof(T);
                m_read[readKey] = element.Deserialize(target, GetOptions());
            }
            return m_read[readKey] as T;
        }

        private static JsonSerializerOptions GetOptions()
        {
            if (s_options == null)
            {
                JsonSerializerOptions options = new JsonSerializerOptions();
                options.IncludeFields = true;
                options.NumberHandling = JsonNumberHandling.AllowReadingFromString;
                options.Converters.Add(new HashtableConverter());
                s_options = options;
            }
            return s_options;
        }
    }
}
