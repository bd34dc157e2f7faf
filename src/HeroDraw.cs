/*
 * Spawns short-lived visual effects: particle bursts, spreading rings, flickering bolts and
 * scaling primitives, plus collider-free pieces for custom models. Each effect sits on a holder
 * object whose HeroLife component destroys it when its time runs out or when a round starts or
 * ends, and also clears materials on it whose names carry its prefix. HeroRingFx, HeroBoltFx and
 * HeroFadeFx animate their holder every frame from elapsed time divided by lifetime. Burst, Ring,
 * Bolt, Shape and Mat do nothing or return null while Fx.LineMaterial is missing.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    internal static class HeroDraw
    {
        /// <summary>
        /// The object gets a MOD_ prefix and a HeroLife, so every effect built on it is torn down
        /// by that component's timer or by the round events.
        /// </summary>
        public static GameObject Holder(string name, Vector3 at, float life)
        {
            GameObject g = new GameObject("MOD_" + name);
            g.transform.position = at;
            g.AddComponent<HeroLife>().Init(life);
            return g;
        }

        /// <summary>
        /// Emits count particles, each flung in a random direction at 40–100% of speed, with size
        /// scaled 60–130% and lifetime 60–100% of life; when c2 is given, about half of them take
        /// c2 instead of c.
        /// </summary>
        public static void Burst(Vector3 at, Color c, int count, float speed, float size, float life, float gravity = 0f, Color? c2 = null)
        {
            if (Fx.LineMaterial == null) return;
            // No particle lives longer than life, and the holder lasts 0.3 seconds beyond that, so
            // none is cut off; the count handed to the system is kept within 1 to 300.
            ParticleSystem ps = Fx.NewParticles(Holder("W16Burst", at, life + 0.3f).transform, "p", Mathf.Clamp(count, 1, 300), gravity);
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = UnityEngine.Random.onUnitSphere * speed * UnityEngine.Random.Range(0.4f, 1f);
                Fx.Emit(ps, at, dir, size * UnityEngine.Random.Range(0.6f, 1.3f), life * UnityEngine.Random.Range(0.6f, 1f), c2 != null && UnityEngine.Random.value < 0.5f ? c2.Value : c);
            }
        }

        /// <summary>
        /// HeroRingFx places the 48 points around axis, and loop joins the last point back to the
        /// first so the circle closes.
        /// </summary>
        public static void Ring(Vector3 center, Vector3 axis, float from, float to, Color c, float width, float life)
        {
            if (Fx.LineMaterial == null) return;
            GameObject g = Holder("W16Ring", center, life);
            LineRenderer lr = Fx.NewLine(g.transform, "ring");
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = true;
            lr.positionCount = 48;
            lr.alignment = LineAlignment.TransformZ;
            g.AddComponent<HeroRingFx>().Init(lr, center, axis, from, to, c, width, life);
        }

        public static void Bolt(Vector3 a, Vector3 b, Color c, float width, float life, float jag = 0.35f)
        {
            if (Fx.LineMaterial == null) return;
            GameObject g = Holder("W16Bolt", a, life);
            g.AddComponent<HeroBoltFx>().Init(a, b, c, width, life, jag);
        }

        /// <summary>
        /// Returns the primitive's transform so callers can move it, or null with no line material.
        /// The collider is removed so the visual never takes part in physics, and the tinted
        /// material passes to HeroFadeFx, which destroys it along with itself.
        /// </summary>
        public static Transform Shape(PrimitiveType type, Vector3 at, Quaternion rot, Vector3 fromScale, Vector3 toScale, Color c, float life, float fadeAt = 0.5f)
        {
            if (Fx.LineMaterial == null) return null;
            GameObject g = Holder("W16Shape", at, life);
            g.transform.rotation = rot;
            Material mat = Fx.Tinted(c);
            GameObject part = GameObject.CreatePrimitive(type);
            Collider col = part.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            part.transform.SetParent(g.transform, false);
            Renderer rnd = part.GetComponent<Renderer>();
            rnd.sharedMaterial = mat;
            rnd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            g.AddComponent<HeroFadeFx>().Init(part.transform, mat, fromScale, toScale, c, life, fadeAt);
            return part.transform;
        }

        /// <summary>
        /// Returns null while Fx.LineMaterial is missing, otherwise whatever Fx.Tinted gives for
        /// the colour.
        /// </summary>
        public static Material Mat(Color c)
        {
            return Fx.LineMaterial != null ? Fx.Tinted(c) : null;
        }

        /// <summary>
        /// Adds a collider-free primitive under parent, placed, scaled and rotated in parent-local
        /// space; unlike the effect helpers it has no timer and no check on Fx.LineMaterial.
        /// </summary>
        public static Transform Piece(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            GameObject p = GameObject.CreatePrimitive(type);
            Collider col = p.GetComponent<Collider>();
            if (col != null) UnityEngine.Object.Destroy(col);
            p.transform.SetParent(parent, false);
            p.transform.localPosition = pos;
            p.transform.localScale = scale;
            p.transform.localRotation = Quaternion.Euler(euler);
            Renderer rnd = p.GetComponent<Renderer>();
            rnd.sharedMaterial = mat;
            rnd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return p.transform;
        }

        public static void Shake(Vector3 at, float reach, float strength)
        {
            Fx.Shake(at, reach, strength);
        }
    }

    /// <summary>
    /// Lifetime owner for every effect holder: it destroys its object at a deadline or on any round
    /// start or end.
    /// </summary>
    internal class HeroLife : MonoBehaviour
    {
        private float until;

        public void Init(float life)
        {
            // Life is floored at 0.05 seconds, so a zero or negative value still gives the object
            // a brief moment.
            until = Time.time + Mathf.Max(0.05f, life);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // Keeps the holder alive for at least this much longer.
        public void Extend(float life)
        {
            // Never shortens the deadline: with 2 seconds left, Extend(1) changes nothing because
            // Max keeps the later time.
            until = Mathf.Max(until, Time.time + life);
        }

        private void Kill()
        {
            // A round event can reach this handler after Unity has destroyed the component, which
            // is why the null check comes first.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time >= until) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Unsubscribing is required so the static round events keep no handlers for destroyed
            // holders.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Materials made at draw time are the holder's to clear, and only its own.
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // Particle and line renderers are skipped; only the other renderers' materials are
                // checked against the prefix.
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer) continue;
                Material m = r.sharedMaterial;
                if (m != null && m.name.StartsWith("MOD_W16", StringComparison.Ordinal)) UnityEngine.Object.Destroy(m);
            }
        }
    }

    // A ring that spreads and fades.
    internal class HeroRingFx : MonoBehaviour
    {
        private LineRenderer lr;
        private Vector3 center;
        private Vector3 a;
        private Vector3 b;
        private float from;
        private float to;
        private Color c;
        private float width;
        private float life;
        private float t;

        public void Init(LineRenderer lr, Vector3 center, Vector3 axis, float from, float to, Color c, float width, float life)
        {
            this.lr = lr;
            this.center = center;
            // A near-zero axis falls back to straight up.
            axis = axis.sqrMagnitude > 0.0001f ? axis.normalized : Vector3.up;
            // Crossing with forward when the axis is nearly vertical keeps the cross product from
            // vanishing; a and b then form a perpendicular pair spanning the ring's plane.
            a = Vector3.Cross(axis, Mathf.Abs(axis.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(axis, a).normalized;
            this.from = from;
            this.to = to;
            this.c = c;
            this.width = width;
            this.life = Mathf.Max(0.05f, life);
            lr.useWorldSpace = true;
            // World-space points and camera-facing alignment replace whatever alignment the caller
            // set on the line.
            lr.alignment = LineAlignment.View;
            // Drawing once here puts the ring at its starting radius before the first Update.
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
            // Eases out: at k = 0.5 the radius has already covered 1 − 0.25 = 75% of the way from
            // from to to.
            float r = Mathf.Lerp(from, to, 1f - (1f - k) * (1f - k));
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Points are spaced evenly without repeating the start, because the loop closes
                // the gap.
                float ang = i / (float)n * Mathf.PI * 2f;
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
            // The fade term 1 − k² stays high early (0.75 at k = 0.5) and reaches 0 at the end of
            // life.
            Fx.SetLine(lr, c, 1f - k * k, width);
        }
    }

    // A jagged flash between two points.
    internal class HeroBoltFx : MonoBehaviour
    {
        private LineRenderer core;
        private LineRenderer glow;
        private Vector3 a;
        private Vector3 b;
        private Color c;
        private float width;
        private float life;
        private float jag;
        private float t;
        private float next;

        public void Init(Vector3 a, Vector3 b, Color c, float width, float life, float jag)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.width = width;
            this.life = Mathf.Max(0.05f, life);
            this.jag = jag;
            // One point per 0.4 units plus two, kept between 3 and 60: a 4-unit bolt gets 12
            // points, and a 30-unit bolt is capped at 60.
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
            // Core and glow share the same jagged points so the glow stays wrapped around the
            // core.
            Vector3[] pts = new Vector3[core.positionCount];
            Fx.Jagged(pts, a, b, jag);
            core.SetPositions(pts);
            glow.SetPositions(pts);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            // next starts at 0, so the first Update reshapes the bolt; after that the path is
            // redrawn every 0.05 seconds.
            if (Time.time >= next)
            {
                next = Time.time + 0.05f;
                Shape();
            }
            // Stutters rather than smooths in and out, since it has to read as lightning.
            float strobe = (UnityEngine.Random.Range(0.6f, 1f)) * (1f - k);
            // The core is pulled 60% toward white, and the glow is four times as wide at 70% of
            // the strobe; both dim to nothing as k reaches 1.
            Fx.SetLine(core, Color.Lerp(c, Color.white, 0.6f), strobe, width);
            Fx.SetLine(glow, c, strobe * 0.7f, width * 4f);
        }
    }

    // Something scaling up while fading.
    internal class HeroFadeFx : MonoBehaviour
    {
        private Transform part;
        private Material mat;
        private Vector3 s0;
        private Vector3 s1;
        private Color c;
        private float life;
        private float fadeAt;
        private float t;

        public void Init(Transform part, Material mat, Vector3 s0, Vector3 s1, Color c, float life, float fadeAt)
        {
            this.part = part;
            this.mat = mat;
            this.s0 = s0;
            this.s1 = s1;
            this.c = c;
            this.life = Mathf.Max(0.05f, life);
            // fadeAt is a fraction of life, clamped to 0–1.
            this.fadeAt = Mathf.Clamp01(fadeAt);
            part.localScale = s0;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            // Uses the same ease-out as the ring, so the scale covers 75% of the way by half its
            // life.
            if (part != null) part.localScale = Vector3.Lerp(s0, s1, 1f - (1f - k) * (1f - k));
            // Fully opaque until fadeAt, then falls linearly to 0: with fadeAt 0.5, k = 0.75 gives
            // 1 − 0.25/0.5 = 0.5. The 0.01 floor keeps fadeAt = 1 from dividing by zero.
            float alpha = k < fadeAt ? 1f : 1f - (k - fadeAt) / Mathf.Max(0.01f, 1f - fadeAt);
            if (mat != null) Fx.SetColor(mat, new Color(c.r, c.g, c.b, c.a * alpha));
        }

        private void OnDestroy()
        {
            // The material handed over by HeroDraw.Shape belongs to this component and is
            // destroyed with it.
            if (mat != null) UnityEngine.Object.Destroy(mat);
        }
    }
}
