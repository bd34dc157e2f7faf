/*
 * Builds shared wood-themed materials lazily behind static properties, each one created on first
 * read and reused after that.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Shared materials for Hashirama's wood: the grained statue wood, pale
    /// wood, canopy green, vermilion, lacquer and glowing eyes. They are
    /// created once and kept alive.
    /// </summary>
    internal static class HashiramaWood
    {
        public static readonly Color Glow = new Color(0.62f, 0.86f, 0.42f, 1f);

        private static Material statue;
        public static Material Statue
        {
            get
            {
                // Unity's null test also treats a destroyed material as null, so the material is
                // rebuilt if needed. The grain texture is cached separately and reused in that
                // case.
                if (statue == null)
                {
                    if (statueTex == null)
                    {
                        statueTex = YamatoWood.Grain(64, 128,
                            new Color(0.30f, 0.19f, 0.10f),
                            new Color(0.47f, 0.31f, 0.17f),
                            new Color(0.60f, 0.43f, 0.26f), 4f);
                    }
                    statue = YamatoWood.Make(statueTex, new Color(0.40f, 0.26f, 0.13f) * 0.18f);
                }
                return statue;
            }
        }

        private static Material pale, canopy, vermilion, lacquer, eye;
        public static Material Pale
        {
            get { return pale != null ? pale : (pale = Keep(Fx.Solid(new Color(0.80f, 0.64f, 0.42f, 1f), 0.6f, false))); }
        }
        public static Material Canopy
        {
            get { return canopy != null ? canopy : (canopy = Keep(Fx.Solid(new Color(0.18f, 0.42f, 0.15f, 1f), 0.12f, false))); }
        }
        public static Material Vermilion
        {
            // Vermilion reads Red, which is declared later; static fields are initialised before
            // any getter can run, so Red is already set.
            get { return vermilion != null ? vermilion : (vermilion = Keep(Fx.Solid(Red, 0.3f, false))); }
        }
        public static Material Lacquer
        {
            get { return lacquer != null ? lacquer : (lacquer = Keep(Fx.Solid(new Color(0.07f, 0.06f, 0.06f, 1f), 0.05f, false))); }
        }
        public static Material Eye
        {
            get { return eye != null ? eye : (eye = Keep(Fx.Solid(new Color(0.55f, 1f, 0.45f, 1f), 1.4f, false))); }
        }
        public static readonly Color Red = new Color(0.86f, 0.17f, 0.08f, 1f);

        private static Texture2D statueTex;

        /// <summary>
        /// HideAndDontSave keeps each material out of the hierarchy and scene saves, and stops
        /// Unity from unloading it as unused, so the cached references stay valid.
        /// </summary>
        private static Material Keep(Material m)
        {
            if (m != null)
            {
                m.hideFlags = HideFlags.HideAndDontSave;
            }
            return m;
        }
    }
}
