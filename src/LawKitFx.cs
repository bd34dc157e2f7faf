// =================================================================
// One-shot visual animations for the spells built on the shared spell tools.
// Nothing is spawned while Fx.LineMaterial is missing.
// Each animation is a small component that plays its life curve and self-destructs;
// all of them die with the round (RoundEvents), like every other effect.
// =================================================================
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Base of the one-shot animations: counts its life, hands Tick the 0..1
    /// progress, owns the materials it tints and dies with the round.</summary>
    abstract class LawKitAnim : MonoBehaviour
    {
        /// <summary>
        /// Seconds since the animation started; Update adds Time.deltaTime each frame, and
        /// LawKitBoltFx also reads it to time its reshapes.
        /// </summary>
        protected float t;
        /// <summary>
        /// Stays 1 until Begin sets it, and Begin raises anything below 0.05 to 0.05, so t / life
        /// never divides by zero.
        /// </summary>
        protected float life = 1f;
        /// <summary>
        /// Lets Begin run more than once while attaching the RoundEvents handlers only once,
        /// matching the single removal in OnDestroy.
        /// </summary>
        bool begun;
        readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// k is t / life clamped to 0..1; each subclass redraws its whole frame from k alone.
        /// </summary>
        protected abstract void Tick(float k);

        protected void Begin(float life)
        {
            // Only the length can change on a later call. For example, Begin(0.02f) gives a life
            // of 0.05 seconds.
            this.life = Mathf.Max(0.05f, life);
            if (begun) return;
            begun = true;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        protected Material Mat(Color c)
        {
            // Each material made here is recorded so OnDestroy can destroy it; a material made
            // elsewhere and passed to Line or Part is not tracked.
            Material m = Fx.Tinted(c);
            mats.Add(m);
            return m;
        }

        protected LineRenderer Line(string name, Material mat, int points, bool loop = false)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            // A null material falls back to Fx.SoftLine.
            lr.sharedMaterial = mat != null ? mat : Fx.SoftLine;
            // A request for fewer than 2 points still gives a drawable 2-point line.
            lr.positionCount = Mathf.Max(2, points);
            lr.loop = loop;
            return lr;
        }

        protected GameObject Part(PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat, Transform parent = null)
        {
            // Parts default to this object's transform as parent, so destroying the animation
            // removes them too.
            return Fx.Part(parent != null ? parent : transform, type, pos, scale, euler, mat);
        }

        /// <summary>
        /// The check guards against RoundEvents calling into a component that Unity has already
        /// destroyed.
        /// </summary>
        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            // Once t reaches life, the object is destroyed without a final Tick, so the last frame
            // drawn has k just below 1 and a fade never shows exactly zero.
            if (t >= life) { Destroy(gameObject); return; }
            // A throwing Tick logs once and ends the animation instead of failing again every
            // frame.
            try { Tick(Mathf.Clamp01(t / life)); }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning(GetType().Name + " stopped: " + e.Message);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// An override that skips base.OnDestroy leaves the round handlers attached and the tinted
        /// materials alive.
        /// </summary>
        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }

    /// <summary>Entry points that spawn the animations below.</summary>
    static class LawKitFx
    {
        /// <summary>
        /// Each entry point makes a fresh GameObject and initialises the matching component on it,
        /// so several calls play side by side.
        /// </summary>
        public static void Flash(Vector3 at, Color c, float size, float life)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W15Flash").AddComponent<LawKitFlashFx>().Init(at, c, size, life);
        }

        public static void Ring(Vector3 at, Vector3 normal, Color c, float radius, float life, float width = 0.15f)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W15Ring").AddComponent<LawKitRingFx>().Init(at, normal, c, radius, life, width);
        }

        public static void Sparks(Vector3 at, Color c, int count, float speed, float size, float life, float gravity = 0.5f)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W15Sparks").AddComponent<LawKitSparksFx>().Init(at, c, count, speed, size, life, gravity);
        }

        public static void Bolt(Vector3 a, Vector3 b, Color c, float width, float life)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W15Bolt").AddComponent<LawKitBoltFx>().Init(a, b, c, width, life);
        }
    }

    /// <summary>A soft expanding light ball that fades — the classic impact pop.</summary>
    class LawKitFlashFx : LawKitAnim
    {
        Transform ball;
        Material mat;
        Color c;
        float size;

        public void Init(Vector3 at, Color c, float size, float life)
        {
            Begin(life);
            transform.position = at;
            this.c = c;
            this.size = size;
            mat = Mat(c);
            ball = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                        Vector3.zero, mat).transform;
        }

        protected override void Tick(float k)
        {
            // The square root makes growth fast early and slow late. At k = 0.25 the radius is
            // Lerp(0.2, 1, 0.5) = 0.6 × size.
            float r = Mathf.Lerp(0.2f, 1f, Mathf.Sqrt(k)) * size;
            ball.localScale = Vector3.one * r;
            // Alpha falls linearly from the colour's own alpha toward zero as k nears 1.
            Fx.SetColor(mat, new Color(c.r, c.g, c.b, c.a * (1f - k)));
        }
    }

    /// <summary>An expanding ring flat on a chosen plane, drawn as a looped soft line
    /// that widens and fades as it grows.</summary>
    class LawKitRingFx : LawKitAnim
    {
        LineRenderer lr;
        Vector3 a, b;
        Color c;
        float radius, width;

        public void Init(Vector3 at, Vector3 normal, Color c, float radius, float life, float width)
        {
            Begin(life);
            transform.position = at;
            if (normal.sqrMagnitude < 0.0001f) normal = Vector3.up;
            normal.Normalize();
            // a and b are perpendicular unit axes spanning the ring's plane. The helper axis
            // switches to forward for near-vertical normals, because crossing two nearly parallel
            // vectors gives a near-zero vector.
            a = Vector3.Cross(normal, Mathf.Abs(normal.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            b = Vector3.Cross(normal, a).normalized;
            this.c = c;
            this.radius = radius;
            this.width = width;
            lr = Line("ring", Fx.SoftLine, 40, true);
        }

        protected override void Tick(float k)
        {
            // Eases out with a factor of 1 − (1 − k)². At k = 0.5 the factor is 0.75, so three
            // quarters of the growth from 0.2 to radius is done.
            float r = Mathf.Lerp(0.2f, radius, 1f - (1f - k) * (1f - k)); // ease-out expand
            for (int i = 0; i < lr.positionCount; i++)
            {
                // The angle runs over i / positionCount of a full turn. With loop set, the last
                // point joins back to the first, so no closing duplicate is needed.
                float ang = (float)i / lr.positionCount * Mathf.PI * 2f;
                lr.SetPosition(i, transform.position + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
            // Opacity drops from 1 to 0 while the width doubles by the end.
            Fx.SetLine(lr, c, 1f - k, width * (1f + k));
        }
    }

    /// <summary>A brief burst of particles — impact detail. Bright-mixed colours,
    /// a little gravity.</summary>
    class LawKitSparksFx : LawKitAnim
    {
        ParticleSystem ps;

        public void Init(Vector3 at, Color c, int count, float speed, float size, float life, float gravity)
        {
            // The extra 0.1 s keeps the object alive past the longest particle, whose lifetime is
            // at most life × 1.
            Begin(life + 0.1f);
            transform.position = at;
            ps = Fx.NewParticles(transform, "sparks", Mathf.Clamp(count, 1, 300), gravity);
            for (int i = 0; i < count; i++)
            {
                Color cc = Color.Lerp(c, Color.white, Random.value * 0.4f);
                Fx.Emit(ps, at, Random.onUnitSphere * speed * Random.Range(0.4f, 1f),
                        size * Random.Range(0.6f, 1.3f), life * Random.Range(0.5f, 1f), cc);
            }
        }

        protected override void Tick(float k) { } // ps handles its own lifetime
    }

    /// <summary>A jagged electric bolt between two points that reshapes every few frames and
    /// fades.</summary>
    class LawKitBoltFx : LawKitAnim
    {
        LineRenderer core, glow;
        Vector3 a, b;
        Color c;
        float width, next;

        public void Init(Vector3 a, Vector3 b, Color c, float width, float life)
        {
            Begin(life);
            this.a = a; this.b = b; this.c = c; this.width = width;
            // The bolt gets two points per unit of distance, clamped to 4..40. A 5-unit bolt gets
            // 10 points; a 30-unit bolt gets 40.
            int pts = Mathf.Clamp(Mathf.RoundToInt(Vector3.Distance(a, b) * 2f), 4, 40);
            glow = Line("glow", Fx.SoftLine, pts);       // soft halo…
            core = Line("core", Fx.LineMaterial, pts);   // …with a hard core on top
            Shape();
        }

        void Shape()
        {
            int pts = core.positionCount;
            Vector3 d = b - a;
            // side is perpendicular to the bolt and to world up. For a vertical bolt the cross
            // product is about zero, so side falls back to right, and up is then perpendicular to
            // both.
            Vector3 side = Vector3.Cross(d.normalized, Vector3.up);
            if (side.sqrMagnitude < 0.001f) side = Vector3.right;
            side.Normalize();
            Vector3 up = Vector3.Cross(side, d.normalized);
            // The jitter amplitude is 5% of the length, clamped to 0.05..0.6; a 5-unit bolt gets
            // 0.25.
            float wobble = Mathf.Clamp(d.magnitude * 0.05f, 0.05f, 0.6f);
            for (int i = 0; i < pts; i++)
            {
                float t = (float)i / (pts - 1);
                // The endpoints keep zero offset, so the bolt always touches a and b exactly.
                Vector3 off = (i == 0 || i == pts - 1) ? Vector3.zero
                    : (side * Random.Range(-1f, 1f) + up * Random.Range(-1f, 1f)) * wobble;
                Vector3 p = a + d * t + off;
                core.SetPosition(i, p);
                glow.SetPosition(i, p);
            }
        }

        protected override void Tick(float k)
        {
            // next starts at 0, so the first Tick reshapes again. After that the bolt reshapes
            // about every 0.05 s of animation time, whatever the frame rate.
            if (t >= next) { next = t + 0.05f; Shape(); }
            // The core is drawn thin and pushed 60% toward white, while the glow is wider and
            // slightly dimmer beneath it.
            Fx.SetLine(core, Color.Lerp(c, Color.white, 0.6f), 1f - k, width * 0.35f);
            Fx.SetLine(glow, c, (1f - k) * 0.8f, width * 1.6f);
        }
    }
}
