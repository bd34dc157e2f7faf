/*
 * Base for instant-cast spells. Awake fills missing spell data from SpellDataStore before the base
 * class runs. Activation calls the subclass's Cast only on the server and only with a caster; any
 * exception is logged as an error. Effects go out through Send as an integer code over
 * RpcPlayEffect. On receipt, Show gets the first chance to draw them and the base effect plays
 * only if Show declines.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Shared shell for instant spells: the cast runs on the
    /// server, effects go out through RpcPlayEffect, and subclasses can
    /// draw their own visuals by handling <see cref="Show"/>.</summary>
    public abstract class NoelleSpell : Spell
    {
        /// <summary>
        /// Name used in error logs and refund messages.
        /// </summary>
        protected abstract string Label { get; }
        protected abstract void Cast();

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Done before base.Awake so the base already sees the data registered by
            // OrihimeKit.AddSpell.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // On clients, or with no caster, only the base activation runs.
            if (!NetworkServer.active || casterPawn == null) return;
            try { Cast(); }
            catch (Exception e) { Plugin.Log.LogError(Label + " failed: " + e); }
        }

        /// <summary>
        /// Return true when the code was drawn here. The default false hands every code to the base
        /// effect handling.
        /// </summary>
        protected virtual bool Show(int code, Vector3 position, Quaternion data) { return false; }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            try { if (Show((int)effectType, position, rotation)) return; }
            catch (Exception e)
            {
                Plugin.Log.LogWarning(Label + " visuals failed: " + e.Message);
                // When custom visuals throw, the base effect is skipped too, not played as a
                // fallback.
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }

        protected void Send(int code, Vector3 position, Quaternion data)
        {
            // The integer is cast straight to SpellEffectType and back in Show, so subclasses can
            // use their own codes.
            RpcPlayEffect((SpellEffectType)code, position, data);
        }

        protected void Refund(string why)
        {
            BellatrixShared.Refund(this, Label, why);
        }

        /// <summary>Wand tip when known, otherwise the fallback.</summary>
        protected Vector3 Tip(Vector3 fallback)
        {
            Vector3 at;
            return PokeAim.WandTip(this, out at) ? at : fallback;
        }

        protected Pawn CasterNamed(float id)
        {
            // Passes the caster's pawn, or null when no caster identity is set.
            return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
        }

        protected FMODUnity.EventReference Impact
        {
            // Without spell data these sound properties return a default, empty event reference.
            get { return spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference); }
        }

        protected FMODUnity.EventReference CastSound
        {
            get { return spellData != null ? spellData.castEvent : default(FMODUnity.EventReference); }
        }
    }
}
