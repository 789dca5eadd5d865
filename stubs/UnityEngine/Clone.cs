// Stands in for the Unity engine: Object.Instantiate. A clone is built as Unity does it: new objects with their
// serialized fields (public or [SerializeField]) copied, references into the source hierarchy re-pointed to the
// clone's counterparts, then Awake/OnEnable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (Object.IsDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceGo = sourceComponent.gameObject;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateHierarchy(sourceGo, map, pairs);
            root.m_name = sourceGo.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }

            Transform rootTransform = root.transform;
            if (parent == null)
            {
                rootTransform.m_localPosition = sourceGo.transform.position;
                rootTransform.m_localRotation = sourceGo.transform.rotation;
            }
            else
            {
                rootTransform.SetParentRaw(parent);
            }
            Engine.RefreshActivation(root, true);

            if (sourceComponent != null)
            {
                return map[sourceComponent];
            }
            return root;
        }

        private static GameObject CreateHierarchy(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = source.m_activeSelf || source.m_isAsset;
            go.tag = source.tag;
            map[source] = go;
            if (source.transform is RectTransform)
            {
                RectTransform rect = go.ReplaceTransformWithRect();
                rect.m_sizeDelta = ((RectTransform)source.transform).m_sizeDelta;
            }
            Transform t = go.transform;
            t.m_localPosition = source.transform.m_localPosition;
            t.m_localRotation = source.transform.m_localRotation;
            t.m_localScale = source.transform.m_localScale;
            map[source.transform] = t;

            for (int i = 0; i < source.m_components.Count; i++)
            {
                Component sc = source.m_components[i];
                if (sc is Transform || sc.m_destroyed)
                {
                    continue;
                }
                Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.m_gameObject = go;
                go.m_components.Add(c);
                map[sc] = c;
                pairs.Add(new KeyValuePair<Component, Component>(sc, c));
            }
            for (int i = 0; i < source.transform.m_children.Count; i++)
            {
                GameObject child = CreateHierarchy(source.transform.m_children[i].m_gameObject, map, pairs);
                child.transform.SetParentRaw(t);
            }
            return go;
        }

        // Copies the state of source into target: engine classes copy their own fields, project classes
        // their serialized fields.
        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            Behaviour sb = source as Behaviour;
            if (sb != null)
            {
                ((Behaviour)target).m_enabled = sb.m_enabled;
            }
            Assembly engine = typeof(Object).Assembly;
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                {
                    break;
                }
                FieldInfo[] fields = t.GetFields(FIELDS);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo f = fields[i];
                    if (f.IsLiteral || f.IsStatic)
                    {
                        continue;
                    }
                    if (t.Assembly == engine)
                    {
                        f.SetValue(target, MapReference(f.GetValue(source), map));
                    }
                    else if (IsSerializedField(f))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, 0));
                    }
                }
            }
            target.CopyEngineState(source, map);
        }

        private static object MapReference(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            Object mapped;
            if (!ReferenceEquals(o, null) && map.TryGetValue(o, out mapped))
            {
                return mapped;
            }
            return value;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || Attribute.IsDefined(f, typeof(NonSerializedAttribute)) || f.IsStatic)
            {
                return false;
            }
            if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition)
            {
                return false;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
            {
                return true;
            }
            return Attribute.IsDefined(type, typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly;
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object)
            {
                return MapReference(value, map);
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || depth > 10)
            {
                return value;
            }
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CopyValue(source.GetValue(i), type.GetElementType(), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                for (int i = 0; i < source.Count; i++)
                {
                    copy.Add(CopyValue(source[i], element, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
            {
                return value;
            }
            // a [Serializable] class or struct of the project: a new instance with its serialized fields
            object result = Activator.CreateInstance(type, true);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FIELDS))
                {
                    if (IsSerializedField(f))
                    {
                        f.SetValue(result, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
                    }
                }
            }
            return result;
        }
    }
}
