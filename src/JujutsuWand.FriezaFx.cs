using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A flat pink saucer that glides along, steering towards a creature and stopping once it reaches it.
    internal class FriezaSaucerFx : FriezaKitFx
    {
        // The discs alive right now, so the nearest one to a spot can be ended again.
        private static readonly List<FriezaSaucerFx> Live = new List<FriezaSaucerFx>();

        private Vector3 dir;
        private uint npcId;
        private float speed;
        private Transform disc;
        private LineRenderer rim;
        private Material discMat;
        private bool stopped;

        // End the disc nearest a spot (within four metres), if there is one.
        public static void EndNear(Vector3 at)
        {
            // Destroyed discs compare equal to null in Unity, so they are dropped before any
            // position is read from them.
            Live.RemoveAll(delegate (FriezaSaucerFx x) { return x == null; });
            FriezaSaucerFx near = null;
            // 16 is four metres squared, matching the squared distances compared below.
            float best = 16f;
            foreach (FriezaSaucerFx d in Live)
            {
                float dd = (d.transform.position - at).sqrMagnitude;
                if (dd < best)
                {
                    best = dd;
                    near = d;
                }
            }
            if (near != null)
            {
                UnityEngine.Object.Destroy(near.gameObject);
            }
        }

        public void Init(Vector3 start, Vector3 dir, uint npcId, float speed, float seconds)
        {
            // A zero or near-zero direction would normalise to nothing and the disc would never
            // move, so it falls back to forward.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.npcId = npcId;
            this.speed = speed;
            transform.position = start;
            Begin(seconds + 0.5f);
            Live.Add(this);

            // A wide, paper-thin pink disc with a glowing rim.
            discMat = Glow(new Color(1f, 0.55f, 0.9f, 0.75f));
            disc = FriezaKit.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(0.9f, 0.015f, 0.9f), Vector3.zero, discMat).transform;
            rim = Line("rim", 28, Fx.FriezaPink, 0.06f);
            rim.loop = true;
        }

        protected override void Tick(float k)
        {
            if (stopped)
            {
                return;
            }

            // It turns towards the creature while it lives; near enough to it, it has arrived and stops.
            NpcBehaviour target = FriezaKit.Npc(npcId);
            // With no live target the disc keeps its last heading and flies straight on.
            if (target != null && !target.IsKilled)
            {
                Vector3 to = target.CenterPosition - transform.position;
                // The arrival radius is 0.8 m, compared squared (0.64) to avoid a square root.
                if (to.sqrMagnitude < 0.8f * 0.8f)
                {
                    // Setting this flag makes the ticks left in the 0.05 s before destruction
                    // leave the disc where it is.
                    stopped = true;
                    UnityEngine.Object.Destroy(gameObject, 0.05f);
                    return;
                }

                // The turn covers deltaTime × 8 of the angle per frame (about 0.13 at 60 fps). The
                // clamp stops a long frame from going past the target direction, and the result is
                // renormalised.
                dir = Vector3.Slerp(dir, to.normalized, Mathf.Clamp01(Time.deltaTime * 8f)).normalized;
            }

            transform.position += dir * speed * Time.deltaTime;
            disc.Rotate(0f, 1500f * Time.deltaTime, 0f);
            float bob = 0.06f * Mathf.Sin(t * 20f);
            Circle(rim, transform.position, 0.46f, Vector3.right, Vector3.forward, bob, -t * 26f);
            Fx.SetLine(rim, Fx.FriezaPink, 1f, 0.06f);

            var s = Sparks(60);
            if (UnityEngine.Random.value < 0.6f)
            {
                Fx.Emit(s, transform.position + UnityEngine.Random.insideUnitSphere * 0.4f, -dir * 1.5f,
                    0.06f, 0.25f, Fx.FriezaPink);
            }
        }

        protected override void OnDestroy()
        {
            // Without this, EndNear would keep a destroyed entry until its next null sweep.
            Live.Remove(this);
            base.OnDestroy();
        }
    }

    // A purple telekinetic wrap around a held creature: two rings around it and violet wisps drifting up off it,
    // fading out at the end of the hold.
    internal class FriezaTelekinesisFx : FriezaKitFx
    {
        private uint npcId;
        private Vector3 last;
        private LineRenderer ring;
        private LineRenderer ring2;

        public void Init(uint npcId, Vector3 at, float seconds)
        {
            this.npcId = npcId;
            last = at;
            Begin(seconds + 0.1f);
            ring = Line("ring", 32, Fx.FriezaPurple, 0.06f);
            ring.loop = true;
            ring2 = Line("ring2", 32, Fx.FriezaPink, 0.04f);
            ring2.loop = true;
        }

        protected override void Tick(float k)
        {
            NpcBehaviour n = FriezaKit.Npc(npcId);
            if (n != null)
            {
                // The last known centre is kept, so the wrap stays where the creature was if it
                // disappears.
                last = n.CenterPosition;
            }

            // Two counter-rotating rings, the thinner one bobbing up and down over it; faded out over the release so it
            // dissolves rather than snapping off.
            Circle(ring, last, 1f, Vector3.right, Vector3.forward, 0.05f, t * 5f);
            Circle(ring2, last + Vector3.up * 0.4f * Mathf.Sin(t * 6f), 0.8f, Vector3.right, Vector3.forward, 0.08f, -t * 7f);
            // Fades in over the first 0.25 s and out over the last tenth of the hold. For example,
            // at k = 0.95 the brightness is (1 − 0.95) × 10 = 0.5.
            float brightness = Mathf.Clamp01(t * 4f) * (k > 0.9f ? (1f - k) * 10f : 1f);
            Fx.SetLine(ring, Fx.FriezaPurple, brightness, 0.07f);
            Fx.SetLine(ring2, Fx.FriezaPink, brightness, 0.04f);

            var s = Sparks(80, -0.3f);
            if (UnityEngine.Random.value < 0.8f)
            {
                Fx.Emit(s, last + UnityEngine.Random.insideUnitSphere * 0.9f,
                    Vector3.up * UnityEngine.Random.Range(0.5f, 1.5f), UnityEngine.Random.Range(0.05f, 0.12f), 0.5f,
                    Fx.FriezaPurple);
            }
        }
    }

    // The escape pod around a Pawn, standing until it times out; it goes as soon as the Pawn is gone or dead.
    internal class FriezaPodFx : FriezaKitFx
    {
        private Pawn pawn;
        private Transform pod;
        private LineRenderer glow;
        private Material domeMat;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            Begin(seconds);

            // A flattened white sphere, a violet trim ring, a soft purple dome at the front and a small base under it.
            pod = new GameObject("pod").transform;
            pod.SetParent(transform, false);
            Material body = FriezaKit.Solid(new Color(0.93f, 0.93f, 0.95f, 1f), 0.05f);
            Material trim = FriezaKit.Solid(new Color(0.55f, 0.35f, 0.75f, 1f), 0.2f);
            domeMat = Glow(new Color(0.75f, 0.45f, 1f, 0.45f));
            FriezaKit.Part(pod, PrimitiveType.Sphere, new Vector3(0f, 0.15f, 0f), new Vector3(1.3f, 0.55f, 1.3f), Vector3.zero, body);
            FriezaKit.Part(pod, PrimitiveType.Cylinder, new Vector3(0f, 0.38f, 0f), new Vector3(1.32f, 0.03f, 1.32f), Vector3.zero, trim);
            FriezaKit.Part(pod, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0.3f), new Vector3(0.7f, 0.45f, 0.5f), new Vector3(-20f, 0f, 0f), domeMat);
            FriezaKit.Part(pod, PrimitiveType.Cylinder, new Vector3(0f, -0.1f, 0f), new Vector3(0.5f, 0.05f, 0.5f), Vector3.zero, trim);
            glow = Line("glow", 24, Fx.FriezaPurple, 0.08f);
            glow.loop = true;
            Fx.GamePoof(pawn.transform.position + Vector3.up * 0.3f);
        }

        protected override void Tick(float k)
        {
            // A destroyed Pawn compares equal to null, so this also covers it being removed.
            if (pawn == null || pawn.IsDead)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            Vector3 p = pawn.transform.position;
            // Hangs 0.35 m below the Pawn's position and bobs ±0.05 m.
            pod.position = p + Vector3.down * 0.35f + Vector3.up * Mathf.Sin(t * 3f) * 0.05f;
            pod.rotation = Quaternion.LookRotation(Bones.Facing(pawn));
            // Grows over the first third of a second and shrinks to zero over the last 8%. For
            // example, at k = 0.96 the scale is 0.04 / 0.08 = 0.5.
            float s = k > 0.92f ? (1f - k) / 0.08f : Mathf.Clamp01(t * 3f);
            pod.localScale = Vector3.one * s;
            Circle(glow, pod.position + Vector3.down * 0.15f, 0.35f, Vector3.right, Vector3.forward, 0.1f, t * 8f);
            Fx.SetLine(glow, Fx.FriezaPurple, s * (0.7f + 0.3f * Mathf.Sin(t * 15f)), 0.1f);
            var sp = Sparks(40, 0.5f);
            if (UnityEngine.Random.value < 0.4f)
            {
                Fx.Emit(sp, pod.position + Vector3.down * 0.2f, Vector3.down * 1.2f + UnityEngine.Random.insideUnitSphere * 0.3f,
                    0.06f, 0.4f, Fx.FriezaPurple);
            }
        }
    }

    // The Death Ball: an orange ball that grows at the start point during the windup, then glides to the end point;
    // if it got there, it bursts when it goes.
    internal class FriezaBallFx : FriezaKitFx
    {
        private const float Size = 3.2f;

        private Vector3 start;
        private Vector3 end;
        private float windup;
        private float travel;
        private float radius;
        private Transform ball;
        private Transform core;
        private Material ballMat;
        private Material coreMat;
        private bool boomed;

        public void Init(Vector3 start, Vector3 end, float windup, float travel, float radius)
        {
            this.start = start;
            this.end = end;
            this.windup = Mathf.Max(0f, windup);
            // Travel is floored at 0.1 s so the division in Tick never hits zero. A zero windup is
            // handled separately in Tick.
            this.travel = Mathf.Max(0.1f, travel);
            this.radius = radius;
            // The extra 0.05 s lets the flight reach 1 before the lifetime ends, which the burst
            // check relies on.
            Begin(this.windup + this.travel + 0.05f);

            // An orange sphere with a hot yellow-white core.
            ballMat = Glow(new Color(1f, 0.5f, 0.2f, 0.7f));
            coreMat = Glow(new Color(1f, 0.85f, 0.5f, 0.9f));
            ball = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, ballMat).transform;
            // The core is a child of the ball, so it always stays at 0.6 of the ball's size as the
            // ball grows.
            core = FriezaKit.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f, Vector3.zero, coreMat).transform;
            transform.position = start;
        }

        protected override void Tick(float k)
        {
            float grow = windup > 0f ? Mathf.Clamp01(t / windup) : 1f;
            // Stays at 0 until the windup ends, so the ball sits at the start while it grows.
            float flight = Mathf.Clamp01((t - windup) / travel);
            transform.position = Vector3.Lerp(start, end, flight);
            float pulse = 1f + 0.05f * Mathf.Sin(t * 18f);
            // Diameter goes from 0.05 × 3.2 = 0.16 up to 3.2, with a ±5% pulse.
            ball.localScale = Vector3.one * Size * Mathf.SmoothStep(0.05f, 1f, grow) * pulse;
            core.localRotation = Quaternion.Euler(t * 90f, t * 140f, 0f);
            Fade(coreMat, new Color(1f, 0.85f, 0.5f, 0.9f), 0.7f + 0.3f * Mathf.Sin(t * 9f));

            var s = Sparks(120);
            for (int i = 0; i < 2; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere;
                Fx.Emit(s, transform.position + d * Size * 0.5f * grow, d * UnityEngine.Random.Range(0.5f, 2f),
                    UnityEngine.Random.Range(0.1f, 0.25f), 0.5f,
                    UnityEngine.Random.value < 0.5f ? Fx.FriezaBallColor : new Color(1f, 0.85f, 0.4f, 1f));
            }
        }

        protected override void OnDestroy()
        {
            // Bursts only if at least 95% of the flight was reached, so a ball ended early dies
            // without exploding. The flag keeps the burst to once.
            if (!boomed && t >= windup + travel * 0.95f)
            {
                boomed = true;
                FriezaKitBurst.At(end, radius, Fx.FriezaBallColor, 60);
                FriezaKitBurst.At(end + Vector3.up * 0.5f, radius * 0.6f, new Color(1f, 0.9f, 0.6f, 1f), 30);
                // The poof scale is capped at 3 however large the radius is.
                Fx.GamePoof(end, Mathf.Min(radius * 0.4f, 3f));
            }
            base.OnDestroy();
        }
    }
}
