/*
 * Draws the visual effects for a set of wind abilities and for a katana slash, built from line
 * renderers, primitive shapes, particles and a light. Each wind class builds its lines in Init or
 * Setup, sets a life on the shared NoelleFxBase, and then redraws every line in Tick from the
 * elapsed time t and the value k. YunoZephyrFx keeps a static map from pawn to drone, so a second
 * Begin for the same pawn extends the running drone instead of spawning another. Its OnDestroy
 * removes the entry only while the entry still points to that drone. YutaKatanaFx runs its own
 * clock in LateUpdate, destroys itself once its life ends or its caster is gone, and destroys the
 * materials it created.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // --- Secondary wind -------------------------------------------------------------------------

    /// <summary>The long-range shower. A ring turns over the zone while wind blades fall
    /// on the spots planned by <see cref="YunoShowerPlan"/> and leave fading scars.</summary>
    internal class YunoShowerFx : NoelleFxBase
    {
        /// <summary>
        /// Sound played at a blade's landing spot, on only some of the landings.
        /// </summary>
        private FMODUnity.EventReference impact;
        private LineRenderer zone;
        private Vector3 center;
        /// <summary>
        /// Radius of the turning zone ring, also passed to the plan that spreads the landing spots.
        /// </summary>
        private float radius;

        public void Init(Vector3 center, int seed, int count, float radius, float seconds,
                         FMODUnity.EventReference impact)
        {
            this.center = center;
            this.radius = radius;
            this.impact = impact;
            // The life covers the shower window, plus the 0.35 s fall that Tick divides by, plus
            // 0.8 s for the last scar's 0.7 s fade, as long as the planned times stay within
            // seconds.
            life = seconds + 0.35f + 0.8f;
            transform.position = center;

            Vector3[] offsets;
            float[] times;
            // The count is clamped to 1..60, so there is always at least one blade and never more
            // than 60 arc and scar pairs; the loop runs over offsets and reads times at the same
            // index.
            YunoShowerPlan.Make(seed, Mathf.Clamp(count, 1, 60), radius,
                seconds, out offsets, out times);
            for (int i = 0; i < offsets.Length; i++)
            {
                // Each blade gets a random yaw that turns both its falling arc and its ground
                // scar.
                var b = new Blade
                {
                    At = center + offsets[i],
                    Time = times[i],
                    Yaw = Random.Range(0f, 360f),
                    Arc = NoelleKit.Line(transform, "arc" + i, 9, false, true),
                    Scar = NoelleKit.Line(transform, "scar" + i, 2, false, true),
                };
                // Both lines start with zero in the slot that Tick later fills with a fade level,
                // so a blade stays hidden until its planned time.
                Fx.SetLine(b.Arc, YunoColors.Wind, 0f, 0.1f);
                Fx.SetLine(b.Scar, YunoColors.WindDeep, 0f, 0.06f);
                blades.Add(b);
            }
            zone = NoelleKit.Line(transform, "zone", 48, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The ring is rebuilt every tick with a rotation of t*0.6, so it turns slowly, and it
            // sits 0.05 above the centre to stay off the ground.
            NoelleKit.Circle(zone, center + Vector3.up * 0.05f, radius, Vector3.right,
                Vector3.forward, t * 0.6f, 0f, 0);
            // Sin(k*PI) is 0 at k=0 and k=1 and peaks at k=0.5, so the ring fades in and out.
            Fx.SetLine(zone, YunoColors.Wind, 0.35f * Mathf.Sin(k * Mathf.PI), 0.05f);

            for (int i = 0; i < blades.Count; i++)
            {
                var b = blades[i];
                // Age is measured in fall durations: 0 at the blade's planned time and 1 after
                // 0.35 s. For example, with Time=1.2 and t=1.375, age is 0.5.
                float age = (t - b.Time) / 0.35f;
                // A blade whose time hasn't come yet is skipped, so its lines keep their hidden
                // settings.
                if (age < 0f)
                    continue;
                var aim = Quaternion.Euler(0f, b.Yaw, 0f);
                if (age < 1f)
                {
                    // Squaring age makes the fall start slowly and speed up. At age 0.5 the height
                    // is 7-6.8*0.25 = 5.3 above the spot, and at age 1 it is 0.2.
                    var top = b.At + Vector3.up * Mathf.Lerp(7f, 0.2f, age * age);
                    int points = b.Arc.positionCount;
                    for (int p = 0; p < points; p++)
                    {
                        // f runs from -0.5 to 0.5 across the points, so the arc is 1.1 wide and
                        // stands 0.25 high in the middle, dropping to 0 at both ends.
                        float f = (float) p / (points - 1) - 0.5f;
                        b.Arc.SetPosition(p,
                            top + aim * new Vector3(f * 1.1f, -Mathf.Abs(f) * 0.5f + 0.25f, 0f));
                    }
                    Fx.SetLine(b.Arc, YunoColors.WindPale, 0.9f, 0.1f);
                }
                else
                {
                    // Landed makes the landing a one-time step: the arc is hidden, the scar is
                    // laid once and the sound is rolled once.
                    if (!b.Landed)
                    {
                        b.Landed = true;
                        Fx.SetLine(b.Arc, YunoColors.Wind, 0f, 0f);
                        // The scar is a 1.2-long segment along the blade's yaw, lifted 0.04 so it
                        // doesn't sink into the ground.
                        b.Scar.SetPosition(0, b.At + Vector3.up * 0.04f
                            + aim * new Vector3(-0.6f, 0f, 0f));
                        b.Scar.SetPosition(1, b.At + Vector3.up * 0.04f
                            + aim * new Vector3(0.6f, 0f, 0f));
                        // Only about 35% of the landings play the impact sound.
                        if (Random.value < 0.35f)
                            Fx.PlaySound(impact, b.At);
                    }
                    // The scar fades over 2 age units after landing, which is 0.7 s: age 1 gives
                    // full alpha, age 2 gives 0.5 and age 3 gives 0.
                    float fade = Mathf.Clamp01(1f - (age - 1f) * 0.35f / 0.7f);
                    Fx.SetLine(b.Scar, YunoColors.WindDeep, 0.8f * fade, 0.07f);
                }
            }
        }

        /// <summary>
        /// Per-blade state: where and when the blade lands, its two lines, its yaw and whether it
        /// has landed.
        /// </summary>
        private class Blade
        {
            public Vector3 At;
            public float Time;
            public LineRenderer Arc;
            public LineRenderer Scar;
            public float Yaw;
            public bool Landed;
        }

        private readonly List<Blade> blades = new List<Blade>();
    }

    /// <summary>The close-range gust. Wavy streaks blast out along the aim and
    /// peel back - the whole arc travels as one crest.</summary>
    internal class YunoGustFx : NoelleFxBase
    {
        private Vector3 origin;
        private Vector3 dir;
        private float range;
        private ParticleSystem bits;

        public void Init(Vector3 origin, Vector3 dir, float range, float halfAngle)
        {
            this.origin = origin;
            // A near-zero aim falls back to world forward so normalizing never yields a bad
            // vector.
            this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            this.range = range;
            life = 0.75f;
            transform.position = origin;
            int count = 14;
            for (int i = 0; i < count; i++)
            {
                streaks.Add(NoelleKit.Line(transform, "streak" + i, 12,
                    false, true));
                // The 14 streaks spread evenly from -halfAngle to halfAngle with up to 0.3 of a
                // slot of jitter. Lerp clamps its factor, so the outer streaks never pass the half
                // angle.
                angles.Add(Mathf.Lerp(-halfAngle, halfAngle,
                    (i + Random.Range(-0.3f, 0.3f)) / (count - 1)));
                // Each streak keeps a random height offset from -0.8 to 0.7 for its whole life.
                heights.Add(Random.Range(-0.8f, 0.7f));
            }
            bits = Fx.NewParticles(transform, "bits", 60, 0f);
            int burst = 24;
            for (int i = 0; i < burst; i++)
            {
                // Each burst particle heads at a random yaw inside the cone and gets a speed of
                // 0.8 to 1.6 times the range, plus an up component of -0.5 to 1.5.
                var d = (Quaternion.Euler(0f, Random.Range(-halfAngle, halfAngle), 0f) * this.dir);
                Fx.Emit(bits, origin + Random.insideUnitSphere * 0.4f,
                    d * Random.Range(range * 0.8f, range * 1.6f)
                        + Vector3.up * Random.Range(-0.5f, 1.5f),
                    Random.Range(0.08f, 0.18f), Random.Range(0.4f, 0.7f),
                    Random.value < 0.5f ? YunoColors.Wind : YunoColors.WindPale);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // The head races out over the first 60%; the tail follows 30% behind it.
            float head = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(k * 1.6f));
            // The tail stays at 0 until k=0.3. For example, at k=0.5 the head is SmoothStep of 0.8
            // (about 0.90) and the tail is 0.28.
            float tail = Mathf.Clamp01((k - 0.3f) * 1.4f);
            for (int i = 0; i < streaks.Count; i++)
            {
                var line = streaks[i];
                var d = Quaternion.Euler(0f, angles[i], 0f) * dir;
                var side = Vector3.Cross(Vector3.up, d);
                for (int p = 0; p < line.positionCount; p++)
                {
                    float f = (float) p / (line.positionCount - 1);
                    // Points spread from the tail fraction to the head fraction of the range, so
                    // the visible stretch of each streak moves outward as one crest.
                    float r = Mathf.Lerp(tail, head, f);
                    // The wobble grows with distance, so it is 0 at the origin, and the streak
                    // index shifts its phase so the streaks don't wave in step.
                    float wob = Mathf.Sin(r * Mathf.PI * 1.5f + i) * 0.35f * r;
                    line.SetPosition(p, origin + d * (r * range)
                        + Vector3.up * (heights[i] + wob * 0.6f) + side * wob);
                }
                // Streak colours alternate, and alpha drops linearly from 0.75 to 0 as k goes to
                // 1.
                Fx.SetLine(line, i % 2 == 0 ? YunoColors.WindPale : YunoColors.Wind,
                    0.75f * (1f - k), 0.07f);
            }
        }

        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private readonly List<float> angles = new List<float>();
        private readonly List<float> heights = new List<float>();
    }

    /// <summary>The repeated loop around one carrier. Two spiral ribbons wind around
    /// the target while a wake trails behind it.</summary>
    internal class YunoWindRibbonsFx : NoelleFxBase
    {
        private Transform target;
        private LineRenderer wake;

        public void Init(Transform target, float seconds)
        {
            this.target = target;
            // The requested seconds are clamped to 0.5..600, plus 0.5 s so the fade-out fits.
            life = Mathf.Clamp(seconds, 0.5f, 600f) + 0.5f;
            int count = 2;
            for (int i = 0; i < count; i++)
                ribbons.Add(NoelleKit.Line(transform, "ribbon" + i, 28,
                    false, true));
            wake = NoelleKit.Line(transform, "wake", 16, false, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Once the target is destroyed the effect ends at once rather than drawing around a
            // stale position.
            if (target == null)
            {
                Kill();
                return;
            }
            // Fades in over 0.3 s and out over the last 0.6 s. For example, with a life of 3,
            // t=2.7 gives an alpha of 0.5.
            float alpha = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.6f);
            var c = target.position + Vector3.up * 1f;
            for (int i = 0; i < ribbons.Count; i++)
            {
                var line = ribbons[i];
                int points = line.positionCount;
                for (int p = 0; p < points; p++)
                {
                    float u = (float) p / (points - 1);
                    // Each ribbon makes 1.5 turns over its length (3*PI) and spins with t*9. The
                    // second ribbon is offset by PI, so the two sit on opposite sides as a double
                    // helix.
                    float phase = u * Mathf.PI * 3f + t * 9f + i * Mathf.PI;
                    // The ribbon radius ripples between 0.5 and 0.8 along its length and over
                    // time.
                    float ripple = 0.65f + 0.15f * Mathf.Sin(u * 7f + t * 4f);
                    // The ribbons span 0.9 below to 0.9 above the centre, which itself sits one
                    // unit above the target.
                    line.SetPosition(p, c + Vector3.up * ((u - 0.5f) * 1.8f) +
                        new Vector3(Mathf.Cos(phase), 0f, Mathf.Sin(phase)) * ripple);
                }
                Fx.SetLine(line, i == 0 ? YunoColors.Wind : YunoColors.WindPale,
                    0.7f * alpha, 0.06f);
            }
            // One sample is added per tick, and the queue is capped at the wake's 16 points, so
            // the wake's length depends on the frame rate.
            trail.Enqueue(c);
            while (trail.Count > wake.positionCount)
                trail.Dequeue();
            int n = 0;
            var last = c;
            foreach (var p in trail)
            {
                wake.SetPosition(n++, p);
                last = p;
            }
            // Before the queue fills, the unused points are set to the newest sample, the current
            // centre, so no point is left at its default position.
            for (; n < wake.positionCount; n++)
                wake.SetPosition(n, last);
            Fx.SetLine(wake, YunoColors.WindDeep, 0.35f * alpha, 0.25f);
        }

        private readonly List<LineRenderer> ribbons = new List<LineRenderer>();
        private readonly Queue<Vector3> trail = new Queue<Vector3>();
    }

    /// <summary>The buff drone. A glowing orb with two wings and a swirl follows its
    /// carrier.</summary>
    internal class YunoZephyrFx : NoelleFxBase
    {
        /// <summary>
        /// Shared by every drone: maps each pawn to its running drone so there is only one per
        /// carrier.
        /// </summary>
        private static readonly Dictionary<Pawn, YunoZephyrFx> Active = new Dictionary<Pawn, YunoZephyrFx>();

        private Pawn pawn;
        private GameObject core;
        private GameObject shell;
        private LineRenderer swirl;
        private ParticleSystem motes;
        private readonly List<LineRenderer> wings = new List<LineRenderer>();

        /// <summary>One drone per carrier: refreshing extends the same drone.</summary>
        public static void Begin(Pawn pawn, float seconds)
        {
            YunoZephyrFx existing;
            // A destroyed drone compares equal to null under Unity's check, so it is treated as
            // absent and replaced.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Refreshing never shortens a drone. With t=4 and life=10, a refresh of 3 s keeps
                // 10, while a refresh of 8 s raises it to 12. Unlike Setup, this path does not
                // clamp.
                existing.life = Mathf.Max(existing.life, existing.t + seconds);
                return;
            }
            var go = new GameObject("MOD_YunoZephyr");
            var fx = go.AddComponent<YunoZephyrFx>();
            // The drone is registered before Setup runs.
            Active[pawn] = fx;
            fx.Setup(pawn, seconds);
        }

        private void Setup(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The first life is clamped to 1..600 seconds.
            life = Mathf.Clamp(seconds, 1f, 600f);
            // Starting at the anchor keeps the first frames from easing in from the world origin.
            transform.position = YunoZephyrRunner.Spot(pawn, Time.time);
            core = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.22f,
                new Color(0.9f, 1f, 0.95f, 0.95f), mats);
            shell = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero,
                Vector3.one * 0.45f, new Color(0.5f, 1f, 0.75f, 0.3f), mats);
            for (int i = 0; i < 2; i++)
                wings.Add(NoelleKit.Line(transform, "wing" + i, 14,
                    false, true));
            swirl = NoelleKit.Line(transform, "swirl", 36, false, true);
            motes = Fx.NewParticles(transform, "motes", 80, -0.02f);
            // A puff plays where the drone appears.
            Fx.GamePoof(transform.position, 0.4f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // A destroyed or dead carrier ends the drone.
            if (pawn == null || pawn.IsDead)
            {
                Kill();
                return;
            }
            float alpha = Mathf.Clamp01(t / 0.4f) * Mathf.Clamp01((life - t) / 0.6f);
            var anchor = YunoZephyrRunner.Spot(pawn, Time.time);
            // The drone eases toward its anchor instead of snapping to it. At 60 fps the factor
            // 8/60 moves it about 13% of the gap each frame.
            var c = Vector3.Lerp(transform.position, anchor, Time.deltaTime * 8f);
            transform.position = c;

            // breathe swings between 0.92 and 1.08. The shell uses 2-breathe, so it shrinks while
            // the core grows, and Max(0.01, alpha) keeps both scales above zero.
            float breathe = 1f + Mathf.Sin(t * 6f) * 0.08f;
            core.transform.localScale = Vector3.one * 0.22f * breathe * Mathf.Max(0.01f, alpha);
            shell.transform.localScale = Vector3.one * 0.45f * (2f - breathe)
                * Mathf.Max(0.01f, alpha);
            // The count check keeps the tint from indexing past the materials list.
            if (mats.Count > 1)
                NoelleKit.Tint(mats[1], new Color(0.5f, 1f, 0.75f, 1f), 0.3f * alpha);

            var facing = pawn != null ? NoelleKit.Flat(pawn.transform.forward) : Vector3.forward;
            var side = Vector3.Cross(Vector3.up, facing);
            float lift = Mathf.Sin(t * 3.5f) * 0.35f;
            for (int i = 0; i < wings.Count; i++)
            {
                float sign = i == 0 ? 1f : -1f;
                var wing = wings[i];
                for (int p = 0; p < wing.positionCount; p++)
                {
                    float u = (float) p / (wing.positionCount - 1);
                    // Each wing reaches from 0.15 to 0.9 out to its side, arches up by
                    // Sin(u*PI)*0.35, flaps with lift weighted toward the tip and sweeps back by
                    // u*u*0.3.
                    wing.SetPosition(p, c + side * sign * (0.15f + u * 0.75f)
                        + Vector3.up * (Mathf.Sin(u * Mathf.PI) * 0.35f + lift * u)
                        - facing * (u * u * 0.3f));
                }
                Fx.SetLine(wing, YunoColors.Wind, 0.7f * alpha, 0.08f);
            }

            int n = swirl.positionCount;
            for (int i = 0; i < n; i++)
            {
                float u = (float) i / (n - 1);
                // The swirl makes two turns (4*PI), spins with t*7, spans 0.6 in height and widens
                // from 0.3 to 0.45.
                float a = u * Mathf.PI * 4f + t * 7f;
                swirl.SetPosition(i, c + new Vector3(Mathf.Cos(a), (u - 0.5f) * 0.6f,
                    Mathf.Sin(a)) * (0.3f + u * 0.15f));
            }
            Fx.SetLine(swirl, YunoColors.WindPale,
                0.55f * alpha, 0.04f);

            // On about half the ticks a mote is emitted that drifts backward from the facing.
            if (motes != null && Random.value < 0.5f)
                Fx.Emit(motes, c + Random.insideUnitSphere * 0.3f,
                    Random.insideUnitSphere * 0.4f - facing * 0.6f, Random.Range(0.04f, 0.09f),
                    0.8f, YunoColors.Wind);
        }

        protected override void OnDestroy()
        {
            // The entry is removed only while the map still holds this drone, so a newer drone for
            // the same pawn keeps its place.
            base.OnDestroy();
            YunoZephyrFx existing;
            if (pawn != null && Active.TryGetValue(pawn, out existing) && existing == this)
                Active.Remove(pawn);
        }
    }

    /// <summary>The interception flare. A pale wisp flies to the nomination target
    /// and flashes there as the command lands.</summary>
    internal class YunoCrescentFx : NoelleFxBase
    {
        private Vector3 from;
        private Vector3 to;
        private LineRenderer arc;
        private LineRenderer flare;

        /// <summary>
        /// Seconds the wisp takes to fly from start to target. The flare then uses the remaining
        /// 0.35 s of life.
        /// </summary>
        private const float Flight = 0.18f;

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;
            life = Flight + 0.35f;
            arc = NoelleKit.Line(transform, "arc", 9, false, true);
            flare = NoelleKit.Line(transform, "flare", 20, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            var dir = to - from;
            // A near-zero span falls back to world forward so the axes stay defined.
            var fwd = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
            Vector3 side, up;
            NoelleKit.Axes(fwd, out side, out up);

            if (t < Flight)
            {
                // The wisp's head moves at a constant speed from start to target over Flight.
                var head = Vector3.Lerp(from, to, t / Flight);
                for (int i = 0; i < arc.positionCount; i++)
                {
                    // f runs from -0.5 to 0.5, so the wisp is 0.7 wide, and its ends trail back by
                    // f*f*0.6, bowing it into a crescent.
                    float f = (float) i / (arc.positionCount - 1) - 0.5f;
                    arc.SetPosition(i, head + side * (f * 0.7f)
                        - fwd * (f * f * 0.6f));
                }
                Fx.SetLine(arc, YunoColors.WindPale,
                    0.95f, 0.08f);
                Fx.SetLine(flare, YunoColors.Wind, 0f, 0f);
            }
            else
            {
                Fx.SetLine(arc, YunoColors.Wind, 0f, 0f);
                // e runs from 0 at landing to 1 at the end of life. For example, at t=0.355 e is
                // 0.5, so the radius is 0.55 and the alpha is 0.4.
                float e = (t - Flight) / 0.35f;
                NoelleKit.Circle(flare, to, Mathf.Lerp(0.2f, 0.9f, e),
                    side, up, e * 3f, 0.25f,
                    4);
                Fx.SetLine(flare, YunoColors.Wind, 0.8f * (1f - e), 0.06f);
            }
        }
    }
    // --- Katana ---------------------------------------------------------------------------------

    /// <summary>
    /// A katana slash: three cursed lines (halo, core and shadow) arc from the caster to
    /// just past the target, wisps rise along the way, a light flashes, two afterimages
    /// slide forward, and a katana held at the caster's hand shrinks away.
    /// </summary>
    internal class YutaKatanaFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the slash destroys itself.
        /// </summary>
        private const float Life = 1.1f;
        /// <summary>
        /// Number of points shared by the arc, the shown buffer and all three lines.
        /// </summary>
        private const int Points = 24;

        private Pawn pawn;
        private Vector3 from;
        private Vector3 to;
        private Vector3 dir;
        private float t;

        private readonly Vector3[] arc = new Vector3[Points];
        /// <summary>
        /// Reused buffer holding the partly revealed arc, so Step allocates nothing each frame.
        /// </summary>
        private readonly Vector3[] shown = new Vector3[Points];
        private Transform blade;      // the katana held at the hand
        private LineRenderer glow;
        private LineRenderer core;
        private LineRenderer shadow;
        private ParticleSystem wisps;
        private Light flash;
        private readonly List<Material> mats = new List<Material>();

        public void Init(Pawn pawn, Vector3 from, Vector3 to, bool hit)
        {
            this.pawn = pawn;
            this.from = from;
            this.to = to;
            dir = DomainHelpers.Flat(to - from);
            // Scale follows the caster's height scale clamped to 0.2..3, or 1 with no caster.
            float sz = pawn != null ? Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f) : 1f;
            var side = Vector3.Cross(Vector3.up, dir);
            // A coin flip picks which side the arc bows toward.
            float bend = Random.value < 0.5f ? -1f : 1f;
            var apex = to + dir * 0.9f; // the strike lands past the point

            // A curved cursed arc from above the caster to just past the target.
            for (int i = 0; i < Points; i++)
            {
                float f = i / (float) (Points - 1);
                float sag = Mathf.Sin(f * Mathf.PI);
                // Height is (1.05+0.35*sag-0.25*f)*sz: 1.05 at the caster, about 1.28 midway and
                // 0.8 at the apex, with a sideways bow of up to 0.6 at the middle.
                arc[i] = Vector3.Lerp(from, apex, f)
                    + Vector3.up * ((1.05f + 0.35f * sag - 0.25f * f) * sz)
                    + side * (0.6f * sag * bend * sz);
            }

            glow = Line("glow", Fx.SoftLine);
            core = Line("core", Fx.LineMaterial);
            shadow = Line("shadow", Fx.SoftLine);
            // All three lines share this width curve: thin at the start, full at 30%, 0.8 at 85%,
            // and zero at the tip.
            var curve = new AnimationCurve(
                new Keyframe(0f, 0.10f), new Keyframe(0.30f, 1f),
                new Keyframe(0.85f, 0.8f), new Keyframe(1f, 0f));
            glow.widthCurve = curve;
            core.widthCurve = curve;
            shadow.widthCurve = curve;

            // Cursed wisps shed along the path - local space, so they share our death.
            wisps = Fx.NewParticles(transform, "wisps", 260, -0.05f);
            // 70 wisps start at random arc points, and a coin flip weighted 55% chooses purple
            // over near-black.
            for (int i = 0; i < 70; i++)
            {
                var at = arc[Random.Range(0, Points)] + Random.insideUnitSphere * 0.25f;
                Fx.Emit(wisps, at, Vector3.up * Random.Range(0.2f, 0.8f) + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.12f, 0.32f) * sz, Random.Range(0.5f, Life),
                    Random.value < 0.55f ? new Color(0.35f, 0.06f, 0.55f, 0.6f)
                                         : new Color(0.03f, 0f, 0.05f, 0.65f));
            }

            // Hit or miss - either way a cursed flash halfway along the throw.
            var fl = new GameObject("flash");
            fl.transform.SetParent(transform, false);
            // The flash sits halfway between caster and target, 1.2 up, whether or not the slash
            // hit.
            fl.transform.position = Vector3.Lerp(from, to, 0.5f) + Vector3.up * 1.2f;
            flash = Fx.AddLight(fl, Fx.YutaCursed, 7f);
            flash.intensity = 3.5f;

            if (pawn != null)
            {
                // Two afterimages of the caster, at the start and halfway down the throw,
                // sliding forward and fading.
                Fx.Afterimage(pawn.transform, from, Fx.YutaCursed, 0.5f, 0.6f, dir * 0.3f);
                Fx.Afterimage(pawn.transform, Vector3.Lerp(from, to, 0.5f),
                    Fx.YutaCursed, 0.25f, 0.35f, dir * 0.2f);
                blade = BuildBlade(sz);
                // The blade starts at full size at the hand.
                PlaceBlade(0f);
            }
            // The shake is stronger on a hit than on a miss.
            Fx.Shake(to, 8f, hit ? 0.25f : 0.12f);
            // Running Step once here gives the lines positions before the first LateUpdate.
            Step();
        }

        private LineRenderer Line(string name, Material m)
        {
            var line = Fx.NewLine(transform, name);
            line.sharedMaterial = m;
            line.positionCount = Points;
            line.numCapVertices = 0;
            line.numCornerVertices = 2;
            return line;
        }

        /// <summary>
        /// Every material made here is recorded in mats so OnDestroy can destroy it.
        /// </summary>
        private Material Mat(Color c, float glowAmount)
        {
            var m = Fx.Solid(c, glowAmount, false);
            mats.Add(m);
            return m;
        }

        /// <summary>Builds the katana from primitives - handle, guard and a layered
        /// blade - scaled to the caster.</summary>
        private Transform BuildBlade(float scale)
        {
            var tungsten = Mat(new Color(0.80f, 0.82f, 0.90f, 1f), 0.25f);
            // This material comes from Tinted instead of Mat, so it is added to mats by hand.
            var cursed = Fx.Tinted(new Color(Fx.YutaCursed.r, Fx.YutaCursed.g, Fx.YutaCursed.b, 0.4f));
            mats.Add(cursed);
            var mons = Mat(new Color(0.30f, 0.24f, 0.12f, 1f), 0.05f);
            var handle = Mat(new Color(0.08f, 0.06f, 0.10f, 1f), 0f);
            var go = new GameObject("katana");
            var holder = go.transform;
            holder.SetParent(transform, false);
            // Grip and guard.
            Fx.Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.06f),
                new Vector3(0.035f, 0.1f, 0.035f), new Vector3(90f, 0f, 0f), handle);
            Fx.Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.05f),
                new Vector3(0.1f, 0.008f, 0.1f), new Vector3(90f, 0f, 0f), mons);
            // The blade: four steel segments, each in a cursed sheath, stepping up and
            // tilting toward the tip.
            for (int i = 0; i < 4; i++)
            {
                // Segments start every 0.21 along the blade and are 0.22 long, so neighbours
                // overlap by 0.01. Each one also rises slightly and pitches a further 1.5 degrees.
                float z = 0.06f + i * 0.21f;
                float tilt = i * 0.006f;
                Fx.Part(holder, PrimitiveType.Cube,
                    new Vector3(0f, tilt + 0.004f * i, z + 0.105f),
                    new Vector3(0.012f, 0.032f, 0.22f), new Vector3(-1.5f * i, 0f, 0f), tungsten);
                Fx.Part(holder, PrimitiveType.Cube,
                    new Vector3(0f, tilt + 0.004f * i, z + 0.105f),
                    new Vector3(0.05f, 0.075f, 0.24f), new Vector3(-1.5f * i, 0f, 0f), cursed);
            }
            // Parts are placed in unit space, so scaling the holder sizes the whole katana to the
            // caster.
            holder.localScale = Vector3.one * scale;
            return holder;
        }

        /// <summary>Holds the katana at the caster's hand, shrinking it away as the fade
        /// goes to 1.</summary>
        private void PlaceBlade(float fade)
        {
            if (blade == null || pawn == null)
                return;
            var anchor = Bones.Hand(pawn, false);
            // Tip points along the caster's facing (the aim in first person), pitched down.
            var aim = DomainHelpers.Flat(Bones.InFirstPerson(pawn)
                ? Bones.Facing(pawn)
                : pawn.transform.forward.sqrMagnitude > 0.01f ? pawn.transform.forward : dir)
                    * 0.9f + Vector3.down * 0.35f;
            blade.position = anchor;
            blade.rotation = Quaternion.LookRotation(aim.normalized, Vector3.up);
            float sz = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
            // At fade 0 the blade is full size, and at fade 1 it shrinks to 1% of its size instead
            // of zero.
            blade.localScale = Vector3.one * sz * Mathf.Max(0.01f, 1f - fade);
        }

        /// <summary>Draw the first n points and fade the whole streak over its life.</summary>
        private void Step()
        {
            // The arc is revealed over 0.08 s. For example, at t=0.04 n is ceil(24*0.5)=12, and
            // points 12..23 collapse onto point 11.
            float reveal = Mathf.Clamp01(t / 0.08f);
            int n = Mathf.Max(2, Mathf.CeilToInt(Points * reveal));
            for (int i = 0; i < Points; i++)
                shown[i] = arc[Mathf.Min(i, n - 1)];
            glow.SetPositions(shown);
            core.SetPositions(shown);
            shadow.SetPositions(shown);
            // f holds at 1 until 0.10 s, then falls to 0 at 0.6 s. Widths keep 0.02 added, so they
            // never reach zero.
            float f = 1f - Mathf.Clamp01((t - 0.10f) / 0.5f);
            Fx.SetLine(glow, Fx.YutaCursed, 0.85f * f, 0.55f * f + 0.02f);
            Fx.SetLine(shadow, Fx.YutaCursedDark, 0.70f * f, 0.95f * f + 0.02f);
            Fx.SetLine(core, Fx.YutaCursedCore, 1f * f, 0.05f * f);
            if (flash != null)
                flash.intensity = 3.5f * Mathf.Clamp01(1f - t / 0.35f);
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            // Besides the normal end, a slash that had a blade but lost its caster ends after 0.6
            // s.
            if (t >= Life || (pawn == null && blade != null && t > 0.6f))
                Destroy(gameObject);
            else
            {
                Step();
                // The katana shrinks away at the hand; with no carrier it is hidden.
                if (blade != null)
                {
                    if (pawn == null)
                        blade.gameObject.SetActive(false);
                    else
                        PlaceBlade(Mathf.Clamp01((t - 0.75f) / 0.3f));
                }
            }
        }

        /// <summary>Destroying the object alone would leak the materials created for the
        /// katana.</summary>
        private void OnDestroy()
        {
            // The null check skips materials that have already been destroyed.
            foreach (var m in mats)
                if (m != null)
                    Destroy(m);
        }
    }
}
