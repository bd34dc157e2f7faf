// Stand-in for the Unity engine (see README.md): Physics queries answered from the live, enabled colliders, and the simple
// rigid-body step the frame loop runs (velocity, gravity, damping, collide-and-slide against other colliders, OnCollision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Answers ray, line, sweep and overlap queries by walking the collider list and keeping
    /// colliders that are queryable, inside the layer mask and allowed by the trigger setting.
    /// Sweeps and overlaps first reject candidates by bounding boxes, then compare shape distances;
    /// a swept shape is advanced by the measured gap until it comes within a small skin. Ignored
    /// pairs are kept as instance-ID pairs plus a symmetric 32 by 32 layer table, and both feed the
    /// collide-and-slide move. That move pushes a mover out of overlaps, then up to four times
    /// travels to the nearest contact and slides the rest along its normal.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
        static readonly bool[,] s_LayerIgnored = new bool[32, 32];

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static float bounceThreshold { get; set; } = 2f;
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static bool autoSyncTransforms { get; set; }
        public static bool autoSimulation { get; set; } = true;

        internal static void ResetWorld()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Ignored.Clear();
            Array.Clear(s_LayerIgnored, 0, s_LayerIgnored.Length);
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
        }

        // ---------------------------------------------------------------- filters

        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (!c.IsQueryable) return false;
            if ((layerMask & (1 << c.m_GameObject.m_Layer)) == 0) return false;
            if (c.isTrigger)
            {
                if (q == QueryTriggerInteraction.Ignore) return false;
                if (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers) return false;
            }
            return true;
        }

        static IEnumerable<(Collider c, Shape s)> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            foreach (var c in s_Colliders.ToArray())
                if (Passes(c, layerMask, q) && c.GetShape(out Shape s)) yield return (c, s);
        }

        static RaycastHit Hit(Collider c, Vector3 point, Vector3 normal, float distance)
            => new RaycastHit { m_Collider = c, m_Point = point, m_Normal = normal, m_Distance = distance };

        // ---------------------------------------------------------------- rays

        static List<RaycastHit> RayHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f || float.IsNaN(len)) return hits;
            Vector3 d = direction / len;
            if (float.IsInfinity(maxDistance) || maxDistance > 1e7f) maxDistance = 1e7f;
            foreach (var (c, s) in Candidates(layerMask, q))
                if (s.Raycast(origin, d, maxDistance, out float t, out Vector3 n)) hits.Add(Hit(c, origin + d * t, n, t));
            // Hits are sorted nearest first, so RaycastAll returns them in distance order and a
            // RaycastNonAlloc buffer that is too short keeps the nearest ones; Unity leaves the
            // order of RaycastAll results undefined.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results) => RaycastNonAlloc(origin, direction, results, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(origin, direction, results, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(origin, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Fill(RayHits(origin, direction, maxDistance, layerMask, q), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => RaycastNonAlloc(ray.origin, ray.direction, results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, q);

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q) => Raycast(start, end - start, (end - start).magnitude, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        // ---------------------------------------------------------------- shape sweeps

        /// <summary>Sweeps a shape along a unit direction by conservative advancement; overlaps at the start are reported at distance 0.</summary>
        static List<RaycastHit> Sweep(Shape shape, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool reportInitialOverlaps)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f) return hits;
            Vector3 d = direction / len;
            if (float.IsInfinity(maxDistance) || maxDistance > 1e5f) maxDistance = 1e5f;
            Bounds sweptBounds = shape.GetBounds();
            sweptBounds.Encapsulate(shape.Moved(d * maxDistance).GetBounds());
            foreach (var (c, s) in Candidates(layerMask, q))
            {
                if (!sweptBounds.Intersects(s.GetBounds())) continue;
                float gap = Shape.Distance(shape, s, out _, out _);
                if (gap <= 0f)
                {
                    if (reportInitialOverlaps) hits.Add(Hit(c, Vector3.zero, -d, 0f));
                    continue;
                }
                if (TimeOfImpact(shape, s, d, maxDistance, 1e-4f, out float t, out Vector3 point, out Vector3 normal))
                    hits.Add(Hit(c, point, normal, t));
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        /// <summary>How far shape can travel along unit d before it comes within skin of other.</summary>
        internal static bool TimeOfImpact(Shape shape, Shape other, Vector3 d, float maxDistance, float skin, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0f; point = Vector3.zero; normal = Vector3.zero;
            for (int i = 0; i < 64; i++)
            {
                float gap = Shape.Distance(shape.Moved(d * t), other, out Vector3 pS, out Vector3 pO);
                if (gap <= skin)
                {
                    point = pO;
                    normal = (pS - pO).sqrMagnitude > 1e-12f ? (pS - pO).normalized : -d;
                    if (Vector3.Dot(normal, d) > 0f && i == 0) return false; // moving away
                    return true;
                }
                t += gap - skin * 0.5f;
                if (t > maxDistance) return false;
            }
            return false;
        }

        static Shape SphereShape(Vector3 c, float r) => Shape.Sphere(c, r);
        static Shape CapsuleShapeOf(Vector3 p1, Vector3 p2, float r) => Shape.Capsule(p1, p2, r);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(origin, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = Sweep(SphereShape(origin, radius), direction, maxDistance, layerMask, q, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius) => SphereCast(ray.origin, radius, ray.direction, out _);
        public static bool SphereCast(Ray ray, float radius, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray.origin, radius, ray.direction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction) => SphereCastAll(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) => SphereCastAll(origin, radius, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) => SphereCastAll(origin, radius, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Sweep(SphereShape(origin, radius), direction, maxDistance, layerMask, q, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius) => SphereCastAll(ray.origin, radius, ray.direction);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, q);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results) => SphereCastNonAlloc(origin, radius, direction, results, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance) => SphereCastNonAlloc(origin, radius, direction, results, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => SphereCastNonAlloc(origin, radius, direction, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
            => Fill(Sweep(SphereShape(origin, radius), direction, maxDistance, layerMask, q, true), results);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction) => CapsuleCast(point1, point2, radius, direction, out _, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance) => CapsuleCast(point1, point2, radius, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask) => CapsuleCast(point1, point2, radius, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo) => CapsuleCast(point1, point2, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => CapsuleCast(point1, point2, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => CapsuleCast(point1, point2, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = Sweep(CapsuleShapeOf(point1, point2, radius), direction, maxDistance, layerMask, q, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Sweep(CapsuleShapeOf(point1, point2, radius), direction, maxDistance, layerMask, q, true).ToArray();
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(Sweep(CapsuleShapeOf(point1, point2, radius), direction, maxDistance, layerMask, q, true), results);

        // ---------------------------------------------------------------- overlaps

        static List<Collider> Overlaps(Shape shape, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            Bounds qb = shape.GetBounds();
            foreach (var (c, s) in Candidates(layerMask, q))
            {
                if (!qb.Intersects(s.GetBounds())) continue;
                if (Shape.Distance(shape, s, out _, out _) <= 1e-5f) found.Add(c);
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) => Overlaps(Shape.Sphere(position, radius), layerMask, q).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) => OverlapSphereNonAlloc(position, radius, results, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) => OverlapSphereNonAlloc(position, radius, results, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q) => Fill(Overlaps(Shape.Sphere(position, radius), layerMask, q), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => OverlapBox(center, halfExtents, orientation, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => OverlapBox(center, halfExtents, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q) => Overlaps(Shape.Box(center, orientation, halfExtents), layerMask, q).ToArray();
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results) => OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation) => OverlapBoxNonAlloc(center, halfExtents, results, orientation, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask) => OverlapBoxNonAlloc(center, halfExtents, results, orientation, mask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask, QueryTriggerInteraction q) => Fill(Overlaps(Shape.Box(center, orientation, halfExtents), mask, q), results);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius) => OverlapCapsule(point0, point1, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) => OverlapCapsule(point0, point1, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction q) => Overlaps(Shape.Capsule(point0, point1, radius), layerMask, q).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results) => OverlapCapsuleNonAlloc(point0, point1, radius, results, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask) => OverlapCapsuleNonAlloc(point0, point1, radius, results, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q) => Fill(Overlaps(Shape.Capsule(point0, point1, radius), layerMask, q), results);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlaps(Shape.Sphere(position, radius), layerMask, q).Count > 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Overlaps(Shape.Capsule(start, end, radius), layerMask, q).Count > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => CheckBox(center, halfExtents, Quaternion.identity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => CheckBox(center, halfExtents, orientation, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask) => CheckBox(center, halfExtents, orientation, layermask, QueryTriggerInteraction.UseGlobal);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask, QueryTriggerInteraction q) => Overlaps(Shape.Box(center, orientation, halfExtents), layermask, q).Count > 0;

        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation)
        {
            if (collider == null || !collider.GetShape(out Shape s)) return point;
            // The shape as if its object stood at position / rotation.
            Transform t = collider.transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (point - t.position);
            Vector3 world = t.rotation * local + t.position;
            Vector3 c = s.Closest(world);
            return rotation * (Quaternion.Inverse(t.rotation) * (c - t.position)) + position;
        }

        // ---------------------------------------------------------------- ignoring

        static (int, int) Pair(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) s_Ignored.Add(Pair(collider1, collider2));
            else s_Ignored.Remove(Pair(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
            => collider1 != null && collider2 != null && s_Ignored.Contains(Pair(collider1, collider2));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            s_LayerIgnored[layer1, layer2] = ignore;
            s_LayerIgnored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_LayerIgnored[layer1, layer2];

        /// <summary>
        /// Does nothing here, whereas Unity applies pending Transform changes to the physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        public static void Simulate(float step) => Step(step);

        // ---------------------------------------------------------------- bodies

        internal struct SweepContact
        {
            public Collider self, other;
            public Vector3 point, normal;
        }

        static bool Blocks(Collider mover, Collider other)
        {
            if (ReferenceEquals(mover, other) || other.isTrigger || !other.IsQueryable) return false;
            if (s_Ignored.Contains(Pair(mover, other))) return false;
            if (s_LayerIgnored[mover.m_GameObject.m_Layer, other.m_GameObject.m_Layer]) return false;
            return true;
        }

        /// <summary>Moves the given colliders' shapes (all parts of one mover) by delta with collide-and-slide; returns the motion made.</summary>
        internal static Vector3 SlideMove(List<Collider> movers, Vector3 delta, List<SweepContact> contacts)
        {
            const float skin = 0.005f;
            Vector3 total = Vector3.zero;
            var shapes = new List<(Collider c, Shape s)>();
            foreach (var m in movers) if (m.IsQueryable && !m.isTrigger && m.GetShape(out Shape s)) shapes.Add((m, s));
            if (shapes.Count == 0) return delta;
            Rigidbody ownBody = movers[0].attachedRigidbody;

            // First push the mover out of anything it already overlaps (the shortest way out, up to a metre).
            foreach (var (mc, ms0) in shapes)
            {
                foreach (var other in s_Colliders.ToArray())
                {
                    if (!Blocks(mc, other) || movers.Contains(other)) continue;
                    if (ownBody != null && other.attachedRigidbody == ownBody) continue;
                    if (!other.GetShape(out Shape os)) continue;
                    Shape ms = ms0.Moved(total);
                    if (!ms.GetBounds().Intersects(os.GetBounds())) continue;
                    if (Shape.Distance(ms, os, out _, out _) > 0f) continue;
                    if (PushOut(ms, os, 1f, out Vector3 push))
                    {
                        total += push;
                        contacts.Add(new SweepContact { self = mc, other = other, point = os.Closest(ms.center), normal = push.normalized });
                    }
                }
            }

            for (int iter = 0; iter < 4; iter++)
            {
                float len = delta.magnitude;
                if (len < 1e-7f) break;
                Vector3 d = delta / len;
                float best = float.PositiveInfinity;
                SweepContact bestContact = default;
                foreach (var (mc, ms0) in shapes)
                {
                    Shape ms = ms0.Moved(total);
                    Bounds swept = ms.GetBounds();
                    swept.Encapsulate(ms.Moved(delta).GetBounds());
                    swept.Expand(2f * skin);
                    foreach (var other in s_Colliders.ToArray())
                    {
                        if (!Blocks(mc, other)) continue;
                        if (ownBody != null && other.attachedRigidbody == ownBody) continue;
                        if (movers.Contains(other)) continue;
                        if (!other.GetShape(out Shape os) || !swept.Intersects(os.GetBounds())) continue;
                        float gap0 = Shape.Distance(ms, os, out Vector3 a0, out Vector3 b0);
                        if (gap0 <= 0f) continue; // already overlapping: let it move free rather than stick
                        if (gap0 <= skin)
                        {
                            Vector3 n0 = (a0 - b0).normalized;
                            if (Vector3.Dot(n0, d) < 0f && 0f < best)
                            {
                                best = 0f;
                                bestContact = new SweepContact { self = mc, other = other, point = b0, normal = n0 };
                            }
                            continue;
                        }
                        if (TimeOfImpact(ms, os, d, len, skin, out float t, out Vector3 p, out Vector3 n) && t < best)
                        {
                            best = t;
                            bestContact = new SweepContact { self = mc, other = other, point = p, normal = n };
                        }
                    }
                }
                if (float.IsPositiveInfinity(best)) { total += delta; break; }
                float travel = Math.Max(0f, best);
                total += d * travel;
                contacts.Add(bestContact);
                Vector3 rest = d * (len - travel);
                float into = Vector3.Dot(rest, bestContact.normal);
                if (into < 0f) rest -= bestContact.normal * into;
                delta = rest;
            }
            return total;
        }

        /// <summary>The shortest push (along the world axes or the other box's axes) that separates two overlapping shapes.</summary>
        static bool PushOut(Shape mover, Shape other, float maxPush, out Vector3 push)
        {
            push = Vector3.zero;
            var dirs = new List<Vector3> { Vector3.up, Vector3.down, Vector3.right, Vector3.left, Vector3.forward, Vector3.back };
            if (other.kind == Shape.Core.Box) { dirs.Add(other.ax); dirs.Add(-other.ax); dirs.Add(other.ay); dirs.Add(-other.ay); dirs.Add(other.az); dirs.Add(-other.az); }
            float best = float.PositiveInfinity;
            foreach (var d in dirs)
            {
                float hi = 0.02f;
                while (hi <= maxPush && Shape.Distance(mover.Moved(d * hi), other, out _, out _) <= 0f) hi *= 2f;
                if (hi > maxPush) continue;
                float lo = hi * 0.5f;
                if (hi <= 0.02f) lo = 0f;
                for (int i = 0; i < 12; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (Shape.Distance(mover.Moved(d * mid), other, out _, out _) <= 0f) lo = mid; else hi = mid;
                }
                // Prefer pushing up a little: resting on a floor is the common case.
                float score = d.y > 0.9f ? hi * 0.9f : hi;
                if (score < best) { best = score; push = d * (hi + 0.002f); }
            }
            return !float.IsPositiveInfinity(best);
        }

        internal static void Step(float dt)
        {
            foreach (var rb in s_Bodies.ToArray())
            {
                if (!Object.IsAlive(rb) || rb.m_GameObject == null || !rb.m_GameObject.activeInHierarchy) continue;
                rb.Integrate(dt);
            }
        }
    }

}
