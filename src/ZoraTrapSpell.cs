/*
 * Provides the shared base for two instant trap spells that place a glyph on the floor where the
 * caster aims. SetAimedTrap finds floor within range or refunds the cast; SetTrap takes a new id,
 * starts ZoraTrapRunner on the server and broadcasts the set effect. SvTrapFired and SvTrapGone
 * broadcast firing and removal under the same id, which lets the RPC override on clients light or
 * fade the right glyph. Each subclass only picks kind 0 or 1 and a log name.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ZORA'S TRAPS — a glyph set flat on the floor where you aim. The trap
    // runner fires it; the effects show it set, lit and fading. Two kinds:
    // the burning trap (0) and the ash trap (1).
    public abstract class ZoraTrapSpellBase : Spell
    {
        private const int TrapFx = Fx.ZoraTrapSetCode;
        private const int TrapAlightFx = Fx.ZoraTrapFiredCode;
        private const int TrapDoneFx = Fx.ZoraTrapGoneCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        /// <summary>
        /// The id from HermioneShared.NewId goes to both the runner and the clients, which is how
        /// later fire and fade events find this glyph. Lifetime is clamped to 3–600 s.
        /// </summary>
        internal void SetTrap(Pawn owner, Vector3 spot, int kind, bool counted)
        {
            int shown = HermioneShared.NewId();
            float seconds = Mathf.Clamp(Cfg.ZoraTrapSeconds.Value, 3f, 600f);
            ZoraTrapRunner.Begin(this, owner, NetworkcasterIdentity, shown, spot, kind, seconds, counted);
            // Payload: x is the trap id, y the kind, z the lifetime.
            RpcPlayEffect((SpellEffectType)TrapFx, spot,
                new Quaternion((float)shown, (float)kind, seconds, 0f));
        }

        public void SvTrapFired(int id, int kind, Vector3 at, uint npcId, float seconds)
        {
            // Payload: x is the id, y the kind, z the monster netId, w the seconds value passed
            // in.
            RpcPlayEffect((SpellEffectType)TrapAlightFx, at,
                new Quaternion((float)id, (float)kind, (float)npcId, seconds));
        }

        public void SvTrapGone(int id)
        {
            // Only the id matters here; the position is not read by the fade handler.
            RpcPlayEffect((SpellEffectType)TrapDoneFx, Vector3.zero,
                new Quaternion((float)id, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            {
                int effectFlag = (int)effectType;
                if (effectFlag == TrapFx)
                {
                    // Id and kind travel as floats and are rounded back to int before use.
                    ZoraGlyphFx.Set(Mathf.RoundToInt(rotation.x), position, Mathf.RoundToInt(rotation.y), rotation.z);
                    return;
                }
                if (effectFlag == TrapAlightFx)
                {
                    int kind = Mathf.RoundToInt(rotation.y);
                    ZoraGlyphFx.Fired(Mathf.RoundToInt(rotation.x));
                    // Fired lights the glyph, then the kind-specific effect plays with the impact
                    // sound when spellData is set.
                    Fx.ZoraTrapFired(kind, position, (uint)Mathf.RoundToInt(rotation.z), rotation.w,
                        spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
                    return;
                }
                if (effectFlag == TrapDoneFx)
                {
                    ZoraGlyphFx.Fade(Mathf.RoundToInt(rotation.x));
                    return;
                }
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        // Aim at the floor within range; with no floor there the cast is
        // refunded.
        protected void SetAimedTrap(int kind, string what)
        {
            Vector3 spot, normal;
            // Range is clamped to 2–60; if no floor is hit, the cast is refunded and no trap is
            // made.
            if (!HermioneShared.AimFloor(this, casterPawn, Mathf.Clamp(Cfg.ZoraTrapRange.Value, 2f, 60f), out spot, out normal))
            {
                HermioneShared.Refund(this, what, "no floor to set it on there");
                return;
            }
            // Aimed traps are always set for the caster with counted true.
            SetTrap(casterPawn, spot, kind, true);
            Plugin.Log.LogInfo(what + " set.");
        }
    }

    public class ZoraBurningSpell : ZoraTrapSpellBase
    {
        public override void OnSpellActivate()
        {
            // The base activation runs everywhere; the trap is only set on the server with a
            // caster.
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            // Kind 0 is the burning trap.
            try { SetAimedTrap(0, "Burning Trap"); }
            catch (Exception e) { Plugin.Log.LogError("Burning Trap failed: " + e); }
        }
    }

    public class ZoraAshTrapSpell : ZoraTrapSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            // Kind 1 is the ash trap.
            try { SetAimedTrap(1, "Ash Trap"); }
            catch (Exception e) { Plugin.Log.LogError("Ash Trap failed: " + e); }
        }
    }
}
