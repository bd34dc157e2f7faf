using System;
using System.Collections.Generic;
using UnityEngine;
namespace JujutsuWand
{
    // The third wand's effects are drawn locally: glowing spheres, rings, trails and spark bursts.

    // common base for the third wand's effect objects - a set lifetime, owned materials, and going away with the round
    internal abstract class FriezaKitFx : MonoBehaviour
    {
        protected float life = 1f, t;
        protected readonly List<Material> mats = new List<Material>();
        ParticleSystem sparks;

        // one tinted material, destroyed with the effect
        protected Material Glow(Color c) { Material m = Fx.Tinted(c); mats.Add(m); return m; }

        // a soft line of the right number of points, to be warped each frame
        protected LineRenderer Line(string name, int points, Color c, float width)
        {
            LineRenderer lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = Fx.SoftLine;
            lr.positionCount = points;
            Fx.SetLine(lr, c, 1f, width);
            return lr;
        }

        // the shared spark shower for a beam or a burst
        protected ParticleSystem Sparks(int max, float gravity = 0f) => sparks != null ? sparks : (sparks = Fx.NewParticles(transform, "sparks", max, gravity));

        protected void Begin(float seconds)
        {
            // Life has a floor of 0.05 s, so Tick's k = t / life never divides by zero.
            life = Mathf.Max(0.05f, seconds);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        // the effect goes away when a round starts or ends
        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            // k runs from 0 toward 1 over the life; it never reaches 1, because reaching life
            // destroys the object first.
            try { Tick(t / life); }
            catch (Exception e) { Plugin.Log.LogWarning("A visual stopped early: " + e.Message); Destroy(gameObject); } // a visual must never throw inside Update - it would throw every frame
        }

        protected abstract void Tick(float k);

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats) if (m != null) Destroy(m); // the effect's own materials go with it
        }

        /// <summary>
        /// The given alpha scales the colour's own alpha after being clamped to 0..1.
        /// </summary>
        protected static void Fade(Material m, Color c, float alpha) => Fx.SetColor(m, new Color(c.r, c.g, c.b, c.a * Mathf.Clamp01(alpha)));

        // points around a circle, wobbling and rotating - a ring that looks alive rather than a drawn circle
        protected static void Circle(LineRenderer lr, Vector3 center, float radius) => Circle(lr, center, radius, Vector3.right, Vector3.forward, 0f, 0f);

        protected static void Circle(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b, float wobble, float phase)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                // This divides by n, not n - 1, so the points don't repeat the first one; a looped
                // line closes the circle itself.
                float ang = i / (float)n * Mathf.PI * 2f + phase;
                // The ring has five bumps; a wobble of 0.1 swings the radius by ±10%.
                float r = radius * (1f + wobble * Mathf.Sin(ang * 5f + phase * 3f));
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
        }
    }

    // a ball that bursts outward and fades, with a ring flung out after it and a shower of sparks - where a shot lands, and wherever else something pops
    internal class FriezaKitBurst : FriezaKitFx
    {
        Transform ball;
        Material ballMat;
        LineRenderer ring;
        Color color;
        float radius;

        // spawns a burst of a wand's colour at a point, with a given radius - it's all local, and over in 0.6 seconds
        internal static void At(Vector3 at, float radius, Color color, int sparks = 24)
        {
            // Nothing is spawned until the line material exists.
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W18Burst").AddComponent<FriezaKitBurst>().Init(at, radius, color, sparks);
        }

        void Init(Vector3 at, float radius, Color color, int count)
        {
            this.color = color;
            // The radius has a floor of 0.2.
            this.radius = Mathf.Max(0.2f, radius);
            transform.position = at;
            Begin(0.6f);
            ballMat = Glow(color);
            ball = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, ballMat).transform;
            ring = Line("ring", 32, color, 0.08f);
            ring.loop = true;
            // The spark pool holds at least 8.
            ParticleSystem ps = Sparks(Mathf.Max(8, count), 0.4f);
            for (int i = 0; i < count; i++)
                Fx.Emit(ps, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.5f, 4f) * Mathf.Sqrt(this.radius), UnityEngine.Random.Range(0.05f, 0.14f), UnityEngine.Random.Range(0.3f, 0.6f), Color.Lerp(color, Color.white, UnityEngine.Random.value * 0.5f));
            Fx.GamePoof(at, 0f);
        }

        protected override void Tick(float k)
        {
            // The ball grows quickly at first: k 0 gives 0.3 × radius, k 0.25 gives 1.15 ×, and k
            // 1 gives 2 ×.
            float grow = Mathf.Lerp(0.3f, 2f, Mathf.Sqrt(k)) * radius;
            ball.localScale = Vector3.one * grow;
            // The ball starts at 60% alpha and fades to nothing.
            FriezaKitFx.Fade(ballMat, color, (1f - k) * 0.6f);
            FriezaKitFx.Circle(ring, transform.position + Vector3.up * 0.05f, grow * 0.9f, Vector3.right, Vector3.forward, 0f, 0f);
            // The width goes from 0.14 down to 0.02 and never reaches zero.
            Fx.SetLine(ring, color, 1f - k, 0.12f * (1f - k) + 0.02f);
        }
    }

    // a bright sphere travelling from a hand to where a spell lands, with a wake behind it and (maybe) a burst on arrival
    internal class FriezaKitShot : FriezaKitFx
    {
        Vector3 from, to;
        float travel, burst;
        Color color;
        float size;
        Transform ball;
        Material mat;
        readonly Queue<Vector3> past = new Queue<Vector3>();
        LineRenderer trail;

        // fires a wand's bolt - the wake keeps past spots so it trails behind the bolt as it goes
        internal static void Fly(Vector3 from, Vector3 to, float travel, Color color, float size, float burst)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_W18Shot").AddComponent<FriezaKitShot>().Init(from, to, travel, color, size, burst);
        }

        void Init(Vector3 from, Vector3 to, float travel, Color color, float size, float burst)
        {
            // Travel has a floor of 0.02 s.
            this.from = from; this.to = to; this.travel = Mathf.Max(0.02f, travel);
            this.color = color; this.size = size; this.burst = burst;
            // Life runs 0.02 s past travel, so the ball is near the target in the last frames.
            Begin(this.travel + 0.02f);
            mat = Glow(color);
            ball = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * size, Vector3.zero, mat).transform;
            // The white core is parented to the ball at 0.55 of its scale, so it pulses with it.
            FriezaKit.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, Glow(Color.white));
            trail = Line("trail", 12, color, size * 0.6f);
            transform.position = from;
        }

        protected override void Tick(float k)
        {
            transform.position = Vector3.Lerp(from, to, k);
            ball.localScale = Vector3.one * size * (1f + 0.15f * Mathf.Sin(t * 30f));
            past.Enqueue(transform.position);
            while (past.Count > trail.positionCount) past.Dequeue();
            int i = 0; Vector3 last = transform.position;
            foreach (Vector3 p in past) { trail.SetPosition(i++, p); last = p; }
            // Unfilled points sit on the newest position, so a young trail bunches at the bolt
            // instead of reaching back to old points.
            for (; i < trail.positionCount; i++) trail.SetPosition(i, last);
        }

        protected override void OnDestroy()
        {
            // A shot cut off before 90% of its travel, such as by a round change, ends without a
            // burst.
            if (burst > 0f && t >= travel * 0.9f) FriezaKitBurst.At(to, burst, color);
            base.OnDestroy();
        }
    }
}
