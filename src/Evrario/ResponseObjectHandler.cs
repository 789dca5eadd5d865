/*
 * A server answer, decoded by JSON.JsonDecode: hits in order and helper objects by id, each a JSON object with a "type" naming
 * its EvrarioObjects class. Objects are read as T only when their type is T's class name; a
 * subclass registered for T (RegisterSubclass) is read instead of T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Evrario
{
    public class ResponseObjectHandler
    {
        /// <summary>
        /// Shared by every handler. A later RegisterSubclass for the same base type replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<Type, Type> s_subclasses = new Dictionary<Type, Type>();

        /// <summary>
        /// Hit ids in answer order. GetNumHits and GetHitFromIndex count from this list, not from
        /// m_hits.
        /// </summary>
        private List<string> m_order = new List<string>();
        private Dictionary<string, Hashtable> m_hits = new Dictionary<string, Hashtable>();
        /// <summary>
        /// Helper ids in the order the decoded table enumerated them. The parameterless
        /// GetHelperObject returns the first match in this order.
        /// </summary>
        private List<string> m_helperOrder = new List<string>();
        private Dictionary<string, Hashtable> m_helpers = new Dictionary<string, Hashtable>();
        /// <summary>
        /// Objects already built, keyed by a hit: or helper: prefix, then the id, a colon and the
        /// full name of the requested type.
        /// </summary>
        private Dictionary<string, object> m_read = new Dictionary<string, object>();

        public static void RegisterSubclass(Type baseType, Type subclass)
        {
            s_subclasses[baseType] = subclass;
        }

        public ResponseObjectHandler(string json)
        {
            // The root must decode to a Hashtable. Each of hits, order and helpers may be missing.
            Hashtable root = (Hashtable)JSON.JsonDecode(json);
            Hashtable hits = root["hits"] as Hashtable;
            if (hits != null)
            {
                foreach (DictionaryEntry hit in hits)
                {
                    m_hits[(string)hit.Key] = (Hashtable)hit.Value;
                }
            }
            ArrayList order = root["order"] as ArrayList;
            if (order != null)
            {
                foreach (object id in order)
                {
                    // An id listed here but absent from hits still counts in GetNumHits. GetHit
                    // returns null for it, and FindObjects skips it.
                    m_order.Add((string)id);
                }
            }
            else
            {
                // With no order array, the hits follow the Hashtable's enumeration order, which
                // Hashtable does not define.
                m_order.AddRange(m_hits.Keys);
            }
            Hashtable helpers = root["helpers"] as Hashtable;
            if (helpers != null)
            {
                foreach (DictionaryEntry helper in helpers)
                {
                    m_helperOrder.Add((string)helper.Key);
                    m_helpers[(string)helper.Key] = (Hashtable)helper.Value;
                }
            }
        }

        // An answer made of the given objects as hits, in the given order.
        public ResponseObjectHandler(List<KeyValuePair<string, Hashtable>> hits)
        {
            foreach (KeyValuePair<string, Hashtable> hit in hits)
            {
                // A repeated id keeps its first object and its first position.
                if (!m_hits.ContainsKey(hit.Key))
                {
                    m_order.Add(hit.Key);
                    m_hits[hit.Key] = hit.Value;
                }
            }
        }

        // Every hit and helper object whose type is typeName, hits first.
        public List<KeyValuePair<string, Hashtable>> FindObjects(string typeName)
        {
            List<KeyValuePair<string, Hashtable>> found = new List<KeyValuePair<string, Hashtable>>();
            foreach (string id in m_order)
            {
                if (m_hits.ContainsKey(id) && GetTypeName(m_hits[id]) == typeName)
                {
                    found.Add(new KeyValuePair<string, Hashtable>(id, m_hits[id]));
                }
            }
            foreach (string id in m_helperOrder)
            {
                if (GetTypeName(m_helpers[id]) == typeName)
                {
                    found.Add(new KeyValuePair<string, Hashtable>(id, m_helpers[id]));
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
            // The prefix keeps a hit and a helper with the same id apart in the read cache.
            return Read<T>("hit:" + key, m_hits[key]);
        }

        public T GetHitFromIndex<T>(int index) where T : class
        {
            // An index outside the hits gives null instead of throwing.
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
                // Helpers of other types read as null and are passed over, so the result is the
                // first helper whose type names T's class.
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

        private static string GetTypeName(Hashtable table)
        {
            // A missing or non-string type gives null, which matches no class name.
            return table["type"] as string;
        }

        // The same object is handed out each time the same id is read as the same type.
        private T Read<T>(string readKey, Hashtable table) where T : class
        {
            // Compares the plain class name, so the namespace of T plays no part. A registered
            // subclass is still looked up under T.
            if (GetTypeName(table) != typeof(T).Name)
            {
                return null;
            }
            readKey += ":" + typeof(T).FullName;
            if (!m_read.ContainsKey(readKey))
            {
                // With a registration for T, the registered type is built and cached, then
                // returned through as T.
                Type target = s_subclasses.ContainsKey(typeof(T)) ? s_subclasses[typeof(T)] : typeof(T);
                m_read[readKey] = FromTable(table, target);
            }
            return m_read[readKey] as T;
        }

        // The object's public fields from the table's keys.
        private static object FromTable(Hashtable table, Type type)
        {
            // Needs a public parameterless constructor. Only public instance fields are set;
            // fields with no matching key keep their initial values.
            object target = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (table.ContainsKey(field.Name))
                {
                    field.SetValue(target, ToFieldValue(table[field.Name], field.FieldType));
                }
            }
            return target;
        }

        // A decoded value (Hashtable, ArrayList, string, double, bool or null) as the field's type.
        private static object ToFieldValue(object value, Type type)
        {
            // A value already of the field's type, such as a string for a string field, is used
            // unchanged, and null stays null.
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsArray)
            {
                // A JSON array becomes a typed array with each element converted the same way, so
                // [1,2] decoded as doubles fills an int[] with 1 and 2.
                ArrayList list = (ArrayList)value;
                Array array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(ToFieldValue(list[i], type.GetElementType()), i);
                }
                return array;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                // The second generic argument is taken as the value type, e.g. int for
                // Dictionary<string,int>. Keys are stored as decoded.
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (Hashtable)value)
                {
                    dictionary[entry.Key] = ToFieldValue(entry.Value, type.GetGenericArguments()[1]);
                }
                return dictionary;
            }
            if (value is Hashtable)
            {
                // A nested JSON object becomes a new instance of the field's type, filled by the
                // same recursion.
                return FromTable((Hashtable)value, type);
            }
            // Remaining scalars are converted with the invariant culture: 3.0 for an int field
            // gives 3, and "5" gives 5.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
