// Stands in for the Unity engine: JsonUtility (public and [SerializeField] fields of [Serializable] types: strings,
// bools, whole numbers, enums, lists and nested objects) and the old WWW download class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static string ToJson(object obj)
        {
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return (T)FillObject(doc.RootElement, Activator.CreateInstance(typeof(T), true));
            }
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> result = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(FIELDS))
                {
                    if (Cloner.IsSerializedField(f))
                    {
                        result.Add(f);
                    }
                }
            }
            return result;
        }

        // ---------------------------------------------------------------- writing

        private static void WriteObject(StringBuilder sb, object obj)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                WriteString(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType);
            }
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type declared)
        {
            if (declared == typeof(string))
            {
                WriteString(sb, value == null ? string.Empty : (string)value);
                return;
            }
            if (declared == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
                return;
            }
            if (declared.IsEnum || declared.IsPrimitive)
            {
                // Float and double fields also take this path and are written as whole numbers,
                // rounded to the nearest one (1.5 becomes 2, 0.4 becomes 0). Unity instead writes
                // them with their fraction.
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                sb.Append('[');
                IList list = value as IList;
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        WriteValue(sb, list[i], declared.GetGenericArguments()[0]);
                    }
                }
                sb.Append(']');
                return;
            }
            // Unity writes a missing object as one with default values
            WriteObject(sb, value != null ? value : Activator.CreateInstance(declared, true));
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append(JsonSerializer.Serialize(s));
        }

        // ---------------------------------------------------------------- reading

        private static object FillObject(JsonElement element, object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                JsonElement value;
                if (element.TryGetProperty(f.Name, out value))
                {
                    f.SetValue(target, Read(value, f.FieldType));
                }
            }
            return target;
        }

        private static object Read(JsonElement value, Type type)
        {
            if (type == typeof(string))
            {
                return value.GetString();
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive)
            {
                // Values are read through GetInt64, so a JSON number with a fraction makes this
                // stub throw for float fields. Unity reads such numbers into float fields.
                return Convert.ChangeType(value.GetInt64(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList items = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in value.EnumerateArray())
                {
                    items.Add(Read(item, type.GetGenericArguments()[0]));
                }
                return items;
            }
            return FillObject(value, Activator.CreateInstance(type, true));
        }
    }

    // Downloads on a background task; a coroutine polls isDone.
    public class WWW
    {
        private static readonly HttpClient s_client = new HttpClient();
        private volatile bool m_isDone;
        private string m_error;
        private byte[] m_bytes = new byte[0];

        public WWW(string url)
        {
            Task.Run(async delegate
            {
                try
                {
                    using (HttpResponseMessage response = await s_client.GetAsync(url))
                    {
                        byte[] body = await response.Content.ReadAsByteArrayAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            m_bytes = body;
                        }
                        else
                        {
                            m_error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                        }
                    }
                }
                catch (Exception e)
                {
                    m_error = e.Message;
                }
                m_isDone = true;
            });
        }

        public bool isDone
        {
            get { return m_isDone; }
        }

        public string error
        {
            get { return m_isDone ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return m_isDone ? m_bytes : new byte[0]; }
        }
    }
}
