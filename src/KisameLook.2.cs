using UnityEngine;

namespace JujutsuWand
{
    // K$shared colours and helpers for everything kisame added to the game: her shark bomb
    // and the splashes it throws.
    internal static class KisameLook
    {
        public static readonly Color Water = new Color(0.32f, 0.66f, 1f, 0.55f);
        public static readonly Color Foam = new Color(0.92f, 0.97f, 1f, 0.85f);
        public static readonly Color Scale = new Color(0.33f, 0.44f, 0.54f, 1f);
        public static readonly Color ScaleLight = new Color(0.47f, 0.58f, 0.66f, 1f);
        public static readonly Color BladeCore = new Color(0.24f, 0.32f, 0.41f, 1f);
        public static readonly Color Tooth = new Color(0.9f, 0.9f, 0.84f, 1f);
        public static readonly Color Grip = new Color(0.12f, 0.1f, 0.09f, 1f);
        public static readonly Color GripWrap = new Color(0.2f, 0.25f, 0.31f, 1f);
        public static readonly Color Fin = new Color(0.24f, 0.32f, 0.42f, 1f);
        public static readonly Color FinBelly = new Color(0.62f, 0.68f, 0.74f, 1f);
        public static readonly Color Drain = new Color(0.4f, 1f, 0.78f, 1f);

        /// <summary>
        /// Equal colours and glow values share one material.
        /// </summary>
        public static Material Solid(Color c, float glow)
        {
            // routed through the palette so equal colours share one material
            return DagonPalette.Get(c, glow);
        }

        // walked once afterwards rather than threading materials through GameObjectBuilder
        // and its cache: anything that matched the neutral teeth swatch becomes foam, the
        // eyes stay eyes, the rest becomes sea
        public static void Rewater(Transform root, Material water, Material foam, Material eye)
        {
            if (root == null)
                return;
            // Compared by reference, so this depends on the palette giving back the same instance
            // for the same colour and glow.
            Material teeth = DagonPalette.Get(DagonPalette.Teeth, 0.25f);
            Material lens = DagonPalette.Get(DagonPalette.Eye, 0f);
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                Material m = r.sharedMaterial;
                r.sharedMaterial = m == teeth ? foam : (m == lens ? eye : water);
                // Shadows are turned off for the see-through water body.
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
        }

        private static ParticleSystem splashes;

        public static void SplashAt(Vector3 at, float size)
        {
            // One shared particle system kept across scene loads carries every splash, so calls
            // don't each create an object.
            if (splashes == null)
            {
                GameObject go = new GameObject("MOD_KisameSplashes");
                UnityEngine.Object.DontDestroyOnLoad(go);
                splashes = Fx.DagonDroplets(go.transform, 1500);
            }
            Fx.DagonSplash(splashes, at, size, Vector3.up * 1.5f);
        }
    }
}
