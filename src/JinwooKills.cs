/*
 * A server-only singleton polls every 0.5 s over all NPCs that aren't friendly or
 * player-controlled. The first time an NPC is seen alive, its kind and clamped height are cached,
 * and its position is refreshed on each poll. When a tracked NPC is seen killed, or is destroyed
 * or no longer found, its record is stamped with the death time. That record is then stored as the
 * latest death for every player within the configured radius, and LastNear reads it. Both tables
 * are cleared when a round starts.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class JinwooKills : MonoBehaviour
    {
        public class Info
        {
            public string Kind;
            public float Height;
            public Vector3 Pos;
            public float Time;
        }

        static JinwooKills instance;

        readonly Dictionary<NpcBehaviour, Info> alive = new Dictionary<NpcBehaviour, Info>();
        /// <summary>
        /// The latest record per player; a newer death nearby overwrites it, and one Info object
        /// may be shared by several players.
        /// </summary>
        readonly Dictionary<Pawn, Info> last = new Dictionary<Pawn, Info>();

        float next;

        public static void Ensure()
        {
            // Creates the object once, and only on the server, so Reset is subscribed only once;
            // DontDestroyOnLoad keeps it across scene loads.
            if (instance != null || !NetworkServer.active) return;
            instance = new GameObject("MOD_JinwooKills").AddComponent<JinwooKills>();
            UnityEngine.Object.DontDestroyOnLoad(instance.gameObject);
            RoundEvents.Started += Reset;
        }

        static void Reset()
        {
            if (instance == null) return;
            instance.alive.Clear();
            instance.last.Clear();
        }

        public static Info LastNear(Pawn p)
        {
            Info i;
            // Doesn't filter by age; callers get Info.Time to judge how recent the death was.
            if (instance == null || p == null || !instance.last.TryGetValue(p, out i)) return null;
            return i;
        }

        void Update()
        {
            if (!NetworkServer.active || Time.time < next) return;
            next = Time.time + 0.5f;

            try
            {
                var current = new HashSet<NpcBehaviour>();
                foreach (NpcBehaviour n in UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
                {
                    if (n == null || Combat.IsFriendlyNpc(n) || Combat.IsPlayerControlled(n)) continue;
                    current.Add(n);
                    if (!n.IsKilled)
                    {
                        Info info;
                        if (!alive.TryGetValue(n, out info))
                        {
                            info = new Info
                            {
                                Kind = JinwooKit.KindOf(n),
                                Height = Mathf.Clamp(Transmute.BoundsOf(n.gameObject).size.y, 0.8f, 2.6f),
                            };
                            alive[n] = info;
                        }
                        // Updated only while alive, so a death reports the last living position
                        // seen.
                        info.Pos = n.transform.position;
                    }
                    else
                    {
                        Info info;
                        // Only NPCs seen alive before report a death, and removing them prevents a
                        // second report; one already dead when first found is never reported.
                        if (alive.TryGetValue(n, out info))
                        {
                            alive.Remove(n);
                            Died(info);
                        }
                    }
                }
                // Collected first because the dictionary can't be changed while it is being
                // enumerated; this catches destroyed NPCs and ones no longer found.
                var gone = new List<NpcBehaviour>();
                foreach (var pair in alive)
                    if (pair.Key == null || !current.Contains(pair.Key)) gone.Add(pair.Key);
                foreach (NpcBehaviour n in gone)
                {
                    Info info = alive[n];
                    alive.Remove(n);
                    Died(info);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Arise: couldn't check for fallen monsters (" + e.Message + ").");
            }
        }

        void Died(Info info)
        {
            if (info == null) return;
            info.Time = Time.time;
            // Search radius is clamped to 1–200.
            float r = Mathf.Clamp(Cfg.JinwooAriseKillRadius.Value, 1f, 200f);
            foreach (Pawn p in JinwooKit.PlayersNear(info.Pos, r))
                last[p] = info;
        }
    }
}
