/*
 * Base class for instant spells whose effect is decided on the server and shown on clients through
 * the spell's existing effect RPC. On activation, the BeforeCast hook runs first, then the base
 * activation, then Cast, which runs only on the server and only when there is a caster pawn.
 * Incoming effect codes go to OnFx first and reach the base handler only when OnFx returns false.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Base for instant spells: the server runs Cast(), effects travel as RpcPlayEffect codes.
    public abstract class SoulReaperSpell : Spell
    {
        protected abstract string Label { get; }

        protected abstract void Cast();

        protected abstract bool OnFx(int code, Vector3 pos, Quaternion q);

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // Filled before base.Awake so the base initialisation already has spell data when none
            // was assigned.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        protected virtual void BeforeCast() { }

        public override void OnSpellActivate()
        {
            BeforeCast();
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            // An exception is logged and swallowed here, and no charge is returned.
            try { Cast(); }
            catch (Exception ex) { Plugin.Log.LogError($"{Label} failed: {ex}"); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (OnFx((int)effectType, position, rotation)) return;
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        protected void Refund(string why)
        {
            // At least one charge comes back, and the total is capped at MaxCharges: with 2 of 3
            // charges and chargePerCast 2, the result is 3.
            int perCast = Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1);
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + perCast));
            Plugin.Log.LogInfo($"{Label}: {why}, charge returned.");
        }

        protected void Aim(out Vector3 origin, out Vector3 dir)
        {
            PokeAim.Get(casterPawn, out origin, out dir);
        }

        protected void Send(int code, Vector3 pos, Quaternion data)
        {
            // Any int is cast to SpellEffectType, so codes outside the enum still travel through
            // the RPC, and the quaternion carries four floats of payload, not a rotation.
            RpcPlayEffect((SpellEffectType)code, pos, data);
        }

        protected Pawn Named(float id)
        {
            // The caster is null when there is no caster identity, and the id is still resolved
            // against that.
            Pawn caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            return Who.Named(id, caster);
        }

        protected EventReference Impact => spellData != null ? spellData.impactEvent : default(EventReference);

        protected EventReference CastSound => spellData != null ? spellData.startEvent : default(EventReference);

        protected Vector3 Tip(Vector3 sent)
        {
            return PokeAim.StartPoint(this, sent);
        }
    }
}
