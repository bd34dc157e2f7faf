/*
 * A subclass of the shadow clone spell that supplies its own label and reads the clone count,
 * duration, scale and lure radius from config without clamping. The server calls SvAppear and
 * SvVanish, which send an effect code and a position over RpcPlayEffect. On clients the overridden
 * handler plays the tentacle burst with true for appearing and false for vanishing, and hands any
 * other code to the base class.
 */
using Mirror;
using UnityEngine;
using FMODUnity;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Octopus Clone: the shadow clone spell with its own label and settings, and a tentacle burst
    /// where the clones appear and where they vanish.
    /// </summary>
    public class KillerBOctopusCloneSpell : NarutoShadowCloneSpell
    {
        private const int CloneEffect = Fx.KillerBCloneAppearCode;
        private const int VanishEffect = Fx.KillerBCloneVanishCode;

        public override string CloneLabel     => "Octopus Clone";
        public override int    CloneCount     => Cfg.KillerBCloneCount.Value;
        public override float  CloneDuration  => Cfg.KillerBCloneDuration.Value;
        public override float  CloneScale     => Cfg.KillerBCloneScale.Value;
        public override float  CloneLureRadius => Cfg.KillerBCloneLureRadius.Value;

        public override void SvAppear(Vector3 at)
        {
            // These effects need only the position, so the rotation carries identity and is
            // ignored on receipt.
            RpcPlayEffect((SpellEffectType)CloneEffect, at, Quaternion.identity);
        }

        public override void SvVanish(Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)VanishEffect, at, Quaternion.identity);
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int e = (int)effectType;
            if (e == CloneEffect)
            {
                // Both bursts use spellData's impact event, or a default EventReference when
                // spellData is null.
                Fx.KillerBTentacleBurst(position, true, spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else if (e == VanishEffect)
            {
                Fx.KillerBTentacleBurst(position, false, spellData != null ? spellData.impactEvent : default(EventReference));
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
