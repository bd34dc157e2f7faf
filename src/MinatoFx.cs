/*
 * Client-side visuals for a teleport-and-projectile ability set: a sigil floating over a tagged
 * target, an orb held in the casting hand, a projectile that flies and then bursts, and a streak
 * joining two teleport endpoints. Each effect is a MonoBehaviour on its own root GameObject that
 * builds its child geometry once in Init and then animates from a per-instance clock t advanced
 * every frame. The mark and the held orb keep static dictionaries keyed by caster id or pawn, so a
 * new Begin replaces an existing effect instead of stacking. Their entries are removed by Clear or
 * End, by self-expiry, and in OnDestroy, and only while the entry still points at that instance.
 * Materials made at runtime are destroyed in OnDestroy, and RasenganFx and YellowFlashFx destroy
 * themselves when their timers run out.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The sigil over a marked target's head for Flying Thunder God. Client-only and kept in memory,
    // one per caster. It goes away at round start and end, when the target dies, is extracted or
    // disappears, or when its time runs out.
    internal class MinatoMarkFx : MonoBehaviour
    {
        /// <summary>
        /// Registry shared by every mark on this client, one entry per caster id; Begin overwrites
        /// the entry and Clear, ClearAll and self-expiry remove it.
        /// </summary>
        private static readonly Dictionary<uint, MinatoMarkFx> Active = new Dictionary<uint, MinatoMarkFx>();
        /// <summary>
        /// Set on the first Begin so the round event handlers are added only once, however many
        /// marks are made.
        /// </summary>
        private static bool hooked;

        private uint casterId;      // whose mark this is; only one per caster can be on screen
        private uint targetId;
        private NetworkIdentity target;
        private NpcBehaviour npc;
        private Pawn pawn;
        /// <summary>
        /// Time.time at which the mark expires; Init sets it at least one second ahead.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since creation; drives the fade-in, the spin and the flicker timing.
        /// </summary>
        private float t;
        private float pulse;        // spikes each time the same caster tags them again, then settles back to 0
        /// <summary>
        /// Time.time after which Place re-reads topY, limiting the bounds query to four times a
        /// second.
        /// </summary>
        private float nextBounds;
        private float topY;         // local y of their head top; re-read every quarter second

        private Transform face;     // billboards to whatever camera is looking at it
        private Transform spinA, spinB;
        /// <summary>
        /// Made per instance in Init, recolored every frame for the flicker, and destroyed in
        /// OnDestroy.
        /// </summary>
        private Material bright, gold, soft;

        public static void Begin(uint casterId, uint targetId, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += ClearAll;
                RoundEvents.Ended += ClearAll;
            }
            // Runs before the target lookup, so a caster whose new target can't be found ends up
            // with no mark at all, not the old one.
            Clear(casterId);

            // Only objects this client has spawned can be marked; otherwise nothing is created and
            // no error is logged.
            if (!NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity id) || id == null) return;

            var go = new GameObject("MOD_MinatoMark");
            var fx = go.AddComponent<MinatoMarkFx>();
            // If Init throws partway, the half-built object is destroyed and the caster is not
            // registered.
            try
            {
                fx.Init(casterId, targetId, id, seconds);
                Active[casterId] = fx;
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Flying Thunder God: couldn't draw your mark: " + e.Message);
                Destroy(go);
            }
        }

        public static void Clear(uint casterId)
        {
            if (!Active.TryGetValue(casterId, out MinatoMarkFx fx)) return;
            Active.Remove(casterId);
            // Unity's null check is also true for a component that was already destroyed, and
            // those are skipped.
            if (fx != null) Destroy(fx.gameObject);
        }

        // Re-tagging a target you already marked refreshes the same mark with a little flare.
        public static void Pulse(uint casterId)
        {
            // Restarts the flare; LateUpdate eases pulse back to 0 at 2.5 per second, so a full
            // flare lasts 0.4 s and peaks at 1.6 times the normal size.
            if (Active.TryGetValue(casterId, out MinatoMarkFx fx) && fx != null) fx.pulse = 1f;
        }

        private static void ClearAll()
        {
            // Destroy is deferred to the end of the frame, so OnDestroy's removal runs after this
            // loop and after Clear, and the dictionary is not changed while it is enumerated.
            foreach (var fx in Active.Values) if (fx != null) Destroy(fx.gameObject);
            Active.Clear();
        }

        private void Init(uint casterId, uint targetId, NetworkIdentity id, float seconds)
        {
            this.casterId = casterId;
            this.targetId = targetId;
            target = id;
            npc = id.GetComponent<NpcBehaviour>();
            pawn = id.GetComponent<Pawn>();
            // A zero or negative duration still gives a one-second mark; 12 gives 12.
            until = Time.time + Mathf.Max(1f, seconds);
            // Starting at 1 makes every new mark appear with the same flare as a re-tag.
            pulse = 1f;

            bright = MinatoOverlay.Make(new Color(1f, 0.98f, 0.82f, 1f));
            gold = MinatoOverlay.Make(new Color(1f, 0.84f, 0.25f, 0.90f));
            soft = MinatoOverlay.Make(new Color(1f, 0.90f, 0.50f, 0.55f));

            // Everything below lives under one transform that's billboarded to the camera, so the sigil
            // reads the same way from any angle instead of sitting flat on the floor.
            face = new GameObject("face").transform;
            // Passing false keeps face at local zero, the root's origin, so the sigil is centered
            // on the point Place sets.
            face.SetParent(transform, false);

            // bright core
            MinatoOverlay.Part(face, PrimitiveType.Sphere,
                Vector3.zero, Vector3.one * 0.14f, Vector3.zero, bright);

            // inner four-pointed star, with a short bar between each pair of points
            spinA = new GameObject("star").transform;
            spinA.SetParent(face, false);
            // Four long arms at 0, 90, 180 and 270 degrees, centered 0.26 out and turned to point
            // outward, plus four short bars offset by 45 degrees at 0.17 out.
            for (int i = 0; i < 4; i++)
            {
                float a = i * 90f;
                // Rotating up about Z keeps each direction in face's XY plane; for i = 1, a = 90
                // turns (0, 1, 0) into (-1, 0, 0).
                Vector3 dir = Quaternion.Euler(0f, 0f, a) * Vector3.up;
                MinatoOverlay.Part(spinA, PrimitiveType.Cube,
                    dir * 0.26f, new Vector3(0.05f, 0.22f, 0.01f), new Vector3(0f, 0f, a), gold);

                Vector3 dir2 = Quaternion.Euler(0f, 0f, a + 45f) * Vector3.up;
                MinatoOverlay.Part(spinA, PrimitiveType.Cube,
                    dir2 * 0.17f, new Vector3(0.035f, 0.08f, 0.01f), new Vector3(0f, 0f, a + 45f), gold);
            }

            // outer ring of tiny dots, spinning the other way from the star
            spinB = new GameObject("ring").transform;
            spinB.SetParent(face, false);
            // Fourteen dots about 25.7 degrees apart at radius 0.46, just outside the tips of the
            // star arms at 0.26 + 0.11 = 0.37.
            for (int i = 0; i < 14; i++)
            {
                float a = i * (360f / 14f);
                Vector3 dir = Quaternion.Euler(0f, 0f, a) * Vector3.up;
                MinatoOverlay.Part(spinB, PrimitiveType.Cube,
                    dir * 0.46f, new Vector3(0.05f, 0.05f, 0.01f), new Vector3(0f, 0f, a + 45f), soft);
            }

            // Placing once here puts the first rendered frame over the head instead of at the
            // world origin.
            Place();
            // Players are named by PlayerName and every other target by its object name.
            Plugin.Log.LogInfo("Flying Thunder God: your mark is on " + (pawn != null ? pawn.PlayerName : id.name) + ".");
        }

        /// <summary>
        /// The NPC state is checked before the pawn state, so if both components are present only
        /// the NPC's death counts; a target with neither stays alive while it is active.
        /// </summary>
        private bool TargetAlive()
        {
            if (target == null || !target.gameObject.activeInHierarchy) return false;
            if (npc != null) return !npc.IsKilled;
            if (pawn != null) return !pawn.IsDead && !pawn.IsExtracted;
            return true;
        }

        private void Place()
        {
            if (target == null) return;

            if (Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.25f;
                // For NPCs this is the top of their bounds relative to their pivot; other targets
                // use 1.9 times their vertical scale clamped to 0.2 to 3, so scale 1 gives 1.9 and
                // scale 5 gives 5.7.
                if (npc != null)
                    topY = Transmute.BoundsOf(npc.gameObject).max.y - target.transform.position.y;
                else
                    topY = 1.9f * Mathf.Clamp(target.transform.lossyScale.y, 0.2f, 3f);
            }

            // The sigil floats 0.45 units above the head top.
            transform.position = target.transform.position + Vector3.up * (topY + 0.45f);
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the sigil follows positions the target set
        /// earlier in the same frame.
        /// </summary>
        private void LateUpdate()
        {
            t += Time.deltaTime;

            // Expiry is checked before anything else, so a dead or expired mark is never drawn
            // another frame.
            if (!TargetAlive() || Time.time >= until)
            {
                // The entry is removed only if it is still this instance, so a newer mark that
                // replaced it stays registered.
                if (Active.TryGetValue(casterId, out MinatoMarkFx cur) && cur == this) Active.Remove(casterId);
                Destroy(gameObject);
                return;
            }

            Place();

            // Keep the sigil facing whoever's looking at it.
            var cam = Camera.main;
            // Used when there is no main camera; it gives a scale of 8 × 0.045 = 0.36.
            float camDist = 8f;
            if (cam != null)
            {
                Vector3 toCam = cam.transform.position - transform.position;
                camDist = toCam.magnitude;
                // Skipped when the camera sits on the sigil, which avoids dividing by nearly zero;
                // forward points away from the camera, so the XY-plane parts face it.
                if (camDist > 0.01f)
                    face.rotation = Quaternion.LookRotation(-toCam / camDist, cam.transform.up);
            }

            // Settles back after a re-tag flare.
            pulse = Mathf.MoveTowards(pulse, 0f, Time.deltaTime * 2.5f);

            // Screen-stable size so the sigil stays readable near or far.
            float scale = Mathf.Clamp(camDist * 0.045f, 0.35f, 3f) * (1f + 0.6f * pulse) *
                          Mathf.Clamp01(t / 0.25f);
            // Size grows with camera distance and is clamped: at 20 units it is 0.9, and at 5
            // units 0.225 is raised to 0.35; a full pulse multiplies that by 1.6, and over the
            // first 0.25 s it scales up from 0.
            face.localScale = Vector3.one * scale;

            // The star turns at 70 degrees per second one way and the ring at 40 the other.
            if (spinA != null) spinA.localRotation = Quaternion.Euler(0f, 0f, -t * 70f);
            if (spinB != null) spinB.localRotation = Quaternion.Euler(0f, 0f, t * 40f);

            // Flickers close to the end instead of just blinking off.
            float left = until - Time.time;
            // In the last 10 s the blink rate rises from 6 to 18 radians per second (at 5 s left
            // it is 12); the sine above -0.3 shows full strength, below it 0.25, so the sigil is
            // visible most of the time.
            float flicker = left < 10f
                ? (Mathf.Sin(t * Mathf.Lerp(18f, 6f, left / 10f)) > -0.3f ? 1f : 0.25f)
                : 1f;
            // A slow breathing between 0.7 and 1.0 times on top of any blink.
            flicker *= 0.85f + 0.15f * Mathf.Sin(t * 3f);
            Fx.SetColor(gold, new Color(1f, 0.84f, 0.25f, 0.90f * flicker));
            Fx.SetColor(soft, new Color(1f, 0.90f, 0.50f, 0.55f * flicker));
            // The core gets extra alpha from the pulse, clamped to 1.
            Fx.SetColor(bright, new Color(1f, 0.98f, 0.82f, Mathf.Clamp01(flicker + 0.4f * pulse)));
        }

        /// <summary>
        /// Runs whenever the object dies, whether by Clear, ClearAll or expiry; materials made at
        /// runtime are not freed with the GameObject, so they are destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            if (Active.TryGetValue(casterId, out MinatoMarkFx cur) && cur == this) Active.Remove(casterId);
            if (bright != null) Destroy(bright);
            if (gold != null) Destroy(gold);
            if (soft != null) Destroy(soft);
        }
    }

    // Chakra orb held in the casting hand while Flying Thunder God charges. It follows the hand once a frame
    // without being parented under the pawn, so this GameObject lives at scene root and only follows the
    // pawn's position. It ends when End() is called, when the pawn dies or is gone, or after MaxLife at most.
    internal class MinatoHeldOrbFx : MonoBehaviour
    {
        /// <summary>
        /// One orb per pawn reference; Begin replaces it and End removes it.
        /// </summary>
        private static readonly Dictionary<Pawn, MinatoHeldOrbFx> Active = new Dictionary<Pawn, MinatoHeldOrbFx>();
        /// <summary>
        /// Hard limit in seconds; the orb fades over its last 0.4 s.
        /// </summary>
        private const float MaxLife = 2.5f;

        // Replaces any existing orb for the same pawn rather than stacking a second one.
        public static void Begin(Pawn pawn, float lighten)
        {
            // Nothing is created when the pawn is null or Fx.LineMaterial is null.
            if (pawn == null || Fx.LineMaterial == null) return;
            End(pawn);
            var go = new GameObject("MOD_MinatoHeldOrb");
            var fx = go.AddComponent<MinatoHeldOrbFx>();
            fx.Init(pawn, lighten);
            Active[pawn] = fx;
        }

        public static void End(Pawn pawn)
        {
            // Calling End for a pawn with no orb does nothing.
            if (pawn == null || !Active.TryGetValue(pawn, out MinatoHeldOrbFx fx)) return;
            Active.Remove(pawn);
            if (fx != null) Destroy(fx.gameObject);
        }

        /// <summary>
        /// rings and axes are index-parallel: axes[i] is the spin axis of rings[i].
        /// </summary>
        private readonly List<Transform> rings = new List<Transform>();
        private readonly List<Vector3> axes = new List<Vector3>();
        private readonly List<Material> materials = new List<Material>();
        private Pawn pawn;
        private float t;
        private Color blue;
        private Transform orb;
        private Transform shell;
        private Light glow;
        private ParticleSystem sparks;
        /// <summary>
        /// The orb's position in the previous frame, used to spread sparks along the path it moved.
        /// </summary>
        private Vector3 last;

        private void Init(Pawn pawn, float lighten)
        {
            this.pawn = pawn;
            // lighten washes the orb's color toward white.
            blue = Color.Lerp(Fx.ChakraBlue, Color.white, Mathf.Clamp01(lighten));

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);

            var core = Fx.Tinted(Color.Lerp(Fx.ChakraCore, Color.white, 0.5f));
            materials.Add(core);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.26f, Vector3.zero, core);

            var shellMat = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.45f));
            materials.Add(shellMat);
            // The shell's transform is kept so LateUpdate can make it throb.
            shell = Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f, Vector3.zero, shellMat).transform;

            // Three rings of 24 points at radius 0.38 in the local XZ plane, each given its own
            // random axis so they tumble differently.
            for (int i = 0; i < 3; i++)
            {
                var ring = new GameObject("ring");
                ring.transform.SetParent(orb, false);
                var lr = ring.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.loop = true;
                lr.positionCount = 24;
                lr.sharedMaterial = Fx.SoftLine;
                lr.widthMultiplier = 0.06f;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                lr.startColor = new Color(0.92f, 0.98f, 1f, 0.9f);
                lr.endColor = lr.startColor;
                for (int p = 0; p < 24; p++)
                {
                    // For p = 6, a = π/2, which puts the point at (0, 0, 0.38).
                    float a = p / 24f * Mathf.PI * 2f;
                    lr.SetPosition(p, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.38f);
                }
                rings.Add(ring.transform);
                axes.Add(Random.onUnitSphere);
            }

            // The light starts at 6 and LateUpdate overwrites its intensity every frame.
            glow = Fx.AddLight(gameObject, Color.Lerp(new Color(0.4f, 0.7f, 1f), Color.white, 0.4f), 6f);
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.3f);
            // Starting at the hand with last set equal gives the first frame's spark trail zero
            // length.
            transform.position = Hand();
            last = transform.position;
        }

        private Vector3 Hand()
        {
            if (pawn == null) return transform.position;
            // The orb sits 0.15 units ahead of the hand along the pawn's facing; with no pawn it
            // stays where it is.
            return Bones.Hand(pawn, false) + Bones.Facing(pawn) * 0.15f;
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;

            // A destroyed pawn compares equal to null, so this covers a despawned pawn as well as
            // a dead one or the time limit.
            if (pawn == null || pawn.IsDead || t >= MaxLife)
            {
                if (pawn != null && Active.TryGetValue(pawn, out MinatoHeldOrbFx cur) && cur == this)
                    Active.Remove(pawn);
                Destroy(gameObject);
                return;
            }

            transform.position = Hand();

            // life ramps from 0 to 1 over the first 0.25 s; fade stays 1 until 2.1 s and falls to
            // 0 at 2.5 s, so at t = 2.3 the orb is half size.
            float life   = Mathf.Clamp01(t / 0.25f);
            float fade   = 1f - Mathf.Clamp01((t - (MaxLife - 0.4f)) / 0.4f);
            orb.localScale = Vector3.one * Mathf.Lerp(0.2f, 1.15f, life) * fade;

            // The shell throbs between 0.53 and 0.67 at 40 radians per second.
            if (shell != null)
                shell.localScale = Vector3.one * (0.6f + 0.07f * Mathf.Sin(t * 40f));

            // Rings spin at 600, 800 and 1000 degrees per second about their own axes.
            for (int i = 0; i < rings.Count; i++)
                rings[i].localRotation = Quaternion.AngleAxis(t * (600f + 200f * i), axes[i]);

            if (glow != null) glow.intensity = 5f * life * fade;

            Vector3 now = transform.position;
            // A move of more than 0.1 units since last frame (squared 0.01) emits 4 sparks;
            // otherwise 1.
            int burst = (now - last).sqrMagnitude > 0.01f ? 4 : 1;
            for (int i = 0; i < burst; i++)
            {
                // Each spark starts at a random point on the segment moved this frame, jittered
                // within 0.15 units.
                Vector3 at = Vector3.Lerp(last, now, Random.value) + Random.insideUnitSphere * 0.15f;
                Fx.Emit(sparks, at, Random.insideUnitSphere * 0.5f, Random.Range(0.06f, 0.16f),
                    Random.Range(0.2f, 0.35f), Random.value < 0.5f ? blue : Color.white);
            }
            last = now;
        }

        private void OnDestroy()
        {
            if (pawn != null && Active.TryGetValue(pawn, out MinatoHeldOrbFx cur) && cur == this)
                Active.Remove(pawn);
            // Every material this orb made is freed, since none is destroyed with the GameObject.
            foreach (var m in materials) if (m != null) Destroy(m);
        }
    }

    // The Rasengan projectile: an orb that flies in a straight line to where it lands, then bursts
    // with a growing shell, a shock ring, sparks, a sound and a camera shake.
    internal class RasenganFx : MonoBehaviour
    {
        private readonly List<Transform> rings = new List<Transform>();
        private readonly List<Vector3> ringAxes = new List<Vector3>();
        /// <summary>
        /// Each material made here, including the burst shell's, is freed in OnDestroy.
        /// </summary>
        private readonly List<Material> materials = new List<Material>();
        private Color blue = Fx.ChakraBlue;
        private Vector3 from;
        private Vector3 to;
        /// <summary>
        /// Flight time in seconds; with 0, t / travel is infinite on the first frame, Clamp01 makes
        /// it 1, and the orb bursts at once.
        /// </summary>
        private float travel;
        private float radius;
        private float t;
        /// <summary>
        /// Negative while in flight; Burst sets it to t, which switches Update to the burst phase.
        /// </summary>
        private float burstAt = -1f;
        private FMODUnity.EventReference impact;
        private Transform orb;
        private Transform shell;
        private Material shellMaterial;
        private Light glow;
        private ParticleSystem particles;
        private GameObject burstShell;
        private Material burstMaterial;
        private LineRenderer shock;

        /// <summary>
        /// Must run before the first Update, since Update reads from, to and travel.
        /// </summary>
        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact, float lighten = 0f)
        {
            // lighten washes the orb toward white.
            float light = Mathf.Clamp01(lighten);
            blue = Color.Lerp(Fx.ChakraBlue, Color.white, light);
            this.from = from;
            this.to = to;
            this.travel = travel;
            // Blast radius is kept between 0.5 and 8, so 12 becomes 8.
            this.radius = Mathf.Clamp(radius, 0.5f, 8f);
            this.impact = impact;
            transform.position = from;

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);

            // Core, shell and three spinning rings.
            var coreMat = Fx.Tinted(Color.Lerp(Fx.ChakraCore, Color.white, light));
            materials.Add(coreMat);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.24f, Vector3.zero, coreMat);
            shellMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.45f));
            materials.Add(shellMaterial);
            shell = Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, shellMaterial).transform;
            for (int i = 0; i < 3; i++)
            {
                var ring = new GameObject("ring");
                ring.transform.SetParent(orb, false);
                var lr = ring.AddComponent<LineRenderer>();
                lr.useWorldSpace = false;
                lr.loop = true;
                lr.positionCount = 24;
                lr.sharedMaterial = Fx.SoftLine;
                lr.widthMultiplier = 0.06f;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.receiveShadows = false;
                // Ring color runs from pale blue at lighten 0 to white at 1.
                lr.startColor = Color.Lerp(new Color(0.75f, 0.92f, 1f, 0.9f), new Color(1f, 1f, 1f, 0.9f), light);
                lr.endColor = lr.startColor;
                for (int p = 0; p < 24; p++)
                {
                    float a = p / 24f * Mathf.PI * 2f;
                    lr.SetPosition(p, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.34f);
                }
                rings.Add(ring.transform);
                ringAxes.Add(Random.onUnitSphere);
            }

            glow = Fx.AddLight(gameObject, Color.Lerp(new Color(0.4f, 0.7f, 1f), Color.white, light), 6f);
            glow.intensity = 4f;
            particles = Fx.NewParticles(transform, "particles", 400, 0.4f);
        }

        private void Update()
        {
            t += Time.deltaTime;

            if (burstAt < 0f)
            {
                // Still in flight, no colliders - a straight lerp to the landing spot.
                float flight = Mathf.Clamp01(t / travel);
                // The previous position lets the three particles below spread along this frame's
                // motion.
                Vector3 prev = transform.position;
                transform.position = Vector3.Lerp(from, to, flight);
                for (int i = 0; i < rings.Count; i++)
                    rings[i].localRotation = Quaternion.AngleAxis(t * (540f + 180f * i), ringAxes[i]);
                if (shell != null) shell.localScale = Vector3.one * (0.55f + 0.06f * Mathf.Sin(t * 40f));

                for (int i = 0; i < 3; i++)
                {
                    Vector3 at = Vector3.Lerp(prev, transform.position, Random.value) + Random.insideUnitSphere * 0.15f;
                    Fx.Emit(particles, at, Random.insideUnitSphere * 0.4f, Random.Range(0.08f, 0.2f),
                        Random.Range(0.2f, 0.35f), Random.value < 0.5f ? blue : Color.white);
                }

                // Burst runs on the frame flight reaches 1 and the return skips the burst branch,
                // so the burst animation starts next frame.
                if (flight >= 1f) Burst();
                return;
            }

            // Bursting: the orb is hidden, the burst shell grows out to the blast radius and fades.
            float burst = (t - burstAt) / 0.4f;
            if (burst >= 2.5f) { Destroy(gameObject); return; }

            float fade = 1f - Mathf.Clamp01(burst);
            // The shell grows from 0.3 to the blast diameter; radius 3 gives 6 units at burst = 1.
            if (burstShell != null) burstShell.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, radius * 2f, Mathf.Clamp01(burst));
            Fx.SetColor(burstMaterial, new Color(blue.r, blue.g, blue.b, 0.5f * fade));
            if (shock != null)
            {
                // The shock ring spreads to 1.4 times the radius, 4.2 for radius 3, drawn with 48
                // points 0.1 above the landing point.
                float sr = radius * 1.4f * Mathf.Clamp01(burst);
                for (int i = 0; i < 48; i++)
                {
                    float a = i / 48f * Mathf.PI * 2f;
                    shock.SetPosition(i, to + new Vector3(Mathf.Cos(a) * sr, 0.1f, Mathf.Sin(a) * sr));
                }
                // The shock ring's width shrinks from 0.27 to 0.02 as it fades.
                Fx.SetLine(shock, Color.white, fade, 0.25f * fade + 0.02f);
            }
            if (glow != null) glow.intensity = 9f * fade;
        }

        /// <summary>
        /// Runs once, because once burstAt is set Update takes the burst branch.
        /// </summary>
        private void Burst()
        {
            burstAt = t;
            // Snaps to the exact landing point in case the last lerp step fell short.
            transform.position = to;
            // Hiding orb also hides the core, shell and rings under it.
            if (orb != null) orb.gameObject.SetActive(false);

            burstMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.5f));
            materials.Add(burstMaterial);
            burstShell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f,
                Vector3.zero, burstMaterial);

            shock = Fx.NewLine(transform, "shock");
            shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true;
            shock.positionCount = 48;

            // Forty-five sparks thrown outward from the landing point at speeds of 3 to 8.
            for (int i = 0; i < 45; i++)
                Fx.Emit(particles, to, Random.onUnitSphere * Random.Range(3f, 8f), Random.Range(0.06f, 0.14f),
                    Random.Range(0.3f, 0.6f), Random.value < 0.5f ? blue : Color.white);

            Fx.PlaySound(impact, to);
            // The shake range is at least 8 and otherwise 5 times the radius, so radius 4 gives
            // 20.
            Fx.Shake(to, Mathf.Max(8f, radius * 5f), 0.3f);
        }

        private void OnDestroy()
        {
            foreach (var m in materials) if (m != null) Destroy(m);
        }
    }

    // The bright yellow streak a teleport leaves behind, from where the body was to where it ended up,
    // with a flash, a light and a burst of sparks at each end. It fades out over Life, then the
    // GameObject is destroyed a little later.
    internal class YellowFlashFx : MonoBehaviour
    {
        /// <summary>
        /// The streak and flashes animate for the first 0.45 s; the object is destroyed at 1.05 s.
        /// </summary>
        private const float Life = 0.45f;
        private const float HoldTime = 1.05f;
        private Vector3 from;
        private Vector3 to;
        private float t;
        private LineRenderer streak;
        private GameObject flashA;
        private GameObject flashB;
        private Material flashMaterial;
        private Light lightA;
        private Light lightB;

        public void Init(Vector3 from, Vector3 to)
        {
            // Both ends are raised one unit so the streak runs at body height, not along the
            // floor.
            this.from = from + Vector3.up;
            this.to = to + Vector3.up;
            // The root sits at the destination.
            transform.position = this.to;

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            streak.SetPosition(0, this.from);
            streak.SetPosition(1, this.to);

            flashMaterial = Fx.Tinted(new Color(1f, 0.92f, 0.50f, 0.8f));
            // Both flash spheres share one material, so one SetColor in Step fades both.
            flashA = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashA.transform.position = this.from;
            // Part creates each sphere at local zero, and the next line moves it to its world
            // endpoint.
            flashB = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashB.transform.position = this.to;

            var holderA = new GameObject("lightA");
            holderA.transform.SetParent(transform, false);
            holderA.transform.position = this.from;
            lightA = Fx.AddLight(holderA, Fx.RaijinYellow, 8f);

            var holderB = new GameObject("lightB");
            holderB.transform.SetParent(transform, false);
            holderB.transform.position = this.to;
            lightB = Fx.AddLight(holderB, Fx.RaijinYellow, 8f);

            // One burst of sparks at each end.
            var sparks = Fx.NewParticles(transform, "sparks", 120, 0.5f);
            // Thirty sparks at each end, yellow where the body left and white where it arrived.
            for (int i = 0; i < 30; i++)
            {
                Fx.Emit(sparks, this.from, Random.onUnitSphere * Random.Range(2f, 6f),
                    Random.Range(0.04f, 0.1f), Random.Range(0.3f, 0.6f), Fx.RaijinYellow);
                Fx.Emit(sparks, this.to, Random.onUnitSphere * Random.Range(2f, 6f),
                    Random.Range(0.04f, 0.1f), Random.Range(0.3f, 0.6f), Color.white);
            }

            // Stepping at t = 0 draws the effect at full strength from its first frame.
            Step();
        }

        private void Step()
        {
            // u falls from 1 to 0 over Life; at t = 0.225, u = 0.5, and the streak's width and
            // alpha fall with it.
            float u = 1f - Mathf.Clamp01(t / Life);
            Fx.SetLine(streak, Fx.RaijinYellow, u, 0.7f * u);
            // The flashes grow as they fade, from 0.3 at u = 1 to 1.8 at u = 0; at u = 0.5 the
            // size is 1.05.
            float s = Mathf.Lerp(1.8f, 0.3f, u);
            if (flashA != null) flashA.transform.localScale = Vector3.one * s;
            if (flashB != null) flashB.transform.localScale = Vector3.one * s;
            Fx.SetColor(flashMaterial, new Color(1f, 0.92f, 0.50f, 0.8f * u));
            if (lightA != null) lightA.intensity = 8f * u;
            if (lightB != null) lightB.intensity = 8f * u;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= HoldTime) { Destroy(gameObject); return; }
            // Past Life only the timer runs, until HoldTime destroys the object.
            if (t <= Life) Step();
        }

        private void OnDestroy()
        {
            // flashMaterial is the only material created here, and it is freed with the object.
            if (flashMaterial != null) Destroy(flashMaterial);
        }
    }
}
