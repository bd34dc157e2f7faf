using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Small pieces shared by the fire techniques: finding the floor under
    /// a point and burning what stands in a column over it.
    /// </summary>
    internal static class JogoHelpers
    {
        /// <summary>
        /// Where a point comes to rest on the floor below it: a short cast
        /// down does that. Falls back to the position itself when there is
        /// nothing under it (aiming off into the sky).
        /// </summary>
        public static Vector3 FloorUnder(Vector3 p, Transform ignore)
        {
            Vector3 down = Combat.FloorBelow(p + Vector3.up * 0.5f, ignore, 12f);
            // An exact equality with the probe start means that nothing was found under the point.
            return down == p + Vector3.up * 0.5f ? p : down;
        }

        public static void Burn(NpcBehaviour npc, int damage, NetworkIdentity caster)
        {
            // Dead or absent NPCs and non-positive damage are ignored.
            if (npc == null || npc.IsKilled || damage <= 0) return;
            npc.OnHit(damage, Vector3.up, false, caster);
        }

        /// <summary>
        /// Burns everything in an upright column over a floor point:
        /// creatures, players when friendly fire is on, and props.
        /// </summary>
        public static int BurnColumn(NetworkIdentity caster, Vector3 floor, float radius, float height,
            int npcDamage, int playerDamage, int propDamage)
        {
            int hits = 0;
            // The capsule always has at least 0.2 m radius and 0.3 m height. It starts 0.2 m up so
            // the floor collider itself is excluded.
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, floor + Vector3.up * 0.2f,
                floor + Vector3.up * Mathf.Max(0.3f, height), Mathf.Max(0.2f, radius), Combat.BreakValuables))
            {
                if (v.Npc != null)
                {
                    if (v.Npc.IsKilled) continue;
                    Burn(v.Npc, npcDamage, caster);
                    hits++;
                }
                else if (v.Player != null)
                {
                    // Players are hurt only when friendly fire is enabled and the damage is
                    // positive.
                    if (!Cfg.FriendlyFire.Value || playerDamage <= 0) continue;
                    Combat.HitPlayer(v.Player, playerDamage, 0f, Vector3.up, caster, false);
                    hits++;
                }
                else if (v.Prop != null)
                {
                    if (v.Prop.isDestroyed || propDamage <= 0) continue;
                    Combat.DamageProp(v.Prop, propDamage, Vector3.up * 2f, caster);
                    hits++;
                }
            }
            return hits;
        }
    }
}
