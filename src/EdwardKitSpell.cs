/*
 * Base for instant-cast spells. Awake takes spellData from SpellDataStore when it is unset.
 * OnSpellActivate runs Cast only on the server with a caster pawn, logging any exception. Effects
 * travel through RpcPlayEffect with an integer code; when the RPC arrives, Show may handle the
 * code and return true to skip the base effect.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public abstract class EdwardKitSpell : Spell
    {
        protected abstract string Label { get; }
        protected abstract void Cast();

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try { Cast(); }
            catch (Exception e) { Plugin.Log.LogError(Label + " failed: " + e); }
        }

        protected virtual bool Show(int code, Vector3 position, Quaternion data) { return false; }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // If Show throws, the warning is logged and base effect handling is skipped as well.
            try { if (Show((int)effectType, position, rotation)) return; }
            catch (Exception e) { Plugin.Log.LogWarning(Label + " visuals failed: " + e.Message); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        protected void Send(int code, Vector3 position, Quaternion data)
        {
            // Casting the integer into SpellEffectType lets custom codes travel over the existing
            // effect RPC.
            RpcPlayEffect((SpellEffectType)code, position, data);
        }

        protected void Refund(string why) { BellatrixShared.Refund(this, Label, why); }

        protected void Aim(out Vector3 origin, out Vector3 dir) { PokeAim.Get(casterPawn, out origin, out dir); }

        protected Vector3 Tip(Vector3 fallback)
        {
            Vector3 tip;
            return PokeAim.WandTip(this, out tip) ? tip : fallback;
        }

        protected Vector3 StartAt(Vector3 sent) { return PokeAim.StartPoint(this, sent); }

        protected Pawn CasterNamed(float id)
        {
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        /// <summary>
        /// Without spellData, an empty event reference is returned instead of throwing.
        /// </summary>
        protected FMODUnity.EventReference Impact { get { return spellData ? spellData.impactEvent : new FMODUnity.EventReference(); } }
        protected FMODUnity.EventReference CastSound { get { return spellData ? spellData.castEvent : new FMODUnity.EventReference(); } }
    }
}
