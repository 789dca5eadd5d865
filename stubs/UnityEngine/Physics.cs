// Stands in for the Unity engine: physics as plain box checks (Rigidbody, BoxCollider, Physics.Raycast, trigger
// enter between axis-aligned world boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse = 1
    }

    public struct RaycastHit
    {
    }

    public class Rigidbody : Component
    {
        private static readonly Vector3 GRAVITY = new Vector3(0f, -9.81f, 0f);
        private bool m_isKinematic;
        private bool m_useGravity = true;
        private Vector3 m_velocity = Vector3.zero;
        internal float m_mass = 1f;

        public bool isKinematic
        {
            get { return m_isKinematic; }
            set { m_isKinematic = value; }
        }

        public bool useGravity
        {
            get { return m_useGravity; }
            set { m_useGravity = value; }
        }

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_isKinematic)
            {
                return;
            }
            // The mode argument is never read. Every call acts like Unity's ForceMode.Impulse and
            // adds force divided by mass to the velocity at once, so a force of 10 on mass 2 adds
            // 5.
            m_velocity = m_velocity + force / m_mass;
        }

        // Spin is not simulated: nothing the game checks depends on it.
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
        }

        internal void Integrate(float dt)
        {
            if (m_isKinematic)
            {
                return;
            }
            if (m_useGravity)
            {
                m_velocity = m_velocity + GRAVITY * dt;
            }
            transform.position = transform.position + m_velocity * dt;
        }
    }

    public class Collider : Component
    {
        private bool m_isTrigger;

        public bool isTrigger
        {
            get { return m_isTrigger; }
            set { m_isTrigger = value; }
        }

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody body = t.m_gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal virtual void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            min = transform.position;
            max = min;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_size = Vector3.one;

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        // The axis-aligned box around the collider's eight corners in world space.
        internal override void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Quaternion rot = t.rotation;
            Vector3 pos = t.position;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                // The box is always centred on the transform's position. Unity's BoxCollider also
                // has a center offset, which this class lacks.
                Vector3 corner = new Vector3(
                    ((i & 1) == 0 ? -0.5f : 0.5f) * m_size.x,
                    ((i & 2) == 0 ? -0.5f : 0.5f) * m_size.y,
                    ((i & 4) == 0 ? -0.5f : 0.5f) * m_size.z);
                Vector3 world = pos + rot * Vector3.Scale(scale, corner);
                min = new Vector3(Math.Min(min.x, world.x), Math.Min(min.y, world.y), Math.Min(min.z, world.z));
                max = new Vector3(Math.Max(max.x, world.x), Math.Max(max.y, world.y), Math.Max(max.z, world.z));
            }
        }
    }

    public class Physics
    {
        private static HashSet<string> s_overlaps = new HashSet<string>();
        private static Dictionary<Collider, int> s_ids = new Dictionary<Collider, int>(ReferenceEqualityComparer.Instance);

        // Nearest hit of the ray against the active colliders' world boxes; a box holding the origin is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            // hitInfo is returned empty because this RaycastHit has no point, distance or
            // collider. Unity's RaycastHit reports these for the nearest hit.
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in ActiveColliders())
            {
                Vector3 min;
                Vector3 max;
                c.GetWorldBounds(out min, out max);
                if (Inside(origin, min, max))
                {
                    continue;
                }
                float distance;
                if (RayBox(origin, dir, min, max, out distance) && distance <= best)
                {
                    best = distance;
                    found = true;
                }
            }
            return found;
        }

        private static bool Inside(Vector3 p, Vector3 min, Vector3 max)
        {
            return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        }

        private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float distance)
        {
            float tMin = 0f;
            float tMax = float.MaxValue;
            distance = 0f;
            float[] origin = { o.x, o.y, o.z };
            float[] dir = { d.x, d.y, d.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1E-08f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i];
                float t2 = (hi[i] - origin[i]) / dir[i];
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            distance = tMin;
            return true;
        }

        private static List<Collider> ActiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Component c in Engine.SceneComponents())
            {
                Collider collider = c as Collider;
                // Only the GameObject's activity is checked, because this Collider has no enabled
                // flag. In Unity, a disabled Collider takes no part in raycasts or triggers.
                if (collider != null && collider.gameObject.activeInHierarchy)
                {
                    result.Add(collider);
                }
            }
            return result;
        }

        // One physics step: moves the non-kinematic bodies, then sends OnTriggerEnter(Collider) to both objects
        // of each pair that starts to overlap (one of them a trigger, one of them with a Rigidbody).
        internal static void Tick(float dt)
        {
            foreach (Component c in Engine.SceneComponents())
            {
                Rigidbody body = c as Rigidbody;
                if (body != null && body.gameObject.activeInHierarchy)
                {
                    body.Integrate(dt);
                }
            }

            List<Collider> colliders = ActiveColliders();
            HashSet<string> now = new HashSet<string>();
            List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if (ReferenceEquals(a.gameObject, b.gameObject) || (!a.isTrigger && !b.isTrigger))
                    {
                        continue;
                    }
                    Rigidbody ra = a.attachedRigidbody;
                    Rigidbody rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ReferenceEquals(ra, rb)))
                    {
                        continue;
                    }
                    Vector3 minA;
                    Vector3 maxA;
                    Vector3 minB;
                    Vector3 maxB;
                    a.GetWorldBounds(out minA, out maxA);
                    b.GetWorldBounds(out minB, out maxB);
                    bool overlap = minA.x <= maxB.x && maxA.x >= minB.x && minA.y <= maxB.y && maxA.y >= minB.y && minA.z <= maxB.z && maxA.z >= minB.z;
                    if (!overlap)
                    {
                        continue;
                    }
                    string key = Id(a) + ":" + Id(b);
                    now.Add(key);
                    if (!s_overlaps.Contains(key))
                    {
                        entered.Add(new KeyValuePair<Collider, Collider>(a, b));
                    }
                }
            }
            s_overlaps = now;
            // Only starting overlaps produce a message. Pairs that stop overlapping are forgotten
            // silently, and no OnTriggerStay or OnTriggerExit is sent, unlike Unity, which sends
            // both.
            foreach (KeyValuePair<Collider, Collider> pair in entered)
            {
                SendTrigger(pair.Key, pair.Value);
                SendTrigger(pair.Value, pair.Key);
            }
        }

        private static string Id(Collider c)
        {
            int id;
            if (!s_ids.TryGetValue(c, out id))
            {
                id = s_ids.Count + 1;
                s_ids[c] = id;
            }
            return id.ToString();
        }

        private static void SendTrigger(Collider self, Collider other)
        {
            if (self.m_destroyed || self.gameObject == null || self.gameObject.m_destroyed)
            {
                return;
            }
            foreach (Component c in self.gameObject.m_components.ToArray())
            {
                if (!c.m_destroyed)
                {
                    Engine.CallMessage(c, "OnTriggerEnter", other);
                }
            }
        }

        internal static void ResetState()
        {
            s_overlaps.Clear();
            s_ids.Clear();
        }
    }
}
