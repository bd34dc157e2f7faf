/*
 * Builds a delayed burst around the caster. On the server it fixes a centre above the caster and
 * hands the damage to a DelayedBlast object, so the blast happens Delay seconds later. It then
 * broadcasts the orb count, the delay, the caster's yaw and the radius. Clients use these to build
 * an orb visual timed and sized to match.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Supernova: blood orbs gather round the caster, then burst, striking everything around.
    public class ChosoSupernovaSpell : CharmySpellBase
    {
        private const int Orbs = 8;
        /// <summary>
        /// Delay is the seconds before the blast. OrbDistance is used only by the client visual.
        /// Radius is the blast size.
        /// </summary>
        private const float Delay = 0.8f, OrbDistance = 1.6f, Radius = 6f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The centre is fixed at cast time, 1.2 m above the caster's position. It does not
                // follow the caster during the delay.
                Vector3 center = casterPawn.transform.position + Vector3.up * 1.2f;
                // The damage waits on its own object, so activation returns at once with nothing
                // struck yet.
                new GameObject("MOD_ChosoSupernova").AddComponent<DelayedBlast>().Init(NetworkcasterIdentity, center, Delay, Radius,
                    Cfg.SliceEnemyDamage.Value, Cfg.SlicePlayerDamage.Value, Cfg.SlicePropDamage.Value, Cfg.SliceForce.Value, "Supernova");
                // Orb count, delay, caster yaw and radius fill x, y, z and w of the rotation
                // argument.
                RpcPlayEffect((SpellEffectType)Fx.ChosoSupernovaCode, center, new Quaternion(Orbs, Delay, casterPawn.transform.eulerAngles.y, Radius));
            }
            catch (Exception ex) { Plugin.Log.LogError("Supernova failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ChosoSupernovaCode)
            {
                Sound(position);
                // Rounding x gives back the orb count of 8. y sets the visual's delay, and z and w
                // give the yaw and radius.
                new GameObject("MOD_ChosoNova").AddComponent<ChosoNovaFx>().Init(position, Mathf.RoundToInt(rotation.x), rotation.y, OrbDistance,
                    rotation.z, rotation.w, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
