using UnityEngine;
using YAPYAP;
namespace JujutsuWand
{
    // A beam from the caster's hand to where the ray lands: a bright core in a wide glow, an optional spiral winding around it, and sparks along it. It follows the caster's aim while the caster lives and goes away with the round or at the end of its life.
    internal class GokuKitBeamFx : MonoBehaviour
    {
        LineRenderer glow, core, spiral;
        ParticleSystem bits;

        Pawn caster;
        Vector3 from, to;
        float range, width, life, t;
        Color color, coreColor;
        bool twist;

        // while the caster lives, from/to are taken again each frame from the caster's hand and aim
        public GokuKitBeamFx Init(Pawn caster, Vector3 from, Vector3 to, float width, float life, Color color, Color coreColor, bool twist)
        {
            this.caster = caster;
            this.from = from;
            this.to = to;
            // The length is fixed from the first two points, so later frames keep it even as the
            // aim moves.
            range = Vector3.Distance(from, to);
            this.width = width;
            // Life has a floor of 0.1 s; the fade timings below assume a short but nonzero life.
            this.life = Mathf.Max(0.1f, life);
            this.color = color;
            this.coreColor = coreColor;
            this.twist = twist;
            glow = GokuKitFx.Line(transform, "glow", 2);
            core = GokuKitFx.Line(transform, "core", 2);
            if (twist) spiral = GokuKitFx.Line(transform, "spiral", 48);
            bits = Fx.NewParticles(transform, "bits", 200, 0f);
            // These are static events, so OnDestroy must remove the handlers or they would outlive
            // the beam.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
            return this;
        }

        /// <summary>
        /// A destroyed component compares equal to null in Unity, so a late event call does
        /// nothing.
        /// </summary>
        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }

            if (caster != null && !caster.IsDead)
            {
                PokeAim.Get(caster, out Vector3 p, out Vector3 d);
                Vector3 hand = GokuKitFx.Hand(caster);
                from = hand;
                to = GokuKit.BeamEnd(p, d, range, 0.3f, caster.transform);
            }

            // It ramps in over 0.12 s and out over the last 0.25 s. For a 1 s life: t 0.06 gives
            // 0.5, t 0.5 gives 1, t 0.9 gives 0.4.
            float power = Mathf.Clamp01(t / 0.12f) * Mathf.Clamp01((life - t) / 0.25f);
            // The width wobbles by up to 12% either way, fast enough to flicker.
            float crackle = 1f + 0.12f * Mathf.Sin(t * 60f);

            glow.SetPosition(0, from); glow.SetPosition(1, to);
            core.SetPosition(0, from); core.SetPosition(1, to);
            Fx.SetLine(glow, color, 0.85f * power, width * 2.2f * crackle);
            Fx.SetLine(core, coreColor, 1f * power, width * 0.8f * crackle);

            if (spiral != null)
            {
                Vector3 ax = to - from; float len = ax.magnitude;
                GokuKitFx.Axes(ax, out Vector3 a, out Vector3 b);
                int n = spiral.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float f = i / (float)(n - 1);
                    // The turns scale with length, so a 10 m beam winds 22 radians, about 3.5
                    // turns.
                    float ang = f * len * 2.2f - t * 18f; // winds around hard and runs down the beam
                    spiral.SetPosition(i, from + ax * f + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * width * 1.4f);
                }
                Fx.SetLine(spiral, coreColor, 0.7f * power, width * 0.35f);
            }

            // Sparks come on about four frames in five.
            if (bits != null && Random.value < 0.8f)
            {
                Vector3 spot = Vector3.Lerp(from, to, Random.value);
                Fx.Emit(bits, spot, Random.onUnitSphere * 1.5f, width * Random.Range(0.3f, 0.7f), 0.4f, Random.value < 0.5f ? color : coreColor);
                Fx.Emit(bits, to, Random.onUnitSphere * 4f, width * 0.8f, 0.35f, color); // a spark kicked off where it lands
            }
        }

        void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    // A glowing ball with a pulsing halo around it and sparks trailing off it. Everything under it is parented, so destroying the object takes it all away.
    internal class GokuKitOrbFx : MonoBehaviour
    {
        public Transform Ball, Halo;
        public ParticleSystem Sparks;
        public Color Color;

        float t;

        public GokuKitOrbFx Build(Color core, Color color, float size)
        {
            Color = color;
            Size = size;
            Ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * size, Vector3.zero, GokuKitFx.Glow(core)).transform;
            Halo = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * size * 1.6f, Vector3.zero,
                GokuKitFx.Glow(new Color(color.r, color.g, color.b, 0.35f))).transform;
            Sparks = Fx.NewParticles(transform, "sparks", 200, 0f);
            return this;
        }

        // changes how big it is later, for anything that grows
        public void Resize(float size) { Size = size; if (Ball != null) Ball.localScale = Vector3.one * size; }
        /// <summary>
        /// Resize only rescales the ball. The halo and sparks read Size every frame and follow on
        /// their own.
        /// </summary>
        public float Size = 0.5f;

        void Update()
        {
            t += Time.deltaTime;
            // The halo runs between 1.35 and 1.65 times Size.
            if (Halo != null) Halo.localScale = Vector3.one * Size * (1.5f + 0.15f * Mathf.Sin(t * 20f)); // the halo swells and eases
            if (Sparks != null && Random.value < 0.7f)
                Fx.Emit(Sparks, transform.position + Random.onUnitSphere * Size * 0.5f, Random.onUnitSphere * Size * 2f, Size * 0.18f, 0.35f, Color);
        }
    }
}
