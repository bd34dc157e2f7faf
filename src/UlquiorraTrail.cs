/*
 * Keeps a server-side history of each living player's positions, sampled every Step seconds and
 * keyed by netId. A player whose position has moved less than about 0.71 m since the last stored
 * point gets no new point. Each list keeps at most the configured memory divided by Step points,
 * clamped to 2–90, and the oldest points are dropped first. Of returns a copy, and every list is
 * cleared when a round starts.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A trail of where everyone's been (so sight can look back a while).</summary>
    internal class UlquiorraTrail : MonoBehaviour
    {
        /// <summary>
        /// The single runner; Ensure creates it and OnDestroy clears it.
        /// </summary>
        private static UlquiorraTrail instance;
        private readonly Dictionary<uint, List<Vector3>> paths = new Dictionary<uint, List<Vector3>>();
        private float next = 0f;
        public const float Step = 2f;

        /// <summary>
        /// Does nothing when a runner already exists or the server isn't running; the object
        /// survives scene loads.
        /// </summary>
        public static void Ensure()
        {
            if (instance != null || !Mirror.NetworkServer.active)
            {
                return;
            }
            GameObject go = new GameObject("MOD_UlquiorraTrail");
            UnityEngine.Object.DontDestroyOnLoad(go);
            instance = go.AddComponent<UlquiorraTrail>();
            RoundEvents.Started += instance.Clear;
        }

        /// <summary>
        /// Returns a copy, or an empty list when there is no data, so callers can't change the
        /// stored trail.
        /// </summary>
        public static List<Vector3> Of(Pawn p)
        {
            List<Vector3> list;
            if (instance == null || p == null || !instance.paths.TryGetValue(p.netId, out list))
            {
                return new List<Vector3>();
            }
            return new List<Vector3>(list);
        }

        private void Clear()
        {
            paths.Clear();
        }

        private void Update()
        {
            if (!NetworkServer.active || Time.time < next)
            {
                return;
            }
            next = Time.time + Step;
            // Example: 30 s of memory gives 15 points; 1000 s gives 90.
            int max = Mathf.Clamp(Mathf.RoundToInt(Cfg.UlquiorraSightMemory.Value / Step), 2, 90);
            try
            {
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p.IsDead)
                    {
                        continue;
                    }
                    List<Vector3> list;
                    if (!paths.TryGetValue(p.netId, out list))
                    {
                        paths[p.netId] = list = new List<Vector3>();
                    }
                    Vector3 at = p.transform.position;
                    // The threshold is 0.5 squared, about 0.71 m.
                    if (list.Count > 0 && (list[list.Count - 1] - at).sqrMagnitude < 0.5f)
                    {
                        continue; // they haven't moved — nothing new to remember
                    }
                    list.Add(at);
                    // Drops the oldest points until the list fits, which also trims older lists
                    // after the configured limit shrinks.
                    while (list.Count > max)
                    {
                        list.RemoveAt(0);
                    }
                }
            }
            catch (System.Exception) { }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Clear;
            // Clears the static reference only when it points at this runner.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
