using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// MALEVOLENT SHRINE. One cast opens a field around the caster's feet for a
    /// set time and radius. The server-side runner deals the cuts; this spell
    /// carries the field's opening, its slashes, its sweeps and its end to
    /// every client.
    /// </summary>
    public class SukunaShrineSpell : Spell
    {
        /// <summary>
        /// Each id is matched in the effect handler below; all four differ from the other Sukuna
        /// effects 11301–11303.
        /// </summary>
        const int ShrineEffect = Fx.SukunaShrineCode;
        const int ShrineSlashEffect = Fx.SukunaShrineSlashCode;
        const int ShrineSweepEffect = Fx.SukunaShrineSweepCode;
        const int ShrineEndEffect = Fx.SukunaShrineEndCode;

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
                float duration = Mathf.Clamp(Cfg.SukunaShrineDuration.Value, 1f, 60f);
                float radius = Mathf.Clamp(Cfg.SukunaShrineRadius.Value, 4f, 60f);

                Vector3 feet = casterPawn.transform.position;
                // The field faces where the caster is already pointing.
                Vector3 origin, dir;
                PokeAim.Get(casterPawn, out origin, out dir);
                // Only the horizontal part of the aim is kept, so the field's facing is a yaw
                // alone.
                float facing = Quaternion.LookRotation(DomainHelpers.Flat(dir)).eulerAngles.y;

                SukunaShrineRunner.Begin(this, casterPawn, NetworkcasterIdentity,
                    feet, radius, duration);
                // x is the radius, y the duration, z the facing yaw in degrees, and w the caster's
                // netId as a float, exact only up to 2^24.
                RpcPlayEffect((SpellEffectType)ShrineEffect, feet, new Quaternion(radius, duration, facing, casterPawn.netId));
                Plugin.Log.LogInfo($"Malevolent Shrine: {radius:0}m for {duration:0}s.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Malevolent Shrine failed: " + e);
            }
        }

        public void SvSlash(Vector3 point, Vector3 dir)
        {
            // The direction travels as a look rotation; receivers without a camera recover it with
            // rotation * forward.
            RpcPlayEffect((SpellEffectType)ShrineSlashEffect, point, Quaternion.LookRotation(dir));
        }

        public void SvSweep(Vector3 center, float radius)
        {
            RpcPlayEffect((SpellEffectType)ShrineSweepEffect, center, new Quaternion(radius, 0f, 0f, 0f));
        }

        public void SvEnd(uint casterId)
        {
            // Only the caster id is read for the end; the position is unused.
            RpcPlayEffect((SpellEffectType)ShrineEndEffect, Vector3.zero, new Quaternion(casterId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int e = (int)effectType;
            if (e == ShrineEffect)
            {
                // Rounded back to a uint, since the netId arrived as a float.
                Fx.SukunaShrine((uint)Mathf.RoundToInt(rotation.w), position, rotation.x, rotation.y, rotation.z);
                // The opening sound: every client plays it where the field opened.
                Fx.PlaySound(spellData != null ? spellData.customEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (e == ShrineSlashEffect)
            {
                // A single slash mark, drawn across the view when there is a
                // camera. position = point, rotation = the cut travel direction.
                Camera cam = Camera.main;
                // With a camera, the slash runs along the view ray to the point and the sent
                // direction is ignored.
                Vector3 travel = cam != null ? position - cam.transform.position : rotation * Vector3.forward;
                Fx.Slash(position, travel, Fx.SliceCore, Fx.SliceEdge,
                    Random.Range(0.8f, 1.3f), 2, 4);
                // Only about 35% of slashes play the impact sound.
                if (Random.value < 0.35f)
                    Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), position);
                return;
            }
            if (e == ShrineSweepEffect)
            {
                Fx.SukunaSweep(position, rotation.x);
                return;
            }
            if (e == ShrineEndEffect)
            {
                Fx.SukunaShrineEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
