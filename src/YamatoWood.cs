/*
 * Provides three lazily built, cached materials for wood-styled objects. Bark and coat each come
 * from a procedural grain texture passed through Make, and leaves is a plain solid green. Textures
 * and materials are cached separately, so a material that has been destroyed is rebuilt on the
 * existing texture. Grain draws rings around the texture's width, bent by Perlin noise from a
 * random offset, with pale streaks blended in where a second noise is high.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    // Shared wood materials, each built once from a generated grain texture.
    internal static class YamatoWood
    {
        /// <summary>
        /// Each cache is rebuilt on the next access once it reads as null.
        /// </summary>
        private static Material bark;
        private static Material leaves;
        private static Material coat;
        private static Texture2D barkTex;
        private static Texture2D coatTex;

        // Dark bark with seven rings around the trunk.
        public static Material Bark
        {
            get
            {
                if (bark == null)
                {
                    if (barkTex == null)
                    {
                        // 64 across by 128 high, with seven ring periods across the width.
                        barkTex = Grain(64, 128,
                            new Color(0.24f, 0.15f, 0.08f),
                            new Color(0.42f, 0.28f, 0.15f),
                            new Color(0.58f, 0.42f, 0.25f),
                            7f);
                    }
                    // Emission is the bark tint scaled to 18%, a faint glow; the coat uses 16% of
                    // its own tint.
                    bark = Make(barkTex, new Color(0.32f, 0.2f, 0.1f) * 0.18f);
                }
                return bark;
            }
        }

        // A flat leaf green.
        public static Material Leaves
        {
            get
            {
                if (leaves == null)
                {
                    leaves = Fx.Solid(Fx.YamatoLeafGreen, 0.15f, false);
                    leaves.hideFlags = HideFlags.HideAndDontSave;
                }
                return leaves;
            }
        }

        // A lighter wood grain for the robe.
        public static Material Coat
        {
            get
            {
                if (coat == null)
                {
                    if (coatTex == null)
                    {
                        coatTex = Grain(64, 64,
                            new Color(0.45f, 0.31f, 0.18f),
                            new Color(0.62f, 0.45f, 0.27f),
                            new Color(0.74f, 0.57f, 0.36f),
                            5f);
                    }
                    coat = Make(coatTex, new Color(0.45f, 0.3f, 0.16f) * 0.16f);
                }
                return coat;
            }
        }

        internal static Material Make(Texture2D tex, Color emission)
        {
            // A white base, so the texture's own colours show unchanged.
            Material m = Fx.Solid(Color.white, 0f, false);
            m.hideFlags = HideFlags.HideAndDontSave;
            GameLook.Pixel(tex);
            Fx.SetMainTexture(m, tex, Vector2.one);
            Fx.SetSmoothness(m, 0.08f, -1f);
            Fx.SetEmission(m, emission);
            return m;
        }

        // Wood: rings around the trunk, twisted by noise so no two textures share a
        // grain, with lighter sap streaks.
        internal static Texture2D Grain(int w, int h, Color dark, Color mid, Color light, float rings)
        {
            // Repeat wrapping and mipmaps; HideAndDontSave keeps the texture out of the hierarchy
            // and unsaved.
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave
            };
            Color32[] px = new Color32[w * h];
            // A random noise offset gives each texture different grain.
            float off = UnityEngine.Random.Range(0f, 100f);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float u = x / (float)w;   // around the trunk
                    float v = y / (float)h;   // along it
                    // u is mapped onto a circle before sampling noise, so the noise matches at u =
                    // 0 and u = 1. Together with integer ring counts, this lets the texture tile
                    // around the trunk without a seam.
                    float wx = Mathf.Cos(u * Mathf.PI * 2f);
                    float wz = Mathf.Sin(u * Mathf.PI * 2f);
                    float twist = Mathf.PerlinNoise(off + wx * 1.4f, v * 2.6f + wz * 1.4f);
                    // rings sine periods across the width, shifted by up to 2.2 periods by the
                    // noise twist.
                    float ring = Mathf.Sin((u * rings + twist * 2.2f) * Mathf.PI * 2f) * 0.5f + 0.5f;
                    float sap = Mathf.PerlinNoise(off * 1.7f + wx * 5f + wz * 3f, v * 1.3f);
                    Color c = Color.Lerp(dark, mid, ring);
                    // Sap shows only where the second noise exceeds 0.58, and is fully pale at
                    // about 0.965. A value of 0.7 blends 31% toward light.
                    c = Color.Lerp(c, light, Mathf.Clamp01((sap - 0.58f) * 2.6f));
                    // Row-major index: each row of w pixels follows the previous.
                    px[y * w + x] = c;
                }
            }
            tex.SetPixels32(px);
            // Rebuilds the mipmaps and discards the CPU copy, so the pixels cannot be read or
            // changed afterwards.
            tex.Apply(true, true);
            return tex;
        }
    }
}
