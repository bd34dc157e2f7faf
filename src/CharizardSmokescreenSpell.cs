/*
 * Creates a smoke cloud on the floor below the caster. The server clamps the radius to 1.5–15 and
 * the duration to 1–60 s. It then sends an RPC carrying both values and a fresh id from
 * CharizardKit.NewId, and logs the cloud. Clients start the cloud visual and play the spell's
 * start sound. The cast does no damage.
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
    public class CharizardSmokescreenSpell : Spell
    {
        internal const int SmokeFx = Fx.CharizardSmokeCode;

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
                float radius = Mathf.Clamp(Cfg.CharizardSmokeRadius.Value, 1.5f, 15f);
                float seconds = Mathf.Clamp(Cfg.CharizardSmokeSeconds.Value, 1f, 60f);
                // Anchor the cloud on the floor below the caster, up to 3 m down.
                Vector3 at = Combat.FloorBelow(
                    casterPawn.transform.position + Vector3.up, casterPawn.transform, 3f);
                // The id is sent as a float in z and rounded back to an int on receipt; w is
                // unused.
                RpcPlayEffect((SpellEffectType)SmokeFx, at,
                              new Quaternion(radius, seconds, CharizardKit.NewId(), 0f));
                Plugin.Log.LogInfo($"Smokescreen: a {radius:0.#} m cloud for {seconds:0}s.");
            }
            catch (Exception ex) { Plugin.Log.LogError("Smokescreen failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SmokeFx)
            {
                CharizardSmokeFx.Begin(position, rotation.x, rotation.y, Mathf.RoundToInt(rotation.z));
                // Plays startEvent, or the default event when spellData is missing.
                Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
