/*
 * Strikes whatever the caster is aiming at, all worked out on the server. A ray goes from the
 * caster's look origin along the aim direction up to the configured range and stops at the first
 * hit that isn't the caster or this wand. An area is slashed there with the configured radius,
 * damage and force. Clients get one effect: the impact point as its position, the wand tip in xyz,
 * and whether anything was hit in w. Each client draws the bolt from a start point that PokeAim
 * works out from that tip.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Chidori — a long, straight lightning strike towards where you're
    /// aiming, hitting whatever's there. Server-authoritative: one raycast,
    /// then a capped slash where it lands.
    public class KakashiLightningSpell : Spell
    {
        private const SpellEffectType StrikeEffect = (SpellEffectType)Fx.KakashiLightningCode;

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
                Vector3 origin = casterPawn.LookOrigin;
                Vector3 dir = casterPawn.AimDirection;
                // A near-zero aim vector gives no usable direction, so the body's forward is used
                // instead.
                if (dir.sqrMagnitude < 0.0001f) dir = casterPawn.transform.forward;
                dir.Normalize();
                // Range is at least 1; when nothing valid is hit, end stays at full range.
                float range = Mathf.Max(1f, Cfg.KakashiLightningRange.Value);

                Vector3 end = origin + dir * range;
                var found = Physics.RaycastAll(origin, dir, range,
                    Physics.AllLayers, QueryTriggerInteraction.Ignore);
                // RaycastAll returns hits in no set order, so they are sorted nearest first before
                // the first valid one is taken.
                Array.Sort(found, (a, b) => a.distance.CompareTo(b.distance));
                foreach (var hit in found)
                {
                    if (hit.collider == null) continue;
                    // Colliders on the caster's own body are passed through.
                    if (hit.collider.transform.IsChildOf(casterPawn.transform)) continue;
                    var ni = hit.collider.GetComponentInParent<NetworkIdentity>();
                    if (ni != null && ni == netIdentity) continue;   // the wand itself
                    end = hit.point;
                    break;
                }

                // SlashArea returns how many targets it hit; the radius is never below 0.2.
                int hits = Combat.SlashArea(NetworkcasterIdentity, end, dir,
                    Mathf.Max(0.2f, Cfg.KakashiLightningRadius.Value),
                    Cfg.KakashiLightningEnemyDamage.Value, Cfg.KakashiLightningPlayerDamage.Value,
                    Cfg.KakashiLightningPropDamage.Value, Cfg.KakashiLightningForce.Value);

                //w is hit-flag; the wand tip (forwarded in xyz) is where
                //every client draws the strike from
                Vector3 tip = PokeAim.WandTip(this, out var wandTip) ? wandTip : origin;
                RpcPlayEffect(StrikeEffect, end, new Quaternion(tip.x, tip.y, tip.z, hits > 0 ? 1f : 0f));
                if (hits > 0) Plugin.Log.LogInfo($"Lightning hit {hits} target(s).");
            }
            catch (Exception e) { Plugin.Log.LogError("Lightning failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == StrikeEffect)
            {
                Vector3 start = PokeAim.StartPoint(this,
                    new Vector3(rotation.x, rotation.y, rotation.z));
                // w above 0.5 counts as a hit, matching the 1 or 0 the server sends.
                Fx.KakashiLightning(start, position, rotation.w > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
