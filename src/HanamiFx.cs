/*
 * Three self-destroying effects share one flower theme. HanamiFieldFx rings a floor point, sized
 * to a networked NPC when one is found, with flowers, a glowing circle and rising pollen, then
 * shrinks them away when its lifetime runs out. HanamiRootsFx builds every wooden spike along a
 * line up front and times each one by distance over speed. A single clock in its Update then
 * drives their rise, retraction, dirt bursts and sounds. HanamiDomainFx is keyed by cast id
 * through static Begin and End; it grows a dome, a floor disc, flowers and a sphere-built arm on
 * the caster while drawing light from enemies once a second. Each effect tears itself down when a
 * round starts or ends.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Flowers bloom out of the floor around the target, a golden ring opens
    /// under them, pollen drifts upwards, and it all quietly fades away.
    /// </summary>
    internal class HanamiFieldFx : MonoBehaviour
    {
        /// <summary>
        /// Static, so the round events are subscribed once for the whole class rather than once per
        /// instance.
        /// </summary>
        private static bool hooked;
        private NpcBehaviour npc;
        private float life;
        private float t;
        private float ring;
        /// <summary>
        /// flowers, phase and size are parallel lists indexed by the same i, and Update reads
        /// phase[i] and size[i] for flowers[i], so all three must stay in step.
        /// </summary>
        private readonly List<Transform> flowers = new List<Transform>();
        private readonly List<float> phase = new List<float>();
        private readonly List<float> size = new List<float>();
        private LineRenderer glow;
        private ParticleSystem pollen;

        /// <summary>
        /// Every live field adds itself here in Init and removes itself in OnDestroy, which lets
        /// EndAll reach fields it did not create.
        /// </summary>
        private static readonly List<HanamiFieldFx> Running = new List<HanamiFieldFx>();

        /// <summary>
        /// Builds the whole effect at once, and Update only animates what Init made; an Update
        /// before Init would see life 0 and destroy the object on its first frame.
        /// </summary>
        public void Init(uint npcId, Vector3 at, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            Running.Add(this);
            // If the id is unknown or the object is gone, npc stays null: the size falls back to
            // 0.6 and the floor probe ignores no transform.
            if (NetworkClient.spawned.TryGetValue(npcId, out var spawned) && spawned != null)
            {
                npc = spawned.GetComponent<NpcBehaviour>();
            }
            // Clamped to 0.5–30 s, plus 0.5 s so the fade has room: seconds 10 gives life 10.5,
            // and seconds 0.1 gives 1.0.
            life = Mathf.Clamp(seconds, 0.5f, 30f) + 0.5f;
            float size0 = 0.6f;
            if (npc != null)
            {
                Bounds bounds = Transmute.BoundsOf(npc.gameObject);
                // The wider horizontal half-extent, clamped to 0.3–3, sets the ring. An NPC with
                // extents x 0.4 and z 0.5 gives size0 0.5 and ring 1.2.
                size0 = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z), 0.3f, 3f);
            }
            ring = size0 + 0.7f;
            transform.position = Combat.FloorBelow(at + Vector3.up * 0.5f, npc != null ? npc.transform : null, 3f);

            // ring can only be 1.0–3.7, so this gives 8 to 26 flowers. Ring 1.2 gives 8.4, so 8
            // flowers; with no NPC the ring is 1.3 and there are 9.
            int count = Mathf.Clamp(Mathf.RoundToInt(ring * 7f), 8, 28);
            for (int i = 0; i < count; i++)
            {
                // Angles are evenly spaced, each jittered by at most a quarter of a slot, so
                // neighbours never swap order; the radius is jittered by −0.2 to +0.25 m.
                float angle = (i + Random.Range(-0.25f, 0.25f)) / count * Mathf.PI * 2f;
                float r = ring + Random.Range(-0.2f, 0.25f);
                Transform flower =
                    Fx.HanamiFlower(transform,
                        Fx.HanamiBlooms[Random.Range(0, Fx.HanamiBlooms.Length)], 5 + i % 2);
                flower.localPosition = new Vector3(Mathf.Cos(angle) * r, 0f, Mathf.Sin(angle) * r);
                flower.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                // Zero scale keeps each flower hidden until Update grows it; phase seeds its sway
                // and size sets its final scale.
                flower.localScale = Vector3.zero;
                flowers.Add(flower);
                phase.Add(Random.Range(0f, 6f));
                size.Add(Random.Range(0.55f, 0.85f));
            }

            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.loop = true;
            // Update refills these 40 looped points every frame through Fx.Circle.
            glow.positionCount = 40;

            pollen = Fx.NewParticles(transform, "pollen", 200, -0.03f);
        }

        /// <summary>
        /// Called on round start and end. It destroys every registered field, walking a copy of
        /// Running and then clearing it, so the OnDestroy calls that follow find nothing left to
        /// remove.
        /// </summary>
        private static void EndAll()
        {
            foreach (var field in Running.ToArray())
            {
                if (field != null)
                {
                    Destroy(field.gameObject);
                }
            }
            Running.Clear();
        }

        private void Update()
        {
            // t is this field's own clock, counted from its first Update, so every timing below is
            // relative to spawn rather than to Time.time.
            t += Time.deltaTime;
            if (t >= life)
            {
                Destroy(gameObject);
                return;
            }
            // Ease-out over 0.35 s: at t 0.175 the linear 0.5 becomes 1 − 0.25 = 0.75. fade falls
            // from 1 to 0 over the last 0.45 s, and alpha is the product of the two.
            float bloom = Mathf.Clamp01(t / 0.35f);
            bloom = 1f - (1f - bloom) * (1f - bloom);
            float fade = Mathf.Clamp01((life - t) / 0.45f);
            float alpha = bloom * fade;

            for (int i = 0; i < flowers.Count; i++)
            {
                Transform flower = flowers[i];
                if (flower == null)
                {
                    continue;
                }
                // Each flower starts 0.012 s after the one before, so flower 20 begins growing
                // 0.24 s in and a ripple runs around the ring.
                float start = Mathf.Clamp01((t - i * 0.012f) / 0.35f);
                flower.localScale = Vector3.one * size[i] * alpha * start;
                // Keeps the yaw set in Init and rocks the flower up to ±8° about x and z, at two
                // rates offset by its own phase.
                Vector3 e = flower.localEulerAngles;
                flower.localRotation = Quaternion.Euler(
                    Mathf.Sin(t * 2.5f + phase[i]) * 8f, e.y,
                    Mathf.Cos(t * 2.1f + phase[i]) * 8f);
            }

            // The glow sits 5 cm above the floor point and opens from 40% to 100% of the ring
            // radius as bloom eases in.
            Fx.Circle(glow, transform.position + Vector3.up * 0.05f, Vector3.right, Vector3.forward, ring * (0.4f + 0.6f * bloom));
            Fx.SetLine(glow, Fx.HanamiPetal, 0.45f * alpha, 0.25f);

            // On roughly half of all frames, one pollen mote appears inside the ring, 0.3–1.6 m up
            // and drifting mostly upward, so the emission rate follows the frame rate.
            if (Random.value < 0.5f)
            {
                Vector2 o = Random.insideUnitCircle * ring;
                Fx.Emit(pollen, transform.position + new Vector3(o.x, Random.Range(0.3f, 1.6f), o.y),
                    Random.insideUnitSphere * 0.2f + Vector3.up * 0.1f,
                    Random.Range(0.025f, 0.05f), Random.Range(0.8f, 1.5f), new Color(1f, 0.95f, 0.6f, 0.8f));
            }
        }

        private void OnDestroy()
        {
            // Keeps Running limited to live fields, whether a field ended on its own timer or
            // through EndAll.
            Running.Remove(this);
        }
    }

    /// <summary>
    /// The Roots: wooden spikes heave up out of the ground one after another
    /// along a line.
    /// </summary>
    internal class HanamiRootsFx : MonoBehaviour
    {
        /// <summary>
        /// Stand is how long a spike holds full height after its start, and Retract is how long it
        /// takes to sink back. Both also set when the whole effect is destroyed.
        /// </summary>
        private const float Stand = 0.9f;
        private const float Retract = 0.4f;

        /// <summary>Where the ground is at `along` metres from the start.</summary>
        public static Vector3 FloorAt(Vector3 start, Vector3 fwd, float along, Transform ignore)
        {
            // The probe starts 1.5 m above the point `along` metres down the line.
            Vector3 point = start + fwd * along + Vector3.up * 1.5f;
            Vector3 ground = Combat.FloorBelow(point, ignore, 4f);
            // If the ray found nothing, keep the spike where it stands rather
            // than dropping it into the void.
            if ((ground - point).sqrMagnitude < 0.0001f)
            {
                ground = new Vector3(point.x, start.y, point.z);
            }
            return ground;
        }

        /// <summary>
        /// One spike: its transform, its start time At on the effect's clock, the ground point its
        /// dirt burst comes from, and whether that burst has already happened.
        /// </summary>
        private class Spike
        {
            public Transform T;
            public float At;
            public float Height;
            public Vector3 Base;
            public bool Burst;
        }

        private float t;
        private float lastAt;
        private readonly List<Spike> spikes = new List<Spike>();
        /// <summary>
        /// soundAt and soundPos are parallel lists in ascending time order, which lets Update play
        /// them with the single forward index nextSound.
        /// </summary>
        private readonly List<float> soundAt = new List<float>();
        private readonly List<Vector3> soundPos = new List<Vector3>();
        private ParticleSystem dirt;
        private EventReference impact;
        private int nextSound;
        /// <summary>
        /// Set only at the end of Init, so OnDestroy unsubscribes only if Init actually subscribed.
        /// </summary>
        private bool hooked;

        public void Init(Vector3 start, Vector3 fwd, float length, float speed, EventReference impact)
        {
            this.impact = impact;
            // A near-zero direction falls back to world forward. Speed is floored at 1 m/s, so
            // spike times stay finite and never exceed length seconds.
            fwd = fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward;
            speed = Mathf.Max(1f, speed);
            transform.position = start;
            dirt = Fx.NewParticles(transform, "dirt", 500, 1f);

            Material wood = DagonPalette.Get(Fx.HanamiBark, 0.03f);
            Material woodDark = DagonPalette.Get(Fx.HanamiBarkDark, 0.02f);
            Material tip = DagonPalette.Get(new Color(0.6f, 0.46f, 0.3f, 1f), 0.04f);

            // side is perpendicular to both up and fwd, and spikes scatter ±0.5 m along it; it is
            // zero if fwd points straight up or down.
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            int row = 0;
            // A row of spikes every 1.3 metres, from 1.2 metres ahead out to the end.
            for (float d = 1.2f; d <= length; d += 1.3f)
            {
                // The local t shadows the field t. For example, length 5 and speed 10 give rows at
                // 1.2, 2.5 and 3.8 m, rising at 0.12, 0.25 and 0.38 s. With a length under 1.2
                // there are no rows, lastAt stays 0 and the effect ends after 1.5 s.
                Vector3 ground = FloorAt(start, fwd, d, null);
                float t = d / speed;
                lastAt = t;
                // Even rows get two trunks and odd rows three. Trunks after the first are 75% as
                // tall and 80% as wide, and each starts 0.04 s after the one before it.
                int trunks = 2 + row % 2;
                for (int b = 0; b < trunks; b++)
                {
                    Transform spike = new GameObject("spike").transform;
                    spike.SetParent(transform, false);
                    float height = Random.Range(1.4f, 2.4f) * (b == 0 ? 1f : 0.75f);
                    float width = Random.Range(0.22f, 0.32f) * (b == 0 ? 1f : 0.8f);

                    // Trunk, a narrower ring, a tip and a side knot.
                    Fx.Part(spike, PrimitiveType.Cylinder, new Vector3(0f, height * 0.3f, 0f),
                        new Vector3(width, height * 0.3f, width), Vector3.zero, b % 2 == 0 ? wood : woodDark);
                    Fx.Part(spike, PrimitiveType.Cylinder, new Vector3(0f, height * 0.68f, 0f),
                        new Vector3(width * 0.7f, height * 0.12f, width * 0.7f), Vector3.zero, wood);
                    Fx.Part(spike, PrimitiveType.Capsule, new Vector3(0f, height * 0.86f, 0f),
                        new Vector3(width * 0.45f, height * 0.16f, width * 0.45f), Vector3.zero, tip);
                    Fx.Part(spike, PrimitiveType.Sphere,
                        new Vector3(width * 0.5f, height * 0.15f, 0f),
                        new Vector3(width * 1.2f, width * Retract, width * 0.5f),
                        new Vector3(0f, 0f, 40f), woodDark);

                    // Each spike is scattered around the row point and tilted randomly off
                    // vertical, with a bias of 0.2 toward fwd, so the spikes fan out and lean
                    // along the line.
                    Vector3 offset = side * Random.Range(-0.5f, 0.5f) + fwd * Random.Range(-0.3f, 0.3f);
                    Vector3 dir = (Vector3.up + Random.insideUnitSphere * 0.35f + fwd * 0.2f).normalized;
                    spike.position = ground + offset;
                    spike.rotation = Quaternion.FromToRotation(Vector3.up, dir) *
                                     Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                    // Zero scale hides the spike until its time; Base keeps the ground point for
                    // its dirt burst.
                    spike.localScale = Vector3.zero;
                    spikes.Add(new Spike { T = spike, At = t + b * 0.04f, Height = height, Base = ground + offset });
                }
                // Impact sounds play only on rows 0, 3, 6 and so on, at each row's ground point.
                if (row % 3 == 0)
                {
                    soundAt.Add(t);
                    soundPos.Add(ground);
                }
                row++;
            }
            // Subscribed per instance, unlike the static hooks of the other two effects, so
            // OnDestroy must remove these handlers.
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
            hooked = true;
        }

        private void Stop()
        {
            // `if (this)` is Unity's destroyed-object test, so an event reaching an effect that is
            // already destroyed does nothing.
            if (this) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // With lastAt + 0.9 + 0.4 + 0.2, this ends 0.2 s after the last row's first trunk
            // finishes retracting. That row's later trunks start 0.04–0.08 s behind it and still
            // finish inside the margin.
            if (t >= lastAt + Stand + Retract + 0.2f)
            {
                Destroy(gameObject);
                return;
            }
            // Plays every sound whose time has passed, so one long frame can fire several sounds
            // without skipping any.
            while (nextSound < soundAt.Count && t >= soundAt[nextSound])
            {
                Fx.PlaySound(impact, soundPos[nextSound]);
                nextSound++;
            }
            foreach (var spike in spikes)
            {
                if (spike.T == null)
                {
                    continue;
                }
                float age = t - spike.At;
                if (age < 0f)
                {
                    continue;
                }
                // The first frame a spike is due, it throws six dirt particles exactly once; dv.y
                // is forced to at least 2, so all of them fly upward.
                if (!spike.Burst)
                {
                    spike.Burst = true;
                    for (int d = 0; d < 6; d++)
                    {
                        Vector3 dv = Random.insideUnitSphere * 2.5f;
                        dv.y = Mathf.Abs(dv.y) + 2f;
                        Fx.Emit(dirt, spike.Base + Random.insideUnitSphere * 0.3f, dv,
                            Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f),
                            Random.value < 0.5f ? Fx.HanamiBarkDark : new Color(0.3f, 0.25f, 0.2f, 1f));
                    }
                }
                // Erupt fast, then slip back in.
                float up = Mathf.Clamp01(age / 0.12f);
                // At age 0.06 s the linear 0.5 eases to 0.75, and the spike reaches full height by
                // 0.12 s. down runs from 0 to 1 between ages 0.9 and 1.3 s, which brings y back to
                // 0.
                up = 1f - (1f - up) * (1f - up);
                float down = Mathf.Clamp01((age - Stand) / Retract);
                float y = up * (1f - down);
                // Only y is scaled by the animation. Once y is 0.001 or below, the whole vector is
                // zeroed, so a finished spike leaves no flat, full-width disc behind.
                spike.T.localScale = new Vector3(1f, Mathf.Max(0.001f, y), 1f) * (y > 0.001f ? 1f : 0f);
            }
        }

        private void OnDestroy()
        {
            // Undoes only the subscriptions that Init made.
            if (!hooked) return;
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Ceremonial Sea of Light. A dome opens, flowers unfurl across the floor,
    /// the caster's arm changes, and streams of light drain from the enemies
    /// into the palm.
    /// </summary>
    internal class HanamiDomainFx : MonoBehaviour
    {
        /// <summary>
        /// One domain per cast id. A replaced domain's OnDestroy removes the entry only if it still
        /// points to that domain, so a newer domain under the same id keeps its slot.
        /// </summary>
        private static readonly Dictionary<int, HanamiDomainFx> Active = new Dictionary<int, HanamiDomainFx>();
        private static bool hooked;

        private int castId;
        private Pawn caster;
        private MahitoDomeFx dome;
        private Vector3 center;
        private float radius;
        private float duration;
        private float t;
        /// <summary>
        /// −1 means open. Close sets it to 0, and Update then counts seconds since closing, fading
        /// over 0.6 s and destroying the object after 0.7 s.
        /// </summary>
        private float closing = -1f;
        /// <summary>
        /// The Time.time of the next drain; because it starts at 0, the first drain happens on the
        /// first Update.
        /// </summary>
        private float nextDrain;
        /// <summary>
        /// flowers and flowerSize are parallel lists that Update reads together by index.
        /// </summary>
        private readonly List<Transform> flowers = new List<Transform>();
        private readonly List<float> flowerSize = new List<float>();
        private Transform floorDisc;
        private Material floorMat;
        private ParticleSystem streams;
        private readonly List<GameObject> armParts = new List<GameObject>();
        /// <summary>
        /// Holds four arm segments at indices 0–3, then three buds at 4–6; LateUpdate depends on
        /// that order.
        /// </summary>
        private readonly List<Transform> fpSegments = new List<Transform>();
        private Transform fpArm;

        /// <summary>
        /// Any domain already under castId is asked to close and fade first, and then the new one
        /// overwrites the entry, so two domains can briefly coexist for one id.
        /// </summary>
        public static void Begin(Pawn caster, int castId, Vector3 center, float radius, float duration)
        {
            End(castId);
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            var fx = new GameObject("MOD_HanamiDomain").AddComponent<HanamiDomainFx>();
            Active[castId] = fx;
            fx.Init(caster, castId, center, radius, duration);
        }

        /// <summary>
        /// Ids that are unknown or already destroyed are ignored; otherwise the domain fades out
        /// through Close rather than vanishing at once.
        /// </summary>
        public static void End(int castId)
        {
            if (Active.TryGetValue(castId, out var fx) && fx != null)
            {
                fx.Close();
            }
        }

        /// <summary>
        /// Destroys every domain at once, with no fade, walking a copy of the values before
        /// clearing the dictionary.
        /// </summary>
        private static void EndAll()
        {
            foreach (var fx in new List<HanamiDomainFx>(Active.Values))
            {
                if (fx != null)
                {
                    Destroy(fx.gameObject);
                }
            }
            Active.Clear();
        }

        private void Init(Pawn caster, int castId, Vector3 center, float radius, float duration)
        {
            this.caster = caster;
            this.castId = castId;
            this.center = center;
            // Radius is clamped to 3–40 m and duration to 1–120 s; everything below uses the
            // clamped fields, not the arguments.
            this.radius = Mathf.Clamp(radius, 3f, 40f);
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            transform.position = center;
            dome = MahitoDomeFx.Make(transform, center, this.radius, this.duration,
                new Color(1f, 0.9f, 0.62f, 0.22f), Fx.HanamiLight,
                new Color(1f, 0.92f, 0.7f, 0.2f), new Color(1f, 0.95f, 0.65f, 0.9f));

            floorMat = Fx.Tinted(new Color(1f, 0.92f, 0.65f, 0f));
            // The disc starts tiny and fully transparent, and Update sets its real diameter and
            // alpha every frame.
            floorDisc = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.03f, new Vector3(0.1f, 0.005f, 0.1f), Vector3.zero, floorMat).transform;
            streams = Fx.NewParticles(transform, "streams", 600, 0f);

            // Flower attempts scale with area: radius 10 gives 35, radius 3 is raised to 20, and
            // radius 40 is capped at 120. Spots whose floor lies more than 2.5 m above or below
            // the center are skipped, so fewer flowers may appear.
            int count = Mathf.Clamp(Mathf.RoundToInt(this.radius * this.radius * 0.35f), 20, 120);
            for (int i = 0; i < count; i++)
            {
                Vector2 o = Random.insideUnitCircle * this.radius * 0.95f;
                Vector3 ground = Combat.FloorBelow(center + new Vector3(o.x, 1.5f, o.y), null, 4f);
                if (Mathf.Abs(ground.y - center.y) > 2.5f)
                {
                    continue;
                }
                Transform flower =
                    Fx.HanamiFlower(transform, Fx.HanamiBlooms[Random.Range(0, Fx.HanamiBlooms.Length)], 5);
                flower.position = ground;
                flower.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                flower.localScale = Vector3.zero;
                flowers.Add(flower);
                flowerSize.Add(Random.Range(0.4f, 0.8f));
            }

            // A failure while building the arm is logged and swallowed, so the dome, floor and
            // flowers still run without it.
            try
            {
                BuildArm();
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Ceremonial Sea of Light: couldn't change the arm (" + e.Message + ").");
            }
        }

        /// <summary>
        /// Puts a dark sphere and a small bud on each of the caster's left upper arm, lower arm and
        /// hand bones that exist. For the local player only, it also builds a separate first-person
        /// arm under this object.
        /// </summary>
        private void BuildArm()
        {
            if (caster == null)
            {
                return;
            }
            Material skin = DagonPalette.Get(new Color(0.05f, 0.04f, 0.05f, 1f), 0f);
            Material bud = DagonPalette.Get(new Color(0.5f, 0.9f, 0.45f, 1f), 0.9f);

            HumanBodyBones[] chain =
            {
                HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand
            };
            float[] width = { 0.17f, 0.20f, 0.17f };
            // k follows the caster's world y scale, clamped to 0.3–3, so the sphere sizes track a
            // scaled caster.
            float k = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
            for (int i = 0; i < chain.Length; i++)
            {
                Transform bone = Bones.Get(caster, chain[i]);
                if (bone == null)
                {
                    continue;
                }
                GameObject part = Fx.Part(bone, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, skin);
                part.name = "MOD_HanamiArm";
                // Widths are world sizes that Size converts to the bone's local scale; at k 1 the
                // lower arm gets a sphere 0.20 across.
                Size(part.transform, bone, Vector3.one * width[i] * k);
                armParts.Add(part);

                GameObject blooming = Fx.Part(bone, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, bud);
                blooming.name = "MOD_HanamiArmBud";
                Size(blooming.transform, bone, Vector3.one * 0.05f * k);
                // The bud sits above its bone, in world up, by 45% of that bone's width.
                blooming.transform.position = bone.position + Vector3.up * width[i] * 0.45f * k;
                armParts.Add(blooming);
            }
            foreach (GameObject part in armParts)
            {
                foreach (Renderer r in part.GetComponentsInChildren<Renderer>())
                {
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            // Other clients only see the bone-attached parts; the first-person arm exists only for
            // the local caster.
            if (!caster.isLocalPlayer)
            {
                return;
            }
            fpArm = new GameObject("MOD_HanamiFirstPersonArm").transform;
            fpArm.SetParent(transform, false);
            for (int i = 0; i < 4; i++)
            {
                Transform segment = Fx.Part(fpArm, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, skin).transform;
                fpSegments.Add(segment);
                foreach (Renderer r in segment.GetComponentsInChildren<Renderer>())
                {
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                Transform budPart =
                    Fx.Part(fpArm, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.025f, Vector3.zero, bud).transform;
                fpSegments.Add(budPart);
            }
        }

        /// <summary>
        /// Divides the wanted world size by the bone's world scale on each axis, with each divisor
        /// floored at 0.001. For example, a wanted 0.17 on a bone with lossy scale 0.01 gives a
        /// local scale of 17.
        /// </summary>
        private static void Size(Transform part, Transform bone, Vector3 world)
        {
            Vector3 b = bone.lossyScale;
            part.localScale = new Vector3(world.x / Mathf.Max(0.001f, Mathf.Abs(b.x)),
                world.y / Mathf.Max(0.001f, Mathf.Abs(b.y)),
                world.z / Mathf.Max(0.001f, Mathf.Abs(b.z)));
        }

        /// <summary>
        /// A second call does not restart the closing timer.
        /// </summary>
        private void Close()
        {
            if (closing < 0f) closing = 0f;
            if (dome) dome.Close();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (closing >= 0f) closing += dt;
            // The domain ends at duration + 0.2 s, 0.7 s after Close, or as soon as the caster is
            // gone or dead.
            if (t >= duration + 0.2f || closing > 0.7f || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            // The same ease-out as the field, but over 0.8 s. During closing, fade falls over 0.6
            // s from Close; otherwise it falls over the last 0.8 s of the duration.
            float bloom = Mathf.Clamp01(t / 0.8f);
            bloom = 1f - (1f - bloom) * (1f - bloom);
            float fade = closing >= 0f ? 1f - Mathf.Clamp01(closing / 0.6f) : Mathf.Clamp01((duration - t) / 0.8f);
            float alpha = bloom * fade;

            if (floorDisc != null)
            {
                floorDisc.localScale = new Vector3(radius * 2f * bloom, 0.005f, radius * 2f * bloom);
                // The floor's alpha pulses between 0.17 and 0.27 times alpha, while the disc
                // reaches full diameter as bloom completes.
                Fx.SetColor(floorMat, new Color(1f, 0.92f, 0.65f, (0.22f + 0.05f * Mathf.Sin(t * 2f)) * alpha));
            }
            for (int i = 0; i < flowers.Count; i++)
            {
                if (flowers[i] == null)
                {
                    continue;
                }
                // Flowers start 0.2 s in, each 0.01 s after the last, and grow over 0.5 s, so
                // flower 100 starts at 1.2 s. They shrink with fade but ignore bloom.
                float start = Mathf.Clamp01((t - 0.2f - i * 0.01f) / 0.5f);
                flowers[i].localScale = Vector3.one * flowerSize[i] * start * fade;
            }

            // Bone-attached parts are hidden while the caster is in first person, and SetActive
            // runs only when the state must change.
            bool firstPerson = Bones.InFirstPerson(caster);
            foreach (var part in armParts)
            {
                if (part != null && part.activeSelf == firstPerson)
                {
                    part.SetActive(!firstPerson);
                }
            }
            // One drain per second, and none once closing has begun.
            if (Time.time >= nextDrain && closing < 0f)
            {
                nextDrain = Time.time + 1f;
                Drain();
            }
        }

        /// <summary>Streams of light flow from every enemy inside the domain
        /// into the caster's palm.</summary>
        private void Drain()
        {
            Vector3 palm = Bones.Hand(caster, true);
            foreach (NpcBehaviour enemy in Combat.FindEnemies(center, radius))
            {
                if (enemy == null) continue;
                Vector3 from = enemy.CenterPosition;
                Vector3 delta = palm - from;
                float distance = delta.magnitude;
                for (int i = 0; i < 8; i++)
                {
                    // life is distance over 9, clamped to 0.3–2 s, and velocity is delta over
                    // life, so each particle covers the gap in its lifetime before jitter. 9 m
                    // gives 1 s at 9 m/s, 1 m gives 0.3 s at about 3.3 m/s, and 30 m gives 2 s at
                    // 15 m/s. The aim is the palm as it was at this drain.
                    float life = Mathf.Clamp(distance / 9f, 0.3f, 2f);
                    Vector3 velocity = delta / life + Random.insideUnitSphere * 0.8f;
                    Fx.Emit(streams, from + Random.insideUnitSphere * 0.3f, velocity,
                        Random.Range(0.05f, 0.1f), life, i % 2 == 0 ? Fx.HanamiLight : new Color(0.55f, 0.95f, 0.5f, 0.9f));
                }
            }
        }

        private void LateUpdate()
        {
            // Runs only when the first-person arm was built. It shows the arm only in first person
            // and then lays its segments along the line from an estimated shoulder to the palm
            // every frame.
            if (fpArm == null || caster == null)
            {
                return;
            }
            bool firstPerson = Bones.InFirstPerson(caster);
            if (fpArm.gameObject.activeSelf != firstPerson)
            {
                fpArm.gameObject.SetActive(firstPerson);
            }
            if (!firstPerson)
            {
                return;
            }
            float k = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
            Vector3 facing = Bones.Facing(caster);
            Vector3 right = Vector3.Cross(Vector3.up, facing).normalized;
            Vector3 palm = Bones.Hand(caster, true);
            // The shoulder is estimated from the look origin: 0.2 m forward, 0.42 m toward minus
            // right and 0.55 m down, all scaled by k.
            Vector3 shoulder = caster.LookOrigin + (facing * 0.2f - right * 0.42f - Vector3.up * 0.55f) * k;

            float pulse = 1f + 0.06f * Mathf.Sin(t * 4f);
            float[] width = { 0.16f, 0.19f, 0.17f, 0.13f };
            for (int i = 0; i < 4; i++)
            {
                // Segments sit at 0, 1/3, 2/3 and all of the way to the palm, each aimed along the
                // arm. Their scale pulses by ±6% and grows in, from 10% at t 0 to full size at
                // 0.45 s.
                float f = i / 3f;
                Transform segment = fpSegments[i];
                segment.position = Vector3.Lerp(shoulder, palm, f);
                segment.rotation = Quaternion.LookRotation((palm - shoulder).normalized, Vector3.up);
                segment.localScale = new Vector3(width[i], width[i] * 0.9f, width[i] * 1.5f) * k * pulse * Mathf.Min(1f, t / 0.5f + 0.1f);
            }
            for (int i = 4; i < fpSegments.Count; i++)
            {
                // Buds sit at 1/6, 1/2 and 5/6 of the way along, lifted 0.08 m times k above the
                // line.
                float f = ((i - 4) + 0.5f) / 3f;
                fpSegments[i].position = Vector3.Lerp(shoulder, palm, f) + Vector3.up * 0.08f * k;
            }
        }

        private void OnDestroy()
        {
            // Clears only the Active slot this domain still owns, leaving a newer domain with the
            // same id untouched.
            if (Active.TryGetValue(castId, out var fx) && fx == this)
            {
                Active.Remove(castId);
            }
            // The arm parts were made against the caster's bones rather than this transform, so
            // they are destroyed here by hand, along with the floor material this effect tinted
            // for itself.
            foreach (var part in armParts)
            {
                if (part != null) Destroy(part);
            }
            armParts.Clear();
            if (floorMat != null) Destroy(floorMat);
        }
    }
}
