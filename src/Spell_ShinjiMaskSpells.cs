using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using YAPYAP;
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    // --- Hollow Mask: you take much less damage, and you move a little faster ----
    // The damage cut is a hit filter on the caster alone: every hit on the caster
    // has its damage and impact force scaled down before it is dealt. The speed
    // boost is applied on the caster's own client. ---------------------------------
    public class ShinjiMaskSpell : Spell
    {
        /// <summary>
        /// Instant-cast, so the mask goes up as soon as the spell activates.
        /// </summary>
        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server starts the mask; clients learn of it through the effect RPC below.
            if (!NetworkServer.active || casterPawn == null)
                return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.ShinjiMaskSeconds.Value, 1f, 120f);
                // The damage multiplier stays within 0 to 1. At 0.25, a 40-point hit deals 10, and
                // 0 cancels damage entirely.
                float taken = Mathf.Clamp(Cfg.ShinjiMaskDamageTaken.Value, 0f, 1f);
                ShinjiMaskRunner.Begin(casterPawn, seconds, taken);
                // The quaternion carries data rather than a rotation: x is the caster's netId, y
                // the seconds, z the speed multiplier clamped to 1..3. A float holds whole numbers
                // exactly only up to 16,777,216.
                RpcPlayEffect((SpellEffectType)Fx.ShinjiMaskCode, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.ShinjiMaskSpeed.Value, 1f, 3f), 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Hollow Mask failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ShinjiMaskCode)
            {
                // rotation.x is the netId packed on the server.
                Pawn pawn = Who.Named(rotation.x);
                if (pawn == null)
                    return;
                // The speed boost is applied only on the owner's client.
                if (pawn.isLocalPlayer)
                    SpeedBoost.Apply(pawn, "ShinjiMask", rotation.z, rotation.y);
                // The visual plays on every client, for rotation.y seconds.
                Fx.ShinjiMask(pawn, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    // Server-side: softens every hit on the pawn until the time is up, the pawn
    // dies or the round starts or ends.
    internal class ShinjiMaskRunner : MonoBehaviour
    {
        static readonly Dictionary<Pawn, ShinjiMaskRunner> Active = new Dictionary<Pawn, ShinjiMaskRunner>();

        Pawn pawn;
        float until;
        float taken;
        string key;

        public static void Begin(Pawn pawn, float seconds, float taken)
        {
            ShinjiMaskRunner existing;
            // A destroyed runner compares equal to null in Unity, so a stale entry falls through
            // and is replaced by a new runner.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Casting again while a mask is up extends it and keeps the stronger cut.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                // Lower means less damage taken. A cast at 0.3 over a running 0.5 keeps 0.3, and a
                // weaker recast never raises it.
                existing.taken = Mathf.Min(existing.taken, taken);
                return;
            }

            ShinjiMaskRunner r = new GameObject("MOD_ShinjiMask").AddComponent<ShinjiMaskRunner>();
            r.pawn = pawn;
            r.until = Time.time + seconds;
            r.taken = taken;
            // The key is unique per pawn, so two masked players get separate filters. OnDestroy
            // removes the filter by this same key.
            r.key = "ShinjiMask" + pawn.netId;
            Active[pawn] = r;
            PlayerHits.AddFilter(r.key, 100, r.Soften);
            // Both round events end the mask so it never carries over between rounds.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        void Soften(PlayerHits.Hit hit)
        {
            // The filter sees every hit on any player, so only hits on this pawn are changed.
            if (hit == null || hit.Pawn != pawn)
                return;
            // Rounded to the nearest whole point: 7 × 0.25 = 1.75 becomes 2.
            hit.Damage = Mathf.RoundToInt(hit.Damage * taken);
            // Knockback shrinks less than damage, from 30% at taken 0 up to 100% at taken 1. At
            // taken 0.5 the force is 0.65 of normal.
            hit.ImpactForce *= Mathf.Lerp(0.3f, 1f, taken);
        }

        void Stop()
        {
            // Round events can fire after the object is gone; the Unity null check skips a second
            // Destroy.
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            // The mask also ends if this machine stops being the server.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Unsubscribing here covers every way the runner ends: timeout, death, round event or
            // server stop.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(key);
            ShinjiMaskRunner cur;
            // The entry is removed only if it still points to this runner, so a runner that has
            // replaced it stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this)
                Active.Remove(pawn);
        }
    }
}
