/*
 * Draws animated dark seal marks as line strands over a pawn's body bones and sheds drifting wisps
 * from them, with one effect object per pawn. Begin either extends the end time of a live effect
 * for that pawn or creates a new GameObject, builds two line renderers per bone chain plus a
 * particle system, and registers it in a static map keyed by pawn. Each LateUpdate rebuilds every
 * strand from the current bone positions, pushed toward the camera, reveals the chains over time
 * after the delay, and fades everything over the last 1.5 seconds. The object destroys itself when
 * the pawn is gone or dead or its time runs out, and OnDestroy drops its map entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class OrochimaruMarksPawnFx : MonoBehaviour
    {
        /// <summary>
        /// Registry that makes a second Begin on the same pawn extend the running effect rather
        /// than stack a new one.
        /// </summary>
        private static readonly Dictionary<Pawn, OrochimaruMarksPawnFx> Active = new Dictionary<Pawn, OrochimaruMarksPawnFx>();

        public static void Begin(Pawn pawn, float seconds, float delay)
        {
            OrochimaruMarksPawnFx existing;
            // The null test uses Unity's overloaded comparison, so a destroyed effect still left
            // in the map falls through and gets replaced.
            if (Active.TryGetValue(pawn, out existing) && existing != null)
            {
                // Can only lengthen the effect, never shorten it, and the new delay is ignored;
                // with until 10, now 8 and seconds 1, until stays 10.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }

            var go = new GameObject("MOD_CurseMarks");
            var fx = go.AddComponent<OrochimaruMarksPawnFx>();
            fx.pawn = pawn;
            fx.until = Time.time + seconds;
            fx.delay = delay;
            // Build creates the renderers under this object's transform; the map entry is then
            // set, overwriting any destroyed instance.
            fx.Build();
            Active[pawn] = fx;
        }

        // Cursed seal marks that spread out from the mark on the neck.
        private static readonly HumanBodyBones[][] Chains =
        {
            new[] { HumanBodyBones.Neck, HumanBodyBones.Head },
            new[] { HumanBodyBones.Neck, HumanBodyBones.Chest, HumanBodyBones.Spine, HumanBodyBones.Hips },
            new[] { HumanBodyBones.Neck, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand },
            new[] { HumanBodyBones.Neck, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand },
            new[] { HumanBodyBones.Hips, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot },
            new[] { HumanBodyBones.Hips, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot },
        };

        /// <summary>
        /// Posts per bone segment; a four-bone chain has 3 segments, so 3 * 5 + 1 = 16 posts at
        /// full reveal.
        /// </summary>
        private const int PerSegment = 5;

        private Pawn pawn;
        private float until;
        private float delay;
        /// <summary>
        /// Seconds since this effect started, summed from frame deltas; drives the reveal timing
        /// and the Perlin waver.
        /// </summary>
        private float t;

        /// <summary>
        /// The three lists are parallel and indexed by strand: the renderer, its index into Chains,
        /// and its random phase.
        /// </summary>
        private readonly List<LineRenderer> lines = new List<LineRenderer>();
        private readonly List<int> lineChain = new List<int>();
        private readonly List<float> linePhase = new List<float>();
        private ParticleSystem wisps;
        private float wispAcc;

        private void Build()
        {
            for (int c = 0; c < Chains.Length; c++)
            {
                // Two strands per chain, so the six chains give twelve lines.
                int strands = 2;
                for (int s = 0; s < strands; s++)
                {
                    LineRenderer line = Fx.NewLine(transform, "mark");
                    line.positionCount = 0;
                    line.numCapVertices = 1;
                    line.numCornerVertices = 0;
                    lines.Add(line);
                    lineChain.Add(c);
                    // Phase is random in [0, 10) plus 3.7 for the second strand, so the two
                    // strands of a chain bite and waver differently.
                    linePhase.Add(Random.value * 10f + s * 3.7f);
                }
            }
            wisps = Fx.NewParticles(transform, "wisps", 300, -0.12f);
        }

        /// <summary>
        /// Approximate body thickness at each bone in world units, before pawn scale; BuildMark
        /// interpolates it along a segment to lift posts off the body.
        /// </summary>
        private static float Radius(HumanBodyBones b)
        {
            switch (b)
            {
                case HumanBodyBones.Head:
                    return 0.11f;
                case HumanBodyBones.Neck:
                    return 0.065f;
                case HumanBodyBones.Chest:
                    return 0.16f;
                case HumanBodyBones.Spine:
                    return 0.14f;
                case HumanBodyBones.Hips:
                    return 0.14f;
                case HumanBodyBones.LeftUpperArm:
                case HumanBodyBones.RightUpperArm:
                    return 0.065f;
                case HumanBodyBones.LeftLowerArm:
                case HumanBodyBones.RightLowerArm:
                    return 0.05f;
                case HumanBodyBones.LeftHand:
                case HumanBodyBones.RightHand:
                    return 0.04f;
                case HumanBodyBones.LeftUpperLeg:
                case HumanBodyBones.RightUpperLeg:
                    return 0.085f;
                case HumanBodyBones.LeftLowerLeg:
                case HumanBodyBones.RightLowerLeg:
                    return 0.06f;
                default:
                    return 0.05f;
            }
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Runs 0.1 seconds past until, by which time fade has already reached zero.
            if (pawn == null || pawn.IsDead || Time.time >= until + 0.1f)
            {
                Destroy(gameObject);
                return;
            }

            Camera cam = Camera.main;
            // Without a main camera, a point 3 units in front of the pawn and 1.6 up serves as the
            // viewpoint.
            Vector3 camPos = cam != null ? cam.transform.position
                : pawn.transform.position + pawn.transform.forward * 3f + Vector3.up * 1.6f;
            // Pawn height scale clamped to 0.2..3 so widths and offsets stay bounded for very
            // small or large pawns.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            bool firstPerson = Bones.InFirstPerson(pawn);
            // Rises from 0 to 1 over 1.6 seconds after the delay; before the delay it clamps to 0.
            float grow = Mathf.Clamp01((t - delay) / 1.6f);
            // Stays 1 until the last 1.5 seconds, then falls to 0 at until.
            float fade = Mathf.Clamp01((until - Time.time) / 1.5f);

            for (int i = 0; i < lines.Count; i++)
            {
                LineRenderer lr = lines[i];
                int chain = lineChain[i];
                if (lr == null)
                {
                    continue;
                }
                if (firstPerson)
                {
                    lr.enabled = false;
                    continue;
                }
                // Neck, torso and arm marks spread first; the leg marks follow.
                float reveal = chain < 4 ? Mathf.Clamp01(grow / 0.75f)
                    : Mathf.Clamp01((grow - 0.45f) / 0.55f);
                // The neck-to-head chain tops out at 60% reveal. At grow 0.5, chains 1 to 3 show
                // 0.667, chain 0 shows 0.4 and the leg chains (0.5 - 0.45) / 0.55 = 0.09.
                if (chain == 0)
                {
                    reveal *= 0.6f;
                }
                if (reveal <= 0.01f)
                {
                    lr.enabled = false;
                    continue;
                }
                lr.enabled = true;
                BuildMark(Chains[chain], camPos, s, linePhase[i], reveal);
                int count = scratch.Count;
                // The buffer grows to twice the needed size and never shrinks.
                if (buffer.Length < count)
                {
                    buffer = new Vector3[count * 2];
                }
                for (int k = 0; k < count; k++)
                {
                    buffer[k] = scratch[k];
                }
                lr.positionCount = count;
                lr.SetPositions(buffer);
                // Alpha and width follow fade and pawn scale.
                Fx.SetLine(lr, Fx.OrochimaruCurse, 0.92f * fade, 0.022f * s);
                if (count > 1 && fade > 0.05f)
                {
                    // The accumulator is shared by all strands; each adds 4 * reveal per second,
                    // the whole part is emitted and the fraction carried, so twelve strands at
                    // full reveal shed about 48 wisps per second.
                    wispAcc += dt * 4f * reveal;
                    int n = (int)wispAcc;
                    wispAcc -= n;
                    for (int k = 0; k < n; k++)
                    {
                        // Each wisp starts at a random post and drifts upward; 70% are near-black,
                        // the rest purple.
                        Fx.Emit(wisps, buffer[Random.Range(0, count)],
                            Vector3.up * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.1f,
                            Random.Range(0.04f, 0.09f) * s, Random.Range(0.35f, 0.7f),
                            Random.value < 0.7f ? new Color(0.03f, 0.02f, 0.04f, 0.9f) : new Color(0.3f, 0.08f, 0.42f, 0.8f));
                    }
                }
            }
        }

        // One seal mark: posts along the bone chain, wavering across it. The reveal
        // grows from the chain's start, so the marks race in.
        private void BuildMark(HumanBodyBones[] chain, Vector3 camPos, float s, float phase, float reveal)
        {
            // scratch is reused each call, so LateUpdate must copy it out before the next strand
            // is built.
            scratch.Clear();
            int segments = chain.Length - 1;
            int posts = segments * PerSegment + 1;
            // At least two posts are kept so the line is drawable. A four-bone chain at reveal 0.5
            // shows round(16 * 0.5) = 8 posts; the neck-to-head chain at its 0.6 cap shows round(6
            // * 0.6) = 4.
            int visible = Mathf.Max(2, Mathf.RoundToInt(posts * reveal));
            for (int p = 0; p < visible; p++)
            {
                float along = p / (float)PerSegment;
                // Clamping to the last segment makes the final post (along 3 on a four-bone chain)
                // use segment 2 with lt 1, landing exactly on the last bone.
                int s0 = Mathf.Min(segments - 1, (int)along);
                float lt = along - s0;
                HumanBodyBones a = chain[s0];
                HumanBodyBones b = chain[s0 + 1];
                Vector3 c = Vector3.Lerp(Bones.Position(pawn, a), Bones.Position(pawn, b), lt);
                float r = Mathf.Lerp(Radius(a), Radius(b), lt) * s;
                Vector3 toCam = camPos - c;
                // Guards the normalize when the camera sits on the post.
                if (toCam.sqrMagnitude < 0.0001f)
                {
                    toCam = Vector3.forward;
                }
                toCam.Normalize();
                // Perpendicular to both the bone and the view direction, so the offsets below move
                // posts sideways across the bone as seen from the camera.
                Vector3 axis = Vector3.Cross(Bones.Position(pawn, b) - Bones.Position(pawn, a), toCam);
                if (axis.sqrMagnitude < 0.000001f)
                {
                    axis = Vector3.right;
                }
                axis.Normalize();
                // Alternates sign each post to zigzag; every third post, starting at p = 1, adds a
                // Perlin-driven waver, and the bite follows a sine along the chain scaled by local
                // radius.
                float wobble = (p % 2 == 0 ? 1f : -1f) * 0.022f * s;
                float waver = p % 3 == 1
                    ? (0.04f + 0.03f * Mathf.PerlinNoise(t * 3f + phase, p)) * s : 0f;
                float bite = Mathf.Sin(phase + p * 0.9f) * r * 0.45f;
                // The post is lifted toward the camera by the body radius plus a small margin so
                // it sits in front of the surface.
                scratch.Add(c + toCam * (r + 0.008f * s) + axis * (wobble + waver + bite));
            }
        }

        private readonly List<Vector3> scratch = new List<Vector3>();
        private Vector3[] buffer = new Vector3[64];

        private void OnDestroy()
        {
            OrochimaruMarksPawnFx self;
            // Removes the entry only while it still points to this instance, so a replacement
            // created under the same pawn is kept.
            if (pawn != null && Active.TryGetValue(pawn, out self) && self == this)
            {
                Active.Remove(pawn);
            }
        }
    }
}
