using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// A blast with no spell of its own behind it: hits enemies, other players when
    /// friendly fire is on, breakable props and loose bodies within the radius.
    /// </summary>
    internal static class DeidaraHugeBlast
    {
        public static int Hit(NetworkIdentity caster, Pawn casterPawn, Vector3 center, float radius,
                              int npcDamage, int playerDamage, int propDamage, float force)
        {
            int hits = 0;
            // Squared radius, so each distance check avoids a root.
            float r2 = radius * radius;

            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                Vector3 away = Away(npc.CenterPosition, center);
                Combat.HitNpc(npc, npcDamage, away, force, caster);
                hits++;
            }

            // Players are hit only with friendly fire on and positive damage; the caster is always
            // skipped.
            if (Cfg.FriendlyFire.Value && playerDamage > 0)
            {
                foreach (Pawn pawn in ShadowHelpers.Players())
                {
                    if (pawn == null || pawn == casterPawn || pawn.IsDead || pawn.Hurtbox == null)
                        continue;
                    if ((pawn.transform.position - center).sqrMagnitude > r2)
                        continue;

                    // Popped back and up, so a man in the blast is rocked rather
                    // than just docked.
                    Vector3 away = Away(pawn.transform.position + Vector3.up, center);
                    Combat.HitPlayer(pawn.Hurtbox, playerDamage, force, away, caster, true);
                    hits++;
                }
            }

            if (propDamage > 0)
            {
                // Every breakable prop in reach, found by type.
                foreach (NetworkPhysicsPropDestroy prop in
                         UnityEngine.Object.FindObjectsByType<NetworkPhysicsPropDestroy>(UnityEngine.FindObjectsSortMode.None))
                {
                    if (prop == null || (prop.transform.position - center).sqrMagnitude > r2) continue;
                    if (!Combat.IsBreakable(prop, Combat.BreakValuables)) continue;
                    Combat.DamageProp(prop, propDamage, Away(prop.transform.position, center) * force * 0.5f, caster);
                    hits++;
                }
            }

            foreach (Combat.Victim v in Combat.GatherSphere(caster, center,
                         Mathf.Min(radius, 12f), Combat.BreakValuables))
            {
                // Kinematic bodies ignore forces, so they are skipped.
                if (v.Body == null || v.Body.isKinematic) continue;
                v.Body.AddForce(Away(v.Body.worldCenterOfMass, center)
                                * GameManager.GetMassClampedForce(force * 0.5f, v.Body.mass), ForceMode.Impulse);
            }

            return hits;
        }

        /// <summary>Outward and up, so even something sitting on its far side is lofted
        /// rather than skidded.</summary>
        private static Vector3 Away(Vector3 p, Vector3 center)
        {
            Vector3 flat = p - center;
            flat.y = 0f;
            // Something at the centre gets pushed along world forward, so the direction is never
            // zero.
            if (flat.sqrMagnitude < 0.01f) flat = Vector3.forward;
            // With the half-unit of lift added, the result points about 27 degrees above the flat.
            return (flat.normalized + Vector3.up * 0.5f).normalized;
        }
    }

    /// <summary>
    /// Whether the pawn is already in another guise: polymorphed, or standing in for
    /// a live copy.
    /// </summary>
    internal static class DeidaraHiding
    {
        private static System.Reflection.FieldInfo copyRunners;
        private static bool looked;

        public static bool OthersHide(Pawn pawn)
        {
            if (pawn == null) return false;
            try
            {
                if (pawn.IsPolymorphed)
                    return true;

                // A pawn with a live copy in CopyRunner's private table counts as hidden.
                if (!looked)
                {
                    looked = true;
                    copyRunners = typeof(CopyRunner).GetField("Active",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                }
                if (copyRunners != null
                    && copyRunners.GetValue(null) is System.Collections.IDictionary runners
                    && runners.Contains(pawn))
                {
                    // A destroyed copy still in the table doesn't count.
                    return runners[pawn] is UnityEngine.Object o && o != null;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
