/*
 * Opens the shadow zone on the server. It clamps the configured duration and radius, takes the
 * floor under the caster as the centre, starts MegumiGardenRunner and broadcasts the zone effect.
 * SvSink and SvStrike let the runner broadcast sinking and beast attacks by packing their values
 * into the Quaternion of RpcPlayEffect. The override unpacks those values on each client and
 * passes other codes to the base spell.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;
using YAPYAP.Multiplayer;

namespace JujutsuWand {
    // ---------------------------------------------------------------- THE SHADOW CHIMERA GARDEN: THE ZONE
    public class MegumiShadowGardenSpell : Spell {
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake() {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate() {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                // Duration is kept to 3–120 s and radius to 3–40 m, so a configured duration of
                // 200 becomes 120.
                float duration = Mathf.Clamp(Cfg.MegumiGardenDuration.Value, 3f, 120f);
                float size = Mathf.Clamp(Cfg.MegumiGardenRadius.Value, 3f, 40f);
                // The floor lookup starts half a metre above the caster, and the point found
                // becomes the centre that the runner's Inside measures against.
                Vector3 floor = Combat.FloorBelow(((MonoBehaviour)casterPawn).transform.position + Vector3.up * 0.5f,
                                                  ((MonoBehaviour)casterPawn).transform, 3f);

                MegumiGardenRunner.Begin(this, casterPawn, base.NetworkcasterIdentity, floor, size, duration);
                // radius rides in x, duration in y
                RpcPlayEffect((SpellEffectType)Fx.MegumiGardenCode, floor, new Quaternion(size, duration, 0f, 0f));
                Plugin.Log.LogInfo("Chimera Shadow Garden: " + size.ToString("0") + "m for " + duration.ToString("0") + "s.");
            } catch (Exception e) {
                Plugin.Log.LogError("Chimera Shadow Garden failed: " + e);
            }
        }

        public void SvSink(Pawn who, bool sunk, float remaining) {
            // x carries the sunk flag as 1 or 0, y the clamped sink speed, z the pawn's netId and
            // w the remaining time, at least 0.5 s.
            RpcPlayEffect((SpellEffectType)Fx.MegumiSinkCode, ((MonoBehaviour)who).transform.position,
                new Quaternion(sunk ? 1f : 0f, Mathf.Clamp(Cfg.MegumiGardenSinkSpeed.Value, 1f, 5f),
                               (float)who.netId, Mathf.Max(0.5f, remaining)));
        }

        public void SvStrike(NpcBehaviour npc, int kind, float side) {
            // side is the random angle the runner drew for this strike.
            RpcPlayEffect((SpellEffectType)Fx.MegumiGardenStrikeCode, ((MonoBehaviour)npc).transform.position,
                new Quaternion((float)npc.netId, (float)kind, side, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation) {
            // Floats above 0.5 read back as sunk, and ids and kinds are recovered with RoundToInt.
            if (effectType == (SpellEffectType)Fx.MegumiGardenCode)
                Fx.MegumiGarden(position, rotation.x, rotation.y);
            else if (effectType == (SpellEffectType)Fx.MegumiSinkCode)
                Fx.MegumiSink(MegumiHelpers.PawnById((uint)Mathf.RoundToInt(rotation.z)), position, rotation.x > 0.5f, rotation.y, rotation.w);
            else if (effectType == (SpellEffectType)Fx.MegumiGardenStrikeCode)
                Fx.MegumiGardenStrike(position, (uint)Mathf.RoundToInt(rotation.x),
                    Mathf.RoundToInt(rotation.y), rotation.z, spellData != null ? spellData.impactEvent : default(EventReference));
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
