using System;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // NavMesh helpers: nearby breakable objects and path corners between two points.
    internal static class DeidaraPathing
    {
        /// <summary>The nearest breakable objects within the radius, closest first, at most max.</summary>
        public static System.Collections.Generic.List<NetworkPhysicsPropDestroy> Breakables(Vector3 center, float radius, int max)
        {
            var all = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, NetworkPhysicsPropDestroy>>();
            float rr = radius * radius;
            foreach (NetworkPhysicsPropDestroy p in UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
            {
                if (p == null || p.netIdentity == null) continue;
                float d = (p.transform.position - center).sqrMagnitude;
                // Squared distances are compared to avoid a square root; an object exactly on the
                // radius still counts.
                if (d > rr || !Combat.IsBreakable(p, false)) continue;
                all.Add(new System.Collections.Generic.KeyValuePair<float, NetworkPhysicsPropDestroy>(d, p));
            }
            all.Sort((a, b) => a.Key.CompareTo(b.Key));
            var result = new System.Collections.Generic.List<NetworkPhysicsPropDestroy>();
            // Sorted by squared distance, which keeps the same order as real distance; max 0 or
            // less gives an empty list.
            for (int i = 0; i < all.Count && i < max; i++) result.Add(all[i].Value);
            return result;
        }

        /// <summary>
        /// One shared path object is reused by all calls to save allocations; this works only from
        /// a single thread.
        /// </summary>
        private static NavMeshPath path;

        /// <summary>NavMesh corner points from <paramref name="from"/> to <paramref name="to"/> (both
        /// ends snapped to the mesh first), or false when there is no route.</summary>
        public static bool Corners(Vector3 from, Vector3 to, System.Collections.Generic.List<Vector3> into)
        {
            into.Clear();
            try
            {
                path = path ?? new NavMeshPath();
                if (!NavMesh.SamplePosition(from, out NavMeshHit a, 2.5f, NavMesh.AllAreas)) return false;
                // The end point may lie 3 m off the mesh, against 2.5 m for the start, so high or
                // small targets still resolve.
                if (!NavMesh.SamplePosition(to, out NavMeshHit b, 3f, NavMesh.AllAreas)) return false;
                // A partial path is kept and gives the corners towards the nearest reachable
                // point.
                if (!NavMesh.CalculatePath(a.position, b.position, NavMesh.AllAreas, path) ||
                    path.status == NavMeshPathStatus.PathInvalid) return false;
                into.AddRange(path.corners);
                return into.Count > 0;
            }
            catch (Exception) { into.Clear(); return false; }
        }
    }

    // Moves a point towards a target: straight when flying with a clear line, otherwise along the
    // NavMesh path corners (replanned every 0.4s), and straight on once the corners run out.
    internal class DeidaraMover
    {
        public Vector3 Pos;
        private readonly System.Collections.Generic.List<Vector3> corners = new System.Collections.Generic.List<Vector3>();
        private int corner;
        private float nextPlan;
        private float nextClear;
        private bool clear;

        public Vector3 Step(Vector3 target, float speed, float dt, bool flying, Transform ignore, Transform targetRoot)
        {
            // Corners lie on the mesh; a walker moves 4 cm above it, a flyer 1.1 m above.
            float lift = flying ? 1.1f : 0.04f;
            if (flying)
            {
                // Flying: go straight while no wall stands between him and the target.
                if (Time.time >= nextClear)
                {
                    // The wall test runs at most every 0.15 s; between tests the last result is
                    // used.
                    nextClear = Time.time + 0.15f;
                    clear = !Combat.BlockedByWall(Pos, target, ignore, targetRoot);
                }
                if (clear)
                {
                    Pos = Vector3.MoveTowards(Pos, target, speed * dt);
                    return Pos;
                }
            }
            if (Time.time >= nextPlan)
            {
                nextPlan = Time.time + 0.4f;
                // Corner 0 is the start point where he already stands, so walking begins at corner
                // 1.
                corner = 1;
                // Lowering Pos by the lift puts the query back on the floor it hovers over.
                if (!DeidaraPathing.Corners(Pos - Vector3.up * lift, target, corners)) corners.Clear();
            }
            if (corners.Count == 0 || corner >= corners.Count)
            {
                Vector3 aim = target;
                // Past the last corner a walker may not climb more than 0.6 m above it towards a
                // raised target.
                if (!flying && corners.Count > 0) aim.y = Mathf.Min(aim.y, corners[corners.Count - 1].y + 0.6f);
                Pos = Vector3.MoveTowards(Pos, aim, speed * dt);
                return Pos;
            }
            Vector3 p = corners[corner] + Vector3.up * lift;
            Pos = Vector3.MoveTowards(Pos, p, speed * dt);
            Vector3 d = Pos - p;
            // A corner is reached within 0.3 m (0.09 is 0.3 squared).
            if (d.sqrMagnitude < 0.09f) corner++;
            return Pos;
        }

    }

    // Aim point for a monster or an object: the monster's centre, or the object's bounds centre
    // (refreshed every quarter second).
    internal class DeidaraTargetPoint
    {
        private float nextBounds;
        private Vector3 center;
        private float size = 0.3f;

        public Vector3 Of(NpcBehaviour npc, NetworkPhysicsPropDestroy prop, GameObject other, out float radius)
        {
            if (npc != null)
            {
                // Radius is half the monster's x scale, kept between 0.3 and 3.
                radius = Mathf.Clamp(npc.transform.lossyScale.x * 0.5f, 0.3f, 3f);
                return npc.CenterPosition;
            }
            GameObject go = prop != null ? prop.gameObject : other;
            if (go != null && Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.25f;
                Bounds b = Transmute.BoundsOf(go);
                center = b.center;
                // Horizontal extent only, between 0.2 and 3; with no object, the last centre and
                // size are kept.
                size = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z), 0.2f, 3f);
            }
            radius = size;
            return center;
        }
    }
}
