/*
 * Spawns short-lived visuals (particle bursts, expanding rings, lightning bolts and swelling
 * primitives), each under a holder made by Holder. The holder's SoulReaperDrawLife destroys it
 * after its life or at any round start or end, so effects end without anyone tracking them.
 * SoulReaperRingFx, SoulReaperBoltFx and SoulReaperFadeFx animate from their own elapsed time,
 * mapped to a 0..1 progress. Burst, Ring, Bolt and Shape draw nothing when Fx.LineMaterial is
 * null.
 */
using System;
using System.Linq;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Short-lived drawings for the wand's effects. Each sits under a holder
    // that is destroyed on a timer or when the round changes.
    internal static class SoulReaperDraw
    {
        /// <summary>
        /// Every drawing hangs under one of these holders. SoulReaperDrawLife ends the holder on its timer or
        /// at a round change.
        /// </summary>
        public static GameObject Holder(string name, Vector3 at, float life)
        {
            GameObject go = new GameObject("MOD_" + name);
            go.transform.position = at;
            var life_ = go.AddComponent<SoulReaperDrawLife>();
            // Init enforces a floor of 0.05 s and subscribes to the round events, so the holder
            // dies at whichever comes first.
            life_.Init(life);
            return go;
        }

        public static void Burst(Vector3 at, Color c, int count, float speed,
                                 float size, float life, float gravity = 0f,
                                 Color? c2 = null)
        {
            if (Fx.LineMaterial == null) return;
            // Particle lifetimes are passed as at most life, and the holder lasts 0.3 s longer,
            // e.g. 1.3 s for life 1; the system's capacity is clamped to 1..300.
            var ps = Fx.NewParticles(Holder("W05Burst", at, life + 0.3f).transform, "p",
                                     Mathf.Clamp(count, 1, 300), gravity);
            for (int i = 0; i < count; i++)
            {
                // Random direction at 40–100% of speed, e.g. speed 5 gives a velocity magnitude of
                // 2 to 5.
                Vector3 v = UnityEngine.Random.onUnitSphere * speed * UnityEngine.Random.Range(0.4f, 1f);
                // Size varies 60–130% and lifetime 60–100% of the given values; with c2 set,
                // roughly half the particles take c2 instead of c.
                Fx.Emit(ps, at, v, size * UnityEngine.Random.Range(0.6f, 1.3f),
                        life * UnityEngine.Random.Range(0.6f, 1f),
                        c2 != null && UnityEngine.Random.value < 0.5f ? (Color)c2 : c);
            }
        }

        public static void Ring(Vector3 center, Vector3 axis, float from, float to,
                                Color c, float width, float life)
        {
            if (Fx.LineMaterial == null) return;
            GameObject go = Holder("W05Ring", center, life);
            LineRenderer lr = Fx.NewLine(go.transform, "ring");
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = 48;
            lr.alignment = LineAlignment.TransformZ;
            // SoulReaperRingFx works out the circle's plane from axis, places the points in its
            // Init, then redraws every frame.
            go.AddComponent<SoulReaperRingFx>().Init(lr, center, axis, from, to, c, width, life);
        }

        public static void Bolt(Vector3 a, Vector3 b, Color c, float width, float life,
                                float jag = 0.35f)
        {
            if (Fx.LineMaterial == null) return;
            GameObject go = Holder("W05Bolt", a, life);
            // SoulReaperBoltFx creates its own core and glow lines and keeps reshaping them
            // between a and b.
            go.AddComponent<SoulReaperBoltFx>().Init(a, b, c, width, life, jag);
        }

        // A solid shape that swells and fades.
        public static Transform Shape(PrimitiveType type, Vector3 at, Quaternion rot,
                                      Vector3 fromScale, Vector3 toScale, Color c,
                                      float life, float fadeAt = 0.5f)
        {
            if (Fx.LineMaterial == null) return null;
            GameObject go = Holder("W05Shape", at, life);
            go.transform.rotation = rot;
            // Each shape gets its own tinted material. SoulReaperFadeFx destroys it with the object.
            Material mat = Fx.Tinted(c);
            GameObject piece = GameObject.CreatePrimitive(type);
            // The primitive's collider is removed so the visual takes no part in physics or
            // raycasts.
            Collider col = piece.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            piece.transform.SetParent(go.transform, false);
            Renderer rend = piece.GetComponent<Renderer>();
            rend.sharedMaterial = mat;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // FadeFx sets the starting scale at once, so the shape never shows at the primitive's
            // default size.
            go.AddComponent<SoulReaperFadeFx>().Init(piece.transform, mat, fromScale, toScale, c,
                                              life, fadeAt);
            // The piece, not the holder, is returned, so a caller can reposition it or add
            // children while the holder's timer still ends it.
            return piece.transform;
        }

        public static Material Mat(Color c)
        {
            return Fx.LineMaterial != null ? Fx.Tinted(c) : null;
        }

        // A primitive under a parent, sharing a material, with no collider.
        // The parent scale carries through.
        public static Transform Piece(Transform parent, PrimitiveType type,
                                      Vector3 pos, Vector3 scale, Vector3 euler,
                                      Material mat)
        {
            // Unlike Shape, this adds no holder or timer; the piece lives as long as its parent,
            // and the material is only assigned, never destroyed here.
            GameObject piece = GameObject.CreatePrimitive(type);
            Collider col = piece.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            piece.transform.SetParent(parent, false);
            piece.transform.localPosition = pos;
            piece.transform.localScale = scale;
            piece.transform.localRotation = Quaternion.Euler(euler);
            Renderer rend = piece.GetComponent<Renderer>();
            rend.sharedMaterial = mat;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return piece.transform;
        }

        // Camera shake around a point.
        public static void Shake(Vector3 at, float reach, float strength)
        {
            Fx.Shake(at, reach, strength);
        }
    }

    // Destroys its object on a timer or as soon as the round changes.
    internal class SoulReaperDrawLife : MonoBehaviour
    {
        private float until;

        public void Init(float life)
        {
            // A life under 0.05 s is raised to 0.05, so even zero or negative values show for a
            // moment.
            until = Time.time + Mathf.Max(0.05f, life);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        public void Extend(float life)
        {
            // Only ever pushes the deadline later; e.g. with 2 s left, Extend(1) leaves it at 2 s.
            until = Mathf.Max(until, Time.time + life);
        }

        private void Kill()
        {
            // Unity's null check covers a round event arriving after the object has already been
            // destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // Particle and line renderers are skipped; of the rest, only materials whose names
                // start with MOD_W05 are destroyed.
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer) continue;
                Material m = r.sharedMaterial;
                if (m != null && m.name.StartsWith("MOD_W05", StringComparison.Ordinal))
                    UnityEngine.Object.Destroy(m);
            }
        }
    }

    // A circle that eases from one radius to another while it fades.
    internal class SoulReaperRingFx : MonoBehaviour
    {
        private LineRenderer lr;
        private Vector3 center;
        private Vector3 a, b;
        private float from, to, life, t;
        private Color c;
        private float width;

        public void Init(LineRenderer lr, Vector3 center, Vector3 axis, float from,
                         float to, Color c, float width, float life)
        {
            this.lr = lr; this.center = center;
            // A near-zero axis falls back to straight up, which gives a horizontal ring.
            axis = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.up;
            // Crossing with forward when the axis is near vertical avoids a near-zero cross
            // product with up.
            a = Vector3.Cross(axis, Mathf.Abs(axis.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(axis, a).normalized;
            this.from = from; this.to = to; this.c = c;
            this.width = width; this.life = Mathf.Max(0.05f, life);
            lr.useWorldSpace = true;
            // View alignment replaces the TransformZ set by SoulReaperDraw.Ring.
            lr.alignment = LineAlignment.View;
            Draw(0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            Draw(Mathf.Clamp01(t / life));
        }

        private void Draw(float k)
        {
            if (lr == null) return;
            // Ease-out: the radius covers most of its change early; at k = 0.5 it is 75% of the
            // way, e.g. from 1 to 5 gives 4.
            float r = Mathf.Lerp(from, to, 1f - (1f - k) * (1f - k));
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float ang = (float)i / n * Mathf.PI * 2f;
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
            // Opacity falls as 1 − k², slowly at first: 0.75 at half life, 0 at the end.
            Fx.SetLine(lr, c, 1f - k * k, width);
        }
    }

    // A lightning stroke that reshapes every few frames, flickers, and goes.
    internal class SoulReaperBoltFx : MonoBehaviour
    {
        private LineRenderer core, glow;
        private Vector3 a, b;
        private Color c;
        private float width, life, jag, t, next;

        public void Init(Vector3 a, Vector3 b, Color c, float width, float life, float jag)
        {
            this.a = a; this.b = b; this.c = c;
            this.width = width; this.life = Mathf.Max(0.05f, life); this.jag = jag;
            // Point count grows with length: a 4 m bolt gives 4 × 2.5 + 2 = 12 points, kept within
            // 3..60.
            int n = Mathf.Clamp(Mathf.RoundToInt(Vector3.Distance(a, b) * 2.5f) + 2, 3, 60);
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.positionCount = n;
            core = Fx.NewLine(transform, "core");
            core.positionCount = n;
            Shape();
        }

        private void Shape()
        {
            var pts = new Vector3[core.positionCount];
            Fx.Jagged(pts, a, b, jag);
            core.SetPositions(pts);
            glow.SetPositions(pts);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            if (Time.time >= next)
            {
                // Reshapes at most every 0.05 s whatever the frame rate; next starts at zero, so
                // the first Update reshapes too.
                next = Time.time + 0.05f;
                Shape();
            }
            // Random 0.6–1 brightness each frame, scaled down linearly to 0 over life.
            float flicker = UnityEngine.Random.Range(0.6f, 1f) * (1f - k);
            Fx.SetLine(core, Color.Lerp(c, Color.white, 0.6f), flicker, width);
            // The glow is four times wider and 70% as opaque, while the core is lifted 60% toward
            // white.
            Fx.SetLine(glow, c, flicker * 0.7f, width * 4f);
        }
    }

    // Scales one mesh and fades its material over its life.
    internal class SoulReaperFadeFx : MonoBehaviour
    {
        private Transform part;
        private Material mat;
        private Vector3 s0, s1;
        private Color c;
        private float life, fadeAt, t;

        public void Init(Transform part, Material mat, Vector3 s0, Vector3 s1, Color c,
                         float life, float fadeAt)
        {
            this.part = part; this.mat = mat; this.s0 = s0; this.s1 = s1; this.c = c;
            this.life = Mathf.Max(0.05f, life); this.fadeAt = Mathf.Clamp01(fadeAt);
            part.localScale = s0;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            if (part != null)
                part.localScale = Vector3.Lerp(s0, s1, 1f - (1f - k) * (1f - k));
            // Alpha stays 1 until fadeAt, then falls linearly to 0; with fadeAt 0.5, k = 0.75
            // gives 1 − 0.25 / 0.5 = 0.5. The 0.01 floor stops a division by zero when fadeAt is
            // 1.
            float a = k < fadeAt ? 1f : 1f - ((k - fadeAt) / Mathf.Max(0.01f, 1f - fadeAt));
            if (mat != null) Fx.SetColor(mat, new Color(c.r, c.g, c.b, c.a * a));
        }

        private void OnDestroy()
        {
            if (mat != null) Destroy(mat);
        }
    }
}
