using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Freezes an NPC's animation in place while any freeze claim on it is
    /// still running.
    /// </summary>
    internal class YamatoFreeze : MonoBehaviour
    {
        static YamatoFreeze instance;

        /// <summary>
        /// Expiry times, one claim per freeze that landed on the same target;
        /// the target stays frozen until the last one lets go.
        /// </summary>
        static readonly Dictionary<NpcBehaviour, Dictionary<int, float>> Frozen =
            new Dictionary<NpcBehaviour, Dictionary<int, float>>();

        /// <summary>
        /// Keys start at 1, so 0 is free to mean "no claim" and Remove ignores it.
        /// </summary>
        static int nextKey;

        public static int Add(NpcBehaviour npc, float seconds)
        {
            if (npc == null)
            {
                return 0;
            }

            if (instance == null)
            {
                instance = new GameObject("MOD_YamatoFreeze")
                    .AddComponent<YamatoFreeze>();
                DontDestroyOnLoad(instance.gameObject);
            }

            if (!Frozen.TryGetValue(npc, out var claims))
            {
                claims = new Dictionary<int, float>();
                Frozen[npc] = claims;
            }

            var key = ++nextKey;
            // A zero or negative duration freezes until Remove is called for this key.
            claims[key] = seconds > 0f
                ? Time.time + seconds
                : float.PositiveInfinity;
            // Frozen right away rather than waiting for LateUpdate.
            Set(npc, 0f);
            return key;
        }

        /// <summary>
        /// A freeze ending while another still holds the target must not
        /// release it — the claims are keyed, and the target only moves again
        /// once none are left.
        /// </summary>
        public static void Remove(NpcBehaviour npc, int key)
        {
            if (npc == null || key == 0 || !Frozen.TryGetValue(npc, out var claims))
            {
                return;
            }

            claims.Remove(key);
            if (claims.Count > 0)
            {
                return;
            }

            Frozen.Remove(npc);
            Set(npc, 1f);
        }

        static void Set(NpcBehaviour npc, float speed)
        {
            try
            {
                if (npc == null || npc.Animator == null)
                {
                    return;
                }

                // The speed goes through the shared channel under this
                // effect's own key.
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

        void LateUpdate()
        {
            if (Frozen.Count == 0)
            {
                return;
            }

            scratch.Clear();
            // Copies the keys first because entries are removed while walking them.
            scratch.AddRange(Frozen.Keys);
            var now = Time.time;
            foreach (var npc in scratch)
            {
                if (npc == null)
                {
                    // A destroyed NPC is still found by the dictionary because Unity's null check
                    // only looks dead, so the entry is dropped without touching its animator.
                    Frozen.Remove(npc);
                    continue;
                }

                var claims = Frozen[npc];
                expired.Clear();
                foreach (var e in claims)
                {
                    if (now >= e.Value)
                    {
                        expired.Add(e.Key);
                    }
                }
                foreach (var k in expired)
                {
                    claims.Remove(k);
                }

                // A killed NPC is let go even with claims still running.
                if (claims.Count == 0 || npc.IsKilled)
                {
                    Frozen.Remove(npc);
                    Set(npc, 1f);
                }
                else
                {
                    // Reapplied every frame so the freeze holds if something else resets the
                    // speed.
                    Set(npc, 0f);
                }
            }
        }

        readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();
        readonly List<int> expired = new List<int>();
    }
}
