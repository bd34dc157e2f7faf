/*
 * Draws a shadow giant for one networked pawn, keyed by id in a static registry. Begin creates it,
 * and Strike, State and Gone only set timers or fields on the live instance. Update handles
 * lifetime: it finds the pawn through NetworkClient.spawned, decides when to sink, samples
 * headroom for scale every half second and emits aura particles. LateUpdate then puts the model
 * under the pawn with an eased rise, turns and animates it, and drives the runes, glow and
 * shimmer; while sinking it only lowers and shrinks the model. Sink unregisters the instance and
 * spawns a pool, and the object destroys itself 1.4 s later.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Visual for the General: a shadow-ink giant that rises under its pawn and
    /// follows it, swings alternating arms when it strikes, lights rune bars
    /// with kill progress, flares, shimmers when hit, and sinks into a shadow
    /// pool when it is gone.
    /// </summary>
    [DefaultExecutionOrder(10000)] internal class MegumiGeneralFx : MonoBehaviour
    {
        /// <summary>
        /// The model's full height at scale 1. It is used to bury the model during the rise and to
        /// turn headroom into a scale, e.g. headroom 2.0 gives (2.0 - 0.15) / 3.4 ≈ 0.54.
        /// </summary>
        private const float Height = 3.4f;
        private uint id;
        /// <summary>
        /// t counts seconds since creation and is advanced in Update. duration and rise are clamped
        /// in Init, so t / rise can never divide by zero.
        /// </summary>
        private float duration, rise, t;
        private Pawn pawn;
        /// <summary>
        /// Set on the first frame the pawn is found. After that, losing the pawn sinks the giant at
        /// once instead of waiting out the 4 s grace period.
        /// </summary>
        private bool sawPawn;
        private Transform model, body, armL, armR, legL, legR, headT;
        private readonly List<Renderer> runes = new List<Renderer>();
        private Material runeOff, runeOn;
        private Transform shimmer;
        private Material shimmerMat;
        private Light glow;
        private ParticleSystem aura;
        /// <summary>
        /// size eases toward targetSize. nextSize and nextHide are Time.time deadlines that limit
        /// the headroom probe and the decoy hiding to once every 0.5 s.
        /// </summary>
        private float size = 1f, targetSize = 1f, nextSize, nextHide;
        private Vector3 lastPos, vel;
        private float yaw;
        private float phase;
        /// <summary>
        /// strikeT, shimmerT, flareT and sinkT all use -1 for inactive, and setting one to 0 starts
        /// that effect.
        /// </summary>
        private float strikeT = -1f;
        private bool strikeLeft;
        private Vector3 strikeDir;
        private float shimmerT = -1f, flareT = -1f;
        private float progress;
        private float sinkT = -1f;

        /// <summary>
        /// An entry is removed only when it still points at the instance being cleaned up, so a
        /// replaced instance never drops its successor's entry.
        /// </summary>
        private static readonly Dictionary<uint, MegumiGeneralFx> Active = new Dictionary<uint, MegumiGeneralFx>();

        /// <summary>
        /// Init registers the new instance right away, and Unity destroys the old one at the end of
        /// the frame. The old instance's OnDestroy then finds a different entry and leaves it
        /// alone.
        /// </summary>
        public static void Begin(uint id, float duration, float rise)
        {
            MegumiGeneralFx old;
            if (Active.TryGetValue(id, out old) && old != null)
            {
                Destroy(old.gameObject);
            }
            GameObject g = new GameObject("MOD_MegumiGeneral");
            g.AddComponent<MegumiGeneralFx>().Init(id, duration, rise);
        }

        /// <summary>
        /// Each call restarts the swing and flips the arm. strikeLeft starts false, so the first
        /// strike uses the left arm and later ones alternate.
        /// </summary>
        public static void Strike(uint id, Vector3 at, Vector3 dir)
        {
            MegumiGeneralFx f;
            if (!Active.TryGetValue(id, out f) || f == null)
            {
                return;
            }
            f.strikeT = 0f;
            f.strikeLeft = !f.strikeLeft;
            f.strikeDir = dir;
        }

        /// <summary>0 = adapting glow by kill progress, 1 = flare (all symbols on), anything else = shimmer (hit).</summary>
        public static void State(uint id, int state, float amount)
        {
            // With 4 runes, a progress of 0.6 lights floor(2.41) = 2 bars. A flare resets progress
            // to 0, so the bars go dark and the glow target drops back to 1.2 once the flare ends.
            MegumiGeneralFx f;
            if (!Active.TryGetValue(id, out f) || f == null)
            {
                return;
            }
            if (state == 0)
            {
                f.progress = Mathf.Clamp01(amount);
            }
            else if (state == 1)
            {
                f.progress = 0f;
                f.flareT = 0f;
            }
            else
            {
                f.shimmerT = 0f;
            }
        }

        /// <summary>
        /// Returns false when no live instance is registered for the id. Otherwise it starts the
        /// sink, which is ignored if the instance is already sinking.
        /// </summary>
        public static bool Gone(uint id)
        {
            MegumiGeneralFx f;
            if (!Active.TryGetValue(id, out f) || f == null)
            {
                return false;
            }
            f.Sink();
            return true;
        }

        /// <summary>
        /// The model stays hidden until Update first finds the pawn. The two rune materials belong
        /// to this instance, are shared by all four bars, and are destroyed in OnDestroy.
        /// </summary>
        private void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // For example, a duration of 0 becomes 1 s and a duration of 1000 becomes 600 s.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.1f, rise);
            Active[id] = this;
            runeOff = Fx.Solid(new Color(0.25f, 0.12f, 0.45f, 1f), 0.6f, false);
            runeOn = Fx.Solid(new Color(0.85f, 0.7f, 1f, 1f), 4f, false);
            Build();
            model.gameObject.SetActive(false);
            aura = Fx.NewParticles(transform, "aura", 400, -0.08f);
        }

        /// <summary>
        /// Torso, head, arms and the light hang under body, so the walk's bob and lean move them
        /// together. Legs and the shimmer shell hang directly under model and stay out of the lean.
        /// </summary>
        private void Build()
        {
            Material ink = MegumiShadow.Ink, glow = MegumiShadow.Glow;

            model = new GameObject("general").transform;
            model.SetParent(transform, false);
            body = new GameObject("body").transform;
            body.SetParent(model, false);

            // Torso: armored mass.
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 1.62f, 0), new Vector3(0.95f, 0.55f, 0.65f), Vector3.zero, ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 1.98f, 0.02f), new Vector3(1.05f, 0.75f, 0.75f), Vector3.zero, ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 2.42f, 0.06f), new Vector3(1.45f, 1.0f, 0.95f), Vector3.zero, ink);
            for (int s = -1; s <= 1; s += 2)
            {
                // Pauldrons — giant horned shoulder plates.
                Fx.Part(body, PrimitiveType.Cube, new Vector3(0.78f * s, 2.82f, 0), new Vector3(0.55f, 0.18f, 0.6f), new Vector3(0, 0, -18f * s), ink);
                Fx.Bone(body, new Vector3(0.82f * s, 2.9f, 0), new Vector3(1.02f * s, 3.18f, -0.05f), 0.09f, ink);
                Fx.Bone(body, new Vector3(0.62f * s, 2.92f, 0.1f), new Vector3(0.72f * s, 3.12f, 0.12f), 0.07f, ink);
            }
            // Chest cross of glowing lines.
            Fx.Bone(body, new Vector3(-0.55f, 2.7f, 0.42f), new Vector3(0.3f, 2.15f, 0.44f), 0.03f, glow);
            Fx.Bone(body, new Vector3(0.5f, 2.6f, -0.4f), new Vector3(-0.2f, 1.95f, -0.38f), 0.03f, glow);
            // Rune bars down the cuirass, lighting up as kill progress accumulates.
            for (int r = 0; r < 4; r++)
            {
                GameObject bar = Fx.Part(body, PrimitiveType.Cube, new Vector3(0, 2.62f - r * 0.17f, 0.5f), new Vector3(0.09f, 0.09f, 0.03f), new Vector3(0, 0, 45f), runeOff);
                runes.Add(bar.GetComponent<Renderer>());
            }

            // Head: combat mask, ivory horns, glowing slit eyes.
            headT = new GameObject("head").transform;
            headT.SetParent(body, false);
            headT.localPosition = new Vector3(0, 3.05f, 0.2f);
            Fx.Part(headT, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.58f, 0.6f, 0.6f), Vector3.zero, ink);
            Fx.Part(headT, PrimitiveType.Cube, new Vector3(0, 0.1f, 0.24f), new Vector3(0.56f, 0.12f, 0.16f), new Vector3(10, 0, 0), ink);
            Fx.Part(headT, PrimitiveType.Cube, new Vector3(0, -0.2f, 0.16f), new Vector3(0.42f, 0.16f, 0.3f), Vector3.zero, ink);
            Fx.Part(headT, PrimitiveType.Cube, new Vector3(0.13f, 0.02f, 0.29f), new Vector3(0.13f, 0.035f, 0.02f), new Vector3(0, 0, -12f), glow);
            Fx.Part(headT, PrimitiveType.Cube, new Vector3(-0.13f, 0.02f, 0.29f), new Vector3(0.13f, 0.035f, 0.02f), new Vector3(0, 0, 12f), glow);
            Material ivory = MegumiShadow.Ivory;
            for (int s = -1; s <= 1; s += 2)
            {
                Vector3 h0 = new Vector3(0.24f * s, 0.18f, 0), h1 = new Vector3(0.48f * s, 0.3f, 0.12f), h2 = new Vector3(0.58f * s, 0.18f, 0.38f);
                Fx.Bone(headT, h0, h1, 0.13f, ivory);
                Fx.Bone(headT, h1, h2, 0.09f, ivory);
                Fx.Bone(headT, h2, h2 + new Vector3(-0.04f * s, -0.12f, 0.12f), 0.05f, ivory);
            }

            // Arms — long, ending in heavy fists.
            armL = Arm(body, -1f, ink);
            armR = Arm(body, 1f, ink);
            // Legs — massive.
            legL = Leg(model, -1f, ink);
            legR = Leg(model, 1f, ink);

            // Adaptation shimmer — a violet shell around the body.
            shimmerMat = Fx.Tinted(new Color(0.6f, 0.4f, 1f, 0f));
            // The shell starts at alpha 0. LateUpdate's swell multiplies this same base scale
            // (2.4, 3.6, 2.2), so the two values must stay in step.
            shimmer = Fx.Part(model, PrimitiveType.Sphere, new Vector3(0, 1.9f, 0), new Vector3(2.4f, 3.6f, 2.2f), Vector3.zero, shimmerMat).transform;

            // Glow.
            GameObject g = new GameObject("glow");
            g.transform.SetParent(body, false);
            g.transform.localPosition = new Vector3(0, 2.6f, 0.8f);
            // The local material named glow hides the Light field here, which is why the field is
            // reached through this.
            this.glow = Fx.AddLight(g, MegumiShadow.Violet, 9f);
            // 1.2 is the resting intensity that LateUpdate eases back to once progress is 0 and no
            // flare is running.
            this.glow.intensity = 1.2f;
        }

        /// <summary>
        /// The transform's origin is the shoulder, so rotating it about local X swings the whole
        /// arm. side is -1 for the left arm and +1 for the right, which mirrors every x offset.
        /// </summary>
        private static Transform Arm(Transform body, float side, Material ink)
        {
            Transform arm = new GameObject(side < 0 ? "armL" : "armR").transform;
            arm.SetParent(body, false);
            arm.localPosition = new Vector3(0.82f * side, 2.68f, 0);
            Fx.Bone(arm, Vector3.zero, new Vector3(0.20f * side, -0.7f, 0.08f), 0.36f, ink);
            Fx.Bone(arm, new Vector3(0.20f * side, -0.7f, 0.08f), new Vector3(0.24f * side, -1.32f, 0.26f), 0.30f, ink);
            Fx.Part(arm, PrimitiveType.Sphere, new Vector3(0.24f * side, -1.45f, 0.30f), new Vector3(0.42f, 0.38f, 0.44f), Vector3.zero, ink);
            // f runs over -1, 0 and 1, giving three nails spread across the fist.
            for (int f = -1; f <= 1; f++)
            {
                // A fist of short curved nails.
                Fx.Bone(arm, new Vector3((0.24f + f * 0.1f) * side, -1.55f, 0.42f), new Vector3((0.26f + f * 0.12f) * side, -1.78f, 0.52f), 0.05f, MegumiShadow.Ivory);
            }
            return arm;
        }

        /// <summary>
        /// The origin is the hip at height 1.58, and the foot block reaches down to about -1.52, so
        /// at scale 1 the foot ends near the model's base.
        /// </summary>
        private static Transform Leg(Transform model, float side, Material ink)
        {
            Transform leg = new GameObject(side < 0 ? "legL" : "legR").transform;
            leg.SetParent(model, false);
            leg.localPosition = new Vector3(0.4f * side, 1.58f, 0);
            Fx.Bone(leg, Vector3.zero, new Vector3(0.05f * side, -0.75f, 0.1f), 0.42f, ink);
            Fx.Bone(leg, new Vector3(0.05f * side, -0.75f, 0.1f), new Vector3(0.05f * side, -1.48f, 0), 0.34f, ink);
            Fx.Part(leg, PrimitiveType.Cube, new Vector3(0.05f * side, -1.52f, 0.14f), new Vector3(0.36f, 0.14f, 0.55f), Vector3.zero, ink);
            return leg;
        }

        /// <summary>
        /// The early return makes the pool spawn once, however many of Gone, the timeout and a lost
        /// pawn trigger a sink.
        /// </summary>
        private void Sink()
        {
            if (sinkT >= 0f)
            {
                return;
            }
            sinkT = 0f;
            MegumiGeneralFx current;
            // Unregistering now stops Strike, State and Gone from reaching the instance while it
            // sinks.
            if (Active.TryGetValue(id, out current) && current == this)
            {
                Active.Remove(id);
            }
            // The ground probe starts 0.5 above the model, or above this object if the model is
            // missing. The pool's size follows the giant's current scale.
            float floor = Combat.GroundBelow(((model != null ? model.position : transform.position)) + Vector3.up * 0.5f, null, 3f);
            Fx.MegumiPool(floor, 1.8f, 2.2f * size);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (sinkT >= 0f)
            {
                sinkT += Time.deltaTime;
                // 1.4 s matches the sink animation length in LateUpdate.
                if (sinkT >= 1.4f)
                {
                    Destroy(gameObject);
                }
                return;
            }
            // A hard cap on lifetime: the giant sinks after duration + rise + 8 s even if the pawn
            // still exists.
            if (t > duration + rise + 8f)
            {
                Sink();
                return;
            }
            // The id is used as the key into Mirror's spawned identities, and the lookup repeats
            // every frame until a Pawn is found.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out NetworkIdentity ni) && ni != null)
            {
                pawn = ni.GetComponent<Pawn>();
            }
            if (pawn == null)
            {
                // Before the pawn has ever been seen the giant waits up to 4 s for it. Once it has
                // been seen, losing it ends the giant immediately.
                if (sawPawn || t > 4f)
                {
                    Sink();
                }
                return;
            }
            if (!sawPawn)
            {
                sawPawn = true;
                // Seeding lastPos makes the first velocity sample zero instead of a jump from the
                // origin.
                lastPos = pawn.transform.position;
                yaw = pawn.transform.eulerAngles.y;
                model.gameObject.SetActive(true);
            }
            if (Time.time >= nextHide)
            {
                nextHide = Time.time + 0.5f;
                MegumiShadow.HideDecoy(pawn);
            }
            if (Time.time >= nextSize)
            {
                nextSize = Time.time + 0.5f;
                // The probe starts 0.3 above the pawn's feet, and 0.3 is added back to it. For
                // example, a probe result of 1.5 gives 1.8, so (1.8 - 0.15) / 3.4 ≈ 0.49; a clear
                // 6 gives 6.3, which clamps to 1.
                float headroom = Combat.HeadroomAbove(pawn.transform.position + Vector3.up * 0.3f, pawn.transform, 6f) + 0.3f;
                targetSize = Mathf.Clamp((headroom - 0.15f) / Height, 0.45f, 1f);
            }
            // The giant shrinks at 2 per second but grows at only 0.5, so it ducks quickly under a
            // low ceiling and regrows slowly.
            size = Mathf.MoveTowards(size, targetSize, Time.deltaTime * (targetSize < size ? 2f : 0.5f));
            // On about 70% of frames one aura particle is emitted, dark in 75% of cases and violet
            // otherwise, spread over the body's height.
            if (Random.value < 0.7f && model != null)
            {
                Fx.Emit(aura, model.position + Vector3.up * Random.Range(0.3f, 3f) * size + Random.insideUnitSphere * 0.7f * size,
                    Vector3.up * Random.Range(0.3f, 0.9f) + Random.insideUnitSphere * 0.2f, Random.Range(0.12f, 0.3f) * size,
                    Random.Range(0.6f, 1.1f), Random.value < 0.75f ? new Color(0.05f, 0.02f, 0.1f, 0.75f) : new Color(0.55f, 0.3f, 1f, 0.7f));
            }
        }

        /// <summary>
        /// DefaultExecutionOrder 10000 runs this after scripts with a lower order, so the pawn
        /// position read here is already final for the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (model == null || !model.gameObject.activeSelf)
            {
                return;
            }
            float dt = Time.deltaTime;
            if (sinkT >= 0f)
            {
                float k = Mathf.Clamp01(sinkT / 1.4f);
                // While sinking, the model drops Height * size over 1.4 s, e.g. 3.4 units at size
                // 1, and its scale falls to half by the end.
                model.position += Vector3.down * Height * size * dt / 1.4f;
                model.localScale = Vector3.one * size * Mathf.Max(0.05f, 1f - k * 0.5f);
                return;
            }
            if (pawn == null)
            {
                return;
            }

            Vector3 pos = pawn.transform.position;
            // Velocity is taken from the pawn's movement since the last frame, with the dt floor
            // preventing division by zero.
            Vector3 v = (pos - lastPos) / Mathf.Max(dt, 0.0001f);
            lastPos = pos;
            // A jump faster than 20 units per second counts as a teleport, and its velocity is
            // discarded.
            if (v.sqrMagnitude > 20f * 20f)
            {
                v = Vector3.zero;
            }
            // The exponential blend is frame-rate independent. At 60 fps it moves about 9.5% of
            // the way each frame.
            vel = Vector3.Lerp(vel, v, 1f - Mathf.Exp(-dt * 6f));
            Vector3 planar = vel;
            planar.y = 0f;
            float speed = planar.magnitude;
            // Face the direction of travel (or the pawn's facing when still),
            // and the strike direction while striking.
            float want = speed > 0.5f ? Mathf.Atan2(planar.x, planar.z) * Mathf.Rad2Deg : pawn.transform.eulerAngles.y;
            if (strikeT >= 0f && strikeDir.sqrMagnitude > 0.01f)
            {
                want = Mathf.Atan2(strikeDir.x, strikeDir.z) * Mathf.Rad2Deg;
            }
            // The giant turns at most 300 degrees per second toward the wanted heading.
            yaw = Mathf.MoveTowardsAngle(yaw, want, 300f * dt);

            float e = Mathf.Clamp01(t / rise);
            // Ease-out curve: with rise 2 and t 1, the linear 0.5 becomes 0.75, so the model sits
            // 0.25 * Height * size below the pawn.
            e = 1f - (1f - e) * (1f - e);
            model.position = pos + Vector3.down * (1f - e) * Height * size;
            model.rotation = Quaternion.Euler(0f, yaw, 0f);
            model.localScale = Vector3.one * size;

            // Locomotion: a heavy, deliberate lumber that quickens with speed.
            phase += dt * (1.2f + speed * 1.6f);
            // The swing angle grows with speed and reaches its 28 degree cap at 3.5 units per
            // second.
            float swing = Mathf.Min(28f, speed * 8f);
            if (legL != null)
            {
                legL.localRotation = Quaternion.Euler(Mathf.Sin(phase) * swing, 0f, 0f);
            }
            if (legR != null)
            {
                legR.localRotation = Quaternion.Euler(-Mathf.Sin(phase) * swing, 0f, 0f);
            }
            if (body != null)
            {
                // The bob height is capped at 0.08, reached at a speed of 4. abs(sin) gives two
                // bobs per stride.
                body.localPosition = Vector3.up * Mathf.Abs(Mathf.Sin(phase)) * Mathf.Min(0.08f, speed * 0.02f);
                body.localRotation = Quaternion.Euler(8f + Mathf.Min(10f, speed * 2f), Mathf.Sin(phase) * 4f, 0f);
            }
            // The arms swing opposite to the leg on the same side, with 80% of the leg amplitude.
            float armLift = -Mathf.Sin(phase) * swing * 0.8f;
            float armLiftR = Mathf.Sin(phase) * swing * 0.8f;

            // Strike: an alternating overhead swing, riding over the walk.
            if (strikeT >= 0f)
            {
                // The strike lasts 0.45 s. For the first 35% the arm rises to -150 degrees, then
                // it falls to -40. For example, k 0.5 gives about -124.6; after that the arm
                // returns to the walk swing.
                strikeT += dt;
                float k = Mathf.Clamp01(strikeT / 0.45f);
                float x = k < 0.35f ? Mathf.Lerp(0f, -150f, k / 0.35f) : Mathf.Lerp(-150f, -40f, (k - 0.35f) / 0.65f);
                if (strikeLeft)
                {
                    armLift = x;
                }
                else
                {
                    armLiftR = x;
                }
                if (k >= 1f)
                {
                    strikeT = -1f;
                }
            }
            if (armL != null)
            {
                armL.localRotation = Quaternion.Euler(armLift, 0f, 6f);
            }
            if (armR != null)
            {
                armR.localRotation = Quaternion.Euler(armLiftR, 0f, -6f);
            }
            if (headT != null)
            {
                headT.localRotation = Quaternion.Euler(-6f + Mathf.Sin(t * 1.3f) * 3f, Mathf.Sin(t * 0.7f) * 10f, 0f);
            }

            // Rune bars light up with kill progress; the flare is all of them.
            int lit = Mathf.Clamp(Mathf.FloorToInt(progress * runes.Count + 0.01f), 0, runes.Count);
            bool flare = flareT >= 0f;
            for (int i = 0; i < runes.Count; i++)
            {
                if (runes[i] == null)
                {
                    continue;
                }
                // Lit bars are counted from the end of the list, and during a flare every bar is
                // lit.
                Material want2 = flare || i >= runes.Count - lit ? runeOn : runeOff;
                if (runes[i].sharedMaterial != want2)
                {
                    runes[i].sharedMaterial = want2;
                }
            }
            if (flare)
            {
                // State sets flareT to exactly 0, and it is incremented right after this check, so
                // the burst fires on one frame only.
                bool burst = flareT == 0f;
                flareT += dt;
                if (glow != null)
                {
                    // The light jumps to 12 and fades linearly back to 1.2 over 0.9 s.
                    glow.intensity = Mathf.Lerp(12f, 1.2f, Mathf.Clamp01(flareT / 0.9f));
                }
                if (burst)
                {
                    // The flare opens with a burst of white light.
                    Fx.Sparkle(model.position + Vector3.up * 2.2f * size, Color.white, 2.2f * size);
                    for (int i = 0; i < 40; i++)
                    {
                        Fx.Emit(aura, model.position + Vector3.up * 2.2f * size, Random.onUnitSphere * Random.Range(2f, 6f),
                            Random.Range(0.08f, 0.2f), Random.Range(0.4f, 0.8f), Random.value < 0.5f ? Color.white : new Color(0.85f, 0.7f, 1f, 1f));
                    }
                }
                if (flareT >= 0.9f)
                {
                    flareT = -1f;
                }
            }
            else if (glow != null)
            {
                // Outside a flare the glow moves toward 1.2 + 2 * progress at 6 per second, e.g.
                // progress 0.5 aims for 2.2.
                glow.intensity = Mathf.MoveTowards(glow.intensity, 1.2f + progress * 2f, dt * 6f);
            }
            // The adaptation shimmer: the shell flashes, swells slightly and fades.
            if (shimmerT >= 0f)
            {
                shimmerT += dt;
                // Over 0.35 s the shell's alpha falls from 0.45 to 0 while its scale swells by
                // 10%.
                float k = Mathf.Clamp01(shimmerT / 0.35f);
                Fx.SetColor(shimmerMat, new Color(0.6f, 0.4f, 1f, 0.45f * (1f - k)));
                if (shimmer != null)
                {
                    shimmer.localScale = new Vector3(2.4f, 3.6f, 2.2f) * (1f + 0.1f * k);
                }
                if (k >= 1f)
                {
                    shimmerT = -1f;
                }
            }
            else if (shimmerMat != null)
            {
                // The shell's alpha is set back to 0 on every frame without a shimmer.
                Fx.SetColor(shimmerMat, new Color(0.6f, 0.4f, 1f, 0f));
            }
        }

        private void OnDestroy()
        {
            // Uses the same identity check as Sink, so destroying a replaced instance leaves the
            // newer entry in place.
            MegumiGeneralFx current;
            if (Active.TryGetValue(id, out current) && current == this)
            {
                Active.Remove(id);
            }
            // These materials were created by this instance in Init, so they are destroyed along
            // with it.
            if (runeOff != null)
            {
                Destroy(runeOff);
            }
            if (runeOn != null)
            {
                Destroy(runeOn);
            }
            if (shimmerMat != null)
            {
                Destroy(shimmerMat);
            }
        }
    }
}
