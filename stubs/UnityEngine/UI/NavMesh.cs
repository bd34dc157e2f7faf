// Stand-in for the Unity engine's AI module (see README.md): the navigation mesh, answered with simple
// geometry. The walkable floor is the top of the static colliders (no Rigidbody, not a trigger, not
// an agent or obstacle, slope under 45 degrees); a path is the straight line between two floor
// points, cut short where a wall, a carving obstacle or a gap in the floor stands in the way.
// Agents walk their paths in the frame loop's Update.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public struct NavMeshQueryFilter
    {
        public int areaMask { get; set; }
        public int agentTypeID { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Mathf.Min(results.Length, m_Corners.Length);
            for (int i = 0; i < n; i++) results[i] = m_Corners[i];
            return n;
        }

        public void ClearCorners()
        {
            m_Corners = new Vector3[0];
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>How far apart a path is checked for walls and floor.</summary>
        const float Step = 0.5f;
        /// <summary>The highest step an agent climbs between two checks.</summary>
        const float StepHeight = 0.45f;
        /// <summary>Height above the floor at which walls are looked for.</summary>
        const float KneeHeight = 0.5f;
        /// <summary>How close to a carving obstacle a path may pass.</summary>
        const float AgentRadius = 0.3f;

        internal static readonly List<NavMeshObstacle> s_Obstacles = new List<NavMeshObstacle>();

        /// <summary>Part of the walls and floor: not moved by physics, not a trigger, not an agent or obstacle.</summary>
        static bool IsStatic(Collider c)
        {
            if (c == null || c.isTrigger || c.attachedRigidbody != null) return false;
            return c.GetComponentInParent<NavMeshAgent>() == null && c.GetComponentInParent<NavMeshObstacle>() == null;
        }

        /// <summary>The floor nearest in height to p, straight above or below it, within reach.</summary>
        static bool Floor(Vector3 p, float reach, out NavMeshHit result)
        {
            result = default(NavMeshHit);
            if (reach <= 0f) return false;
            Vector3 from = p + Vector3.up * reach;
            float best = float.MaxValue;
            foreach (RaycastHit h in Physics.RaycastAll(from, Vector3.down, reach * 2f, ~0, QueryTriggerInteraction.Ignore))
            {
                if (!IsStatic(h.collider) || h.normal.y < 0.7f) continue;
                float d = Mathf.Abs(h.point.y - p.y);
                if (d > reach || d >= best) continue;
                best = d;
                result.position = new Vector3(p.x, h.point.y, p.z);
                result.normal = h.normal;
                result.distance = d;
                result.mask = 1;
                result.hit = true;
            }
            return result.hit;
        }

        /// <summary>Inside (or within an agent's radius of) a carving obstacle.</summary>
        static bool Carved(Vector3 p)
        {
            foreach (var o in s_Obstacles)
            {
                if (o == null || !o.isActiveAndEnabled || !o.carving) continue;
                Vector3 local = o.transform.InverseTransformPoint(p) - o.center;
                Vector3 scale = o.transform.lossyScale;
                float sx = Mathf.Abs(scale.x), sy = Mathf.Abs(scale.y), sz = Mathf.Abs(scale.z);
                if (o.shape == NavMeshObstacleShape.Box)
                {
                    if (Mathf.Abs(local.x) * sx <= o.size.x * sx * 0.5f + AgentRadius
                        && Mathf.Abs(local.y) * sy <= o.size.y * sy * 0.5f + KneeHeight
                        && Mathf.Abs(local.z) * sz <= o.size.z * sz * 0.5f + AgentRadius) return true;
                }
                else
                {
                    float radius = o.radius * Mathf.Max(sx, sz);
                    float flat = new Vector2(local.x * sx, local.z * sz).magnitude;
                    if (flat <= radius + AgentRadius && Mathf.Abs(local.y) * sy <= o.height * sy * 0.5f + KneeHeight) return true;
                }
            }
            return false;
        }

        /// <summary>A wall between two floor points, at knee height.</summary>
        static bool Wall(Vector3 a, Vector3 b)
        {
            Vector3 from = a + Vector3.up * KneeHeight;
            Vector3 d = (b + Vector3.up * KneeHeight) - from;
            float len = d.magnitude;
            if (len < 1e-4f) return false;
            foreach (RaycastHit h in Physics.RaycastAll(from, d / len, len, ~0, QueryTriggerInteraction.Ignore))
                if (IsStatic(h.collider)) return true;
            return false;
        }

        /// <summary>
        /// Walks the floor from a (on the floor) toward b in small steps; returns the last floor point
        /// reached and whether b was reached.
        /// </summary>
        static bool Walk(Vector3 a, Vector3 b, out Vector3 reached)
        {
            reached = a;
            Vector3 flat = new Vector3(b.x - a.x, 0f, b.z - a.z);
            float length = flat.magnitude;
            int steps = Mathf.Max(1, Mathf.CeilToInt(length / Step));
            for (int i = 1; i <= steps; i++)
            {
                Vector3 guess = Vector3.Lerp(a, b, (float)i / steps);
                guess.y = reached.y;
                NavMeshHit f;
                if (!Floor(guess, StepHeight, out f) || Carved(f.position) || Wall(reached, f.position)) return false;
                reached = f.position;
            }
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            if (Floor(sourcePosition, maxDistance, out hit) && !Carved(hit.position)) return true;
            hit = default(NavMeshHit);
            hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            hit.distance = float.PositiveInfinity;
            return false;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
            => SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        /// <summary>
        /// The straight path from source to target. False (and an invalid path) when the source is
        /// not on the floor; a partial path when the way or the target is not walkable.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) return false;
            path.ClearCorners();
            NavMeshHit start;
            if (!SamplePosition(sourcePosition, out start, StepHeight * 2f, areaMask)) return false;
            NavMeshHit end;
            Vector3 goal = SamplePosition(targetPosition, out end, StepHeight * 2f, areaMask) ? end.position : targetPosition;
            Vector3 reached;
            bool all = Walk(start.position, goal, out reached) && end.hit;
            path.m_Corners = new[] { start.position, reached };
            path.status = all ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
            => CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);

        /// <summary>True when something stops a straight walk from source to target; hit is where it stops.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = default(NavMeshHit);
            NavMeshHit start;
            if (!SamplePosition(sourcePosition, out start, StepHeight * 2f, areaMask))
            {
                hit.position = sourcePosition;
                hit.hit = true;
                return true;
            }
            Vector3 reached;
            bool clear = Walk(start.position, targetPosition, out reached);
            hit.position = reached;
            hit.normal = Vector3.up;
            hit.distance = Vector3.Distance(start.position, reached);
            hit.mask = 1;
            hit.hit = !clear;
            return !clear;
        }
    }

    /// <summary>Carves its shape out of the floor while carving is on; otherwise a holder.</summary>
    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        bool m_Carving;
        /// <summary>Turning carving on cuts the obstacle out of the floor's paths; that is reported.</summary>
        public bool carving
        {
            get => m_Carving;
            set { if (value && !m_Carving) StandIn.Report.Say("nav", transform.root.name + " blocks the floor: monsters' paths go round it"); m_Carving = value; }
        }
        public bool carveOnlyStationary { get; set; } = true;
        public Vector3 velocity { get; set; }

        void Awake() { if (!NavMesh.s_Obstacles.Contains(this)) NavMesh.s_Obstacles.Add(this); }
        void OnDestroy() => NavMesh.s_Obstacles.Remove(this);
    }

    /// <summary>Walks its transform along a path on the floor, one step per frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        readonly NavMeshPath m_Path = new NavMeshPath();
        int m_Corner;
        bool m_HasPath;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int agentTypeID { get; set; }
        public Vector3 velocity { get; set; }

        public bool hasPath => m_HasPath;
        public bool pathPending => false;
        public NavMeshPathStatus pathStatus => m_HasPath ? m_Path.status : NavMeshPathStatus.PathInvalid;
        public NavMeshPath path => m_Path;

        public bool isOnNavMesh
        {
            get
            {
                NavMeshHit h;
                return isActiveAndEnabled && NavMesh.SamplePosition(transform.position, out h, 1f, areaMask);
            }
        }

        public Vector3 nextPosition => transform.position;

        public Vector3 destination
        {
            get => m_HasPath ? m_Path.m_Corners[m_Path.m_Corners.Length - 1] : transform.position;
            set => SetDestination(value);
        }

        public Vector3 steeringTarget => m_HasPath && m_Corner < m_Path.m_Corners.Length ? m_Path.m_Corners[m_Corner] : transform.position;

        /// <summary>What is left of the path, from here through the remaining corners.</summary>
        public float remainingDistance
        {
            get
            {
                if (!m_HasPath) return float.PositiveInfinity;
                float d = 0f;
                Vector3 at = transform.position;
                for (int i = m_Corner; i < m_Path.m_Corners.Length; i++)
                {
                    d += Vector3.Distance(at, m_Path.m_Corners[i]);
                    at = m_Path.m_Corners[i];
                }
                return d;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            if (!NavMesh.CalculatePath(transform.position, target, areaMask, m_Path)) return false;
            m_Corner = 1;
            m_HasPath = true;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) return false;
            m_Path.m_Corners = (Vector3[])path.m_Corners.Clone();
            m_Path.status = path.status;
            m_Corner = 1;
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            m_Path.ClearCorners();
            m_HasPath = false;
            velocity = Vector3.zero;
        }

        /// <summary>Moves the agent onto the floor at the position; false when there is no floor there.</summary>
        public bool Warp(Vector3 newPosition)
        {
            NavMeshHit h;
            if (!NavMesh.SamplePosition(newPosition, out h, 1f, areaMask)) return false;
            ResetPath();
            transform.position = h.position + Vector3.up * baseOffset;
            return true;
        }

        public void Move(Vector3 offset)
        {
            Vector3 to = transform.position + offset;
            NavMeshHit h;
            if (NavMesh.SamplePosition(to, out h, 1f, areaMask)) to = h.position + Vector3.up * baseOffset;
            transform.position = to;
        }

        void Update()
        {
            if (!m_HasPath || isStopped || !updatePosition)
            {
                if (isStopped || !m_HasPath) velocity = Vector3.zero;
                return;
            }
            float dt = Time.deltaTime;
            Vector3 start = transform.position;
            Vector3 at = start;
            float budget = speed * dt;
            Vector3[] corners = m_Path.m_Corners;
            while (budget > 0f && m_Corner < corners.Length)
            {
                Vector3 target = corners[m_Corner] + Vector3.up * baseOffset;
                float d = Vector3.Distance(at, target);
                if (d <= budget) { at = target; budget -= d; m_Corner++; }
                else { at = Vector3.MoveTowards(at, target, budget); budget = 0f; }
            }
            transform.position = at;
            velocity = dt > 0f ? (at - start) / dt : Vector3.zero;
            if (remainingDistance <= Mathf.Max(stoppingDistance, 0.01f))
            {
                m_Corner = corners.Length;
                velocity = Vector3.zero;
            }
            Vector3 flat = new Vector3(at.x - start.x, 0f, at.z - start.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
