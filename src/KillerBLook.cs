/*
 * Lazily builds one cached material per look, which every B-family part shares. Each property
 * creates its material through the solid-colour helper on first read, sets its smoothness and
 * optional metallic value, and returns that same instance afterwards. Later reads never build a
 * new one.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Killer B's corrupted ink kraken — shared materials, built once on first use
    // and reused by every spawn.
    internal static class KillerBLook
    {
        /// <summary>
        /// Backing caches, one per property; they stay null until that property is first read.
        /// </summary>
        private static Material skin, darkSkin, belly, sucker, ink, blade, grip, guard, eyeWhite, pupil;
        public static Material Skin      { get { return Get(ref skin, Fx.KillerBSkinColor, 0.12f, 0.45f); } }
        public static Material DarkSkin  { get { return Get(ref darkSkin, Fx.KillerBDarkSkinColor, 0.06f, 0.40f); } }
        public static Material Belly     { get { return Get(ref belly, Fx.KillerBBellyColor, 0.12f, 0.35f); } }
        public static Material Sucker    { get { return Get(ref sucker, Fx.KillerBSuckerColor, 0.18f, 0.5f); } }
        public static Material Ink       { get { return Get(ref ink, Fx.KillerBInkColor, 0f, 0.9f); } }
        /// <summary>
        /// Only Blade and Guard pass an explicit metallic value; the others leave Get's -1 default,
        /// which is passed straight through to Fx.SetSmoothness.
        /// </summary>
        public static Material Blade     { get { return Get(ref blade, new Color(0.82f, 0.85f, 0.9f), 0.2f, 0.85f, 0.7f); } }
        public static Material Grip      { get { return Get(ref grip, new Color(0.16f, 0.1f, 0.07f), 0.02f, 0.2f); } }
        public static Material Guard     { get { return Get(ref guard, new Color(0.78f, 0.62f, 0.24f), 0.15f, 0.7f, 0.5f); } }
        public static Material EyeWhite  { get { return Get(ref eyeWhite, new Color(0.97f, 0.95f, 0.86f), 0.35f, 0.8f); } }
        public static Material Pupil     { get { return Get(ref pupil, new Color(0.03f, 0.02f, 0.03f), 0f, 0.9f); } }

        private static Material Get(ref Material m, Color c, float glow, float smooth, float metal = -1f)
        {
            // Unity's overloaded null check also treats a destroyed material as null, so such a
            // material would be rebuilt here rather than returned.
            if (m != null) { return m; }
            m = Fx.Solid(c, glow, false);
            Fx.SetSmoothness(m, smooth, metal);
            return m;
        }
    }
}
