// Stands in for the Unity engine: JsonUtility (public and [SerializeField] fields of [Serializable] types) and the
// old WWW download class.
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

        // As in Unity, only an object (a class or struct) is written; anything else (a list, an array, a number)
        // gives "{}".
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            Type type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || obj is IList)
            {
                return "{}";
            }
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        private static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                object target = Activator.CreateInstance(type, true);
                return FillObject(doc.RootElement, target);
            }
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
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

        private static void WriteObject(StringBuilder sb, object obj, int depth)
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
                WriteValue(sb, f.GetValue(obj), f.FieldType, depth + 1);
            }
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type declared, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
            {
                sb.Append("{\"instanceID\":0}");
                return;
            }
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
            if (declared.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (declared == typeof(float))
            {
                sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (declared == typeof(double))
            {
                sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (declared.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            if (declared.IsArray || value is IList || (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = declared.IsArray ? declared.GetElementType() : declared.GetGenericArguments()[0];
                sb.Append('[');
                IList list = value as IList;
                if (list != null && depth < 10)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        WriteValue(sb, list[i], element, depth + 1);
                    }
                }
                sb.Append(']');
                return;
            }
            if (value == null)
            {
                // Unity writes a missing object as one with default values
                value = Activator.CreateInstance(declared, true);
            }
            if (depth > 10)
            {
                sb.Append("{}");
                return;
            }
            WriteObject(sb, value, depth);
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
                if (!element.TryGetProperty(f.Name, out value))
                {
                    continue;
                }
                object current = f.GetValue(target);
                object read;
                if (TryRead(value, f.FieldType, current, out read))
                {
                    f.SetValue(target, read);
                }
            }
            return target;
        }

        private static bool TryRead(JsonElement value, Type type, object current, out object result)
        {
            result = null;
            try
            {
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return false;
                }
                if (type == typeof(string))
                {
                    if (value.ValueKind == JsonValueKind.String)
                    {
                        result = value.GetString();
                        return true;
                    }
                    if (value.ValueKind == JsonValueKind.Null)
                    {
                        return true;
                    }
                    return false;
                }
                if (type == typeof(bool))
                {
                    if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
                    {
                        result = value.GetBoolean();
                        return true;
                    }
                    return false;
                }
                if (type.IsEnum || type.IsPrimitive)
                {
                    if (value.ValueKind != JsonValueKind.Number)
                    {
                        return false;
                    }
                    double d = value.GetDouble();
                    if (type.IsEnum)
                    {
                        result = Enum.ToObject(type, (long)d);
                    }
                    else if (type == typeof(float) || type == typeof(double))
                    {
                        result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        long l;
                        result = value.TryGetInt64(out l) ? Convert.ChangeType(l, type, CultureInfo.InvariantCulture) : Convert.ChangeType((long)d, type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    if (value.ValueKind != JsonValueKind.Array)
                    {
                        return false;
                    }
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (JsonElement item in value.EnumerateArray())
                    {
                        object read;
                        if (!TryRead(item, element, null, out read))
                        {
                            read = element.IsValueType ? Activator.CreateInstance(element) : null;
                        }
                        items.Add(read);
                    }
                    if (type.IsArray)
                    {
                        Array array = Array.CreateInstance(element, items.Count);
                        items.CopyTo(array, 0);
                        result = array;
                    }
                    else
                    {
                        result = items;
                    }
                    return true;
                }
                if (value.ValueKind != JsonValueKind.Object)
                {
                    return false;
                }
                object target = current ?? Activator.CreateInstance(type, true);
                result = FillObject(value, target);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    // Downloads on a background task; a coroutine can poll isDone or yield the WWW itself.
    public class WWW : CustomYieldInstruction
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

        public override bool keepWaiting
        {
            get { return !m_isDone; }
        }
    }
}
