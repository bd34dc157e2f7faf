/*
 * Builds a sea creature out of primitive parts under a new root transform and then animates it.
 * Build picks the kind, creates and scales the root, then runs one kind-specific assembler that
 * adds mesh parts through Fx and records the movable bones: Tail, Jaw, and a segment list with
 * rest positions. Swim, SetJaw and PlaceMouth only work on those recorded bones and the root, so
 * they need a built creature. Materials come from DagonPalette, so repeated builds of the same hue
 * share one material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Shared creature builder and animator used by every spell's fish.
    /// Only use disposable Unity primitives and Fx helpers.
    /// </summary>
    internal class DagonCreature
    {
        /// <summary>
        /// Parent of every part; its localScale carries the size, so all part offsets below are in
        /// unit creature space.
        /// </summary>
        public Transform Root;
        /// <summary>
        /// Only the fish and shark assemblers set Tail; for ray, eel and squid it stays null and
        /// Swim skips the tail sway.
        /// </summary>
        public Transform Tail;      // secondary sway bone
        /// <summary>
        /// Only the shark assembler creates a Jaw, so SetJaw does nothing for other kinds.
        /// </summary>
        public Transform Jaw;       // hinged bone, pitches open
        public DagonKind Kind;
        /// <summary>
        /// Freq (5 to 8) and Phase (0 to about 2π) are randomized in Build, so creatures built
        /// together swim out of step.
        /// </summary>
        public float Freq;          // swim cycle speed
        public float Phase;         // random start phase
        /// <summary>
        /// Filled by AddSegment in build order: two wings for the ray (left then right), seven body
        /// pieces head first for the eel, six arms for the squid. segmentRest is a parallel list
        /// indexed the same way.
        /// </summary>
        readonly List<Transform> segments = new List<Transform>();
        readonly List<Vector3> segmentRest = new List<Vector3>();

        /// <summary>
        /// Cumulative thresholds for a roll in [0,1) give fish 50%, shark 18%, ray 12%, eel 11% and
        /// squid 9%. For example, 0.85 falls past 0.80 but under 0.91, so it gives Eel. A negative
        /// roll gives Fish, and a roll of 1 or more gives Squid.
        /// </summary>
        public static DagonKind RandomKind(float roll)
        {
            if (roll < 0.50f) return DagonKind.Fish;
            if (roll < 0.68f) return DagonKind.Shark;
            if (roll < 0.80f) return DagonKind.Ray;
            if (roll < 0.91f) return DagonKind.Eel;
            return DagonKind.Squid;
        }

        /// <summary>
        /// Mouth point in unscaled root space, with +Z forward. The squid's mouth is at negative Z
        /// because its arms trail toward −Z. Fish and any other kind use 0.5, the front of their
        /// unit-length body sphere.
        /// </summary>
        public Vector3 MouthLocal
        {
            get
            {
                switch (Kind)
                {
                    case DagonKind.Shark: return new Vector3(0f, -0.06f, 0.50f);
                    case DagonKind.Ray:   return new Vector3(0f, 0f, 0.30f);
                    case DagonKind.Eel:   return new Vector3(0f, 0f, 0.36f);
                    case DagonKind.Squid: return new Vector3(0f, 0f, -0.20f);
                }
                return new Vector3(0f, 0f, 0.50f);
            }
        }

        public static DagonCreature Build(Transform parent, DagonKind kind, float size, bool detailed, int variant = 0)
        {
            var c = new DagonCreature
            {
                Kind = kind,
                Freq = Random.Range(5f, 8f),
                Phase = Random.value * 6.28f,
            };
            c.Root = new GameObject("creature").transform;
            c.Root.SetParent(parent, false);
            // The size is clamped to at least 0.05, so a zero or negative size still gives a
            // small, unmirrored creature.
            c.Root.localScale = Vector3.one * Mathf.Max(0.05f, size);
            switch (kind)
            {
                case DagonKind.Shark: c.BuildShark(detailed); break;
                case DagonKind.Ray: c.BuildRay(); break;
                case DagonKind.Eel: c.BuildEel(); break;
                case DagonKind.Squid: c.BuildSquid(); break;
                // Fish and any kind not listed above get the fish body, tinted by variant.
                default: c.BuildFish(variant); break;
            }
            return c;
        }

        static Material M(Color col, float glow) => DagonPalette.Get(col, glow);

        // --- assembly -------------------------------------------------

        void BuildFish(int variant)
        {
            var pal = DagonPalette.FishColors;
            // Abs and modulo map any variant into the palette. With six colors, variant 7 gives
            // index 1 and variant −8 gives index 2.
            var body = M(pal[Mathf.Abs(variant) % pal.Length], 0.15f);
            var belly = M(DagonPalette.Belly, 0.1f);
            var fin = M(DagonPalette.Fin, 0.08f);
            var eye = M(DagonPalette.Eye, 0f);
            var R = Root;
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, 0, 0), new Vector3(0.28f, 0.42f, 1.0f), Vector3.zero, body);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, -0.07f, 0.04f), new Vector3(0.24f, 0.27f, 0.8f), Vector3.zero, belly);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0.10f, 0.07f, 0.30f), Vector3.one * 0.07f, Vector3.zero, eye);   // +X is the fish's right
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(-0.10f, 0.07f, 0.30f), Vector3.one * 0.07f, Vector3.zero, eye);
            Fx.Part(R, PrimitiveType.Cube, new Vector3(0, 0.24f, -0.04f), new Vector3(0.025f, 0.20f, 0.34f), new Vector3(-25f, 0, 0), fin);
            Tail = new GameObject("tail").transform;
            Tail.SetParent(R, false);
            // The tail pivot sits near the rear of the body, and the fins hang behind it, so
            // rotating Tail about Y swings them sideways.
            Tail.localPosition = new Vector3(0, 0, -0.46f);
            Fx.Part(Tail, PrimitiveType.Cube, new Vector3(0, 0.10f, -0.10f), new Vector3(0.02f, 0.24f, 0.16f), new Vector3(-30f, 0, 0), fin);
            Fx.Part(Tail, PrimitiveType.Cube, new Vector3(0, -0.10f, -0.10f), new Vector3(0.02f, 0.24f, 0.16f), new Vector3(30f, 0, 0), fin);
        }

        void BuildShark(bool detailed)
        {
            var body = M(DagonPalette.SharkGray, 0.12f);
            var belly = M(DagonPalette.Belly, 0.1f);
            var eye = M(DagonPalette.Eye, 0f);
            var R = Root;
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, 0, 0), new Vector3(0.30f, 0.32f, 1.0f), Vector3.zero, body);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, -0.08f, 0.03f), new Vector3(0.25f, 0.20f, 0.86f), Vector3.zero, belly);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, 0f, 0.42f), new Vector3(0.22f, 0.20f, 0.36f), Vector3.zero, body);   // fore-head
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0.11f, 0.06f, 0.42f), Vector3.one * 0.045f, Vector3.zero, eye);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(-0.11f, 0.06f, 0.42f), Vector3.one * 0.045f, Vector3.zero, eye);
            Fx.Part(R, PrimitiveType.Cube, new Vector3(0, 0.27f, -0.02f), new Vector3(0.035f, 0.30f, 0.26f), new Vector3(-32f, 0, 0), body);   // dorsal
            // The two pectoral fins mirror each other: X, yaw and roll all flip sign.
            Fx.Part(R, PrimitiveType.Cube, new Vector3(0.22f, -0.10f, 0.12f), new Vector3(0.36f, 0.025f, 0.17f), new Vector3(0, 25f, -28f), body);
            Fx.Part(R, PrimitiveType.Cube, new Vector3(-0.22f, -0.10f, 0.12f), new Vector3(0.36f, 0.025f, 0.17f), new Vector3(0, -25f, 28f), body);

            // Jaw: a separate bone so the mouth can open before and during a bite.
            Jaw = new GameObject("jaw").transform;
            Jaw.SetParent(R, false);
            // The jaw pivot sits under the snout, with its parts offset forward. A positive X
            // rotation in SetJaw therefore tips the front end down to open the mouth.
            Jaw.localPosition = new Vector3(0, -0.07f, 0.32f);
            Fx.Part(Jaw, PrimitiveType.Sphere, new Vector3(0, -0.02f, 0.12f), new Vector3(0.20f, 0.07f, 0.30f), Vector3.zero, body);

            // The detailed build adds mouth linings, twelve teeth and six gill slits; otherwise
            // only the base shark shape is built.
            if (detailed)
            {
                var mouth = M(DagonPalette.Mouth, 0.15f);
                var teeth = M(DagonPalette.Teeth, 0.25f);
                var gill = M(DagonPalette.Gill, 0f);
                Fx.Part(Jaw, PrimitiveType.Sphere, new Vector3(0, 0.015f, 0.11f), new Vector3(0.17f, 0.05f, 0.25f), Vector3.zero, mouth);
                Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, -0.055f, 0.43f), new Vector3(0.17f, 0.05f, 0.22f), Vector3.zero, mouth);
                for (int i = 0; i < 6; i++)
                {
                    // x runs symmetrically from −0.075 to 0.075 in 0.03 steps, and depth pulls the
                    // outer teeth back so each row curves. For example, i = 0 gives x −0.075,
                    // depth 0.045, and a lower tooth at z 0.155.
                    float x = (i - 2.5f) * 0.03f;
                    float depth = Mathf.Abs(x) * 0.6f;
                    // Lower teeth parent to Jaw so they open with it; the upper row parents to
                    // Root and stays fixed.
                    Fx.Part(Jaw, PrimitiveType.Cube, new Vector3(x, 0.04f, 0.20f - depth), new Vector3(0.014f, 0.035f, 0.014f), Vector3.zero, teeth);
                    Fx.Part(R, PrimitiveType.Cube, new Vector3(x, -0.08f, 0.52f - depth), new Vector3(0.014f, 0.035f, 0.014f), Vector3.zero, teeth);
                }
                for (int i = 0; i < 3; i++)
                {
                    // Three gill slits per side at x ±0.145, spaced 0.045 apart along Z.
                    Fx.Part(R, PrimitiveType.Cube, new Vector3(0.145f, 0f, 0.20f + i * 0.045f), new Vector3(0.005f, 0.11f, 0.012f), Vector3.zero, gill);
                    Fx.Part(R, PrimitiveType.Cube, new Vector3(-0.145f, 0f, 0.20f + i * 0.045f), new Vector3(0.005f, 0.11f, 0.012f), Vector3.zero, gill);
                }
            }
            Tail = new GameObject("tail").transform;
            Tail.SetParent(R, false);
            Tail.localPosition = new Vector3(0, 0.02f, -0.46f);
            Fx.Part(Tail, PrimitiveType.Cube, new Vector3(0, 0.15f, -0.12f), new Vector3(0.03f, 0.36f, 0.15f), new Vector3(-38f, 0, 0), body);
            Fx.Part(Tail, PrimitiveType.Cube, new Vector3(0, -0.09f, -0.08f), new Vector3(0.03f, 0.22f, 0.11f), new Vector3(32f, 0, 0), body);
        }

        void BuildRay()
        {
            var body = M(DagonPalette.RayDark, 0.12f);
            var belly = M(DagonPalette.Belly, 0.08f);
            var eye = M(DagonPalette.Eye, 0f);
            var R = Root;
            Fx.Part(R, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.36f, 0.10f, 0.62f), Vector3.zero, body);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, -0.03f, 0f), new Vector3(0.30f, 0.06f, 0.50f), Vector3.zero, belly);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0.08f, 0.05f, 0.20f), Vector3.one * 0.04f, Vector3.zero, eye);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(-0.08f, 0.05f, 0.20f), Vector3.one * 0.04f, Vector3.zero, eye);
            // side runs −1 then 1, so segments[0] is the left wing and segments[1] the right.
            // Swim's flap expects exactly these two entries.
            for (int side = -1; side <= 1; side += 2)
            {
                var wing = new GameObject(side < 0 ? "wingL" : "wingR").transform;
                wing.SetParent(R, false);
                // The wing pivot sits near the body, with the wing mesh offset farther out, so a Z
                // rotation raises and lowers the tip.
                wing.localPosition = new Vector3(0.12f * side, 0, 0);
                Fx.Part(wing, PrimitiveType.Sphere, new Vector3(0.28f * side, 0f, -0.02f), new Vector3(0.62f, 0.06f, 0.50f), Vector3.zero, body);
                AddSegment(wing);
            }
            // The ray's tail spine is not registered as a segment, so Swim never moves it.
            Fx.Bone(R, new Vector3(0, 0, -0.28f), new Vector3(0f, 0.02f, -1f), 0.030f, body);
        }

        void BuildEel()
        {
            var body = M(DagonPalette.Eel, 0.12f);
            var belly = M(DagonPalette.EelBelly, 0.1f);
            var eye = M(DagonPalette.Eye, 0f);
            // Segments deliberately overlap, so scaling does not leave gaps.
            for (int i = 0; i < 7; i++)
            {
                var s = new GameObject("seg").transform;
                s.SetParent(Root, false);
                // Pieces run from z 0.36 down to −0.36 in 0.12 steps, each 0.20 long, so
                // neighbours overlap by 0.08. The head piece sits at z 0.36, matching the eel's
                // MouthLocal.
                s.localPosition = new Vector3(0, 0, 0.36f - i * 0.12f);
                // Width tapers from 0.16 at the head to 0.06 at the tail; the middle piece, i = 3,
                // gets 0.11.
                float w = Mathf.Lerp(0.16f, 0.06f, i / 6f);
                Fx.Part(s, PrimitiveType.Sphere, Vector3.zero, new Vector3(w, w * 1.15f, 0.20f), Vector3.zero, body);
                Fx.Part(s, PrimitiveType.Sphere, new Vector3(0, -w * 0.35f, 0), new Vector3(w * 0.8f, w * 0.5f, 0.18f), Vector3.zero, belly);
                if (i == 0)
                {
                    Fx.Part(s, PrimitiveType.Sphere, new Vector3(0.055f, 0.04f, 0.05f), Vector3.one * 0.035f, Vector3.zero, eye);
                    Fx.Part(s, PrimitiveType.Sphere, new Vector3(-0.055f, 0.04f, 0.05f), Vector3.one * 0.035f, Vector3.zero, eye);
                }
                AddSegment(s);
            }
        }

        void BuildSquid()
        {
            var body = M(DagonPalette.Squid, 0.15f);
            var dark = M(DagonPalette.SquidDark, 0.1f);
            var eye = M(DagonPalette.Eye, 0f);
            var R = Root;
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0, 0, 0.15f), new Vector3(0.26f, 0.26f, 0.60f), Vector3.zero, body);
            Fx.Part(R, PrimitiveType.Cube, new Vector3(0, 0f, 0.42f), new Vector3(0.30f, 0.02f, 0.14f), Vector3.zero, dark);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(0.10f, 0.05f, -0.12f), Vector3.one * 0.06f, Vector3.zero, eye);
            Fx.Part(R, PrimitiveType.Sphere, new Vector3(-0.10f, 0.05f, -0.12f), Vector3.one * 0.06f, Vector3.zero, eye);
            for (int i = 0; i < 6; i++)
            {
                // Six arm roots are spaced 60° apart on a ring of radius 0.07, each angled
                // slightly outward as it trails back, with colors alternating.
                float a = i / 6f * Mathf.PI * 2f;
                var arm = new GameObject("arm").transform;
                arm.SetParent(R, false);
                arm.localPosition = new Vector3(Mathf.Cos(a) * 0.07f, Mathf.Sin(a) * 0.07f, -0.16f);
                Fx.Bone(arm, Vector3.zero, new Vector3(Mathf.Cos(a) * 0.08f, Mathf.Sin(a) * 0.08f, -0.5f), 0.035f, i % 2 == 0 ? body : dark);
                AddSegment(arm);
            }
        }

        void AddSegment(Transform t)
        {
            segments.Add(t);
            // The rest position is captured when the segment is added; the eel's Swim keeps its Y
            // and Z while only X waves.
            segmentRest.Add(t.localPosition);
        }

        // --- motion ---------------------------------------------------

        public void Swim(float time, float effort = 1f)
        {
            // Effort, clamped to 0..1, maps the amplitude from 0.5 to 1.2. The amplitude also
            // multiplies the phase rate, so higher effort swims both wider and faster.
            float amp = Mathf.Lerp(0.5f, 1.2f, Mathf.Clamp01(effort));
            float w = time * Freq * amp + Phase;
            switch (Kind)
            {
                case DagonKind.Ray:
                    // The flap is applied only when exactly two wings were recorded.
                    if (segments.Count == 2)
                    {
                        // The wings flap at 0.6 of the base rate, up to ±30°. The roll is applied
                        // with opposite signs on the two sides, so the wings move as mirror
                        // images.
                        float flap = Mathf.Sin(w * 0.6f) * 30f;
                        if (segments[0] != null) segments[0].localRotation = Quaternion.Euler(0, 0, -flap);
                        if (segments[1] != null) segments[1].localRotation = Quaternion.Euler(0, 0, flap);
                    }
                    break;
                case DagonKind.Eel:
                    for (int i = 0; i < segments.Count; i++)
                    {
                        if (segments[i] == null) continue;
                        var rest = segmentRest[i];
                        // A travelling wave: each piece lags the one ahead by 0.8 rad, and its
                        // sideways swing grows from 0.03 at the head by 0.02 per piece. At i = 6
                        // with amp 1.2, that is 0.15 × 1.2 = 0.18.
                        segments[i].localPosition = new Vector3(Mathf.Sin(w - i * 0.8f) * (0.03f + i * 0.02f) * amp, rest.y, rest.z);
                    }
                    break;
                case DagonKind.Squid:
                    for (int i = 0; i < segments.Count; i++)
                        if (segments[i] != null)
                            segments[i].localRotation = Quaternion.Euler(Mathf.Sin(w + i) * 14f, Mathf.Cos(w * 0.8f + i * 1.3f) * 14f, 0f);
                    break;
            }
            // The tail sway of ±28° times amp applies to any kind that has a Tail.
            if (Tail != null) Tail.localRotation = Quaternion.Euler(0, Mathf.Sin(w) * 28f * amp, 0);
        }

        /// <summary>Open the jaw, 0 closed … 1 fully open (no-op if no jaw).</summary>
        public void SetJaw(float open)
        {
            // The opening is linear up to 38°; for example, 0.5 gives 19°.
            if (Jaw != null) Jaw.localRotation = Quaternion.Euler(Mathf.Clamp01(open) * 38f, 0f, 0f);
        }

        /// <summary>Place the creature so its mouth point reaches the target, with the given orientation.</summary>
        public void PlaceMouth(Vector3 mouth, Quaternion rotation)
        {
            // Returns without effect if Root is unset or its object has been destroyed, since
            // Unity objects compare equal to null once destroyed.
            if (Root == null) return;
            Root.rotation = rotation;
            // MouthLocal is in unscaled units, so it is scaled by the root's world scale before
            // rotating. With size 2, identity rotation and a fish mouth at (0,0,5), the offset is
            // (0,0,1) and the root lands at (0,0,4).
            Root.position = mouth - rotation * Vector3.Scale(MouthLocal, Root.lossyScale);
        }
    }
}
