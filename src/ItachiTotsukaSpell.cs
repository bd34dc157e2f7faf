/*
 * On the server, an instant cast aims from the caster's eye along their view, looks for a monster
 * within a clamped range, and either refunds the charge or hands the monster to ItachiSealRunner
 * for a clamped number of seconds. The begin effect then goes out through the effect rpc, with the
 * npc net id and timing values packed into the quaternion's four components, and the override
 * unpacks them on each client. SvReturned broadcasts the matching return effect carrying the npc
 * id.
 */
using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// TOTSUKA BLADE - the monster under your crosshair is sealed for the seconds
    /// you set; with no usable monster there the charge is refunded.
    /// </summary>
    public class ItachiTotsukaSpell : Spell
    {
        // the stab lands at 0.95s, the seal takes at 1.35s
        public const float StabAt = 0.95f;
        public const float SealAt = 1.35f;

        private const int SealBeginEffect = Fx.ItachiTotsukaCode;
        private const int SealReturnEffect = Fx.ItachiTotsukaReturnCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            // The engine's activation runs wherever this is called; only the server goes on to
            // aim, seal or refund.
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 eye, fwd;
                PokeAim.Get(casterPawn, out eye, out fwd);
                // Config values outside 3 to 200 are pulled in, so a setting of 500 gives a range
                // of 200.
                float range = Mathf.Clamp(Cfg.ItachiTotsukaRange.Value, 3f, 200f);
                NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, fwd, range, 1f).Npc;
                // Nothing hit within range: the per-cast charge goes back and nothing is sealed.
                if (npc == null)
                {
                    ItachiHelpers.Refund(this, spellData.chargePerCast, "Totsuka Blade", "no monster under the crosshair");
                    return;
                }
                // A monster was found but fails the usability check or has no npcToggler, so it is
                // refunded too, with its name in the log.
                if (!ItachiHelpers.Usable(npc) || npc.npcToggler == null)
                {
                    ItachiHelpers.Refund(this, spellData.chargePerCast, "Totsuka Blade", npc.name + " can't be sealed");
                    return;
                }
                float sealSeconds = Mathf.Clamp(Cfg.ItachiTotsukaSealSeconds.Value, 1f, 300f);
                ItachiSealRunner.Begin(this, npc, NetworkcasterIdentity, sealSeconds);
                // npc net id in x, stab and seal moments in y and z, seal seconds in w
                RpcPlayEffect((SpellEffectType)SealBeginEffect, npc.CenterPosition,
                    new Quaternion(npc.netId, StabAt, SealAt, sealSeconds));
                Plugin.Log.LogInfo($"Totsuka Blade: sealing {npc.name} for {sealSeconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Totsuka Blade failed: " + e); }
        }

        #region network plumbing
        // the seal ended: every client steps it out
        public void SvReturned(uint npcId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)SealReturnEffect, at,
                new Quaternion(npcId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ty = (int)effectType;
            if (ty == SealBeginEffect)
            {
                Pawn caster = ItachiHelpers.CasterPawn(this);
                // The net id travels as a float in x; rounding turns it back into a whole number
                // before the cast to uint.
                Fx.ItachiTotsuka(caster, (uint)Mathf.RoundToInt(rotation.x), position,
                    rotation.y, rotation.z, spellData != null ? spellData.impactEvent : default);
                return;
            }
            if (ty == SealReturnEffect)
            {
                int npcId = Mathf.RoundToInt(rotation.x);
                Fx.ItachiSealReturn((uint)npcId, position);
                return;
            }
            // Effect codes other than the two seal codes go on to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
        #endregion
    }
}
