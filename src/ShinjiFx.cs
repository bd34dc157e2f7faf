/*
 * Visual effects built on MayuriAnim. Each Init stores its inputs and creates its lines, particle
 * systems or primitive parts through the inherited Line, Particles and Mat helpers. Each Init ends
 * by calling Begin with a duration. After that the base class calls Tick with k and dt, and each
 * override draws one frame from the stored state. Most overrides always return true. The dazed
 * ring and the mask return false once the npc or pawn they follow is gone or dead.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Forward cone of pink haze and petals.</summary>
    internal class ShinjiHazeFx : MayuriAnim
    {
        private Vector3 at;
        private Vector3 dir;
        private float range;
        private float angle;
        private ParticleSystem haze;
        private ParticleSystem petals;

        public void Init(Vector3 at, Vector3 dir, float range, float angle)
        {
            // Emission starts one unit above the given point. A near-zero direction falls back to
            // world forward instead of normalizing to a zero vector.
            this.at = at + Vector3.up;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.range = range;
            // Spread is clamped to 5–180 degrees. Particles deviate up to ±angle from dir around
            // the vertical axis, so 180 covers a full circle.
            this.angle = Mathf.Clamp(angle, 5f, 180f);
            haze = Particles("haze", 300, -0.02f);
            petals = Particles("petals", 200, 0.1f);
            Begin(1.6f);
        }

        protected override bool Tick(float k, float dt)
        {
            // Emission stops once k passes 0.6, but the method still returns true.
            if (k > 0.6f) return true;
            // About 220 haze particles per second, rounded up so each frame with positive dt emits
            // at least one. For example, dt 0.016 gives ceil(3.52) = 4.
            int burst = Mathf.CeilToInt(dt * 220f);
            for (int i = 0; i < burst; i++)
            {
                Vector3 d = Quaternion.AngleAxis(UnityEngine.Random.Range(-angle, angle), Vector3.up) * dir;
                // Speed is range / 1.2 scaled by 0.6–1. For example, range 6 gives 3 to 5.
                float rng = range / 1.2f * UnityEngine.Random.Range(0.6f, 1f);
                Fx.Emit(haze, at + UnityEngine.Random.insideUnitSphere * 0.3f,
                    d * rng + Vector3.up * UnityEngine.Random.Range(-0.3f, 0.3f),
                    UnityEngine.Random.Range(0.5f, 1.1f), 1.1f,
                    new Color(1f, 0.7f, 0.86f, 0.25f));
                // About a quarter of the haze particles also spawn a petal at 0.8 of that speed
                // plus random jitter.
                if (UnityEngine.Random.value < 0.25f)
                    Fx.Emit(petals, at + UnityEngine.Random.insideUnitSphere * 0.2f,
                        d * rng * 0.8f + UnityEngine.Random.insideUnitSphere,
                        UnityEngine.Random.Range(0.05f, 0.1f), 1.3f, Fx.ShinjiPink);
            }
            return true;
        }
    }

    /// <summary>Ring of arrows circling the head.</summary>
    internal class ShinjiDazedFx : MayuriAnim
    {
        private readonly LineRenderer[] arrows = new LineRenderer[4];
        private uint npcId;
        private LineRenderer ring;

        public void Init(uint npcId, float seconds)
        {
            this.npcId = npcId;
            ring = Line("ring", 24);
            for (int i = 0; i < arrows.Length; i++) arrows[i] = Line("arrow" + i, 3);
            // Duration is clamped to 0.5–60 seconds.
            Begin(Mathf.Clamp(seconds, 0.5f, 60f));
        }

        protected override bool Tick(float k, float dt)
        {
            NpcBehaviour npc = MayuriKit.NpcById(npcId);
            // Returns false when the npc can no longer be found by id or has been killed.
            if (npc == null || npc.IsKilled) return false;
            Vector3 at = npc.CenterPosition + Vector3.up * 1.1f;
            // The ring's axes a and b are tilted by ±0.15 in opposite directions, so the circle
            // rocks over time.
            float wob = Mathf.Sin(t * 3f) * 0.15f;
            Vector3 a = new Vector3(1f, wob, 0f).normalized;
            Vector3 b = new Vector3(0f, -wob, 1f).normalized;
            Ring(ring, at, a, b, 0.45f);
            // fade is (life - t) / 0.5, clamped. For example, life - t = 0.25 gives 0.5, so the
            // ring and arrows dim over the last half unit.
            float fade = Mathf.Clamp01((life - t) / 0.5f);
            Fx.SetLine(ring, Fx.ShinjiPink, 0.6f * fade, 0.035f);
            for (int i = 0; i < arrows.Length; i++)
            {
                // The four arrows sit a quarter turn apart on the 0.45 ring, and their angle
                // changes by -3 per unit of t.
                float ang = -t * 3f + i * Mathf.PI * 0.5f;
                Vector3 d = a * Mathf.Cos(ang) + b * Mathf.Sin(ang);
                Vector3 pos = at + d * 0.45f;
                // side is the negated ring tangent at ang. The three points form a V with its tip
                // on the ring and arms 0.12 up and 0.08 to each side.
                Vector3 side = -(a * -Mathf.Sin(ang) + b * Mathf.Cos(ang));
                arrows[i].SetPosition(0, pos + Vector3.up * 0.12f + side * 0.08f);
                arrows[i].SetPosition(1, pos);
                arrows[i].SetPosition(2, pos + Vector3.up * 0.12f - side * 0.08f);
                Fx.SetLine(arrows[i], Color.white, fade, 0.03f);
            }
            return true;
        }
    }

    /// <summary>A crimson ball that crosses the void with a fire trail and bursts on arrival.</summary>
    internal class ShinjiFireballFx : MayuriAnim
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float radius;
        private FMODUnity.EventReference impact;
        private Transform ball;
        private Material core;
        private Material halo;
        private ParticleSystem flame;
        private bool burst;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.radius = radius;
            this.impact = impact;
            core = Mat(new Color(1f, 0.85f, 0.6f, 1f));
            halo = Mat(new Color(0.95f, 0.15f, 0.08f, 0.55f));
            ball = new GameObject("ball").transform;
            ball.SetParent(transform, false);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.28f, Vector3.zero, core);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, halo);
            flame = Particles("flame", 300, -0.15f);
            // Duration is travel plus 0.8, which leaves time after arrival for the burst.
            Begin(travel + 0.8f);
        }

        protected override bool Tick(float k, float dt)
        {
            // Before arrival the ball sits at t / travel along the straight line. For example,
            // travel 0.5 and t 0.25 give the midpoint.
            if (t < travel)
            {
                Vector3 p = Vector3.Lerp(from, to, t / travel);
                ball.position = p;
                // Scale pulses ±8% at 30 radians per unit of t.
                ball.localScale = Vector3.one * (1f + Mathf.Sin(t * 30f) * 0.08f);
                for (int i = 0; i < 3; i++)
                    Fx.Emit(flame, p + UnityEngine.Random.insideUnitSphere * 0.15f,
                        UnityEngine.Random.insideUnitSphere * 0.6f, UnityEngine.Random.Range(0.15f, 0.3f), 0.35f,
                        UnityEngine.Random.value < 0.5f ? Fx.ShinjiCrimson : Fx.ShinjiEmber);
                return true;
            }
            // The burst flag makes the impact run once, on the first Tick at or after travel.
            // Later Ticks do nothing but return true.
            if (!burst)
            {
                burst = true;
                ball.gameObject.SetActive(false);
                Fx.PlaySound(impact, to);
                Fx.GamePoof(to, radius * 0.6f);
                // 70 burst particles, every third one ember-coloured, with speeds from 1 to 3
                // times the radius.
                for (int i = 0; i < 70; i++)
                    Fx.Emit(flame, to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, radius * 3f),
                        UnityEngine.Random.Range(0.2f, 0.5f), UnityEngine.Random.Range(0.4f, 0.7f),
                        i % 3 == 0 ? Fx.ShinjiEmber : Fx.ShinjiCrimson);
                Fx.Shake(to, radius * 3f, 0.3f);
            }
            return true;
        }
    }

    /// <summary>Thick crimson beam with a ring that opens at its far end.</summary>
    internal class ShinjiCeroFx : MayuriAnim
    {
        private Vector3 from;
        private Vector3 to;
        private float radius;
        private LineRenderer outer;
        private LineRenderer inner;
        private LineRenderer ring;
        private ParticleSystem sparks;

        public void Init(Vector3 from, Vector3 to, float radius)
        {
            this.from = from;
            this.to = to;
            this.radius = radius;
            outer = Line("outer", 2);
            inner = Line("inner", 2, Mat(new Color(0.05f, 0f, 0.02f, 1f)));
            ring = Line("ring", 32);
            sparks = Particles("sparks", 80, 0.2f);
            // The spark burst and the poof run once from Init, not on every Tick.
            for (int i = 0; i < 40; i++)
                Fx.Emit(sparks, to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 7f),
                    UnityEngine.Random.Range(0.06f, 0.15f), 0.5f, i % 2 == 0 ? Fx.ShinjiCrimson : Color.black);
            Fx.GamePoof(to, radius * 0.5f);
            Begin(0.7f);
        }

        protected override bool Tick(float k, float dt)
        {
            // Width starts at 0.5 and shrinks linearly to 0 as k goes from 0 to 1, plus a ±0.04
            // flicker. The Max(0, ...) calls below keep the flicker from making it negative near
            // the end.
            float wave = Mathf.Lerp(0.5f, 0f, k) + Mathf.Sin(t * 60f) * 0.04f;
            Straight(outer, from, to);
            Straight(inner, from, to);
            Fx.SetLine(outer, Fx.ShinjiCrimson, 1f - k * 0.6f, Mathf.Max(0f, wave));
            // The black core is 0.4 of the outer width and fades out fully. The crimson outer beam
            // still has 0.4 alpha at k = 1.
            Fx.SetLine(inner, Color.black, 1f - k, Mathf.Max(0f, wave * 0.4f));
            Camera cam = Camera.main;
            // The ring is laid out at right angles to the line from the camera to the far end, so
            // it faces the viewer. With no main camera, world forward is used.
            Vector3 toward = cam != null ? (to - cam.transform.position).normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(toward, Vector3.up).normalized;
            // When toward is vertical the cross product vanishes, so world right stands in.
            if (right.sqrMagnitude < 0.001f) right = Vector3.right;
            // The radius opens as sqrt(k), fast at first. For example, k 0.25 already gives half
            // the radius.
            Ring(ring, to, right, Vector3.Cross(toward, right).normalized, radius * Mathf.Sqrt(k));
            Fx.SetLine(ring, Fx.ShinjiCrimson, 1f - k, 0.12f);
            return true;
        }
    }

    /// <summary>White doll mask that appears on the shikigami while it watches. Hidden from
    /// the local player, who otherwise stares straight into it.</summary>
    internal class ShinjiMaskFx : MayuriAnim
    {
        private Pawn pawn;
        private Transform mask;
        private Material white;
        private ParticleSystem wisps;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            white = Mat(new Color(0.96f, 0.95f, 0.92f, 1f));
            Material dark = Mat(new Color(0.05f, 0.02f, 0.02f, 1f));
            mask = new GameObject("mask").transform;
            mask.SetParent(transform, false);
            // The face is a flattened sphere with two angled eye slits and a mouth slit at -z.
            // Tick points local +z along -face, so the slits end up on the outward side.
            Fx.Part(mask, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.24f, 0.3f, 0.07f), Vector3.zero, white);
            Fx.Part(mask, PrimitiveType.Cube, new Vector3(0.055f, 0.04f, -0.033f), new Vector3(0.07f, 0.015f, 0.01f),
                new Vector3(0f, 0f, -10f), dark);
            Fx.Part(mask, PrimitiveType.Cube, new Vector3(-0.055f, 0.04f, -0.033f), new Vector3(0.07f, 0.015f, 0.01f),
                new Vector3(0f, 0f, 10f), dark);
            Fx.Part(mask, PrimitiveType.Cube, new Vector3(0f, -0.08f, -0.033f), new Vector3(0.1f, 0.01f, 0.01f),
                Vector3.zero, dark);
            wisps = Particles("wisps", 150, -0.1f);
            Begin(seconds);
        }

        protected override bool Tick(float k, float dt)
        {
            // Returns false once the pawn is gone or dead.
            if (pawn == null || pawn.IsDead) return false;
            // Only the local player's own pawn, while in first person, hides the mask and its
            // wisps.
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            mask.gameObject.SetActive(!firstPerson);
            Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
            Vector3 face = Bones.Facing(pawn);
            // The mask is placed 0.13 ahead of the head along the facing and 0.02 up.
            mask.position = head + face * 0.13f + Vector3.up * 0.02f;
            mask.rotation = Quaternion.LookRotation(-face);
            // Wisps come at about 25 per second while the mask is visible.
            if (!firstPerson && UnityEngine.Random.value < dt * 25f)
                Fx.Emit(wisps, mask.position + UnityEngine.Random.insideUnitSphere * 0.15f,
                    Vector3.up * 0.4f - face * 0.2f, UnityEngine.Random.Range(0.06f, 0.14f), 0.7f,
                    UnityEngine.Random.value < 0.6f ? Fx.ShinjiCrimson : Color.black);
            return true;
        }

        protected override void OnDestroy()
        {
            // On destruction, 18 white particles scatter from the mask's last position if the mask
            // and wisps still exist. The base cleanup runs afterwards.
            if (mask != null && wisps != null)
                for (int i = 0; i < 18; i++)
                    Fx.Emit(wisps, mask.position, UnityEngine.Random.onUnitSphere * 1.5f, 0.06f, 0.6f,
                        new Color(0.96f, 0.95f, 0.92f, 1f));
            base.OnDestroy();
        }
    }

    /// <summary>Ring over the victims that says the radius just stopped being the cage's edge.</summary>
    internal class ShinjiFlipFx : MayuriAnim
    {
        private Vector3 center;
        private float radius;
        private LineRenderer ring;
        private LineRenderer ring2;
        private ParticleSystem haze;

        public void Init(Vector3 center, float radius)
        {
            this.center = center + Vector3.up * 0.1f;
            this.radius = radius;
            ring = Line("ring", 64);
            ring2 = Line("ring2", 64);
            haze = Particles("haze", 300, -0.02f);
            Begin(2.2f);
        }

        protected override bool Tick(float k, float dt)
        {
            // The upper ring flips 180 degrees about x, eased by SmoothStep, and finishes at k = 1
            // / 1.6 = 0.625.
            float ang = Mathf.SmoothStep(0f, 180f, Mathf.Clamp01(k * 1.6f));
            Quaternion tilt = Quaternion.AngleAxis(ang, Vector3.right);
            // Both rings reach full radius by k = 0.25.
            float now = radius * Mathf.Clamp01(k * 4f);
            // During the flip the upper ring lifts by up to 0.3 × radius at 90 degrees and settles
            // back by 180.
            Ring(ring, center + Vector3.up * radius * 0.3f * Mathf.Sin(ang * Mathf.Deg2Rad),
                tilt * Vector3.right, tilt * Vector3.forward, now);
            // The second ring stays flat at 98% of the current radius.
            Ring(ring2, center, Vector3.right, Vector3.forward, now * 0.98f);
            Fx.SetLine(ring, Fx.ShinjiPink, 1f - k, 0.15f);
            Fx.SetLine(ring2, Color.white, (1f - k) * 0.5f, 0.06f);
            // In the first half, a Tick emits one falling haze particle with 90% chance. Each
            // particle is placed within the radius horizontally and 0–2 units above the centre.
            if (k < 0.5f && UnityEngine.Random.value < 0.9f)
            {
                Vector3 p = center + UnityEngine.Random.insideUnitSphere * radius;
                p.y = center.y + UnityEngine.Random.Range(0f, 2f);
                Fx.Emit(haze, p, Vector3.down * 0.3f, UnityEngine.Random.Range(0.6f, 1.4f), 1.2f,
                    new Color(1f, 0.7f, 0.86f, 0.18f));
            }
            return true;
        }
    }

    /// <summary>Three claws across the shikigami's own path when it punches through a wall.</summary>
    internal class ShinjiBlowFx : MayuriAnim
    {
        private Vector3 from;
        private Vector3 to;
        private readonly LineRenderer[] claws = new LineRenderer[3];

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;
            for (int i = 0; i < claws.Length; i++) claws[i] = Line("claw" + i, 2);
            Begin(0.35f);
        }

        protected override bool Tick(float k, float dt)
        {
            Vector3 fwd = to - from;
            // side is horizontal and perpendicular to the path. A zero-length path uses world
            // forward.
            Vector3 side = Vector3.Cross(Vector3.up, fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward);
            for (int i = 0; i < 3; i++)
            {
                // Offsets of -0.15, 0 and 0.15 along side give three parallel claws at the
                // destination. Each spans 0.8 vertically, with its lower end 0.2 further along the
                // path; the middle one is crimson.
                Vector3 o = side * (i - 1) * 0.15f;
                claws[i].SetPosition(0, to + o + Vector3.up * 0.4f);
                claws[i].SetPosition(1, to + o - Vector3.up * 0.4f + fwd.normalized * 0.2f);
                Fx.SetLine(claws[i], i == 1 ? Fx.ShinjiCrimson : Fx.ShinjiPink, 1f - k, 0.05f);
            }
            return true;
        }
    }
}
