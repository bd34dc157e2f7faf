/*
 * Two client-side visual effects built from primitive shapes, lights and particles.
 * KakashiHoundsFx spawns a pack of procedurally built dogs in a ring around a networked target, or
 * around a fixed point when no target is found. It animates them erupting from the ground, leaping
 * in and clinging while biting, then makes them vanish in a puff when the duration runs out, the
 * target dies or EndFor is called. A static dictionary keyed by cast id keeps at most one live
 * pack per cast: Begin ends any previous pack, and End and OnDestroy unregister only their own
 * instance. KakashiEyeFx places a short-lived red light and dot at a pawn's eye, follows it every
 * LateUpdate and fades it on one of two curves before destroying itself. Both classes destroy the
 * materials they create in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Mirror;
using YAPYAP;
using TMPro;
using HarmonyLib;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;
namespace JujutsuWand
{
    // =====================================================================
    //  KAKASHI — PACK OF THE NIGHT
    // =====================================================================
    internal class KakashiHoundsFx : MonoBehaviour
    {
        /// <summary>
        /// Key under which this pack sits in Active; End and OnDestroy remove that entry only while
        /// it still points at this instance.
        /// </summary>
        private int castId;
        private readonly List<Dog> dogs = new List<Dog>();
        /// <summary>
        /// Every material made through Mat, so OnDestroy can destroy them; the primitive parts go
        /// away with the destroyed GameObject hierarchy.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Shared by all instances: maps a cast id to its live pack so Begin can replace it and
        /// EndFor can stop it.
        /// </summary>
        static readonly Dictionary<int, KakashiHoundsFx> Active = new Dictionary<int, KakashiHoundsFx>();

        /// <summary>
        /// Picked per dog as Coats[i % Coats.Length], so a ninth dog wears the first coat again.
        /// </summary>
        static readonly UnityEngine.Color[] Coats =
        {
            new UnityEngine.Color(0.46f, 0.30f, 0.17f, 1f), // brown
            new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f), // grey
            new UnityEngine.Color(0.14f, 0.13f, 0.12f, 1f), // black
            new UnityEngine.Color(0.80f, 0.64f, 0.42f, 1f), // red
            new UnityEngine.Color(0.88f, 0.86f, 0.82f, 1f), // white
            new UnityEngine.Color(0.62f, 0.36f, 0.16f, 1f), // auburn
            new UnityEngine.Color(0.30f, 0.22f, 0.15f, 1f), // dark brown
            new UnityEngine.Color(0.70f, 0.70f, 0.72f, 1f), // silver
        };

        /// <summary>
        /// The new pack is registered only after Init has finished; any old pack for the id has
        /// already unregistered itself in End and then poofs and destroys itself over its own next
        /// frames.
        /// </summary>
        public static void Begin(int castId, uint targetId, UnityEngine.Vector3 at, float duration, bool isObject, int count, float interval, FMODUnity.EventReference bite)
        {
            // One pack per cast; a second call (or a continuation) resets it
            if (Active.TryGetValue(castId, out KakashiHoundsFx existing) && existing != null)
            {
                existing.End();
            }
            // The dogs are placed by world position, so this root object is only a parent for
            // their parts and the dirt particles.
            KakashiHoundsFx fx = new GameObject("MOD_KakashiHounds").AddComponent<KakashiHoundsFx>();
            fx.castId = castId;
            fx.Init(targetId, at, duration, count, interval, bite);
            Active[castId] = fx;
        }

        /// <summary>
        /// Does nothing when the cast id has no live pack; otherwise it starts the 0.3 s vanish
        /// instead of destroying at once.
        /// </summary>
        public static void EndFor(int castId)
        {
            if (Active.TryGetValue(castId, out KakashiHoundsFx fx) && fx != null)
            {
                fx.End();
            }
        }

        /// <summary>
        /// Effect length in seconds, floored at 0.5 in Init.
        /// </summary>
        private float duration;
        private float interval;
        private FMODUnity.EventReference bite;
        private Transform target;
        private NpcBehaviour npc;
        private NetworkPhysicsPropDestroy prop;
        /// <summary>
        /// Fallback center used when no networked target was resolved.
        /// </summary>
        private UnityEngine.Vector3 fixedCenter;
        /// <summary>
        /// Offset from the target's pivot to its bounds center, refreshed by Measure, so Center
        /// follows a moving target between measurements.
        /// </summary>
        private UnityEngine.Vector3 centerOffset;
        private UnityEngine.Bounds bounds;
        /// <summary>
        /// Local effect time, summed from deltaTime since spawn.
        /// </summary>
        private float t;
        /// <summary>
        /// Negative while running; End stores the value of t here once.
        /// </summary>
        private float endAt = -1f;
        /// <summary>
        /// Time.time at which the bounds are measured again; starting at zero makes the first
        /// Update measure at once.
        /// </summary>
        private float nextBounds;
        /// <summary>
        /// Bite counter shared by the whole pack, used to thin out bite sounds.
        /// </summary>
        private int biteSounds;
        private ParticleSystem dirt;

        private void Init(uint targetId, UnityEngine.Vector3 at, float duration, int count, float interval, FMODUnity.EventReference bite)
        {
            // A zero or negative duration still shows the pack; with the 0.3 s grace in Update it
            // lasts at least 0.8 s.
            this.duration = Mathf.Max(0.5f, duration);
            this.interval = interval;
            this.bite = bite;
            fixedCenter = at;
            // When the id is not among the spawned identities, target stays null and the pack
            // circles the fixed point instead.
            if (NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity id) && id != null)
            {
                target = id.transform;
                npc = id.GetComponent<NpcBehaviour>();
                prop = id.GetComponent<NetworkPhysicsPropDestroy>();
            }
            Measure();
            dirt = Fx.NewParticles(transform, "dirt", 300, 0.9f);

            // Spread the pack around the target, starting off its facing
            float baseAngle = target != null ? target.eulerAngles.y : UnityEngine.Random.Range(0f, 360f);
            float radius = Radius();
            for (int i = 0; i < count; i++)
            {
                // Dogs sit evenly around the ring, offset 45 degrees from the target's facing and
                // jittered by up to 12 degrees: with count 4 and facing 0 they land near 45, 135,
                // 225 and 315. A count of zero skips the loop, so this division never runs.
                float angle = (baseAngle + 45f + i * 360f / count + UnityEngine.Random.Range(-12f, 12f)) * Mathf.Deg2Rad;
                UnityEngine.Vector3 outDir = new UnityEngine.Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
                // Each spot sits 0.9 beyond the radius along its direction and is handed to
                // Combat.GroundBelow from 1.5 units higher.
                UnityEngine.Vector3 spot = Combat.GroundBelow(Center() + outDir * (radius + 0.9f) + UnityEngine.Vector3.up * 1.5f, target, 4f);
                Dog dog = Build(Coats[i % Coats.Length]);
                dog.Spot = spot;
                dog.Out = outDir;
                // Random muzzle heights so the pack bites at different levels
                dog.HeightK = UnityEngine.Random.Range(0.30f, 0.62f);
                // Starts are staggered 0.06 s apart, and first bites are due at local time 0.65 +
                // 0.17 per index, after the 0.55 s landing: dog 0 bites at 0.65, dog 2 at 0.99.
                dog.Delay = i * 0.06f;
                dog.NextBite = 0.65f + i * 0.17f;
                // Random phase keeps the sine-driven motions of different dogs out of step.
                dog.Phase = UnityEngine.Random.value * 10f;
                // Matches the eruption curve in Update at its start, where the dog is 0.9 below
                // its spot.
                dog.Root.position = spot + UnityEngine.Vector3.down * 0.9f; // erupted from the ground
                // LookRotation of the negated outward direction faces the dog back toward the
                // center.
                dog.Root.rotation = UnityEngine.Quaternion.LookRotation(-outDir);
                dogs.Add(dog);
                for (int d = 0; d < 16; d++)
                {
                    Fx.Emit(dirt, spot + UnityEngine.Random.insideUnitSphere * 0.25f, UnityEngine.Vector3.up * UnityEngine.Random.Range(2f, 4.5f) + UnityEngine.Random.insideUnitSphere * 1.6f, UnityEngine.Random.Range(0.06f, 0.16f), UnityEngine.Random.Range(0.5f, 0.9f), UnityEngine.Random.value < 0.6f ? Fx.DirtColor : Fx.DustColor);
                }
            }
            // One shake for the whole pack, after every dog has spawned.
            Fx.Shake(Center(), 10f, 0.15f);
        }

        /// <summary>
        /// With a target, it takes the bounds of the target's hierarchy and stores their center
        /// relative to the pivot; without one, it uses a 0.8 by 1.6 by 0.8 box at the fixed point.
        /// </summary>
        private void Measure()
        {
            if (target != null)
            {
                bounds = Transmute.BoundsOf(target.gameObject);
                centerOffset = bounds.center - target.position;
            }
            else
            {
                bounds = new UnityEngine.Bounds(fixedCenter, new UnityEngine.Vector3(0.8f, 1.6f, 0.8f));
                centerOffset = UnityEngine.Vector3.zero;
            }
        }

        private UnityEngine.Vector3 Center()
        {
            return target != null ? target.position + centerOffset : fixedCenter;
        }

        private float Radius()
        {
            // The larger horizontal half extent, clamped to 0.2..3: extents of 0.4, 0.9 and 0.25
            // give 0.4, and a huge target still gives 3.
            return Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z), 0.2f, 3f);
        }

        private bool TargetGone()
        {
            // Unity's overloaded == reports a destroyed object as null, while ReferenceEquals is
            // true only for a real null. So a target that was never found counts as present, and
            // one destroyed after spawn ends the pack.
            if (target == null) return !ReferenceEquals(target, null);
            // A killed NPC or a destroyed prop also ends the pack, even while its transform still
            // exists.
            if (npc != null && npc.IsKilled) return true;
            if (prop != null && prop.isDestroyed) return true;
            return false;
        }

        /// <summary>
        /// Every material goes through here so that OnDestroy can release it.
        /// </summary>
        private Material Mat(UnityEngine.Color c, float glow)
        {
            Material m = Fx.Solid(c, glow);
            mats.Add(m);
            return m;
        }

        // A small wolf facing local +Z: body, head with snout, jaw, legs, tail
        private Dog Build(UnityEngine.Color coat)
        {
            // Parts are laid out in the dog's local space with the feet at about y 0: hips at 0.42
            // minus a paw at 0.40 down leaves 0.02.
            Dog d = new Dog();
            Transform root = new GameObject("dog").transform;
            root.SetParent(transform, false);
            d.Root = root;
            Material coat2 = Mat(coat, 0.08f);
            Material coatLight = Mat(UnityEngine.Color.Lerp(coat, UnityEngine.Color.white, 0.45f), 0.08f);
            Material nose = Mat(new UnityEngine.Color(0.05f, 0.04f, 0.04f, 1f), 0f);
            Material eye = Mat(new UnityEngine.Color(0.95f, 0.94f, 0.9f, 1f), 0.1f);
            Material tongue = Mat(new UnityEngine.Color(0.85f, 0.35f, 0.4f, 1f), 0.1f);

            Fx.Part(root, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, 0.45f, -0.02f), new UnityEngine.Vector3(0.30f, 0.30f, 0.64f), UnityEngine.Vector3.zero, coat2);
            // Haunches bulge a touch
            Fx.Part(root, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, 0.50f, 0.20f), new UnityEngine.Vector3(0.32f, 0.35f, 0.36f), UnityEngine.Vector3.zero, coat2);
            Fx.Part(root, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, 0.40f, 0.18f), new UnityEngine.Vector3(0.22f, 0.22f, 0.28f), UnityEngine.Vector3.zero, coatLight);

            Transform head = new GameObject("head").transform;
            head.SetParent(root, false);
            // Eyes, nose, ears and jaw are children of this head, so the head rotation in Update
            // carries them all.
            head.localPosition = new UnityEngine.Vector3(0f, 0.66f, 0.38f);
            d.Head = head;
            Fx.Part(head, PrimitiveType.Sphere, UnityEngine.Vector3.zero, new UnityEngine.Vector3(0.24f, 0.22f, 0.26f), UnityEngine.Vector3.zero, coat2);
            Fx.Part(head, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, -0.02f, 0.15f), new UnityEngine.Vector3(0.13f, 0.10f, 0.2f), UnityEngine.Vector3.zero, coatLight);
            Fx.Part(head, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, 0.01f, 0.25f), UnityEngine.Vector3.one * 0.05f, UnityEngine.Vector3.zero, nose);
            Fx.Part(head, PrimitiveType.Sphere, new UnityEngine.Vector3(0.065f, 0.05f, 0.1f), UnityEngine.Vector3.one * 0.035f, UnityEngine.Vector3.zero, nose);
            Fx.Part(head, PrimitiveType.Sphere, new UnityEngine.Vector3(-0.065f, 0.05f, 0.1f), UnityEngine.Vector3.one * 0.035f, UnityEngine.Vector3.zero, nose);
            // Ears
            Fx.Part(head, PrimitiveType.Cube, new UnityEngine.Vector3(0.09f, 0.12f, -0.03f), new UnityEngine.Vector3(0.06f, 0.13f, 0.03f), new UnityEngine.Vector3(-10f, 0f, -18f), coat2);
            Fx.Part(head, PrimitiveType.Cube, new UnityEngine.Vector3(-0.09f, 0.12f, -0.03f), new UnityEngine.Vector3(0.06f, 0.13f, 0.03f), new UnityEngine.Vector3(-10f, 0f, 18f), coat2);
            Fx.Part(head, PrimitiveType.Cube, new UnityEngine.Vector3(0.03f, -0.06f, 0.2f), new UnityEngine.Vector3(0.012f, 0.03f, 0.012f), UnityEngine.Vector3.zero, eye);
            Fx.Part(head, PrimitiveType.Cube, new UnityEngine.Vector3(-0.03f, -0.06f, 0.2f), new UnityEngine.Vector3(0.012f, 0.03f, 0.012f), UnityEngine.Vector3.zero, eye);

            // Jaw hangs by its hinge and opens to bite
            Transform jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            // The pivot sits at the hinge, so the positive X rotation Update sets swings the jaw
            // downward to open the mouth.
            jaw.localPosition = new UnityEngine.Vector3(0f, -0.07f, 0.06f);
            d.Jaw = jaw;
            Fx.Part(jaw, PrimitiveType.Cube, new UnityEngine.Vector3(0f, -0.01f, 0.08f), new UnityEngine.Vector3(0.10f, 0.035f, 0.16f), UnityEngine.Vector3.zero, coatLight);
            Fx.Part(jaw, PrimitiveType.Cube, new UnityEngine.Vector3(0f, 0.008f, 0.07f), new UnityEngine.Vector3(0.06f, 0.01f, 0.1f), UnityEngine.Vector3.zero, tongue);
            // Teeth along the jaw line
            Fx.Part(jaw, PrimitiveType.Cube, new UnityEngine.Vector3(0.03f, 0.02f, 0.14f), new UnityEngine.Vector3(0.012f, 0.025f, 0.012f), UnityEngine.Vector3.zero, eye);
            Fx.Part(jaw, PrimitiveType.Cube, new UnityEngine.Vector3(-0.03f, 0.02f, 0.14f), new UnityEngine.Vector3(0.012f, 0.025f, 0.012f), UnityEngine.Vector3.zero, eye);

            // Four legs on pivots at the shoulders/hips
            UnityEngine.Vector3[] hips =
            {
                new UnityEngine.Vector3(0.10f, 0.42f, 0.22f), new UnityEngine.Vector3(-0.10f, 0.42f, 0.22f),
                new UnityEngine.Vector3(0.10f, 0.42f, -0.22f), new UnityEngine.Vector3(-0.10f, 0.42f, -0.22f),
            };
            // Legs 0 and 1 are at the front and 2 and 3 at the back; Update swings even and odd
            // indices in opposite directions, so the left and right legs of each pair alternate.
            foreach (UnityEngine.Vector3 hip in hips)
            {
                Transform leg = new GameObject("leg").transform;
                leg.SetParent(root, false);
                leg.localPosition = hip;
                // Each leg bone hangs 0.38 down from its pivot, so rotating the pivot swings the
                // whole leg.
                Fx.Bone(leg, UnityEngine.Vector3.zero, new UnityEngine.Vector3(0f, -0.38f, 0.02f), 0.07f, coat2);
                Fx.Part(leg, PrimitiveType.Sphere, new UnityEngine.Vector3(0f, -0.40f, 0.04f), new UnityEngine.Vector3(0.08f, 0.05f, 0.10f), UnityEngine.Vector3.zero, coatLight); // paw
                d.Legs.Add(leg);
            }

            Transform tail = new GameObject("tail").transform;
            tail.SetParent(root, false);
            tail.localPosition = new UnityEngine.Vector3(0f, 0.52f, -0.32f);
            Fx.Bone(tail, UnityEngine.Vector3.zero, new UnityEngine.Vector3(0f, 0.12f, -0.24f), 0.05f, coat2);
            d.Tail = tail;
            return d;
        }

        /// <summary>
        /// Runs its body only once, because endAt is set on the first call. It records the end time
        /// that drives the vanish in Update, and leaves Active alone if a newer pack has already
        /// taken this cast id.
        /// </summary>
        public void End()
        {
            if (endAt >= 0f) return;
            endAt = t;
            if (Active.TryGetValue(castId, out KakashiHoundsFx this_) && this_ == this)
            {
                Active.Remove(castId);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Ends itself 0.3 s after the duration, or as soon as TargetGone reports the target
            // dead or destroyed.
            if (endAt < 0f && (t >= duration + 0.3f || TargetGone()))
            {
                End();
            }
            // Re-measures every 0.5 s of game time, so a target that moves or changes size is
            // still circled correctly.
            if (Time.time >= nextBounds && target != null)
            {
                nextBounds = Time.time + 0.5f;
                Measure();
            }

            if (endAt >= 0f)
            {
                // The pack vanishes in a puff as soon as the effect ends
                foreach (Dog dead in dogs)
                {
                    // Poofed makes each dog puff only once, although this branch runs every frame
                    // for 0.3 s.
                    if (dead.Poofed || dead.Root == null) continue;
                    dead.Poofed = true;
                    Fx.Poof(dead.Root.position + UnityEngine.Vector3.up * 0.3f);
                    dead.Root.gameObject.SetActive(false);
                }
                // The object is destroyed 0.3 s of local time after End; the return skips all
                // animation in the meantime.
                if (t - endAt > 0.3f)
                {
                    Destroy(gameObject);
                }
                return;
            }

            UnityEngine.Vector3 center = Center();
            float radius = Radius();
            // Height is clamped to 0.3..6, and bottom is the bounds center minus half of it.
            float height = Mathf.Clamp(bounds.size.y, 0.3f, 6f);
            float bottom = center.y - height * 0.5f;

            foreach (Dog dog in dogs)
            {
                if (dog.Root == null) continue;
                float local = t - dog.Delay;
                // With radius 0.4 the muzzle point is 0.68 from the center along the dog's outward
                // direction.
                UnityEngine.Vector3 muzzlePoint = center + dog.Out * (radius * 0.9f + 0.32f); // circles the targeted mob
                // With height 1.6 and HeightK 0.5 the point is bottom + 0.8 − 0.55 = bottom +
                // 0.25; with HeightK 0.3 the sum falls below bottom and is clamped to it.
                muzzlePoint.y = Mathf.Max(bottom, bottom + height * dog.HeightK - 0.55f);    // muzzle height on the body
                UnityEngine.Quaternion faceMuzzle = UnityEngine.Quaternion.LookRotation(-dog.Out);

                float legSwing = 0f;
                // Phases by local time: eruption until 0.28 s, leap until 0.55 s, clinging after
                // that. Before its Delay the local time is negative, so e clamps to 0 and the dog
                // stays buried.
                if (local < 0.28f)
                {
                    // Erupt from the ground
                    float e = Mathf.Clamp01(local / 0.28f);
                    // Smoothstep of e moves the dog from 0.9 below its spot up to the spot,
                    // nose-up by 35 degrees at first.
                    dog.Root.position = dog.Spot + UnityEngine.Vector3.down * 0.9f * (1f - e * e * (3f - 2f * e));
                    dog.Root.rotation = faceMuzzle * UnityEngine.Quaternion.Euler(-35f * (1f - e), 0f, 0f);
                    legSwing = Mathf.Sin(t * 30f + dog.Phase) * 40f;
                    // The chance of a dirt puff scales with frame time, about 30 puffs a second,
                    // and one every frame once frames last 1/30 s or longer.
                    if (UnityEngine.Random.value < dt * 30f)
                    {
                        Fx.Emit(dirt, dog.Spot + UnityEngine.Random.insideUnitSphere * 0.2f, UnityEngine.Vector3.up * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.05f, 0.12f), UnityEngine.Random.Range(0.4f, 0.7f), Fx.DirtColor);
                    }
                }
                else if (local < 0.55f)
                {
                    // Leap from the spawn spot to the muzzle point
                    float s = Mathf.Clamp01((local - 0.28f) / 0.27f);
                    float e = s * s * (3f - 2f * s);
                    // A smoothstepped slide from spot to muzzle point plus a sine arc that peaks
                    // 0.45 high halfway through.
                    dog.Root.position = UnityEngine.Vector3.Lerp(dog.Spot, muzzlePoint, e) + UnityEngine.Vector3.up * Mathf.Sin(s * Mathf.PI) * 0.45f;
                    dog.Root.rotation = faceMuzzle * UnityEngine.Quaternion.Euler(-20f * Mathf.Sin(s * Mathf.PI), 0f, 0f);
                    legSwing = -45f;
                }
                else
                {
                    // Hang on at the target, thrashing between bites
                    float weave = Mathf.Sin(t * 44f + dog.Phase) * 9f + Mathf.Sin(t * 17f + dog.Phase) * 5f;
                    // 25 degrees of tilt per unit the muzzle point sits above bottom, capped at
                    // 40: 0.25 above gives 6.25 degrees.
                    float tilt = Mathf.Clamp((muzzlePoint.y - bottom) * 25f, 0f, 40f); // stay muzzle-high whatever the height
                    dog.Root.position = muzzlePoint + dog.Out * (0.03f * Mathf.Sin(t * 30f + dog.Phase));
                    dog.Root.rotation = faceMuzzle * UnityEngine.Quaternion.Euler(-tilt, weave, weave * 0.5f);
                    legSwing = Mathf.Sin(t * 24f + dog.Phase) * 30f;

                    if (local >= dog.NextBite)
                    {
                        // The next bite falls one interval later, jittered by ±15%; an interval of
                        // zero makes the dog bite on every frame.
                        dog.NextBite = local + interval * UnityEngine.Random.Range(0.85f, 1.15f);
                        dog.BiteAt = t;
                        // The counter is shared by the pack, so only the 1st, 4th, 7th… bite of
                        // all dogs together plays a sound.
                        if (biteSounds++ % 3 == 0)
                        {
                            Fx.PlayQuiet(bite, dog.Root.position, 0.3f);
                        }
                        if (dog.Head != null && UnityEngine.Random.value < 0.6f)
                        {
                            Fx.Emit(dirt, dog.Head.position + dog.Head.forward * 0.2f, UnityEngine.Random.insideUnitSphere * 1.2f, UnityEngine.Random.Range(0.03f, 0.07f), 0.3f, Fx.DustColor);
                        }
                    }
                }

                // Jaw snap-and-reopen around the bite
                if (dog.Jaw != null)
                {
                    float since = t - dog.BiteAt;
                    // Open 38 degrees during the approach. After a bite it snaps from 38 to 4 over
                    // 0.12 s and then reopens to 22 over 0.4 s. Before the first bite BiteAt is
                    // −10, so the jaw holds at 22.
                    float open = local < 0.55f ? 38f : (since < 0.12f ? Mathf.Lerp(38f, 4f, since / 0.12f) : Mathf.Lerp(4f, 22f, Mathf.Clamp01((since - 0.12f) / 0.4f)));
                    dog.Jaw.localRotation = UnityEngine.Quaternion.Euler(open, 0f, 0f);
                }
                if (dog.Head != null)
                {
                    float since = t - dog.BiteAt;
                    // The head dips 12 degrees for 0.15 s after each bite while it sways sideways
                    // by up to 8 degrees.
                    dog.Head.localRotation = UnityEngine.Quaternion.Euler(since < 0.15f ? 12f : 0f, Mathf.Sin(t * 13f + dog.Phase) * 8f, 0f);
                }
                // Alternate the legs
                for (int i = 0; i < dog.Legs.Count; i++)
                {
                    dog.Legs[i].localRotation = UnityEngine.Quaternion.Euler((i % 2 == 0 ? 1f : -1f) * legSwing, 0f, 0f);
                }
                if (dog.Tail != null)
                {
                    dog.Tail.localRotation = UnityEngine.Quaternion.Euler(0f, Mathf.Sin(t * 20f + dog.Phase) * 35f, 0f);
                }
            }
        }

        /// <summary>
        /// Also unregisters here in case the object is destroyed without End having run; the
        /// same-instance check protects a newer pack.
        /// </summary>
        private void OnDestroy()
        {
            if (Active.TryGetValue(castId, out KakashiHoundsFx this_) && this_ == this)
            {
                Active.Remove(castId);
            }
            foreach (Material m in mats)
            {
                if (m != null) Object.Destroy(m);
            }
        }

        /// <summary>
        /// Per-dog state: transforms for the animation, plus the ring spot, the outward unit
        /// direction and the timing values set in Init.
        /// </summary>
        private class Dog
        {
            public Transform Root;
            public Transform Head;
            public Transform Jaw;
            public Transform Tail;
            public readonly List<Transform> Legs = new List<Transform>();
            public UnityEngine.Vector3 Spot;
            public UnityEngine.Vector3 Out;
            public float HeightK;
            public float Delay;
            public float NextBite;
            public float Phase;
            /// <summary>
            /// Starts far in the past so the bite-driven jaw and head poses stay at rest until the
            /// first bite.
            /// </summary>
            public float BiteAt = -10f;
            public bool Poofed;
        }
    }

    // =====================================================================
    //  KAKASHI — THE SHARINGAN
    // =====================================================================
    internal class KakashiEyeFx : MonoBehaviour
    {
        private YAPYAP.Pawn pawn;
        private UnityEngine.Vector3 at;
        private bool copied;
        private float life;
        /// <summary>
        /// Seconds since Init; the effect destroys itself once this reaches life.
        /// </summary>
        private float t;
        private Light glow;
        private Transform dot;
        private Material dotMat;

        public void Init(YAPYAP.Pawn pawn, UnityEngine.Vector3 at, bool copied)
        {
            this.pawn = pawn;
            this.at = at;
            this.copied = copied;
            // A copied eye lasts 1.8 s and a plain one 0.8 s; LateUpdate overwrites the light
            // intensity set below on its first frame.
            life = copied ? 1.8f : 0.8f;
            transform.position = Eye();
            GameObject lightRoot = new GameObject("glow");
            lightRoot.transform.SetParent(transform, false);
            glow = Fx.AddLight(lightRoot, Fx.KakashiEyeRed, copied ? 2.5f : 1.5f);
            // The visible dot and motes are skipped when the pawn is seen in first person
            bool firstPerson = pawn != null && Bones.InFirstPerson(pawn);
            // The dot and motes are built only if the shared line material exists and the pawn was
            // not in first person at this moment; otherwise the effect is just the light.
            if (Fx.LineMaterial != null && !firstPerson)
            {
                dotMat = Fx.Tinted(Fx.KakashiEyeRed);
                dot = Fx.Part(transform, PrimitiveType.Sphere, UnityEngine.Vector3.zero, UnityEngine.Vector3.one * 0.035f, UnityEngine.Vector3.zero, dotMat).transform;
                ParticleSystem motes = Fx.NewParticles(transform, "motes", 60, -0.05f);
                // A one-time burst of 18 motes for a copied eye and 6 otherwise, all from the
                // starting eye position.
                for (int i = 0; i < (copied ? 18 : 6); i++)
                {
                    Fx.Emit(motes, transform.position, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.2f, 0.9f), UnityEngine.Random.Range(0.02f, 0.05f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.KakashiEyeRed);
                }
            }
        }

        /// <summary>
        /// A null or destroyed pawn makes the effect stay at the fixed point passed to Init.
        /// </summary>
        private UnityEngine.Vector3 Eye() { return pawn != null ? KakashiEye.Position(pawn) : at; }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (t >= life)
            {
                Destroy(gameObject);
                return;
            }
            // Follow the pawn's eye
            transform.position = Eye();
            float a;
            if (copied)
            {
                // Fade in, pulse, then fade out
                float blink = Mathf.Clamp01(t / 0.15f) * (1f - Mathf.Clamp01((t - life + 0.6f) / 0.6f));
                // Pulses between 70% and 100% of the blink at the peaks of the 18 rad/s sine.
                a = blink * (0.85f + 0.15f * Mathf.Sin(t * 18f));
            }
            else
            {
                // A plain eye flickers with the sign of a 40 rad/s sine between full and 20% of an
                // amplitude that falls linearly to zero over its life.
                a = Mathf.Sin(t * 40f) > 0f ? (1f - t / life) : (1f - t / life) * 0.2f;
            }
            bool firstPerson = pawn != null && Bones.InFirstPerson(pawn);
            if (glow != null)
            {
                // The light is halved while the pawn is in first person, which is checked each
                // frame.
                glow.intensity = (copied ? 3.5f : 2f) * a * (firstPerson ? 0.5f : 1f);
            }
            if (dot != null)
            {
                // The dot scales between 0.6 and 1.2 times its base 0.035 size as alpha goes from
                // 0 to 1.
                dot.localScale = UnityEngine.Vector3.one * 0.035f * (0.6f + 0.6f * a);
                Fx.SetColor(dotMat, new UnityEngine.Color(1f, 0.1f, 0.06f, a));
                // The dot is hidden on any frame the pawn is in first person and shown again when
                // it is not.
                dot.gameObject.SetActive(!firstPerson);
            }
        }

        private void OnDestroy()
        {
            // Only the dot material is owned here; the light and particles go away with the
            // GameObject.
            if (dotMat != null) Object.Destroy(dotMat);
        }
    }
}
