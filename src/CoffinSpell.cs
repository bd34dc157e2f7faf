/*
 * Runs a timed fireball domain around the caster. On the server, activation clamps the configured
 * duration and radius, spawns a standalone runner object and broadcasts the dome effect. While the
 * domain is open, the runner launches fireballs on a fixed beat and queues each landing point with
 * its arrival time. When that time passes, it applies an area blast at the point. Each launch
 * calls back into SvLaunch so clients draw the flight. The runner destroys itself once the domain
 * has closed and no fireball is still in flight.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Coffin of the Iron Mountain: a dome pouring fireballs - each flies down at its target,
    /// then bursts in a fiery blast once its travel time is over.
    /// </summary>
    public class JJKCoffinSpell : Spell
    {
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // Duration is held to 1–60 seconds and radius to at least 2, so a configured 0.5 s
                // duration becomes 1 s.
                float seconds = Mathf.Clamp(Cfg.CoffinDuration.Value, 1f, 60f);
                float radius = Mathf.Max(2f, Cfg.CoffinRadius.Value);

                // The runner sits on its own parentless GameObject, so its Update ticks apart from
                // the spell object.
                GameObject runnerObject = new GameObject("MOD_CoffinRunner");
                runnerObject.AddComponent<CoffinRunner>().Init(this, casterPawn, NetworkcasterIdentity, radius, seconds);

                // Radius and duration ride in x and y of the quaternion, and the dome branch of
                // the rpc handler reads them back from rotation.x and rotation.y.
                RpcPlayEffect(Fx.IronMountainDome, casterPawn.transform.position, new Quaternion(radius, seconds, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Coffin of the Iron Mountain failed: " + e);
            }
        }

        /// <summary>Server: start one fireball's flight (the rpc carries it).</summary>
        public void SvLaunch(Vector3 from, Vector3 to, float travel)
        {
            // The quaternion here only carries data, not a rotation: the start point goes in xyz
            // and the travel time in w, while the target travels as the position.
            RpcPlayEffect(Fx.FireballLaunch, to, new Quaternion(from.x, from.y, from.z, travel));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.IronMountainDome)
            {
                Transform caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                Fx.DomainDome(DomainStyle.IronMountain, position, caster, rotation.x, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default, position);
                return;
            }
            if (effectType == Fx.FireballLaunch)
            {
                // The start point is packed in xyz of the quaternion, the travel time in w.
                Fx.Meteor(new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w, Cfg.CoffinExplosionRadius.Value);
                return;
            }
            // Effect types not handled above fall through to the base spell's handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Drives one Coffin of the Iron Mountain: fireballs on beat until it closes, landing after travel time.</summary>
    internal class CoffinRunner : MonoBehaviour
    {
        /// <summary>
        /// One fireball in flight: where it bursts, and the Time.time at which the server applies
        /// its blast.
        /// </summary>
        private struct Pending
        {
            public Vector3 Point;
            public float At;
        }

        private JJKCoffinSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float radius;
        private float endsAt;
        private float nextLaunch;
        private int launched;
        private int hits;
        private readonly List<Pending> pending = new List<Pending>();

        public void Init(JJKCoffinSpell spell, Pawn caster, NetworkIdentity casterId, float radius, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            this.radius = radius;
            this.endsAt = Time.time + duration;
            // The first fireball waits 0.4 s after the cast.
            this.nextLaunch = Time.time + 0.4f;
        }

        private void Update()
        {
            // Only the server deals damage, so any other instance of the runner removes itself at
            // once.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            // New fireballs stop when the dome collapses; the ones already in flight still land.
            bool domainOpen = spell != null && caster != null && !caster.IsDead && Time.time <= endsAt;

            try
            {
                if (domainOpen)
                {
                    // Rate is clamped to 0.2–20 per second, so a configured 5 per second gives a
                    // 0.2 s interval.
                    float interval = 1f / Mathf.Clamp(Cfg.CoffinFireballsPerSecond.Value, 0.2f, 20f);
                    int guard = 0;
                    // Launches every beat missed since the last frame, at most 6 per frame.
                    // nextLaunch steps by whole intervals, so beats past the cap are still owed on
                    // later frames.
                    while (Time.time >= nextLaunch && guard++ < 6)
                    {
                        nextLaunch += interval;
                        Launch();
                    }
                }

                // Iterates backwards so RemoveAt(i) does not shift entries not yet visited.
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    if (Time.time < pending[i].At)
                    {
                        continue;
                    }
                    // The blast radius is floored at 0.5. hits sums what BlastArea returns, for
                    // the closing log line.
                    hits += Combat.BlastArea(casterId, pending[i].Point,
                        Mathf.Max(0.5f, Cfg.CoffinExplosionRadius.Value),
                        Cfg.CoffinEnemyDamage.Value, Cfg.CoffinPlayerDamage.Value, Cfg.CoffinPropDamage.Value,
                        12f, 0.5f);
                    pending.RemoveAt(i);
                }
            }
            catch (Exception e)
            {
                // A failure ends the whole domain, and fireballs still pending never burst.
                Plugin.Log.LogError("Coffin of the Iron Mountain fireball failed: " + e);
                Destroy(gameObject);
                return;
            }

            // Closes only when no new launches are allowed and every queued fireball has burst.
            if (!domainOpen && pending.Count == 0)
            {
                Plugin.Log.LogInfo("Coffin of the Iron Mountain ended: " + launched + " fireballs, " + hits + " hit(s).");
                Destroy(gameObject);
            }
        }

        private void Launch()
        {
            // Targets centre on the caster's current position, so the fireball area follows the
            // caster as they move.
            Vector3 center = caster.transform.position;
            // With onGround true, a random target is dropped to the ground below it. The
            // monster-aim chance is clamped to 0–1.
            Vector3 point = DomainHelpers.PickPoint(center, radius,
                Mathf.Clamp01(Cfg.CoffinAimAtMonsters.Value), true);

            // Fire comes down from above the target, stopping short of any roof in the way.
            Vector2 lean = UnityEngine.Random.insideUnitCircle * 4f;
            // The start is up to 4 m off to the side and 9–13 m above the target.
            Vector3 start = point + new Vector3(lean.x, UnityEngine.Random.Range(9f, 13f), lean.y);

            RaycastHit roofHit;
            Vector3 dome = start - point;
            // Casts from the target toward the start over their full distance, on all layers and
            // ignoring triggers. Starting 0.5 m up keeps the target's own floor from counting as
            // the roof.
            if (Physics.Raycast(point + Vector3.up * 0.5f, dome.normalized, out roofHit,
                Vector3.Distance(point, start), ~0, QueryTriggerInteraction.Ignore))
            {
                // Puts the start 92% of the way from the target to the roof hit, just under the
                // ceiling.
                start = Vector3.Lerp(point, roofHit.point, 0.92f);
            }

            // Travel time is distance over 22, floored at 0.2 s, so an 11 m drop takes 0.5 s.
            float travel = Mathf.Max(0.2f, Vector3.Distance(start, point) / 22f);
            // The same travel time goes to clients, so the blast lands when the drawn fireball
            // arrives. The burst point is 0.3 m above the target.
            pending.Add(new Pending { Point = point + Vector3.up * 0.3f, At = Time.time + travel });
            spell.SvLaunch(start, point, travel);
            launched++;
        }
    }
}
