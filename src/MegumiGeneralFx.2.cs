/*
 * Shows a shadow figure that follows one networked pawn, with one effect per id. Begin builds a
 * new object keyed by id in the static Active map and replaces any older effect for that id.
 * Strike, State and Gone look the effect up by id and only set timers or flags, which LateUpdate
 * reads. Update finds the pawn in NetworkClient.spawned under the same id, sizes the model to the
 * headroom above every half second, and calls Sink on timeout or when the pawn is lost. LateUpdate
 * places, animates and lights the model after the pawn has moved. Sink unregisters the id, so
 * later calls for it do nothing, and the object destroys itself 1.4 s later.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A shadow general that follows its wearer, rising out of the floor and sinking back in
    // when the server stops sending.
    [DefaultExecutionOrder(10000)]
    internal class MegumiGeneralFx : MonoBehaviour
    {
        /// <summary>
        /// Maps an id to its live effect, with at most one entry per id. Destroy in Begin is
        /// deferred, so the old effect's OnDestroy runs after the new one has registered. That is
        /// why removal everywhere checks that the entry is still the same instance.
        /// </summary>
        private static readonly Dictionary<uint, MegumiGeneralFx> Active = new Dictionary<uint, MegumiGeneralFx>();
        /// <summary>
        /// Model height in units at scale 1. It turns headroom into a scale and sets how deep the
        /// model starts below the floor and how far it sinks.
        /// </summary>
        private const float Height = 3.4f;

        private uint id;
        private float duration;
        private float rise;
        /// <summary>
        /// Seconds since creation. It drives the rise, the overall timeout and the head sway, and
        /// keeps counting while sinking.
        /// </summary>
        private float t;
        private Pawn pawn;
        /// <summary>
        /// Set once the pawn has been found. After that, losing the pawn sinks at once instead of
        /// waiting out the 4-second grace.
        /// </summary>
        private bool sawPawn;
        private Transform model;
        private Transform body;
        private Transform armL;
        private Transform armR;
        private Transform legL;
        private Transform legR;
        private Transform headT;
        private readonly List<Renderer> runes = new List<Renderer>();
        private Material runeOff;
        private Material runeOn;
        private Transform shimmer;
        private Material shimmerMat;
        private Light glow;
        private ParticleSystem aura;
        private float size = 1f;
        private float targetSize = 1f;
        private float nextSize;
        private float nextHide;
        private Vector3 lastPos;
        private Vector3 vel;
        private float yaw;
        private float phase;
        /// <summary>
        /// For strikeT, shimmerT, flareT and sinkT, -1 means idle and setting 0 starts the timer.
        /// </summary>
        private float strikeT = -1f;
        private bool strikeLeft;
        private Vector3 strikeDir;
        private float shimmerT = -1f;
        private float flareT = -1f;
        private float progress;
        private float sinkT = -1f;

        public static void Begin(uint id, float duration, float rise)
        {
            if (MegumiGeneralFx.Active.TryGetValue(id, out var old) && old != null)
            {
                Destroy(old.gameObject);
            }
            // Init registers the new instance in Active before Begin returns, so a Strike or State
            // right after Begin already finds it.
            new GameObject("MOD_MegumiGeneral").AddComponent<MegumiGeneralFx>().Init(id, duration, rise);
        }

        // Someone hit the wearer: a strike with alternating arms, towards where it came from.
        public static void Strike(uint id, Vector3 at, Vector3 dir)
        {
            if (!MegumiGeneralFx.Active.TryGetValue(id, out var g) || g == null)
            {
                return;
            }
            // Resetting to 0 restarts a strike even mid-swing, and each strike uses the other arm
            // from the last one.
            g.strikeT = 0f;
            g.strikeLeft = !g.strikeLeft;
            g.strikeDir = dir;
        }

        // State changes pushed by the server: progress, a flare, or a shimmer.
        public static void State(uint id, int state, float amount)
        {
            if (!MegumiGeneralFx.Active.TryGetValue(id, out var g) || g == null)
            {
                return;
            }
            // State 0 sets progress, 1 starts a flare and clears progress, and any other value
            // starts a shimmer.
            if (state == 0)
            {
                // An amount of 1.3 becomes 1 and -0.2 becomes 0.
                g.progress = Mathf.Clamp01(amount);
            }
            else if (state == 1)
            {
                g.progress = 0f;
                // LateUpdate treats flareT exactly 0 as the burst frame.
                g.flareT = 0f;
            }
            else
            {
                g.shimmerT = 0f;
            }
        }

        // The server isn't sending anymore. Sink into the shadows and go.
        public static bool Gone(uint id)
        {
            if (!MegumiGeneralFx.Active.TryGetValue(id, out var g) || g == null)
            {
                return false;
            }
            // Returns false on a second Gone for the same id, because Sink has already removed the
            // entry.
            g.Sink();
            return true;
        }

        private void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // A duration of 0 becomes 1 and 900 becomes 600. The 0.1 floor on rise keeps t / rise
            // in LateUpdate from dividing by zero.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.1f, rise);
            Active[id] = this;
            runeOff = Fx.Solid(new Color(0.25f, 0.12f, 0.45f, 1f), 0.6f, false);
            runeOn = Fx.Solid(new Color(0.85f, 0.7f, 1f, 1f), 4f, false);
            Build();
            // Stays hidden until Update finds the pawn, and LateUpdate does nothing while it is
            // inactive.
            model.gameObject.SetActive(false);
            aura = Fx.NewParticles(transform, "aura", 400, -0.08f);
        }

        private void Build()
        {
            Material ink = MegumiShadow.Ink;
            Material glowMat = MegumiShadow.Glow;
            // The model root is moved, turned and scaled each frame. The body child bobs and
            // leans, the arms hang from the body, and the legs hang from the model so they don't
            // lean with the torso.
            model = new GameObject("general").transform;
            model.SetParent(transform, false);

            body = new GameObject("body").transform;
            body.SetParent(model, false);

            // Hand-authored bone segments.
            Transform core = body;
            Fx.Part(core, PrimitiveType.Sphere, new Vector3(0f, 1.62f, 0f), new Vector3(0.95f, 0.55f, 0.65f), Vector3.zero, ink);    // sacrum
            Fx.Part(core, PrimitiveType.Sphere, new Vector3(0f, 1.98f, 0.02f), new Vector3(1.05f, 0.75f, 0.75f), Vector3.zero, ink);  // lumbar
            Fx.Part(core, PrimitiveType.Sphere, new Vector3(0f, 2.42f, 0.06f), new Vector3(1.45f, 1f, 0.95f), Vector3.zero, ink);     // shoulder mass

            // Wide overlapping scapulae hugging the back.
            for (int side = -1; side <= 1; side += 2)
            {
                Fx.Part(core, PrimitiveType.Capsule, new Vector3(0.78f * side, 2.82f, 0f), new Vector3(0.55f, 0.18f, 0.6f),
                    new Vector3(0f, 0f, -18f * side), ink);
                Fx.Bone(core, new Vector3(0.82f * side, 2.9f, 0f), new Vector3(1.02f * side, 3.18f, -0.05f), 0.09f, ink);
                Fx.Bone(core, new Vector3(0.62f * side, 2.92f, 0.1f), new Vector3(0.72f * side, 3.12f, 0.12f), 0.07f, ink);
            }

            // Two glowing marks across the body.
            Fx.Bone(core, new Vector3(-0.55f, 2.7f, 0.42f), new Vector3(0.3f, 2.15f, 0.44f), 0.03f, glowMat);
            Fx.Bone(core, new Vector3(0.5f, 2.6f, -0.4f), new Vector3(-0.2f, 1.95f, -0.38f), 0.03f, glowMat);

            // The tally runes. Fill from the bottom up as progress grows.
            for (int i = 0; i < 4; i++)
            {
                // Runes are added top first (y 2.62 down to 2.11). LateUpdate lights them from the
                // end of the list, so the bottom rune lights first.
                GameObject rune = Fx.Part(core, PrimitiveType.Capsule,
                    new Vector3(0f, 2.62f - i * 0.17f, 0.5f), new Vector3(0.09f, 0.09f, 0.03f),
                    new Vector3(0f, 0f, 45f), runeOff);
                runes.Add(rune.GetComponent<Renderer>());
            }

            // Parented to the body so the head follows its lean and bob, with its own sway set in
            // LateUpdate.
            headT = new GameObject("head").transform;
            headT.SetParent(body, false);
            headT.localPosition = new Vector3(0f, 3.05f, 0.2f);
            Fx.Part(headT, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.58f, 0.6f, 0.6f), Vector3.zero, ink);
            Fx.Part(headT, PrimitiveType.Capsule, new Vector3(0f, 0.1f, 0.24f), new Vector3(0.56f, 0.12f, 0.16f),
                new Vector3(10f, 0f, 0f), ink);           // unibrow
            Fx.Part(headT, PrimitiveType.Capsule, new Vector3(0f, -0.2f, 0.16f), new Vector3(0.42f, 0.16f, 0.3f),
                Vector3.zero, ink);                       // palpebral shelf
            Fx.Part(headT, PrimitiveType.Capsule, new Vector3(0.13f, 0.02f, 0.29f), new Vector3(0.13f, 0.035f, 0.02f),
                new Vector3(0f, 0f, -12f), glowMat);      // eye slit left
            Fx.Part(headT, PrimitiveType.Capsule, new Vector3(-0.13f, 0.02f, 0.29f), new Vector3(0.13f, 0.035f, 0.02f),
                new Vector3(0f, 0f, 12f), glowMat);       // eye slit right

            // Sideburns sweeping back past the ears.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 a = new Vector3(0.24f * side, 0.18f, 0f);
                Vector3 m = new Vector3(0.48f * side, 0.3f, 0.12f);
                // This is a point, not the head transform headT.
                Vector3 head = new Vector3(0.58f * side, 0.18f, 0.38f);
                Fx.Bone(headT, a, m, 0.13f, MegumiShadow.Ivory);
                Fx.Bone(headT, m, head, 0.09f, MegumiShadow.Ivory);
                Fx.Bone(headT, head, head + new Vector3(-0.04f * side, -0.12f, 0.12f), 0.05f, MegumiShadow.Ivory);
            }

            armL = Arm(core, -1f, ink);
            armR = Arm(core, 1f, ink);
            legL = Leg(model, -1f, ink);
            legR = Leg(model, 1f, ink);

            // Only shown when the server asks for a shimmer.
            shimmerMat = Fx.Tinted(new Color(0.6f, 0.4f, 1f, 0f));
            // Created with zero alpha, so it stays in the scene unseen until a shimmer fades it
            // in.
            shimmer = Fx.Part(model, PrimitiveType.Sphere, new Vector3(0f, 1.9f, 0f), new Vector3(2.4f, 3.6f, 2.2f),
                Vector3.zero, shimmerMat).transform;
            GameObject lightGo = new GameObject("glow");
            lightGo.transform.SetParent(body, false);
            lightGo.transform.localPosition = new Vector3(0f, 2.6f, 0.8f);
            glow = Fx.AddLight(lightGo, MegumiShadow.Violet, 9f);
            // 1.2 is the resting intensity that the flare falls back to and the idle glow starts
            // from.
            glow.intensity = 1.2f;
        }

        // A two-segment arm with a hand.
        private static Transform Arm(Transform body, float side, Material ink)
        {
            // Side -1 mirrors every x coordinate to the left and +1 to the right.
            Transform arm = new GameObject(side < 0f ? "armL" : "armR").transform;
            arm.SetParent(body, false);
            // The pivot sits at the shoulder, so an x rotation in LateUpdate swings the whole arm.
            arm.localPosition = new Vector3(0.82f * side, 2.68f, 0f);
            Fx.Bone(arm, Vector3.zero, new Vector3(0.2f * side, -0.7f, 0.08f), 0.36f, ink);            // upper arm
            Fx.Bone(arm, new Vector3(0.2f * side, -0.7f, 0.08f), new Vector3(0.24f * side, -1.32f, 0.26f), 0.3f, ink); // forearm
            // The hand.
            Fx.Part(arm, PrimitiveType.Sphere, new Vector3(0.24f * side, -1.45f, 0.3f), new Vector3(0.42f, 0.38f, 0.44f),
                Vector3.zero, ink);
            // Finger bases are 0.1 apart and tips 0.12 apart, so the three fingers splay slightly.
            for (int c = -1; c <= 1; c++) // three fingers
            {
                Fx.Bone(arm, new Vector3((0.24f + c * 0.1f) * side, -1.55f, 0.42f),
                    new Vector3((0.26f + c * 0.12f) * side, -1.78f, 0.52f), 0.05f, MegumiShadow.Ivory);
            }
            return arm;
        }

        private static Transform Leg(Transform model, float side, Material ink)
        {
            Transform leg = new GameObject(side < 0f ? "legL" : "legR").transform;
            leg.SetParent(model, false);
            // The pivot sits at the hip, so LateUpdate swings the whole leg.
            leg.localPosition = new Vector3(0.4f * side, 1.58f, 0f);
            Fx.Bone(leg, Vector3.zero, new Vector3(0.05f * side, -0.75f, 0.1f), 0.42f, ink);   // thigh
            Fx.Bone(leg, new Vector3(0.05f * side, -0.75f, 0.1f), new Vector3(0.05f * side, -1.48f, 0f), 0.34f, ink); // shin
            Fx.Part(leg, PrimitiveType.Capsule, new Vector3(0.05f * side, -1.52f, 0.14f), new Vector3(0.36f, 0.14f, 0.55f),
                Vector3.zero, ink); // boot
            return leg;
        }

        // Powered out: leaves a shadow pool on the floor and starts sinking into it.
        private void Sink()
        {
            // This guard lets Sink run once, so a timeout, a lost pawn and Gone together still
            // leave one pool.
            if (sinkT >= 0f)
            {
                return;
            }
            sinkT = 0f;
            if (MegumiGeneralFx.Active.TryGetValue(id, out var g) && g == this)
            {
                MegumiGeneralFx.Active.Remove(id);
            }
            // Looks for ground from 0.5 above the model. The pool scales with size, so size 0.5
            // gives 1.1 instead of 2.2.
            Fx.MegumiPool(
                Combat.GroundBelow((model != null ? model.position : transform.position) + Vector3.up * 0.5f, null, 3f),
                1.8f, 2.2f * size);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (sinkT >= 0f)
            {
                sinkT += Time.deltaTime;
                // 1.4 s matches the sink time in LateUpdate, so the object is destroyed once the
                // model has fully gone down.
                if (sinkT >= 1.4f)
                {
                    Destroy(gameObject);
                }
                return;
            }
            // A fallback if Gone never arrives. With duration 30 and rise 1, the effect sinks
            // after 39 s.
            if (t > duration + rise + 8f)
            {
                Sink();
                return;
            }

            // The effect id is looked up as a network object id. The lookup repeats each frame
            // until the pawn appears.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out NetworkIdentity nid) && nid != null)
            {
                pawn = nid.GetComponent<Pawn>();
            }
            if (pawn == null)
            {
                // Before the first sighting, waits 4 seconds for the pawn to spawn. After a
                // sighting, a missing pawn sinks the effect immediately.
                if (sawPawn || t > 4f)
                {
                    Sink();
                }
                return;
            }
            if (!sawPawn)
            {
                sawPawn = true;
                lastPos = pawn.transform.position;
                yaw = pawn.transform.eulerAngles.y;
                model.gameObject.SetActive(true);
            }

            // Hide the decoy and size the model to the headroom above, every so often.
            if (Time.time >= nextHide)
            {
                // Both checks are throttled to twice a second rather than every frame.
                nextHide = Time.time + 0.5f;
                MegumiShadow.HideDecoy(pawn);
            }
            if (Time.time >= nextSize)
            {
                nextSize = Time.time + 0.5f;
                float head = Combat.HeadroomAbove(pawn.transform.position + Vector3.up * 0.3f, pawn.transform, 6f) + 0.3f;
                // A headroom of 2.0 gives head 2.3 and (2.3 - 0.15) / 3.4 ≈ 0.63. Full size needs
                // about 3.25 of headroom, and the result never falls below 0.45.
                targetSize = Mathf.Clamp((head - 0.15f) / MegumiGeneralFx.Height, 0.45f, 1f);
            }
            // Shrinks at 2 per second and grows at 0.5 per second. Going from 1 to 0.45 takes
            // about 0.28 s, so a low ceiling is met quickly, while growing back takes 1.1 s.
            size = Mathf.MoveTowards(size, targetSize, Time.deltaTime * (targetSize < size ? 2f : 0.5f));

            // Cursed shadow wisps around the quiet model.
            if (Random.value < 0.7f && model != null)
            {
                Fx.Emit(aura, model.position + Vector3.up * Random.Range(0.3f, 3f) * size + Random.insideUnitSphere * 0.7f * size,
                    Vector3.up * Random.Range(0.3f, 0.9f) + Random.insideUnitSphere * 0.2f, Random.Range(0.12f, 0.3f) * size,
                    Random.Range(0.6f, 1.1f), Random.value < 0.75f ? new Color(0.05f, 0.02f, 0.1f, 0.75f) : new Color(0.55f, 0.3f, 1f, 0.7f));
            }
        }

        // Model follows its wearer each frame, just after the pawn has been positioned.
        private void LateUpdate()
        {
            if (model == null || !model.gameObject.activeSelf)
            {
                return;
            }
            float dt = Time.deltaTime;

            if (sinkT >= 0f)
            {
                // Over 1.4 s the model drops its full height times size and shrinks to half scale.
                float f = Mathf.Clamp01(sinkT / 1.4f);
                model.position += Vector3.down * MegumiGeneralFx.Height * size * dt / 1.4f;
                model.localScale = Vector3.one * size * Mathf.Max(0.05f, 1f - f * 0.5f);
                return;
            }
            if (pawn == null)
            {
                return;
            }

            Vector3 pos = pawn.transform.position;
            // Velocity measured from this frame's movement. The floor on dt prevents division by
            // zero on a zero-length frame.
            Vector3 raw = (pos - lastPos) / Mathf.Max(dt, 0.0001f);
            lastPos = pos;
            // Speeds above 20 units/s are treated as a teleport and ignored, so the model doesn't
            // lunge.
            if (raw.sqrMagnitude > 400f)
            {
                raw = Vector3.zero;
            }
            // Smoothing that doesn't depend on frame rate. At 60 fps each frame moves about 9.5%
            // of the way towards the raw velocity.
            vel = Vector3.Lerp(vel, raw, 1f - Mathf.Exp(-dt * 6f));
            Vector3 flat = vel;
            flat.y = 0f;
            float speed = flat.magnitude;
            // Below 0.5 units/s the heading is too noisy to use, so the model faces the way the
            // pawn faces.
            float facing = speed > 0.5f ? Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg : pawn.transform.eulerAngles.y;
            // While a strike plays, the model turns to the strike direction. This ends when
            // strikeT returns to -1.
            if (strikeT >= 0f && strikeDir.sqrMagnitude > 0.01f)
            {
                facing = Mathf.Atan2(strikeDir.x, strikeDir.z) * Mathf.Rad2Deg;
            }
            // Turns at most 300 degrees per second, so even a half turn takes about 0.6 s.
            yaw = Mathf.MoveTowardsAngle(yaw, facing, 300f * dt);

            // Rises out of the floor.
            float shown = Mathf.Clamp01(t / rise);
            // Ease-out curve: halfway through the rise time the model is already 75% shown.
            shown = 1f - (1f - shown) * (1f - shown);
            // With size 1 and shown 0.75, the model sits 0.85 below the pawn.
            model.position = pos + Vector3.down * (1f - shown) * MegumiGeneralFx.Height * size;
            model.rotation = Quaternion.Euler(0f, yaw, 0f);
            model.localScale = Vector3.one * size;

            // Motion: a walk while moved, quiet posture while still.
            phase += dt * (1.2f + speed * 1.6f);
            // The swing reaches its 28-degree cap at a speed of 3.5.
            float swing = Mathf.Min(28f, speed * 8f);
            if (legL != null)
            {
                // The legs use opposite signs so they swing in turn.
                legL.localRotation = Quaternion.Euler(Mathf.Sin(phase) * swing, 0f, 0f);
            }
            if (legR != null)
            {
                legR.localRotation = Quaternion.Euler(-Mathf.Sin(phase) * swing, 0f, 0f);
            }
            if (body != null)
            {
                body.localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(phase)) * Mathf.Min(0.08f, speed * 0.02f);
                body.localRotation = Quaternion.Euler(8f + Mathf.Min(10f, speed * 2f), Mathf.Sin(phase) * 4f, 0f);
            }
            // These locals shadow the armL and armR fields, so the transforms below are reached
            // through this.
            float armL = -Mathf.Sin(phase) * swing * 0.8f;
            float armR = Mathf.Sin(phase) * swing * 0.8f;

            // The strike: the arm swings up, then settles back towards the walk.
            if (strikeT >= 0f)
            {
                strikeT += dt;
                float f = Mathf.Clamp01(strikeT / 0.45f);
                // Over 0.45 s, the arm rises to -150 degrees during the first 35% (about 0.16 s),
                // then settles to -40. The walk swing takes over once strikeT resets.
                float pose = f < 0.35f ? Mathf.Lerp(0f, -150f, f / 0.35f) : Mathf.Lerp(-150f, -40f, (f - 0.35f) / 0.65f);
                if (strikeLeft) { armL = pose; }
                else { armR = pose; }
                if (f >= 1f) { strikeT = -1f; }
            }
            if (this.armL != null) { this.armL.localRotation = Quaternion.Euler(armL, 0f, 6f); }
            if (this.armR != null) { this.armR.localRotation = Quaternion.Euler(armR, 0f, -6f); }
            if (headT != null)
            {
                headT.localRotation = Quaternion.Euler(-6f + Mathf.Sin(t * 1.3f) * 3f, Mathf.Sin(t * 0.7f) * 10f, 0f);
            }

            // Runes light as progress grows; the flare lights them all.
            int count = Mathf.Clamp(Mathf.FloorToInt(progress * runes.Count + 0.01f), 0, runes.Count);
            bool flaring = flareT >= 0f;
            for (int i = 0; i < runes.Count; i++)
            {
                if (runes[i] == null)
                {
                    continue;
                }
                // The last count entries are the lowest runes, so lighting grows upward.
                Material want = flaring || i >= runes.Count - count ? runeOn : runeOff;
                // The material is assigned only when it changes, not every frame.
                if (runes[i].sharedMaterial != want)
                {
                    runes[i].sharedMaterial = want;
                }
            }
            if (flaring)
            {
                // Read before flareT is advanced, because after the increment it is no longer 0.
                bool burst = flareT == 0f;
                flareT += dt;
                if (glow != null)
                {
                    // Drops from 12 to the resting 1.2 over 0.9 s.
                    glow.intensity = Mathf.Lerp(12f, 1.2f, Mathf.Clamp01(flareT / 0.9f));
                }
                // True only on the first frame of the flare, so the burst fires once, not
                // every frame.
                if (burst)
                {
                    Fx.Sparkle(model.position + Vector3.up * 2.2f * size, Color.white, 2.2f * size);
                    // A burst of shadows over the head.
                    for (int i = 0; i < 40; i++)
                    {
                        Fx.Emit(aura, model.position + Vector3.up * 2.2f * size, Random.onUnitSphere * Random.Range(2f, 6f),
                            Random.Range(0.08f, 0.2f), Random.Range(0.4f, 0.8f),
                            Random.value < 0.5f ? Color.white : new Color(0.85f, 0.7f, 1f, 1f));
                    }
                }
                if (flareT >= 0.9f)
                {
                    flareT = -1f;
                }
            }
            else if (glow != null)
            {
                // At rest the glow eases towards 1.2 + 2 × progress, reaching 3.2 at full
                // progress.
                glow.intensity = Mathf.MoveTowards(glow.intensity, 1.2f + progress * 2f, dt * 6f);
            }

            // The shimmer: a brief fading wash around the model.
            if (shimmerT >= 0f)
            {
                shimmerT += dt;
                // Over 0.35 s the wash fades from alpha 0.45 to 0 while growing 10%.
                float f = Mathf.Clamp01(shimmerT / 0.35f);
                Fx.SetColor(shimmerMat, new Color(0.6f, 0.4f, 1f, 0.45f * (1f - f)));
                if (shimmer != null)
                {
                    shimmer.localScale = new Vector3(2.4f, 3.6f, 2.2f) * (1f + 0.1f * f);
                }
                if (f >= 1f)
                {
                    shimmerT = -1f;
                }
            }
            else if (shimmerMat != null)
            {
                // Resets alpha to 0 every frame when no shimmer is playing.
                Fx.SetColor(shimmerMat, new Color(0.6f, 0.4f, 1f, 0f));
            }
        }

        private void OnDestroy()
        {
            // Removes only its own entry, so a replacement registered by Begin is left alone.
            if (MegumiGeneralFx.Active.TryGetValue(id, out var g) && g == this)
            {
                MegumiGeneralFx.Active.Remove(id);
            }
            // Destroys the materials this instance created. The shared MegumiShadow materials are
            // left untouched.
            if (runeOff != null) { Destroy(runeOff); }
            if (runeOn != null) { Destroy(runeOn); }
            if (shimmerMat != null) { Destroy(shimmerMat); }
        }
    }
}
