/*
 * Drives three client-side effects. TrickRoomClient is a single self-managing component, created
 * through Ensure. Each frame it reads TrickRoom's zones to fade a global colour-adjust volume and
 * to apply or remove a keyed speed boost on the local pawn. Every quarter second it rescans NPCs
 * to slow their animators, and it destroys itself once nothing is active. BirdFx is one per pawn:
 * it swoops over 0.6 s to a grip point above the pawn, then starts the flight for the local player
 * and follows the pawn until its duration ends or the pawn dies. After release it flies off
 * shrinking and destroys itself after 1.6 s. PowerFx supplies blood colours and a splash that
 * forwards to EdwardKitPuff.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using Mirror;
using Mirror.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

namespace JujutsuWand
{
    // ---------------- Trick Room look + client-side lag ----------------
    // Client: tints the view and boosts the local pawn's speed while it stands
    // inside a zone, and slows the animators of enemies caught in one.
    internal class TrickRoomClient : MonoBehaviour
    {
        /// <summary>
        /// The same key goes to SpeedBoost.Apply and SpeedBoost.Remove, so the entry removed is the
        /// one this component added.
        /// </summary>
        private const string BoostKey = "trickroom";
        /// <summary>
        /// Ensure checks this field before creating anything, and OnDestroy clears it only when it
        /// still points at the dying component.
        /// </summary>
        private static TrickRoomClient instance;

        private ParticleSystem swirls;
        private Volume volume;
        private VolumeProfile profile;
        /// <summary>
        /// tint is the current volume weight, from 0 to 1; nextScan is the Time.time at which the
        /// next quarter-second scan may run.
        /// </summary>
        private float tint, nextScan;
        /// <summary>
        /// Records that this component applied the boost, so Remove runs once on leaving and
        /// OnDestroy knows whether to undo it.
        /// </summary>
        private bool boosted;

        /// <summary>
        /// Does nothing while a live instance exists, so it can be called freely each time a zone
        /// appears.
        /// </summary>
        public static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("MOD_TrickRoomClient");
            try
            {
                // Puts the new object on the layer of the camera's post-process volume so the
                // Volume added in Awake is seen by it; any failure is swallowed and the object
                // keeps the default layer.
                CameraManager cam = CameraManager.Instance;
                if (cam != null && cam.postProcessVolume != null)
                    go.layer = cam.postProcessVolume.gameObject.layer;
            }
            catch (Exception) { }
            instance = go.AddComponent<TrickRoomClient>();
            // Survives scene loads; its only end is the Destroy in Update or an outside destroy.
            DontDestroyOnLoad(go);
        }

        private void Awake()
        {
            // Swirls exist only when a line material is available; Update skips all NPC particles
            // when they are null.
            if (Fx.LineMaterial != null) swirls = Fx.NewParticles(transform, "swirls", 600, -0.02f);

            try
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                // Kept out of the scene and never saved, which is why OnDestroy destroys it
                // explicitly.
                profile.hideFlags = HideFlags.HideAndDontSave;
                var ca = profile.Add<UnityEngine.Rendering.Universal.ColorAdjustments>(true);
                ca.colorFilter.Override(new Color(1f, 0.80f, 0.94f));
                ca.saturation.Override(-10f);

                volume = gameObject.AddComponent<Volume>();
                volume.isGlobal = true;
                // Higher-priority volumes blend over lower ones, so this tint lands on top of
                // lower-priority global volumes.
                volume.priority = 400;
                volume.sharedProfile = profile;
                // Starts at zero so the view is unchanged until the local pawn is inside a zone.
                volume.weight = 0f;
            }
            catch (Exception e) { Plugin.Log.LogWarning($"Trick Room: couldn't tint the view: {e.Message}"); }
        }

        private void Update()
        {
            // With no active client the zone list is emptied, AnyActive turns false and the
            // component winds itself down.
            if (!NetworkClient.active) TrickRoom.Zones.Clear();

            bool any = TrickRoom.AnyActive;
            Pawn me = Pawn.LocalInstance;
            // The 1.001 threshold means a multiplier of 1, or one only a float error above it,
            // doesn't count as being inside.
            bool inside = any && me != null && !me.IsDead &&
                          TrickRoom.FriendlyMultiplierAt(me.transform.position) > 1.001f;

            // Moves 2 units per second, so a full fade in or out takes 0.5 s; at 60 fps each frame
            // moves about 0.033.
            tint = Mathf.MoveTowards(tint, inside ? 1f : 0f, Time.deltaTime * 2f);
            if (volume != null) volume.weight = tint;

            // Boost changes and the NPC scan run at most every 0.25 s rather than every frame.
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 0.25f;
                if (inside && !boosted)
                {
                    // The multiplier is sampled once on entry with a 3600 s lifetime; it is only
                    // removed when the pawn leaves, so moving between zones without leaving keeps
                    // the first value.
                    SpeedBoost.Apply(me, BoostKey, TrickRoom.FriendlyMultiplierAt(me.transform.position), 3600f);
                    boosted = true;
                }
                else if (!inside && boosted)
                {
                    // The local pawn may already be gone; boosted is cleared either way so nothing
                    // tries to remove it later.
                    if (me != null) SpeedBoost.Remove(me, BoostKey);
                    boosted = false;
                }
                Scan(any);
                // Ends itself only when no zone is active, no NPC is still slowed and the tint has
                // fully faded; Ensure must be called again to bring it back.
                if (!any && slowed.Count == 0 && tint <= 0f) { Destroy(gameObject); return; }
            }

            // Swirls are drawn only for slowed NPCs within 35 m of the local pawn, compared
            // squared to avoid a square root.
            if (swirls == null || me == null) return;
            foreach (var kv in slowed)
            {
                NpcBehaviour npc = kv.Key;
                if (npc == null) continue;
                Vector3 npos = npc.CenterPosition;
                if ((npos - me.transform.position).sqrMagnitude > 35f * 35f) continue;
                // Each NPC emits on about 35% of frames, so the particle rate grows with frame
                // rate.
                if (UnityEngine.Random.value > 0.35f) continue;
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                // A random point on a flat ring 0.6 to 1.1 out; the tangent is that offset turned
                // 90° about Y, so particles drift around the NPC rather than away from it.
                Vector3 d = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * UnityEngine.Random.Range(0.6f, 1.1f);
                Vector3 tangent = new Vector3(-d.z, 0f, d.x);
                Fx.Emit(swirls, npos + d + Vector3.up * UnityEngine.Random.Range(-0.8f, 0.8f),
                    tangent * 0.6f + Vector3.up * 0.1f,
                    UnityEngine.Random.Range(0.08f, 0.18f), UnityEngine.Random.Range(0.8f, 1.4f),
                    UnityEngine.Random.value < 0.5f ? Fx.TrickViolet : Fx.TrickPink);
            }
        }

        /// <summary>
        /// Rebuilds the slowed set: every live, active, non-friendly NPC whose enemy factor is
        /// below 0.999 is recorded and its animator slowed, and any NPC slowed earlier but not seen
        /// now is restored to 1 and dropped. With any false, seen stays empty, so every slowed NPC
        /// is restored.
        /// </summary>
        private void Scan(bool any)
        {
            HashSet<NpcBehaviour> seen = new HashSet<NpcBehaviour>();
            if (any)
            {
                foreach (NpcBehaviour npc in FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
                {
                    if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy) continue;
                    if (Combat.IsFriendlyNpc(npc)) continue;
                    float f = TrickRoom.EnemyFactorAt(npc.transform.position);
                    if (f >= 0.999f) continue;
                    seen.Add(npc);
                    // Overwritten each scan so an NPC moving into a stronger or weaker zone gets
                    // the new factor.
                    slowed[npc] = f;
                    SetAnim(npc, f);
                }
            }
            // Removals are gathered first because removing from a Dictionary while enumerating its
            // keys throws.
            List<NpcBehaviour> gone = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in slowed.Keys) if (!seen.Contains(npc)) gone.Add(npc);
            foreach (NpcBehaviour npc in gone) { slowed.Remove(npc); SetAnim(npc, 1f); }
        }

        /// <summary>
        /// Maps each NPC to the factor last applied; its keys are exactly the NPCs whose animators
        /// carry a TrickRoom entry.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> slowed = new Dictionary<NpcBehaviour, float>();

        /// <summary>
        /// Clears the keyed animator entry rather than setting 1 when the speed is effectively
        /// normal; exceptions are swallowed so one broken NPC can't stop a scan.
        /// </summary>
        private static void SetAnim(NpcBehaviour npc, float speed)
        {
            try
            {
                if (npc == null || npc.Animator == null) return;
                if (speed >= 0.999f) AnimSpeed.Clear(npc.Animator, "TrickRoom");
                else AnimSpeed.Set(npc.Animator, "TrickRoom", speed);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Undoes everything this component changed: animator slowdowns, the local boost and the
        /// profile it created.
        /// </summary>
        private void OnDestroy()
        {
            foreach (NpcBehaviour npc in slowed.Keys) SetAnim(npc, 1f);
            slowed.Clear();
            if (boosted && Pawn.LocalInstance != null) SpeedBoost.Remove(Pawn.LocalInstance, BoostKey);
            if (profile != null) Object.Destroy(profile);
            if (instance == this) instance = null;
        }
    }

    // ============================== Crow / Bird ==============================

    // The bird swoops in, grabs the pawn and carries them for the flight.
    // Once released it flies up and away, shrinking until it vanishes.
    // One per rider.
    internal class BirdFx : MonoBehaviour
    {
        /// <summary>
        /// For returns a bird only while it hasn't been released, so a caller can Extend the
        /// current flight instead of spawning a second bird.
        /// </summary>
        private static readonly Dictionary<Pawn, BirdFx> Active = new Dictionary<Pawn, BirdFx>();
        public static BirdFx For(Pawn pawn)
        {
            BirdFx f;
            if (pawn != null && Active.TryGetValue(pawn, out f) && f != null && f.releasedAt < 0f) return f;
            return null;
        }

        private Pawn pawn;
        private float duration, speed, climb;
        private bool thirdPerson;
        private EventReference sound;

        /// <summary>
        /// t counts seconds since the first LateUpdate; releasedAt stays -1 until Release stores t
        /// in it.
        /// </summary>
        private float t, releasedAt = -1f;
        private bool grabbed;
        private Transform bird, wingL, wingR, elbowL, elbowR, tail;
        private const float Swoop = 0.6f; // seconds for the swoop down to the pawn
        private Vector3 swoopFrom;
        /// <summary>
        /// The pawn's last position and a smoothed velocity, used to steer, bank and pick a flap
        /// rate.
        /// </summary>
        private Vector3 lastPawnPos, smoothVel;
        private float yaw, bank, pitch, flapPhase;
        private ParticleSystem feathers;
        /// <summary>
        /// Every material made by Mat, destroyed in OnDestroy.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Never shortens the flight: with t 3, duration 5 and more 4, duration becomes 7. The
        /// local player's flight and hold restart with the extra seconds.
        /// </summary>
        public void Extend(float more)
        {
            duration = Mathf.Max(duration, t + more);
            if (pawn != null && pawn.isLocalPlayer)
            {
                CrackFlight.Begin(pawn, more, speed, climb);
                if (thirdPerson) ThirdPersonHold.Hold(pawn, "fly", more);
            }
        }

        /// <summary>
        /// Must run right after the component is added, before the first LateUpdate, which uses the
        /// bird built here. Registering replaces any earlier bird for this pawn in Active.
        /// </summary>
        public void Init(Pawn pawn, float duration, float speed, float climb, bool thirdPerson, EventReference sound)
        {
            this.pawn = pawn;
            this.duration = duration;
            this.speed = speed;
            this.climb = climb;
            this.thirdPerson = thirdPerson;
            this.sound = sound;
            Active[pawn] = this;

            lastPawnPos = pawn.transform.position;
            // Uses the aim direction when it has length, else the pawn's forward, flattened; world
            // forward covers a straight-up or straight-down aim.
            Vector3 fw = DomainHelpers.Flat(pawn.AimDirection.sqrMagnitude > 0.01f ? pawn.AimDirection : pawn.transform.forward);
            if (fw.sqrMagnitude < 0.0001f) fw = Vector3.forward;
            fw.Normalize();
            // Atan2(x, z) gives a yaw where 0 faces +Z: a forward of (1, 0, 0) gives 90°.
            yaw = Mathf.Atan2(fw.x, fw.z) * Mathf.Rad2Deg;

            float s = Scale();
            // From behind the pawn — but not through a ceiling above them, so
            // a crow in a doorway comes in at eye height rather than clipping in.
            float head = Combat.HeadroomAbove(pawn.transform.position + Vector3.up * 1.8f * s, pawn.transform, 6f);
            // Starts 7 m behind, scaled, and 1.8 m up plus headroom less 0.8 clamped to 0.3 to 4.
            // With scale 1 and 6 m headroom that is 5.8 m up; with 1 m headroom it is 2.1 m.
            swoopFrom = pawn.transform.position - fw * 7f * s + Vector3.up * (1.8f * s + Mathf.Clamp(head - 0.8f, 0.3f, 4f));

            Build();
            bird.position = swoopFrom;
            bird.rotation = Quaternion.Euler(20f, yaw, 0f);
            Fx.PlaySound(sound, swoopFrom);
        }

        /// <summary>
        /// The pawn's vertical scale is clamped to 0.2 to 3; a missing pawn counts as 1.
        /// </summary>
        private float Scale()
        {
            return pawn != null ? Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f) : 1f;
        }

        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            mats.Add(m);
            return m;
        }

        // The bird mesh hangs under its own child of the root so it can be
        // scaled with the pawn.
        private void Build()
        {
            Material brown = Mat(new Color(0.45f, 0.29f, 0.16f), 0.08f);
            Material dark = Mat(new Color(0.27f, 0.17f, 0.09f), 0.05f);
            Material front = Mat(new Color(0.90f, 0.82f, 0.64f), 0.08f);
            Material belly = Mat(new Color(0.96f, 0.96f, 0.93f), 0.12f);
            Material beak = Mat(new Color(1.00f, 0.78f, 0.18f), 0.15f);
            Material claw = Mat(new Color(0.03f, 0.03f, 0.03f), 0f);

            bird = new GameObject("bird").transform;
            bird.SetParent(transform, false);
            Transform r = bird;

            // Body and head
            Fx.Part(r, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.75f, 0.62f, 1.35f), Vector3.zero, brown);
            Fx.Part(r, PrimitiveType.Sphere, new Vector3(0f, -0.12f, 0.1f), new Vector3(Swoop, 0.48f, 1f), Vector3.zero, front);
            Fx.Part(r, PrimitiveType.Sphere, new Vector3(0f, 0.24f, 0.78f), new Vector3(0.47f, 0.45f, 0.55f), Vector3.zero, belly);
            // Beak and eyes
            Fx.Part(r, PrimitiveType.Cube, new Vector3(0f, 0.18f, 1.1f), new Vector3(0.14f, 0.12f, 0.3f), new Vector3(14f, 0f, 0f), beak);
            Fx.Part(r, PrimitiveType.Cube, new Vector3(0f, 0.10f, 1.24f), new Vector3(0.10f, 0.13f, 0.10f), new Vector3(48f, 0f, 0f), beak);
            Fx.Part(r, PrimitiveType.Sphere, new Vector3(0.16f, 0.32f, 0.96f), Vector3.one * 0.075f, Vector3.zero, claw);
            Fx.Part(r, PrimitiveType.Sphere, new Vector3(-0.16f, 0.32f, 0.96f), Vector3.one * 0.075f, Vector3.zero, claw);
            // Nape
            Fx.Part(r, PrimitiveType.Cube, new Vector3(0f, 0.38f, 0.86f), new Vector3(0.42f, 0.05f, 0.14f), new Vector3(-12f, 0f, 0f), belly);

            // Tail
            tail = new GameObject("tail").transform;
            tail.SetParent(r, false);
            tail.localPosition = new Vector3(0f, 0.04f, -0.62f);
            // Five feathers fanned 13° apart, each pushed 0.3 back along its own rotated direction
            // so they spread from one root.
            for (int i = -2; i <= 2; i++)
                Fx.Part(tail, PrimitiveType.Cube, Vector3.zero, new Vector3(0.17f, 0.03f, 0.62f),
                    new Vector3(0f, i * 13f, 0f), i == 0 ? dark : brown).transform.localPosition =
                    Quaternion.Euler(0f, i * 13f, 0f) * new Vector3(0f, 0f, -0.3f);

            // Wings
            wingL = Wing(r, -1f, brown, dark, out elbowL);
            wingR = Wing(r, 1f, brown, dark, out elbowR);

            // Yellow legs with dark talons.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 leg = new Vector3(0.17f * side, -0.30f, 0.05f);
                Vector3 toe = new Vector3(0.21f * side, -1.0f, 0.02f);
                Fx.Bone(r, leg, toe, 0.08f, beak);
                for (int i = -1; i <= 1; i++)
                    Fx.Part(r, PrimitiveType.Cube, toe + new Vector3(i * 0.05f, -0.06f, 0.06f),
                        new Vector3(0.03f, 0.03f, 0.14f), new Vector3(55f, i * 20f, 0f), claw);
                Fx.Part(r, PrimitiveType.Cube, toe + new Vector3(0f, -0.06f, -0.07f),
                    new Vector3(0.03f, 0.03f, 0.12f), new Vector3(-55f, 0f, 0f), claw);
            }

            feathers = Fx.NewParticles(transform, "feathers", 120, 0.08f);
        }

        /// <summary>
        /// Builds a shoulder pivot with an inner panel, plus an elbow pivot at its tip carrying the
        /// outer panel and five primaries. Side flips the x offsets and the feather yaw.
        /// </summary>
        private static Transform Wing(Transform body, float side, Material brown, Material dark, out Transform elbow)
        {
            Transform r = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            r.SetParent(body, false);
            r.localPosition = new Vector3(0.30f * side, 0.14f, 0.18f);
            Fx.Part(r, PrimitiveType.Cube, new Vector3(0.52f * side, 0f, -0.06f), new Vector3(1.05f, 0.06f, 0.66f), Vector3.zero, brown);

            elbow = new GameObject("elbow").transform;
            elbow.SetParent(r, false);
            elbow.localPosition = new Vector3(1.02f * side, 0f, -0.04f);
            Fx.Part(elbow, PrimitiveType.Cube, new Vector3(0.38f * side, 0f, -0.08f), new Vector3(0.78f, 0.05f, 0.52f), Vector3.zero, brown);

            // Primaries
            for (int i = 0; i < 5; i++)
            {
                // Feathers are angled at -11, 0, 11, 22 and 33 degrees, stepping 0.1 back each.
                float ang = (i - 1f) * 11f;
                Fx.Part(elbow, PrimitiveType.Cube, Vector3.zero, new Vector3(0.6f, 0.025f, 0.13f),
                    new Vector3(0f, -ang * side, 0f), dark).transform.localPosition =
                    new Vector3(0.78f * side, 0f, -0.06f - i * 0.10f) + Quaternion.Euler(0f, -ang * side, 0f) * new Vector3(0.28f * side, 0f, 0f);
            }
            return r;
        }

        /// <summary>
        /// The point the bird holds, 2.45 m above the pawn's feet, scaled.
        /// </summary>
        private Vector3 Grip()
        {
            float s = Scale();
            return pawn.transform.position + Vector3.up * (2.45f * s);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // A vanished pawn releases once. Otherwise the bird releases on death, or once grabbed
            // and t reaches duration, so the swoop always completes first while the pawn lives.
            if (pawn == null) { if (releasedAt < 0f) Release(); }
            else if (releasedAt < 0f && (pawn.IsDead || (grabbed && t >= duration))) Release();

            float s = Scale();
            bird.localScale = Vector3.one * s;

            // Velocity from the pawn's own movement.
            Vector3 pos = pawn != null ? pawn.transform.position : lastPawnPos;
            // Once the pawn is gone pos equals lastPawnPos, so velocity falls to zero.
            Vector3 vel = (pos - lastPawnPos) / Mathf.Max(dt, 0.0001f);
            lastPawnPos = pos;
            // Frame-rate independent smoothing: at 60 fps each frame blends about 9.5% toward the
            // new velocity.
            smoothVel = Vector3.Lerp(smoothVel, vel, 1f - Mathf.Exp(-dt * 6f));
            Vector3 horiz = DomainHelpers.Flat(smoothVel);

            float flapRate, flapAmp;

            // Released: flies forward at 9 and up at 4 per second, scaled, shrinking linearly to
            // nothing over 1.6 s, then destroys itself.
            if (releasedAt >= 0f)
            {
                float since = t - releasedAt;
                Vector3 fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                bird.position += (fwd * 9f + Vector3.up * 4f) * s * dt;
                bird.rotation = Quaternion.Euler(-20f, yaw, 0f);
                bird.localScale = Vector3.one * s * Mathf.Max(0.01f, 1f - since / 1.6f);
                flapRate = 6f; flapAmp = 50f;
                if (since > 1.6f) { Destroy(gameObject); return; }
            }
            else if (!grabbed)
            {
                // Smoothstep easing drives a quadratic curve whose middle point sits 1 m below the
                // midpoint, so the bird dips under the straight line to the grip.
                float p = Mathf.Clamp01(t / Swoop);
                float e = p * p * (3f - 2f * p);
                Vector3 target = pawn != null ? Grip() : swoopFrom;
                Vector3 peak = Vector3.Lerp(swoopFrom, target, 0.5f) + Vector3.down * 1f * s;
                Vector3 a = Vector3.Lerp(swoopFrom, peak, e);
                Vector3 b = Vector3.Lerp(peak, target, e);
                bird.position = Vector3.Lerp(a, b, e);
                bird.rotation = Quaternion.Euler(Mathf.Lerp(25f, -10f, p), yaw, 0f);
                flapRate = 2f; flapAmp = 12f;
                if (p >= 1f && pawn != null) Grab();
            }
            else
            {
                float wantYaw = yaw;
                // Faces its horizontal motion above 1 m/s, else the pawn's aim, else keeps its
                // yaw.
                if (horiz.sqrMagnitude > 1f) wantYaw = Mathf.Atan2(horiz.x, horiz.z) * Mathf.Rad2Deg;
                else if (pawn.AimDirection.sqrMagnitude > 0.01f)
                {
                    Vector3 ad = DomainHelpers.Flat(pawn.AimDirection);
                    if (ad.sqrMagnitude > 0.0001f) wantYaw = Mathf.Atan2(ad.x, ad.z) * Mathf.Rad2Deg;
                }
                // Turns at most 220° per second; yawRate is the turn made this frame in degrees
                // per second.
                float newYaw = Mathf.MoveTowardsAngle(yaw, wantYaw, 220f * dt);
                float yawRate = Mathf.DeltaAngle(yaw, newYaw) / Mathf.Max(dt, 0.0001f);
                yaw = newYaw;

                // Banks against the turn, 0.25° per °/s, up to 35°: turning at 100°/s gives -25°.
                bank = Mathf.Lerp(bank, Mathf.Clamp(-yawRate * 0.25f, -35f, 35f), 1f - Mathf.Exp(-dt * 4f));
                // Pitches with horizontal speed, up to 22°, less a climb term of up to ±15°.
                pitch = Mathf.Lerp(pitch, Mathf.Clamp(horiz.magnitude * 1.4f, 0f, 22f) - Mathf.Clamp(smoothVel.y * 2f, -15f, 15f), 1f - Mathf.Exp(-dt * 4f));

                // Follows the grip fast but smooths out sudden jumps.
                bird.position = Vector3.Lerp(bird.position, Grip(), 1f - Mathf.Exp(-dt * 25f));
                bird.rotation = Quaternion.Euler(pitch, yaw, bank);

                bool climbing = smoothVel.y > 1f;
                bool moving = smoothVel.magnitude > 2f;
                flapRate = climbing ? 7.5f : moving ? 5f : 3.6f;
                flapAmp = climbing ? 55f : moving ? 40f : 30f;

                // A chance of dt × 1.5 per frame gives about 1.5 feathers a second at any frame
                // rate.
                if (UnityEngine.Random.value < dt * 1.5f)
                    Fx.Emit(feathers, bird.position + UnityEngine.Random.insideUnitSphere * 0.5f * s,
                        UnityEngine.Random.insideUnitSphere * Swoop + Vector3.down * 0.3f,
                        UnityEngine.Random.Range(0.06f, 0.12f) * s, UnityEngine.Random.Range(1.5f, 2.5f),
                        new Color(0.5f, 0.35f, 0.2f, 0.9f));
            }

            // Flapping - the outer wing lags behind so it reads as a bird and not a cork.
            flapPhase += dt * flapRate * Mathf.PI * 2f;
            float f = Mathf.Sin(flapPhase);
            float f2 = Mathf.Sin(flapPhase - 0.8f);
            // The wings use opposite signs so both sweep up or down together.
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -f * flapAmp);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, f * flapAmp);
            if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0f, 0f, -f2 * flapAmp * 0.6f);
            if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0f, 0f, f2 * flapAmp * 0.6f);
            // The tail tilts against 40% of the body pitch.
            if (tail != null) tail.localRotation = Quaternion.Euler(-pitch * 0.4f, 0f, 0f);
        }

        /// <summary>
        /// Starts the carry: flight time left is at least 1 s, so a duration of 1.2 after a 0.6 s
        /// swoop still gives 1 s. Only the local player's flight is started; everyone sees the
        /// feather burst and hears the sound.
        /// </summary>
        private void Grab()
        {
            grabbed = true;
            float left = Mathf.Max(1f, duration - t);
            if (pawn.isLocalPlayer)
            {
                CrackFlight.Begin(pawn, left, speed, climb);
                if (thirdPerson) ThirdPersonHold.Hold(pawn, "fly", left);
            }
            for (int i = 0; i < 18; i++)
                Fx.Emit(feathers, bird.position + UnityEngine.Random.insideUnitSphere * 0.6f,
                    UnityEngine.Random.insideUnitSphere * 2f, UnityEngine.Random.Range(0.06f, 0.14f),
                    UnityEngine.Random.Range(1.2f, 2.2f),
                    UnityEngine.Random.value < 0.5f ? new Color(0.5f, 0.35f, 0.2f, 0.9f) : new Color(0.95f, 0.95f, 0.9f, 0.9f));
            Fx.PlaySound(sound, bird.position);
        }

        private void Release()
        {
            releasedAt = t;
            if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "fly");
            BirdFx f;
            // Removes the entry only if it still points here, so a newer bird for the same pawn
            // stays registered.
            if (pawn != null && Active.TryGetValue(pawn, out f) && f == this) Active.Remove(pawn);
        }

        private void OnDestroy()
        {
            BirdFx f;
            if (pawn != null && Active.TryGetValue(pawn, out f) && f == this) Active.Remove(pawn);
            // The hold is released only if Release never ran, since Release already did it.
            if (pawn != null && pawn.isLocalPlayer && releasedAt < 0f) ThirdPersonHold.Release(pawn, "fly");
            foreach (Material m in mats) if (m != null) Object.Destroy(m);
        }
    }

    // ============================== Blood ==============================

    internal static class PowerFx
    {
        public static readonly Color Blood = new Color(0.62f, 0.02f, 0.05f, 1f);
        public static readonly Color BloodBright = new Color(0.9f, 0.1f, 0.12f, 1f);
        public static readonly Color BloodDark = new Color(0.28f, 0f, 0.03f, 1f);

        /// <summary>
        /// A random shade between dark and bright blood for each call.
        /// </summary>
        public static Color Drop()
        {
            return Color.Lerp(BloodDark, BloodBright, UnityEngine.Random.value);
        }

        // An outward puff in blood colours with a slight upward push.
        public static void Splash(Vector3 at, int count, float speed, float size)
        {
            // The upward push is 0.6 of the given speed, so faster splashes also lift more.
            EdwardKitPuff.At(at, count, speed, size, 0.7f, BloodDark, BloodBright, 1.6f, Vector3.up * speed * 0.6f);
        }
    }
}
