using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Color-keyed material cache. These are the exact hues the creatures use
    // (a fixed set), so each color/glow pair is made once, reused forever, and
    // pinned against unloading instead of creating a fresh material per build.
    internal static class DagonPalette
    {
        // Fish palette (colorful).
        public static readonly Color[] FishColors = {
            new(0.15f, 0.62f, 0.64f, 1f), new(0.20f, 0.42f, 0.88f, 1f), new(0.78f, 0.83f, 0.88f, 1f),
            new(0.97f, 0.52f, 0.16f, 1f), new(0.96f, 0.84f, 0.24f, 1f), new(0.55f, 0.30f, 0.80f, 1f) };
        public static readonly Color Fin = new(0.20f, 0.30f, 0.42f, 1f);
        // Dagon set.
        public static readonly Color SharkGray = new(0.42f, 0.50f, 0.60f, 1f);
        public static readonly Color Belly = new(0.90f, 0.92f, 0.94f, 1f);
        public static readonly Color Mouth = new(0.55f, 0.10f, 0.13f, 1f);
        public static readonly Color Teeth = new(1.00f, 1.00f, 0.96f, 1f);
        public static readonly Color Eye = new(0.02f, 0.02f, 0.03f, 1f);
        public static readonly Color Gill = new(0.22f, 0.26f, 0.32f, 1f);
        public static readonly Color RayDark = new(0.18f, 0.25f, 0.36f, 1f);
        public static readonly Color Eel = new(0.34f, 0.42f, 0.18f, 1f);
        public static readonly Color EelBelly = new(0.78f, 0.74f, 0.36f, 1f);
        public static readonly Color Squid = new(0.88f, 0.42f, 0.56f, 1f);
        public static readonly Color SquidDark = new(0.58f, 0.20f, 0.36f, 1f);

        /// <summary>
        /// Keyed by colour and glow only, so every creature built with the same pair shares one
        /// material instance.
        /// </summary>
        static readonly Dictionary<long, Material> Cache = new Dictionary<long, Material>();

        public static Material Get(Color c, float glow)
        {
            Color32 c32 = c;
            // Key packs r, g and b into bits 40, 32 and 24 and glow times 1000 into the low 24
            // bits; alpha is ignored, so colours that differ only in alpha share one material.
            // Example: glow 0.15 stores 150.
            long key = ((long)c32.r << 40) | ((long)c32.g << 32) | ((long)c32.b << 24)
                       | (long)Mathf.Clamp(Mathf.RoundToInt(glow * 1000f), 0, 0xFFFFFF);
            // A cached entry whose material was destroyed compares equal to null and is rebuilt in
            // place.
            if (Cache.TryGetValue(key, out Material m) && m != null) return m;
            m = Fx.Solid(c, glow, false);
            // HideAndDontSave keeps the shared material alive across scene loads and out of
            // unused-asset unloading.
            if (m != null) m.hideFlags = HideFlags.HideAndDontSave;
            Cache[key] = m;
            return m;
        }
    }
}
