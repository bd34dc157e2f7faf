/*
 * Pauses NPC animations by setting their animator speed to zero through AnimSpeed under one tag,
 * for as long as any hold on the NPC lasts. Add returns an integer key per hold and stores a
 * deadline or infinity. Remove drops one key and restores the speed when none remain. A persistent
 * component, created by the first Add, checks deadlines in LateUpdate and releases destroyed or
 * killed NPCs. It also reapplies zero speed every frame for those still held.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Holds NPC animators still while any freeze on them is live.
    internal class YamatoFreeze : MonoBehaviour
    {
        // Every caller holds its own key, so two freezes at once cannot free the
        // NPC early. The timed ones carry their deadline and thaw by themselves; the
        // untimed ones end when they are removed.
        private static YamatoFreeze instance;
        /// <summary>
        /// Incremented before use, so keys start at 1 and 0 can mean no hold.
        /// </summary>
        private static int nextKey;
        /// <summary>
        /// Per NPC, each hold key maps to its deadline in Time.time seconds.
        /// </summary>
        private static readonly Dictionary<NpcBehaviour, Dictionary<int, float>> Frozen =
            new Dictionary<NpcBehaviour, Dictionary<int, float>>();
        /// <summary>
        /// Reused lists, so LateUpdate can remove entries after iterating without allocating.
        /// </summary>
        private readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();
        private readonly List<int> expired = new List<int>();

        public static int Add(NpcBehaviour npc, float seconds)
        {
            if (npc == null)
            {
                // A null NPC yields key 0, which Remove ignores.
                return 0;
            }
            if (instance == null)
            {
                instance = new GameObject("MOD_YamatoFreeze").AddComponent<YamatoFreeze>();
                DontDestroyOnLoad(instance.gameObject);
            }
            if (!Frozen.TryGetValue(npc, out Dictionary<int, float> held))
            {
                held = new Dictionary<int, float>();
                Frozen[npc] = held;
            }
            int key = ++nextKey;
            // Zero or negative seconds make an untimed hold that only Remove ends.
            held[key] = seconds > 0f ? Time.time + seconds : float.PositiveInfinity;
            Set(npc, 0f);
            return key;
        }

        public static void Remove(NpcBehaviour npc, int key)
        {
            if (npc == null || key == 0 || !Frozen.TryGetValue(npc, out Dictionary<int, float> held))
            {
                return;
            }
            held.Remove(key);
            // Other live holds keep the NPC frozen.
            if (held.Count > 0)
            {
                return;
            }
            Frozen.Remove(npc);
            Set(npc, 1f);
        }

        // The animator speed, and only that.
        private static void Set(NpcBehaviour npc, float speed)
        {
            // Exceptions from the animator calls are swallowed.
            try
            {
                if (npc == null || npc.Animator == null)
                {
                    return;
                }
                // A speed of about 1 clears the tag rather than setting it.
                if (speed >= 0.999f)
                {
                    AnimSpeed.Clear(npc.Animator, "YamatoFreeze");
                }
                else
                {
                    AnimSpeed.Set(npc.Animator, "YamatoFreeze", speed);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void LateUpdate()
        {
            if (Frozen.Count == 0)
            {
                return;
            }
            // Keys are copied first because entries are removed during the loop.
            scratch.Clear();
            scratch.AddRange(Frozen.Keys);
            float now = Time.time;
            foreach (NpcBehaviour npc in scratch)
            {
                // A destroyed NPC compares equal to null and is dropped without touching its
                // animator.
                if (npc == null)
                {
                    Frozen.Remove(npc);
                    continue;
                }
                Dictionary<int, float> held = Frozen[npc];
                expired.Clear();
                foreach (KeyValuePair<int, float> entry in held)
                {
                    if (now >= entry.Value)
                    {
                        expired.Add(entry.Key);
                    }
                }
                foreach (int key in expired)
                {
                    held.Remove(key);
                }
                // Killed NPCs are released even if holds remain.
                if (held.Count == 0 || npc.IsKilled)
                {
                    Frozen.Remove(npc);
                    Set(npc, 1f);
                    continue;
                }
                Set(npc, 0f);
            }
        }
    }
}
