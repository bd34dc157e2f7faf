/*
 * Holds the water effects: a dragon that flies to a point and splashes, a bubble that holds an
 * NPC, a dome, body armor, a flood with orbiting spears, and a single spear. Each Init stores its
 * inputs, sets life, builds shapes, lines and particles through NoelleKit and Fx, and calls Hook
 * last. Tick then rebuilds every piece each frame from the elapsed t, often as a grow-in factor
 * times a shrink-out factor based on life - t. The dragon and the bubble switch once between two
 * phases through a flag that is never reset, and all effects draw from the shared NoelleColors
 * palette.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The palette colors are opaque, and the effects fade them through the alpha they pass to
    /// Fx.SetLine.
    /// </summary>
    internal static class NoelleColors
    {
        public static readonly Color Water = new Color(0.35f, 0.70f, 1.0f, 1f);
        public static readonly Color Foam = new Color(0.86f, 0.96f, 1.0f, 1f);
        public static readonly Color Deep = new Color(0.10f, 0.35f, 0.85f, 1f);
    }

    /// <summary>A water dragon flies from the start point to the target, coiling along its path, then splashes down with a sound, a shake and spreading rings.</summary>
    internal class NoelleDragonFx : NoelleFxBase
    {
        private Vector3 from, to;
        private float travel, radius;
        private FMODUnity.EventReference impact;
        private GameObject head;
        private LineRenderer body, crest, ring, ring2;
        private ParticleSystem spray;
        /// <summary>
        /// Once set, Tick stops drawing the flight and draws only the impact rings.
        /// </summary>
        private bool splashed;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            // travel is floored at 0.05 so that t / travel in Tick never divides by zero. life
            // adds 0.9 after arrival for the rings.
            this.from = from; this.to = to; this.travel = Mathf.Max(0.05f, travel);
            this.radius = radius; this.impact = impact; life = this.travel + 0.9f;
            head = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.55f, 0.45f, 0.8f),
                new Color(0.5f, 0.82f, 1f, 0.85f), mats);
            body = NoelleKit.Line(transform, "body", 30);
            crest = NoelleKit.Line(transform, "crest", 30);
            ring = NoelleKit.Line(transform, "ring", 40, true);
            ring2 = NoelleKit.Line(transform, "ring2", 40, true);
            spray = Fx.NewParticles(transform, "spray", 260, 1.2f);
            Hook();
        }

        // The dragon's centerline sways sideways and bobs on sines that vanish at both ends of the path.
        private Vector3 PathAt(float u, Vector3 dir, Vector3 a, Vector3 b)
        {
            // The path sways across three half-waves of 0.6 sideways and bobs by 0.25, both scaled
            // by sin(uπ) so they are zero at u=0 and u=1. At u=0.5, wide = -0.6 and lift = -0.25.
            float wide = Mathf.Sin(u * Mathf.PI * 3f) * 0.6f * Mathf.Sin(u * Mathf.PI);
            float lift = Mathf.Cos(u * Mathf.PI * 2f) * 0.25f * Mathf.Sin(u * Mathf.PI);
            return Vector3.Lerp(from, to, u) + a * wide + b * lift;
        }

        protected override void Tick(float k)
        {
            // If the start and end nearly coincide, forward is used instead of normalizing a zero
            // vector.
            Vector3 dir = (to - from).sqrMagnitude > 0.0001f ? (to - from).normalized : Vector3.forward;
            NoelleKit.Axes(dir, out Vector3 a, out Vector3 b);
            // Clamping u parks the head at the target until the splash branch runs.
            float u = Mathf.Clamp01(t / travel);
            if (!splashed)
            {
                Vector3 p = PathAt(u, dir, a, b);
                head.transform.position = p;
                head.transform.rotation = Quaternion.LookRotation(dir);
                // The body coils along the last stretch of the path.
                float tail = Mathf.Max(0f, u - 0.6f);
                int n = body.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // Point 0 is the tail end and the last point is the head, which is why the
                    // width curve below grows from 0.05 to 0.45 toward the head.
                    float s = Mathf.Lerp(tail, u, i / (float)(n - 1));
                    Vector3 sp = PathAt(s, dir, a, b);
                    body.SetPosition(i, sp);
                    crest.SetPosition(i, sp + b * 0.18f + a * Mathf.Sin(s * 40f + t * 20f) * 0.05f);
                }
                body.widthCurve = AnimationCurve.Linear(0f, 0.05f, 1f, 0.45f);
                Fx.SetLine(body, NoelleColors.Water, 0.85f, 1f);
                Fx.SetLine(crest, NoelleColors.Foam, 0.8f, 0.08f);
                // There is a 70% chance per frame to shed spray that flies back along -dir.
                if (spray != null && Random.value < 0.7f)
                    Fx.Emit(spray, p + Random.insideUnitSphere * 0.2f, -dir * 2f + Random.insideUnitSphere * 1.5f,
                        Random.Range(0.05f, 0.12f), 0.5f, NoelleColors.Foam);
                // This runs only once, because splashed stops the whole branch from running again.
                if (u >= 1f)
                {
                    splashed = true;
                    Destroy(head);
                    Fx.PlaySound(impact, to);
                    Fx.Shake(to, 10f, 0.25f);
                    if (spray != null)
                        for (int i = 0; i < 70; i++)
                        {
                            // The y component is forced to at least 0.4, so the splash always
                            // sprays upward.
                            Vector3 d = Random.onUnitSphere; d.y = Mathf.Abs(d.y) + 0.4f;
                            // Speed scales with sqrt(radius/3): a radius of 3 keeps 2 to 7, and a
                            // radius of 12 doubles it.
                            Fx.Emit(spray, to, d * Random.Range(2f, 7f) * Mathf.Sqrt(radius / 3f),
                                Random.Range(0.08f, 0.2f), Random.Range(0.6f, 1.1f),
                                Random.value < 0.6f ? NoelleColors.Foam : NoelleColors.Water);
                        }
                }
            }
            else
            {
                // The lines stay alive, so they are hidden with zero alpha and zero width.
                Fx.SetLine(body, NoelleColors.Water, 0f, 0f);
                Fx.SetLine(crest, NoelleColors.Foam, 0f, 0f);
                // r goes from 0 to 1 over the 0.9 s that Init added to life.
                float r = Mathf.Clamp01((t - travel) / 0.9f);
                // The outer ring grows with sqrt(r), fast at first, to the full radius. The inner
                // ring grows linearly to 0.65 of it.
                NoelleKit.Circle(ring, to + Vector3.up * 0.1f, Mathf.Lerp(0.3f, radius, Mathf.Sqrt(r)), Vector3.right, Vector3.forward, r * 2f, 0.08f, 9);
                NoelleKit.Circle(ring2, to + Vector3.up * 0.2f, Mathf.Lerp(0.2f, radius * 0.65f, r), Vector3.right, Vector3.forward, -r * 3f, 0.12f, 6);
                // Width shrinks from 0.21 to 0.03 as the ring fades out.
                Fx.SetLine(ring, NoelleColors.Foam, 0.9f * (1f - r), 0.18f * (1f - r) + 0.03f);
                Fx.SetLine(ring2, NoelleColors.Water, 0.8f * (1f - r), 0.12f);
            }
        }
    }

    /// <summary>The target is sealed in a bubble that follows it around, shimmering with a sheen and rising bubbles, until the bubble times out in a pop.</summary>
    internal class NoelleBubbleFx : NoelleFxBase
    {
        /// <summary>
        /// This can be null, and then the bubble stays at the point it was given.
        /// </summary>
        private NpcBehaviour npc;
        private Vector3 at;
        private GameObject skin;
        private LineRenderer sheen, stream;
        private ParticleSystem bubbles;
        private float size;
        private Vector3 from;
        private bool popped;

        public void Init(NpcBehaviour npc, Vector3 at, Vector3 from, float seconds)
        {
            this.npc = npc; this.at = at; this.from = from;
            // The duration is kept between 0.3 and 60, plus 0.6 for the pop and its aftermath.
            life = Mathf.Clamp(seconds, 0.3f, 60f) + 0.6f;
            size = 2.4f;
            if (npc != null)
            {
                Bounds b = Transmute.BoundsOf(npc.gameObject);
                // size is the largest bounds side times 1.25, clamped to 1.2..6. Bounds of 2x1x1
                // give 2.5, and with no NPC it stays 2.4.
                size = Mathf.Clamp(Mathf.Max(b.size.x, b.size.y, b.size.z) * 1.25f, 1.2f, 6f);
            }
            transform.position = at;
            skin = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                new Color(0.45f, 0.75f, 1f, 0.28f), mats);
            sheen = NoelleKit.Line(transform, "sheen", 16);
            stream = NoelleKit.Line(transform, "stream", 16);
            bubbles = Fx.NewParticles(transform, "bubbles", 120, -0.3f);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (npc != null && !popped)
                at = Vector3.Lerp(at, npc.CenterPosition, Time.deltaTime * 10f);
            transform.position = at;
            float grow = Mathf.Clamp01(t / 0.35f);
            // The bubble pops once, when 0.6 s of life remain.
            if (t >= life - 0.6f && !popped)
            {
                popped = true;
                // If Fx.GamePoof reports false, 40 foam bubbles burst outward instead.
                if (!Fx.GamePoof(at, size * 0.4f) && bubbles != null)
                    for (int i = 0; i < 40; i++)
                        Fx.Emit(bubbles, at + Random.onUnitSphere * size * 0.5f, Random.onUnitSphere * 3f,
                            Random.Range(0.06f, 0.16f), 0.6f, NoelleColors.Foam);
                // After this the skin is never touched again, because the block below is guarded
                // by popped.
                Destroy(skin);
            }
            if (!popped)
            {
                float pulse = 1f + Mathf.Sin(t * 5f) * 0.04f;
                // The bubble pulses by ±4%. The height uses 2 - pulse, so it squashes while it
                // widens and the other way round.
                skin.transform.localScale = new Vector3(size * pulse, size * (2f - pulse), size * pulse) * grow;
                // Without a main camera, the sheen is placed as if viewed from behind on the z
                // axis.
                Vector3 eye = Camera.main != null ? Camera.main.transform.position : at + Vector3.back;
                Vector3 v = (at - eye).normalized;
                NoelleKit.Axes(v, out Vector3 a, out Vector3 h);
                int n = sheen.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // The sheen is a 1 rad arc from 0.6 to 1.6 rad, set 0.3*size toward the
                    // viewer.
                    float s = Mathf.Lerp(0.6f, 1.6f, i / (float)(n - 1));
                    sheen.SetPosition(i, at - v * size * 0.3f + (a * Mathf.Cos(s) + h * Mathf.Sin(s)) * size * 0.42f * grow);
                }
                Fx.SetLine(sheen, Color.white, 0.6f, 0.05f);
                if (bubbles != null && Random.value < 0.4f)
                    Fx.Emit(bubbles, at + Random.insideUnitSphere * size * 0.35f, Vector3.up * Random.Range(0.3f, 0.9f),
                        Random.Range(0.05f, 0.12f), 1f, NoelleColors.Foam);
            }
            // The water that carried it still trails.
            float fade = Mathf.Clamp01(1f - t / 0.45f);
            // The stream arches 0.4 from the launch point to the bubble and jitters each frame.
            int m = stream.positionCount;
            for (int i = 0; i < m; i++)
            {
                float q = i / (float)(m - 1);
                stream.SetPosition(i, Vector3.Lerp(from, at, q) + Vector3.up * Mathf.Sin(q * Mathf.PI) * 0.4f + Random.insideUnitSphere * 0.03f);
            }
            // fade falls from 1 to 0 over the first 0.45 s, whether or not the bubble has popped.
            Fx.SetLine(stream, NoelleColors.Water, 0.7f * fade, 0.2f);
        }
    }

    /// <summary>Protective dome: translucent water skin, drifting current bands and dripping spray until time runs out.</summary>
    internal class NoelleDomeFx : NoelleFxBase
    {
        private Vector3 center;
        private float radius;
        private GameObject dome;
        private readonly List<LineRenderer> bands = new List<LineRenderer>();
        private LineRenderer rim;
        private ParticleSystem drops;

        public void Init(Vector3 center, float radius, float seconds)
        {
            this.center = center; this.radius = radius;
            // The extra 0.5 matches the shrink window used in Tick.
            life = Mathf.Clamp(seconds, 0.3f, 60f) + 0.5f;
            transform.position = center;
            dome = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                new Color(0.4f, 0.72f, 1f, 0.22f), mats);
            for (int i = 0; i < 4; i++)
                bands.Add(NoelleKit.Line(transform, "band" + i, 40, true));
            rim = NoelleKit.Line(transform, "rim", 48, true);
            drops = Fx.NewParticles(transform, "drops", 160, 0.8f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The dome eases in over 0.45 s with SmoothStep.
            float grow = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.45f));
            // shrink stays at 1 until the last 0.5 s. It flattens the dome only vertically and
            // fades it.
            float shrink = Mathf.Clamp01((life - t) / 0.5f);
            float r = radius * grow;
            dome.transform.localScale = new Vector3(r * 2f, r * 2f * shrink, r * 2f);
            NoelleKit.Tint(mats[0], new Color(0.4f, 0.72f, 1f), 0.22f * shrink);
            for (int i = 0; i < bands.Count; i++)
            {
                // The bands sit at 1/5 to 4/5 of the squashed height, and each radius is the
                // sphere's cross-section. With r=2 and i=0, y=0.4 and br = sqrt(3.84) ≈ 1.96.
                float y = (i + 1) / (float)(bands.Count + 1) * r * shrink;
                // Max(0) keeps the square root from going negative from rounding.
                float br = Mathf.Sqrt(Mathf.Max(0f, r * r - y * y));
                NoelleKit.Circle(bands[i], center + Vector3.up * y, br, Vector3.right, Vector3.forward,
                    t * (i % 2 == 0 ? 1.8f : -2.3f), 0.05f, 7);
                Fx.SetLine(bands[i], i % 2 == 0 ? NoelleColors.Water : NoelleColors.Foam, 0.6f * shrink, 0.06f);
            }
            NoelleKit.Circle(rim, center + Vector3.up * 0.05f, r, Vector3.right, Vector3.forward, t * 3f, 0.04f, 13);
            Fx.SetLine(rim, NoelleColors.Foam, 0.85f * shrink, 0.14f);
            if (drops != null && Random.value < 0.7f)
            {
                float ang = Random.value * Mathf.PI * 2f;
                // Drops start on the rim circle at a random height of 0.1 to 0.8r. Their velocity
                // points about 90° around, which is tangential, with a slight fall.
                Vector3 p = center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r + Vector3.up * Random.Range(0.1f, r * 0.8f);
                Fx.Emit(drops, p, new Vector3(Mathf.Cos(ang + 1.6f), -0.3f, Mathf.Sin(ang + 1.6f)) * 1.5f,
                    Random.Range(0.05f, 0.1f), 0.7f, NoelleColors.Foam);
            }
        }
    }

    /// <summary>Water armor: translucent water bands around the torso and shoulders, a flowing cape of water and drifting droplets.</summary>
    internal class NoelleArmorFx : NoelleFxBase
    {
        private Pawn pawn;
        private readonly List<LineRenderer> bands = new List<LineRenderer>();
        private LineRenderer cape;
        private ParticleSystem drops;

        public void Init(Pawn pawn, float seconds)
        {
            // The duration is kept between 0.5 and 600, with no extra tail, so the fade-out below
            // eats into that time.
            this.pawn = pawn; life = Mathf.Clamp(seconds, 0.5f, 600f);
            // Three torso bands and two shoulder rings.
            for (int i = 0; i < 5; i++)
                bands.Add(NoelleKit.Line(transform, "band" + i, 28, true));
            cape = NoelleKit.Line(transform, "cape", 16);
            drops = Fx.NewParticles(transform, "drops", 100, 1f);
            Fx.GamePoof(pawn.transform.position + Vector3.up, 0.5f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The armor ends early when the pawn is gone or dead.
            if (pawn == null || pawn.IsDead)
            { Kill(); return; }
            // show fades in over 0.4 s and out over the last 0.8 s.
            float show = Mathf.Clamp01(t / 0.4f) * Mathf.Clamp01((life - t) / 0.8f);
            Vector3 c = pawn.transform.position;
            // forward is flattened so the bands stay level when the pawn tilts, and right is built
            // from it.
            Vector3 fwd = NoelleKit.Flat(pawn.transform.forward), right = Vector3.Cross(Vector3.up, fwd);
            // These arrays are indexed by band and need one entry for each of the five bands made
            // in Init.
            float[] ys = { 0.35f, 0.75f, 1.1f, 1.38f, 1.38f };
            float[] rs = { 0.42f, 0.38f, 0.36f, 0.16f, 0.16f };
            for (int i = 0; i < bands.Count; i++)
            {
                Vector3 ctr = c + Vector3.up * ys[i];
                // Bands 3 and 4 are the shoulder rings, shifted 0.3 to each side.
                if (i == 3) ctr += right * 0.3f;
                if (i == 4) ctr -= right * 0.3f;
                // Each band radius wobbles by ±5%, with a phase offset per band.
                NoelleKit.Circle(bands[i], ctr, rs[i] * (1f + Mathf.Sin(t * 4f + i) * 0.05f), right, fwd,
                    t * (2f + i * 0.4f) * (i % 2 == 0 ? 1f : -1f), 0.1f, 5);
                Fx.SetLine(bands[i], i >= 3 ? NoelleColors.Foam : NoelleColors.Water, 0.65f * show, i >= 3 ? 0.05f : 0.07f);
            }
            int n = cape.positionCount;
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)(n - 1);
                // The cape hangs from 1.35 down to 0.15, trails from 0.25 to 0.6 behind, and sways
                // ±0.12 sideways.
                cape.SetPosition(i, c + Vector3.up * (1.35f - u * 1.2f) - fwd * (0.25f + u * 0.35f)
                                         + right * Mathf.Sin(u * 5f + t * 6f) * 0.12f);
            }
            cape.widthCurve = AnimationCurve.Linear(0f, 0.35f, 1f, 0.6f);
            Fx.SetLine(cape, NoelleColors.Water, 0.35f * show, 1f);
            if (drops != null && Random.value < 0.3f)
                Fx.Emit(drops, c + Vector3.up * Random.Range(0.3f, 1.4f) + Random.insideUnitSphere * 0.35f,
                    Vector3.down * 0.5f, 0.06f, 0.6f, NoelleColors.Foam);
        }
    }

    /// <summary>A flood sheet spreads over the area with rippling rings, while a ring of water spears circles above it.</summary>
    internal class NoelleFloodFx : NoelleFxBase
    {
        private Vector3 center;
        private float radius;
        private GameObject sheet;
        private readonly List<LineRenderer> ripples = new List<LineRenderer>();
        private readonly List<GameObject> spears = new List<GameObject>();

        public void Init(Vector3 center, float radius, float seconds)
        {
            this.center = center; this.radius = radius;
            // The extra 0.8 matches the 0.8 s shrink window in Tick.
            life = Mathf.Clamp(seconds, 0.5f, 60f) + 0.8f;
            transform.position = center;
            sheet = NoelleKit.Shape(transform, PrimitiveType.Cylinder, Vector3.up * 0.06f,
                new Vector3(0.1f, 0.02f, 0.1f), new Color(0.3f, 0.6f, 1f, 0.35f), mats);
            for (int i = 0; i < 4; i++)
                ripples.Add(NoelleKit.Line(transform, "ripple" + i, 48, true));
            Color spearC = new Color(0.65f, 0.88f, 1f, 0.8f);
            for (int i = 0; i < 8; i++)
                spears.Add(NoelleKit.Shape(transform, PrimitiveType.Capsule, Vector3.zero,
                    new Vector3(0.18f, 0.9f, 0.18f), spearC, mats));
            // The shake reaches out to twice the flood radius.
            Fx.Shake(center, radius * 2f, 0.3f);
            Hook();
        }

        protected override void Tick(float k)
        {
            float grow = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.8f));
            float shrink = Mathf.Clamp01((life - t) / 0.8f);
            float r = radius * grow;
            sheet.transform.localScale = new Vector3(r * 2f, 0.02f, r * 2f);
            NoelleKit.Tint(mats[0], new Color(0.3f, 0.6f, 1f), 0.35f * shrink);
            for (int i = 0; i < ripples.Count; i++)
            {
                // The four ripples are staggered by a quarter cycle. Each grows from 0 to r every
                // 1/0.6 ≈ 1.67 s and fades as it grows.
                float rr = Mathf.Repeat(t * 0.6f + i / (float)ripples.Count, 1f);
                NoelleKit.Circle(ripples[i], center + Vector3.up * 0.09f, r * rr, Vector3.right, Vector3.forward, 0f, 0.03f, 11);
                Fx.SetLine(ripples[i], NoelleColors.Foam, 0.5f * (1f - rr) * shrink, 0.06f);
            }
            for (int i = 0; i < spears.Count; i++)
            {
                if (spears[i] == null) continue;
                // Eight spears sit evenly around a ring at 0.85r, orbit at 1.4 rad per unit of t,
                // and bob ±0.25 around a height of 1.4.
                float ang = i / (float)spears.Count * Mathf.PI * 2f + t * 1.4f;
                Vector3 p = center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r * 0.85f
                    + Vector3.up * (1.4f + Mathf.Sin(t * 3f + i) * 0.25f);
                spears[i].transform.position = p;
                // The spear's rotation is built from straight down and the orbit tangent, then
                // turned 90° about X.
                spears[i].transform.rotation = Quaternion.LookRotation(Vector3.down, new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang)))
                    * Quaternion.Euler(90f, 0f, 0f);
                // A spear scales up with grow and back down with shrink.
                spears[i].transform.localScale = new Vector3(0.18f, 0.9f, 0.18f) * shrink * grow;
            }
        }
    }

    /// <summary>A single water spear juts up from the ground and sinks back, with a burst of spray.</summary>
    internal class NoelleSpearFx : NoelleFxBase
    {
        private GameObject spear;
        private ParticleSystem spray;
        private Vector3 at;

        public void Init(Vector3 at)
        {
            this.at = at; life = 0.6f;
            transform.position = at;
            spear = NoelleKit.Shape(transform, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.3f, 0.1f, 0.3f),
                new Color(0.6f, 0.86f, 1f, 0.85f), mats);
            spray = Fx.NewParticles(transform, "spray", 50, 1.4f);
            // The burst happens once at spawn. Forcing y to at least 1 sends all 18 drops upward.
            for (int i = 0; i < 18; i++)
            {
                Vector3 d = Random.onUnitSphere; d.y = Mathf.Abs(d.y) * 2f + 1f;
                Fx.Emit(spray, at + Vector3.up * 0.1f, d * Random.Range(1.5f, 3.5f), Random.Range(0.06f, 0.14f), 0.6f, NoelleColors.Foam);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // len rises from 0 to 2.4 over the first quarter of k and falls back to 0 by k=1. At
            // k=0.5, len = (1-0.333)*2.4 = 1.6.
            float len = (k < 0.25f ? k / 0.25f : 1f - (k - 0.25f) / 0.75f) * 2.4f;
            // A Unity capsule is 2 units tall, so a Y scale of len*0.5 makes it len tall, and
            // centering it at half of len keeps its base on the ground.
            spear.transform.position = at + Vector3.up * (len * 0.5f);
            spear.transform.localScale = new Vector3(0.3f, Mathf.Max(0.05f, len * 0.5f), 0.3f);
        }
    }
}
