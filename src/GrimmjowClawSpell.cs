/*
 * Performs a short-delayed horizontal slash in front of the caster. The server flattens the aim,
 * measures open distance from chest height, and schedules a box-shaped damage sweep for 0.15 s
 * later. It then broadcasts the chest position, the flat direction, the length and the width for
 * clients to draw the slash.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Grimmjow: Desgarron, slash.</summary>
    public class GrimmjowClawSpell : Spell
    {
        private const int ClawCode = Fx.GrimmjowClawCode;

        public override bool IsInstantCast { get { return true; } }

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
                NetworkIdentity caster = NetworkcasterIdentity;
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                Transform t = casterPawn.transform;
                // Unity returns a zero vector when normalizing a near-zero one, so aiming straight
                // up or down fails this check and falls back to the body's facing.
                Vector3 fwd = DomainHelpers.Flat(dir).normalized;
                if (fwd.sqrMagnitude < 0.01f) fwd = DomainHelpers.Flat(t.forward).normalized;
                Vector3 chest = t.position + Vector3.up * 1f;
                // The probe uses a 0.5 radius, and the result is kept at 1.5 m or more.
                float len = Mathf.Max(1.5f, Combat.FreeDistance(chest, fwd,
                    Mathf.Clamp(Cfg.GrimmjowClawRange.Value, 2f, 40f), 0.5f, t));
                float width = Mathf.Clamp(Cfg.GrimmjowClawWidth.Value, 1f, 15f);
                // Centred half the length plus 0.3 ahead, the box spans from 0.3 m to len + 0.3 m
                // in front of the chest.
                Vector3 center = chest + fwd * (len * 0.5f + 0.3f);
                // These locals are the values the delayed delegate captures.
                Vector3 forward = fwd;
                float length = len;
                OrihimeLater.Run(0.15f, "Desgarron", delegate
                {
                    var box = Combat.GatherBox(caster, center,
                        new Vector3(width * 0.5f, 1.3f, length * 0.5f),
                        Quaternion.LookRotation(forward), false);
                    int hit = OrihimeKit.StrikeAll(box, null, caster, chest,
                        Mathf.Max(0, Cfg.GrimmjowClawEnemyDamage.Value), Mathf.Max(0, Cfg.GrimmjowClawPlayerDamage.Value),
                        Mathf.Max(0, Cfg.GrimmjowClawPropDamage.Value), 12f);
                    Plugin.Log.LogInfo(string.Format("Desgarron hit {0} thing(s).", hit));
                });
                // Fwd has no vertical part, so only x and z are sent; the quaternion's other slots
                // carry length and width.
                RpcPlayEffect((SpellEffectType)ClawCode, chest, new Quaternion(fwd.x, fwd.z, len, width));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Desgarron failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == ClawCode)
            {
                Vector3 chest = position;
                // Rebuilds the flat direction with y set to zero, matching what the server
                // computed.
                Vector3 forward = new Vector3(rotation.x, 0f, rotation.y);
                float length = rotation.z, width = rotation.w;
                Fx.GrimmjowClaw(chest, forward, length, width,
                    spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
