/*
 * Builds the shared look for Konan's paper effects: the palette, a cached scrap texture and
 * material, and helpers that make particle systems for scraps and emit them. Flurry uses these to
 * spray a self-destroying burst of scraps. BodyForward gives a flat facing direction for a pawn.
 * Smooth is a smoothstep ease. Everything needs Fx.LineMaterial, and without it the material is
 * null and no flurry is made.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Shared stuff for Konan: the paper-scrap look and a small helper for getting
    /// where someone is facing.</summary>
    internal static class KonanPaper
    {
        public static readonly Color Sheet = new Color(0.97f, 0.96f, 0.92f, 1f);
        public static readonly Color Shade = new Color(0.86f, 0.87f, 0.91f, 1f);
        public static readonly Color Edge = new Color(0.62f, 0.78f, 1f, 1f);
        public static readonly Color Ink = new Color(0.68f, 0.1f, 0.12f, 1f);

        private static Material scrap;

        /// <summary>A small white rectangle with a darker border and a darker diagonal,
        /// built once and cached.</summary>
        public static Material ScrapMaterial
        {
            get
            {
                if (scrap != null)
                {
                    return scrap;
                }
                if (Fx.LineMaterial == null)
                {
                    // Not cached here, so a later read tries again once the base material exists.
                    return null;
                }
                var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false)
                {
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = FilterMode.Point,
                    hideFlags = HideFlags.HideAndDontSave
                };
                var pixels = new Color32[16 * 16];
                for (int y = 0; y < 16; y++)
                {
                    for (int x = 0; x < 16; x++)
                    {
                        // Opaque pixels fill x 3–12 and y 1–14, a 10×14 sheet. The rest of the
                        // texture is transparent.
                        bool inSquare = x >= 3 && x <= 12 && y >= 1 && y <= 14;
                        if (!inSquare)
                        {
                            pixels[y * 16 + x] = new Color32(255, 255, 255, 0);
                            continue;
                        }
                        bool onBorder = x == 3 || x == 12 || y == 1 || y == 14;
                        // Distance from the line running from corner (3,1) to corner (12,14).
                        // Pixels within 0.55 of it form the diagonal crease.
                        float diag = Mathf.Abs(x - 3 - (y - 1) * 9f / 13f);
                        bool near = diag < 0.55f;
                        // Brightness is 200 on the border, 222 on the crease and 250 elsewhere,
                        // with blue 5 higher for a cool white.
                        byte v = onBorder ? (byte)200 : near ? (byte)222 : (byte)250;
                        pixels[y * 16 + x] = new Color32(v, v, (byte)Mathf.Min(255, v + 5), 255);
                    }
                }
                tex.SetPixels32(pixels);
                // No mipmaps, and the pixel copy on the CPU side is released, so the texture can't
                // be read back afterwards.
                tex.Apply(false, true);
                // Copies the base material and puts the scrap texture on the copy.
                scrap = new Material(Fx.LineMaterial)
                {
                    name = "MOD_KonanScrap",
                    hideFlags = HideFlags.HideAndDontSave,
                    mainTexture = tex
                };
                return scrap;
            }
        }

        /// <summary>A particle system tuned for flying paper scraps, with optional flutter
        /// noise that kicks them around while they coast.</summary>
        public static ParticleSystem Scraps(Transform parent, string name, int max, float gravity, float flutter)
        {
            var ps = Fx.NewParticles(parent, name, max, gravity);
            var renderer = ps.GetComponent<ParticleSystemRenderer>();
            var mat = ScrapMaterial;
            if (renderer != null && mat != null)
            {
                renderer.sharedMaterial = mat;
            }
            // A flutter of zero leaves the noise module off.
            if (flutter > 0f)
            {
                var noise = ps.noise;
                noise.enabled = true;
                noise.strength = flutter;
                noise.frequency = 0.7f;
                noise.scrollSpeed = 0.4f;
            }
            return ps;
        }

        /// <summary>One paper scrap at an exact position, velocity, size and life, with
        /// its own random start rotation and spin so nothing flies in lockstep.</summary>
        public static void Emit(ParticleSystem ps, Vector3 pos, Vector3 vel, float size, float life, Color color)
        {
            if (ps == null)
            {
                return;
            }
            var ep = new ParticleSystem.EmitParams
            {
                position = pos,
                velocity = vel,
                startSize = size,
                startLifetime = life,
                startColor = color,
                rotation = Random.Range(0f, 360f),
                angularVelocity = Random.Range(-540f, 540f),
                applyShapeToPosition = false
            };
            ps.Emit(ep, 1);
        }

        /// <summary>A full burst of tumbling paper scraps from a point — the flurry.</summary>
        public static void Flurry(Vector3 at, int count, float speed)
        {
            if (Fx.LineMaterial == null)
            {
                return;
            }
            var go = new GameObject("MOD_KonanFlurry");
            go.transform.position = at;
            // Ten extra capacity over the scraps emitted.
            var ps = Scraps(go.transform, "scraps", count + 10, 0.12f, 0.9f);
            for (int i = 0; i < count; i++)
            {
                Emit(ps, at + Random.insideUnitSphere * 0.4f,
                    Random.insideUnitSphere * speed + Vector3.up * speed * 0.3f,
                    Random.Range(0.07f, 0.14f), Random.Range(0.9f, 1.8f),
                    Random.value < 0.85f ? Sheet : Edge);
            }
            // The longest life is 1.8 s, so every scrap has ended before the object is destroyed
            // at 3 s.
            Object.Destroy(go, 3f);
        }

        /// <summary>Which way a pawn is visually facing, taken from its Animator visual when
        /// available and otherwise from its transform.</summary>
        public static Vector3 BodyForward(YAPYAP.Pawn pawn)
        {
            if (pawn == null)
            {
                return Vector3.forward;
            }
            try
            {
                var view = pawn.View;
                if (view != null && view.AnimatorTransform != null)
                {
                    var fwd = view.AnimatorTransform.forward;
                    fwd.y = 0f;
                    if (fwd.sqrMagnitude > 0.001f)
                    {
                        return fwd.normalized;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            var t = pawn.transform.forward;
            t.y = 0f;
            // A direction that is too close to vertical falls back to world forward.
            return t.sqrMagnitude > 0.001f ? t.normalized : Vector3.forward;
        }

        public static float Smooth(float k)
        {
            k = Mathf.Clamp01(k);
            // Smoothstep, 3k² − 2k³, on input clamped to 0–1. Example: 0.25 gives 0.15625, and 0.5
            // gives 0.5.
            return k * k * (3f - 2f * k);
        }
    }
}
