/*
 * Runs a helper-army spell on the server and shows it on every client. OnSpellActivate clamps the
 * configured values into a HelperArmySettings and hands them, with the caster, to
 * HelperArmyRunner.Begin. The charge is refunded when the decoy prefab is missing or Begin returns
 * zero. Each Sv method turns one helper event into an RpcPlayEffect: the effect code picks the
 * visual, and the event's values are packed into the Quaternion's components. On each client the
 * RPC override unpacks those components and calls the matching Fx routine.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// True Inverse Technique: Raise Dead. Portals open around the
    /// caster and armed helpers rise out of them and fight until their
    /// time is up.
    /// </summary>
    public class ShadowRaiseDeadSpell : Spell, IHelperArmySpell
    {
        /// <summary>
        /// These are effect codes cast to SpellEffectType. The override below checks them before
        /// falling back to the base handler, so a base code equal to one of them would never reach
        /// the base.
        /// </summary>
        private const int RaisePortalEffect = 8305;
        private const int HelperDressEffect = 8306;
        private const int HelperHitEffect = 8307;
        private const int HelperGoneEffect = 8308;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // The rest runs on the server only; clients see the cast through the RPCs below.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                HelperArmySettings settings = new HelperArmySettings
                {
                    Label = "Raise Dead",
                    Count = Mathf.Clamp(Cfg.RaiseDeadCount.Value, 1, 8),
                    Duration = Mathf.Clamp(Cfg.RaiseDeadDuration.Value, 3f, 300f),
                    Damage = Mathf.Max(0, Cfg.RaiseDeadDamage.Value),
                    PropDamage = Mathf.Max(0, Cfg.RaiseDeadPropDamage.Value),
                    HitsToBreak = Mathf.Max(1, Cfg.RaiseDeadHitsToBreak.Value),
                    OpenTime = 0.7f, RiseTime = 1.2f
                };
                // The portals can only open where there is room; with no
                // room at all the charge goes back.
                if (GameParts.DecoyPrefab == null ||
                    HelperArmyRunner.Begin(this, settings, casterPawn, NetworkcasterIdentity) == 0)
                {
                    // Refunds at least one charge, capped at MaxCharges. With 2 of 3 charges and
                    // chargePerCast 0, the count becomes min(3, 2 + 1) = 3.
                    SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                    Plugin.Log.LogWarning("Raise Dead: no room for the portals here, charge returned.");
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Raise Dead failed: " + e); }
        }

        // Hand every visual the server-authored moment the portal
        // starts rising.
        public void SvHelperSpot(Vector3 at, float riseAt)
        {
            // riseAt travels in the Quaternion's x and is read back as rotation.x in the handler;
            // the other components stay zero.
            RpcPlayEffect((SpellEffectType)RaisePortalEffect, at,
                new Quaternion(riseAt, 0f, 0f, 0f));
        }

        /// <summary>A helper has finished rising.</summary>
        public void SvHelperDress(Pawn decoy, float duration, float rise)
        {
            // The helper's netId, duration and rise time ride in x, y and z. The handler rounds x
            // back to a uint to find the helper.
            RpcPlayEffect((SpellEffectType)HelperDressEffect,
                decoy.transform.position,
                new Quaternion(decoy.netId, duration, rise, 0f));
        }

        public void SvHelperHit(Vector3 at, Vector3 dir)
        {
            // The hit direction goes in x, y and z and is rebuilt into a Vector3 for the slash.
            RpcPlayEffect((SpellEffectType)HelperHitEffect, at,
                new Quaternion(dir.x, dir.y, dir.z, 0f));
        }

        public void SvHelperGone(uint decoyId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)HelperGoneEffect, at,
                new Quaternion(decoyId, 0f, 0f, 0f));
        }

        /// <summary>
        /// Each branch returns, so only an unmatched code reaches the base handler.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            if (code == RaisePortalEffect)
            {
                Fx.RaisePortal(position, rotation.x);
                return;
            }
            if (code == HelperDressEffect)
            {
                Fx.Skeleton((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
                return;
            }
            if (code == HelperHitEffect)
            {
                Fx.Slash(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    new Color(0.95f, 0.95f, 0.88f), Fx.ShadowGreen, 0.7f, 1, 2);
                // Uses a default EventReference when spellData is missing.
                Fx.Smack(position, spellData != null ? spellData.impactEvent : default(EventReference));
                return;
            }
            if (code == HelperGoneEffect)
            {
                Fx.Crumble((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
