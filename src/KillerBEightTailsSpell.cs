/*
 * Server-side cast logic and client-side effect dispatch for a transformation spell that works as
 * a toggle. On the server, OnSpellActivate does one of two things. It ends the transformation and
 * keeps the charge through FreeRecast if the caster is already transformed. Otherwise it starts
 * KillerBBeastRunner with a clamped duration and size. SvSlam and SvEnd are server calls that send
 * effect codes over RpcPlayEffect, packing their numbers into the Quaternion's components. On
 * clients the overridden RPC handler unpacks those components, routes each known code to its Fx
 * routine and hands any other code to the base spell.
 */
using System;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Eight-Tails Transformation. A cast transforms the caster for a configured time and size, driven by
    /// KillerBBeastRunner; casting again while transformed changes back and returns the charge. This spell
    /// holds the RPC dispatch for the transformation, the slam and the end that the runner calls back.
    /// </summary>
    public class KillerBEightTailsSpell : Spell
    {
        /// <summary>
        /// The codes come from Fx and are cast to SpellEffectType so they can travel through the
        /// base RpcPlayEffect; the dispatch below compares them as plain ints.
        /// </summary>
        private const int TransformEffect = Fx.KillerBBeastCode;
        private const int EndEffect = Fx.KillerBBeastEndCode;
        private const int SlamEffect = Fx.KillerBSlamCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled from SpellDataStore only when none was assigned, and before
            // base.Awake runs; the RPC handler reads its start and impact events and uses a
            // default EventReference if it is still null.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// Used in three steps: Save before base.OnSpellActivate, Keep when a cast only changes
        /// back, and Restore after base.OnSpellDeactivate.
        /// </summary>
        private readonly FreeRecast free = new FreeRecast();

        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }

        // While transformed the spell stays castable, so it can be used to change back.
        public override bool CanCast()
        {
            // Only the server knows the runner state; while the caster is transformed the base
            // rules are bypassed and only the casting, cooldown and initialization flags are
            // checked. Everyone else goes through base.CanCast.
            if (NetworkServer.active && NetworkcasterIdentity != null &&
                KillerBBeastRunner.IsActive(NetworkcasterIdentity.GetComponent<Pawn>()))
                return !isCasting && !IsOnCooldown && isInitialized;
            return base.CanCast();
        }

        public override void OnSpellActivate()
        {
            // Save runs before base.OnSpellActivate, so it records the state from before the base
            // activation.
            free.Save(this);
            base.OnSpellActivate();
            // Everything below runs on the server only; clients get the visuals through the RPC.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Pawn caster = casterPawn;
                // Toggle: casting again while transformed restores the body and returns the charge.
                if (KillerBBeastRunner.IsActive(caster))
                {
                    KillerBBeastRunner.End(caster, "changed back");
                    free.Keep(this);
                    return;
                }
                // Config values are clamped, e.g. a duration of 600 becomes 300 and a size of 1
                // becomes 1.2.
                float seconds = Mathf.Clamp(Cfg.KillerBBeastDuration.Value, 2f, 300f);
                float size    = Mathf.Clamp(Cfg.KillerBBeastSize.Value, 1.2f, 3f);
                KillerBBeastRunner.Begin(this, caster, NetworkcasterIdentity, seconds, size);
                // The Quaternion is a four-float payload here: x carries the seconds and y the
                // size, read back as rotation.x and rotation.y in the dispatch.
                RpcPlayEffect((SpellEffectType)TransformEffect, caster.transform.position,
                    new Quaternion(seconds, size, 0f, 0f));
                Plugin.Log.LogInfo($"Eight-Tails Transformation for {seconds:0}s (x{size:0.#}).");
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; by this point base.OnSpellActivate and
                // FreeRecast.Save have already run.
                Plugin.Log.LogError("Eight-Tails Transformation failed: " + e);
            }
        }

        // ---------- server -> clients ----------
        public void SvSlam(Pawn who, Vector3 point, float delay, float radius)
        {
            // x is the delay, y the radius and z the pawn's netId as a float, or 0 when who is
            // null.
            RpcPlayEffect((SpellEffectType)SlamEffect, point,
                new Quaternion(delay, radius, who != null ? (float)who.netId : 0f, 0f));
        }

        public void SvEnd(Pawn who)
        {
            // Unlike SvSlam, this reads who.transform directly, so who must not be null.
            Vector3 at = who.transform.position;
            RpcPlayEffect((SpellEffectType)EndEffect, at, new Quaternion(who.netId, 0f, 0f, 0f));
        }

        // ---------- RpcPlayEffect dispatch ----------
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Runs on clients. The int is compared against the three Fx codes, and an unmatched
            // code falls through to the base handler.
            int i = (int)effectType;
            // owner is null when the caster identity is missing; the transform effect is then
            // skipped, while the end and slam effects still pass owner to Who.Named alongside the
            // sent id.
            Pawn owner = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (i == TransformEffect)
            {
                if (owner != null)
                    Fx.KillerBBeast(owner, rotation.x, rotation.y,
                        spellData != null ? spellData.startEvent : default(EventReference));
            }
            else if (i == EndEffect)
            {
                // rotation.x holds the netId sent by SvEnd.
                Pawn who = Who.Named(rotation.x, owner);
                if (who != null) Fx.KillerBBeastEnd(who);
            }
            else if (i == SlamEffect)
            {
                // rotation.z holds the netId from SvSlam, while x and y are the delay and radius.
                Pawn caster = Who.Named(rotation.z, owner);
                Fx.KillerBSlam(caster, position, rotation.x, rotation.y,
                    spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
