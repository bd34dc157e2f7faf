// Stand-in for the Unity engine (see README.md): colliders (sphere, box, capsule, mesh by its bounds, character controller)
// as convex shapes the stand-in physics queries, plus RaycastHit, Collision, ContactPoint and PhysicsMaterial.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
    }

    /// <summary>A convex shape in world space: a core (point, segment or oriented box) grown by a radius.</summary>
    internal struct Shape
    {
        public enum Core { Point, Segment, Box }
        public Core kind;
        public Vector3 a, b;            // point: a; segment: a..b
        public Vector3 center;          // box centre (also the centroid of any core)
        public Vector3 ax, ay, az;      // box axes (unit)
        public Vector3 half;            // box half extents
        public float radius;

        public static Shape Sphere(Vector3 c, float r) => new Shape { kind = Core.Point, a = c, b = c, center = c, radius = r };
        public static Shape Capsule(Vector3 p0, Vector3 p1, float r) => new Shape { kind = Core.Segment, a = p0, b = p1, center = (p0 + p1) * 0.5f, radius = r };
        public static Shape Box(Vector3 c, Quaternion rot, Vector3 half) => new Shape
        {
            kind = Core.Box, center = c, ax = rot * Vector3.right, ay = rot * Vector3.up, az = rot * Vector3.forward,
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z))
        };

        public Shape Moved(Vector3 offset)
        {
            Shape s = this;
            s.a += offset; s.b += offset; s.center += offset;
            return s;
        }

        public Vector3 CoreClosest(Vector3 p)
        {
            switch (kind)
            {
                case Core.Point: return a;
                case Core.Segment:
                    {
                        Vector3 ab = b - a;
                        float len2 = ab.sqrMagnitude;
                        float t = len2 > 1e-12f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : 0f;
                        return a + ab * t;
                    }
                default:
                    {
                        Vector3 d = p - center;
                        float x = Mathf.Clamp(Vector3.Dot(d, ax), -half.x, half.x);
                        float y = Mathf.Clamp(Vector3.Dot(d, ay), -half.y, half.y);
                        float z = Mathf.Clamp(Vector3.Dot(d, az), -half.z, half.z);
                        return center + ax * x + ay * y + az * z;
                    }
            }
        }

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public Vector3 Closest(Vector3 p)
        {
            Vector3 q = CoreClosest(p);
            Vector3 v = p - q;
            float d = v.magnitude;
            if (d <= radius) return p;
            return q + v / d * radius;
        }

        public bool Contains(Vector3 p) => (p - CoreClosest(p)).sqrMagnitude <= radius * radius + 1e-9f;

        public Bounds GetBounds()
        {
            switch (kind)
            {
                case Core.Point: return new Bounds(a, Vector3.one * (2f * radius));
                case Core.Segment:
                    {
                        var bb = new Bounds(a, Vector3.zero);
                        bb.Encapsulate(b);
                        bb.Expand(2f * radius);
                        return bb;
                    }
                default:
                    {
                        Vector3 e = new Vector3(
                            Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                            Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                            Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
                        var bb = new Bounds(center, e * 2f);
                        if (radius > 0f) bb.Expand(2f * radius);
                        return bb;
                    }
            }
        }

        /// <summary>Gap between two shapes (negative or zero when they overlap) and the nearest points, by alternating projection of the cores.</summary>
        public static float Distance(Shape s, Shape o, out Vector3 pS, out Vector3 pO)
        {
            Vector3 x = s.CoreClosest(o.center);
            Vector3 y = o.CoreClosest(x);
            for (int i = 0; i < 32; i++)
            {
                Vector3 x2 = s.CoreClosest(y);
                Vector3 y2 = o.CoreClosest(x2);
                bool settled = (x2 - x).sqrMagnitude < 1e-12f && (y2 - y).sqrMagnitude < 1e-12f;
                x = x2; y = y2;
                if (settled) break;
            }
            Vector3 v = x - y;
            float core = v.magnitude;
            Vector3 n = core > 1e-6f ? v / core : Vector3.up;
            pS = x - n * s.radius;
            pO = y + n * o.radius;
            return core - s.radius - o.radius;
        }

        /// <summary>Ray against the shape; a ray starting inside does not hit.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxDistance, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            if (Contains(o)) return false;
            switch (kind)
            {
                case Core.Point:
                    if (!RaySphere(o, d, a, radius, out t)) return false;
                    break;
                case Core.Segment:
                    {
                        float best = float.PositiveInfinity;
                        if (RaySphere(o, d, a, radius, out float t1)) best = Math.Min(best, t1);
                        if (RaySphere(o, d, b, radius, out float t2)) best = Math.Min(best, t2);
                        if (RayCylinder(o, d, a, b, radius, out float t3)) best = Math.Min(best, t3);
                        if (float.IsPositiveInfinity(best)) return false;
                        t = best;
                        break;
                    }
                default:
                    {
                        // Slab test in the box's own axes.
                        Vector3 ro = o - center;
                        Vector3 lo = new Vector3(Vector3.Dot(ro, ax), Vector3.Dot(ro, ay), Vector3.Dot(ro, az));
                        Vector3 ld = new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
                        float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                        int axis = -1; float sign = 1f;
                        for (int i = 0; i < 3; i++)
                        {
                            if (Math.Abs(ld[i]) < 1e-9f)
                            {
                                if (lo[i] < -half[i] || lo[i] > half[i]) return false;
                                continue;
                            }
                            float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                            float s = -1f;
                            if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                            if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                            tmax = Math.Min(tmax, t2);
                            if (tmin > tmax) return false;
                        }
                        if (axis < 0 || tmin < 0f) return false;
                        t = tmin;
                        normal = (axis == 0 ? ax : axis == 1 ? ay : az) * sign;
                        return t <= maxDistance;
                    }
            }
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = o + d * t;
            normal = (p - CoreClosest(p)).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 oc = o - c;
            float bq = Vector3.Dot(oc, d);
            float cq = oc.sqrMagnitude - r * r;
            float h = bq * bq - cq;
            t = 0f;
            if (h < 0f) return false;
            t = -bq - (float)Math.Sqrt(h);
            return t >= 0f;
        }

        static bool RayCylinder(Vector3 o, Vector3 d, Vector3 pa, Vector3 pb, float r, out float t)
        {
            t = 0f;
            Vector3 ba = pb - pa, oa = o - pa;
            float baba = Vector3.Dot(ba, ba);
            if (baba < 1e-12f) return false;
            float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float A = baba - bard * bard;
            if (Math.Abs(A) < 1e-9f) return false;
            float B = baba * rdoa - baoa * bard;
            float C = baba * oaoa - baoa * baoa - r * r * baba;
            float h = B * B - A * C;
            if (h < 0f) return false;
            t = (-B - (float)Math.Sqrt(h)) / A;
            float y = baoa + t * bard;
            return t >= 0f && y > 0f && y < baba;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody rb = m_Collider.attachedRigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
        public Vector3 barycentricCoordinate { get; set; }
        /// <summary>
        /// Every hit here reports -1, unlike Unity, which gives the index of the triangle struck
        /// when the hit collider is a MeshCollider and -1 only for other colliders; this stub's
        /// MeshCollider is hit as the box of its mesh bounds, so there is no triangle to report.
        /// </summary>
        public int triangleIndex => -1;
        public Vector2 textureCoord => Vector2.zero;
        public Vector2 lightmapCoord => Vector2.zero;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This, m_Other;
        internal float m_Separation;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
        public Vector3 impulse { get; internal set; }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Body;
        internal Vector3 m_RelativeVelocity, m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Body;
        public Rigidbody body => m_Body;
        public Transform transform => m_Body != null ? m_Body.transform : m_Collider != null ? m_Collider.transform : null;
        public GameObject gameObject => m_Body != null ? m_Body.gameObject : m_Collider != null ? m_Collider.gameObject : null;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public Vector3 impulse => m_Impulse;
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => m_Contacts;
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public bool providesContacts { get; set; }
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }
        public int layerOverridePriority { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        /// <summary>
        /// The getter hands back sharedMaterial itself, and only when none is set does it create
        /// and store a new default material. Unity instead gives this collider its own copy of a
        /// shared material, so edits through material touch only this collider. Here they change
        /// every collider that shares it.
        /// </summary>
        public PhysicsMaterial material
        {
            get => sharedMaterial ?? (sharedMaterial = new PhysicsMaterial("Default (Instance)"));
            set => sharedMaterial = value;
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                    foreach (var c in t.m_GameObject.m_Components)
                        if (c is Rigidbody rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        /// <summary>The collider's shape in world space; false for a collider with nothing to collide with.</summary>
        internal virtual bool GetShape(out Shape shape) { shape = default; return false; }

        /// <summary>Live, enabled and in an active object: what the physics queries see.</summary>
        internal bool IsQueryable => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                if (!IsQueryable || !GetShape(out Shape s)) return new Bounds(Vector3.zero, Vector3.zero);
                return s.GetBounds();
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            if (!GetShape(out Shape s)) return position;
            return s.Closest(position);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsQueryable || !GetShape(out Shape s)) return false;
            if (!s.Raycast(ray.origin, ray.direction, maxDistance, out float t, out Vector3 n)) return false;
            hitInfo = new RaycastHit { m_Collider = this, m_Distance = t, m_Point = ray.GetPoint(t), m_Normal = n };
            return true;
        }

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            shape = Shape.Sphere(t.TransformPoint(center), Math.Abs(radius) * MaxAbs(t.lossyScale));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            shape = Shape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size, t.lossyScale) * 0.5f);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0 = x, 1 = y, 2 = z.</summary>
        public int direction { get; set; } = 1;

        internal override bool GetShape(out Shape shape)
        {
            shape = CapsuleShape(transform, center, radius, height, direction);
            return true;
        }

        internal static Shape CapsuleShape(Transform t, Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = t.lossyScale;
            Vector3 axisLocal = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = Math.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            float radScale = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z)) : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float r = Math.Abs(radius) * radScale;
            float halfSeg = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 axis = t.rotation * axisLocal;
            return Shape.Capsule(c - axis * halfSeg, c + axis * halfSeg, r);
        }
    }

    /// <summary>Collides as the box of its mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        internal Bounds? m_FallbackBounds;
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override bool GetShape(out Shape shape)
        {
            Bounds local;
            if (sharedMesh != null) local = sharedMesh.bounds;
            else if (m_FallbackBounds.HasValue) local = m_FallbackBounds.Value;
            else { shape = default; return false; }
            Transform t = transform;
            shape = Shape.Box(t.TransformPoint(local.center), t.rotation, Vector3.Scale(local.extents, t.lossyScale));
            return true;
        }
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

    /// <summary>A capsule (along y) moved by Move with collide-and-slide against the other colliders.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;
        public bool enableOverlapRecovery { get; set; } = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override bool GetShape(out Shape shape)
        {
            shape = CapsuleCollider.CapsuleShape(transform, center, radius, height, 1);
            return true;
        }

        /// <summary>
        /// slopeLimit, stepOffset and skinWidth are never read, unlike Unity, which climbs steps up
        /// to stepOffset, keeps from walking up slopes steeper than slopeLimit and keeps a skin
        /// gap. Grounding and the flags come only from the hit normals: a normal with y above 0.7
        /// counts as Below, one below -0.7 as Above, and any other as Sides.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 before = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            if (motion.magnitude >= minMoveDistance)
            {
                var hits = new List<Physics.SweepContact>();
                Vector3 moved = Physics.SlideMove(new List<Collider> { this }, motion, hits);
                transform.position = before + moved;
                foreach (var h in hits)
                {
                    if (h.normal.y > 0.7f) flags |= CollisionFlags.Below;
                    else if (h.normal.y < -0.7f) flags |= CollisionFlags.Above;
                    else flags |= CollisionFlags.Sides;
                }
            }
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0f ? (transform.position - before) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        public bool SimpleMove(Vector3 speed)
        {
            Vector3 v = new Vector3(speed.x, 0f, speed.z) + Physics.gravity * Time.deltaTime;
            Move(v * Time.deltaTime);
            return isGrounded;
        }
    }
}
