/*
 * Grants the caster a timed "CharizardSun" boost through CharizardKit.Boost on the server. It then
 * sends an RPC with the caster's netId, the duration (2–120 s) and a clamped loot radius. On
 * clients the handler resolves the caster and starts the sun visual on their transform for that
 * duration and radius.
 */
using System;
using BepInEx.Logging;
using BepInEx.Bootstrap;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    public class CharizardSunnyDaySpell : Spell
    {
        internal const int SunnyFx = Fx.CharizardSunCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
                spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                float seconds = Mathf.Clamp(Cfg.CharizardSunSeconds.Value, 2f, 120f);
                // The boost is applied before the RPC, so it is in place even if sending the
                // effect throws.
                CharizardKit.Boost("CharizardSun", casterPawn, seconds);
                RpcPlayEffect((SpellEffectType)SunnyFx, casterPawn.transform.position,
                              new Quaternion(casterPawn.netId, seconds,
                                             Mathf.Clamp(Cfg.CharizardSunLootRadius.Value, 0f, 80f), 0f));
                Plugin.Log.LogInfo($"Sunny Day for {seconds:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Sunny Day failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SunnyFx)
            {
                Pawn caster = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                // If no caster can be resolved from the id or the fallback, nothing plays.
                if (caster != null) CharizardSunFx.Begin(caster.transform, rotation.y, rotation.z);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
