/*
 * Defines a four-colour palette and six short sword effects built on SanjiKitFx. Each Init stores
 * the points it needs, passes a lifetime to Hook, and creates its LineRenderers and particle
 * systems. Each Tick override then rebuilds the line geometry every frame from the elapsed time t
 * and the progress k, and lowers the third value given to Fx.SetLine as k rises. ZoroAsuraFx alone
 * follows a live pawn; the others draw around points fixed at Init.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The palette of the One Sword Remains: hard steel-white on a
    /// green hilt and a white-green ghost-seed glow. Nothing else belongs.</summary>
    static class ZoroColors
    {
        public static readonly Color Steel = new Color(0.95f, 0.98f, 1f, 1f);
        public static readonly Color Green = new Color(0.42f, 1f, 0.55f, 1f);
        public static readonly Color Ghost = new Color(0.55f, 0.75f, 0.62f, 1f);
        /// <summary>
        /// Every colour is opaque; callers multiply by (1, 1, 1, a) to get translucent versions.
        /// </summary>
        public static readonly Color Dust = new Color(0.62f, 0.55f, 0.45f, 1f);
    }

    /// <summary>Living Wrath Absorbing Stance: a steel trail along the dash and
    /// three cuts opening just past its end, the level one green.</summary>
    class ZoroDashFx : SanjiKitFx
    {
        Vector3 start, end;
        LineRenderer trail;
        readonly List<LineRenderer> cuts = new List<LineRenderer>();
        readonly List<Vector3> axes = new List<Vector3>();
        ParticleSystem bits;

        public void Init(Vector3 start, Vector3 end)
        {
            // Both ends are raised 1 m off the ground.
            this.start = start + Vector3.up;
            this.end = end + Vector3.up;
            Hook(0.7f);
            trail = Line("trail", 2, false);
            // Three cut axes: two diagonals and one level.
            Vector3 f = SanjiKit.Flat(end - start);
            // A horizontal axis perpendicular to the dash. Adding or subtracting up·0.6 tilts it
            // into the two diagonal cuts.
            Vector3 horiz = Vector3.Cross(Vector3.up, f);
            axes.Add((horiz + Vector3.up * 0.6f).normalized);
            axes.Add((horiz - Vector3.up * 0.6f).normalized);
            axes.Add(horiz);
            for (int i = 0; i < 3; i++) cuts.Add(Line("cut" + i, 2, false));
            bits = Particles("bits", 60, 0f);
            for (int i = 0; i < 20; i++)
            {
                // Twenty green bits scattered along the dash line.
                Vector3 p = Vector3.Lerp(this.start, this.end, Random.value);
                Fx.Emit(bits, p, Random.insideUnitSphere * 0.6f, Random.Range(0.05f, 0.12f), 0.5f, ZoroColors.Green);
            }
        }

        protected override bool Tick(float k, float dt)
        {
            SanjiKit.Straight(trail, start, end);
            Fx.SetLine(trail, ZoroColors.Steel, (1f - k) * 0.6f, 0.05f);
            // The cuts open over the first 0.12 s, each reaching 1.6 m on either side of the hub,
            // 3.2 m end to end.
            float open = Mathf.Clamp01(t / 0.12f);
            Vector3 f = SanjiKit.Flat(end - start);
            for (int i = 0; i < cuts.Count; i++)
            {
                // The hub sits past the dash's end, along its flattened direction.
                Vector3 hub = end + f * 0.6f;
                float len = 1.6f * open;
                SanjiKit.Straight(cuts[i], hub - axes[i] * len, hub + axes[i] * len);
                // Index 2 is the level axis, drawn green; the diagonals are steel.
                Fx.SetLine(cuts[i], i == 2 ? ZoroColors.Green : ZoroColors.Steel, 1f - k, 0.07f);
            }
            return true;
        }
    }

    /// <summary>Lord of the Crossroads: a wide white-green crescent thrown
    /// `travel` metres ahead, holding a little after it lands.</summary>
    class ZoroCrescentFx : SanjiKitFx
    {
        Vector3 from, to;
        float travel, width;
        readonly List<LineRenderer> arcs = new List<LineRenderer>();
        ParticleSystem feathers;

        public void Init(Vector3 from, Vector3 to, float travel, float width)
        {
            this.from = from;
            this.to = to;
            // The floor keeps t / travel finite when travel is zero.
            this.travel = Mathf.Max(0.05f, travel);
            this.width = width;
            // Lifetime is the flight plus a 0.35 s hold-and-fade.
            Hook(this.travel + 0.35f);
            // Four stacked arcs so the crescent has depth, each a notch thinner
            // and fainter than the one before; the first steel, the rest green.
            for (int a = 0; a < 4; a++) arcs.Add(Line("arc" + a, 18, false));
            feathers = Particles("feathers", 150, -0.05f);
        }

        protected override bool Tick(float k, float dt)
        {
            Vector3 f = to - from;
            // These fall back to forward and right when from equals to or the direction is
            // vertical, so the cross product never collapses.
            Vector3 d = f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, d);
            if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
            side.Normalize();
            // front goes from 0 to 1 over the flight. hold stays at 1 in flight, then drops to 0
            // over 0.35 s.
            float front = Mathf.Clamp01(t / travel);
            float hold = t <= travel ? 1f : 1f - Mathf.Clamp01((t - travel) / 0.35f);
            for (int a = 0; a < arcs.Count; a++)
            {
                // Each arc trails the one before by 5% of the path.
                float lag = Mathf.Clamp01(front - a * 0.05f);
                Vector3 apex = Vector3.Lerp(from, to, lag);
                var lr = arcs[a];
                int n = lr.positionCount;
                // Spans of 1, 0.85, 0.7 and 0.55 of width.
                float span = width * (1f - a * 0.15f);
                for (int i = 0; i < n; i++)
                {
                    // The tips lie ±span sideways and the middle bows forward by 0.5·span. For
                    // example, with width 2 the tips are 2 m to either side and the centre is 1 m
                    // ahead of the apex.
                    float u = (float)i / (n - 1) * 2f - 1f;     // -1..1 across
                    Vector3 p = apex + side * u * span + d * (1f - u * u) * 0.5f * span +
                                Vector3.up * u * 0.1f;
                    lr.SetPosition(i, p);
                }
                // Alpha is scaled by 1, 0.75, 0.5 and 0.25, and widths go 0.09, 0.075, 0.06 and
                // 0.045.
                Fx.SetLine(lr, a == 0 ? ZoroColors.Steel : ZoroColors.Green, hold * (1f - a * 0.25f),
                    0.09f - a * 0.015f);
            }
            // Feathers bleed off behind the crescent.
            if (front < 1f)
            {
                Vector3 tip = Vector3.Lerp(from, to, front);
                for (int i = 0; i < 2; i++)
                    Fx.Emit(feathers, tip + side * Random.Range(-width, width), -d * 2f + Random.insideUnitSphere * 0.5f,
                        Random.Range(0.06f, 0.14f), 0.5f,
                        Random.value < 0.5f ? ZoroColors.Steel : ZoroColors.Green);
            }
            return true;
        }
    }

    /// <summary>Twin Helix Serpents: four alternating steel and green spirals
    /// around one spot that widen and rise as they fade.</summary>
    class ZoroTwisterFx : SanjiKitFx
    {
        Vector3 at;
        float radius;
        readonly List<LineRenderer> spirals = new List<LineRenderer>();
        ParticleSystem dust;

        public void Init(Vector3 at, float radius)
        {
            this.at = at;
            // Radius is at least 1.
            this.radius = Mathf.Max(1f, radius);
            Hook(1f);
            for (int s = 0; s < 4; s++) spirals.Add(Line("spiral" + s, 40, false));
            dust = Particles("dust", 160, -0.2f);
            for (int i = 0; i < 50; i++)       // dust swirled up around the spot
            {
                Vector2 p = Random.insideUnitCircle * this.radius;
                Vector3 o = at + new Vector3(p.x, 0.1f, p.y);
                // Tangent to the spot at 3 m/s plus a 2–5 m/s rise, so the dust spirals upward.
                Vector3 v = Vector3.Cross(Vector3.up, new Vector3(p.x, 0f, p.y)).normalized * 3f +
                            Vector3.up * Random.Range(2f, 5f);
                // Multiplying by (1, 1, 1, 0.6) gives the dust an alpha of 0.6.
                Fx.Emit(dust, o, v, Random.Range(0.15f, 0.4f), 0.8f, ZoroColors.Dust * new Color(1, 1, 1, 0.6f));
            }
        }

        protected override bool Tick(float k, float dt)
        {
            // The twist widens and its column rises over the life while it fades.
            float hold = 1f - k;
            for (int s = 0; s < spirals.Count; s++)
            {
                var lr = spirals[s];
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float u = (float)i / (n - 1);
                    // Two full turns along each line, spinning at 14 rad/s. The four spirals are a
                    // quarter turn apart.
                    float a = u * Mathf.PI * 4f + t * 14f + s * Mathf.PI * 0.5f;
                    // The base radius grows from 0.4 to 1 times radius and tapers to 0.4 at the
                    // top, and the column rises from 2.5 to 4.5 m. For radius 3, the base goes
                    // from 1.2 to 3 m.
                    float r = Mathf.Lerp(radius * (0.4f + k * 0.6f), 0.4f, u);
                    lr.SetPosition(i, at + new Vector3(Mathf.Cos(a) * r, u * (2.5f + k * 2f), Mathf.Sin(a) * r));
                }
                // Even spirals are steel and odd ones green.
                Fx.SetLine(lr, s % 2 == 0 ? ZoroColors.Steel : ZoroColors.Green, hold, 0.06f);
            }
            return true;
        }
    }

    /// <summary>Three Sword Stance: a dusty swirl where it starts and a green one
    /// where it ends, spinning opposite ways as they fade.</summary>
    class ZoroLostFx : SanjiKitFx
    {
        Vector3 a, b;
        LineRenderer swirlA, swirlB;

        public void Init(Vector3 from, Vector3 to)
        {
            a = from;
            b = to;
            Hook(1.2f);
            swirlA = Line("swirlA", 30, false);
            swirlB = Line("swirlB", 30, false);
        }

        /// <summary>
        /// Two and a half turns, narrowing from 0.8 to 0.2 m while rising from 0.1 to 2.1 m. The
        /// sign of t sets the spin direction, which is why B gets −t.
        /// </summary>
        static void Swirl(LineRenderer lr, Vector3 c, float t)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float u = (float)i / (n - 1);
                float ang = u * Mathf.PI * 5f + t * 8f;
                lr.SetPosition(i, c + new Vector3(Mathf.Cos(ang) * (0.8f - u * 0.6f), 0.1f + u * 2f,
                    Mathf.Sin(ang) * (0.8f - u * 0.6f)));
            }
        }

        protected override bool Tick(float k, float dt)
        {
            Swirl(swirlA, a, t);
            Swirl(swirlB, b, -t);
            // Both swirls start at 0.8 alpha and fall with k.
            Fx.SetLine(swirlA, ZoroColors.Dust, (1f - k) * 0.8f, 0.05f);
            Fx.SetLine(swirlB, ZoroColors.Green, (1f - k) * 0.8f, 0.05f);
            return true;
        }
    }

    /// <summary>Asura's Wrath: six ghost blades orbit the body, each with a thin
    /// green edge, under a faint halo.</summary>
    class ZoroAsuraFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        float seconds;
        LineRenderer halo;
        readonly List<Transform> blades = new List<Transform>();
        readonly List<LineRenderer> edges = new List<LineRenderer>();

        public void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // At least 0.5 s; Hook gets an extra half second for the fade-out.
            this.seconds = Mathf.Max(0.5f, seconds);
            Hook(this.seconds + 0.5f);
            for (int i = 0; i < 6; i++)
            {
                var b = new GameObject("blade" + i).transform;
                b.SetParent(transform, false);
                // The 0.9 m blade is offset 0.45 forward, so it starts at the parent's origin; the
                // hilt sits just behind.
                Shape(PrimitiveType.Cube, new Vector3(0f, 0f, 0.45f), new Vector3(0.05f, 0.012f, 0.9f),
                    ZoroColors.Ghost * new Color(1, 1, 1, 0.5f), b);          // the ghost blade
                Shape(PrimitiveType.Cube, new Vector3(0f, 0f, -0.05f), new Vector3(0.14f, 0.04f, 0.04f),
                    ZoroColors.Ghost * new Color(1, 1, 1, 0.55f), b);         // the hilt
                blades.Add(b);
                edges.Add(Line("edge" + i, 2, false));
            }
            halo = Line("halo", 32, true);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;
            // The orbit centre is 1.3 m above the pawn.
            Vector3 c = pawn.transform.position + Vector3.up * 1.3f;
            // Fades in over the first third of a second, holds, then fades out over 0.5 s after
            // seconds.
            float fade = t < seconds ? Mathf.Clamp01(t * 3f) : 1f - Mathf.Clamp01((t - seconds) / 0.5f);
            for (int i = 0; i < blades.Count; i++)
            {
                // Six blades 60 degrees apart, orbiting at 2.2 rad/s. Each bobs ±0.15 before the
                // 0.95 orbit scale.
                float ang = t * 2.2f + i * Mathf.PI / 3f;
                Vector3 o = new Vector3(Mathf.Cos(ang), Mathf.Sin(t * 3f + i) * 0.15f, Mathf.Sin(ang)) * 0.95f;
                blades[i].position = c + o;
                // Blades point outward with an upward tilt.
                blades[i].rotation = Quaternion.LookRotation(o.normalized + Vector3.up * 0.4f);
                // Blades are hidden once fade drops to 0.05 or below.
                blades[i].gameObject.SetActive(fade > 0.05f);
                // Each strikes a thin green edge forward from its hilt.
                Vector3 tip = blades[i].position + blades[i].forward * 0.9f;
                SanjiKit.Straight(edges[i], blades[i].position, tip);
                Fx.SetLine(edges[i], ZoroColors.Green, fade * 0.7f, 0.03f);
            }
            SanjiKit.Circle(halo, c, 1.25f, Vector3.right, Vector3.forward, t, 0.06f, 9);
            // The halo is kept faint at 0.4 of fade.
            Fx.SetLine(halo, ZoroColors.Ghost, fade * 0.4f, 0.04f);
            return true;
        }
    }

    /// <summary>Unnamed Blade: a ghost streak closing in on the target over a
    /// short steel-green slash.</summary>
    class ZoroStrikeFx : SanjiKitFx
    {
        Vector3 from, at;
        LineRenderer streak;

        public void Init(Vector3 from, Vector3 at)
        {
            this.from = from;
            this.at = at;
            Hook(0.3f);
            streak = Line("streak", 2, false);
            Vector3 d = at - from;
            // One slash is drawn at Init. The direction falls back to forward when from and at
            // nearly coincide.
            Fx.Slash(at, d.sqrMagnitude > 0.001f ? d.normalized : Vector3.forward,
                ZoroColors.Steel, ZoroColors.Green, 1f, 2, 3);
        }

        protected override bool Tick(float k, float dt)
        {
            // The tail slides from `from` to the target as k rises, so the streak shrinks onto
            // `at` and has zero length at k = 1.
            SanjiKit.Straight(streak, Vector3.Lerp(from, at, k), at);
            Fx.SetLine(streak, ZoroColors.Ghost, 1f - k, 0.05f);
            return true;
        }
    }
}
