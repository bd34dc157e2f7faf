/*
 * Puts a timed ink effect on a networked victim found by net id, and slows that victim.
 * KillerBInkSplatFx.Hit keeps one splat object per id; a repeat hit extends that object. After an
 * optional delay the splat shows blobs that follow the victim, and Apply slows the victim
 * according to what it is. An NPC is slowed through AnimSpeed under the KillerBInk key. The local
 * player instead gets KillerBInkScreenFx, which fades in a global post-process volume, and
 * KillerBPlayerSlow, which lowers the movement component's additive speeds and adds the same
 * amounts back when destroyed.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    // Killer B's octopus ink: splats the victim and slows it — an NPC through its
    // animation speed, the local player through a speed deduction.
    internal class KillerBInkSplatFx : MonoBehaviour
    {
        const string AnimKey = "KillerBInk";

        /// <summary>
        /// Registry keyed by net id. Entries are removed in OnDestroy, and Hit treats a destroyed
        /// (null) entry as if there were none.
        /// </summary>
        static readonly Dictionary<uint, KillerBInkSplatFx> Active = new Dictionary<uint, KillerBInkSplatFx>();

        readonly List<Transform> blobs = new List<Transform>();
        readonly List<Vector3> locals = new List<Vector3>();
        readonly List<float> sizes = new List<float>();

        uint id;
        Transform target;
        NpcBehaviour npc;
        Pawn pawn;

        float startAt;
        float until;
        /// <summary>
        /// Speed factor clamped to [0.05, 1]. Extend keeps the smaller of the old and new values,
        /// so the strongest slow wins.
        /// </summary>
        float slow;
        bool started;
        bool slowed;

        float t;
        ParticleSystem drips;

        public static void Hit(uint id, float seconds, float slow, float delay, bool isPlayer)
        {
            // Does nothing if this client has no spawned object with that id.
            if (!NetworkClient.spawned.TryGetValue(id, out NetworkIdentity ni) || ni == null) return;

            if (Active.TryGetValue(id, out KillerBInkSplatFx fx) && fx != null)
            {
                fx.Extend(seconds, slow, delay);
                return;
            }

            fx = new GameObject("MOD_KillerBInkSplat").AddComponent<KillerBInkSplatFx>();
            fx.Init(id, ni, seconds, slow, delay);
            Active[id] = fx;
        }

        void Init(uint id, NetworkIdentity ni, float seconds, float slow, float delay)
        {
            this.id = id;
            target = ni.transform;
            npc = ni.GetComponent<NpcBehaviour>();
            pawn = ni.GetComponent<Pawn>();
            this.slow = Mathf.Clamp(slow, 0.05f, 1f);
            // Delay is capped at 3 s and the duration is floored at 0.3 s. For example, delay 5
            // and seconds 0.1 at time 10 give startAt 13 and until 13.3.
            startAt = Time.time + Mathf.Clamp(delay, 0f, 3f);
            until = startAt + Mathf.Max(0.3f, seconds);

            // Only splat victims other than the local player — the local player
            // gets the screen overlay instead.
            if (pawn == null || !pawn.isLocalPlayer) MakeBlobs(ni.gameObject);

            if (Fx.LineMaterial != null)
                drips = Fx.NewParticles(transform, "drips", 120, 1.4f);
        }

        void Extend(float seconds, float slow, float delay)
        {
            // Measured from now rather than from the first start, and until never moves earlier.
            // An existing player slow only has its end pushed out, because KillerBPlayerSlow.Apply
            // ignores the new factor for a component that already exists.
            float newUntil = Time.time + Mathf.Clamp(delay, 0f, 3f) + Mathf.Max(0.3f, seconds);
            until = Mathf.Max(until, newUntil);
            this.slow = Mathf.Min(this.slow, Mathf.Clamp(slow, 0.05f, 1f));
            if (started) Apply();
        }

        void MakeBlobs(GameObject go)
        {
            Bounds bounds;
            // If the bounds can't be computed, falls back to a 1.2-sized box centred one unit
            // above the victim's pivot.
            try { bounds = Transmute.BoundsOf(go); }
            catch (Exception) { bounds = new Bounds(go.transform.position + Vector3.up, Vector3.one * 1.2f); }

            Vector3 ext = bounds.extents;
            // Near-zero extents would stack every blob at the centre, so a fixed 0.4 by 0.9 by 0.4
            // half-size is used instead.
            if (ext.sqrMagnitude < 0.01f) ext = new Vector3(0.4f, 0.9f, 0.4f);

            int count = npc != null ? 8 : 5;
            // Smaller props get proportionally smaller globs.
            float scale = Mathf.Clamp(Mathf.Min(ext.x, ext.y, ext.z), 0.15f, 1.5f);

            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Folds the direction into the upper hemisphere, with y in [0.1, 0.9] before
                // normalizing, so blobs sit on the top and sides rather than underneath.
                dir.y = Mathf.Abs(dir.y) * 0.8f + 0.1f;
                Vector3 p = bounds.center + Vector3.Scale(dir.normalized, ext) * 0.82f;
                // Stored in the victim's local space so LateUpdate can re-place each blob as the
                // victim moves or rotates.
                locals.Add(target.InverseTransformPoint(p));
                sizes.Add(scale * Random.Range(0.35f, 0.7f));

                Transform g = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f,
                                      new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), 0f),
                                      KillerBLook.Ink).transform;
                // Hidden until Update reaches startAt.
                g.gameObject.SetActive(false);
                blobs.Add(g);
            }
        }

        void Apply()
        {
            // Floored at 0.2 s so the screen effect and the player slow always get a positive
            // duration, even when called right at the end.
            float remaining = Mathf.Max(0.2f, until - Time.time);
            if (npc != null) { AnimSpeed.SetAll(npc, AnimKey, slow); slowed = true; }
            if (pawn != null && pawn.isLocalPlayer)
            {
                KillerBInkScreenFx.Play(remaining);
                KillerBPlayerSlow.Apply(pawn, slow, remaining);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            // Lingers 0.6 s past until so the LateUpdate fade can finish. A missing, killed or
            // dead victim ends the effect at once, and OnDestroy then undoes the NPC slow.
            if (target == null || (npc != null && npc.IsKilled) || (pawn != null && pawn.IsDead) || Time.time >= until + 0.6f)
            {
                Destroy(gameObject);
                return;
            }

            if (!started && Time.time >= startAt)
            {
                started = true;
                foreach (Transform g in blobs) g.gameObject.SetActive(true);
                Apply();
            }
            // The NPC's animation speed is restored at until, while the blobs go on fading for a
            // little longer.
            if (slowed && Time.time >= until)
            {
                slowed = false;
                AnimSpeed.ClearAll(npc, AnimKey);
            }

            // Ink drips off the inked parts.
            if (started && drips != null && blobs.Count > 0 && Random.value < Time.deltaTime * 6f)
            {
                // Random.value < deltaTime * 6 gives about six drips per second on average,
                // whatever the frame rate.
                Transform g = blobs[Random.Range(0, blobs.Count)];
                if (g != null && g.gameObject.activeSelf)
                    Fx.Emit(drips, g.position, Vector3.down * 0.3f, Random.Range(0.04f, 0.08f), Random.Range(0.4f, 0.7f),
                            new Color(0.03f, 0.025f, 0.05f, 0.9f));
            }
        }

        // Stick to the victim — it may walk or ragdoll under the ink.
        void LateUpdate()
        {
            if (target == null || !started) return;
            // grow ramps from 0 to 1 over the first 0.12 s. fade is 1 up to until - 0.1, 0.5 at
            // until + 0.2 and 0 at until + 0.5, just before Update destroys the object at until +
            // 0.6.
            float grow = Mathf.Clamp01((Time.time - startAt) / 0.12f);
            float fade = Mathf.Clamp01((until + 0.5f - Time.time) / 0.6f);
            for (int i = 0; i < blobs.Count; i++)
            {
                Transform g = blobs[i];
                if (g == null) continue;
                g.position = target.TransformPoint(locals[i]);
                float s = sizes[i] * grow * fade;
                g.localScale = new Vector3(s, s * 0.55f, s * 0.85f); // squashed, blobby
            }
        }

        void OnDestroy()
        {
            if (slowed && npc != null) AnimSpeed.ClearAll(npc, AnimKey);
            // Removes the entry only if it still points at this instance, so a newer effect for
            // the same id is not dropped.
            if (Active.TryGetValue(id, out KillerBInkSplatFx fx) && fx == this) Active.Remove(id);
        }
    }

    // Inky darkness over the local player's screen while inked: a global volume
    // placed on the layer of the camera's post-process volume.
    internal class KillerBInkScreenFx : MonoBehaviour
    {
        /// <summary>
        /// The single active overlay; a repeat Play extends it instead of adding a second volume.
        /// </summary>
        static KillerBInkScreenFx current;

        Volume volume;
        VolumeProfile profile;

        float hold;
        float t;

        public static void Play(float seconds)
        {
            if (current != null)
            {
                // hold is measured on the effect's own clock t, so adding t turns the remaining
                // seconds into that clock. hold only ever grows.
                current.hold = Mathf.Max(current.hold, current.t + seconds);
                return;
            }

            var go = new GameObject("MOD_KillerBInkScreen");
            try
            {
                // Any failure here is ignored, and the object stays on its default layer.
                var cam = CameraManager.Instance;
                if (cam != null && cam.postProcessVolume != null)
                    go.layer = cam.postProcessVolume.gameObject.layer;
            }
            catch (Exception) { }

            current = go.AddComponent<KillerBInkScreenFx>();
            current.Init(seconds);
        }

        void Init(float seconds)
        {
            hold = seconds;
            try
            {
                profile = ScriptableObject.CreateInstance<VolumeProfile>();
                profile.hideFlags = HideFlags.HideAndDontSave;  // never leak into scene saves

                var vignette = profile.Add<Vignette>(true);
                vignette.color.Override(Color.black);
                vignette.intensity.Override(0.62f);
                vignette.smoothness.Override(0.85f);

                var color = profile.Add<ColorAdjustments>(true);
                color.postExposure.Override(-1.4f);
                color.saturation.Override(-35f);

                volume = gameObject.AddComponent<Volume>();
                volume.isGlobal = true;
                volume.priority = 480f;
                volume.sharedProfile = profile;
                // Starts invisible; Update sets the weight each frame.
                volume.weight = 0f;
            }
            catch (Exception e)
            {
                // The object is destroyed, and OnDestroy clears current and the profile, so the
                // next Play starts fresh.
                Plugin.Log.LogWarning("Octopus Ink: couldn't darken the screen: " + e.Message);
                Destroy(gameObject);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            float fadeIn = Mathf.Clamp01(t / 0.15f);
            // Weight fades in over 0.15 s, stays full until hold, then fades out over 0.8 s. With
            // hold 2 the weight is 0.5 at t 2.4, and the object is destroyed after t 2.8.
            float fadeOut = t < hold ? 1f : 1f - Mathf.Clamp01((t - hold) / 0.8f);
            if (volume != null) volume.weight = fadeIn * fadeOut;
            if (t > hold + 0.8f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (current == this) current = null;
            // The profile was created at runtime, so it is destroyed along with this component.
            if (profile != null) Destroy(profile);
        }
    }

    // Slows the local player by removing part of their walk/sprint speed for the
    // ink's duration.
    internal class KillerBPlayerSlow : MonoBehaviour
    {
        Pawn pawn;
        ControllerMovementComponent movement;

        // Walk speed we want gone, and how much of each speed is currently deducted.
        float wantWalk;
        float subWalk;
        float subSprint;

        float until;
        bool applied;

        public static void Apply(Pawn pawn, float factor, float duration)
        {
            // A factor at or near 1 means no slow, so no component is added.
            if (pawn == null || !pawn.isLocalPlayer || factor >= 0.999f) return;

            var fx = pawn.GetComponent<KillerBPlayerSlow>();
            // Only the end time changes; the factor and the deductions stay as first set.
            if (fx != null) { fx.until = Mathf.Max(fx.until, Time.time + duration); return; }

            pawn.gameObject.AddComponent<KillerBPlayerSlow>().Begin(pawn, Mathf.Clamp(factor, 0.05f, 1f), duration);
        }

        void Begin(Pawn pawn, float factor, float duration)
        {
            this.pawn = pawn;
            until = Time.time + duration;

            var cm = pawn.ControllerStateMachine;
            movement = cm != null && cm.MoveJumpState != null ? cm.MoveJumpState.MovementComponent : null;
            if (movement == null || movement._settings == null)
            {
                Destroy(this);
                return;
            }

            float walk = movement._settings.walkSpeed;
            float sprint = movement._settings.sprintSpeed;
            // With walk 4, sprint 7 and factor 0.25, wantWalk is 3 and subSprint is 2.25, which is
            // three quarters of sprint's margin above walk.
            wantWalk = walk * (1f - factor);
            subSprint = (sprint - walk) * (1f - factor);

            movement.AdditiveSprintSpeed -= subSprint;
            // When the player is already sprinting, the current speed is lowered as well.
            // OnDestroy checks the same condition when restoring.
            if (pawn.Blackboard != null && pawn.Blackboard.IsSprinting) movement._speed -= subSprint;

            applied = true;
            Fit();
        }

        void Fit()
        {
            float allowed = PlayerSlowLimit.Allowed(movement, wantWalk, subWalk);
            // Changes under 0.005 are skipped, so tiny differences don't touch the movement
            // component.
            if (Mathf.Abs(allowed - subWalk) < 0.005f) return;

            // Applies only the difference, so subWalk always equals the total taken from
            // AdditiveWalkSpeed and OnDestroy can add exactly that back.
            movement.AdditiveWalkSpeed -= allowed - subWalk; // decrease more, or relax
            subWalk = allowed;
        }

        void Update()
        {
            if (Time.time >= until || pawn == null || pawn.IsDead) { Destroy(this); return; }
            // Re-fitted every frame so the walk deduction follows what PlayerSlowLimit allows at
            // that moment.
            if (applied && movement != null) Fit();
        }

        void OnDestroy()
        {
            // Begin may have destroyed this component before changing anything, and then there is
            // nothing to restore.
            if (!applied || movement == null) return;
            movement.AdditiveWalkSpeed += subWalk;
            subWalk = 0f;
            movement.AdditiveSprintSpeed += subSprint;
            if (pawn != null && pawn.Blackboard != null && pawn.Blackboard.IsSprinting) movement._speed += subSprint;
            applied = false;
        }
    }
}
