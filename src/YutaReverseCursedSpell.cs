/*
 * On the server, heals each living player with a hurtbox within the radius of the caster's
 * position, then sends one effect with the radius for clients to draw. Full-heal mode passes
 * MaxHealth as the heal amount; otherwise the fixed amount, at least 1, is used. Players already
 * at full health count as reached but receive no heal, so the logged count can exceed the number
 * healed.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Yuta (Cursed Wand No. 8) – Reverse Cursed Technique (反術).</summary>
    /// <remarks>
    /// Heals every living player within the radius around the caster: to full health by default,
    /// or by a fixed amount.
    /// </remarks>
    public class YutaReverseCursedSpell : Spell
    {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); // plays ActionEvent ("Cast")
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                float radius = Mathf.Clamp(Cfg.YutaReverseRadius.Value, 1f, 100f);
                bool heal = Cfg.YutaReverseFullHeal.Value;
                // A setting of 0 or below still heals 1.
                int amount = Mathf.Max(1, Cfg.YutaReverseHealth.Value);
                Vector3 origin = casterPawn.transform.position;

                int reached = 0;
                foreach (Pawn player in ShadowHelpers.Players())
                {
                    if (player == null || player.IsDead || player.Hurtbox == null)
                        continue;
                    // Compares squared 3D distance, height included: with radius 10, a player 12 m
                    // away (144 > 100) is skipped.
                    if ((player.transform.position - origin).sqrMagnitude > radius * radius)
                        continue;
                    PawnHurtbox box = player.Hurtbox;
                    if (box.Health < box.MaxHealth) // already whole: nothing to undo
                        box.SvApplyHeal(heal ? box.MaxHealth : amount);
                    reached++;
                }

                RpcPlayEffect((SpellEffectType)Fx.YutaReverseCode, origin,
                    new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo("Reverse Cursed Technique reached " + reached + " player(s).");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Reverse Cursed Technique failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.YutaReverseCode)
            {
                Fx.YutaReverse(position, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
