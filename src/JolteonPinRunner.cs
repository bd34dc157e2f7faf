/*
 * Runs a server-side burst of needles from one cast, spaced in time and each aimed and resolved on
 * its own. Init sets the count, the spacing and the first firing time. Update then fires every
 * needle that is due and stops the runner when the count runs out, when the caster dies or when
 * the server or spell is gone. Each needle rolls a random spread, takes the first monster, player
 * or breakable prop along the ray, and reports start, end and hit flag back through the spell.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The server's needle barrage. It fires one needle per tick, every gap seconds, until the count runs out.
    /// Each needle is aimed, resolved and reported through the spell.
    /// </summary>
    internal class JolteonPinRunner : MonoBehaviour
    {
        private JolteonPinSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private int left;
        private float gap;
        /// <summary>
        /// Time of the next due needle; Update advances it by gap after each shot.
        /// </summary>
        private float next;

        public void Init(JolteonPinSpell spell, Pawn caster, NetworkIdentity casterId, int count, float gap)
        {
            this.spell = spell; this.caster = caster; this.casterId = casterId; left = count; this.gap = gap;
            // Starting at the current time makes the first needle due on the very first Update.
            next = Time.time;
            // A round starting or ending tears the barrage down, so needles never carry over
            // between rounds.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check skips Destroy when this component is already gone.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || spell == null)
            {
                Destroy(gameObject);
                return;
            }
            // This is a loop, not an if, so a long frame fires every needle that fell due in it.
            // Adding gap to next, rather than to Time.time, keeps the spacing even. With gap 0.1
            // and a 0.25 s frame, two needles fire at once.
            while (left > 0 && Time.time >= next)
            {
                left--;
                next += gap;
                // The count is taken before Fire, so a needle that throws is still used up and the
                // barrage goes on.
                try { Fire(); }
                catch (Exception e) { Plugin.Log.LogWarning("Pin Missile needle failed: " + e.Message); }
            }
            if (left <= 0) Destroy(gameObject);
        }

        private void Fire()
        {
            Vector3 start; Vector3 dir;
            PokeAim.Get(caster, out start, out dir);
            float cone = Mathf.Clamp(Cfg.JolteonPinSpread.Value, 0f, 30f);
            // Pitch and yaw each get their own random offset in [-cone, cone] degrees. A spread of
            // 5 tilts the ray by up to 5° on each axis.
            dir = Quaternion.Euler(UnityEngine.Random.Range(-cone, cone), UnityEngine.Random.Range(-cone, cone), 0f) * dir;
            float range = Mathf.Clamp(Cfg.JolteonPinRange.Value, 3f, 80f);

            Combat.TargetHit hit = Combat.CastForTarget(casterId, spell.netIdentity, start, dir, range, 0.25f);
            bool did = false;
            if (hit.Npc != null)
            {
                hit.Npc.CollisionHitThisFrame = false;
                Combat.HitNpc(hit.Npc, Mathf.Max(0, Cfg.JolteonPinEnemyDamage.Value), dir, 4f, casterId);
                did = true;
            }
            else if (hit.Player != null)
            {
                // With friendly fire off, a player still stops the needle and counts as struck,
                // but takes no damage.
                if (Cfg.FriendlyFire.Value)
                    Combat.HitPlayer(hit.Player, Mathf.Max(0, Cfg.JolteonPinPlayerDamage.Value), 2f, dir, casterId, false);
                did = true;
            }
            else if (hit.Obstacle != null)
            {
                NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (prop != null && !prop.isDestroyed && Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    Combat.DamageProp(prop, Mathf.Max(0, Cfg.JolteonPinPropDamage.Value), dir * 4f, casterId);
                    did = true;
                }
            }
            // Misses are reported too, so clients draw every needle; did tells them whether it
            // landed.
            spell.SvNeedle(start, hit.Point, did);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
