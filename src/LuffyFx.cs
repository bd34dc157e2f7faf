/*
 * Plays the visual side of the Luffy moves as SanjiKitFx subclasses: a stretching punch, a flurry
 * of punches, a grab-and-fling, a swelling balloon, a bounce ring and steam. Each Init stores its
 * inputs, calls Hook with a lifetime long enough for every phase Tick draws, and builds its arms,
 * lines and particles under the effect's transform. Tick then runs each frame, using the elapsed
 * time t to reposition the shapes. The effects tied to a caster return false as soon as the pawn
 * is missing or dead. The rocket also calls SanjiKitMover.Begin, and only on the client where the
 * pawn is the local player.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.Fx;

namespace JujutsuWand
{
    // --- Gum-Gum Pistol: fist shoots out to the target and snaps back ---
    internal class LuffyArmFx : SanjiKitFx
    {
        private Pawn pawn;
        private Vector3 from, to;
        private float travel;
        private FMODUnity.EventReference impact;
        private LuffyArm arm;
        private LineRenderer ring;
        private bool hit;

        public void Init(Pawn pawn, Vector3 from, Vector3 to, float travel, FMODUnity.EventReference impact)
        {
            this.pawn = pawn;
            this.from = from;
            this.to = to;
            // travel is floored at 0.05 s because Tick divides by it.
            this.travel = Mathf.Max(0.05f, travel);
            this.impact = impact;
            // The lifetime covers the outward travel, the 0.06 s hold and the 0.8×travel reel-back
            // (1.8×travel + 0.06), plus a small margin. For example, travel 0.5 gives 0.96 s of
            // motion inside a 1.05 s hook.
            Hook(this.travel * 1.9f + 0.1f);
            arm = new LuffyArm(transform, mats, 0.09f);
            ring = Line("ring", 28, true);
        }

        protected override bool Tick(float k, float dt)
        {
            // The shoulder is 1.3 up and 0.25 to the right of the pawn, or the recorded start
            // point if the pawn is gone. For the first 0.05 s the start point is used either way.
            var shoulder = pawn != null ? pawn.transform.position + Vector3.up * 1.3f + pawn.transform.right * 0.25f : from;
            if (t < 0.05f)
            {
                shoulder = from;
            }
            // stretch out for `travel`, hold briefly on the target, then reel back
            var retract = travel * 0.8f;
            var ext = t < travel ? t / travel
                : (t < travel + 0.06f ? 1f : 1f - Mathf.Clamp01((t - travel - 0.06f) / retract));
            // Sine easing moves the fist fast near the shoulder and slowly near the target, both
            // going out and coming back.
            ext = Mathf.Sin(ext * Mathf.PI * 0.5f);
            var fist = Vector3.Lerp(shoulder, to, ext);
            arm.Set(shoulder, fist, ext > 0.02f);

            // The impact sound plays once, on the first frame at or past travel, at the target
            // point.
            if (!hit && t >= travel)
            {
                hit = true;
                PlaySound(impact, to);
            }
            // After the hit the ring grows from 0.2 to 1.1 over 0.3 s while its alpha falls from 1
            // to 0. Before the hit its alpha stays 0.
            var flash = hit ? Mathf.Clamp01((t - travel) / 0.3f) : 0f;
            Vector3 r, f;
            // The ring faces along the shoulder-to-target direction and falls back to world
            // forward when the two points nearly coincide.
            SanjiKit.Axes((to - shoulder).sqrMagnitude > 0.0001f ? (to - shoulder).normalized : Vector3.forward, out r, out f);
            SanjiKit.Circle(ring, to, Mathf.Lerp(0.2f, 1.1f, flash), r, f, 0f, 0f, 0);
            SetLine(ring, LuffyColors.Pop, hit ? 1f - flash : 0f, 0.07f);
            return true;
        }
    }

    // --- Gum-Gum Gatling: a handful of fists popping out around the caster ---
    internal class LuffyGatlingFx : SanjiKitFx
    {
        private Pawn pawn;
        private Spell spell;
        private float seconds, reach, width;
        private readonly List<LuffyArm> arms = new List<LuffyArm>();
        private readonly List<Vector2> offsets = new List<Vector2>();
        private readonly List<float> phases = new List<float>();
        private readonly List<LineRenderer> blur = new List<LineRenderer>();

        public void Init(Pawn pawn, Spell spell, float seconds, float reach, float width)
        {
            this.pawn = pawn;
            this.spell = spell;
            // Inputs are clamped so the timing and geometry stay in range. The lifetime adds 0.25
            // s after the punching stops.
            this.seconds = Mathf.Max(0.2f, seconds);
            this.reach = Mathf.Clamp(reach, 1f, 20f);
            this.width = Mathf.Clamp(width, 0.2f, 5f);
            Hook(this.seconds + 0.25f);
            // Nine arms are built, each with its own spread offset inside the unit circle, a
            // random phase and a two-point blur line.
            for (var i = 0; i < 9; i++)
            {
                arms.Add(new LuffyArm(transform, mats, 0.07f));
                offsets.Add(UnityEngine.Random.insideUnitCircle);
                phases.Add(UnityEngine.Random.value);
                blur.Add(Line("blur" + i, 2, false));
            }
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead)
            {
                return false;
            }
            Vector3 eye, dir;
            PokeAim.Get(pawn, out eye, out dir);
            Vector3 origin;
            // Arms start at the wand tip when PokeAim reports one, otherwise 0.3 in front of the
            // eye.
            var tip = PokeAim.WandTip(spell, out origin) ? origin : eye + dir * 0.3f;
            var far = Combat.FreeDistance(eye, dir, reach, 0.2f, pawn.transform);
            Vector3 r, f;
            SanjiKit.Axes(dir, out r, out f);
            // Once t passes seconds, the arms and blur are hidden, but Tick keeps returning true
            // for the rest of the hook.
            var live = t < seconds;
            for (var i = 0; i < arms.Count; i++)
            {
                // Each arm repeats every 0.16 s, staggered by its phase. In the first 5% of a
                // cycle it picks a new spread offset, so consecutive punches land in different
                // spots.
                var ph = Mathf.Repeat(t / 0.16f + phases[i], 1f);
                if (ph < 0.05f)
                {
                    offsets[i] = UnityEngine.Random.insideUnitCircle;
                }
                var ext = Mathf.Sin(ph * Mathf.PI); // punch out and pull back
                var wide = (r * offsets[i].x + f * offsets[i].y) * width * 0.8f;
                // Reach is 0.4 plus ext times at least 0.5 of the free distance minus 0.3. For
                // example, far 5 at mid-cycle (ext 1) puts the fist 5.1 ahead of the tip, swung
                // sideways by up to 0.8×width.
                var fist = tip + dir * (0.4f + ext * Mathf.Max(0.5f, far - 0.3f)) + wide * ext;
                arms[i].Set(tip + wide * 0.15f, fist, live && ext > 0.1f);
                // blur streak trailing each fist
                SanjiKit.Straight(blur[i], fist - dir * 0.9f, fist);
                SetLine(blur[i], LuffyColors.Pop, live ? ext * 0.35f : 0f, 0.22f);
            }
            return true;
        }
    }

    // --- Gum-Gum Rocket: twin arms grab beside the target, then the local caster is flung toward it ---
    internal class LuffyRocketFx : SanjiKitFx
    {
        private Pawn pawn;
        private Spell spell;
        private Vector3 target, grabL, grabR;
        private float speed, maxTime;
        private bool flying;
        private LuffyArm left, right;

        public void Init(Pawn pawn, Spell spell, Vector3 target, float speed, float maxTime)
        {
            this.pawn = pawn;
            this.spell = spell;
            this.target = target;
            this.speed = speed;
            this.maxTime = Mathf.Max(0.2f, maxTime);
            // across is horizontal and perpendicular to the caster-to-target direction. The two
            // grab points sit 0.5 to either side of the target and 0.6 beyond it.
            var across = Vector3.Cross(Vector3.up, ((target - pawn.transform.position).sqrMagnitude > 0.001f
                ? (target - pawn.transform.position).normalized : Vector3.forward)).normalized;
            grabL = target + across * 0.5f + ((target - pawn.transform.position).normalized) * 0.6f;
            grabR = target - across * 0.5f + ((target - pawn.transform.position).normalized) * 0.6f;
            // The lifetime covers the 0.2 s reach-out, the flight limit maxTime and a small
            // margin.
            Hook(0.22f + this.maxTime + 0.2f);
            left = new LuffyArm(transform, mats, 0.08f);
            right = new LuffyArm(transform, mats, 0.08f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead)
            {
                return false;
            }
            var shoulders = pawn.transform.position + Vector3.up * 1.3f;
            var sideways = pawn.transform.right * 0.25f;
            // Both arms stretch from the shoulders to their grab points over the first 0.2 s, then
            // stay stretched while the caster flies.
            var stretch = Mathf.Clamp01(t / 0.2f);
            left.Set(shoulders - sideways, Vector3.Lerp(shoulders - sideways, grabL, stretch), true);
            right.Set(shoulders + sideways, Vector3.Lerp(shoulders + sideways, grabR, stretch), true);

            // Flight starts once, at 0.2 s. Only the client where this pawn is the local player
            // calls SanjiKitMover.Begin; other clients just draw the arms.
            if (!flying && t >= 0.2f)
            {
                flying = true;
                if (pawn.isLocalPlayer)
                {
                    SanjiKitMover.Begin(pawn, target, speed, maxTime);
                }
            }
            if (flying)
            {
                // stop showing the arms once the caster is there
                var there = (pawn.transform.position - target).sqrMagnitude < 1.5f;
                if (there)
                {
                    return false;
                }
            }
            return true;
        }
    }

    // --- Balloon: blown up, held, pops ---
    internal class LuffyBalloonFx : SanjiKitFx
    {
        private Pawn pawn;
        private float seconds;
        private Transform ball;
        private Material mat;
        private LineRenderer pop;
        private ParticleSystem bits;
        private bool popped;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            this.seconds = Mathf.Max(0.5f, seconds);
            // The lifetime adds 0.45 s after seconds so the 0.4 s pop ring can finish.
            Hook(this.seconds + 0.45f);
            var g = Shape(PrimitiveType.Sphere, Vector3.zero, Vector3.one, LuffyColors.Skin, null);
            ball = g.transform;
            // Keeps the sphere's shared material so Tint can recolour it every frame.
            mat = g.GetComponent<Renderer>().sharedMaterial;
            pop = Line("pop", 32, true);
            bits = Particles("bits", 60, 0.5f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead)
            {
                return false;
            }
            var up = pawn.transform.position + Vector3.up * 1.0f;
            if (t < seconds)
            {
                var grow = Mathf.Clamp01(t / 0.25f);
                var wob = 1f + Mathf.Sin(t * 9f) * 0.04f;
                ball.position = up;
                // Scale grows from 40% to full over 0.25 s. A 4% wobble widens X and Z while it
                // shrinks Y, so the ball squashes rather than simply pulsing.
                ball.localScale = new Vector3(2.3f * wob, 2.1f / wob, 2.3f * wob) * Mathf.Lerp(0.4f, 1f, grow);
                SanjiKit.Tint(mat, LuffyColors.Skin, 0.45f);
                return true;
            }
            // The pop runs once: the ball is hidden and 24 bits fly out at speed 4 in random
            // directions.
            if (!popped)
            {
                popped = true;
                ball.gameObject.SetActive(false);
                for (var i = 0; i < 24; i++)
                {
                    Emit(bits, up, UnityEngine.Random.onUnitSphere * 4f, 0.1f, 0.5f, LuffyColors.Pop);
                }
            }
            // The pop ring expands from 1 to 2.2 over 0.4 s as its alpha drops to zero.
            var burst = Mathf.Clamp01((t - seconds) / 0.4f);
            SanjiKit.Circle(pop, up, Mathf.Lerp(1f, 2.2f, burst), Vector3.right, Vector3.forward, 0f, 0f, 0);
            SetLine(pop, LuffyColors.Pop, 1f - burst, 0.08f);
            return true;
        }
    }

    // --- Bounce on Me: expanding ring and wiggling rubber squiggles ---
    internal class LuffyBounceFx : SanjiKitFx
    {
        private Vector3 at, dir;
        private readonly List<LineRenderer> squiggles = new List<LineRenderer>();
        private LineRenderer ring;

        public void Init(Vector3 at, Vector3 dir)
        {
            this.at = at;
            // The direction is flattened, so the ring and squiggles lie along the ground heading.
            this.dir = SanjiKit.Flat(dir);
            // A fixed 0.45 s lifetime. Tick grows the ring radius by 0.8·k from 0.3 and fades
            // everything as 1 − k.
            Hook(0.45f);
            ring = Line("ring", 28, true);
            for (var i = 0; i < 3; i++)
            {
                squiggles.Add(Line("sq" + i, 8, false));
            }
        }

        protected override bool Tick(float k, float dt)
        {
            Vector3 r, f;
            SanjiKit.Axes(dir, out r, out f);
            SanjiKit.Circle(ring, at, 0.3f + k * 0.8f, r, f, 0f, 0.15f * (1f - k), 3);
            SetLine(ring, LuffyColors.Pop, 1f - k, 0.07f);
            for (var s = 0; s < squiggles.Count; s++)
            {
                var line = squiggles[s];
                // The three squiggles are offset sideways by −0.35, 0 and +0.35 along r.
                var lift = r * (s - 1) * 0.35f;
                for (var i = 0; i < line.positionCount; i++)
                {
                    var u = i / (float)(line.positionCount - 1);
                    // Each squiggle starts 0.3 ahead of the point and lengthens with k. Its sine
                    // wiggle of 0.08 along f travels at 20 rad/s.
                    line.SetPosition(i, at + lift + dir * (0.3f + u * (0.6f + k)) + f * Mathf.Sin(u * 12f + t * 20f) * 0.08f);
                }
                SetLine(line, LuffyColors.Skin, 1f - k, 0.04f);
            }
            return true;
        }
    }

    // --- Hot Hot Hot: steam curling off the caster ---
    internal class LuffySteamFx : SanjiKitFx
    {
        private Pawn pawn;
        private float seconds;
        private ParticleSystem steam;
        private LineRenderer glow;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            this.seconds = Mathf.Max(0.5f, seconds);
            // The lifetime gives 1.5 s after steaming ends for the last puffs to rise and fade;
            // Tick returns false at the same moment.
            Hook(this.seconds + 1.5f);
            steam = Particles("steam", 400, -0.25f);
            glow = Line("glow", 28, true);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead)
            {
                return false;
            }
            var at = pawn.transform.position;
            if (t < seconds)
            {
                // Adding a random 0 to 1 before flooring gives on average 60 puffs per second at
                // any frame rate. For example, dt 0.025 yields 1 or 2 puffs per frame, 1.5 on
                // average, and long frames are capped at 10.
                var n = Mathf.Min(10, Mathf.FloorToInt(60f * dt + UnityEngine.Random.value));
                for (var i = 0; i < n; i++)
                {
                    var p = at + new Vector3(UnityEngine.Random.Range(-0.35f, 0.35f),
                        UnityEngine.Random.Range(0.2f, 1.7f), UnityEngine.Random.Range(-0.35f, 0.35f));
                    var c = LuffyColors.Steam;
                    c.a = 0.45f;
                    Emit(steam, p, Vector3.up * UnityEngine.Random.Range(0.6f, 1.6f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.Range(0.25f, 0.6f), UnityEngine.Random.Range(0.8f, 1.4f), c);
                }
            }
            // The glow pulses between 0.35 and 0.65 alpha only while steaming and is invisible
            // afterwards.
            var pulse = t < seconds ? 0.5f + Mathf.Sin(t * 5f) * 0.15f : 0f;
            SanjiKit.Circle(glow, at + Vector3.up, 0.55f, Vector3.right, Vector3.forward, t, 0.08f, 5);
            SetLine(glow, LuffyColors.Flush, pulse, 0.12f);
            return t < seconds + 1.5f;
        }
    }
}
