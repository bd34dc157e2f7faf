using UnityEngine;

namespace JujutsuWand
{
    // Gaara's sand look: a shared grain texture, sand materials and sand colors.
    internal static class GaaraLook
    {
        private static Texture2D grain;
        public static Texture2D Grain
        {
            get
            {
                // Built once on first use and shared; callers must not destroy it.
                if (grain != null) return grain;
                var t = new Texture2D(64, 64, TextureFormat.RGBA32, true) { wrapMode = TextureWrapMode.Repeat,
                    filterMode = FilterMode.Bilinear, hideFlags = HideFlags.HideAndDontSave };
                grain = t;
                var px = new Color32[64 * 64];
                // A fixed seed gives the same grain in every session.
                var rng = new System.Random(9001);  // deterministic grain
                for (var i = 0; i < px.Length; i++)
                {
                    var roll = rng.NextDouble();
                    var bright = 0.8f + 0.2f * (float)rng.NextDouble();
                    // About 6% of pixels darken to 72% and about 3% brighten by 15%, capped at 1.
                    if (roll < 0.06) bright *= 0.72f;       // occasional denser grain
                    else if (roll > 0.97) bright = Mathf.Min(1f, bright * 1.15f);   // occasional glint
                    var b = (byte)Mathf.RoundToInt(Mathf.Clamp01(bright) * 255f);
                    px[i] = new Color32(b, b, b, 255);
                }
                t.SetPixels32(px);
                // The second argument makes the texture non-readable after upload, freeing CPU
                // memory.
                t.Apply(true, true);
                return t;
            }
        }

        // Sand material: a solid color with the grain texture tiled over it.
        public static Material Sand(Color c, float glow = 0.04f, float tiling = 3f, bool plain = false)
        {
            var m = Fx.Solid(c, glow, plain);
            try
            {
                if (Grain != null)
                {
                    GameLook.Pixel(Grain);
                    Fx.SetMainTexture(m, Grain, new Vector2(tiling, tiling));
                }
                Fx.SetSmoothness(m, 0.04f, -1f);
            }
            catch (System.Exception) { }
            return m;
        }

        // Blends from dark through mid to light sand as k goes from 0 to 1
        public static Color Shade(float k) =>
            k < 0.5f ? Color.Lerp(Fx.GaaraSandDark, Fx.GaaraSandMid, k * 2f)
                     : Color.Lerp(Fx.GaaraSandMid, Fx.GaaraSandLight, (k - 0.5f) * 2f);

        // Sand-colored dust, random between mid and light sand, with the given alpha
        public static Color Dust(float alpha)
        {
            var c = Color.Lerp(Fx.GaaraSandMid, Fx.GaaraSandLight, Random.value);
            c.a = alpha;
            return c;
        }

        // The spawned object with this network id on this client, or null.
        public static GameObject Find(uint netId)
        {
            // Network id 0 is treated as no object.
            if (netId != 0 && Mirror.NetworkClient.spawned.TryGetValue(netId, out var id) && id != null)
                return id.gameObject;
            return null;
        }
    }
}
