using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The Fiendfyre moving body. It first sweeps ahead to a set point,
    /// then chases whatever is nearest for a while, burning what stands
    /// in it:
    ///   1. monsters take damage, each at most every 0.6s
    ///   2. players only when Cfg.FriendlyFire allows it
    ///   3. the caster takes a share capped by
    ///      Cfg.MalfoyFiendCasterMaxDamage
    /// </summary>
    internal class MalfoyFiendRunner : MonoBehaviour
    {
        private MalfoyFiendSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 head, sweepEnd;
        private float chaseUntil, chaseSeconds;
        private int id;
        private Component target;
        private float nextTarget;
        private Vector3[] path;
        private int corner;
        private float nextPath;
        private float nextSend;
        private float nextBurn;
        private int hits;

        // The self-damage cap: how much life the body has taken from its
        // caster so far.
        private int selfDealt;

        /// <summary>
        /// The chase clock starts only on arrival, so the total life is the sweep time plus
        /// chaseSeconds.
        /// </summary>
        private bool sweeping = true;
        // Broadcast discipline: the position is sent only when the body
        // has moved at least a quarter metre, checked every 0.125s.
        private Vector3 lastSent = new Vector3(float.MaxValue, 0f, 0f);

        // Per-victim cooldown: without a rest between bites each thing
        // in the body would take a tick on every burn.
        private readonly Dictionary<UnityEngine.Object, float> cooled =
            new Dictionary<UnityEngine.Object, float>();

        public void Init(MalfoyFiendSpell spell, Pawn caster,
            NetworkIdentity casterId, Vector3 start, Vector3 end,
            float chase, int id)
        {
            this.spell = spell;
            this.caster = caster;
            this.casterId = casterId;
            head = start;
            sweepEnd = end;
            chaseSeconds = chase;
            this.id = id;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || spell == null)
            {
                Destroy(gameObject);
                return;
            }
            try
            {
                if (sweeping)
                {
                    float speed = Mathf.Clamp(Cfg.MalfoyFiendSweepSpeed.Value,
                        2f, 60f);
                    head = Vector3.MoveTowards(head, sweepEnd,
                        speed * Time.deltaTime);
                    // Arrival means within 0.1 m (0.01 squared).
                    if ((head - sweepEnd).sqrMagnitude < 0.01f)
                    {
                        sweeping = false;
                        chaseUntil = Time.time + chaseSeconds;
                    }
                }
                else
                {
                    // The chase ends on time even while a target is near.
                    if (Time.time > chaseUntil) { Destroy(gameObject); return; }
                    Chase();
                }
                if (Time.time >= nextBurn)
                {
                    // A burn pass runs every 0.1 s. Per-victim cooldowns decide who is actually
                    // hurt.
                    nextBurn = Time.time + 0.1f;
                    Burn();
                }
                // The 0.0625 threshold is 0.25 m squared. lastSent starts at x = float.MaxValue,
                // so the first squared distance overflows to infinity and always sends. A still
                // body is re-checked each frame but sends nothing.
                if (Time.time >= nextSend
                    && (head - lastSent).sqrMagnitude >= 0.0625f)
                {
                    nextSend = Time.time + 0.125f;
                    lastSent = head;
                    spell.SvMove(id, head);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Fiendfyre failed: " + ex);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Hiss after what is nearest, monster or living player. The
        /// target is re-chosen at most twice a second.
        /// </summary>
        private void Chase()
        {
            if (Time.time >= nextTarget || target == null)
            {
                nextTarget = Time.time + 0.5f;
                Component best = null;
                float bd = float.MaxValue;
                foreach (NpcBehaviour n in Combat.FindEnemies(head, 60f))
                {
                    // Player-controlled NPCs are never chased.
                    if (n == null || Combat.IsPlayerControlled(n)) continue;
                    float d = (n.CenterPosition - head).sqrMagnitude;
                    if (d < bd) { bd = d; best = n; }
                }
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p.IsDead) continue;
                    // One metre is added to compare players at chest height, like a monster's
                    // CenterPosition.
                    float d = (p.transform.position
                        + Vector3.up - head).sqrMagnitude;
                    if (d < bd) { bd = d; best = p; }
                }
                // The path is dropped only when the target changes.
                if (best != target) { target = best; path = null; }
            }
            if (target == null) return;
            Vector3 aim = target.transform.position;
            if (path == null || Time.time >= nextPath)
            {
                nextPath = Time.time + 0.35f;
                // Pathing runs at ground level, 1.2 m below the head, and the head is lifted back
                // after each step.
                path = MalfoyShared.Path(head - Vector3.up * 1.2f, aim);
                corner = 1;
            }
            float speed = Mathf.Clamp(Cfg.MalfoyFiendChaseSpeed.Value,
                1f, 7.4f);
            float step = speed * Time.deltaTime;
            if (path != null)
            {
                Vector3 feet = MalfoyShared.StepAlong(
                    path, ref corner, head - Vector3.up * 1.2f, step);
                head = feet + Vector3.up * 1.2f;
            }
        }

        /// <summary>
        /// A true result also starts that victim's cooldown. Null keys are never ready.
        /// </summary>
        private bool Ready(UnityEngine.Object key, float every)
        {
            if (key == null) return false;
            float next;
            if (cooled.TryGetValue(key, out next) && Time.time < next)
                return false;
            cooled[key] = Time.time + every;
            return true;
        }

        /// <summary>
        /// The burn tick: damage to whatever is standing in the body.
        /// Monsters are hurt; players only when Cfg.FriendlyFire allows
        /// it; props too. The caster takes a capped share.
        /// </summary>
        private void Burn()
        {
            float radius = Mathf.Clamp(Cfg.MalfoyFiendRadius.Value, 0.5f, 6f);
            int enemyDmg = Mathf.Max(0, Cfg.MalfoyFiendEnemyDamage.Value);
            int ffDmg = Mathf.Max(0, Cfg.MalfoyFiendPlayerDamage.Value);
            foreach (Combat.Victim v in Combat.GatherSphere(
                casterId, head, radius, Combat.BreakValuables))
            {
                if (v.Npc != null)
                {
                    if (v.Npc.IsKilled || !Ready(v.Npc, 0.6f)) continue;
                    v.Npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(v.Npc, enemyDmg,
                        (v.Point - head).normalized, 3f, casterId);
                    hits++;
                }
                else if (v.Player != null)
                {
                    // Friendly fire is checked before Ready, so no cooldown is spent while it is
                    // off.
                    if (!Cfg.FriendlyFire.Value
                        || !Ready(v.Player, 0.8f))
                        continue;
                    Combat.HitPlayer(v.Player, ffDmg, 4f,
                        (v.Point - head).normalized, casterId, true);
                }
                else if (v.Prop != null && !v.Prop.isDestroyed)
                {
                    if (!Ready(v.Prop, 0.5f)) continue;
                    Combat.DamageProp(v.Prop, Mathf.Max(0, Cfg.MalfoyFiendPropDamage.Value),
                        (v.Point - head).normalized * 3f, casterId);
                }
            }
            // The caster takes their capped share and not a point more.
            int hurt = Mathf.Min(
                Mathf.Max(0, Cfg.MalfoyFiendCasterDamage.Value),
                Mathf.Max(0, Cfg.MalfoyFiendCasterMaxDamage.Value) - selfDealt);
            // With caster damage 5 and a cap of 12, the caster takes 5, 5, 2, then nothing.
            if (hurt > 0 && caster != null && !caster.IsDead
                && caster.Hurtbox != null)
            {
                Vector3 chest = caster.transform.position + Vector3.up;
                // The caster is hurt only when the chest is inside the body, and the hit passes no
                // attacker.
                if ((chest - head).sqrMagnitude <= radius * radius
                    && Ready(caster, 0.8f))
                {
                    Combat.HitPlayer(caster.Hurtbox, hurt, 4f,
                        (chest - head).normalized, null, true);
                    selfDealt += hurt;
                }
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            try
            {
                if (NetworkServer.active && spell != null)
                    spell.SvEnd(id, head);
            }
            catch (Exception) { /* round is over; nothing here matters */ }
            // Only monster hits are counted here.
            Plugin.Log.LogInfo("Fiendfyre burned out after "
                + hits + " hit(s) on monsters.");
        }
    }
}
