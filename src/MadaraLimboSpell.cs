/*
 * On the server, casting builds a HelperArmySettings and hands it to HelperArmyRunner. If there is
 * no decoy prefab, or Begin returns 0, the charge is refunded instead. The runner reports back
 * through the four Sv methods, and each one packs the caster's netId into one quaternion slot of
 * an RPC. Clients check that slot with Mine, so the swirl, hit and vanish effects play only on the
 * owner's screen. The clone dressing runs on every client and is only told whether the local
 * player owns it.
 */
using System;
using Mirror;
using Mirror.RemoteCalls;
using YAPYAP;
using BepInEx;
using UnityEngine;
using HarmonyLib;
using UnityEngine.UI;
using FMODUnity;
using System.Reflection.Emit;

namespace JujutsuWand
{
    public class MadaraLimboSpell : Spell, IHelperArmySpell
    {
        /// <summary>
        /// Set on the server at each cast before the runner starts, so the Sv callbacks it triggers
        /// carry this caster's netId.
        /// </summary>
        uint owner;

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
                owner = casterPawn.netId;
                int n = Mathf.Clamp(Cfg.MadaraLimboCount.Value, 1, 4);
                HelperArmySettings a = new HelperArmySettings
                {
                    Label = "Limbo", Count = n, Duration = Mathf.Clamp(Cfg.MadaraLimboDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.MadaraLimboDamage.Value), PropDamage = Mathf.Max(0, Cfg.MadaraLimboPropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.MadaraLimboHitsToBreak.Value),
                    OpenTime = 0.5f, RiseTime = 0.8f,
                    FanDegrees = Mathf.Max(30f, 18.5f * (n - 1)), Distances = new float[] { 2.4f, 1.8f, 1.2f },
                };
                if (GameParts.DecoyPrefab == null || HelperArmyRunner.Begin(this, a, casterPawn, NetworkcasterIdentity) == 0)
                    MadaraHelpers.Refund(this, "Limbo", "no room for the clone here");
            }
            catch (Exception e) { Plugin.Log.LogError("Limbo failed: " + e); }
        }

        /// <summary>
        /// Each Sv method puts the owner in a different slot (y, w, z, y in order), and the reads
        /// in the RPC handler below must stay in step with these constructors.
        /// </summary>
        public void SvHelperSpot(Vector3 at, float riseAt) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraLimboSpotCode, at, new Quaternion(riseAt, owner, 0f, 0f));
        public void SvHelperDress(Pawn decoy, float duration, float rise) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraLimboDressCode, decoy.transform.position,
                new Quaternion(decoy.netId, duration, rise, owner));
        public void SvHelperHit(Vector3 at, Vector3 dir) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraLimboHitCode, at, new Quaternion(dir.x, dir.z, owner, 0f));
        public void SvHelperGone(uint decoyId, Vector3 at) =>
            RpcPlayEffect((SpellEffectType)Fx.MadaraLimboGoneCode, at, new Quaternion(decoyId, owner, 0f, 0f));

        /// <summary>
        /// Compares an owner id carried as a float against the local pawn's netId. Values at or
        /// below 0.5 mean no owner, so an id of 0 never matches; 12.0 rounds to 12 and matches a
        /// local pawn with netId 12.
        /// </summary>
        static bool Mine(float ownerId)
        {
            Pawn p = Pawn.LocalInstance;
            return p != null && ownerId > 0.5f && p.netId == Mathf.RoundToInt(ownerId);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int t = (int)effectType;
            if (t == Fx.MadaraLimboSpotCode)
            {
                if (Mine(rotation.y)) Fx.MadaraLimboSwirl(position, rotation.x);
                return;
            }
            if (t == Fx.MadaraLimboDressCode)
            {
                Fx.MadaraLimboClone((uint)Mathf.RoundToInt(rotation.x), rotation.y, Mine(rotation.w));
                return;
            }
            if (t == Fx.MadaraLimboHitCode)
            {
                if (Mine(rotation.z))
                {
                    Vector3 at = position;
                    Fx.Smack(at, spellData == null ? default : spellData.impactEvent);
                    Fx.MadaraShadowBurst(position, 0.6f);
                }
                return;
            }
            if (t == Fx.MadaraLimboGoneCode)
            {
                if (Mine(rotation.y)) Fx.MadaraShadowBurst(position + Vector3.up, 1.2f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
