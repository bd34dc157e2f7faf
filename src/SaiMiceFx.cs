/*
 * Animates small mouse models that run along NavMesh routes and shrink away at the end. Scatter
 * and Seek both use one lazily created host component: NewMouse and BuildPath give each mouse a
 * path and a table of cumulative distances, then add it to a shared list. Update moves every mouse
 * by elapsed time times speed, places it with At, and removes it once its End time passes. A mouse
 * with a nonzero NpcId calls SaiRevealFx.Reveal once, when it reaches the end of its path. When
 * the list empties, the host destroys itself and OnDestroy clears the static reference, so the
 * next call builds a fresh host.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace JujutsuWand
{
    // The SAI mouse as a real animal: a small dark shape that follows the
    // NavMesh. Scatter sends mice out at random; Seek sends one to an NPC and
    // reveals it on arrival. Every run is independent. The 3D body is the
    // same SaiMouse.Build used everywhere the mouse is shown.
    internal class SaiMiceFx : MonoBehaviour
    {
        /// <summary>
        /// Times are Time.time seconds. Dist[i] is the arc length from Path[0] to Path[i], so
        /// Dist[0] is 0 and the last entry equals Total unless Total was raised to its 0.1 floor.
        /// </summary>
        class Mouse
        {
            public Transform T;
            public float Total;
            public readonly List<Vector3> Path = new List<Vector3>();
            public readonly List<float> Dist = new List<float>();
            public float Start;
            public float Speed;
            public float End;
            /// <summary>
            /// Zero means no reveal on arrival; Scatter never sets it.
            /// </summary>
            public uint NpcId;
            public float Reveal;
            /// <summary>
            /// Random offset so that mice do not hop in step.
            /// </summary>
            public float Phase;
            /// <summary>
            /// Guards the reveal so it fires only once per mouse.
            /// </summary>
            public bool Arrived;
        }

        static SaiMiceFx instance;
        readonly List<Mouse> mice = new List<Mouse>();
        readonly NavMeshPath scratch = new NavMeshPath(); // CalculatePath path — no per-call garbage

        static SaiMiceFx Instance
        {
            get
            {
                // Unity's == on the destroyed object — not reference ==: a cast landing during
                // scene teardown must get a live instance, not its own corpse.
                if (instance == null)
                    instance = new GameObject("MOD_SaiMice").AddComponent<SaiMiceFx>();
                return instance;
            }
        }

        // Position and heading at arc length s along the path.
        static Vector3 At(Mouse m, float s, out Vector3 dir)
        {
            s = Mathf.Clamp(s, 0f, m.Total);
            int i = 1;
            while (i < m.Dist.Count - 1 && m.Dist[i] < s) i++;
            // Keeps a zero-length segment (duplicate corners) from dividing by zero.
            float seg = Mathf.Max(0.0001f, m.Dist[i] - m.Dist[i - 1]);
            dir = m.Path[i] - m.Path[i - 1];
            dir.y = 0f;
            // A vertical or degenerate segment leaves no flat heading, so forward is used to keep
            // LookRotation valid.
            dir = dir.sqrMagnitude > 0.000001f ? dir.normalized : Vector3.forward;
            return Vector3.Lerp(m.Path[i - 1], m.Path[i], (s - m.Dist[i - 1]) / seg);
        }

        public static void Scatter(Vector3 center, int count, int seed, float yaw)
        {
            SaiMiceFx fx = Instance;
            System.Random rng = new System.Random(seed);
            Vector3 floor = Combat.FloorBelow(center);
            for (int i = 0; i < count; i++)
            {
                float a = (float)(rng.NextDouble() * Math.PI * 2.0);
                // Wanted run length is 8 to 30 units.
                float want = 8f + (float)rng.NextDouble() * 22f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 to = floor + dir * 3f;
                // Up to three NavMesh probes, each at half the last distance (e.g. 30, 15, 7.5).
                // If none lands within 3 units, the fallback point 3 units out is kept.
                for (int t = 0; t < 3; t++)
                {
                    NavMeshHit h;
                    if (NavMesh.SamplePosition(floor + dir * want, out h, 3f, NavMesh.AllAreas))
                    { to = h.position; break; }
                    want *= 0.5f;
                }
                // Each mouse starts 0.5 s after the call plus 0.02 s per index, at a speed of 7 to
                // 11.
                Mouse m = fx.NewMouse(floor, to, Time.time + 0.5f + i * 0.02f, 7f + (float)rng.NextDouble() * 4f);
                // The run lasts at most 4.5 s plus a 0.4 s fade, so a long route ends mid-run;
                // e.g. Total 50 at speed 10 needs 5 s but is cut to 4.5.
                m.End = m.Start + Mathf.Min(m.Total / m.Speed, 4.5f) + 0.4f;
            }
        }

        public static void Seek(uint npcId, Vector3 from, Vector3 to, float delay, float reveal)
        {
            SaiMiceFx fx = Instance;
            Vector3 floor = Combat.FloorBelow(from + Vector3.up * 0.5f);
            // Running time is the delay less the 0.5 s start lag, with a floor of 0.1 s.
            float runFor = Mathf.Max(0.1f, delay - 0.5f);
            Mouse m = fx.NewMouse(floor, to, Time.time + 0.5f, 9f);
            // Chosen so arrival lands at the delay; e.g. Total 12 and delay 2.5 give runFor 2 and
            // speed 6. The 3 to 40 clamp can move the arrival away from the delay.
            m.Speed = Mathf.Clamp(m.Total / runFor, 3f, 40f);
            m.NpcId = npcId;
            m.Reveal = reveal;
            m.End = m.Start + m.Total / m.Speed + 0.6f;
        }

        Mouse NewMouse(Vector3 from, Vector3 to, float start, float speed)
        {
            Mouse m = new Mouse { Start = start, Speed = speed, Phase = UnityEngine.Random.value * 10f };
            BuildPath(m, from, to);
            // Parented to the host, so destroying the host also removes any remaining mice.
            m.T = SaiMouse.Build(transform, UnityEngine.Random.Range(0.9f, 1.25f));
            m.T.position = from;
            // Stays hidden until Update reaches Start.
            m.T.gameObject.SetActive(false);
            mice.Add(m);
            return m;
        }

        // A real NavMesh path, so the mouse runs the route where a body
        // could stand; a straight line when no path is found.
        void BuildPath(Mouse m, Vector3 from, Vector3 to)
        {
            m.Path.Clear();
            try
            {
                NavMeshHit a, b;
                // Ends snap to the NavMesh within 3 and 4 units. Partial paths are accepted; only
                // invalid paths are rejected.
                if (NavMesh.SamplePosition(from, out a, 3f, NavMesh.AllAreas)
                    && NavMesh.SamplePosition(to, out b, 4f, NavMesh.AllAreas)
                    && NavMesh.CalculatePath(a.position, b.position, NavMesh.AllAreas, scratch)
                    && scratch.status != NavMeshPathStatus.PathInvalid && scratch.corners != null && scratch.corners.Length > 1)
                    m.Path.AddRange(scratch.corners);
            }
            catch (Exception) { m.Path.Clear(); }
            // Straight-line fallback from the raw start to the floor under the destination.
            if (m.Path.Count < 2)
            {
                m.Path.Add(from);
                m.Path.Add(Combat.FloorBelow(to + Vector3.up * 0.5f, null, 4f));
            }
            m.Dist.Clear();
            m.Dist.Add(0f);
            for (int i = 1; i < m.Path.Count; i++)
                m.Dist.Add(m.Dist[i - 1] + Vector3.Distance(m.Path[i - 1], m.Path[i]));
            // The 0.1 floor keeps the divisions by Total and Speed finite.
            m.Total = Mathf.Max(0.1f, m.Dist[m.Dist.Count - 1]);
        }

        void Update()
        {
            float now = Time.time;
            // Iterates backwards so RemoveAt does not skip the next mouse.
            for (int k = mice.Count - 1; k >= 0; k--)
            {
                Mouse m = mice[k];
                // Also drops mice whose model was destroyed elsewhere.
                if (m.T == null || now >= m.End)
                {
                    if (m.T != null) Destroy(m.T.gameObject);
                    mice.RemoveAt(k);
                    continue;
                }
                if (now < m.Start) continue;
                if (!m.T.gameObject.activeSelf) m.T.gameObject.SetActive(true);
                // At clamps the distance, so after arriving the mouse holds still at the path end
                // until End.
                float dist = (now - m.Start) * m.Speed;
                Vector3 dir;
                Vector3 pos = At(m, dist, out dir);
                // Absolute sine gives a hop of 0 to 0.025 units.
                float hop = Mathf.Abs(Mathf.Sin((now + m.Phase) * 28f)) * 0.025f;
                m.T.position = pos + Vector3.up * (0.01f + hop);
                m.T.rotation = Quaternion.LookRotation(dir);
                float left = m.End - now;
                // Shrinks linearly over the last 0.35 s; e.g. 0.175 s left gives a scale of 0.5.
                m.T.localScale = Vector3.one * Mathf.Clamp01(left / 0.35f);
                if (!m.Arrived && dist >= m.Total)
                {
                    m.Arrived = true;
                    if (m.NpcId != 0) SaiRevealFx.Reveal(m.NpcId, m.Reveal);
                }
            }
            if (mice.Count == 0) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Clears the static only if it still points here.
            if (instance == this) instance = null;
        }
    }
}
