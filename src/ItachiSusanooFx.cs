/*
 * Spawns and drives a large translucent red spirit figure around a Pawn for a set duration, built
 * at runtime from primitive parts and line loops. Begin, End and Block are the static entry
 * points. A static dictionary keeps at most one live effect per Pawn, so a second Begin either
 * extends that effect or replaces one that is fading. Build registers every material and line in
 * parallel lists with its base colour and width, and Update rewrites them all each frame from one
 * alpha. That alpha combines form easing, fade-out and first-person dimming, while a short block
 * flash adds brightness. OnDestroy releases the dictionary entry and destroys the materials.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // ITACHI_SUSANO: giant robed red spirit around the warrior. The left hand holds
    // a mirror shield; fourteen tongues form the skirt. Stacked robe ribs ring the body.
    internal class ItachiSusanooFx : MonoBehaviour {
        private const float FormTime = 0.9f;
        private const float FadeTime = 0.8f;

        /// <summary>
        /// One entry per Pawn; OnDestroy removes an entry only while it still points at the
        /// instance being destroyed.
        /// </summary>
        private static readonly Dictionary<Pawn, ItachiSusanooFx> Active = new Dictionary<Pawn, ItachiSusanooFx>();

        private Pawn pawn;
        /// <summary>
        /// t counts seconds since creation; endAt stays -1 until Finish records t, and every ending
        /// check in this class is endAt &gt;= 0.
        /// </summary>
        private float duration, size, t, endAt = -1f;
        private Transform model;
        private readonly List<Material> mats = new List<Material>();
        private readonly List<Color> baseColors = new List<Color>();
        private readonly List<LineRenderer> lines = new List<LineRenderer>();
        private readonly List<Color> lineColors = new List<Color>();
        private readonly List<float> lineWidths = new List<float>();
        private readonly List<Transform> tongues = new List<Transform>();
        private readonly List<float> tonguePhase = new List<float>();
        private readonly List<Vector3> emitPoints = new List<Vector3>();
        private Material mirror;
        private Transform shield, glint;
        private ParticleSystem embers;
        private Light glow;
        private float flash, yaw;

        public static void Begin(Pawn pawn, float duration, float size, EventReference sound) {
            if (pawn == null) {
                return;
            }
            if (Active.TryGetValue(pawn, out var old) && old != null) {
                if (old.endAt < 0f) {
                    // The new duration is t plus the requested span, so the whole span runs from
                    // now: at t = 2 a 5-second recast ends at t = 7.
                    old.duration = old.t + duration; // already forming: just extend
                    Fx.PlaySound(sound, pawn.transform.position);
                    return;
                }
                // Destroy is deferred, so the old instance's OnDestroy runs after Active[pawn]
                // already holds the new effect and leaves that entry alone.
                Destroy(old.gameObject); // fading out: restart
            }
            var fx = new GameObject("MOD_ItachiSusanoo").AddComponent<ItachiSusanooFx>();
            Active[pawn] = fx;
            fx.Init(pawn, duration, size);
            Fx.PlaySound(sound, pawn.transform.position);
        }

        public static void End(Pawn pawn) {
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx != null) {
                fx.Finish();
            }
        }

        // Reflects a blocked bullet back at the attacker while the shield is up.
        public static void Block(Pawn pawn, uint attackerId, EventReference sound) {
            // Blocks are ignored once fading has started, and for pawns with no live effect.
            if (pawn == null || !Active.TryGetValue(pawn, out var fx) || fx == null || fx.endAt >= 0f) {
                return;
            }
            fx.OnBlock(attackerId, sound);
        }

        /// <summary>
        /// Created at alpha 0, so nothing shows before the first Update; the wanted colour goes
        /// into baseColors at the same index as the material.
        /// </summary>
        private Material Mat(Color c) {
            var m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
            mats.Add(m);
            baseColors.Add(c);
            return m;
        }

        /// <summary>
        /// The returned renderer has no positions set yet, and callers fill them, as Ellipse does.
        /// Its colour and width are stored at the same index as in lines and are scaled later in
        /// Update.
        /// </summary>
        private LineRenderer Line(string name, Color c, float width, int points, bool loop) {
            var lr = Fx.NewLine(model, name);
            lr.useWorldSpace = false;
            lr.sharedMaterial = Fx.SoftLine;
            lr.loop = loop;
            lr.positionCount = points;
            lines.Add(lr);
            lineColors.Add(c);
            lineWidths.Add(width);
            return lr;
        }

        private void Init(Pawn pawn, float duration, float size) {
            this.pawn = pawn;
            this.duration = Mathf.Max(0.5f, duration);
            this.size = Mathf.Clamp(size, 0.3f, 3f);
            yaw = pawn.transform.eulerAngles.y;

            model = new GameObject("warrior").transform;
            model.SetParent(transform, false);
            Build();

            embers = Fx.NewParticles(transform, "embers", 400, -0.12f);
            var glowObj = new GameObject("glow");
            glowObj.transform.SetParent(model, false);
            glowObj.transform.localPosition = new Vector3(0f, 2f, 0.4f);
            glow = Fx.AddLight(glowObj, new Color(1f, 0.2f, 0.12f), 8f);
            // Yaw was seeded from the pawn's facing, but Follow with dt 0 snaps it straight to the
            // aim direction instead of turning toward it.
            Follow(0f);
        }

        private void Build() {
            var robe = Mat(new Color(0.95f, 0.15f, 0.1f, 0.34f));
            var robeDark = Mat(new Color(0.55f, 0.03f, 0.05f, 0.45f));
            var bone = Mat(new Color(1f, 0.60f, 0.40f, 0.75f));
            var tongue = Mat(new Color(1f, 0.28f, 0.10f, 0.30f));  // airy, translucent flame tongues
            mirror = Mat(new Color(0.92f, 0.95f, 1f, 0.62f));      // translucent mirror-steel
            var guard = Mat(new Color(0.75f, 0.08f, 0.06f, 0.6f)); // shield boss

            // 14 tongues like a long skirt
            for (int i = 0; i < 14; i++) {
                // Fourteen tongues sit 2π/14 rad (about 25.7 degrees) apart on a circle of radius
                // 0.95; since x uses Sin and z uses Cos, tongue 0 sits straight ahead.
                float a = i * Mathf.PI * 2f / 14f;
                var tlTr = Fx.Part(model, PrimitiveType.Sphere, new Vector3(Mathf.Sin(a) * 0.95f, 0.55f, Mathf.Cos(a) * 0.95f),
                    new Vector3(0.28f, 1.2f, 0.18f), new Vector3(0f, a * Mathf.Rad2Deg, 0f), tongue).transform;
                // Replaces the rotation passed to Fx.Part: the tongue is first tilted -12 degrees
                // about x, then turned to face outward along its angle.
                tlTr.localRotation = Quaternion.Euler(0f, a * Mathf.Rad2Deg, 0f) * Quaternion.Euler(-12f, 0f, 0f);
                tongues.Add(tlTr);
                // Random offset into the Perlin noise and sine used by Update, so the tongues do
                // not move in step.
                tonguePhase.Add(Random.Range(0f, 10f));
            }
            // waist ring around the torso
            Ellipse(Line("waist", new Color(1f, 0.3f, 0.2f, 0.8f), 0.1f, 40, true), 1f, 1f, 0.8f);

            // stacked robe ribs around the upper body
            for (int i = 0; i < 5; i++) {
                // Rib heights run from 1.25 to 2.33, and the rings widen from 0.95×0.72 to
                // 1.19×0.88, making a flared stack.
                Ellipse(Line("rib", new Color(1f, 0.25f, 0.18f, 0.75f), 0.08f, 40, true), 1.25f + i * 0.27f, 0.95f + i * 0.06f, 0.72f + i * 0.04f);
            }
            // spine
            Fx.Bone(model, new Vector3(0f, 1f, -0.8f), new Vector3(0f, 2.6f, -0.76f), 0.13f, robeDark);
            // shoulders carry large crimson pauldrons over the upper arms
            for (int side = -1; side <= 1; side += 2) {
                Fx.Part(model, PrimitiveType.Sphere, new Vector3(side * 0.55f, 2.4f, 0.50f), new Vector3(0.9f, 0.5f, 0.35f), new Vector3(0f, side * 18f, 0f), robe);
                Fx.Part(model, PrimitiveType.Sphere, new Vector3(side * 1.30f, 2.55f, 0f), new Vector3(1.0f, 0.5f, 0.9f), new Vector3(0f, 0f, side * -14f), robe);
                Fx.Part(model, PrimitiveType.Sphere, new Vector3(side * 1.45f, 2.33f, 0f), new Vector3(0.85f, 0.35f, 0.8f), new Vector3(0f, 0f, side * -20f), robeDark);
                // emitPoints collects model-local spots for Update's idle embers: the two
                // shoulders here, plus the crest and the shield's top edge below.
                emitPoints.Add(new Vector3(side * 1.4f, 2.8f, 0f));
            }
            // head: neck, visor, crest and side plates
            Fx.Part(model, PrimitiveType.Cylinder, new Vector3(0f, 2.75f, -0.05f), new Vector3(0.45f, 0.15f, 0.45f), Vector3.zero, robeDark);
            Fx.Part(model, PrimitiveType.Sphere, new Vector3(0f, 3.25f, 0f), new Vector3(0.8f, 0.85f, 0.8f), Vector3.zero, robe);
            Fx.Part(model, PrimitiveType.Cube, new Vector3(0f, 3.18f, 0.36f), new Vector3(0.55f, 0.5f, 0.1f), Vector3.zero, robeDark);
            Fx.Part(model, PrimitiveType.Cube, new Vector3(0f, 3.27f, 0.42f), new Vector3(0.42f, 0.045f, 0.03f), Vector3.zero, bone);
            Fx.Part(model, PrimitiveType.Cube, new Vector3(0f, 3.78f, -0.05f), new Vector3(0.07f, 0.42f, 0.85f), new Vector3(-10f, 0f, 0f), robeDark);
            for (int side = -1; side <= 1; side += 2) {
                Fx.Part(model, PrimitiveType.Cube, new Vector3(side * 0.38f, 3.05f, 0.15f), new Vector3(0.08f, 0.45f, 0.45f), new Vector3(0f, side * 12f, 0f), robeDark);
            }
            emitPoints.Add(new Vector3(0f, 3.9f, -0.1f));

            // right arm: upper arm down to the hand, forearm reaching forward
            var uArm = new Vector3(1.3f, 2.45f, 0.05f);
            var hand = new Vector3(1.7f, 1.7f, 0.3f);
            var reach = new Vector3(1.35f, 1.15f, 0.75f);
            Fx.Bone(model, uArm, hand, 0.34f, robe);
            Fx.Bone(model, hand, reach, 0.28f, robe);
            Fx.Part(model, PrimitiveType.Sphere, hand, Vector3.one * 0.38f, Vector3.zero, robeDark);
            Fx.Part(model, PrimitiveType.Sphere, reach, Vector3.one * 0.4f, Vector3.zero, robe);

            // left arm holds the shield
            var luArm = new Vector3(-1.3f, 2.45f, 0.05f);
            var lHand = new Vector3(-1.65f, 1.75f, 0.55f);
            var lReach = new Vector3(-1.05f, 1.65f, 1.15f);
            Fx.Bone(model, luArm, lHand, 0.34f, robe);
            Fx.Bone(model, lHand, lReach, 0.28f, robe);
            Fx.Part(model, PrimitiveType.Sphere, lHand, Vector3.one * 0.38f, Vector3.zero, robeDark);
            Fx.Part(model, PrimitiveType.Sphere, lReach, Vector3.one * 0.36f, Vector3.zero, robe);

            // mirror shield in the left hand: a thin crimson ring with a
            // translucent mirror-steel disk inside
            shield = new GameObject("shield").transform;
            shield.SetParent(model, false);
            shield.localPosition = new Vector3(-0.95f, 1.75f, 1.35f);
            shield.localRotation = Quaternion.Euler(0f, 15f, 0f);
            // Both disks are cylinders turned 90 degrees about x, so their flat faces point along
            // the shield's local z; the crimson back ring is 0.15 wider and sits behind the
            // mirror.
            Fx.Part(shield, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.04f), new Vector3(1.85f, 0.03f, 1.85f), new Vector3(90f, 0f, 0f), robeDark);
            Fx.Part(shield, PrimitiveType.Cylinder, Vector3.zero, new Vector3(1.7f, 0.035f, 1.7f), new Vector3(90f, 0f, 0f), mirror);
            Fx.Part(shield, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.04f), new Vector3(0.22f, 0.22f, 0.08f), Vector3.zero, guard); // boss
            // The rim is made by hand instead of through Line, so it is appended to lines,
            // lineColors and lineWidths directly to keep the three lists index-aligned.
            var rim = Fx.NewLine(shield, "rim");
            rim.useWorldSpace = false;
            rim.sharedMaterial = Fx.SoftLine;
            rim.loop = true;
            rim.positionCount = 40;
            for (int i = 0; i < 40; i++) {
                float rim2 = i * Mathf.PI * 2f / 40f;
                rim.SetPosition(i, new Vector3(Mathf.Cos(rim2) * 0.88f, Mathf.Sin(rim2) * 0.88f, 0.03f));
            }
            lines.Add(rim);
            lineColors.Add(new Color(1f, 0.3f, 0.2f, 0.9f));
            lineWidths.Add(0.09f);
            // a thin glint drifting across the mirror face while formed
            glint = Fx.Part(shield, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.05f), new Vector3(0.2f, 0.06f, 0.01f), new Vector3(0f, 0f, 35f), Mat(new Color(1f, 1f, 1f, 0.85f))).transform;
            emitPoints.Add(new Vector3(-0.95f, 2.6f, 1.35f));
        }

        /// <summary>
        /// Fills every point of an already-sized line with an ellipse of radii rx and rz at height
        /// y; Sin drives x and Cos drives z, so point 0 lies on +z.
        /// </summary>
        private static void Ellipse(LineRenderer lr, float y, float rx, float rz) {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++) {
                float a = i * Mathf.PI * 2f / n;
                lr.SetPosition(i, new Vector3(Mathf.Sin(a) * rx, y, Mathf.Cos(a) * rz));
            }
        }

        private void OnBlock(uint attackerId, EventReference sound) {
            flash = 1f;
            // Falls back to a point 1.6 above the pawn when the shield is gone.
            var origin = shield != null ? shield.position : pawn.transform.position + Vector3.up * 1.6f;
            // An attacker id of 0, or one not among the client's spawned objects, still gives the
            // flash and sparks but no reflected bolt or sound.
            if (attackerId != 0u && NetworkClient.spawned.TryGetValue(attackerId, out var netId) && netId != null) {
                var npc = netId.GetComponent<NpcBehaviour>();
                Vector3 target = npc != null ? npc.CenterPosition : netId.transform.position + Vector3.up * 1f;
                new GameObject("MOD_ItachiReflect").AddComponent<ItachiBoltFx>().Init(origin, target);
                Fx.PlaySound(sound, target);
            }
            if (embers != null) {
            for (int i = 0; i < 18; i++) {
                Fx.Emit(embers, origin + Random.insideUnitSphere * 0.4f,
                    Random.insideUnitSphere * 3f, Random.Range(0.05f, 0.12f), Random.Range(0.3f, 0.6f), Random.value < 0.5f ? Fx.ItachiRed : new Color(1f, 0.85f, 0.75f, 1f));
            }
            }
        }

        private void Finish() {
            if (endAt >= 0f) {
                return;
            }
            // Recording endAt makes later calls return early and starts the FadeTime countdown in
            // Update.
            endAt = t;
            if (embers != null && model != null) {
                for (int i = 0; i < 60; i++) {
                    // Sixty embers come from a model-local box roughly the figure's size,
                    // converted to world space through the current model transform.
                    var local = new Vector3(Random.Range(-1.4f, 1.4f), Random.Range(0.3f, 3.6f), Random.Range(-0.8f, 1.2f));
                    Fx.Emit(embers, model.TransformPoint(local), Random.insideUnitSphere * 1.5f + Vector3.up, Random.Range(0.08f, 0.2f), Random.Range(0.5f, 1.1f), new Color(1f, 0.25f, 0.12f, 0.7f));
                }
            }
        }

        private void Follow(float dt) {
            transform.position = pawn.transform.position;
            var aim = pawn.AimDirection;
            aim.y = 0f;
            // A near-vertical aim, with horizontal length under 0.1, falls back to the pawn's
            // flattened forward.
            if (aim.sqrMagnitude < 0.01f) {
                aim = pawn.transform.forward.Flat();
            }
            float target = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            // A dt of 0 snaps the yaw; otherwise yaw turns at most 260 degrees per second, so a
            // 90-degree turn takes about 0.35 s.
            yaw = dt <= 0f ? target : Mathf.MoveTowardsAngle(yaw, target, 260f * dt);
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        private void Update() {
            float dt = Time.deltaTime;
            t += dt;
            if (pawn == null) {
                Destroy(gameObject);
                return;
            }
            // Timing out or the pawn's death starts the fade through Finish, and the instance is
            // destroyed FadeTime (0.8 s) after endAt.
            if (endAt < 0f && (t >= duration || pawn.IsDead)) {
                Finish();
            }
            if (endAt >= 0f && t >= endAt + FadeTime) {
                Destroy(gameObject);
                return;
            }
            Follow(dt);

            float ease = Fx.ItachiEase(t / FormTime);
            float fade = endAt >= 0f ? 1f - Mathf.Clamp01((t - endAt) / FadeTime) : 1f;
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            // The local player in first person sees the figure at 40% alpha.
            float alpha = ease * fade * (firstPerson ? 0.4f : 1f);
            // flash drops by 3 per second, so a block flash of 1 is gone in about 0.33 s.
            flash = Mathf.MoveTowards(flash, 0f, dt * 3f);

            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f) * size;
            // Model scale follows the pawn's vertical scale, clamped to 0.2..3, times size. While
            // forming, grow is 0.65 + 0.35·ease; while fading it rises from 1 to 1.15, so the
            // figure swells as it vanishes. A 1.2% breathing wobble is applied on top.
            float grow = endAt >= 0f ? 1f + 0.15f * (1f - fade) : 0.65f + 0.35f * ease;
            model.localScale = Vector3.one * s * grow * (1f + 0.012f * Mathf.Sin(t * 2f));

            for (int i = 0; i < mats.Count; i++) {
                var c = baseColors[i];
                // the mirror surface brightens with a block flash and stays luminous
                float gain = mats[i] == mirror ? 1f + flash * 0.5f : 1f + flash * 0.25f;
                // Alpha multiplies each base alpha and the result is clamped; for example, the
                // robe's 0.34 at full alpha with flash 1 becomes 0.34 × 1.25 = 0.425.
                c.a = Mathf.Clamp01(c.a * alpha * gain);
                if (mats[i] == mirror && flash > 0f) {
                    c = Color.Lerp(c, new Color(1f, 1f, 1f, c.a), flash * 0.6f);
                }
                Fx.SetColor(mats[i], c);
            }
            for (int i = 0; i < lines.Count; i++) {
                Fx.SetLine(lines[i], lineColors[i], alpha * (1f + flash * 0.3f), lineWidths[i] * s);
            }
            // tongue lengths breathe
            for (int i = 0; i < tongues.Count; i++) {
                if (tongues[i] == null) {
                    continue;
                }
                // The length factor is about 0.8..1.05 from the noise plus ±0.08 from the sine; x
                // and z are rewritten to their built values each time.
                float len = 0.8f + 0.25f * Mathf.PerlinNoise(tonguePhase[i], t * 3f) + 0.08f * Mathf.Sin(t * 9f + tonguePhase[i]);
                tongues[i].localScale = new Vector3(0.28f, 1.2f * len, 0.18f);
            }
            // glint tracks across the mirror face
            if (glint != null) {
                glint.localPosition = new Vector3(Mathf.Sin(t * 0.9f) * 0.55f, Mathf.Cos(t * 0.7f) * 0.4f, 0.05f);
            }

            // Two embers per frame while not ending, from a random emit point jittered by up to
            // 0.3, sized by model scale and faded with alpha.
            if (embers != null && endAt < 0f && emitPoints.Count > 0 && model != null) {
                for (int i = 0; i < 2; i++) {
                    var local = emitPoints[Random.Range(0, emitPoints.Count)] + Random.insideUnitSphere * 0.3f;
                    Fx.Emit(embers, model.TransformPoint(local), Vector3.up * Random.Range(0.6f, 1.6f) + Random.insideUnitSphere * 0.3f,
                        Random.Range(0.06f, 0.16f) * s, Random.Range(0.4f, 0.9f), new Color(1f, Random.Range(0.15f, 0.4f), 0.08f, 0.6f * alpha));
                }
            }
            if (glow != null) {
                // Light intensity uses ease and fade but not the first-person dimming.
                glow.intensity = (2.4f + flash * 3f) * ease * fade;
            }
        }

        private void OnDestroy() {
            // Clears the entry only if it still refers to this instance, so a replacement started
            // by Begin keeps its entry.
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx == this) {
                Active.Remove(pawn);
            }
            // Destroys every material made through Mat, since each was created for this instance.
            foreach (var m in mats) {
                if (m != null) {
                    Destroy(m);
                }
            }
        }
    }
}
