// Stand-in of the Unity engine: plain physics with box bounds, triggers and ray casts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class PhysicMaterial : Object
    {
        public float staticFriction = 0.6f, dynamicFriction = 0.6f, bounciness;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        [NonSerialized] internal Vector3 m_force;
        [NonSerialized] internal Vector3? m_movePosition;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void MovePosition(Vector3 p) { m_movePosition = p; }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_force += force; break;
                // The stub has no mass, so Force acts exactly like Acceleration and Impulse
                // exactly like VelocityChange; in Unity, Force and Impulse are divided by the
                // body's mass.
                case ForceMode.Acceleration: m_force += force; break;
                case ForceMode.Impulse: velocity += force; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        public PhysicMaterial material
        {
            // When a shared material is set, this returns that same instance. When none is set, it
            // creates a default one and stores it as the shared material. Unity instead gives the
            // collider its own copy of the shared material.
            get { return sharedMaterial ?? (sharedMaterial = new PhysicMaterial { name = name }); }
            set { sharedMaterial = value; }
        }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody r = t.gameObject.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalHalfSize { get { return Vector3.one * 0.5f; } }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale, h = Vector3.Scale(LocalHalfSize, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                Quaternion q = t.rotation;
                Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
                var e = new Vector3(
                    Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                    Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                    Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
                return new Bounds(t.TransformPoint(LocalCenter), e * 2f);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalHalfSize { get { return size * 0.5f; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalHalfSize { get { return Vector3.one * radius; } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalHalfSize
        {
            get
            {
                Vector3 h = Vector3.one * radius;
                h[direction] = Math.Max(radius, height * 0.5f);
                return h;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        const float ContactOffset = 0.01f;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (Component c in Engine.LiveComponents())
                if (c is Collider col && col.enabled) list.Add(col);
            return list;
        }

        internal static void Simulate(float dt)
        {
            var colliders = Colliders();
            var statics = colliders.FindAll(c => !c.isTrigger && c.attachedRigidbody == null);
            foreach (Component comp in Engine.LiveComponents())
            {
                if (!(comp is Rigidbody rb)) continue;
                if (rb.m_movePosition.HasValue) { rb.transform.position = rb.m_movePosition.Value; rb.m_movePosition = null; }
                if (rb.isKinematic) { rb.m_force = Vector3.zero; continue; }
                Vector3 v = rb.velocity + (rb.useGravity ? gravity : Vector3.zero) * dt + rb.m_force * dt;
                rb.m_force = Vector3.zero;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((rb.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                rb.transform.position += v * dt;
                foreach (Collider own in colliders)
                {
                    if (own.isTrigger || own.attachedRigidbody != rb) continue;
                    foreach (Collider st in statics)
                        v = PushOut(rb.transform, own, st, v);
                }
                rb.velocity = v;
            }
            for (int i = 0; i < colliders.Count; i++)
                for (int j = 0; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (i == j || !a.isTrigger || (b.isTrigger && j < i)) continue;
                    if (a.gameObject == b.gameObject) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
                    if (!Overlap(a.bounds, b.bounds, ContactOffset)) continue;
                    // Only OnTriggerStay is sent, on every step the boxes overlap within
                    // ContactOffset. Unity also sends OnTriggerEnter and OnTriggerExit, which this
                    // stub never raises.
                    SendTrigger(a, b);
                    SendTrigger(b, a);
                }
        }

        static void SendTrigger(Collider self, Collider other)
        {
            if (self.m_destroyed || !self.gameObject.activeInHierarchy) return;
            foreach (MonoBehaviour mb in self.gameObject.GetComponents<MonoBehaviour>())
                if (mb.m_awoken) Messages.Send(mb, "OnTriggerStay", other);
            Rigidbody r = self.attachedRigidbody;
            if (r != null && r.gameObject != self.gameObject)
                foreach (MonoBehaviour mb in r.gameObject.GetComponents<MonoBehaviour>())
                    if (mb.m_awoken) Messages.Send(mb, "OnTriggerStay", other);
        }

        static bool Overlap(Bounds a, Bounds b, float tolerance)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x + tolerance && amax.x >= bmin.x - tolerance
                && amin.y <= bmax.y + tolerance && amax.y >= bmin.y - tolerance
                && amin.z <= bmax.z + tolerance && amax.z >= bmin.z - tolerance;
        }

        static Vector3 PushOut(Transform body, Collider own, Collider st, Vector3 v)
        {
            Bounds a = own.bounds, b = st.bounds;
            if (!Overlap(a, b, 0f)) return v;
            int axis = -1;
            float best = float.MaxValue, move = 0f;
            for (int k = 0; k < 3; k++)
            {
                float up = b.max[k] - a.min[k], down = a.max[k] - b.min[k];
                if (up < best) { best = up; axis = k; move = up; }
                if (down < best) { best = down; axis = k; move = -down; }
            }
            if (best <= 0f) return v;
            Vector3 d = Vector3.zero;
            d[axis] = move;
            body.position += d;
            if (v[axis] * move < 0f) v[axis] = 0f;
            return v;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // The ray is tested against the collider's axis-aligned bounds. Spheres, capsules
                // and rotated boxes are therefore hit as their enclosing box, while Unity tests
                // the actual shape.
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float tmin = 0f, tmax = maxDistance;
                int hitAxis = -1;
                bool miss = false;
                for (int k = 0; k < 3 && !miss; k++)
                {
                    if (Math.Abs(dir[k]) < 1e-8f) { miss = origin[k] < b.min[k] || origin[k] > b.max[k]; continue; }
                    float t1 = (b.min[k] - origin[k]) / dir[k], t2 = (b.max[k] - origin[k]) / dir[k];
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > tmin) { tmin = t1; hitAxis = k; }
                    if (t2 < tmax) tmax = t2;
                    miss = tmin > tmax;
                }
                if (miss || hitAxis < 0 || (found && tmin >= hitInfo.distance)) continue;
                Vector3 n = Vector3.zero;
                n[hitAxis] = dir[hitAxis] > 0f ? -1f : 1f;
                hitInfo = new RaycastHit { point = origin + dir * tmin, normal = n, distance = tmin, collider = c };
                found = true;
            }
            return found;
        }
    }
}
