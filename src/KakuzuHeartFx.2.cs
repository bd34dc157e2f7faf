/*
 * Plays a timed heart-theft effect on its own GameObject. Init is called once to record the
 * caster, target id, timings and sounds, and to build five threads, a hidden heart model and a
 * particle system under this transform. LateUpdate then advances one clock, t, each frame. It
 * tracks the target until the kill time and tears the heart out once. It flies the heart to the
 * caster's chest until the heal time, and drives every thread through reach, hold and retract
 * phases. The object destroys itself shortly after the heal time, and OnDestroy frees the
 * materials Init created.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // Kakuzu's heart theft. Five threads reach out to the target. At the kill moment a red heart is torn
    // out of it and flies back in an arc to the caster's chest, beating as it goes. Then it goes in, with
    // a heal sparkle, and the threads draw back. Cosmetic only.
    internal class KakuzuHeartFx : MonoBehaviour
    {
        /// <summary>
        /// Null-checked wherever it is read; with no caster the chest falls back to the last aim
        /// point and every scale defaults to 1.
        /// </summary>
        private YAPYAP.Pawn caster;
        private Transform target;
        /// <summary>
        /// Used to look the target up again each frame while it is missing, until the heart is
        /// torn; zero turns the retry off.
        /// </summary>
        private uint targetId;
        /// <summary>
        /// Last known effect centre; it stops changing once the heart is torn, so it also marks the
        /// tear spot that threads point back to after arrival.
        /// </summary>
        private Vector3 lastAim;
        /// <summary>
        /// Passed by reference, together with haveOffset, to KakuzuTarget.Center, so whatever it
        /// stores carries over between frames.
        /// </summary>
        private Vector3 offset;
        private bool haveOffset;
        /// <summary>
        /// t counts seconds since the effect started; killAt and healAt are compared against it.
        /// </summary>
        private float killAt, healAt, t;
        /// <summary>
        /// Spread of the threads and their pull radius around the target; 0.4 when no target is
        /// found at Init.
        /// </summary>
        private float radius;
        /// <summary>
        /// torn and arrived make the kill and heal events fire once each, in that order.
        /// </summary>
        private bool torn;
        private bool arrived;
        private EventReference impact, healSound;

        private readonly List<KakuzuThread> threads = new List<KakuzuThread>();
        /// <summary>
        /// Every material Init creates, kept so OnDestroy can release them.
        /// </summary>
        private readonly List<Material> materials = new List<Material>();
        private Transform heart;
        /// <summary>
        /// Where the heart starts its flight, fixed at the kill moment.
        /// </summary>
        private Vector3 heartFrom;
        private ParticleSystem drops;

        /// <summary>
        /// Reach is how long the threads take to extend and Retract how long they take to withdraw.
        /// The same values also serve as the lower bound of the caster scale clamp and as the
        /// first-person chest drop.
        /// </summary>
        private const float Reach = 0.30f, Retract = 0.35f;

        public void Init(YAPYAP.Pawn caster, uint npcId, Vector3 at, float killAt, float healAt,
            EventReference impact, EventReference healSound)
        {
            this.caster = caster;
            targetId = npcId;
            lastAim = at;
            // Timing is forced into order: the kill is at least 0.4 s in, and the heal at least
            // 0.15 s after it. For example, killAt 0.2 and healAt 0.3 become 0.4 and 0.55.
            this.killAt = Mathf.Max(0.4f, killAt);
            this.healAt = Mathf.Max(this.killAt + 0.15f, healAt);
            this.impact = impact;
            this.healSound = healSound;

            target = KakuzuTarget.Find(npcId);
            radius = target != null ? KakuzuTarget.WrapRadius(target, 1) : 0.4f;
            // The caster's height scale, clamped to 0.3..3, thickens threads for bigger casters.
            // Thread i sits at (i/4 − 0.5) × 0.8 × radius across the target, so with the 0.4
            // default radius the five offsets are −0.16, −0.08, 0, 0.08 and 0.16.
            float scale =
                caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Reach, 3f) : 1f;

            // Five threads, spread across the target's width.
            for (int i = 0; i < 5; i++)
                threads.Add(new KakuzuThread(transform, Random.Range(0.024f, 0.034f) * scale,
                    (i / 4f - 0.5f) * radius * 0.8f));

            Material redMat = Fx.Solid(Fx.KakuzuHeartRed, 0.9f);
            Material veinMat = Fx.Solid(new Color(0.4f, 0.03f, 0.05f, 1f), 0.4f);
            materials.Add(redMat);
            materials.Add(veinMat);

            heart = new GameObject("heart").transform;
            heart.SetParent(transform, false);
            // Two lobes and a point is enough to read as a heart.
            Fx.Part(heart, PrimitiveType.Sphere, new Vector3(-0.055f, 0.03f, 0f),
                new Vector3(0.13f, 0.13f, 0.11f), Vector3.zero, redMat);
            Fx.Part(heart, PrimitiveType.Sphere, new Vector3(0.055f, 0.03f, 0f),
                new Vector3(0.13f, 0.13f, 0.11f), Vector3.zero, redMat);
            Fx.Part(heart, PrimitiveType.Cube, new Vector3(0f, -0.045f, 0f),
                new Vector3(0.12f, 0.12f, 0.10f), new Vector3(0f, 0f, 45f), redMat);
            // Valve at the top.
            Fx.Part(heart, PrimitiveType.Cylinder, new Vector3(0.02f, 0.11f, 0f),
                new Vector3(0.035f, 0.04f, 0.035f), new Vector3(0f, 0f, -15f), veinMat);
            // Hidden until LateUpdate reaches the kill time.
            heart.gameObject.SetActive(false);

            drops = Fx.NewParticles(transform, "drops", 120, 0.6f);
        }

        private Vector3 Chest()
        {
            if (caster == null) return lastAim;
            // In first person the point used is half a metre ahead of the look origin and 0.35
            // below it, rather than the chest bone.
            if (Bones.InFirstPerson(caster))
                return caster.LookOrigin + Bones.Facing(caster) * 0.5f - Vector3.up * Retract;
            return Bones.Position(caster, HumanBodyBones.Chest);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Keeps trying to resolve a target not found at Init, but only before the tear, since
            // the position is no longer followed afterwards.
            if (target == null && targetId != 0 && !torn)
                target = KakuzuTarget.Find(targetId);

            // After the tear, now stays at the last aim point, so the threads no longer follow the
            // target.
            Vector3 now =
                target != null && !torn ? KakuzuTarget.Center(target, lastAim, ref offset, ref haveOffset) : lastAim;
            lastAim = now;
            Vector3 chest = Chest();

            // The torn flag makes the impact sound, shake and 30 drops happen on exactly one
            // frame.
            if (!torn && t >= killAt)
            {
                torn = true;
                heartFrom = now;
                heart.gameObject.SetActive(true);
                Fx.PlayQuiet(impact, now, 0.9f);
                Fx.Shake(now, 8f, 0.14f);
                for (int i = 0; i < 30; i++)
                    Fx.Emit(drops, now + Random.insideUnitSphere * 0.2f,
                        Random.insideUnitSphere * 2.2f + Vector3.up, Random.Range(0.04f, 0.10f),
                        Random.Range(0.4f, 0.8f),
                        Random.value < 0.5f ? Fx.KakuzuHeartRed : new Color(0.25f, 0.02f, 0.04f, 1f));
            }

            // Without a flying heart the threads converge on the target centre with the full wrap
            // radius.
            Vector3 heartPos = now;
            float pullRadius = radius;
            if (torn && !arrived)
            {
                // It moves back in a quick arc, and it is smaller by the time it lands.
                float k = Mathf.Clamp01((t - killAt) / (healAt - killAt));
                // Smoothstep: k 0.25 gives ease 0.156 and k 0.5 gives 0.5, so the heart leaves and
                // lands slowly. The divisor is at least 0.15 because of Init's clamp.
                float ease = k * k * (3f - 2f * k);
                heartPos = Vector3.Lerp(heartFrom, chest, ease);
                // Arc height 0.4·sin(ease·π) is zero at both ends and 0.4 at the midpoint.
                heartPos += Vector3.up * (0.4f * Mathf.Sin(ease * Mathf.PI));
                heart.position = heartPos;
                // Faces along the horizontal direction to the chest, falling back to world forward
                // when that direction is nearly zero, since LookRotation needs a non-zero vector.
                heart.rotation = Quaternion.LookRotation(
                    (DomainHelpers.Flat(chest - heartFrom)).sqrMagnitude > 0.0001f
                        ? DomainHelpers.Flat(chest - heartFrom)
                        : Vector3.forward);
                // Only the positive half of the sine adds size, so the heart swells up to 18%
                // about every 0.35 s (2π/18), then rests.
                float beat = 1f + 0.18f * Mathf.Max(0f, Mathf.Sin(t * 18f));
                // Shrinks from 1.4 to 0.9 of its scaled size over the flight.
                heart.localScale = Vector3.one * beat
                    * (caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Reach, 3f) : 1f)
                    * Mathf.Lerp(1.4f, 0.9f, ease);

                heartPos = heart.position;
                // The threads close tightly on the small heart instead of spreading over the
                // target's width.
                pullRadius = 0.12f * (caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, Reach, 3f) : 1f);
                // About 20 drops a second on average, independent of frame rate while dt stays
                // under 0.05.
                if (Random.value < dt * 20f)
                    Fx.Emit(drops, heartPos, Random.insideUnitSphere * 0.4f,
                        Random.Range(0.03f, 0.06f), 0.4f, Fx.KakuzuHeartRed);
            }
            // Checked after the flight block, so on the arrival frame the heart is placed at the
            // chest before it is hidden.
            if (torn && !arrived && t >= healAt)
            {
                arrived = true;
                heart.gameObject.SetActive(false);
                Fx.Sparkle(chest, new Color(0.45f, 1f, 0.5f, 1f), 0.8f);
                Fx.PlayQuiet(healSound, chest, 0.8f);
            }

            for (int i = 0; i < threads.Count; i++)
            {
                // Each thread runs 0.03 s behind the previous one, so the fifth lags by 0.12 s.
                float local = t - i * 0.03f;
                float reach, hold, thin;
                if (local < Reach)
                {
                    // Each thread goes out a little after the one before it.
                    float k = Mathf.Clamp01(local / Reach);
                    // Ease-out: k 0.5 gives reach 0.75, while thin falls from 0.3 to 0.05.
                    reach = 1f - (1f - k) * (1f - k);
                    hold = 0f;
                    thin = 0.25f * (1f - k) + 0.05f;
                }
                else if (local < healAt)
                {
                    reach = 1f;
                    // Ramps hold from 0 to 1 over 0.2 s after the thread has fully reached.
                    hold = Mathf.Clamp01((local - Reach) / 0.2f);
                    thin = 0.03f;
                }
                else
                {
                    // Retracts over 0.35 s from healAt in the thread's own delayed time, while
                    // thin rises back to 0.25.
                    float k = Mathf.Clamp01((local - healAt) / Retract);
                    reach = 1f - k;
                    hold = 0f;
                    thin = 0.05f + 0.2f * k;
                }
                // The first thread comes from the chest, the rest from points around the body.
                Vector3 from = i == 0 ? chest : KakuzuTarget.BodyPoint(caster, i, chest);
                // Each thread gets its own time value, offset by 0.41 per index.
                threads[i].Set(from, heartPos, reach, hold, pullRadius, thin, t + i * 0.41f, 1f);
            }

            // healAt + 0.65 s: the last thread, 0.12 s behind, finishes retracting at healAt +
            // 0.47, so every thread is back before removal.
            if (t > healAt + Retract + Reach) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Destroys the materials made with Fx.Solid in Init.
            foreach (Material m in materials)
                if (m != null) Destroy(m);
        }
    }
}
