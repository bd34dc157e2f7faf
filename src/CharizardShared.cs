using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared pieces of the sun boost: its key, its colour, and the fire multiplier it grants.
    internal static class CharizardShared
    {
        public const string SunKey = "CharizardSun";

        public static readonly Color Flame = new Color(1f, 0.45f, 0.08f, 1f);

        /// <summary>
        /// Returns 1 when not boosted. The setting is clamped to 1–5, so the boost never weakens
        /// fire.
        /// </summary>
        public static float FireBonus(Pawn caster)
        {
            if (!CharizardKit.Boosted(SunKey, caster)) return 1f;

            return Mathf.Clamp(Cfg.CharizardSunFireBonus.Value, 1f, 5f);
        }
    }
}
