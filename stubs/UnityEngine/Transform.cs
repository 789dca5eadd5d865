// Stands in for the Unity engine: Transform and RectTransform (hierarchy, local and world placement).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        internal Transform()
        {
        }

        internal void TakeOver(Transform old)
        {
            m_gameObject = old.m_gameObject;
            m_awoken = true;
            m_enabledState = true;
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_parent = old.m_parent;
            m_children = old.m_children;
            for (int i = 0; i < m_children.Count; i++)
            {
                m_children[i].m_parent = this;
            }
            if (m_parent != null)
            {
                int index = m_parent.m_children.IndexOf(old);
                m_parent.m_children[index] = this;
            }
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        /// <summary>
        /// Public in Unity; internal here.
        /// </summary>
        internal Vector3 lossyScale
        {
            get
            {
                if (m_parent == null)
                {
                    return m_localScale;
                }
                return Vector3.Scale(m_parent.lossyScale, m_localScale);
            }
        }

        public Vector3 position
        {
            get
            {
                if (m_parent == null)
                {
                    return m_localPosition;
                }
                return m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, m_localPosition);
            }
            set
            {
                if (m_parent == null)
                {
                    m_localPosition = value;
                    return;
                }
                Vector3 local = m_parent.rotation.Inverse() * (value - m_parent.position);
                Vector3 s = m_parent.lossyScale;
                m_localPosition = new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Quaternion rotation
        {
            get
            {
                if (m_parent == null)
                {
                    return m_localRotation;
                }
                return m_parent.rotation * m_localRotation;
            }
            set
            {
                if (m_parent == null)
                {
                    m_localRotation = value;
                    return;
                }
                m_localRotation = m_parent.rotation.Inverse() * value;
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        // Keeps the world placement, as Unity's SetParent(parent) does.
        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// Public in Unity; internal here.
        /// </summary>
        internal void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent))
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
                m_localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            Engine.RefreshActivation(m_gameObject, true);
        }

        internal void SetParentRaw(Transform parent)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
        }

        public void SetAsLastSibling()
        {
            if (m_parent == null)
            {
                return;
            }
            m_parent.m_children.Remove(this);
            m_parent.m_children.Add(this);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.magnitude < 1E-05f)
            {
                return;
            }
            rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        // Pivot in the centre: the rect spans -size/2 .. size/2.
        public Rect rect
        {
            get { return new Rect(-m_sizeDelta.x * 0.5f, -m_sizeDelta.y * 0.5f, m_sizeDelta.x, m_sizeDelta.y); }
        }
    }
}
