/*
 * Gives the caster a timed Curse Mark. On the server it starts a HealthBoost and sends an RPC with
 * the duration and a speed factor. On each client, the stamina and cracking boosts apply only on
 * the caster's own machine, while the grey body, the aura and the sound play for everyone.
 */
using System;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Curse Mark: for a while the caster gains extra health and stamina, faster cracking, a
    /// grey body and a curse aura.
    /// </summary>
    public class SasukeCurseMarkSpell : Spell
    {
        /// <summary>
        /// The effect code is cast so it can pass through the base RpcPlayEffect.
        /// </summary>
        private const SpellEffectType CurseEffect = (SpellEffectType)Fx.CurseCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // The health boost and the RPC are started only on the server.
            if (!Mirror.NetworkServer.active || casterPawn == null)
                return;

            try
            {
                // The duration is clamped to between 1 and 600 seconds and the extra health to
                // between 1 and 10000.
                float duration = Mathf.Clamp(Cfg.CurseDuration.Value, 1f, 600f);
                HealthBoost.Begin(casterPawn, Mathf.Clamp(Cfg.CurseHealth.Value, 1, 10000), duration);
                // x carries the duration and y the speed factor, which is clamped to between 1 and
                // 5.
                RpcPlayEffect(CurseEffect, casterPawn.transform.position,
                    new Quaternion(duration, Mathf.Clamp(Cfg.CurseSpeed.Value, 1f, 5f), 0f, 0f));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Curse Mark failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == CurseEffect)
            {
                // The caster is found from the caster identity, not from the position in the RPC.
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // The stamina and cracking boosts apply only on the machine that owns the caster's
                // pawn.
                if (pawn != null && pawn.isLocalPlayer)
                {
                    StaminaBoost.Apply(pawn, rotation.x);
                    // The cracking boost is skipped when the factor is about 1. The 1.01 threshold
                    // leaves float noise just above 1 out.
                    if (rotation.y > 1.01f) CrackSpeedBoost.Apply(pawn, rotation.y, rotation.x);
                }
                GreyBodyFx.Apply(pawn, rotation.x);
                Fx.Aura(AuraStyle.Curse, pawn != null ? pawn.transform : null, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
