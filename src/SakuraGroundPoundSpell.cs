/*
 * On the server, the cast picks a shockwave point a short step ahead along the flattened aim, as
 * far as the path is free. It settles that point on a nearby floor, then damages and pushes
 * everything within a configured radius through Combat.SmashArea. The result goes out as a
 * SakuraGroundPound effect whose Quaternion carries radius, facing yaw and caster size. Every
 * client plays it with the spell's impact sound.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wand Ground Pound — a shockwave a short step ahead of the caster, set down on the floor
    // below, damaging and knocking back everything within its radius.
    public class SakuraGroundPoundSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                Transform t = casterPawn.transform;
                // The caster's height scale, clamped to 0.2–3, scales the probe. At scale 2 it
                // starts at height 1.8 and looks 2.6 ahead.
                float sizeMult = Mathf.Clamp(t.lossyScale.y, 0.2f, 3f);
                Vector3 eye;
                Vector3 aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                Vector3 flat = DomainHelpers.Flat(aim);

                // Where the shockwave starts: a short step ahead as far as nothing blocks
                // (scaled with the caster), dropped to a floor when one is near below.
                float dist = Combat.FreeDistance(t.position + Vector3.up * 0.9f * sizeMult,
                    flat, 1.3f * sizeMult, 0.2f, t);
                // The step stops 0.3 short of the free distance and is at most 1 times the size. A
                // free 1.3 at size 1 gives a step of 1; a free 0.2 gives 0, so the wave starts
                // under the caster.
                float shrink = Mathf.Clamp(dist - 0.3f, 0f, 1f * sizeMult);
                Vector3 point = t.position + flat * shrink;
                Vector3 floor = Combat.FloorBelow(point + Vector3.up * 1f, t, 3f);
                // A floor found more than 0.6 above or 2.5 below the step point is ignored, and
                // the step point itself is used.
                if (floor.y > point.y + 0.6f || floor.y < point.y - 2.5f)
                {
                    floor = point;
                }

                float radius = Mathf.Clamp(Cfg.GroundPoundRadius.Value, 1f, 30f);
                // Negative config values are raised to 0, so damage and force never go below zero;
                // the hit count is only logged.
                int hits = Combat.SmashArea(NetworkcasterIdentity, floor, radius,
                    Mathf.Max(0, Cfg.GroundPoundEnemyDamage.Value),
                    Mathf.Max(0, Cfg.GroundPoundPlayerDamage.Value),
                    Mathf.Max(0, Cfg.GroundPoundPropDamage.Value),
                    Mathf.Max(0f, Cfg.GroundPoundForce.Value),
                    0.5f);

                // Yaw in degrees from the flat aim, with +z as 0 and +x as 90.
                float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                RpcPlayEffect(Fx.SpellEffectType.SakuraGroundPound, floor,
                    new Quaternion(radius, yaw, sizeMult, 0f));
                Plugin.Log.LogInfo("Ground Pound hit " + hits + " thing(s).");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ground Pound failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.SpellEffectType.SakuraGroundPound)
            {
                Transform casterWho = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
                // Without spellData the effect plays with a default EventReference.
                Fx.SakuraGroundPound(position, rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default(EventReference), casterWho);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

}
