/*
 * Raises the caster's health on the server for a set time and tells every client to show the sage
 * aura and face. Stamina is raised on the caster's own client. The RPC carries the duration in the
 * Quaternion's x field.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Toad Sage Mode: the wielder takes on a sage's face and aura, and their
    // health and stamina rise for a while.
    public class JiraiyaToadSageSpell : Spell
    {
        /// <summary>
        /// Matched in the RPC handler, and any other code goes to the base handler.
        /// </summary>
        private const int SageCode = 8804;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try {
                // Duration is held to 1–600 s and health to 1–10000.
                var duration = Mathf.Clamp(Cfg.ToadSageDuration.Value, 1f, 600f);
                var health = Mathf.Clamp(Cfg.ToadSageHealth.Value, 1, 10000);
                HealthBoost.Begin(casterPawn, health, duration);

                RpcPlayEffect((SpellEffectType)SageCode,
                    casterPawn.transform.position, new Quaternion(duration, 0f, 0f, 0f));
            } catch (Exception e) {
                Plugin.Log.LogError("Toad Sage Mode failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            var type = (int)effectType;
            if (type == SageCode) {
                var pawn = NetworkcasterIdentity != null
                    ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Stamina is applied on the owner's own client.
                if (pawn != null && pawn.isLocalPlayer)
                    StaminaBoost.Apply(pawn, rotation.x);

                // The aura and face both receive the duration, and the aura gets a null transform
                // when the caster's pawn is gone.
                Fx.Aura(AuraStyle.Sage, pawn != null ? pawn.transform : null, rotation.x);
                Fx.JiraiyaSageFace(pawn, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(EventReference),
                    position);
            }
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
                    effectType, position, rotation);
        }
    }
}
