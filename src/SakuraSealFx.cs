/*
 * Draws a timed mark on one pawn: a flattened, lit cube turned into a diamond above the head,
 * paired chain lines that grow along each bone chain in Bones.Limbs, and rising motes. Begin keeps
 * one registered effect per pawn in the static Active map and extends a running effect instead of
 * stacking a new one. Each LateUpdate advances the local clock t and latches endAt when the time
 * runs out or the pawn dies. It then fades everything over the following second and destroys the
 * object, which lets OnDestroy drop the map entry. DrawChain samples each limb's bones into a
 * polyline, cuts it to the current growth fraction and offsets two zig-zag copies toward the
 * camera.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The Sakura Sash's witness mark. A dull-purple diamond spins just above the pawn's head and
    /// zig-zag chains knit along the body outline, the spine first, then shoulders and arms, then
    /// the legs. It lasts for the given duration (extended when begun again) and fades out when the
    /// time runs out or the pawn dies. In first person only the motes are shown.
    /// </summary>
    internal class SakuraSealFx : MonoBehaviour
    {
        /// <summary>
        /// An entry whose effect is already fading is replaced by Begin, so for up to a second a
        /// fading effect and its replacement both exist.
        /// </summary>
        private static readonly Dictionary<Pawn, SakuraSealFx> Active = new Dictionary<Pawn, SakuraSealFx>();
        private const int PerSegment = 4;     // chain subdivisions per pair of bones
        private const float SpreadTime = 1.6f; // seconds for the chains to fully knit up
        /// <summary>
        /// Local time t at which the end was latched; -1 means still running. It is set once, never
        /// cleared, and starts the one-second fade.
        /// </summary>
        private float endAt = -1f;

        private Pawn pawn;
        private float duration;
        /// <summary>
        /// Seconds since Init, advanced in LateUpdate; duration is compared against this, not
        /// against Time.time.
        /// </summary>
        private float t;
        private Transform diamond;
        private Material diamondMat;
        private Light diamondLight;
        /// <summary>
        /// Two renderers per limb chain: indices i*2 and i*2+1 hold the two sides of chain i,
        /// matching the pairing in LateUpdate.
        /// </summary>
        private readonly List<LineRenderer> lines = new List<LineRenderer>();
        private ParticleSystem motes;

        public static void Begin(Pawn pawn, float duration)
        {
            SakuraSealFx existing;
            // Only a live, non-fading effect is reused. The new end is the later of the old end
            // and now plus duration: at t = 3 with duration 5, Begin(pawn, 4) sets duration to
            // max(5, 7) = 7, four more seconds from now, while Begin(pawn, 1) leaves it at 5.
            if (Active.TryGetValue(pawn, out existing) && existing != null && existing.endAt < 0f)
            {
                existing.duration = Mathf.Max(existing.duration, existing.t + duration);
                return;
            }
            // Either a fresh effect or a replacement for one that is already fading; the map entry
            // is overwritten and the old object finishes its fade on its own.
            existing = new GameObject("MOD_SakuraSeal").AddComponent<SakuraSealFx>();
            existing.Init(pawn, duration);
            Active[pawn] = existing;
        }

        private void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            this.duration = duration;
            diamondMat = Fx.Solid(Fx.SakuraSealPurple, 2.2f, false);
            diamond = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, diamondMat).transform;
            diamondLight = Fx.AddLight(diamond.gameObject, Fx.SakuraSealPurple, 1.2f);
            // Renderers are allocated once here for every limb chain; DrawChain later changes only
            // their point counts and positions.
            for (int i = 0; i < Bones.Limbs.Length * 2; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "mark");
                lr.numCapVertices = 0;
                lr.numCornerVertices = 1; // zig-zag chains want pointed, not rounded, elbows
                lr.positionCount = 2;
                lines.Add(lr);
            }
            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);
            if (!Bones.InFirstPerson(pawn))
                Fx.Sparkle(Bones.Position(pawn, HumanBodyBones.Head), Fx.SakuraSealPurple, 0.5f);
        }

        /// <summary>
        /// Approximate body thickness at each bone, used in DrawChain (times the pawn scale and
        /// 1.05) to push the chain toward the camera; any bone not listed gets 0.05.
        /// </summary>
        private static float Radius(HumanBodyBones b)
        {
            switch (b)
            {
                case HumanBodyBones.Head: return 0.1f;
                case HumanBodyBones.Neck: return 0.06f;
                case HumanBodyBones.Chest: return 0.15f;
                case HumanBodyBones.Spine: return 0.13f;
                case HumanBodyBones.Hips: return 0.13f;
                case HumanBodyBones.LeftUpperArm:
                case HumanBodyBones.RightUpperArm: return 0.055f;
                case HumanBodyBones.LeftLowerArm:
                case HumanBodyBones.RightLowerArm: return 0.045f;
                case HumanBodyBones.LeftHand:
                case HumanBodyBones.RightHand: return 0.035f;
                case HumanBodyBones.LeftUpperLeg:
                case HumanBodyBones.RightUpperLeg: return 0.08f;
                case HumanBodyBones.LeftLowerLeg:
                case HumanBodyBones.RightLowerLeg: return 0.06f;
                default: return 0.05f;
            }
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // The end is latched once; later Begin calls can raise duration only while endAt is
            // unset.
            if (endAt < 0f)
            {
                if (pawn == null || pawn.IsDead || t >= duration)
                    endAt = t;
            }
            // fade is 1 while running, then falls linearly to 0 over one second after endAt: half
            // a second in, it is 0.5.
            float fade = endAt < 0f ? 1f : 1f - Mathf.Clamp01((t - endAt) / 1f);
            // A missing pawn ends the effect at once with no fade, since every position below is
            // read from it.
            if (pawn == null || (endAt >= 0f && fade <= 0f))
            {
                Destroy(gameObject);
                return;
            }

            // The pawn's height scale, clamped to 0.2–3, multiplies every offset and width so the
            // mark fits scaled pawns.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            bool firstPerson = Bones.InFirstPerson(pawn);
            Camera cam = Camera.main;
            // With no main camera, a point three units behind the pawn along world back serves as
            // the eye, so the toward-camera offsets still have a direction.
            Vector3 eye = cam != null ? cam.transform.position : pawn.transform.position + Vector3.back * 3f;

            // Brightness pulse between 0.7 and 1.0 at 5 radians per second, applied only to the
            // light.
            float pulse = 0.85f + 0.15f * Mathf.Sin(t * 5f);

            if (diamond != null)
            {
                // SetActive is called only when the current state disagrees: active in first
                // person or inactive in third.
                if (diamond.gameObject.activeSelf == firstPerson)
                    diamond.gameObject.SetActive(!firstPerson);

                if (!firstPerson)
                {
                    // the mark rides above the head
                    Vector3 facing = DomainHelpers.Flat(Bones.Facing(pawn));
                    Vector3 headPos = Bones.Position(pawn, HumanBodyBones.Head);
                    diamond.position = headPos + Vector3.up * (0.075f * s) + facing * (0.1f * s);
                    // The 45° roll about the facing axis turns the cube's square face into a
                    // diamond; the thin z scale below flattens it.
                    diamond.rotation = Quaternion.LookRotation(facing) * Quaternion.Euler(0f, 0f, 45f);
                    // It grows to full size over the first 0.3 s and shrinks with the fade; the
                    // 0.01 floor keeps the scale from reaching zero.
                    float grow = Mathf.Clamp01(t / 0.3f) * fade;
                    diamond.localScale = new Vector3(0.05f, 0.05f, 0.012f) * s * Mathf.Max(0.01f, grow);
                    if (diamondLight != null) diamondLight.intensity = 1.2f * grow * pulse;
                }
            }

            // each chain knits down over its own span of the fraction as t rises; the spine goes first
            float fraction = Mathf.Clamp01(t / SpreadTime) * fade;
            // fraction is multiplied by fade, so the chains retract while fading. At t = 0.8 s
            // fraction is 0.5: the spine (start 0) shows 0.5, arm chains (start 0.25) (0.5 - 0.25)
            // / 0.75 ≈ 0.33, and leg chains (start 0.45) 0.05 / 0.55 ≈ 0.09.
            for (int i = 0; i < Bones.Limbs.Length; i++)
            {
                LineRenderer fwd = lines[i * 2];
                LineRenderer rev = lines[i * 2 + 1];
                float start = i == 0 ? 0f : (i <= 2 ? 0.25f : 0.45f); // spine, shoulders+arms, legs
                float limbFraction = Mathf.Clamp01((fraction - start) / (1f - start));
                if (firstPerson || limbFraction <= 0.01f)
                {
                    fwd.enabled = false;
                    rev.enabled = false;
                    continue;
                }
                fwd.enabled = true;
                rev.enabled = true;
                DrawChain(Bones.Limbs[i], limbFraction, s, eye, fwd, rev, fade);
            }

            // A per-frame chance of dt times a rate gives about 6 motes a second in first person
            // and 4 otherwise, scaled by fade; at dt = 0.016 the chance is 0.096 or 0.064.
            if (motes != null && Random.value < dt * (firstPerson ? 6f : 4f) * fade)
            {
                Vector3 pos = firstPerson
                    ? Bones.Hand(pawn, Random.value < 0.5f)
                    : Bones.Position(pawn, HumanBodyBones.Chest) + Random.insideUnitSphere * 0.3f * s;
                Fx.Emit(motes, pos, Vector3.up * Random.Range(0.2f, 0.5f) + Random.insideUnitSphere * 0.1f, Random.Range(0.03f, 0.06f) * s, Random.Range(0.6f, 1f),
                    new Color(Fx.SakuraSealPurple.r, Fx.SakuraSealPurple.g, Fx.SakuraSealPurple.b, 0.8f));
            }
        }

        /// <summary>
        /// Scratch buffers reused every frame by DrawChain; 32 points cover chains of up to 8
        /// bones, and the buffers are regrown when a longer chain needs more.
        /// </summary>
        Vector3[] chain = new Vector3[32];
        Vector3[] drawn = new Vector3[32];
        float[] radii = new float[32];

        private void DrawChain(HumanBodyBones[] bones, float fraction, float s, Vector3 eye, LineRenderer a, LineRenderer b, float fade)
        {
            // Four samples per bone pair plus the final bone: a 5-bone chain gives 4 * 4 + 1 = 17
            // points.
            int count = (bones.Length - 1) * PerSegment + 1;
            if (chain.Length < count)
            {
                chain = new Vector3[count];
                drawn = new Vector3[count];
                radii = new float[count];
            }
            for (int seg = 0; seg < bones.Length - 1; seg++)
            {
                Vector3 from = Bones.Position(pawn, bones[seg]);
                Vector3 to = Bones.Position(pawn, bones[seg + 1]);
                float r0 = Radius(bones[seg]), r1 = Radius(bones[seg + 1]);
                // Samples sit at u = 0, 0.25, 0.5 and 0.75 of each pair; the end bone is added
                // after the loop so the next pair's u = 0 does not duplicate it.
                for (int j = 0; j < PerSegment; j++)
                {
                    float u = j / (float)PerSegment;
                    chain[seg * PerSegment + j] = Vector3.Lerp(from, to, u);
                    radii[seg * PerSegment + j] = Mathf.Lerp(r0, r1, u);
                }
            }
            chain[count - 1] = Bones.Position(pawn, bones[bones.Length - 1]);
            radii[count - 1] = Radius(bones[bones.Length - 1]);

            float total = 0f;
            for (int i = 1; i < count; i++) total += Vector3.Distance(chain[i - 1], chain[i]);
            // cut is the drawn length along the polyline. The walk stops at the first segment that
            // reaches it, pulls that segment's end back to exactly cut and counts points up to it.
            // Overwriting chain[i] is harmless because the points are rebuilt next frame, and with
            // fraction 1 every point stays visible.
            float cut = total * fraction;
            int visible = 1;
            float acc = 0f;
            for (int i = 1; i < count; i++)
            {
                float len = Vector3.Distance(chain[i - 1], chain[i]);
                if (acc + len >= cut)
                {
                    // A near-zero segment takes its full end point rather than dividing by almost
                    // nothing.
                    float along = len > 0.0001f ? (cut - acc) / len : 1f;
                    chain[i] = Vector3.Lerp(chain[i - 1], chain[i], along);
                    visible = i + 1;
                    break;
                }
                acc += len;
                visible = i + 1;
            }

            // Two copies sit on either side of the centre line, each pushed toward the camera by
            // radius * s * 1.05 so it lies in front of the body as seen.
            for (int side = 0; side < 2; side++)
            {
                LineRenderer lr = side == 0 ? a : b;
                float sideSign = side == 0 ? 0.03f : -0.03f; // roughly 3cm either way of the chain bone
                for (int i = 0; i < visible; i++)
                {
                    Vector3 p = chain[i];
                    Vector3 toCam = eye - p;
                    if (toCam.sqrMagnitude < 0.0001f) toCam = Vector3.forward;
                    toCam.Normalize();
                    // perpendicular to the segment direction; the zag alternates per point
                    Vector3 along = (i + 1 < visible ? chain[i + 1] - p : p - chain[Mathf.Max(0, i - 1)]);
                    // The offset is perpendicular to both the chain direction and the view. The
                    // last point reuses the previous segment's direction, and a single visible
                    // point has a zero direction, which falls back to world right.
                    Vector3 perp = Vector3.Cross(along, toCam);
                    perp = perp.sqrMagnitude > 0.000001f ? perp.normalized : Vector3.right;
                    // The alternating ±0.012 added to the side offset makes the zig-zag: the first
                    // side swings between 0.042 and 0.018 from the centre, and the second mirrors
                    // it.
                    float zig = ((i % 2 == 0) ? 1f : -1f) * 0.012f;
                    drawn[i] = p + toCam * radii[i] * s * 1.05f + perp * (sideSign + zig) * s;
                }
                lr.positionCount = visible;
                for (int i = 0; i < visible; i++) lr.SetPosition(i, drawn[i]);
                Fx.SetLine(lr, Fx.SakuraMarkDark, 0.9f * fade, 0.02f * s);
            }
        }

        private void OnDestroy()
        {
            SakuraSealFx current;
            // The entry is removed only if it still points at this object, so destroying a fading
            // effect does not unregister its replacement.
            if (pawn != null && Active.TryGetValue(pawn, out current) && current == this) Active.Remove(pawn);
            if (diamondMat != null) Destroy(diamondMat);
        }
    }
}
