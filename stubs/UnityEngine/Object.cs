// Stands in for the Unity engine: the object model (Object, Component, Behaviour, MonoBehaviour,
// ScriptableObject, GameObject), with destroyed objects comparing equal to null and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_name = string.Empty;
        internal bool m_destroyed;
        internal bool m_destroyQueued;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        internal static bool IsDead(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xDead = IsDead(x);
            bool yDead = IsDead(y);
            if (xDead || yDead)
            {
                return xDead && yDead;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(other, null))
            {
                return IsDead(this);
            }
            Object o = other as Object;
            if (ReferenceEquals(o, null))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", name, GetType().FullName);
        }

        // Marks the object for destruction at the end of the frame (GameObjects and components run
        // OnDisable/OnDestroy then).
        public static void Destroy(Object obj)
        {
            if (IsDead(obj))
            {
                return;
            }
            Engine.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            // The instantiateInWorldSpace argument is ignored, so this does the same as the
            // two-argument overload. In Unity, true keeps the clone's world position and false
            // keeps its local position under the new parent.
            return (T)Cloner.Instantiate(original, parent);
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Engine.SceneComponents())
            {
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
                {
                    return c;
                }
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        // Engine classes copy their private state here when cloned by Instantiate.
        internal virtual void CopyEngineState(Object source, Dictionary<Object, Object> map)
        {
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_enabledState;
        internal bool m_started;

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject == null ? null : m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject == null ? m_name : m_gameObject.name; }
            set
            {
                if (m_gameObject != null)
                {
                    m_gameObject.name = value;
                }
            }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        internal virtual bool IsEnabledSelf()
        {
            return true;
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (m_gameObject != null)
                {
                    Engine.RefreshActivation(m_gameObject, false);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
        }

        internal override bool IsEnabledSelf()
        {
            return m_enabled;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            Engine.CallMessage(instance, "Awake");
            Engine.CallMessage(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        private string m_tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            m_name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_transform.m_awoken = true;
            m_transform.m_enabledState = true;
            m_components.Add(m_transform);
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public string tag
        {
            get { return m_tag; }
            // This stub accepts any string as a tag. Unity throws when the tag is not defined in
            // the project's tag list.
            set { m_tag = value; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_isAsset || !m_activeSelf || m_destroyed)
                {
                    return false;
                }
                Transform parent = m_transform.m_parent;
                return parent == null || parent.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            m_activeSelf = value;
            Engine.RefreshActivation(this, true);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return ReplaceTransformWithRect();
            }
            if (type == typeof(Transform))
            {
                return m_transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        internal RectTransform ReplaceTransformWithRect()
        {
            RectTransform rect = m_transform as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            rect = new RectTransform();
            rect.TakeOver(m_transform);
            m_components[0] = rect;
            m_transform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_components.Count; i++)
            {
                if (m_components[i] is T && !m_components[i].m_destroyed)
                {
                    return (T)(object)m_components[i];
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            if (!m_activeSelf)
            {
                return default(T);
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            for (int i = 0; i < m_transform.m_children.Count; i++)
            {
                GameObject child = m_transform.m_children[i].m_gameObject;
                if (!child.m_activeSelf)
                {
                    continue;
                }
                T found = child.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }
}
