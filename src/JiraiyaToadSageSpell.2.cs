/*
 * Gives the caster a timed sage boost. The server clamps the config values, starts the health
 * boost and sends the duration to every client through the effect RPC, in the Quaternion's x
 * field. There, the caster's own client adds the stamina boost, and every client shows the aura,
 * the face and the sound.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Toad Sage Mode: a timed health boost on the server for the caster, with a matching
    /// stamina boost applied by the caster's own client, plus the sage aura and face.
    /// </summary>
    public class JiraiyaToadSageSpell : Spell
    {
        private const SpellEffectType SageEffect = (SpellEffectType)Fx.JiraiyaToadSageCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                // Duration is held to 1–600 s and health to 1–10000, so a configured 0 still gives
                // a one-second, one-point boost.
                float seconds = Mathf.Clamp(Cfg.ToadSageDuration.Value, 1f, 600f);
                HealthBoost.Begin(casterPawn, Mathf.Clamp(Cfg.ToadSageHealth.Value, 1, 10000), seconds);
                RpcPlayEffect(SageEffect, casterPawn.transform.position, new Quaternion(seconds, 0f, 0f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Toad Sage Mode failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SageEffect)
            {
                Pawn target = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the caster's own client applies stamina; other clients just show the
                // visuals.
                if (target != null && target.isLocalPlayer)
                {
                    StaminaBoost.Apply(target, rotation.x);
                }
                // With no caster pawn, the aura and face receive null.
                Fx.Aura(AuraStyle.Sage, target != null ? target.transform : null, rotation.x);
                Fx.JiraiyaSageFace(target, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.customEvent : new EventReference(), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
