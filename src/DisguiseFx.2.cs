/*
 * Gives a pawn a temporary copy of another networked object's look, one effect per pawn held in a
 * static map. Begin replaces any earlier effect for the pawn and sets up an anchor that follows
 * the pawn. Update counts down the duration, keeps trying to build the copy once the target has
 * spawned (giving up after 2 seconds), and keeps hiding the name tag. LateUpdate moves and turns
 * the anchor and blends the idle and move clips by speed. OnDestroy unregisters, frees the graph
 * and baked meshes, and restores the tag unless a newer effect has taken the pawn over.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Copy: the pawn borrows the target's look for the spell's duration.
    /// Targets with an animator get an animated copy driven by their own idle
    /// and walk clips; anything else gets a baked, still copy set on the floor.
    /// The pawn's name tag stays hidden while the copy lasts.
    /// </summary>
    internal class DisguiseFx : MonoBehaviour
    {
        /// <summary>
        /// One live effect per pawn; Begin overwrites the entry, and OnDestroy removes it only
        /// while it still points at that same effect.
        /// </summary>
        static readonly Dictionary<Pawn, DisguiseFx> Active = new Dictionary<Pawn, DisguiseFx>();

        Pawn pawn;
        /// <summary>
        /// Network id looked up in NetworkClient.spawned each frame until a copy is built or the
        /// wait gives up.
        /// </summary>
        uint targetId;
        float duration;

        /// <summary>
        /// Whether the local player watches the copy from third person; in
        /// first person the copy is hidden from their own view.
        /// </summary>
        bool thirdPerson;

        /// <summary>
        /// Seconds since Begin, checked against the duration and against the 2 second wait for the
        /// target.
        /// </summary>
        float t;
        /// <summary>
        /// Set once building is attempted or abandoned, so Build runs at most once even if it
        /// throws.
        /// </summary>
        bool built;
        /// <summary>
        /// True once this effect (or the one it replaced) switched the tag off; OnDestroy only
        /// switches it back on in that case.
        /// </summary>
        bool nameHidden;
        /// <summary>
        /// Time.time of the next HideName; it starts at 0, so the first Update hides the tag at
        /// once.
        /// </summary>
        float nextName;

        /// <summary>
        /// Holds the copy. It follows the pawn's position every frame and turns
        /// by its own (smoothed) velocity rather than inheriting the pawn's
        /// transform.
        /// </summary>
        Transform anchor;

        GameObject copy;
        /// <summary>
        /// A default struct until Build creates it, so IsValid is false when no animated copy was
        /// made.
        /// </summary>
        PlayableGraph graph;
        AnimationMixerPlayable mixer;
        /// <summary>
        /// The idle clip feeds mixer input 0 and the move clip input 1.
        /// </summary>
        AnimationClipPlayable idleClip, moveClip;
        AnimationClip idle, move;
        /// <summary>
        /// Pawn position at the previous LateUpdate, used to derive velocity.
        /// </summary>
        Vector3 lastPos;
        /// <summary>
        /// Blend between idle (0) and move (1).
        /// </summary>
        float moveWeight;
        float yaw;

        /// <summary>
        /// Meshes collected while baking a still copy; this effect destroys them in OnDestroy.
        /// </summary>
        readonly List<Mesh> baked = new List<Mesh>();

        public static void Begin(
            Pawn pawn, uint targetId, float duration, bool thirdPerson, EventReference sound)
        {
            if (Active.TryGetValue(pawn, out var old) && old != null)
            {
                // Destroy is deferred to the end of the frame, so the old effect's OnDestroy runs
                // after Active already points at the new one and skips its restore steps.
                Destroy(old.gameObject);
            }

            var fx = new GameObject("MOD_Disguise").AddComponent<DisguiseFx>();
            fx.pawn = pawn;
            fx.targetId = targetId;
            // For example, 0.1 becomes 0.5 and 1000 becomes 600.
            fx.duration = Mathf.Clamp(duration, 0.5f, 600f);
            fx.thirdPerson = thirdPerson;
            // Takes over a tag the replaced effect hid, since that effect no longer restores it.
            fx.nameHidden = old != null && old.nameHidden;
            fx.anchor = new GameObject("anchor").transform;
            fx.anchor.SetParent(fx.transform, false);
            fx.anchor.position = pawn.transform.position;
            fx.lastPos = pawn.transform.position;
            // Seeding yaw from the pawn's facing keeps the copy from swinging round on its first
            // frame.
            fx.yaw = pawn.transform.eulerAngles.y;
            DisguiseFx.Active[pawn] = fx;

            Fx.Poof(pawn.transform.position, sound);

            if (pawn.isLocalPlayer && thirdPerson)
            {
                // OnDestroy releases this hold under the same "copy" key for the local player.
                ThirdPersonHold.Hold(pawn, "copy", fx.duration);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            // A dead pawn or elapsed duration ends the effect, and so does a destroyed pawn,
            // through Unity's null check.
            if (pawn == null || pawn.IsDead || t >= duration)
            {
                Destroy(gameObject);
                return;
            }

            if (!built)
            {
                if (NetworkClient.spawned.TryGetValue(targetId, out var id) && id != null)
                {
                    Build(id);
                }
                else if (t > 2f)
                {
                    // The target never spawned within 2 seconds: stop looking, but keep running to
                    // the end of the duration with no copy.
                    built = true;
                }
            }

            // The name tag may be switched back on after the cast: keep hiding it.
            if (Time.time >= nextName)
            {
                // Re-checking every 0.5 seconds rather than every frame.
                nextName = Time.time + 0.5f;
                HideName();
            }
        }

        void LateUpdate()
        {
            if (pawn == null || anchor == null)
            {
                return;
            }
            var pos = pawn.transform.position;

            // The floor keeps a zero frame time from dividing by zero.
            var dt = Mathf.Max(Time.deltaTime, 0.0001f);
            var vel = (pos - lastPos) / dt;
            lastPos = pos;
            anchor.position = pos;

            // Face the direction of travel; the pawn's own yaw only serves
            // while standing still.
            var heading = pawn.transform.eulerAngles.y;
            var flat = DomainHelpers.Flat(vel);
            // A squared speed above 0.5 means moving faster than about 0.71 units a second.
            if (flat.sqrMagnitude > 0.5f)
            {
                // Atan2(x, z) measures yaw from +z toward +x; for example, moving along +x gives
                // 90 degrees.
                heading = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            }
            // Turning is capped at 360 degrees a second, so a 0.02 second frame turns at most 7.2
            // degrees.
            yaw = Mathf.MoveTowardsAngle(yaw, heading, 360f * dt);
            anchor.rotation = Quaternion.Euler(0f, yaw, 0f);

            // The target weight is speed / 2.5, so 1.25 units a second gives 0.5 and 2.5 or more
            // gives 1. It changes by at most 4 a second, so a full swing takes 0.25 seconds.
            moveWeight = Mathf.MoveTowards(
                moveWeight, Mathf.Clamp01(flat.magnitude / 2.5f), dt * 4f);
            if (mixer.IsValid())
            {
                mixer.SetInputWeight(0, 1f - moveWeight);
                mixer.SetInputWeight(1, moveWeight);
            }

            // Clip playables don't wrap by themselves: bring the time back
            // into the clip once it runs past the end.
            Loop(idleClip, idle);
            Loop(moveClip, move);
        }

        /// <summary>
        /// Wraps a clip's time back into its length; with length 1.2 and time 1.5 the time becomes
        /// 0.3. Clips of 0.01 seconds or shorter are left alone.
        /// </summary>
        static void Loop(AnimationClipPlayable p, AnimationClip c)
        {
            if (!p.IsValid() || c == null || c.length <= 0.01f)
            {
                return;
            }
            var time = p.GetTime();
            if (time > c.length)
            {
                p.SetTime(time % c.length);
            }
        }

        /// <summary>
        /// nameHidden is only set when a visible tag is actually switched off, so a tag that was
        /// already off is not turned on later. Errors are swallowed.
        /// </summary>
        void HideName()
        {
            try
            {
                var name = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (name != null && name.gameObject.activeSelf)
                {
                    name.gameObject.SetActive(false);
                    nameHidden = true;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Takes the animator from an NPC, or else from another pawn's view, falling back to its
        /// network animator. With an animator it tries an animated copy; without one, or when that
        /// fails, it bakes a still copy. The template is then instantiated under the anchor.
        /// </summary>
        void Build(NetworkIdentity target)
        {
            built = true;
            try
            {
                var at = target.transform;
                var npc = target.GetComponent<NpcBehaviour>();
                var other = npc == null ? target.GetComponent<Pawn>() : null;

                Animator animator = null;
                if (npc != null)
                {
                    animator = npc.Animator;
                }
                else if (other != null && other.View != null)
                {
                    if (other.View.AnimatorTransform != null)
                    {
                        animator = other.View.AnimatorTransform.GetComponent<Animator>();
                    }

                    if (animator == null && other.View.NetworkAnimator != null)
                    {
                        animator = other.View.NetworkAnimator.animator;
                    }
                }

                GameObject prefab = null;
                Transform model = null;
                string method = null;
                var localPos = Vector3.zero;
                var localRot = Quaternion.identity;
                // The target root's world scale is kept for a baked copy; an animated copy uses
                // its model's scale instead.
                var scale = at.lossyScale;

                if (animator != null)
                {
                    prefab = MiniMe.BuildAnimatedCopy(at, animator, out method, out model);
                }

                if (prefab != null)
                {
                    // The model's offset and turn are expressed in the target's own frame, so
                    // under the anchor the copy keeps the same placement relative to the root.
                    localPos = Quaternion.Inverse(at.rotation) * (model.position - at.position);
                    localRot = Quaternion.Inverse(at.rotation) * model.rotation;
                    scale = model.lossyScale;
                    idle = MiniMe.PickIdleClip(animator);
                    move = PickMoveClip(animator);
                }
                else
                {
                    // Also reached when an animator exists but the animated copy came back null.
                    prefab = MiniMe.BuildBaked(at, baked);
                }

                if (prefab == null)
                {
                    return;
                }

                copy = Instantiate(prefab, anchor);
                // The template only serves to instantiate from; the instance under the anchor is
                // what is kept.
                Destroy(prefab);
                copy.name = "copy";
                copy.transform.localPosition = localPos;
                copy.transform.localRotation = localRot;
                copy.transform.localScale = scale;

                if (animator == null)
                {
                    SitOnFloor();
                }

                // Only the animated path sets method, so a baked copy gets no graph.
                var anim = method == null ? null : MiniMe.Find(copy.transform, method);
                if (anim != null)
                {
                    var playable = anim.GetComponent<Animator>();
                    if (playable != null && (idle != null || move != null))
                    {
                        graph = PlayableGraph.Create("MOD_Disguise");
                        // Game time makes the graph follow scaled time; the clips still need Loop
                        // to wrap.
                        graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
                        mixer = AnimationMixerPlayable.Create(graph, 2);
                        // A missing clip is replaced by the other one; if only a walk is found,
                        // both inputs play the walk and the blend changes nothing visible.
                        idleClip = AnimationClipPlayable.Create(graph, idle != null ? idle : move);
                        moveClip = AnimationClipPlayable.Create(graph, move != null ? move : idle);
                        if (idle == null)
                        {
                            idle = move;
                        }

                        if (move == null)
                        {
                            move = idle;
                        }

                        graph.Connect(idleClip, 0, mixer, 0);
                        graph.Connect(moveClip, 0, mixer, 1);
                        // Starts fully idle; LateUpdate sets both weights from then on.
                        mixer.SetInputWeight(0, 1f);
                        mixer.SetInputWeight(1, 0f);
                        AnimationPlayableOutput.Create(
                                graph, "disguise", playable)
                            .SetSourcePlayable(mixer);
                        graph.Play();
                    }
                }

                // In first person the local player's own copy would sit in
                // front of the camera, so it is not drawn for them.
                if (pawn.isLocalPlayer && !thirdPerson)
                {
                    // Renderers on inactive children are included, so they stay hidden if those
                    // children are switched on later.
                    foreach (var renderer in copy.GetComponentsInChildren<Renderer>(true))
                    {
                        renderer.enabled = false;
                    }
                }
            }
            catch (System.Exception build)
            {
                // built is already true, so a failure is logged once and not retried.
                Plugin.Log.LogWarning($"Copy: couldn't copy the target's look: {build.Message}");
            }
        }

        /// <summary>
        /// A baked copy with nothing animating it keeps its meshes where the
        /// target's body had them: drop it so its lowest point sits at the
        /// anchor's height, and centre it over the anchor horizontally,
        /// measured from the renderers' bounds.
        /// </summary>
        void SitOnFloor()
        {
            // Bounds start from the first renderer rather than the zero-size box at the anchor, so
            // the anchor point doesn't stretch them.
            var found = false;
            var bounds = new Bounds(anchor.position, Vector3.zero);
            foreach (var r in copy.GetComponentsInChildren<Renderer>(true))
            {
                if (!found)
                {
                    bounds = r.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(r.bounds);
                }
            }

            if (!found)
            {
                return;
            }

            // For example, with the anchor at height 0 and the lowest point at -0.4, the copy is
            // raised by 0.4.
            copy.transform.position +=
                Vector3.up * (anchor.position.y - bounds.min.y);

            // The centre is taken before the vertical move, which leaves its x and z unchanged.
            var centre = bounds.center;
            copy.transform.position +=
                new Vector3(anchor.position.x - centre.x,
                    0f, anchor.position.z - centre.z);
        }

        /// <summary>
        /// The walk of an animated target, judged by what the clips are called:
        /// walk-like names score, one-off and directional ones are marked down,
        /// looping ones get a small bonus.
        /// </summary>
        public static AnimationClip PickMoveClip(Animator anim)
        {
            var controller = anim != null ? anim.runtimeAnimatorController : null;
            if (controller == null)
            {
                return null;
            }

            AnimationClip best = null;
            var score = 0;
            foreach (var clip in controller.animationClips)
            {
                if (clip == null)
                {
                    continue;
                }

                var name = clip.name.ToLowerInvariant();
                // For example, a looping "Walk_Loop" scores 40 + 5 = 45, and "RunStart" scores 36
                // - 25 = 11.
                var value = name.Contains("walk") ? 40
                    : name.Contains("run") ? 36
                    : name.Contains("move") ? 30
                    : name.Contains("locomotion") ? 28
                    : name.Contains("jog") ? 26
                    : name.Contains("chase") || name.Contains("sprint") ? 20 : 0;
                if (value == 0)
                {
                    continue;
                }

                var keywords = new[]
                {
                    "attack", "death", "die", "dead", "hit", "stun", "spawn", "idle", "turn",
                    "start", "stop", "end", "jump", "fall", "land", "back", "left", "right",
                    "strafe", "crouch", "carry", "cast"
                };
                // Each matching word costs 25 once, so "walk_back_left" scores 40 - 50 = -10.
                foreach (var bad in keywords)
                {
                    if (name.Contains(bad))
                    {
                        value -= 25;
                    }
                }

                if (clip.isLooping)
                {
                    value += 5;
                }

                // Only a strictly higher score wins: ties keep the earlier clip, and a clip
                // scoring 0 or less is never picked, which leaves null.
                if (value <= score)
                {
                    continue;
                }

                score = value;
                best = clip;
            }

            return best;
        }

        void OnDestroy()
        {
            var reassigned = false;
            // A newer effect now owns the pawn: leave its entry, and skip the tag, hold and puff
            // below.
            if (pawn != null && Active.TryGetValue(pawn, out var current))
            {
                if (current == this)
                {
                    Active.Remove(pawn);
                }
                else
                {
                    // A destroyed replacement compares equal to null, so this effect still
                    // restores things.
                    reassigned = current != null;
                }
            }

            if (graph.IsValid())
            {
                graph.Destroy();
            }

            foreach (var mesh in baked)
            {
                if (mesh != null)
                {
                    Destroy(mesh);
                }
            }

            // Graph and meshes are freed before this return; only the pawn-facing steps are
            // skipped.
            if (pawn == null || reassigned)
            {
                return;
            }

            try
            {
                // The tag is switched back on only for other players' pawns.
                if (nameHidden && pawn.View != null && pawn.View.PlayerNameText != null && !pawn.isLocalPlayer)
                {
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
                }
            }
            catch (System.Exception)
            {
            }

            if (pawn.isLocalPlayer)
            {
                ThirdPersonHold.Release(pawn, "copy");
            }

            // The closing puff passes a default sound reference.
            Fx.Poof(pawn.transform.position, default);
        }

    }
}
