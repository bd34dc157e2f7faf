/*
 * Heals players near the caster on the server and shows a pulse on every client. OnSpellActivate
 * runs only on the server when there is a caster pawn. It scans ShadowHelpers.Players() for living
 * pawns with a hurtbox inside the clamped radius and heals those below max health. It then sends
 * one RPC, and the override on each client plays the pulse using the radius packed into the
 * quaternion.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Heal Pulse: every living player within the radius of the caster is healed, and the
    // pulse plays on every client.
    public class ShadowHealPulseSpell : Spell
    {
        private const SpellEffectType PulseEffect = (SpellEffectType)8302;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Healing happens only here on the server, so clients get just the base activation.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float radius = Mathf.Clamp(Cfg.HealPulseRadius.Value, 1f, 100f);
                int amount = Mathf.Max(1, Cfg.HealPulseAmount.Value);
                Vector3 center = casterPawn.transform.position;
                int reached = 0;
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p.IsDead || p.Hurtbox == null) continue;
                    // Squared distances are compared: with radius 5, a player 4 m away gives 16,
                    // inside 25, while one 6 m away gives 36 and is skipped.
                    if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                    if (p.Hurtbox.Health < p.Hurtbox.MaxHealth) p.Hurtbox.SvApplyHeal(amount);
                    // Counted even at full health, so the logged number is players in range, not
                    // players healed.
                    reached++;
                }

                // The quaternion only carries data: its x holds the clamped radius for the
                // client-side effect.
                RpcPlayEffect(PulseEffect, center, new UnityEngine.Quaternion(radius, 0, 0, 0));
                Plugin.Log.LogInfo("Heal Pulse reached " + reached + " player(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Heal Pulse failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (effectType == PulseEffect)
            {
                Fx.HealPulse(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
