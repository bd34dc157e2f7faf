/*
 * Builds clock-themed spell effects from LineRenderers, primitives and particles, each a component
 * that sets itself up in Init, animates itself from elapsed time in Update, and destroys its
 * GameObject when its time runs out or a round starts or ends. JuliusClock is the shared piece:
 * Build lays out a rim, twelve marks and two hands in its root's local XY plane, SetHands turns
 * the hands by fractions of a turn, Color sets line colours and widths, and Face points the root's
 * forward along the view ray. The bomb, stasis, rewind and stop effects place clocks and drive
 * their hands, while the boom and acceleration effects draw rings through CharmyShared. Every Init
 * subscribes to RoundEvents, each OnDestroy unsubscribes, and the effects that create materials
 * destroy them there too.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// One clock face on its own local plane: a rim, twelve marks, two hands.
    /// </summary>
    internal class JuliusClock
    {
        /// <summary>
        /// Root carries rotation and scale for the whole face; all four lines are its children,
        /// drawn in its local space.
        /// </summary>
        public Transform Root;
        public LineRenderer Rim, Marks, Long, Short;
        public float Radius;

        public static JuliusClock Build(Transform parent, float radius)
        {
            var c = new JuliusClock { Radius = radius };
            c.Root = new GameObject("clock").transform;
            c.Root.SetParent(parent, false);
            // The rim is 40 points starting at +X and going counter-clockwise, closed by loop.
            c.Rim = Local(c.Root, "rim", 40);
            c.Rim.loop = true;
            for (var i = 0; i < 40; i++)
            {
                var a = i / 40f * Mathf.PI * 2f;
                c.Rim.SetPosition(i, new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * radius);
            }
            // Marks is one line of 48 points, with each mark going out, in, in, out, so the joins
            // between marks run along the rim at 0.95. Angles go from +Y towards +X like a clock
            // face, so mark 0 is at the top. Marks where i is divisible by 3 (12, 3, 6 and 9
            // o'clock) reach in to 0.72 of the radius, and the rest to 0.84.
            c.Marks = Local(c.Root, "marks", 4 * 12);
            for (var i = 0; i < 12; i++)
            {
                var a = i / 12f * Mathf.PI * 2f;
                var d = new Vector3(Mathf.Sin(a), Mathf.Cos(a), 0f);
                var inner = i % 3 == 0 ? 0.72f : 0.84f;
                c.Marks.SetPosition(i * 4, d * radius * 0.95f);
                c.Marks.SetPosition(i * 4 + 1, d * radius * inner);
                c.Marks.SetPosition(i * 4 + 2, d * radius * inner);
                c.Marks.SetPosition(i * 4 + 3, d * radius * 0.95f);
            }
            c.Long = Local(c.Root, "long", 2);
            c.Short = Local(c.Root, "short", 2);
            // Both hands start pointing straight up, so the lines have valid points before an
            // effect first sets them.
            c.SetHands(0f, 0f);
            return c;
        }

        /// <summary>
        /// Lines use the root's local space and align to its Z axis, so they lie in the face plane
        /// and follow Root's rotation and scale.
        /// </summary>
        static LineRenderer Local(Transform parent, string name, int n)
        {
            var l = Fx.NewLine(parent, name);
            l.useWorldSpace = false;
            l.positionCount = n;
            l.alignment = LineAlignment.TransformZ;
            return l;
        }

        /// <summary>Hands as fractions of a turn.</summary>
        public void SetHands(float longTurn, float shortTurn)
        {
            // The angle convention matches the marks: 0 points up and 0.25 points to +X, so (0.25,
            // 0.5) puts the long hand at three and the short at six. The long hand is 0.85 of the
            // radius, the short 0.55.
            float l = longTurn * Mathf.PI * 2f, s = shortTurn * Mathf.PI * 2f;
            Long.SetPosition(0, Vector3.zero);
            Long.SetPosition(1, new Vector3(Mathf.Sin(l), Mathf.Cos(l), 0f) * Radius * 0.85f);
            Short.SetPosition(0, Vector3.zero);
            Short.SetPosition(1, new Vector3(Mathf.Sin(s), Mathf.Cos(s), 0f) * Radius * 0.55f);
        }

        public void Color(Color c, float alpha, float scale)
        {
            // Scale multiplies only the widths; the marks get 0.9 of the alpha, and both hands use
            // JuliusPale whatever c is.
            Fx.SetLine(Rim, c, alpha, 0.05f * scale);
            Fx.SetLine(Marks, c, alpha * 0.9f, 0.035f * scale);
            Fx.SetLine(Long, Fx.JuliusPale, alpha, 0.045f * scale);
            Fx.SetLine(Short, Fx.JuliusPale, alpha, 0.065f * scale);
        }

        /// <summary>Turn the clock's face towards the camera, so it reads as a clock.</summary>
        public void Face(Vector3 at)
        {
            // With no main camera or no Root, the rotation is left as it was; the sqrMagnitude
            // test avoids a zero look direction when the camera is at the point.
            var cam = Camera.main;
            if (cam == null || Root == null) return;
            var d = at - cam.transform.position;
            if (d.sqrMagnitude > 0.0001f) Root.rotation = Quaternion.LookRotation(d.normalized, Vector3.up);
        }
    }

    /// <summary>The bomb as a clock: the hands race to the detonation, ticks burst on each mark.</summary>
    internal class JuliusBombFx : MonoBehaviour
    {
        /// <summary>
        /// A nonzero id makes the bomb follow the centre CharmyShared.Center reports for it, 0.9
        /// up; id 0 keeps the initial point, 0.3 up.
        /// </summary>
        uint id;
        Vector3 at;
        float fuse, t;
        JuliusClock clock;
        ParticleSystem ticks;
        int lastTick = -1;

        public void Init(uint id, Vector3 at, float fuse)
        {
            this.id = id;
            this.at = at;
            // The fuse has a floor of 0.2 s, so the division by fuse in Update never uses zero or
            // a negative value.
            this.fuse = Mathf.Max(0.2f, fuse);
            clock = JuliusClock.Build(transform, 0.55f);
            ticks = Fx.NewParticles(transform, "ticks", 100, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The bomb lingers 0.05 s past the fuse, when p is just above 1.
            if (t >= fuse + 0.05f)
            {
                Destroy(gameObject);
                return;
            }
            if (id != 0u && CharmyShared.Center(id, out var c)) at = c;
            var center = at + Vector3.up * (id != 0u ? 0.9f : 0.3f);
            transform.position = center;
            clock.Face(center);
            // p runs from 0 to 1 over the fuse: the long hand makes one full turn and the short
            // hand one twelfth, like an hour hand passing one mark.
            var p = t / fuse;
            // Hands race to the detonation.
            clock.SetHands(p, p / 12f);
            // The pulse is a sine whose frequency rises from 6 to 30 rad/s as p grows, with
            // negative halves clamped to zero, so the clock swells by up to 12% × p; at p = 0.5
            // the peak is 1.06.
            var s = 1f + Mathf.Max(0f, Mathf.Sin(t * Mathf.Lerp(6f, 30f, p))) * 0.12f * p;
            clock.Root.localScale = Vector3.one * Mathf.Clamp01(t / 0.2f) * s;
            clock.Color(Color.Lerp(Fx.JuliusGold, new Color(1f, 0.35f, 0.2f, 1f), p * p), 1f, 1f);
            // tick = floor(12p) changes each time the long hand passes a twelfth, and on the first
            // frame as well, since lastTick starts at -1; each change emits four gold sparks.
            var tick = Mathf.FloorToInt(p * 12f);
            if (tick != lastTick)
            {
                lastTick = tick;
                for (var i = 0; i < 4; i++)
                    Fx.Emit(ticks, center, Random.insideUnitSphere * 0.8f, 0.06f, 0.3f, Fx.JuliusGold);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>Detonation: a flash ball, spinning shards, a rim that strikes outwards.</summary>
    internal class JuliusBoomFx : MonoBehaviour
    {
        float radius, t;
        Transform flash;
        Material flashMat, bitMat;
        LineRenderer ring;
        readonly System.Collections.Generic.List<Bit> bits = new System.Collections.Generic.List<Bit>();

        /// <summary>
        /// Pairs a shard's transform with its current velocity, which Update integrates.
        /// </summary>
        class Bit
        {
            public Transform T;
            public Vector3 V;
        }

        public void Init(Vector3 at, float radius)
        {
            this.radius = radius;
            transform.position = at;
            flashMat = Fx.Tinted(new Color(1f, 0.9f, 0.6f, 0.8f));
            flash = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.2f, Vector3.zero, flashMat).transform;
            bitMat = Fx.Solid(Fx.JuliusGold, 0.8f, false);
            for (var i = 0; i < 14; i++)
            {
                var b = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.14f, 0.02f, 0.14f),
                    Random.insideUnitSphere * 180f, bitMat).transform;
                // Shards leave at 4–9 units/s in a random direction, plus 2 upwards.
                bits.Add(new Bit { T = b, V = Random.onUnitSphere * Random.Range(4f, 9f) + Vector3.up * 2f });
            }
            ring = CharmyShared.Ring(transform, "ring", 48);
            ring.sharedMaterial = Fx.SoftLine;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The whole detonation lasts 0.9 s, and p = t / 0.9.
            if (t >= 0.9f)
            {
                Destroy(gameObject);
                return;
            }
            var p = t / 0.9f;
            // The flash grows to 1.6 × radius with a square-root ease over 0.25 s, while its alpha
            // fades from 0.8 to zero over 0.35 s, so it vanishes soon after reaching full size.
            if (flash != null) flash.localScale = Vector3.one * radius * 1.6f * Mathf.Sqrt(Mathf.Clamp01(t / 0.25f));
            Fx.SetColor(flashMat, new Color(1f, 0.9f, 0.6f, 0.8f * (1f - Mathf.Clamp01(t / 0.35f))));
            CharmyShared.ViewAxes(transform.position, out var right, out var up);
            // The ring lies in the plane of ViewAxes's two vectors and expands by sqrt(p): half
            // the radius at p = 0.25.
            CharmyShared.SetRing(ring, transform.position, right, up, radius * Mathf.Sqrt(p), 0f);
            Fx.SetLine(ring, Fx.JuliusGold, 1f - p, 0.3f);
            foreach (var b in bits)
            {
                if (b.T == null) continue;
                // Half gravity gives the shards a slow arc; they spin about their own up axis at
                // 900°/s and shrink linearly to nothing by the end.
                b.V += Physics.gravity * 0.5f * Time.deltaTime;
                b.T.position += b.V * Time.deltaTime;
                b.T.Rotate(Vector3.up, 900f * Time.deltaTime, Space.Self);
                b.T.localScale = new Vector3(0.14f, 0.02f, 0.14f) * (1f - p);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Both materials are created in Init for this effect alone, so they are destroyed with
            // it.
            if (flashMat != null) Destroy(flashMat);
            if (bitMat != null) Destroy(bitMat);
        }
    }

    /// <summary>Stasis: the target held in a shell between two clocks.</summary>
    internal class JuliusStasisFx : MonoBehaviour
    {
        uint id;
        float until, t;
        /// <summary>
        /// Default size when no NPC or renderer is found; otherwise Init uses the magnitude of the
        /// renderer's bounds extents, clamped to 0.8–3.
        /// </summary>
        float size = 1.2f;
        Transform shell;
        Material shellMat;
        JuliusClock clockA, clockB;
        ParticleSystem motes;

        public void Init(uint id, Vector3 at, float seconds)
        {
            this.id = id;
            until = Time.time + seconds;
            transform.position = at;
            var n = CharmyShared.Npc(id);
            if (n != null)
            {
                var r = n.GetComponentInChildren<Renderer>();
                if (r != null) size = Mathf.Clamp(r.bounds.extents.magnitude, 0.8f, 3f);
            }
            shellMat = Fx.Tinted(new Color(1f, 0.85f, 0.45f, 0.22f));
            shell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, shellMat).transform;
            // Two clocks slightly larger and smaller than size, tilted on different axes so their
            // faces cross around the body.
            clockA = JuliusClock.Build(transform, size * 1.05f);
            clockB = JuliusClock.Build(transform, size * 0.95f);
            clockA.Root.localRotation = Quaternion.Euler(70f, 20f, 0f);
            clockB.Root.localRotation = Quaternion.Euler(-60f, 110f, 0f);
            clockA.SetHands(0.12f, 0.3f);
            clockB.SetHands(0.62f, 0.8f);
            motes = Fx.NewParticles(transform, "motes", 200, 0f);
            // Forty motes are emitted once with zero velocity and a lifetime equal to the stasis
            // duration, scattered within size of the start point.
            for (var i = 0; i < 40; i++)
                Fx.Emit(motes, at + Random.insideUnitSphere * size, Vector3.zero,
                    Random.Range(0.04f, 0.09f), seconds,
                    Random.value < 0.5f ? Fx.JuliusGold : Fx.JuliusPale);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            var left = until - Time.time;
            var npc = CharmyShared.Npc(id);
            // The stasis ends when its time runs out or the NPC is missing or killed.
            if (left <= 0f || npc == null || npc.IsKilled)
            {
                Destroy(gameObject);
                return;
            }
            // Follow the body.
            transform.position = npc.CenterPosition;
            // The shell grows with a smoothstep over 0.35 s to a scale of 2.3 × size, and
            // everything fades over the last 0.4 s.
            var p = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.35f));
            var fade = Mathf.Clamp01(left / 0.4f);
            if (shell != null) shell.localScale = Vector3.one * size * 2.3f * p;
            Fx.SetColor(shellMat, new Color(1f, 0.85f, 0.45f, 0.22f * fade));
            // The hands only start to creep in the last second.
            var moving = Mathf.Clamp01(1f - left) * t * 0.2f;
            // moving is zero until one second is left, then grows as (1 − left) × t × 0.2, so its
            // value depends on the total duration: with 0.5 s left at t = 3 it is 0.3 of a turn.
            // The two clocks turn in opposite directions.
            clockA.SetHands(0.12f + moving, 0.3f + moving / 12f);
            clockB.SetHands(0.62f - moving, 0.8f - moving / 12f);
            clockA.Color(Fx.JuliusGold, fade * p, 1.2f);
            clockB.Color(Fx.JuliusCyan, fade * p * 0.8f, 1f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (shellMat != null) Destroy(shellMat);
        }
    }

    /// <summary>Acceleration: a golden wave over the party, a ring and a turning hand at each one's feet.</summary>
    internal class JuliusAccelFx : MonoBehaviour
    {
        float radius, seconds, t;
        /// <summary>
        /// caught, feet and hands are parallel lists: index i of each belongs to the same player.
        /// </summary>
        readonly System.Collections.Generic.List<YAPYAP.Pawn> caught = new System.Collections.Generic.List<YAPYAP.Pawn>();
        readonly System.Collections.Generic.List<LineRenderer> feet = new System.Collections.Generic.List<LineRenderer>();
        readonly System.Collections.Generic.List<LineRenderer> hands = new System.Collections.Generic.List<LineRenderer>();
        LineRenderer wave;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.radius = radius;
            this.seconds = seconds;
            transform.position = at + Vector3.up * 0.05f;
            wave = CharmyShared.Ring(transform, "wave", 64);
            wave.sharedMaterial = Fx.SoftLine;
            foreach (var p in ShadowHelpers.Players())
            {
                // Players are chosen once, at cast: alive and within radius of at by a
                // squared-distance test; anyone entering later is not added.
                if (p == null || p.IsDead || (p.transform.position - at).sqrMagnitude > radius * radius) continue;
                caught.Add(p);
                feet.Add(CharmyShared.Ring(transform, "feet", 32));
                var h = Fx.NewLine(transform, "hand");
                hands.Add(h);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= seconds)
            {
                Destroy(gameObject);
                return;
            }
            CharmyShared.Flat(out var right, out var up);
            // The wave expands by sqrt(p) over 0.6 s, then is disabled.
            var p = Mathf.Clamp01(t / 0.6f);
            if (p < 1f)
            {
                CharmyShared.SetRing(wave, transform.position, right, up, radius * Mathf.Sqrt(p), 0f);
                Fx.SetLine(wave, Fx.JuliusGold, 1f - p, 0.3f);
            }
            else wave.enabled = false;
            // held fades in over the first 0.3 s and out over the last 0.6 s; with seconds = 5 at
            // t = 4.7 it is 0.5.
            var held = Mathf.Clamp01((seconds - t) / 0.6f) * Mathf.Clamp01(t / 0.3f);
            for (var i = 0; i < caught.Count; i++)
            {
                var pw = caught[i];
                if (pw == null || pw.IsDead)
                {
                    // A dead or destroyed player keeps its index with both lines disabled, so the
                    // three lists stay aligned.
                    feet[i].enabled = hands[i].enabled = false;
                    continue;
                }
                var at = pw.transform.position + Vector3.up * 0.06f;
                CharmyShared.SetRing(feet[i], at, right, up, 0.6f, 0f);
                Fx.SetLine(feet[i], Fx.JuliusGold, held * 0.8f, 0.04f);
                // One hand sweeping round the ring.
                var a = t * 12f + i;
                // The hand angle advances 12 rad/s, offset by the index so the hands are out of
                // step; it uses the ring's own right/up basis and reaches 0.55, inside the 0.6
                // ring.
                hands[i].SetPosition(0, at);
                hands[i].SetPosition(1, at + (right * Mathf.Sin(a) + up * Mathf.Cos(a)) * 0.55f);
                Fx.SetLine(hands[i], Fx.JuliusPale, held, 0.035f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>Rewind: a clock turning backwards around Julius, streaks drawn inwards.</summary>
    internal class JuliusRewindFx : MonoBehaviour
    {
        YAPYAP.Pawn pawn;
        float t;
        JuliusClock clock;
        ParticleSystem streaks;

        public void Init(YAPYAP.Pawn pawn)
        {
            this.pawn = pawn;
            clock = JuliusClock.Build(transform, 0.9f);
            streaks = Fx.NewParticles(transform, "streaks", 300, -0.2f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The effect lasts 1.6 s, or ends early if the pawn is gone.
            if (pawn == null || t >= 1.6f)
            {
                Destroy(gameObject);
                return;
            }
            var scale = PawnScaleFx.Of(pawn);
            var c = pawn.transform.position + Vector3.up * 1.1f * scale;
            transform.position = c;
            // The root is pitched 90° to lie flat and yaws backwards at 90°/s, and both hands run
            // backwards, the long one at 2.5 turns per second.
            clock.Root.rotation = Quaternion.Euler(90f, t * -90f, 0f);
            clock.SetHands(-t * 2.5f, -t * 0.4f);
            var p = t / 1.6f;
            // Alpha is sin(p·π): zero at the start and end, and 1 halfway through, at 0.8 s.
            clock.Color(Fx.JuliusCyan, Mathf.Sin(p * Mathf.PI), scale);
            for (var i = 0; i < 3; i++)
            {
                // Three streaks per frame start up to 1.5 × scale away and 0.8 below the centre,
                // with a velocity of twice their offset to it, so that velocity alone would bring
                // them to the centre in 0.5 s, the lifetime passed to Emit.
                var from = c + Random.insideUnitSphere * 1.5f * scale + Vector3.down * 0.8f;
                Fx.Emit(streaks, from, (c - from) * 2f, Random.Range(0.04f, 0.08f), 0.5f,
                    Random.value < 0.5f ? Fx.JuliusCyan : Fx.JuliusPale);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>Time Stop: a pale wave over the ground, a giant clock in the sky.</summary>
    internal class JuliusStopFx : MonoBehaviour
    {
        float radius, seconds, t;
        LineRenderer wave, wave2;
        JuliusClock clock;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.radius = radius;
            this.seconds = seconds;
            transform.position = at;
            wave = CharmyShared.Ring(transform, "wave", 96);
            wave2 = CharmyShared.Ring(transform, "wave2", 96);
            wave.sharedMaterial = Fx.SoftLine;
            clock = JuliusClock.Build(transform, 2.2f);
            // The clock hangs 4 units above the wave's centre.
            clock.Root.localPosition = Vector3.up * 4f;
            clock.SetHands(0f, 0.25f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= seconds)
            {
                Destroy(gameObject);
                return;
            }
            CharmyShared.Flat(out var right, out var up);
            // Both waves grow linearly over 1.2 s; the second floats 1.2 higher at 0.97 of the
            // radius.
            var p = Mathf.Clamp01(t / 1.2f);
            var at = transform.position + Vector3.up * 0.1f;
            CharmyShared.SetRing(wave, at, right, up, radius * p, 0f);
            CharmyShared.SetRing(wave2, at + Vector3.up * 1.2f, right, up, radius * p * 0.97f, 0f);
            // The main wave's alpha goes from 0.95 down to 0.05, never vanishing while the effect
            // lasts.
            Fx.SetLine(wave, new Color(0.8f, 0.78f, 0.72f, 1f), (1f - p) * 0.9f + 0.05f, 0.6f);
            Fx.SetLine(wave2, Fx.JuliusGold, (1f - p) * 0.6f, 0.08f);
            // The clock fades in with the freeze and out before release.
            var fade = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((seconds - t) / 0.6f);
            clock.Face(clock.Root.position);
            // late is zero until the last second, then rises to 1, moving the long hand 0.2 of a
            // turn and the short hand 0.02.
            var late = Mathf.Clamp01(1f - (seconds - t));
            clock.SetHands(late * 0.2f, 0.25f + late * 0.02f);
            clock.Color(Fx.JuliusPale, fade * 0.7f, 2.5f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
