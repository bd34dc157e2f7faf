using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared material handling for Jujutsu Wand's Kisame Sharp (Dagon-looking
    // Hiramekarei): the shared sculpt's graphite scale + white teeth are
    // repainted as living water + foam, and splashes use Dagon's foam droplets.
    internal static class KisameLook
    {
        public static readonly Color Water = new Color(0.32f, 0.66f, 1f, 0.55f);
        public static readonly Color Foam = new Color(0.92f, 0.97f, 1f, 0.85f);
        public static readonly Color Scale = new Color(0.33f, 0.44f, 0.54f, 1f);
        public static readonly Color ScaleLight = new Color(0.47f, 0.58f, 0.66f, 1f);
        public static readonly Color BladeCore = new Color(0.24f, 0.32f, 0.41f, 1f);
        public static readonly Color Tooth = new Color(0.9f, 0.9f, 0.84f, 1f);
        public static readonly Color Grip = new Color(0.12f, 0.1f, 0.09f, 1f);
        public static readonly Color GripWrap = new Color(0.20f, 0.25f, 0.31f, 1f);
        public static readonly Color Fin = new Color(0.24f, 0.32f, 0.42f, 1f);
        public static readonly Color FinBelly = new Color(0.62f, 0.68f, 0.74f, 1f);
        public static readonly Color Drain = new Color(0.4f, 1f, 0.78f, 1f);

        /// <summary>
        /// Colours go through the same palette as the Dagon sculpts.
        /// </summary>
        public static Material Solid(Color c, float glow) { return DagonPalette.Get(c, glow); }

        // foamy water where the scaffold was graphite, foam where teeth were
        public static void Rewater(Transform root, Material water, Material foam, Material eye)
        {
            if (root == null) return;
            // Matching is by material reference. Only renderers holding exactly these palette
            // materials count as teeth or eyes.
            Material teeth = DagonPalette.Get(DagonPalette.Teeth, 0.25f);
            Material sclera = DagonPalette.Get(DagonPalette.Eye, 0f);
            // The true argument includes inactive children, so hidden parts are repainted too.
            Renderer[] rs = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < rs.Length; i++)
            {
                Material m = rs[i].sharedMaterial;
                // Anything that is neither teeth nor sclera becomes water, whatever material it
                // had.
                rs[i].sharedMaterial = m == teeth ? foam : (m == sclera ? eye : water);
                // Shadows are turned off on every renderer, matched or not.
                rs[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rs[i].receiveShadows = false;
            }
        }

        private static ParticleSystem splashes;

        // one shared persistent FX object so splashes keep animating after
        // their source is gone
        public static void SplashAt(Vector3 at, float size)
        {
            // Unity's null check also recreates the system if its object was destroyed.
            if (splashes == null)
            {
                GameObject dummy = new GameObject("MOD_KisameSplashes");
                // It survives scene loads, and all callers share one 1500-particle system.
                Object.DontDestroyOnLoad(dummy);
                splashes = Fx.DagonDroplets(dummy.transform, 1500);
            }
            Fx.DagonSplash(splashes, at, size, Vector3.up * 1.5f);
        }
    }
}
