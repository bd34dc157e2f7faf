/*
 * Team speed buff handled mostly on clients. The server clamps the duration and multiplier and
 * broadcasts them in x and y. Each receiving client applies a speed and stamina boost to its own
 * local pawn if alive, and plays the visual.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    public class LugiaTailwindSpell : Spell
    {
        const SpellEffectType LugiaTailwindEffect = (SpellEffectType)Fx.LugiaTailwindCode;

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
                float seconds = Mathf.Clamp(Cfg.LugiaTailwindSeconds.Value, 1f, 120f);
                float mult = Mathf.Clamp(Cfg.LugiaTailwindSpeed.Value, 1f, 3f);
                // x carries the seconds and y the speed multiplier.
                RpcPlayEffect(LugiaTailwindEffect, casterPawn.transform.position,
                    new Quaternion(seconds, mult, 0f, 0f));
                Plugin.Log.LogInfo($"Tailwind: the team moves x{mult:0.##} for {seconds:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("Tailwind failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == LugiaTailwindEffect)
            {
                // Each client boosts only its own pawn, so every living player who receives the
                // RPC is sped up.
                var me = Pawn.LocalInstance;
                if (me != null && !me.IsDead)
                {
                    // Both boosts share the "LugiaTailwind" key. Note the argument order differs
                    // between the two calls.
                    SpeedBoost.Apply(me, "LugiaTailwind", rotation.y, rotation.x);
                    StaminaBoost.Apply(me, rotation.x, "LugiaTailwind");
                }
                Fx.LugiaTailwind(rotation.x);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(EventReference), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
