/*
 * Runs a per-spell guard loop on the server until the time runs out, the server stops, the spell
 * or caster is gone, or the caster dies; then it dismisses the spell and destroys itself. On each
 * interval it strikes the nearest enemy within the guard radius. If there is no enemy and prop
 * smashing is enabled, it strikes the nearest breakable object. At most one strike happens per
 * interval.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Rika, on guard: one guard per spell, and summoning again just extends
    // the time she stays. The guard ends when the time runs out, the spell
    // or the caster is gone, or the caster dies.
    internal class RikaGuard : MonoBehaviour
    {
        /// <summary>
        /// Keyed by spell, so each spell has at most one guard; entries are removed in OnDestroy.
        /// </summary>
        static readonly Dictionary<JJKRikaSpell, RikaGuard> Active =
            new Dictionary<JJKRikaSpell, RikaGuard>();

        JJKRikaSpell spell;
        Pawn caster;
        NetworkIdentity casterId;
        float endsAt, next;
        int strikes;

        public static void Begin(JJKRikaSpell spell, Pawn caster, NetworkIdentity casterId, float duration)
        {
            RikaGuard g;
            if (Active.TryGetValue(spell, out g) && g != null)
            {
                // Re-summoning resets the end time rather than adding to it: with 5 s left and a
                // duration of 20, the guard ends 20 s from now.
                g.endsAt = Time.time + duration;
                return;
            }
            g = new GameObject("MOD_RikaGuard").AddComponent<RikaGuard>();
            g.spell = spell;
            g.caster = caster;
            g.casterId = casterId;
            g.endsAt = Time.time + duration;
            // The first strike comes 1.2 s after the guard starts.
            g.next = Time.time + 1.2f;
            Active[spell] = g;
        }

        void Update()
        {
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead ||
                Time.time > endsAt)
            {
                // SvDismiss is skipped once the server has stopped, but the guard is still
                // destroyed.
                if (spell != null && NetworkServer.active) spell.SvDismiss();
                Plugin.Log.LogInfo($"Rika left after {strikes} strike(s).");
                Destroy(gameObject);
                return;
            }

            if (Time.time < next) return;
            // The interval is at least 0.25 s, whatever the config says.
            next = Time.time + Mathf.Max(0.25f, Cfg.RikaStrikeInterval.Value);

            try
            {
                Vector3 center = caster.transform.position;
                NpcBehaviour target = null;
                float best = float.MaxValue;
                foreach (NpcBehaviour n in Combat.FindEnemies(center, Cfg.RikaGuardRadius.Value))
                {
                    // Squared distance is enough to pick the nearest enemy.
                    float d = (n.CenterPosition - center).sqrMagnitude;
                    if (d < best) { best = d; target = n; }
                }
                if (target != null)
                {
                    spell.SvStrike(target);
                    strikes++;
                    // The return gives enemies priority, so objects are struck only when no enemy
                    // is found.
                    return;
                }
                if (Cfg.RikaSmashesObjects.Value && Cfg.RikaPropDamage.Value > 0)
                {
                    NetworkPhysicsPropDestroy p = Combat.NearestBreakable(
                        center + Vector3.up, Mathf.Max(2f, Cfg.RikaGuardRadius.Value * 0.7f), false);
                    if (p != null) { spell.SvStrikeObject(p); strikes++; }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Rika's strike failed: " + e);
            }
        }

        void OnDestroy()
        {
            RikaGuard g;
            // Removes only its own entry, so a newer guard registered for the same spell is left
            // alone.
            if (spell != null && Active.TryGetValue(spell, out g) && g == this)
                Active.Remove(spell);
        }
    }
}
