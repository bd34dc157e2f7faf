/*
 * A server-side ability that, when cast, broadcasts a sense effect centred on the caster. The
 * caster's netId, a duration and a range travel inside the effect's rotation quaternion, and each
 * client unpacks them and hands them to Fx.AstaSense.
 */
using System;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class AstaSenseSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        /// <summary>
        /// Fills spellData from SpellDataStore before base.Awake runs, so the base setup sees data
        /// even when none was assigned.
        /// </summary>
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            // Only the server with a live caster goes on, and clients only see the spell through
            // the RPC below.
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try {
                // The quaternion is a carrier: x is the caster's netId as a float, y the seconds
                // clamped to 1..120, z the range clamped to 5..150, and w is unused.
                RpcPlayEffect((SpellEffectType)Fx.AstaSenseCode,casterPawn.transform.position,new Quaternion((float)casterPawn.netId,Mathf.Clamp(Cfg.AstaSenseSeconds.Value,1,120),Mathf.Clamp(Cfg.AstaSenseRange.Value,5,150),0));
            } catch (Exception e) { Plugin.Log.LogError("Ki Sense failed: " + e); }
        }
        /// <summary>
        /// Other effect codes fall through to the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {if((int)effectType==Fx.AstaSenseCode)Fx.AstaSense(Who.Named(rotation.x,null),position,rotation.y,rotation.z);else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType,position,rotation);}
    }
}
