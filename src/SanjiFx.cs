/*
 * Short-lived visual effects for a kick-fighting kit, built on the SanjiKitFx base. Each class
 * stores its inputs in Init, passes Hook a length in seconds and builds lines, particle systems or
 * shapes through the base's Line, Particles and Shape helpers. Tick reads the inherited elapsed
 * time t, or the k argument, to place and fade them, usually as timed phases with one-off bursts
 * guarded by a bool latch. The aura, leg-flame and plate effects return false from Tick when their
 * pawn is gone, and the first two also when it is dead; every other path returns true.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Kick-fighter effects: the burning kick, the heel slam, the wind rings, the served dish,
    /// the blue leg flames and the blue blast.
    /// </summary>
    internal static class SanjiColors
    {
        /// <summary>
        /// Shared palette: warm flame shades for the kick, blue shades for the leg flame and blast,
        /// white wind and plate colours, food colours, and a green used in the plate's arrival
        /// sparkle.
        /// </summary>
        public static readonly Color FlameCore = new Color(1f, 0.85f, 0.45f, 1f);
        public static readonly Color Flame = new Color(1f, 0.45f, 0.1f, 1f);
        public static readonly Color Ember = new Color(0.9f, 0.2f, 0.05f, 1f);
        public static readonly Color BlueCore = new Color(0.75f, 0.95f, 1f, 1f);
        public static readonly Color Blue = new Color(0.25f, 0.55f, 1f, 1f);
        public static readonly Color Wind = new Color(0.9f, 0.95f, 1f, 1f);
        public static readonly Color Plate = new Color(0.96f, 0.96f, 0.94f, 1f);
        public static readonly Color Food = new Color(0.85f, 0.5f, 0.25f, 1f);
        public static readonly Color Greens = new Color(0.35f, 0.75f, 0.3f, 1f);
        public static readonly Color Heal = new Color(0.55f, 1f, 0.6f, 1f);
    }

    /// <summary>
    /// The basic kick: three curved fire slashes sweeping out in front of the pawn, with embers at
    /// the tip while the sweep grows.
    /// </summary>
    internal class SanjiKickFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        Vector3 at;
        Vector3 fwd;
        float reach;
        readonly List<LineRenderer> arcs = new List<LineRenderer>();
        ParticleSystem embers;

        /// <summary>
        /// reach is floored at 1 so the arcs never collapse; dir goes through SanjiKit.Flat before
        /// it becomes the forward axis.
        /// </summary>
        public void Init(YAPYAP.Pawn pawn, Vector3 at, Vector3 dir, float reach, bool blue)
        {
            this.pawn = pawn;
            this.at = at;
            fwd = SanjiKit.Flat(dir);
            this.reach = Mathf.Max(1f, reach);
            // The fire fade in Tick ends at 0.75 s, matching this length.
            Hook(0.75f);
            for (int i = 0; i < 3; i++)
                arcs.Add(Line("arc" + i, 26, false));
            embers = Particles("embers", 160, -0.3f);
        }

        protected override bool Tick(float k, float dt)
        {
            // The origin follows the pawn at 0.9 above its feet and falls back to the fixed point
            // if the pawn is gone.
            Vector3 o = (pawn != null ? pawn.transform.position : at) + Vector3.up * 0.9f;
            // The sweep starts at 0.1 s and completes at 0.28 s; before it starts the arcs are
            // drawn with zero alpha.
            float grow = Mathf.Clamp01((t - 0.1f) / 0.18f);
            // In Unity's left-handed frame Cross(up, fwd) points to the pawn's right.
            Vector3 perp = Vector3.Cross(Vector3.up, fwd).normalized;
            float centre = Mathf.PI * 0.5f + 1.2f;
            // half runs from centre ≈ 2.77 rad down to ≈ 0.37 rad as grow goes from 0 to 1. With
            // cos(half) along right and sin(half) along forward, the tip moves from the left front
            // (-0.93, 0.36) across to the right front (0.93, 0.36).
            float half = centre - 2.4f * grow;
            // Full strength until 0.3 s, then a linear fade to zero at 0.75 s.
            float fade = t < 0.3f ? 1f : 1f - Mathf.Clamp01((t - 0.3f) / 0.45f);
            for (int i = 0; i < arcs.Count; i++)
            {
                // Each later arc is tilted 15% further toward up, raised by 0.2 from 0.3 below the
                // origin, 12% of reach shorter and 0.05 thinner. The colours run core, flame,
                // ember from the first arc to the third.
                Vector3 up = Vector3.Slerp(fwd, Vector3.up, 0.15f * i);
                SanjiKit.Arc(arcs[i], o - Vector3.up * (0.3f - i * 0.2f), reach * (0.95f - i * 0.12f), perp, up, centre, half);
                Fx.SetLine(arcs[i], i == 0 ? SanjiColors.FlameCore : i == 1 ? SanjiColors.Flame : SanjiColors.Ember, grow > 0f ? fade : 0f, 0.22f - i * 0.05f);
            }
            // Six embers per tick spawn only while the sweep is moving, at 0.9 of reach along the
            // current tip angle.
            if (grow > 0f && grow < 1f)
            {
                Vector3 tip = o + (perp * Mathf.Cos(half) + fwd * Mathf.Sin(half)) * reach * 0.9f;
                for (int i = 0; i < 6; i++)
                    Fx.Emit(embers, tip + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 2f + Vector3.up,
                        Random.Range(0.06f, 0.16f), Random.Range(0.3f, 0.7f), Random.value < 0.5f ? SanjiColors.Flame : SanjiColors.FlameCore);
            }
            return true;
        }
    }

    /// <summary>
    /// The heel slam: a streak falls from above the pawn onto the spot; on landing the impact sound
    /// plays, the camera shakes, dust bursts out, cracks run across the ground and a ring widens.
    /// </summary>
    internal class SanjiHeelFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        Vector3 at;
        float radius;
        FMODUnity.EventReference impact;
        LineRenderer heel;
        LineRenderer ring;
        readonly List<LineRenderer> cracks = new List<LineRenderer>();
        ParticleSystem dust;
        bool landed;

        public void Init(YAPYAP.Pawn pawn, Vector3 at, float radius, FMODUnity.EventReference impact)
        {
            this.pawn = pawn;
            this.at = at;
            // Floored at 0.5, which also keeps it above the 0.3 used as the dust's minimum
            // distance and the ring's starting radius.
            this.radius = Mathf.Max(0.5f, radius);
            this.impact = impact;
            Hook(1.3f);
            heel = Line("heel", 2, false);
            ring = Line("ring", 36, true);
            for (int i = 0; i < 7; i++)
                cracks.Add(Line("crack" + i, 5, false));
            dust = Particles("dust", 120, 0.3f);
        }

        protected override bool Tick(float k, float dt)
        {
            // Fall phase, the first 0.4 s: the streak's lower end moves from 2.4 above the start
            // to 0.3 above the spot along fall², so it speeds up; at t = 0.2 it has covered a
            // quarter of the way.
            if (t < 0.4f)
            {
                Vector3 top = (pawn != null ? pawn.transform.position : at) + Vector3.up * 2.4f;
                float fall = t / 0.4f;
                SanjiKit.Straight(heel, top, Vector3.Lerp(top, at + Vector3.up * 0.3f, fall * fall));
                Fx.SetLine(heel, SanjiColors.Wind, 0.7f, 0.12f);
                return true;
            }
            // Impact work runs once, on the first tick at or after 0.4 s; the landed latch keeps
            // the sound, shake, dust and crack layout from repeating.
            if (!landed)
            {
                landed = true;
                Fx.PlaySound(impact, at);
                Fx.Shake(at, 12f, 0.35f);
                for (int i = 0; i < 40; i++)
                {
                    // Dust starts 0.3 to radius out in a random horizontal direction and moves
                    // outward at 0.8 of that offset, plus 1.6 upward.
                    Vector2 d = Random.insideUnitCircle.normalized * Random.Range(0.3f, radius);
                    Fx.Emit(dust, at + new Vector3(d.x, 0.1f, d.y), new Vector3(d.x, 2f, d.y) * 0.8f,
                        Random.Range(0.2f, 0.5f), 0.8f, Fx.DustColor * new Color(1f, 1f, 1f, 0.7f));
                }
                for (int i = 0; i < cracks.Count; i++)
                {
                    // Seven cracks at even angles with ±0.3 rad of jitter. The sideways jitter is
                    // scaled by u, so each crack starts at the centre and wanders more toward its
                    // tip at radius.
                    float angle = i / (float)cracks.Count * Mathf.PI * 2f + Random.Range(-0.3f, 0.3f);
                    Vector3 dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                    Vector3 side = Vector3.Cross(Vector3.up, dir);
                    LineRenderer crack = cracks[i];
                    // Crack points are laid out only here; later ticks only fade them.
                    for (int j = 0; j < crack.positionCount; j++)
                    {
                        float u = j / (float)(crack.positionCount - 1);
                        crack.SetPosition(j, at + Vector3.up * 0.05f + dir * u * radius + side * Random.Range(-0.15f, 0.15f) * u);
                    }
                }
            }
            // spread goes from 0 to 1 between 0.4 s and 1.3 s, the Hook length. The ring radius
            // uses its square root, so it widens fast at first: at spread 0.25 it is halfway from
            // 0.3 to radius.
            float spread = Mathf.Clamp01((t - 0.4f) / 0.9f);
            // The fallen streak is hidden with zero alpha and zero width rather than deactivated.
            Fx.SetLine(heel, SanjiColors.Wind, 0f, 0f);
            SanjiKit.Circle(ring, at + Vector3.up * 0.06f, Mathf.Lerp(0.3f, radius, Mathf.Sqrt(spread)), Vector3.right, Vector3.forward);
            Fx.SetLine(ring, SanjiColors.Wind, 1f - spread, 0.1f);
            foreach (LineRenderer crack in cracks)
                Fx.SetLine(crack, Fx.CrackColor, 1f - spread, 0.06f);
            return true;
        }
    }

    /// <summary>
    /// The whirlwind window: two swirling wind circles following the pawn for `seconds`,
    /// ending early if the pawn is gone or dead.
    /// </summary>
    internal class SanjiSkyAuraFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        float seconds;
        LineRenderer ring;
        LineRenderer ring2;

        public void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // At least 0.5 s; the same value is the Hook length.
            this.seconds = Mathf.Max(0.5f, seconds);
            Hook(this.seconds);
            ring = Line("ring", 28, true);
            ring2 = Line("ring2", 28, true);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;
            Vector3 o = pawn.transform.position + Vector3.up * 0.1f;
            // fade holds at 0.45 until the last 0.6 s, then ramps to 0 at t = seconds: 0.3 s
            // before the end it is 0.225.
            float fade = Mathf.Min(1f, (seconds - t) / 0.6f) * 0.45f;
            // The two circles get time terms of opposite sign and different rate (t*4 and -t*5)
            // with the same extra arguments; the smaller, higher one is drawn at 70% of the alpha.
            SanjiKit.Circle(ring, o, 0.55f, Vector3.right, Vector3.forward, t * 4f, 0.12f, 3);
            SanjiKit.Circle(ring2, o + Vector3.up * 0.15f, 0.4f, Vector3.right, Vector3.forward, -t * 5f, 0.12f, 3);
            Fx.SetLine(ring, SanjiColors.Wind, fade, 0.03f);
            Fx.SetLine(ring2, SanjiColors.Wind, fade * 0.7f, 0.03f);
            return true;
        }
    }

    /// <summary>
    /// A step: two wind circles widening out from the feet and fading.
    /// </summary>
    internal class SanjiStepFx : SanjiKitFx
    {
        Vector3 at;
        LineRenderer ring;
        LineRenderer ring2;

        public void Init(Vector3 at)
        {
            this.at = at;
            Hook(0.4f);
            ring = Line("ring", 30, true);
            ring2 = Line("ring2", 30, true);
        }

        protected override bool Tick(float k, float dt)
        {
            // Both rings widen with k, from 0.3 to 1.4 and from 0.2 to 0.9, while their alphas
            // drop from 1 and 0.6 to 0.
            SanjiKit.Circle(ring, at, 0.3f + k * 1.1f, Vector3.right, Vector3.forward);
            SanjiKit.Circle(ring2, at - Vector3.up * 0.1f, 0.2f + k * 0.7f, Vector3.right, Vector3.forward);
            Fx.SetLine(ring, SanjiColors.Wind, 1f - k, 0.06f);
            Fx.SetLine(ring2, SanjiColors.Wind, (1f - k) * 0.6f, 0.04f);
            return true;
        }
    }

    /// <summary>
    /// The cooking: a plate with food and a lidded dish grows in front of the pawn, the lid lifts
    /// while steam rises, and the dish shrinks away at the end.
    /// </summary>
    internal class SanjiCookFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        Vector3 at;
        Transform dish;
        Transform lid;
        ParticleSystem steam;

        public void Init(YAPYAP.Pawn pawn, Vector3 at)
        {
            this.pawn = pawn;
            this.at = at;
            Hook(1.6f);
            // Every shape is a child of the dish transform, so moving or scaling the dish moves
            // and scales the whole meal, lid included.
            dish = new GameObject("dish").transform;
            dish.SetParent(transform, false);
            Shape(PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.6f, 0.02f, 0.6f), SanjiColors.Plate, dish);
            Shape(PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0f), new Vector3(0.32f, 0.14f, 0.32f), SanjiColors.Food, dish);
            Shape(PrimitiveType.Sphere, new Vector3(0.1f, 0.12f, 0.05f), new Vector3(0.1f, 0.08f, 0.1f), SanjiColors.Greens, dish);
            // The lid is a larger sphere covering the food; later only its local height changes.
            lid = Shape(PrimitiveType.Sphere, new Vector3(0f, 0.05f, 0f), new Vector3(0.52f, 0.36f, 0.52f), new Color(0.85f, 0.85f, 0.88f, 1f), dish).transform;
            steam = Particles("steam", 120, -0.2f);
        }

        protected override bool Tick(float k, float dt)
        {
            // The dish is held 0.8 in front of the pawn at 1.05 height each tick, or above the
            // fixed point if the pawn is gone.
            Vector3 o = pawn != null ? pawn.transform.position + pawn.transform.forward * 0.8f + Vector3.up * 1.05f : at + Vector3.up * 1.05f;
            dish.position = o;
            float grow = Mathf.Clamp01(t / 0.2f);
            // It scales up over 0.2 s, stays full, then after 1.3 s shrinks linearly to zero at
            // 1.6 s, the Hook length.
            dish.localScale = Vector3.one * grow * (t > 1.3f ? 1f - (t - 1.3f) / 0.3f : 1f);
            // The lid rises 1.2 local units per second from 0.7 s: at 1.3 s it sits 0.05 + 0.72 =
            // 0.77 above the plate centre, before the dish's scale is applied.
            if (t > 0.7f) lid.localPosition = new Vector3(0f, 0.05f + (t - 0.7f) * 1.2f, 0f);
            // Steam rises while the lid is up and the dish is still full size, with a 60% chance
            // each tick.
            if (t > 0.6f && t < 1.3f && Random.value < 0.6f)
                Fx.Emit(steam, o + Vector3.up * 0.1f + Random.insideUnitSphere * 0.1f, Vector3.up * 0.8f,
                    Random.Range(0.1f, 0.22f), 0.8f, new Color(1f, 1f, 1f, 0.45f));
            return true;
        }
    }

    /// <summary>A plate with food flies over to the target pawn and vanishes in a sparkle on arrival.</summary>
    internal class SanjiPlateFx : SanjiKitFx
    {
        Vector3 from;
        YAPYAP.Pawn target;
        Transform plate;
        ParticleSystem sparkle;
        bool arrived;

        public void Init(Vector3 from, YAPYAP.Pawn target)
        {
            this.from = from;
            this.target = target;
            Hook(1.5f);
            plate = new GameObject("plate").transform;
            plate.SetParent(transform, false);
            Shape(PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.36f, 0.015f, 0.36f), SanjiColors.Plate, plate);
            Shape(PrimitiveType.Sphere, new Vector3(0f, 0.04f, 0f), new Vector3(0.2f, 0.09f, 0.2f), SanjiColors.Food, plate);
            sparkle = Particles("sparkle", 60, -0.3f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (target == null) return false;
            // The destination is read each tick, so the plate chases a moving target.
            Vector3 to = target.transform.position + Vector3.up * 1.2f;
            if (t < 0.7f)
            {
                float flight = t / 0.7f;
                // Straight-line flight over 0.7 s plus a sine hop that peaks 0.8 up at mid-flight;
                // the plate spins at 540° a second, one and a half turns.
                plate.position = Vector3.Lerp(from, to, flight) + Vector3.up * Mathf.Sin(flight * Mathf.PI) * 0.8f;
                plate.rotation = Quaternion.Euler(0f, t * 540f, 0f);
                return true;
            }
            // Arrival runs once: the plate is hidden and 24 sparkles burst around the target, 60%
            // of them in the heal colour. The object then waits out the rest of the 1.5 s.
            if (!arrived)
            {
                arrived = true;
                plate.gameObject.SetActive(false);
                for (int i = 0; i < 24; i++)
                    Fx.Emit(sparkle, to + Random.insideUnitSphere * 0.5f, Vector3.up * Random.Range(0.4f, 1.2f),
                        Random.Range(0.05f, 0.12f), 0.8f, Random.value < 0.6f ? SanjiColors.Heal : SanjiColors.FlameCore);
            }
            return true;
        }
    }

    /// <summary>
    /// The blue flame on the legs: blue flames rising along both legs for `seconds`.
    /// </summary>
    internal class SanjiLegFlameFx : SanjiKitFx
    {
        YAPYAP.Pawn pawn;
        float seconds;
        ParticleSystem flames;

        public void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            this.seconds = Mathf.Max(0.5f, seconds);
            // Hook gets 0.8 s more than the burning time so flames already emitted can finish.
            Hook(this.seconds + 0.8f);
            flames = Particles("flames", 500, -0.6f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;
            if (t >= seconds) return true; // linger briefly while the particles fizzle out
            Vector3 o = pawn.transform.position;
            Vector3 right = pawn.transform.right * 0.14f;
            // This averages 90 flames a second at any frame rate. At dt = 0.016, 1.44 plus a
            // random 0–1 floors to 1, or to 2 with a 44% chance, and the cap of 14 limits the
            // burst after a long frame.
            int per = Mathf.Min(14, Mathf.FloorToInt(90f * dt + Random.value));
            for (int i = 0; i < per; i++)
            {
                // Even and odd flames alternate between 0.14 to the pawn's right and left, at
                // heights of 0.05–0.85.
                Vector3 side = (i % 2 == 0 ? right : -right) + Vector3.up * Random.Range(0.05f, 0.85f);
                Fx.Emit(flames, o + side + Random.insideUnitSphere * 0.06f,
                    Vector3.up * Random.Range(0.6f, 1.6f) + Random.insideUnitSphere * 0.2f,
                    Random.Range(0.08f, 0.2f), Random.Range(0.25f, 0.5f),
                    Random.value < 0.35f ? SanjiColors.BlueCore : SanjiColors.Blue);
            }
            return true;
        }
    }

    /// <summary>
    /// The blue blast: a blue streak from the pawn to the spot, a burst of blue flames and two
    /// expanding rings there.
    /// </summary>
    internal class SanjiBlueBlastFx : SanjiKitFx
    {
        Vector3 at;
        Vector3 from;
        float radius;
        LineRenderer streak;
        LineRenderer shell;
        LineRenderer shell2;
        ParticleSystem flames;

        public void Init(YAPYAP.Pawn pawn, Vector3 at, float radius)
        {
            this.at = at;
            // The streak start is fixed at Init, 0.6 above the pawn at that moment, and does not
            // follow it.
            from = pawn != null ? pawn.transform.position + Vector3.up * 0.6f : at;
            this.radius = Mathf.Max(0.5f, radius);
            Hook(0.6f);
            streak = Line("streak", 2, false);
            shell = Line("shell", 30, true);
            shell2 = Line("shell2", 30, true);
            flames = Particles("flames", 100, -0.5f);
            // The flame burst is emitted once, here, at speeds of 0.5 to 2 times radius.
            for (int i = 0; i < 40; i++)
                Fx.Emit(flames, at, Random.onUnitSphere * Random.Range(1f, 4f) * this.radius * 0.5f,
                    Random.Range(0.1f, 0.3f), Random.Range(0.3f, 0.6f), Random.value < 0.4f ? SanjiColors.BlueCore : SanjiColors.Blue);
        }

        protected override bool Tick(float k, float dt)
        {
            // The streak's tail reaches the spot at k = 1/3, and its alpha is zero from k = 0.4.
            SanjiKit.Straight(streak, Vector3.Lerp(from, at, Mathf.Clamp01(k * 3f)), at);
            Fx.SetLine(streak, SanjiColors.BlueCore, Mathf.Clamp01(1f - k * 2.5f), 0.1f);
            // Square-root growth widens the rings fastest early: at k = 0.25 they are halfway from
            // 0.2 to full. The second ring lies in the plane of right and up rather than right and
            // forward, and reaches 90% of radius.
            float grow = Mathf.Sqrt(k);
            SanjiKit.Circle(shell, at, Mathf.Lerp(0.2f, radius, grow), Vector3.right, Vector3.forward);
            SanjiKit.Circle(shell2, at, Mathf.Lerp(0.2f, radius * 0.9f, grow), Vector3.right, Vector3.up);
            Fx.SetLine(shell, SanjiColors.Blue, 1f - k, 0.09f);
            Fx.SetLine(shell2, SanjiColors.BlueCore, (1f - k) * 0.7f, 0.06f);
            return true;
        }
    }
}
