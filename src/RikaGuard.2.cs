/*
 * Keeps a guard loop alive on the server for each Rika spell. Begin creates or renews one runner
 * per spell. Each interval the runner finds the monster nearest the caster and asks the spell to
 * strike it; when no monster is near and prop smashing is enabled, it strikes the nearest
 * breakable instead. When the guard ends for any reason, it asks the spell to dismiss itself, logs
 * its strike count and destroys itself.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Rika stand guard, server side. Strikes the nearest monster around the caster at a
    /// fixed interval while the stand is out, using the spell's strike helpers.
    /// </summary>
    internal class RikaGuard : MonoBehaviour
    {
        /// <summary>
        /// Keyed by spell instance; OnDestroy removes an entry only if it still points at that
        /// guard.
        /// </summary>
        private static readonly Dictionary<JJKRikaSpell, RikaGuard> Active = new Dictionary<JJKRikaSpell, RikaGuard>();

        private JJKRikaSpell spell;
        private YAPYAP.Pawn caster;
        private NetworkIdentity casterId;
        private float endsAt;
        private float next;
        private int strikes;

        public static void Begin(JJKRikaSpell spell, YAPYAP.Pawn caster, NetworkIdentity casterId, float duration)
        {
            RikaGuard running;
            if (Active.TryGetValue(spell, out running) && running != null)
            {
                // A renewal replaces the end time with now plus the new duration, which can
                // shorten a longer remaining guard.
                running.endsAt = Time.time + duration;
                return;
            }
            RikaGuard guard = new GameObject("MOD_RikaGuard").AddComponent<RikaGuard>();
            guard.spell = spell;
            guard.caster = caster;
            guard.casterId = casterId;
            guard.endsAt = Time.time + duration;
            // The first strike waits 1.2 s.
            guard.next = Time.time + 1.2f;
            Active[spell] = guard;
        }

        private void Update()
        {
            // The guard ends only once time is strictly past endsAt. SvDismiss is called only
            // while the server is active and the spell still exists.
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead || Time.time > endsAt)
            {
                if (spell != null && NetworkServer.active)
                {
                    spell.SvDismiss();
                }
                Plugin.Log.LogInfo("Rika left after " + strikes + " strike(s).");
                Object.Destroy(gameObject);
                return;
            }
            if (Time.time < next)
            {
                return;
            }
            // The interval is read each strike with a 0.25 s floor; it is set before the strike,
            // so a failure still waits.
            next = Time.time + Mathf.Max(0.25f, Cfg.RikaStrikeInterval.Value);
            try
            {
                Vector3 at = caster.transform.position;
                NpcBehaviour nearest = null;
                float best = float.MaxValue;
                foreach (NpcBehaviour npc in Combat.FindEnemies(at, Cfg.RikaGuardRadius.Value))
                {
                    // Squared distances rank the same as real ones and skip the square root.
                    float d = (npc.CenterPosition - at).sqrMagnitude;
                    if (d < best)
                    {
                        best = d;
                        nearest = npc;
                    }
                }
                if (nearest != null)
                {
                    spell.SvStrike(nearest);
                    strikes++;
                }
                else if (Cfg.RikaSmashesObjects.Value && Cfg.RikaPropDamage.Value > 0)
                {
                    // No monster near: the stand strikes a breakable nearby instead (once per strike).
                    NetworkPhysicsPropDestroy prop = Combat.NearestBreakable(at + Vector3.up, Mathf.Max(2f, Cfg.RikaGuardRadius.Value * 0.7f), false);
                    // The breakable search starts 1 m above the caster with a radius of at least 2
                    // m; a 5 m guard radius gives 3.5 m. A strike on a prop also counts toward
                    // strikes.
                    if (prop != null)
                    {
                        spell.SvStrikeObject(prop);
                        strikes++;
                    }
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Rika's strike failed: " + e);
            }
        }

        private void OnDestroy()
        {
            RikaGuard ours;
            if (spell != null && Active.TryGetValue(spell, out ours) && ours == this)
            {
                Active.Remove(spell);
            }
        }
    }
}
