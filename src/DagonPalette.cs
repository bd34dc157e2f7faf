/*
 * Provides a shared cache of solid materials keyed by colour and glow, plus fixed colours for
 * fish, shark, ray, eel and squid parts. Get builds each material once through Fx.Solid and then
 * returns the cached one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    static class DagonPalette
    {
        // Solid materials are cached by colour and glow.
        static readonly Dictionary<long, Material> Cache = new Dictionary<long, Material>();
        /// <summary>
        /// Packs the 8-bit red, green and blue into bits 40, 32 and 24, and glow times 1000,
        /// clamped to 0..0xFFFFFF, into the low 24 bits. Example: a glow of 0.45 puts 450 in the
        /// low bits.
        /// </summary>
        public static Material Get(Color c, float glow)
        {
            Color32 k = (Color32)c;
            long key = ((long)k.r << 40) | ((long)k.g << 32) | ((long)k.b << 24) | Mathf.Clamp(Mathf.RoundToInt(glow * 1000f), 0, 0xFFFFFF);
            Material m;
            // A cached entry that is null or destroyed is rebuilt, so a failed Fx.Solid call is
            // retried on the next request.
            if (Cache.TryGetValue(key, out m) && m != null) return m;
            m = Fx.Solid(c, glow, false);
            // HideAndDontSave keeps the shared material out of the hierarchy and out of saving,
            // and away from unused-asset unloading.
            if (m != null) m.hideFlags = HideFlags.HideAndDontSave;
            Cache[key] = m;
            return m;
        }

        public static readonly Color[] FishColors =
        {
            new Color(0.15f, 0.62f, 0.64f, 1),     // teal
            new Color(0.20f, 0.42f, 0.88f, 1),     // blue
            new Color(0.78f, 0.83f, 0.88f, 1),     // silver
            new Color(0.97f, 0.52f, 0.16f, 1),     // orange
            new Color(0.96f, 0.84f, 0.24f, 1),     // yellow
            new Color(0.55f, 0.30f, 0.80f, 1),     // purple
        };

        public static readonly Color Fin = new Color(0.20f, 0.30f, 0.42f, 1);
        public static readonly Color SharkGray = new Color(0.42f, 0.50f, 0.60f, 1);
        public static readonly Color Belly = new Color(0.90f, 0.92f, 0.94f, 1);
        public static readonly Color Mouth = new Color(0.55f, 0.10f, 0.13f, 1);
        public static readonly Color Teeth = new Color(1f, 1f, 0.96f, 1);
        public static readonly Color Eye = new Color(0.02f, 0.02f, 0.03f, 1);
        public static readonly Color Gill = new Color(0.22f, 0.26f, 0.32f, 1);
        public static readonly Color RayDark = new Color(0.18f, 0.25f, 0.36f, 1);
        public static readonly Color Eel = new Color(0.34f, 0.42f, 0.18f, 1);
        public static readonly Color EelBelly = new Color(0.78f, 0.74f, 0.36f, 1);
        public static readonly Color Squid = new Color(0.88f, 0.42f, 0.56f, 1);
        public static readonly Color SquidDark = new Color(0.58f, 0.20f, 0.36f, 1);
    }
}
