using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// One live instance per T. Instance returns the registered one or creates it on a new
    /// GameObject. Awake registers the first instance and calls Init once; a later duplicate is
    /// removed. A subclass may be registered under its base T (created first through
    /// GetTypedInstance or by the start).
    /// </summary>
    public class MonoSingleton<T> : RequestBaseBehaviour where T : MonoSingleton<T>
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }

        public static bool HasInstance
        {
            get
            {
                return s_instance != null;
            }
        }

        /// <summary>
        /// The registered instance as its subclass U; creates a U when none is registered.
        /// </summary>
        public static U GetTypedInstance<U>() where U : T
        {
            if (s_instance == null)
            {
                new GameObject(typeof(U).Name).AddComponent<U>();
            }
            return s_instance as U;
        }

        protected override void Awake()
        {
            base.Awake();

            if (s_instance != null && s_instance != this)
            {
                Debug.LogWarning("Duplicate " + typeof(T).Name + " removed");
                Destroy(this);
                return;
            }

            s_instance = (T)this;
            Init();
        }

        protected virtual void Init()
        {
        }

        protected override void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this))
            {
                s_instance = null;
            }
            base.OnDestroy();
        }
    }
}
