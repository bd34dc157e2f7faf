/*
 * Builds three cached materials: bark and coat from a procedurally generated wood grain texture,
 * and leaves from a plain green. Each property creates its material on first use and reuses it
 * afterwards. Textures are kept apart from materials, so a lost material is rebuilt on the
 * existing texture. Both are flagged HideAndDontSave, so they are kept out of scenes and survive
 * scene unloads.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Shared procedural wood materials: a varnished bark grain, a coat grain
    /// and plain leaf green, each built once and reused.
    /// </summary>
    internal static class YamatoWood
    {
        static Material bark, leaves, coat;
        static Texture2D barkTex, coatTex;

        public static Material Bark
        {
            get
            {
                if (bark == null)
                {
                    if (barkTex == null)
                    {
                        // A taller 64x128 texture with 7 rings across its width.
                        barkTex = Grain(64, 128,
                            new Color(0.24f, 0.15f, 0.08f),
                            new Color(0.42f, 0.28f, 0.15f),
                            new Color(0.58f, 0.42f, 0.25f), 7f);
                    }

                    // A dim emission, 0.18 of a brown, keeps the grain from going black in shade.
                    bark = Make(barkTex, new Color(0.32f, 0.2f, 0.1f) * 0.18f);
                }

                return bark;
            }
        }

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
                            new Color(0.74f, 0.57f, 0.36f), 5f);
                    }

                    coat = Make(coatTex, new Color(0.45f, 0.3f, 0.16f) * 0.16f);
                }

                return coat;
            }
        }

        internal static Material Make(Texture2D tex, Color emission)
        {
            // A white base lets the texture's colours show unchanged.
            var m = Fx.Solid(Color.white, 0f, false);
            m.hideFlags = HideFlags.HideAndDontSave;
            GameLook.Pixel(tex);
            Fx.SetMainTexture(m, tex, Vector2.one);
            Fx.SetSmoothness(m, 0.08f, -1f);
            Fx.SetEmission(m, emission);
            return m;
        }

        /// <summary>
        /// Wood grain as stripes across u, bent by noise, with lighter knots laid over them.
        /// </summary>
        internal static Texture2D Grain(
            int w, int h, Color dark, Color mid, Color light, float rings)
        {
            var t = new Texture2D(w, h, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave
            };

            var pixels = new Color32[w * h];
            // A random phase makes each generated texture differ.
            var phase = UnityEngine.Random.Range(0f, 100f);
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var u = (float)x / w;
                    var v = (float)y / h;
                    // Sampling the noise around a circle in u makes the left and right edges
                    // match, so the texture tiles horizontally.
                    var around = Mathf.Cos(u * Mathf.PI * 2f);
                    var across = Mathf.Sin(u * Mathf.PI * 2f);
                    var wobble = Mathf.PerlinNoise(
                        phase + around * 1.4f, v * 2.6f + across * 1.4f);

                    // A grain of 0 gives the dark colour and 1 the mid colour.
                    var grain = Mathf.Sin((u * rings + wobble * 2.2f) * Mathf.PI * 2f) * 0.5f + 0.5f;
                    var knot = Mathf.PerlinNoise(phase * 1.7f + around * 5f + across * 3f, v * 1.3f);

                    var c = Color.Lerp(dark, mid, grain);
                    // Knot noise above 0.58 blends toward the light colour, reaching it fully at
                    // about 0.965; for example, 0.75 gives a 0.44 blend.
                    c = Color.Lerp(c, light, Mathf.Clamp01((knot - 0.58f) * 2.6f));
                    pixels[y * w + x] = c;
                }
            }

            t.SetPixels32(pixels);
            // Builds mipmaps, then makes the texture unreadable from scripts.
            t.Apply(true, true);
            return t;
        }
    }
}
