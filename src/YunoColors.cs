using UnityEngine;

namespace JujutsuWand
{
    // Spiral Valley's palette: pale wind-cloud for the inner strokes, a deeper green for the
    // ground scuff under the funnel's foot.
    internal static class YunoColors
    {
        public static readonly Color Wind = new Color(0.62f, 1f, 0.78f, 1f);
        public static readonly Color WindDeep = new Color(0.18f, 0.78f, 0.52f, 1f);
        public static readonly Color WindPale = new Color(0.9f, 1f, 0.95f, 1f);
    }

    // The Spiral Valley clip: a tornado marches out from the caster along a straight path,
    // tight at the ground and flaring up its height, then folds back in ~0.5 s as it dies at
    // max range. Visual only.
    internal class YunoTornadoFx : NoelleFxBase
    {
        private readonly System.Collections.Generic.List<LineRenderer> helices = new System.Collections.Generic.List<LineRenderer>();

        private Vector3 start;
        private Vector3 dir;
        private float travel;
        private float speed;
        private float radius;
        private LineRenderer foot;
        private ParticleSystem dust;

        public void Init(Vector3 start, Vector3 dir, float travel, float speed, float radius)
        {
            this.start = start;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.travel = travel;
            // A floor of 0.5 keeps life finite: travel 10 at speed 0.2 becomes speed 0.5 and 20.5
            // s.
            this.speed = Mathf.Max(0.5f, speed);
            this.radius = radius;
            // Marching time plus the 0.5 s fold: travel 12 at speed 6 gives 2.5 s.
            life = travel / this.speed + 0.5f;
            transform.position = start;

            for (int i = 0; i < 3; i++) // three counter-phased helices
                helices.Add(NoelleKit.Line(transform, "helix" + i, 40, false, true));
            foot = NoelleKit.Line(transform, "foot", 32, true, true);
            dust = Fx.NewParticles(transform, "dust", 240, -0.05f);
            Hook();
        }

        protected override void Tick(float k)
        {
            float travelled = Mathf.Min(travel, t * speed);
            // From here the origin stays at max range.
            bool folding = t * speed >= travel;
            // Fade in over the first 0.15 s; after reaching max range the funnel folds back in and dies.
            float fade = folding ? Mathf.Clamp01(1f - (t - travel / speed) / 0.5f) : Mathf.Clamp01(t / 0.15f);
            // Fold fade example: with 2 s to max range, at t 2.25 the fade is 0.5.
            Vector3 origin = start + dir * travelled;
            const float h = 3.2f; // funnel height

            for (int s = 0; s < helices.Count; s++)
            {
                LineRenderer lr = helices[s];
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float u = (float)i / (n - 1);
                    // Each helix makes three turns up the funnel and spins at 22 rad/s; the three
                    // are 120° apart.
                    float a = u * Mathf.PI * 6f + t * 22f + s * (2f * Mathf.PI / 3f);
                    // Radius goes from 25% at the base to 105% at the top.
                    float r = radius * Mathf.Lerp(0.25f, 1.05f, u);
                    // Base sits 0.9 below origin, so the top is 2.3 above it.
                    lr.SetPosition(i, origin + Vector3.down * 0.9f + Vector3.up * (u * h) + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
                }
                // The first helix is pale and the others normal wind; widths are 0.09, 0.13 and
                // 0.17.
                Fx.SetLine(lr, s == 0 ? YunoColors.WindPale : YunoColors.Wind, 0.85f * fade, 0.09f + 0.04f * s);
            }

            // Ground scuff under the foot, spinning the other way.
            Vector3 gr, gu;
            gr = Vector3.right;
            gu = Vector3.forward;
            // Sits 0.05 above the helix base at 60% of radius.
            NoelleKit.Circle(foot, origin + Vector3.down * 0.85f, radius * 0.6f, gr, gu, -t * 15f, 0.15f, 5);
            Fx.SetLine(foot, YunoColors.WindDeep, 0.6f * fade, 0.12f);

            // A little outward dust while it's still marching.
            if (!folding && dust != null)
                for (int i = 0; i < 3; i++)
                {
                    float a = Random.value * Mathf.PI * 2f;
                    Vector3 ring = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * 0.5f;
                    // (−z, x) is tangent to the ring, so dust swirls sideways at 6× plus a random
                    // lift of 1–4.
                    Vector3 outward = new Vector3(-ring.z, 0f, ring.x) * 6f + Vector3.up * Random.Range(1f, 4f);
                    Fx.Emit(dust, origin + Vector3.down * 0.8f + ring, outward, Random.Range(0.12f, 0.3f), 0.6f,
                        Random.value < 0.6f ? new Color(0.75f, 0.85f, 0.78f, 0.55f) : new Color(0.55f, 0.48f, 0.4f, 0.5f));
                }
        }
    }
}
