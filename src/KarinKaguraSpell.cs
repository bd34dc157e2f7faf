/*
 * On cast, the server clamps two durations and broadcasts one effect at the caster's position,
 * carrying the caster's netId and both durations packed into a quaternion. Every client shows the
 * ripple, but only the caster's own client starts sensing monsters.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Eye of Kagura: a chakra ripple washes out from the caster for everyone to see, and for the caster every monster is sensed for a number of seconds.</summary>
    public class KarinKaguraSpell : Spell
    {
        private const SpellEffectType KaguraEffect = (SpellEffectType)Fx.KarinKaguraCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Clamping examples: a close value of 9 becomes 5, and a sensing value of 0
                // becomes 1.
                float closeSeconds = Mathf.Clamp(Cfg.KarinKaguraCloseSeconds.Value, 0f, 5f);
                float seconds = Mathf.Clamp(Cfg.KarinKaguraSeconds.Value, 1f, 600f);

                // The caster's netId goes in x and the two durations in y and z; w is unused.
                RpcPlayEffect(KaguraEffect, casterPawn.transform.position, new Quaternion(casterPawn.netId, closeSeconds, seconds, 0f));
                Plugin.Log.LogInfo($"Eye of Kagura: sensing every monster for {seconds:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Eye of Kagura failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == KaguraEffect)
            {
                // Looks up the caster from the id in x, falling back to the pawn on the caster
                // identity.
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                Fx.KarinRipple(position);
                // The isLocalPlayer check limits the sensing to the caster's own client, while the
                // ripple above plays for everyone.
                if (caster != null && caster.isLocalPlayer) Fx.KarinKagura(rotation.y, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
