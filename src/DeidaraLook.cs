/*
 * creates clay materials: a solid colour from Fx.Solid with a shared 64×64 grey mottling texture.
 * The texture is generated on first use and reused by every later material.
 */
using System;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    // clay material for the clay figures: a low-frequency smudge mottling texture,
    // built once and cached.
    internal static class DeidaraLook
    {
        private static Texture2D smudge;
        /// <summary>
        /// lazily built; it is rebuilt only if the cached texture has been destroyed.
        /// </summary>
        private static Texture2D Smudge
        {
            get
            {
                if (smudge != null) return smudge;
                smudge = new Texture2D(64, 64, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
                var px = new Color32[64 * 64];
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        // each axis spans exactly one period, 0 to 2π, with whole-number
                        // frequencies, so the pattern tiles seamlessly under Repeat wrapping.
                        float fx = x / 64f * Mathf.PI * 2f, fy = y / 64f * Mathf.PI * 2f;
                        // v stays between 0.86 and 1.00, which gives bytes of about 219–255, a
                        // faint mottle near white.
                        float v = 0.93f + 0.04f * Mathf.Sin(fx * 2f + Mathf.Sin(fy * 3f)) + 0.03f * Mathf.Sin(fy * 5f + fx);
                        byte b = (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
                        px[y * 64 + x] = new Color32(b, b, b, 255);
                    }
                }
                smudge.SetPixels32(px);
                // builds mipmaps and then makes the texture non-readable, so its pixels cannot be
                // written again.
                smudge.Apply(true, true);
                return smudge;
            }
        }

        // solid clay colour with the smudge texture (pixel-filtered) and a low smoothness.
        public static Material Clay(Color c, float glow = 0.05f)
        {
            Material mat = Fx.Solid(c, glow, false);
            // if texturing or smoothness setup throws, the plain solid material is still returned.
            try
            {
                if (Smudge != null)
                {
                    GameLook.Pixel(Smudge);
                    Fx.SetMainTexture(mat, Smudge, Vector2.one);
                }
                Fx.SetSmoothness(mat, 0.32f, -1f);
            }
            catch (Exception) { }
            return mat;
        }
    }
}
