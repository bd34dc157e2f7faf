/*
 * Summons temporary helpers through HelperArmyRunner and relays their visuals to clients. On the
 * server, OnSpellActivate builds HelperArmySettings from clamped config values and hands them,
 * with the caster, to HelperArmyRunner.Begin. If the decoy prefab is missing or Begin returns 0,
 * the spent charge is given back. The four Sv methods from IHelperArmySpell each turn a helper
 * event into an RpcPlayEffect with extra numbers packed into the quaternion, and the RPC override
 * unpacks them into the matching Fx call.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Raise Dead: portals open and skeleton helpers rise for a while. The whole thing is the
    // shared HelperArmyRunner. No room for the portals: the charge comes back.
    public class ShadowRaiseDeadSpell : Spell, IHelperArmySpell
    {
        /// <summary>
        /// The codes come from Fx, so the sending Sv methods and the receiving override below
        /// compare the same values.
        /// </summary>
        private const SpellEffectType PortalEffect = (SpellEffectType)Fx.RaisePortalCode;
        private const SpellEffectType SkeletonEffect = (SpellEffectType)Fx.SkeletonCode;
        private const SpellEffectType SkeletonHitEffect = (SpellEffectType)Fx.SkeletonHitCode;
        private const SpellEffectType SkeletonGoneEffect = (SpellEffectType)Fx.SkeletonCrumbleCode;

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
                // Config is clamped here: a configured count of 20 becomes 8, and a duration of 1
                // becomes 3 seconds.
                HelperArmySettings s = new HelperArmySettings
                {
                    Label = "Raise Dead",
                    Count = Mathf.Clamp(Cfg.RaiseDeadCount.Value, 1, 8),
                    Duration = Mathf.Clamp(Cfg.RaiseDeadDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.RaiseDeadDamage.Value),
                    PropDamage = Mathf.Max(0, Cfg.RaiseDeadPropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.RaiseDeadHitsToBreak.Value),
                    OpenTime = 0.7f, RiseTime = 1.2f,
                };

                // The prefab check short-circuits, so Begin never runs without a prefab, and a
                // return of 0 is treated as nothing spawned.
                if (GameParts.DecoyPrefab == null
                    || HelperArmyRunner.Begin(this, s, casterPawn, NetworkcasterIdentity) == 0)
                {
                    // Refund adds at least one charge and is capped at MaxCharges: with 2 of 3
                    // charges and chargePerCast 0, the result is 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogWarning("Raise Dead: no room for the portals here, charge returned.");
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Raise Dead failed: " + e); }
        }

        public void SvHelperSpot(Vector3 at, float riseAt)
        {
            // x carries riseAt for the portal effect.
            RpcPlayEffect(PortalEffect, at, new UnityEngine.Quaternion(riseAt, 0, 0, 0));
        }

        public void SvHelperDress(Pawn decoy, float duration, float rise)
        {
            // x holds the decoy netId as a float, y the duration and z the rise time; the client
            // rounds x back into an id.
            RpcPlayEffect(SkeletonEffect, decoy.transform.position,
                new UnityEngine.Quaternion(decoy.netId, duration, rise, 0));
        }

        public void SvHelperHit(Vector3 at, Vector3 dir)
        {
            // The hit direction travels in the quaternion's x, y and z.
            RpcPlayEffect(SkeletonHitEffect, at, new UnityEngine.Quaternion(dir.x, dir.y, dir.z, 0));
        }

        public void SvHelperGone(uint decoyId, Vector3 at)
        {
            RpcPlayEffect(SkeletonGoneEffect, at, new UnityEngine.Quaternion(decoyId, 0, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (effectType == PortalEffect)
            {
                Fx.RaisePortal(position, rotation.x);
                return;
            }
            if (effectType == SkeletonEffect)
            {
                // Rounding undoes the float packing of the netId done in SvHelperDress and
                // SvHelperGone.
                Fx.Skeleton((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
            }
            if (effectType == SkeletonHitEffect)
            {
                Fx.Slash(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    new Color(0.95f, 0.95f, 0.88f, 1f), Fx.ShadowGreen, 0.7f, 1, 2);
                Fx.Smack(position, spellData != null ? spellData.impactEvent : default);
                return;
            }
            if (effectType == SkeletonGoneEffect)
            {
                Fx.Crumble((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            // Any other code falls through to the base spell's effect handling.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
