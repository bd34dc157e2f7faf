/*
 * Black Asta form: casting on the server starts a per-pawn AstaFormRunner and broadcasts the
 * caster's netId, duration and speed. On clients only the caster's own machine applies the speed
 * and stamina boosts, while every client plays the visual. While the runner exists,
 * AstaFormRunner.Bonus returns a damage multiplier that other spells such as the thrust read, and
 * a PlayerHits filter scales the damage the pawn takes. The runner ends like the guard runner: on
 * timeout, death, server stop or any round start or end.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;
using YAPYAP.UI;
using YAPYAP.Spells;

namespace JujutsuWand
{
    public class AstaBlackSpell : YAPYAP.Spell
    {
        public override bool IsInstantCast => true;
        protected override void Awake() { if (spellData == null) spellData = SpellDataStore.Get(this); base.Awake(); }
        public override void OnSpellActivate()
        {
            base.OnSpellActivate(); if (!NetworkServer.active || casterPawn==null) return;
            try {
                float sec=Mathf.Clamp(Cfg.AstaBlackSeconds.Value,1,300);
                AstaFormRunner.Begin(casterPawn,sec);
                // x is the caster's netId, y the seconds clamped to 1..300, and z the speed
                // multiplier clamped to 1..3.
                RpcPlayEffect((SpellEffectType)Fx.AstaBlackCode,casterPawn.transform.position,new Quaternion((float)casterPawn.netId,sec,Mathf.Clamp(Cfg.AstaBlackSpeed.Value,1,3),0));
                Plugin.Log.LogInfo(string.Format("Black Asta for {0:0}s.", sec));
            } catch (Exception e) { Plugin.Log.LogError("Black Asta failed: " + e); }
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType==Fx.AstaBlackCode) {
                Pawn c=Who.Named(rotation.x,null);if(c==null)return;
                // The boosts are applied only on the client that owns the caster, and the visual
                // plays on every client.
                if(c.isLocalPlayer){SpeedBoost.Apply(c,"AstaBlack",rotation.z,rotation.y);StaminaBoost.Apply(c,rotation.y,"AstaBlack");}
                Fx.AstaBlack(c,rotation.y,spellData!=null?spellData.impactEvent:default(FMODUnity.EventReference)); return; }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal class AstaFormRunner : MonoBehaviour
    {
        static readonly Dictionary<Pawn, AstaFormRunner> Active = new Dictionary<Pawn, AstaFormRunner>();
        Pawn pawn; float until; string key;
        /// <summary>
        /// Returns the configured bonus clamped to 1..5 while the pawn has a live runner, and 1
        /// otherwise, so callers can always multiply by it.
        /// </summary>
        public static float Bonus(Pawn p) { AstaFormRunner r; return p != null && Active.TryGetValue(p, out r) && r != null ? Mathf.Clamp(Cfg.AstaBlackDamageBonus.Value, 1f, 5f) : 1f; }
        public static void Begin(Pawn pawn, float seconds)
        {
            // A recast only extends the end time to the later of the two, and never shortens it.
            AstaFormRunner old; if (Active.TryGetValue(pawn, out old) && old != null) { old.until = Mathf.Max(old.until, Time.time + seconds); return; }
            AstaFormRunner r = new GameObject("MOD_AstaForm").AddComponent<AstaFormRunner>();
            r.pawn = pawn; r.until = Time.time + seconds; r.key = "AstaBlack" + pawn.netId; Active[pawn] = r;
            // The filter is registered with priority 100 and keyed per netId, so OnDestroy removes
            // only this pawn's filter.
            PlayerHits.AddFilter(r.key, 100, r.Soften); RoundEvents.Started += r.Stop; RoundEvents.Ended += r.Stop;
        }
        /// <summary>
        /// Damage is multiplied by the taken factor clamped to 0..1 and then rounded. With 25
        /// damage at 0.5 the result is 12.5, which Mathf.RoundToInt rounds to 12.
        /// </summary>
        void Soften(PlayerHits.Hit hit) { if (hit != null && hit.Pawn == pawn) hit.Damage = Mathf.RoundToInt(hit.Damage * Mathf.Clamp(Cfg.AstaBlackDamageTaken.Value, 0f, 1f)); }
        void Stop() { if (this != null) Destroy(gameObject); }
        void Update() { if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject); }
        /// <summary>
        /// The Active entry is removed only if it still points at this runner.
        /// </summary>
        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; PlayerHits.RemoveFilter(key); AstaFormRunner r; if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn); }
    }

}
