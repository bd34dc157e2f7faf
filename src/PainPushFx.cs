/*
 * Plays a one-shot push effect: Init builds every piece at the feet and chest, then Update drives
 * them from the elapsed time t until Life, when the object destroys itself. One eased reach value,
 * recomputed each frame from t and Expand, sets the bubble size, the first ring's radius, the
 * streak ends and where dust is laid, so they stay on one front. The inner sphere and second ring
 * run on their own delayed timers. Init must run before the first Update, which reads the parts it
 * creates.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Push burst: a bubble, two ground rings and a fan of streaks expand from the
    // caster's position out to the radius. Dust is laid along the front as it passes.
    // Above a shatter threshold, a short debris spray is added around the feet.
    internal class PainPushFx : MonoBehaviour
    {
        // The wave reaches the full radius in 380 ms, whatever the radius.
        private const float Life = 1.5f;
        private const float Expand = 0.38f;
        private const int Streaks = 26;

        private Vector3 feet;
        private Vector3 chest;
        private float radius, shatter;
        private float t;
        private Transform bubble, inner;
        private Material bubbleMat, innerMat;
        private LineRenderer ring, ring2;
        /// <summary>
        /// These arrays are sized 26 to match Streaks, and the loops index them by Streaks, so the
        /// two must stay equal.
        /// </summary>
        private readonly LineRenderer[] streaks = new LineRenderer[26];
        private readonly Vector3[] dirs = new Vector3[26];
        private readonly float[] heights = new float[26];
        private ParticleSystem dust;
        private Light flash;
        /// <summary>
        /// Reach at the last dust burst; it starts at 0, so the first burst comes once reach passes
        /// 0.35.
        /// </summary>
        private float lastDustRadius;

        public void Init(Vector3 feet, float radius, float shatter, float scale, Transform caster)
        {
            this.feet = feet;
            this.radius = Mathf.Max(1f, radius);
            this.shatter = shatter;
            // Scale only sets the chest height: 1.05 times scale, with scale clamped to 0.3..3.
            this.chest = feet + Vector3.up * 1.05f * Mathf.Clamp(scale, 0.3f, 3f);
            // Both sphere materials start at alpha 0; Update sets their alpha every frame, and
            // OnDestroy destroys them.
            bubbleMat = Fx.Tinted(new Color(Fx.PainForce.r, Fx.PainForce.g, Fx.PainForce.b, 0f));
            innerMat = Fx.Tinted(new Color(Fx.PainViolet.r, Fx.PainViolet.g, Fx.PainViolet.b, 0f));
            bubble = Fx.Part(transform, PrimitiveType.Sphere, chest, Vector3.one * 0.5f,
                Vector3.zero, bubbleMat).transform;
            inner = Fx.Part(transform, PrimitiveType.Sphere, chest, Vector3.one * 0.3f,
                Vector3.zero, innerMat).transform;
            ring = Ring("ring");
            ring2 = Ring("ring2");
            for (int i = 0; i < Streaks; i++)
            {
                // Evenly spread directions with a little jitter, at random heights.
                float a = (i + Random.Range(-0.3f, 0.3f)) / 26f * Mathf.PI * 2f;
                dirs[i] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                heights[i] = Random.Range(0.1f, 1.9f);

                LineRenderer s = Fx.NewLine(transform, "streak");
                s.sharedMaterial = Fx.SoftLine;
                s.numCapVertices = 0;
                streaks[i] = s;
            }
            dust = Fx.NewParticles(transform, "dust", 900, 0.15f);
            if (shatter > 0.5f)
            {
                // Debris thrown outward from within the shatter radius.
                var grit = Fx.NewParticles(transform, "grit", 200, 1.2f);
                for (int i = 0; i < 60; i++)
                {
                    // Grit starts inside a disc of radius shatter and flies outward at 4 to 10
                    // horizontally plus 1 to 4 upward.
                    Vector2 p = Random.insideUnitCircle * shatter;
                    Vector3 from = feet + new Vector3(p.x, Random.Range(0.2f, 1.2f), p.y);
                    Vector3 away = DomainHelpers.Flat(from - feet);
                    // A point almost at the centre has no usable outward direction, so a random
                    // one is used instead.
                    if (away.sqrMagnitude < 0.01f) away = Random.insideUnitSphere;
                    Fx.Emit(grit, from, away.normalized * Random.Range(4f, 10f)
                        + Vector3.up * Random.Range(1f, 4f), Random.Range(0.04f, 0.12f),
                        Random.Range(0.5f, 1.1f), Random.value < 0.5f ? Fx.DirtColor : Fx.DustColor);
                }
            }
            var fl = new GameObject("flash");
            fl.transform.SetParent(transform, false);
            fl.transform.position = chest;
            // The light's range reaches past the full radius; Update fades its intensity from 6 to
            // 0 over the first 0.35 s.
            flash = Fx.AddLight(fl, Fx.PainForce, this.radius + 6f);
            flash.intensity = 6f;
        }

        private LineRenderer Ring(string name)
        {
            LineRenderer r = Fx.NewLine(transform, name);
            r.sharedMaterial = Fx.SoftLine;
            r.loop = true;
            r.positionCount = 72;
            return r;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            float growT = Mathf.Clamp01(t / Expand);
            // Cubic ease-out: at growT 0.5 the front has covered 87.5% of the way from 0.4 to
            // radius.
            float ease = 1f - (1f - growT) * (1f - growT) * (1f - growT);
            float reach = Mathf.Lerp(0.4f, radius, ease);
            // Decay holds at 1 until 0.228 s, then falls linearly to 0 at Life.
            float decay = 1f - Mathf.Clamp01((t - 0.228f) / (Life - 0.228f));

            bubble.localScale = Vector3.one * reach * 2f;
            // Bubble alpha starts at 0.26 and settles at 0.04 once grown, then fades with decay.
            Fx.SetColor(bubbleMat, new Color(Fx.PainForce.r, Fx.PainForce.g, Fx.PainForce.b,
                0.22f * (1f - growT) + 0.04f * decay));
            // The inner sphere starts 0.06 s in and finishes at 0.554 s, growing to 0.8 of the
            // radius while its alpha falls to 0.
            float iw = Mathf.Clamp01((t - 0.06f) / 0.494f);
            inner.localScale = Vector3.one * Mathf.Lerp(0.3f, radius * 0.8f, 1f - (1f - iw) * (1f - iw)) * 2f;
            Fx.SetColor(innerMat, new Color(Fx.PainViolet.r, Fx.PainViolet.g, Fx.PainViolet.b, 0.16f * (1f - iw)));

            // The ground ring rides the front out, a second ring follows a little later,
            // the streaks trail behind the front and dust is laid as it passes.
            Fx.Circle(ring, feet + Vector3.up * 0.08f, Vector3.right, Vector3.forward, reach);
            Fx.SetLine(ring, Fx.PainForce, decay, 0.7f * (1f - growT) + 0.08f);
            // The second ring starts 0.12 s in and ends at 0.72 s just past the radius; its alpha
            // is zeroed until it starts.
            float ring2w = Mathf.Clamp01((t - 0.12f) / 0.6f);
            Fx.Circle(ring2, feet + Vector3.up * 0.12f, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.3f, radius * 1.05f, 1f - (1f - ring2w) * (1f - ring2w)));
            Fx.SetLine(ring2, Fx.PainViolet, (1f - ring2w) * (ring2w > 0f ? 0.8f : 0f), 0.35f * (1f - ring2w) + 0.03f);
            for (int i = 0; i < Streaks; i++)
            {
                LineRenderer s = streaks[i];
                Vector3 o = feet + dirs[i] * reach + Vector3.up * heights[i];
                // The tail trails the front by 3.0 at the start, shrinking to 1.6, and never comes
                // closer than 0.2 to the feet.
                Vector3 tip = feet + dirs[i] * Mathf.Max(0.2f, reach - 1.6f - 1.4f * (1f - growT)) + Vector3.up * heights[i];
                s.SetPosition(0, tip);
                s.SetPosition(1, o);
                Fx.SetLine(s, Fx.PainForce, (1f - growT) * 0.9f, 0.12f);
            }
            // Dust is laid in bursts whenever the front has moved over 0.35 since the last one;
            // reach 5 gives ceil(11) = 11 particles, so wider circles get more.
            if (growT < 1f && reach - lastDustRadius > 0.35f)
            {
                int count = Mathf.CeilToInt(reach * 2.2f);
                for (int i = 0; i < count; i++)
                {
                    float a = Random.value * Mathf.PI * 2f;
                    Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    Fx.Emit(dust, feet + dir * reach + Vector3.up * Random.Range(0.05f, 0.4f),
                        dir * Random.Range(2.5f, 6f) + Vector3.up * Random.Range(0.2f, 1.2f),
                        Random.Range(0.35f, 0.9f), Random.Range(0.5f, 1f),
                        new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.45f));
                }
                lastDustRadius = reach;
            }
            if (flash != null) flash.intensity = 6f * (1f - Mathf.Clamp01(t / 0.35f));
        }

        private void OnDestroy()
        {
            if (bubbleMat != null) Destroy(bubbleMat);
            if (innerMat != null) Destroy(innerMat);
        }
    }
}
