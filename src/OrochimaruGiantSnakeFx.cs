/*
 * Runs one giant snake per Spell. Erupt sinks any snake still live for that spell, creates a new
 * one and records it in the static Active map; For hands callers the live one so they can send
 * Move, Squeeze, Release and Sink. Each LateUpdate advances the current mode, which moves only
 * headPos. Record then adds it to the trail, Place lays the body along that trail, and Animate
 * drives the jaw, tongue and dust. A snake leaves Active when it starts sinking or is destroyed,
 * and it destroys itself once the body has gone underground.
 */
using FMODUnity;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Orochimaru's giant snake (Kuchiyose no Jutsu). A vast snake rises from a gash in the ground and
    // stays in the world. After rising it sits coiled in place; it only moves when told to, gliding
    // toward a given spot with a side-to-side sway. Squeeze coils it around a target and clenches.
    // Sinks back into the earth when its duration runs out.
    //
    // Spine: the head is the only thing that is steered. Every frame its position is recorded
    // onto a trail, and the body segments are laid back along that trail at a fixed spacing behind
    // the head, each one turned to face the segment in front of it. The trail is trimmed to a
    // little more than the body's length.
    internal class OrochimaruGiantSnakeFx : MonoBehaviour
    {
        /// <summary>
        /// Also sets the trail length Record keeps and how long the Sinking mode lasts before the
        /// object is destroyed.
        /// </summary>
        private const int Segments = 34; // body segments
        private const float Spacing = 0.42f; // metres between successive segment centres, before scaling
        private const float HeadHeight = 0.55f; // head height above the ground, before scaling

        /// <summary>
        /// Erupting moves to Idle by itself once the rise ends, and Moving moves to Idle on
        /// arrival. Coiling lasts until Release, or until its target is lost or killed. Sinking
        /// always ends in Destroy.
        /// </summary>
        private enum Mode { Erupting, Moving, Idle, Coiling, Sinking }

        /// <summary>
        /// Holds at most one snake per spell. Sink and OnDestroy remove an entry only while it
        /// still points at that instance, so an old snake never removes the replacement that Erupt
        /// registered.
        /// </summary>
        private static readonly Dictionary<Spell, OrochimaruGiantSnakeFx> Active = new Dictionary<Spell, OrochimaruGiantSnakeFx>();

        private Spell spell;
        private Transform caster;
        private float size = 1f;
        /// <summary>
        /// Total seconds alive; drives the idle sway and the squeeze ripple along the body.
        /// </summary>
        private float t;
        /// <summary>
        /// LateUpdate forces Sink once Time.time passes this.
        /// </summary>
        private float until;
        private Mode mode;
        /// <summary>
        /// Seconds since the current mode began. Every mode change resets it, and so does the
        /// moment of the burst.
        /// </summary>
        private float modeT;

        // rising
        private Vector3 hole;
        /// <summary>
        /// Wait before the ground bursts open; never below 0.05 s.
        /// </summary>
        private float eruptDelay;
        /// <summary>
        /// False until the hole opens. Until then Sink destroys the object outright and Move forces
        /// the burst.
        /// </summary>
        private bool burst;

        // head
        private Vector3 headPos;
        private Vector3 headDir = Vector3.forward;
        /// <summary>
        /// Rest point for the head in Idle. It already includes HeadHeight and is set by Burst, at
        /// the end of the rise, at the end of a move and by StopCoiling.
        /// </summary>
        private Vector3 idleBase;
        private float rear; // 0 level .. 1 reared high, as a live snake coils before it strikes

        // moving
        private Vector3 moveFrom;
        private Vector3 moveTo;
        private float moveTime;
        /// <summary>
        /// Phase of the sideways sway while moving; it grows with the distance travelled.
        /// </summary>
        private float wave;

        // coiling
        private Transform coilTarget;
        /// <summary>
        /// Tells a coil around a target that has since vanished, which must end, from a coil around
        /// a bare point, which has no target to lose.
        /// </summary>
        private bool coilHadTarget;
        private Vector3 coilCenter;
        private float coilRadius = 1f;
        private float coilHeight = 1.6f;
        /// <summary>
        /// Radians around coilCenter, measured in the x-z plane from +x toward +z.
        /// </summary>
        private float coilAngle;
        /// <summary>
        /// Set to 1 by a squeeze pulse and decayed at 2.5 per second, so it reaches 0 after 0.4 s.
        /// </summary>
        private float squeeze;

        /// <summary>
        /// Jaw opening from 0 to 1 (32 degrees at 1), decayed at 1.5 per second.
        /// </summary>
        private float jawOpen;
        private float nextTongue;
        /// <summary>
        /// Starts far in the past so that no flick shows before the first scheduled one.
        /// </summary>
        private float tongueAt = -10f;
        /// <summary>
        /// Starts at 0, so the first Erupting frame rumbles at once.
        /// </summary>
        private float nextRumble;

        private EventReference impact;
        private EventReference rumble;

        // spine drawing
        private Transform[] segs; // length Segments
        private float[] radii;    // length Segments, unscaled local scale per segment
        private readonly List<Vector3> trail = new List<Vector3>();

        // parts driven by the scene
        private Transform head;
        private Transform jaw;
        private Transform tongue;
        private ParticleSystem dust;

        /// <summary>
        /// Every material this snake creates, so that OnDestroy can destroy them.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        private readonly List<GameObject> holes = new List<GameObject>();

        /// <summary>
        /// Returns null for a missing, destroyed or sinking snake, so callers treat a sinking snake
        /// as gone. The fx != null test catches an entry whose Unity object has already been
        /// destroyed.
        /// </summary>
        public static OrochimaruGiantSnakeFx For(Spell spell)
        {
            OrochimaruGiantSnakeFx fx;
            if (spell != null && OrochimaruGiantSnakeFx.Active.TryGetValue(spell, out fx) && fx != null && fx.mode != Mode.Sinking)
                return fx;
            return null;
        }

        /// <summary>
        /// Sink removes the old snake's entry first, and then the new snake takes the slot. If the
        /// old one had not burst yet, it is destroyed without a hole.
        /// </summary>
        public static void Erupt(Spell spell, Transform caster, Vector3 spot, float delay, float duration, float size,
                                 EventReference impact, EventReference rumble)
        {
            OrochimaruGiantSnakeFx old = OrochimaruGiantSnakeFx.For(spell);
            if (old != null) old.Sink(old.headPos);

            OrochimaruGiantSnakeFx fx = new GameObject("MOD_GiantSnakeFx").AddComponent<OrochimaruGiantSnakeFx>();
            fx.Init(spell, caster, spot, delay, duration, size, impact, rumble);
            OrochimaruGiantSnakeFx.Active[spell] = fx;
        }

        /// <summary>
        /// Creates a solid material and registers it for clean-up.
        /// </summary>
        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow);
            mats.Add(m);
            return m;
        }

        private void Init(Spell spell, Transform caster, Vector3 spot, float delay, float duration, float size,
                          EventReference impact, EventReference rumble)
        {
            this.spell = spell;
            this.caster = caster;
            // Size is clamped to 0.3–3 and scales every length below.
            this.size = Mathf.Clamp(size, 0.3f, 3f);
            this.impact = impact;
            this.rumble = rumble;
            hole = spot;
            eruptDelay = Mathf.Max(0.05f, delay);
            // The deadline counts the delay as given, plus the duration, plus a 10 s margin.
            until = Time.time + delay + duration + 10f;
            mode = Mode.Erupting;

            // The snake first faces along the caster-to-spot direction, as given by
            // DomainHelpers.Flat. With no caster it faces world forward.
            headDir = caster != null ? DomainHelpers.Flat(spot - caster.position) : Vector3.forward;

            Build();

            // Seed the trail with the whole body lying beneath the hole, so from the very start of
            // the rise the body is the same length as it will be standing and there is nothing to
            // stretch over its first seconds.
            float back = (Segments * Spacing + 1f) * this.size;
            // At size 1, back = 34*0.42+1 = 15.28. d steps down by 0.2 to about 0.08, which gives
            // about 77 points from 16.28 m below the hole up to about 1.08 m below it. The deepest
            // point is added first, so the newest end lies nearest the hole, as Record and Place
            // expect.
            for (float d = back; d >= 0f; d -= 0.2f) trail.Add(hole + Vector3.down * (d + 1f * this.size));
            // One metre (scaled) below the hole, which matches the -1 the rise lerps from.
            headPos = hole + Vector3.down * 1f * this.size;

            // The dust particle system is only built when Fx.LineMaterial is present.
            if (Fx.LineMaterial != null)
            {
                dust = Fx.NewParticles(transform, "dust", 700, -0.02f);
                var size2 = dust.sizeOverLifetime; size2.enabled = true;
                // Each dust particle grows from 0.6 to 1.6 times its start size over its life.
                size2.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            }

            nextTongue = Time.time + 1.5f;
            // Lays the segments along the seeded trail before the first LateUpdate.
            Place();
        }

        // ------------------------------------------------------------------ construction

        private void Build()
        {
            Material body = Mat(new Color(0.24f, 0.30f, 0.13f, 1f), 0.05f);
            Material belly = Mat(new Color(0.09f, 0.11f, 0.05f, 1f), 0.02f);
            Material band = Mat(new Color(0.38f, 0.40f, 0.20f, 1f), 0.05f);
            Material scute = Mat(new Color(0.80f, 0.75f, 0.55f, 1f), 0.06f);
            Material eyeM = Mat(new Color(0.95f, 0.62f, 0.12f, 1f), 0.6f);
            Material pupilM = Mat(new Color(0.02f, 0.02f, 0.02f, 1f), 0f);
            Material fang = Mat(new Color(0.96f, 0.95f, 0.88f, 1f), 0.2f);
            Material maw = Mat(new Color(0.75f, 0.12f, 0.15f, 1f), 0.15f);
            // Only the four skin materials get the shiny finish; eyes, fangs and mouth keep their
            // plain look.
            foreach (Material m in new[] { body, belly, band, scute }) JiraiyaMeshes.Shiny(m, 0.55f, 0f);

            // Body segments, thickest near the front and tapering toward the tail, with darker
            // and banded rings mixed in.
            segs = new Transform[Segments];
            radii = new float[Segments];
            for (int i = 0; i < Segments; i++)
            {
                float u = (float)i / (Segments - 1);
                // At size 1, i=0 gives 0.42. The radius peaks at 0.56 where 1.6u = 0.5 (u ≈ 0.31)
                // and is back to 0.42 from u = 0.625 on.
                float r = Spacing + 0.14f * Mathf.Sin(Mathf.PI * Mathf.Min(1f, u * 1.6f));
                // Past u = 0.6 the radius tapers linearly, with a floor of 15%, so the tail tip
                // (u=1) gets 0.42*0.15 ≈ 0.063.
                if (u > 0.6f) r *= Mathf.Clamp((1f - u) / 0.4f, 0.15f, 1f);
                radii[i] = r;

                // i%4==0 takes priority: i=24 is a belly ring even though 24%7==3. Band rings fall
                // at 3, 10 and 17.
                Material m = (i % 4 == 0) ? belly : (i % 7 == 3 ? band : body);
                Transform seg = new GameObject("seg").transform;
                // Parenting to the snake root means destroying the root removes every part.
                seg.SetParent(transform, false);
                // An ellipsoid for the body of the segment.
                Fx.Part(seg, PrimitiveType.Sphere, Vector3.zero, new Vector3(2f, 1.7f, 2.7f), Vector3.zero, m);
                // The underbelly, a second ellipsoid on the underside.
                Fx.Part(seg, PrimitiveType.Sphere, new Vector3(0f, -0.4f, 0f), new Vector3(1.6f, 0.85f, 2.5f), Vector3.zero, scute);
                segs[i] = seg;
            }

            // Head.
            head = new GameObject("head").transform;
            head.SetParent(transform, false);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.95f, 0.62f, 1.35f), Vector3.zero, body);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, -0.04f, 0.58f), new Vector3(0.72f, 0.42f, 0.66f), Vector3.zero, body);
            Fx.Part(head, PrimitiveType.Sphere, new Vector3(0f, 0.20f, -0.10f), new Vector3(0.70f, 0.30f, 0.9f), Vector3.zero, belly);
            // s runs over -1 and +1, mirroring each part onto the left and right sides.
            for (int s = -1; s <= 1; s += 2)
            {
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(s * 0.34f, 0.17f, 0.38f), Vector3.one * 0.18f, Vector3.zero, eyeM);
                Fx.Part(head, PrimitiveType.Cube, new Vector3(s * 0.41f, 0.17f, 0.41f), new Vector3(0.03f, 0.13f, 0.03f), new Vector3(0f, s * 40f, 0f), pupilM);
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(s * 0.31f, 0.27f, 0.32f), new Vector3(0.20f, 0.07f, 0.24f), Vector3.zero, belly);
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(s * 0.12f, 0.06f, 0.9f), Vector3.one * 0.05f, Vector3.zero, pupilM);
                // The cone is turned from pointing up to pointing down, so the fang hangs below
                // the upper jaw.
                JiraiyaMeshes.ConePart(head, new Vector3(s * 0.2f, -0.17f, 0.75f), Quaternion.FromToRotation(Vector3.up, Vector3.down), new Vector3(0.06f, 0.20f, 0.06f), fang);
            }

            // The jaw pivots at its own origin, behind the snout; Animate pitches it about local
            // x.
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0f, -0.16f, -0.3f);
            Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(0f, -0.04f, 0.62f), new Vector3(0.80f, 0.20f, 1.2f), Vector3.zero, scute);

            tongue = new GameObject("tongue").transform;
            tongue.SetParent(head, false);
            tongue.localPosition = new Vector3(0f, -0.12f, 0.9f);
            Fx.Bone(tongue, Vector3.zero, new Vector3(0f, 0f, 0.45f), 0.035f, maw);
            Fx.Bone(tongue, new Vector3(0f, 0f, 0.43f), new Vector3(0.09f, 0f, 0.62f), 0.025f, maw);
            Fx.Bone(tongue, new Vector3(0f, 0f, 0.43f), new Vector3(-0.09f, 0f, 0.62f), 0.025f, maw);
            // Hidden until it flicks.
            tongue.localScale = Vector3.zero;
        }

        // ------------------------------------------------------------------ commands

        public void Move(Vector3 from, Vector3 to, float time)
        {
            if (mode == Mode.Sinking) return;
            if (mode == Mode.Erupting && !burst) Burst();

            moveFrom = headPos;
            // Stay continuous where we are, but never crawl from a stale position.
            if ((moveFrom - (from + Vector3.up * HeadHeight * size)).sqrMagnitude > 16f) moveFrom = from + Vector3.up * HeadHeight * size;
            // Both ends sit at head height above the given points, so idleBase = moveTo stays
            // correct when the move ends.
            moveTo = to + Vector3.up * HeadHeight * size;
            moveTime = Mathf.Max(0.1f, time);
            coilTarget = null;
            mode = Mode.Moving;
            modeT = 0f;
        }

        /// <summary>
        /// A pulse of 0, or a new or missing target, starts a fresh coil. A pulse above 0 also
        /// clenches at once.
        /// </summary>
        public void Squeeze(uint targetId, Vector3 at, int pulse)
        {
            if (mode == Mode.Sinking) return;

            Transform target = OrochimaruTarget.Find(targetId);

            // With no current target, every call re-centres the coil, on `at` if the id finds
            // nothing.
            if (pulse == 0 || coilTarget == null || coilTarget != target)
            {
                coilTarget = target;
                coilHadTarget = target != null;
                coilCenter = target != null ? target.position : at;
                float h = 0.5f, tall = 1.6f;
                if (target != null)
                {
                    Bounds b = Transmute.BoundsOf(target.gameObject);
                    h = Mathf.Max(b.extents.x, b.extents.z);
                    tall = b.size.y;
                }
                // A target 0.8 m wide and 0.6 m deep at size 1 gives h = 0.4 and a radius of 0.85.
                // With no target, h = 0.5 gives 0.95. The radius is kept between 0.6*size and 3.5.
                coilRadius = Mathf.Clamp(h + 0.45f * size, 0.6f * size, 3.5f);
                coilHeight = Mathf.Clamp(tall, 0.8f, 4f);

                // Roll in from the rim, where it already is, so the coil draws in smoothly.
                Vector3 fromC = DomainHelpers.Flat(headPos - coilCenter);
                // Atan2(z, x) matches the Cos/Sin(x, z) placement in LateUpdate, so the first coil
                // point lies on the head's current bearing from the centre.
                coilAngle = Mathf.Atan2(fromC.z, fromC.x);
                mode = Mode.Coiling;
                modeT = 0f;
            }

            if (pulse > 0)
            {
                // Both squeeze and jawOpen jump to full here and fade back to 0 in LateUpdate.
                squeeze = 1f;
                jawOpen = 1f;
                Fx.PlayQuiet(impact, coilCenter + Vector3.up, 0.8f);
                Fx.Shake(coilCenter, 10f, 0.18f);
                for (int i = 0; i < 25; i++)
                    Fx.Emit(dust, coilCenter + UnityEngine.Random.insideUnitSphere * coilRadius, UnityEngine.Random.insideUnitSphere * 2f, UnityEngine.Random.Range(0.4f, 0.9f), UnityEngine.Random.Range(0.4f, 0.8f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.45f));
            }
        }

        public void Release(Vector3 at)
        {
            // Does nothing outside Coiling.
            if (mode != Mode.Coiling) return;
            StopCoiling();
        }

        /// <summary>
        /// Hands the head back to Idle where it is now, without a jump.
        /// </summary>
        private void StopCoiling()
        {
            coilTarget = null;
            coilHadTarget = false;
            Vector3 g = Combat.FloorBelow(headPos + Vector3.up * 0.2f, null, 6f);
            // Rests on the floor found by Combat.FloorBelow under the head, plus HeadHeight.
            idleBase = new Vector3(headPos.x, g.y, headPos.z) + Vector3.up * HeadHeight * size;
            // Chosen so that Idle's lift, rear*1.1*size, starts at the head's current height. At
            // size 1, a head 1.5 m above the floor gives (1.5-0.55)/1.1 ≈ 0.86. The 0.1 floor
            // guards the division.
            rear = Mathf.Clamp01((headPos.y - idleBase.y) / Mathf.Max(0.1f, 1.1f * size));
            mode = Mode.Idle;
            modeT = 0f;
        }

        /// <summary>
        /// Only the first call acts. It unregisters this snake only if it is still the one recorded
        /// for the spell.
        /// </summary>
        public void Sink(Vector3 at)
        {
            if (mode == Mode.Sinking) return;
            if (spell != null && OrochimaruGiantSnakeFx.Active.TryGetValue(spell, out OrochimaruGiantSnakeFx active) && active == this)
                OrochimaruGiantSnakeFx.Active.Remove(spell);

            // Before the burst nothing is visible, so the snake is removed with no second hole.
            if (mode == Mode.Erupting && !burst) { Destroy(gameObject); return; }

            mode = Mode.Sinking;
            modeT = 0f;

            Vector3 ground = Combat.FloorBelow(headPos + Vector3.up * 0.2f, null, 6f);
            // A second hole opens under the head, where the body goes back down.
            Hole(new Vector3(headPos.x, ground.y, headPos.z));
            jawOpen = 0.6f;
        }

        // ------------------------------------------------------------------ scenery

        private void Hole(Vector3 at)
        {
            GameObject h = new GameObject("hole");
            h.transform.SetParent(transform, false);
            h.transform.position = at;

            Material dark = Fx.Tinted(new Color(0.02f, 0.015f, 0.01f, 0.9f));
            // Fx.Tinted does not go through Mat, so this material is registered by hand.
            mats.Add(dark);
            Material earthM = Mat(new Color(0.30f, 0.24f, 0.17f, 1f), 0.02f);
            Fx.Part(h.transform, PrimitiveType.Cylinder, Vector3.up * 0.03f, new Vector3(2.2f, 0.01f, 2.2f) * size, Vector3.zero, dark);

            // Heaved earth pushed up around the opening.
            for (int i = 0; i < 12; i++)
            {
                // 12 mounds spaced 30 degrees apart, each jittered by up to ±0.2 rad, on a ring
                // 1.25*size from the centre.
                float a = (float)i / 12f * Mathf.PI * 2f + UnityEngine.Random.Range(-0.2f, 0.2f);
                Vector3 pos = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.25f * size;
                Fx.Part(h.transform, PrimitiveType.Cube, pos + Vector3.up * 0.06f, new Vector3(UnityEngine.Random.Range(0.25f, 0.5f), UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.2f, 0.4f)) * size, new Vector3(UnityEngine.Random.Range(-25f, 25f), -a * Mathf.Rad2Deg, UnityEngine.Random.Range(-25f, 25f)), earthM);
            }
            holes.Add(h);

            for (int i = 0; i < 60; i++)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Fx.Emit(dust, at + dir * size + Vector3.up * 0.2f, dir * UnityEngine.Random.Range(1.5f, 4f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2.5f), UnityEngine.Random.Range(0.5f, 1.2f) * size, UnityEngine.Random.Range(0.6f, 1.2f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.55f));
            }
        }

        /// <summary>
        /// Opens the first hole at the spot. idleBase set here is replaced when the rise finishes.
        /// </summary>
        private void Burst()
        {
            burst = true;
            Hole(hole);
            Fx.PlaySound(impact, hole);
            Fx.Shake(hole, 18f, 0.6f);
            idleBase = hole + Vector3.up * HeadHeight * size;
        }

        // ------------------------------------------------------------------ scene

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            modeT += dt;

            // Checked before the mode step, so a timeout is followed by the Sinking step in the
            // same frame.
            if (mode != Mode.Sinking && Time.time > until) Sink(headPos);

            float sc = size;

            switch (mode)
            {
                case Mode.Erupting:
                    if (!burst)
                    {
                        // While waiting to burst, shakes and puffs dust every 0.2 s.
                        if (Time.time >= nextRumble)
                        {
                            nextRumble = Time.time + 0.2f;
                            Fx.Shake(hole, 12f, 0.12f);
                            for (int i = 0; i < 6; i++)
                                Fx.Emit(dust, hole + UnityEngine.Random.insideUnitSphere * 1.2f * sc, Vector3.up * UnityEngine.Random.Range(0.5f, 1.5f), UnityEngine.Random.Range(0.3f, 0.7f), UnityEngine.Random.Range(0.5f, 1f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
                        }
                        if (modeT >= eruptDelay)
                        {
                            Burst();
                            Fx.PlayQuiet(rumble, hole, 0.8f);
                            // Resetting modeT makes the 0.45 s rise start its timing at the burst.
                            modeT = 0f;
                        }
                    }
                    else
                    {
                        // The head rises out of the hole over less than half a second, easing out,
                        // leaning slightly forward, with the body following along the trail.
                        float u = Mathf.Clamp01(modeT / 0.45f);
                        // Ease-out: u = 0.5 gives 0.75, so most of the rise happens early.
                        float ease = 1f - (1f - u) * (1f - u);
                        headPos = hole
                            + Vector3.up * Mathf.Lerp(-1f, 2.2f, ease) * sc
                            + headDir * 0.3f * ease;
                        if (u >= 1f)
                        {
                            mode = Mode.Idle;
                            modeT = 0f;
                            // Idle rests 0.6*size ahead of the hole, reared fully (rear = 1); Idle
                            // then settles rear to 0.8.
                            idleBase = hole + Vector3.up * HeadHeight * sc + headDir * 0.6f * sc;
                            rear = 1f; // a live snake coils before it settles
                        }
                    }
                    break;

                case Mode.Moving:
                {
                    // u runs from 0 to 1 over moveTime.
                    float u = Mathf.Clamp01(modeT / moveTime);
                    Vector3 base2 = Vector3.Lerp(moveFrom, moveTo, u);
                    Vector3 mv = moveTo - moveFrom; mv.y = 0f;
                    // A move with no horizontal length keeps the current heading for the sway
                    // axis.
                    if (mv.sqrMagnitude > 0.0001f) mv.Normalize(); else mv = headDir;
                    Vector3 fwd2 = mv;
                    // Cross(up, forward) is the horizontal right-hand side of the travel
                    // direction.
                    Vector3 side = Vector3.Cross(Vector3.up, fwd2);
                    // One sway cycle per 3*size metres of travel. A 6 m move over 2 s at size 1
                    // runs at 3 m/s, that is 2π rad/s, one swing per second.
                    wave += Vector3.Distance(moveFrom, moveTo) / moveTime * dt * (Mathf.PI * 2f / (3f * sc));
                    // Sway fades in over the first quarter (u=0.1 gives 0.4) and fades out toward
                    // the end, down to 0.2 on arrival.
                    float swayAmt = Mathf.Min(1f, Mathf.Min(u * 4f, (1f - u) * 4f + 0.2f));
                    // The head lowers at 3 per second, from fully reared to level in a third of a
                    // second.
                    rear = Mathf.MoveTowards(rear, 0f, dt * 3f);
                    Vector3 next = base2 + side * Mathf.Sin(wave) * 0.5f * sc * swayAmt + Vector3.up * rear * 1.2f * sc;
                    Vector3 fwd = next - headPos;
                    if (fwd.sqrMagnitude > 1e-6f)
                        headDir = Vector3.Slerp(headDir, DomainHelpers.Flat(fwd), 1f - Mathf.Exp(-dt * 12f));
                    headPos = next;
                    if (u >= 1f) { mode = Mode.Idle; modeT = 0f; idleBase = moveTo; }
                    break;
                }

                // The head hangs above idleBase, swaying ±0.25*size to the side at 1.3 rad/s and
                // ±0.15*size forward and back at 0.7 rad/s.
                case Mode.Idle:
                {
                    rear = Mathf.MoveTowards(rear, 0.8f, dt * 1.5f);
                    Vector3 side = Vector3.Cross(Vector3.up, headDir);
                    headPos = idleBase + Vector3.up * rear * 1.1f * sc + side * Mathf.Sin(t * 1.3f) * 0.25f * sc + headDir * Mathf.Sin(t * 0.7f) * 0.15f * sc;
                    // Looks for the nearest enemy within 12 m on every 15th frame only, and on
                    // those frames turns 30% of the way toward it.
                    NpcBehaviour near = (Time.frameCount % 15 == 0) ? Combat.NearestEnemy(headPos, 12f) : null;
                    if (near != null) headDir = Vector3.Slerp(headDir, DomainHelpers.Flat(near.transform.position - headPos), 0.3f);
                    break;
                }

                case Mode.Coiling:
                {
                    NpcBehaviour tn = coilTarget != null ? coilTarget.GetComponent<NpcBehaviour>() : null;
                    // Ends the coil when a target it had is destroyed or its NPC is killed. The
                    // break skips this frame's coil motion, but Record and Place still run.
                    if ((coilHadTarget && coilTarget == null) || (tn != null && tn.IsKilled)) { StopCoiling(); break; }
                    if (coilTarget != null) coilCenter = coilTarget.position;

                    float tighten = modeT < 0.9f ? 13f : 1.8f;
                    // Angular speed is tighten/radius rad/s, with the radius floored at 0.5. At a
                    // radius of 0.95 that is about 13.7 rad/s (over two turns a second) for the
                    // first 0.9 s, then about 1.9 rad/s.
                    coilAngle += tighten * dt / Mathf.Max(0.5f, coilRadius);

                    float k = Mathf.Clamp01(modeT / 0.9f);
                    float y = Mathf.Lerp(0.3f * sc, coilHeight * 0.85f, k);
                    // After the first 0.9 s the height drifts between 35% and 85% of coilHeight,
                    // with a period of about 4.8 s (2π/1.3).
                    if (modeT > 0.9f) y = Mathf.Lerp(0.35f * coilHeight, coilHeight * 0.85f, 0.5f + 0.5f * Mathf.Sin((modeT - 0.9f) * 1.3f));

                    // A full squeeze pulls the coil in by 12%.
                    float rr = coilRadius * (1f - 0.12f * squeeze);
                    Vector3 next = coilCenter + new Vector3(Mathf.Cos(coilAngle), 0f, Mathf.Sin(coilAngle)) * rr + Vector3.up * y;
                    Vector3 fwd = next - headPos;
                    if (fwd.sqrMagnitude > 1e-6f) headDir = Vector3.Slerp(headDir, DomainHelpers.Flat(fwd), 1f - Mathf.Exp(-dt * 12f));
                    headPos = next;
                    break;
                }

                case Mode.Sinking:
                {
                    // Straight down through its own gash, head first, body following on the trail.
                    headPos += (Vector3.down * 6f + headDir * 1.5f) * sc * dt;
                    // Waits for the whole body length plus 2 m to pass the ground at the sinking
                    // speed, plus 0.4 s. At size 1, (14.28+2)/6+0.4 ≈ 3.1 s. The return skips
                    // Record and Place on the frame of destruction.
                    if (modeT > (Segments * Spacing * sc + 2f) / (6f * sc) + 0.4f) { Destroy(gameObject); return; }
                    break;
                }
            }

            squeeze = Mathf.MoveTowards(squeeze, 0f, dt * 2.5f);
            jawOpen = Mathf.MoveTowards(jawOpen, 0f, dt * 1.5f);
            Record();
            Place();
            Animate(dt);
        }

        // Adds the head position to the trail once it has moved far enough from the last record,
        // then drops the oldest records that lie beyond the body's length plus a margin.
        private void Record()
        {
            // A point is added only after the head has moved 0.12*size, so a still head does not
            // flood the trail.
            if (trail.Count == 0 || (headPos - trail[trail.Count - 1]).sqrMagnitude > 0.12f * 0.12f * size * size)
                trail.Add(headPos);

            // The trail keeps points covering the body length plus a 2 m margin. At size 1 that is
            // 16.28 m.
            float segLen = (Segments * Spacing + 2f) * size;
            float acc = 0f;
            int cut = 0;
            for (int i = trail.Count - 1; i > 0; i--)
            {
                acc += Vector3.Distance(trail[i], trail[i - 1]);
                // Walking back from the newest point, this stops at the first point past the
                // length. With cut = i-1, trail[i-1] stays as the oldest point, so the kept trail
                // always reaches just beyond the body.
                if (acc > segLen) { cut = i - 1; break; }
            }
            if (cut > 0) trail.RemoveRange(0, cut);
        }

        // Walks back from `headPos` along the recorded polyline in steps of Spacing, turning each
        // segment to aim at the one in front, and lays a body segment on each step.
        private void Place()
        {
            float sc = size;
            head.position = headPos;
            Vector3 fwd = headDir.sqrMagnitude > 1e-4f ? headDir : Vector3.forward;
            // Positive x pitch tips the nose down: 25 degrees while coiling and 60 while sinking.
            // In the other modes it rises by up to 10 degrees, 8 at rear 0.8.
            float lift = mode == Mode.Coiling ? 25f : mode == Mode.Sinking ? 60f : -10f * rear;
            head.rotation = Quaternion.LookRotation(fwd, Vector3.up) * Quaternion.Euler(lift, 0f, 0f);
            // A squeeze swells the head slightly.
            head.localScale = Vector3.one * sc * (1f + 0.05f * squeeze);

            int idx = trail.Count - 1;
            Vector3 at = headPos;
            float carry = 0f;
            // The first segment sits 0.5*size behind the head; each later one sits Spacing*size
            // behind the one before.
            float need = 0.5f * sc;
            for (int i = 0; i < segs.Length; i++)
            {
                Vector3 p = at;
                // Uses up trail pieces until the distance walked reaches need, then places p
                // inside the current piece. For example, with need 0.5 and pieces of 0.3 and 0.3,
                // the first piece leaves carry 0.3 and the second gives u = 0.2/0.3, so p lies two
                // thirds of the way along it.
                for (;;)
                {
                    // When the trail runs out, p stays at its oldest point, so any segments left
                    // over pile up there.
                    if (idx < 0) break;
                    Vector3 prev = trail[idx];
                    float seg = Vector3.Distance(at, prev);
                    if (carry + seg >= need)
                    {
                        // Guards against dividing by a piece of near-zero length.
                        float u = seg > 1e-5f ? (need - carry) / seg : 0f;
                        p = Vector3.Lerp(at, prev, u);
                        carry = need;
                        break;
                    }
                    carry += seg;
                    at = prev;
                    idx--;
                    p = at;
                }

                // Aims each segment at the one in front of it, so a tight turn bends along the
                // whole body.
                Vector3 dir = (i == 0 ? headPos : segs[i - 1].position) - p;

                segs[i].position = p;
                // A segment sitting on top of the one ahead keeps its previous rotation.
                if (dir.sqrMagnitude > 1e-6f) segs[i].rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
                // A squeeze sends a ripple down the body: ±15% at full squeeze, 0.8 rad out of
                // phase from segment to segment, at 20 rad/s.
                float flex = 1f + 0.15f * squeeze * Mathf.Sin(i * 0.8f + t * 20f);
                segs[i].localScale = Vector3.one * radii[i] * sc * flex;

                at = p;
                carry = 0f;
                need = Spacing * sc;
            }
        }

        private void Animate(float dt)
        {
            if (jaw != null) jaw.localRotation = Quaternion.Euler(Mathf.Clamp01(jawOpen) * 32f, 0f, 0f);
            if (tongue != null)
            {
                // Schedules the next flick 1.5–3 s ahead; each flick lasts 0.4 s.
                if (Time.time >= nextTongue) { tongueAt = Time.time; nextTongue = Time.time + UnityEngine.Random.Range(1.5f, 3f); }
                float el = (Time.time - tongueAt) / 0.4f;
                // The half-sine rises from 0 to full length and back within the 0.4 s.
                float flik = el >= 0f && el <= 1f ? Mathf.Sin(el * Mathf.PI) : 0f;
                tongue.localScale = flik > 0.01f ? new Vector3(1f, 1f, flik) : Vector3.zero;
                // The tongue wiggles ±8 degrees at 40 rad/s, scaled by how far it is out.
                tongue.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * 40f) * 8f * flik, 0f, 0f);
            }
            // While moving, emits dust with probability dt*10 per frame, about ten puffs a second,
            // each under a random segment.
            if (mode == Mode.Moving && UnityEngine.Random.value < dt * 10f)
                Fx.Emit(dust, segs[UnityEngine.Random.Range(0, segs.Length)].position + Vector3.down * 0.3f * size, UnityEngine.Random.insideUnitSphere * 0.6f, UnityEngine.Random.Range(0.3f, 0.6f) * size, UnityEngine.Random.Range(0.5f, 0.9f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.35f));
        }

        private void OnDestroy()
        {
            // The same guard as in Sink, so a replacement snake's entry is left alone.
            if (spell != null && OrochimaruGiantSnakeFx.Active.TryGetValue(spell, out OrochimaruGiantSnakeFx a) && a == this)
                OrochimaruGiantSnakeFx.Active.Remove(spell);
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
