using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Sakura Playing Card Seal (purple). A purple diamond appears just in front of the caster's head,
    /// and from there the seal spreads as soft lines of light along the caster's bone chains, one chain
    /// after another. Light motes rise off the marked caster. In first person the caster's own body
    /// shows no lines and no diamond; the motes rise from the hands instead.
    ///
    /// Visuals only.
    internal class SakuraSealFx : MonoBehaviour
    {
        // A line per bone segment is too few — the mark reads as a stick figure. Each segment carries
        // this many short sub-lines, fading in step with the rest of the seal.
        private const int PerSegment = 4;

        private static readonly Dictionary<Pawn, SakuraSealFx> Active = new Dictionary<Pawn, SakuraSealFx>();

        /// Starts the seal on this caster. While the caster's seal is still running, its clock is only
        /// extended so that it lasts at least `duration` from now; once its countdown has ended, a new
        /// seal is started.
        public static void Begin(Pawn pawn, float duration)
        {
            SakuraSealFx fx;
            // A seal whose countdown has ended (endAt set) is left to finish its fade; a new
            // object replaces it in the map, and its OnDestroy then leaves the newer entry alone.
            if (Active.TryGetValue(pawn, out fx) && fx != null && fx.endAt < 0f)
            {
                // Extends only, never shortens: with t = 2 and duration 5, a call with 4 sets
                // duration to max(5, 6) = 6, so the seal runs 4 more seconds from now.
                fx.duration = Mathf.Max(fx.duration, fx.t + duration);
                return;
            }
            fx = new GameObject("MOD_SakuraSeal").AddComponent<SakuraSealFx>();
            fx.Init(pawn, duration);
            // Overwrites any finished or destroyed entry, so each pawn maps to at most one seal.
            Active[pawn] = fx;
        }

        private void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            this.duration = duration;
            diamondMat = Fx.Solid(Fx.SakuraSealPurple, 2.2f, additive: false);
            diamond = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.05f,
                Vector3.zero, diamondMat).transform;
            diamondLight = Fx.AddLight(diamond.gameObject, Fx.SakuraSealPurple, 1.2f);
            // Two LineRenderers per limb chain, read back as lines[i * 2] and lines[i * 2 + 1] in
            // LateUpdate.
            for (int i = 0; i < Bones.Limbs.Length * 2; i++)
            {
                LineRenderer ln = Fx.NewLine(transform, "mark");
                ln.numCapVertices = 0;
                ln.numCornerVertices = 1;
                ln.positionCount = 2;
                lines.Add(ln);
            }
            // A slow drift of light rising off a marked caster — quiet, but it keeps the seal from
            // looking flat from a distance.
            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);
            // The opening sparkle is placed once at the head, so in first person it is skipped
            // along with the diamond.
            if (!Bones.InFirstPerson(pawn))
            {
                Fx.Sparkle(Bones.Position(pawn, HumanBodyBones.Head), Fx.SakuraSealPurple, 0.5f);
            }
        }

        /// How thick the seal's line should be around a bone. The mark tracks the bone's own size, so it
        /// reads as light wrapped around a limb rather than a stick drawn next to it.
        private static float Radius(HumanBodyBones b)
        {
            switch (b)
            {
                case HumanBodyBones.Head: return 0.10f;
                case HumanBodyBones.Neck: return 0.06f;
                case HumanBodyBones.Chest: return 0.15f;
                case HumanBodyBones.Spine: return 0.13f;
                case HumanBodyBones.Hips: return 0.13f;
                case HumanBodyBones.LeftUpperArm: case HumanBodyBones.RightUpperArm: return 0.055f;
                case HumanBodyBones.LeftLowerArm: case HumanBodyBones.RightLowerArm: return 0.045f;
                case HumanBodyBones.LeftHand: case HumanBodyBones.RightHand: return 0.035f;
                case HumanBodyBones.LeftUpperLeg: case HumanBodyBones.RightUpperLeg: return 0.08f;
                case HumanBodyBones.LeftLowerLeg: case HumanBodyBones.RightLowerLeg: return 0.06f;
                default: return 0.05f;
            }
        }

        // The seal draws itself from the caster's own bones every frame, after animation has posed them.
        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The countdown ends once: when the caster is gone or dead, or the clock runs out.
            if (endAt < 0f && (pawn == null || pawn.IsDead || t >= duration))
            {
                endAt = t;
            }
            // After the countdown ends the seal fades out over one second.
            float tailLeft = endAt < 0f
                ? 1f
                : 1f - Mathf.Clamp01((t - endAt) / 1f);
            // A null pawn is destroyed at once, without the fade, because every step below reads
            // the pawn's bones and transform.
            if (pawn == null || (endAt >= 0f && tailLeft <= 0f))
            {
                Destroy(gameObject);
                return;
            }
            // Clamped so an odd avatar scale cannot shrink the mark to nothing or blow it up; a
            // scale of 5 draws as 3.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            bool fp = Bones.InFirstPerson(pawn);
            Camera cam = (Camera.main);
            // With no main camera the lines face a point three metres behind the caster.
            Vector3 eye = cam != null ? cam.transform.position : pawn.transform.position + Vector3.back * 3f;
            // A steady breath over the whole mark — the seal is alight, but it never stops either.
            float pulse = 0.85f + 0.15f * Mathf.Sin(t * 5f);

            // The diamond — the card that started it all, held just in front of the caster's head.
            // Third-person only: in first person it is hidden.
            if (diamond != null)
            {
                // SetActive is called only when the state changes, not every frame.
                if (diamond.gameObject.activeSelf == fp) { diamond.gameObject.SetActive(!fp); }
                if (!fp)
                {
                    Vector3 facing = DomainHelpers.Flat(Bones.Facing(pawn));
                    Vector3 hand = Bones.Position(pawn, HumanBodyBones.Head);
                    diamond.position = hand + Vector3.up * 0.075f * s + facing * 0.10f * s;
                    diamond.rotation = Quaternion.LookRotation(facing) * Quaternion.Euler(0f, 0f, 45f);
                    // The diamond grows in over 0.3 s and shrinks with the fade; the 0.01 floor in
                    // the scale keeps it from reaching zero size.
                    float ds = Mathf.Clamp01(t / 0.3f) * tailLeft;
                    diamond.localScale = new Vector3(0.05f, 0.05f, 0.012f) * s * Mathf.Max(0.01f, ds);
                    if (diamondLight != null) { diamondLight.intensity = 1.2f * ds * pulse; }
                }
            }

            // The stripes spread over SpreadTime, each bone chain starting at its own point of the reveal.
            float reveal = Mathf.Clamp01(t / SpreadTime) * tailLeft;
            for (int i = 0; i < Bones.Limbs.Length; i++)
            {
                LineRenderer a = lines[i * 2], b = lines[i * 2 + 1];
                // the first chain starts at once, the next two a little later, the rest later still.
                float start = i == 0 ? 0f : (i <= 2 ? 0.25f : 0.45f);
                float fraction = Mathf.Clamp01((reveal - start) / (1f - start));
                // Nobody sees their own body: in first person the caster's body shows no lines.
                if (fp || fraction <= 0.01f)
                {
                    a.enabled = false; b.enabled = false;
                    continue;
                }
                a.enabled = true; b.enabled = true;
                DrawChain(Bones.Limbs[i], fraction, s, eye, a, b, tailLeft);
            }

            // Rising motes off the marked caster, thinning out as the seal fades.
            if (motes != null && Random.value < dt * (fp ? 6f : 4f) * tailLeft)
            {
                Vector3 at = fp ? Bones.Hand(pawn, Random.value < 0.5f)
                                : Bones.Position(pawn, HumanBodyBones.Chest) + Random.insideUnitSphere * 0.3f * s;
                Fx.Emit(motes, at, Vector3.up * Random.Range(0.2f, 0.5f) + Random.insideUnitSphere * 0.1f,
                    Random.Range(0.03f, 0.06f) * s, Random.Range(0.6f, 1f),
                    new Color(Fx.SakuraSealPurple.r, Fx.SakuraSealPurple.g, Fx.SakuraSealPurple.b, 0.8f));
            }
        }

        // scratch buffers for the chain's points, their drawn positions and their radii
        private Vector3[] chain = new Vector3[32], drawn = new Vector3[32];
        private float[] radii = new float[32];

        /// How long the seal takes to spread over the whole body.
        private const float SpreadTime = 1.6f;

        private float endAt = -1f;   // the moment its countdown ended (the caster died or the clock ran out)
        private readonly List<LineRenderer> lines = new List<LineRenderer>();

        /// Lays the bone chain out as fine segments (PerSegment per bone run), takes the first `fraction`
        /// of the path, and draws it as two offset soft lines along the surface facing the viewer. The
        /// segments follow the bones so the light bends with the caster's pose rather than sliding
        /// across a static polyline.
        private void DrawChain(HumanBodyBones[] bones, float fraction, float s, Vector3 eye,
            LineRenderer a, LineRenderer b, float fade)
        {
            // Three bones give (3 - 1) * 4 + 1 = 9 points: four per bone run plus the closing end
            // point.
            int n = (bones.Length - 1) * PerSegment + 1;
            // The scratch buffers only grow, so the three arrays always stay the same length.
            if (chain.Length < n) { chain = new Vector3[n]; drawn = new Vector3[n]; radii = new float[n]; }
            for (int i = 0; i < bones.Length - 1; i++)
            {
                Vector3 p = Bones.Position(pawn, bones[i]), q = Bones.Position(pawn, bones[i + 1]);
                float rp = Radius(bones[i]), rq = Radius(bones[i + 1]);
                for (int k = 0; k < PerSegment; k++)
                {
                    float f = k / (float)PerSegment;
                    chain[i * PerSegment + k] = Vector3.Lerp(p, q, f);
                    radii[i * PerSegment + k] = Mathf.Lerp(rp, rq, f);
                }
            }
            // The inner loop stops short of each run's end (f < 1), so the last bone is written on
            // its own.
            chain[n - 1] = Bones.Position(pawn, bones[bones.Length - 1]);
            radii[n - 1] = Radius(bones[bones.Length - 1]);

            float total = 0f;
            for (int i = 1; i < n; i++) { total += Vector3.Distance(chain[i - 1], chain[i]); }
            float want = total * fraction;
            int visible = 1;
            float acc = 0f;
            // Walks along the polyline until the wanted length is reached and moves that point
            // back onto the cut, so the visible path ends exactly at `fraction` of the total
            // length.
            for (int i = 1; i < n; i++)
            {
                float dd = Vector3.Distance(chain[i - 1], chain[i]);
                if (acc + dd >= want)
                {
                    // A near-zero segment (two bones at one spot) is taken whole, so no division
                    // by a tiny length.
                    float f = dd > 1e-4f ? (want - acc) / dd : 1f;
                    chain[i] = Vector3.Lerp(chain[i - 1], chain[i], f);
                    visible = i + 1;
                    break;
                }
                acc += dd;
                visible = i + 1;
            }
            // Two parallel strips rather than one line — the mark reads as a band of light, not a stroke.
            for (int line = 0; line < 2; line++)
            {
                LineRenderer v = line == 0 ? a : b;
                float off = line == 0 ? 0.03f : -0.03f;
                for (int i = 0; i < visible; i++)
                {
                    Vector3 p = chain[i];
                    Vector3 toCaster = eye - p;
                    // A point at the eye gets a fixed direction, so Normalize is never given a
                    // zero vector.
                    if (toCaster.sqrMagnitude < 1e-4f) { toCaster = Vector3.forward; }
                    toCaster.Normalize();
                    // The last point has no next point, so it reuses the direction from the
                    // previous one.
                    Vector3 dir = i + 1 < visible ? chain[i + 1] - p : p - chain[Mathf.Max(0, i - 1)];
                    Vector3 side = Vector3.Cross(dir, toCaster);
                    // When the chain points straight at the viewer the cross product vanishes;
                    // world right stands in.
                    side = side.sqrMagnitude > 1e-6f ? side.normalized : Vector3.right;
                    // jitter the sideways offset along the chain so the two strips never sit perfectly
                    // parallel — a little hand-painted nervousness on a turning caster
                    float jitter = (i % 2 == 0 ? 1f : -1f) * 0.012f;
                    // off the body's own surface, by the bone's own size
                    drawn[i] = p + toCaster * radii[i] * s * 1.05f + side * (off + jitter) * s;
                }
                v.positionCount = visible;
                for (int i = 0; i < visible; i++) { v.SetPosition(i, drawn[i]); }
                Fx.SetLine(v, Fx.SakuraMarkDark, 0.9f * fade, 0.02f * s);
            }
        }

        private void OnDestroy()
        {
            SakuraSealFx cur;
            // Removes the map entry only if it still points here, so a seal that was already
            // replaced does not drop its successor.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) { Active.Remove(pawn); }
            // The material was created in Init and is destroyed here.
            if (diamondMat != null) { Destroy(diamondMat); }
        }

        private float duration, t;
        private Pawn pawn;
        private Transform diamond;
        private Material diamondMat;
        private Light diamondLight;
        private ParticleSystem motes;
    }
}
