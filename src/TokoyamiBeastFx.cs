/*
 * Builds a shadow creature out of primitive pieces and runs several timed effects with it: a lunge
 * that spawns a claw mark, a grab with coils and a tether, an armour shell, smoke wings, and a
 * large beast that follows the caster. Each effect class sets itself up in Init, calls Begin with
 * a duration, and animates in Tick against t and life. The effects that follow a pawn destroy
 * themselves as soon as that pawn is null or dead. The large beast keeps a static per-pawn
 * registry, so Lunge can redirect the active one. Init replaces any existing entry, and OnDestroy
 * removes an entry only when it still points to itself.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The shadow dragon, built from geometry (it has no model asset).</summary>
    internal static class TokoyamiBeast
    {
        /// <summary>
        /// The root is scaled uniformly, so every local offset below grows with scale. The arms out
        /// parameter hands back the two arm pivots, index 0 on the +x side and index 1 on the -x
        /// side, for the caller to rotate.
        /// </summary>
        public static Transform Build(Transform parent, float scale, Material body, Material eyes,
                                      out Transform[] arms)
        {
            var root = new GameObject("beast").transform;
            root.SetParent(parent, false);
            root.localScale = Vector3.one * scale;

            // The body: head low and forward, tail trailing.
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0f), new Vector3(0.7f, 0.85f, 0.9f), Vector3.zero, body);
            // A second body sphere sits behind the centre and is tilted -20 degrees, forming the
            // trailing tail.
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(0f, 0.15f, -0.45f), new Vector3(0.45f, 0.5f, 0.7f), new Vector3(-20f, 0f, 0f), body);
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(0f, 0.45f, 0.42f), new Vector3(0.55f, 0.48f, 0.62f), Vector3.zero, body); // head
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(0f, 0.68f, 0.38f), new Vector3(0.2f, 0.3f, 0.35f), new Vector3(-30f, 0f, 0f), body); // horns
            // The two eye slivers mirror each other across x and use opposite z roll.
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(0.13f, 0.5f, 0.68f), new Vector3(0.14f, 0.035f, 0.05f), new Vector3(0f, 0f, -12f), eyes);
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(-0.13f, 0.5f, 0.68f), new Vector3(0.14f, 0.035f, 0.05f), new Vector3(0f, 0f, 12f), eyes);

            // Two long arms, with three claws each. Returned so the caller can drive the swing.
            arms = new Transform[2];
            for (int side = 0; side < 2; side++)
            {
                // The sign s mirrors every x offset, so side 0 builds on +x and side 1 on -x.
                float s = side == 0 ? 1f : -1f;
                // The arm is an empty pivot, and the capsule and claws are offset from it.
                // Rotating the pivot therefore swings the whole limb about the shoulder point.
                var arm = new GameObject("arm").transform;
                arm.SetParent(root, false);
                arm.localPosition = new Vector3(0.32f * s, 0.1f, 0.2f);
                HeroDraw.Piece(arm, PrimitiveType.Capsule, new Vector3(0.05f * s, -0.05f, 0.3f), new Vector3(0.16f, 0.32f, 0.16f), new Vector3(80f, 0f, 0f), body);
                for (int c = 0; c < 3; c++)
                {
                    // Claws c = 0, 1, 2 sit at x offsets -0.06, 0 and +0.06 (plus the side shift)
                    // with yaw -12, 0 and 12 degrees, so they fan out.
                    HeroDraw.Piece(arm, PrimitiveType.Cube,
                        new Vector3((c - 1) * 0.06f + 0.05f * s, -0.08f, 0.66f),
                        new Vector3(0.025f, 0.025f, 0.22f), new Vector3(25f, (c - 1) * 12f, 0f), body);
                }
                arms[side] = arm;
            }
            return root;
        }
    }

    /// <summary>R5: the beast lunges at a point, rakes it, and sinks back.</summary>
    internal class TokoyamiLungeFx : HeroAnim
    {
        private Pawn caster;
        private Vector3 end;
        private Transform beast;
        private Transform[] arms;
        private ParticleSystem smoke;
        private EventReference impact;
        private bool raked;

        /// <summary>
        /// The beast is built as a child of this transform at scale 1.1. The 1.1 factor in Tick's
        /// scale must match it, or the beast jumps in size on the first tick.
        /// </summary>
        public void Init(Pawn caster, Vector3 end, EventReference impact)
        {
            this.caster = caster;
            this.end = end;
            this.impact = impact;
            beast = TokoyamiBeast.Build(transform, 1.1f,
                                        Mat(new Color(Fx.TokoyamiDark.r, Fx.TokoyamiDark.g, Fx.TokoyamiDark.b, 0.9f)),
                                        Mat(Fx.TokoyamiEyes), out arms);
            smoke = Fx.NewParticles(transform, "smoke", 200, -0.2f);
            // The effect starts at the shoulder point, which is also where Tick begins its outward
            // path.
            transform.position = Shoulder();
            // The length of 0.75 equals OutT + StayT + BackT (0.20 + 0.25 + 0.30).
            Begin(0.75f);
        }

        // The beast comes out from behind the shoulder, not the head.
        private Vector3 Shoulder()
        {
            // With no caster, start equals end, so the beast stays at end and the direction check
            // in Tick skips the rotation.
            if (caster == null) return end;
            return caster.transform.position + Vector3.up * 1.7f
                 - caster.transform.forward * 0.3f
                 + caster.transform.right * 0.35f;
        }

        protected override void Tick(float k)
        {
            // The three phases are: travel out, hold at the target, and travel back. Changing one
            // of them without changing Begin's 0.75 cuts the return short or leaves a dead tail.
            const float OutT = 0.20f, StayT = 0.25f, BackT = 0.30f;
            // Start is recomputed each tick, so the outward and return paths follow a caster who
            // moves.
            Vector3 start = Shoulder();
            Vector3 p;
            // Worked values: at t = 0.1 the beast is halfway out, at t = 0.3 it holds at end, and
            // at t = 0.6 it is (0.6 - 0.45) / 0.3 = 0.5, halfway back.
            if (t < OutT) p = Vector3.Lerp(start, end, t / OutT);
            else if (t < OutT + StayT) p = end;
            else p = Vector3.Lerp(end, start, (t - OutT - StayT) / BackT);
            transform.position = p;

            Vector3 d = end - start;
            // LookRotation needs a non-zero direction, so the rotation is left as it is when start
            // and end coincide.
            if (d.sqrMagnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(d.normalized);

            // The arms reach forward and rake as it strikes.
            float strike = t < OutT ? 0f : Mathf.Clamp01((t - OutT) / StayT);
            if (arms != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (arms[i] == null) continue;
                    // Strike is 0 until OutT and then ramps to 1 across StayT. Pitch moves from
                    // -50 to 60 degrees, and yaw from 30 to -20, mirrored per arm. At t = 0.325,
                    // strike is 0.5, giving pitch 5 and yaw ±5.
                    arms[i].localRotation = Quaternion.Euler(
                        Mathf.Lerp(-50f, 60f, strike), (i == 0 ? -1f : 1f) * Mathf.Lerp(30f, -20f, strike), 0f);
                }
            }

            // This runs once, on the first tick at or past OutT. It spawns a size-1 claw mark at
            // end, oriented by end - start, and plays the impact there.
            if (!raked && t >= OutT)
            {
                raked = true;
                new GameObject("MOD_TokoyamiClaw").AddComponent<TokoyamiClawFx>().Init(end, end - start, 1f);
                Fx.PlaySound(impact, end);
            }
            // Shrinks as it goes back.
            float grow = t > OutT + StayT ? 1f - (t - OutT - StayT) / BackT : 1f;
            // Grow falls from 1 to 0 over the return phase, and the 0.05 floor keeps the scale
            // above zero. At t = 0.6, grow is 0.5 and the scale is 0.55.
            if (beast != null) beast.localScale = Vector3.one * 1.1f * Mathf.Max(0.05f, grow);
            // Three puffs are emitted at the current position p each tick. StayT is reused as the
            // upper bound of one random argument.
            if (smoke != null)
                for (int i = 0; i < 3; i++)
                    Fx.Emit(smoke, p + UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.12f, StayT), 0.6f,
                        new Color(0.12f, 0.06f, 0.20f, 0.7f));
        }
    }

    /// <summary>A claw mark raked through a point.</summary>
    internal class TokoyamiClawFx : HeroAnim
    {
        private readonly List<LineRenderer> cores = new List<LineRenderer>();
        private readonly List<LineRenderer> glows = new List<LineRenderer>();
        private float size;

        /// <summary>
        /// The direction is flattened to horizontal. A near-zero result falls back to world forward
        /// so that Normalize and Cross have a usable vector.
        /// </summary>
        public void Init(Vector3 at, Vector3 away, float size)
        {
            this.size = size;
            transform.position = at;
            Vector3 f = away; f.y = 0f;
            if (f.sqrMagnitude < 1e-4f) f = Vector3.forward;
            f.Normalize();
            // Across is the horizontal perpendicular to f, and it spaces the three slashes side by
            // side.
            Vector3 across = Vector3.Cross(Vector3.up, f);

            for (int s = 0; s < 3; s++)
            {
                // The value s - 1 gives offsets of -0.28, 0 and +0.28 times size.
                Vector3 off = across * (s - 1) * 0.28f * size;
                // Each slash runs from high and slightly back (0.9 up, 0.2 back) to low and
                // forward (0.7 down, 0.4 forward).
                Vector3 top = at + off + Vector3.up * 0.9f * size - f * 0.2f;
                Vector3 bot = at + off - Vector3.up * 0.7f * size + f * 0.4f;
                // Each slash gets a glow line and a core line that are given the same points.
                var glow = Line("g" + s, 12, true);
                var core = Line("c" + s, 12, false);
                // The 12 points use k = i / 11, so k spans exactly 0 to 1. The sine bulge peaks
                // mid-stroke at 0.25 times size along f.
                for (int i = 0; i < 12; i++)
                {
                    float k = i / 11f;
                    Vector3 q = Vector3.Lerp(top, bot, k) + f * Mathf.Sin(k * Mathf.PI) * 0.25f * size;
                    glow.SetPosition(i, q);
                    core.SetPosition(i, q);
                }
                glows.Add(glow); cores.Add(core);
            }
            HeroDraw.Burst(at, new Color(0.15f, 0.07f, 0.25f, 0.8f), 14, 2f * size, 0.15f, 0.5f, 0f, Fx.TokoyamiGlow);
            Begin(0.45f);
        }

        protected override void Tick(float k)
        {
            // Alpha is 1 - k, so both line sets reach zero as k reaches 1. The core width also
            // shrinks to half.
            float fade = 1f - k;
            foreach (var c in cores) Fx.SetLine(c, Fx.TokoyamiDark, fade, 0.07f * size * (1f - k * 0.5f));
            foreach (var c in glows) Fx.SetLine(c, Fx.TokoyamiGlow, fade * 0.8f, 0.2f * size);
        }
    }

    /// <summary>R6: the beast's claw holds its mark — a hand at their position and a tether back to the caster.</summary>
    internal class TokoyamiGrabFx : HeroAnim
    {
        private Transform target;
        private Vector3 fallback;
        private Pawn caster;
        private LineRenderer tether;
        private Transform hand;
        private ParticleSystem smoke;
        private readonly List<LineRenderer> coils = new List<LineRenderer>();

        /// <summary>
        /// Target may be null, in which case the point at is used as a fixed fallback for the whole
        /// effect.
        /// </summary>
        public void Init(Transform target, Vector3 at, float seconds, Pawn caster)
        {
            this.target = target;
            this.caster = caster;
            fallback = at;

            // Five coils of 24 points and one tether of 16 points are created here; Tick fills
            // them all in every time.
            for (int i = 0; i < 5; i++) coils.Add(Line("coil" + i, 24, false));
            tether = Line("tether", 16, true);

            var mat = Mat(new Color(Fx.TokoyamiDark.r, Fx.TokoyamiDark.g, Fx.TokoyamiDark.b, 0.92f));
            hand = new GameObject("hand").transform;
            hand.SetParent(transform, false);
            HeroDraw.Piece(hand, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.9f, 0.3f, 0.7f), Vector3.zero, mat);
            // The four fingers, c = 0..3, sit at x = -0.33, -0.11, 0.11 and 0.33.
            for (int c = 0; c < 4; c++)
            {
                float x = (c - 1.5f) * 0.22f;
                HeroDraw.Piece(hand, PrimitiveType.Capsule, new Vector3(x, -0.35f, 0.32f),
                    new Vector3(0.1f, 0.3f, 0.1f), new Vector3(-20f, 0f, 0f), mat);
            }
            smoke = Fx.NewParticles(transform, "smoke", 150, -0.15f);
            // Seconds are clamped to 0.3–30, plus 0.3 for the fade-out window that Tick computes
            // from life - t.
            Begin(Mathf.Clamp(seconds, 0.3f, 30f) + 0.3f);
        }

        protected override void Tick(float k)
        {
            // Hold sits 1 unit above the target. Without a target, the fallback point itself is
            // hold, and ground is placed 1 unit below it.
            Vector3 hold = target != null ? target.position + Vector3.up * 1.0f : fallback;
            Vector3 ground = target != null ? target.position : fallback - Vector3.up;

            // Grow fills over the first 0.35, and fade empties over the last 0.3 of life.
            float grow = Mathf.Clamp01(t / 0.35f);
            float fade = Mathf.Clamp01((life - t) / 0.3f);

            // Coils wrap the body where it stands.
            for (int c = 0; c < coils.Count; c++)
            {
                var coil = coils[c];
                // The phase spreads the five coils evenly, 72 degrees apart.
                float ph = c / (float)coils.Count * Mathf.PI * 2f;
                for (int i = 0; i < coil.positionCount; i++)
                {
                    // F runs from 0 to grow, so the coils climb as grow rises. At full size each
                    // coil reaches 1.9 high, narrows from radius 0.75 to 0.5, and twists 7 radians
                    // while spinning with t.
                    float f = i / (float)(coil.positionCount - 1) * grow;
                    float a = ph + f * 7f + t * 1.5f;
                    float radius = 0.75f - f * 0.25f;
                    coil.SetPosition(i, ground + new Vector3(Mathf.Cos(a) * radius, f * 1.9f, Mathf.Sin(a) * radius));
                }
                Fx.SetLine(coil, Fx.TokoyamiDark, 0.9f * fade, 0.09f);
            }

            if (hand != null)
            {
                // The hand lowers from 1.3 to 0.9 above hold as grow fills, with a 0.04 bob. Its
                // scale is grow times fade.
                hand.position = hold + Vector3.up * (1.3f - grow * 0.4f)
                              + Vector3.up * Mathf.Sin(t * 2f) * 0.04f;
                hand.localScale = Vector3.one * grow * fade;
            }

            // The dark mark runs from the caster's hand to the held point — this is how you know it's yours.
            if (caster != null && tether != null)
            {
                // The palm point sits 1.6 up and 0.2 behind the caster. The tether lerps from
                // there to 0.9 above hold, arches up to 0.6 at the midpoint, and jitters by 0.03
                // each tick.
                Vector3 palm = caster.transform.position + Vector3.up * 1.6f - caster.transform.forward * 0.2f;
                for (int i = 0; i < tether.positionCount; i++)
                {
                    float f = i / (float)(tether.positionCount - 1);
                    tether.SetPosition(i, Vector3.Lerp(palm, hold + Vector3.up * 0.9f, f)
                        + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.6f
                        + UnityEngine.Random.insideUnitSphere * 0.03f);
                }
                Fx.SetLine(tether, Fx.TokoyamiGlow, 0.35f * fade, 0.15f);
            }

            // Smoke is emitted on roughly 60% of ticks, rising from around the ground point.
            if (smoke != null && UnityEngine.Random.value < 0.6f)
                Fx.Emit(smoke, ground + UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.3f,
                    Vector3.up * 0.3f, UnityEngine.Random.Range(0.1f, 0.2f), 0.8f,
                    new Color(0.12f, 0.06f, 0.20f, 0.6f));
        }
    }

    /// <summary>D2: the shadow engulfs the wearer.</summary>
    internal class TokoyamiArmorFx : HeroAnim
    {
        private Pawn pawn;
        private readonly List<LineRenderer> seams = new List<LineRenderer>();
        private Transform shell;
        private ParticleSystem wisps;

        /// <summary>
        /// Pawn is dereferenced in Init, so it must be non-null here, unlike in Tick.
        /// </summary>
        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            wisps = Fx.NewParticles(transform, "wisps", 160, -0.3f);

            // First person: nothing is built around the local player. A solid plate here floods the
            // whole shot with one colour.
            if (!pawn.isLocalPlayer || !Bones.InFirstPerson(pawn))
            {
                var mat = Mat(new Color(Fx.TokoyamiDark.r, Fx.TokoyamiDark.g, Fx.TokoyamiDark.b, 0.8f));
                shell = new GameObject("shell").transform;
                shell.SetParent(transform, false);
                // The body is built, not just wrapped: torso, shoulders, legs.
                HeroDraw.Piece(shell, PrimitiveType.Capsule, new Vector3(0f, 1.15f, 0f), new Vector3(0.68f, 0.5f, 0.5f), Vector3.zero, mat);
                HeroDraw.Piece(shell, PrimitiveType.Sphere, new Vector3(0.32f, 1.5f, 0f), new Vector3(0.35f, 0.22f, 0.4f), new Vector3(0f, 0f, -20f), mat);
                HeroDraw.Piece(shell, PrimitiveType.Sphere, new Vector3(-0.32f, 1.5f, 0f), new Vector3(0.35f, 0.22f, 0.4f), new Vector3(0f, 0f, 20f), mat);
                HeroDraw.Piece(shell, PrimitiveType.Capsule, new Vector3(0.12f, 0.45f, 0f), new Vector3(0.24f, 0.42f, 0.26f), Vector3.zero, mat);
                HeroDraw.Piece(shell, PrimitiveType.Capsule, new Vector3(-0.12f, 0.45f, 0f), new Vector3(0.24f, 0.42f, 0.26f), Vector3.zero, mat);
                for (int i = 0; i < 3; i++)
                {
                    // Each seam is a looped 32-point ring.
                    var s = Line("seam" + i, 32, true);
                    s.loop = true;
                    seams.Add(s);
                }
            }
            // When the shell branch is skipped, shell stays null and seams stays empty, so Tick
            // only tracks the pawn and emits wisps. The duration is clamped to 0.5–120.
            Begin(Mathf.Clamp(seconds, 0.5f, 120f));
        }

        protected override void Tick(float k)
        {
            // The effect ends as soon as the pawn is gone or dead, instead of waiting out its
            // life.
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            transform.position = pawn.transform.position;
            // Only the pawn's yaw is copied, so the shell stays upright when the pawn pitches.
            transform.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
            // The effect fades in over 0.3 and out over the last 0.5.
            float fade = Mathf.Clamp01((life - t) / 0.5f) * Mathf.Clamp01(t / 0.3f);

            // The shell scales only in y, from 0 to 1 over 0.3, so it rises from the pawn's feet.
            if (shell != null) shell.localScale = new Vector3(1f, Mathf.Clamp01(t / 0.3f), 1f);
            for (int i = 0; i < seams.Count; i++)
            {
                var s = seams[i];
                // The rings sit at heights 0.5, 0.95 and 1.4 with radii 0.38, 0.42 and 0.38. Even
                // and odd rings spin in opposite directions.
                float y = 0.5f + i * 0.45f, rad = 0.42f - Mathf.Abs(i - 1) * 0.04f;
                float dir = i % 2 == 0 ? 1f : -1f;
                for (int j = 0; j < s.positionCount; j++)
                {
                    // The angle divides by positionCount rather than positionCount - 1 because the
                    // loop closes itself. The sin(a·3) term adds three bumps per turn.
                    float a = j / (float)s.positionCount * Mathf.PI * 2f + t * 1.4f * dir;
                    // Points are built from transform.position plus offsets rather than local
                    // coordinates, so the rings ignore the transform's rotation.
                    s.SetPosition(j, transform.position + new Vector3(Mathf.Cos(a) * rad, y + Mathf.Sin(a * 3f) * 0.05f, Mathf.Sin(a) * rad));
                }
                Fx.SetLine(s, Fx.TokoyamiGlow, 0.6f * fade, 0.04f);
            }
            // Rises around the whole body — this is black smoke, not a shape floating.
            if (wisps != null && UnityEngine.Random.value < 0.5f * fade)
                Fx.Emit(wisps, transform.position +
                        new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), UnityEngine.Random.Range(0.1f, 1.7f), UnityEngine.Random.Range(-0.4f, 0.4f)),
                    Vector3.up * 0.4f, UnityEngine.Random.Range(0.08f, 0.16f), 0.7f,
                    new Color(0.14f, 0.06f, 0.22f, 0.65f));
        }
    }

    /// <summary>R7: a second skin of smoke — two wings cast out behind him, beating.</summary>
    internal class TokoyamiWingsFx : HeroAnim
    {
        private Pawn pawn;
        private Transform left, right;
        private ParticleSystem smoke;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            var dark = Mat(new Color(Fx.TokoyamiDark.r, Fx.TokoyamiDark.g, Fx.TokoyamiDark.b, 0.88f));
            var edge = Mat(new Color(Fx.TokoyamiGlow.r, Fx.TokoyamiGlow.g, Fx.TokoyamiGlow.b, 0.7f));
            left = Wing(1f, dark, edge);
            right = Wing(-1f, dark, edge);
            smoke = Fx.NewParticles(transform, "smoke", 160, -0.1f);
            // The extra 0.4 matches the fade-out window in Tick.
            Begin(Mathf.Clamp(seconds, 0.5f, 120f) + 0.4f);
        }

        // Four tapering plates, with a glowing edge along the top.
        private Transform Wing(float side, Material dark, Material edge)
        {
            var root = new GameObject("wing").transform;
            root.SetParent(transform, false);
            root.localPosition = new Vector3(0.12f * side, 1.4f, -0.22f);
            for (int i = 0; i < 4; i++)
            {
                // The four plates narrow by 0.15 each (0.95, 0.8, 0.65, 0.5), stepping out 0.12
                // and down 0.22. Their roll is side times 25, 7, -11 and -29 degrees.
                float w = 0.95f - i * 0.15f;
                HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(side * (0.35f + i * 0.12f), 0.15f - i * 0.22f, -0.05f * i),
                    new Vector3(w, 0.18f, 0.05f), new Vector3(0f, 0f, side * (25f - i * 18f)), dark);
            }
            // A thin edge strip runs along the top of the first plate.
            HeroDraw.Piece(root, PrimitiveType.Sphere, new Vector3(side * 0.55f, 0.26f, 0f), new Vector3(0.95f, 0.04f, 0.04f),
                new Vector3(0f, 0f, side * 25f), edge);
            return root;
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            transform.position = pawn.transform.position;
            transform.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, 0f);
            // The effect fades over 0.4 at both ends, and the fade also scales the wings so they
            // grow in and shrink away.
            float fade = Mathf.Clamp01(t / 0.4f) * Mathf.Clamp01((life - t) / 0.4f);

            // Fold and unfold.
            float beat = Mathf.Sin(t * 5f) * 22f;
            // Beat swings ±22 degrees with a period of about 1.26. The two wings use opposite
            // signs, so they flap as a mirrored pair.
            if (left != null) { left.localRotation = Quaternion.Euler(0f, -20f, beat); left.localScale = Vector3.one * fade; }
            if (right != null) { right.localRotation = Quaternion.Euler(0f, 20f, -beat); right.localScale = Vector3.one * fade; }

            if (smoke != null && UnityEngine.Random.value < 0.5f * fade)
            {
                float side = UnityEngine.Random.value < 0.5f ? 1f : -1f;
                // TransformPoint places puffs behind the pawn at 0.4–1.1 to either side, following
                // its yaw.
                var p = transform.TransformPoint(new Vector3(side * UnityEngine.Random.Range(0.4f, 1.1f),
                    UnityEngine.Random.Range(0.8f, 1.6f), -0.3f));
                Fx.Emit(smoke, p, Vector3.down * 0.3f, UnityEngine.Random.Range(0.08f, 0.16f), 0.7f,
                    new Color(0.12f, 0.06f, 0.20f, 0.55f));
            }
        }
    }

    /// <summary>R9: the whole beast, pinned to the caster. You see it too — it never leaves the pawn.</summary>
    internal class TokoyamiAbyssFx : HeroAnim
    {
        private Pawn pawn;
        private Transform beast;
        private Transform[] arms;
        private ParticleSystem smoke;
        /// <summary>
        /// LungeT starts at 99, well past the 0.45 window, so no lunge plays until Lunge resets it
        /// to 0.
        /// </summary>
        private float lungeT = 99f;
        private Vector3 lungeAt;

        /// <summary>
        /// The static map holds at most one beast per pawn and is shared by every instance.
        /// </summary>
        private static readonly Dictionary<Pawn, TokoyamiAbyssFx> Active = new Dictionary<Pawn, TokoyamiAbyssFx>();

        /// <summary>Sends the caster's active beast lunging at a point.</summary>
        public static void Lunge(Pawn caster, Vector3 at)
        {
            // This does nothing when the pawn has no live entry. Calling it during a lunge
            // restarts the lunge toward the new point.
            if (caster != null && Active.TryGetValue(caster, out var fx) && fx != null)
            { fx.lungeAt = at; fx.lungeT = 0f; }
        }

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Unity defers Destroy, so by the time the old beast's OnDestroy runs, Active[pawn]
            // already points to this instance and stays in place.
            if (Active.TryGetValue(pawn, out var old) && old != null) Destroy(old.gameObject);
            Active[pawn] = this;

            // The 2.6 scale matches the factor used in Tick.
            beast = TokoyamiBeast.Build(transform, 2.6f,
                                        Mat(new Color(Fx.TokoyamiDark.r, Fx.TokoyamiDark.g, Fx.TokoyamiDark.b, 0.9f)),
                                        Mat(Fx.TokoyamiEyes), out arms);
            smoke = Fx.NewParticles(transform, "smoke", 400, -0.2f);
            HeroDraw.Burst(pawn.transform.position + Vector3.up * 1.5f, new Color(0.12f, 0.05f, 0.20f, 0.8f), 40, 4f, 0.3f, 0.9f, 0f, Fx.TokoyamiGlow);
            // The duration is clamped to 0.5–60, plus 0.5 for the fade-out.
            Begin(Mathf.Clamp(seconds, 0.5f, 60f) + 0.5f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // The effect fades in over 0.6 and out over the last 0.5.
            float fade = Mathf.Clamp01(t / 0.6f) * Mathf.Clamp01((life - t) / 0.5f);

            // It sits over and behind the shoulder and breathes — not a sphere floating in the middle of you.
            Vector3 sit = pawn.transform.position + Vector3.up * 2.6f
                        - pawn.transform.forward * 0.9f
                        + Vector3.up * Mathf.Sin(t * 1.3f) * 0.15f;

            // A lunge while inside: forward for a beat, then back to the shoulder.
            lungeT += Time.deltaTime;
            Vector3 p = sit;
            // The resting pose is pitched 10 degrees and follows the pawn's yaw, with a ±10 degree
            // sway.
            Quaternion rot = Quaternion.Euler(10f, pawn.transform.eulerAngles.y + Mathf.Sin(t * 0.8f) * 10f, 0f);
            // During the 0.45 lunge, u = sin rises from 0 to 1 and back, peaking at lungeT 0.225.
            // At that point the beast is 60% of the way toward 1.2 above the target.
            if (lungeT < 0.45f)
            {
                float u = Mathf.Sin(lungeT / 0.45f * Mathf.PI);
                p = Vector3.Lerp(sit, lungeAt + Vector3.up * 1.2f, u * 0.6f);
                Vector3 d = lungeAt - sit;
                // The facing blends toward the target by u, so it returns to the resting pose as u
                // falls back to 0.
                if (d.sqrMagnitude > 1e-4f) rot = Quaternion.Slerp(rot, Quaternion.LookRotation(d.normalized), u);
            }
            transform.position = p;
            transform.rotation = rot;

            // The 0.02 floor keeps the beast's scale above zero while fade is 0.
            if (beast != null) beast.localScale = Vector3.one * 2.6f * Mathf.Max(0.02f, fade);
            if (arms != null)
            {
                // Arms sweep during the lunge — what it is doing, made visible.
                float strike = lungeT < 0.45f ? Mathf.Sin(lungeT / 0.45f * Mathf.PI) : 0f;
                // Strike follows the same sine as the lunge. Pitch goes from -10 to 70 degrees,
                // with an 8-degree sway offset per arm.
                for (int i = 0; i < 2; i++)
                    if (arms[i] != null)
                        arms[i].localRotation = Quaternion.Euler(
                            Mathf.Lerp(-10f, 70f, strike) + Mathf.Sin(t * 2f + i) * 8f, 0f, 0f);
            }
            // Two puffs are emitted per tick, sinking slightly, with alpha scaled by fade.
            if (smoke != null)
                for (int i = 0; i < 2; i++)
                    Fx.Emit(smoke, p + UnityEngine.Random.insideUnitSphere * 1.4f,
                        UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.down * 0.3f,
                        UnityEngine.Random.Range(0.25f, 0.5f), 1.0f,
                        new Color(0.10f, 0.04f, 0.17f, 0.6f * fade));
        }

        protected override void OnDestroy()
        {
            // The entry is removed only when it still maps to this instance, so a replaced beast's
            // teardown leaves its replacement registered.
            if (pawn != null && Active.TryGetValue(pawn, out var me) && me == this) Active.Remove(pawn);
            base.OnDestroy();
        }
    }
}
