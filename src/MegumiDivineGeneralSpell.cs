/*
 * Casts a summon on the server. It first checks that the game's decoy prefab exists and that
 * MegumiHelpers.SpotInFront finds a spot ahead of the caster; if either check fails, the cast is
 * given back. Otherwise it starts MegumiGeneralRunner and broadcasts the ritual effect. The Sv
 * methods turn later events into effect broadcasts, packing ids, directions and numbers into the
 * Quaternion argument of RpcPlayEffect. The RpcPlayEffect override unpacks those same fields on
 * every client, dispatches on the effect code and passes any other code to the base spell.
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
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;
using YAPYAP.Multiplayer;

namespace JujutsuWand {
    // ---------------------------------------------------------------- THE DIVINE GENERAL: THE SPELL
    // Needs the game's decoy and a free spot in front of the caster; otherwise the cast is given back.
    public class MegumiDivineGeneralSpell : Spell {
        /// <summary>
        /// Sent in rotation.x of the ritual effect; RiseTime travels in rotation.z of the dress
        /// effect.
        /// </summary>
        public const float RitualTime = 1.5f;
        public const float RiseTime = 1.3f;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake() {
            // spellData is filled before base.Awake runs, and only when nothing has assigned it
            // already.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate() {
            base.OnSpellActivate();
            // Clients, and casts without a pawn, stop after the base activation; everything below
            // is server work.
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                if (GameParts.DecoyPrefab == null) {
                    MegumiHelpers.GiveBack(this, "Divine General", "the game's decoy isn't available");
                    return;
                }
                Vector3 spot;
                float facing;
                // Candidate distances are listed from farthest to nearest; spot and facing are
                // used only when this returns true.
                if (!MegumiHelpers.SpotInFront(casterPawn, new[] { 3.6f, 2.9f, 2.2f, 1.6f }, out spot, out facing)) {
                    MegumiHelpers.GiveBack(this, "Divine General", "no room for it here");
                    return;
                }
                MegumiGeneralRunner.Begin(this, casterPawn, base.NetworkcasterIdentity, spot, facing);
                // ritual length rides in x, the spot in y/z/w
                RpcPlayEffect((SpellEffectType)Fx.MegumiRitualCode, casterPawn.transform.position,
                    new Quaternion(RitualTime, spot.x, spot.y, spot.z));
            } catch (Exception e) {
                // The failure is only logged, and the cast is not given back here.
                Plugin.Log.LogError("Divine General failed: " + e);
            }
        }

        /// <summary>
        /// The general's netId rides in x as a float and is rounded back on receipt, so it
        /// round-trips exactly only up to 16,777,216.
        /// </summary>
        public void SvDress(Pawn general, float duration) {
            RpcPlayEffect((SpellEffectType)Fx.MegumiGeneralCode, general.transform.position,
                new Quaternion((float)general.netId, duration, RiseTime, 0f));
        }

        public void SvStrike(uint generalId, Vector3 at, Vector3 dir) {
            // The id sits in w here because x, y and z carry the strike direction.
            RpcPlayEffect((SpellEffectType)Fx.MegumiGeneralStrikeCode, at, new Quaternion(dir.x, dir.y, dir.z, (float)generalId));
        }

        public void SvState(uint generalId, Vector3 at, int state, float amount) {
            RpcPlayEffect((SpellEffectType)Fx.MegumiGeneralStateCode, at, new Quaternion((float)generalId, (float)state, amount, 0f));
        }

        public void SvGone(uint generalId, Vector3 at) {
            RpcPlayEffect((SpellEffectType)Fx.MegumiGeneralGoneCode, at, new Quaternion((float)generalId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation) {
            // Each branch reverses its sender's packing: a strike with w = 42.0 yields id 42 and
            // direction (x, y, z). Strikes use the impact sound and states the custom sound, with
            // a default EventReference when spellData is null.
            if (effectType == (SpellEffectType)Fx.MegumiRitualCode)
                Fx.MegumiRitual(base.NetworkcasterIdentity != null ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null,
                    position, rotation.x, new Vector3(rotation.y, rotation.z, rotation.w));
            else if (effectType == (SpellEffectType)Fx.MegumiGeneralCode)
                Fx.MegumiGeneral((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
            else if (effectType == (SpellEffectType)Fx.MegumiGeneralStrikeCode)
                Fx.MegumiGeneralStrike((uint)Mathf.RoundToInt(rotation.w), position, new Vector3(rotation.x, rotation.y, rotation.z),
                    spellData != null ? spellData.impactEvent : default(EventReference));
            else if (effectType == (SpellEffectType)Fx.MegumiGeneralStateCode)
                Fx.MegumiGeneralState((uint)Mathf.RoundToInt(rotation.x), position, Mathf.RoundToInt(rotation.y), rotation.z,
                    spellData != null ? spellData.customEvent : default(EventReference));
            else if (effectType == (SpellEffectType)Fx.MegumiGeneralGoneCode)
                Fx.MegumiGeneralGone((uint)Mathf.RoundToInt(rotation.x), position);
            else
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
