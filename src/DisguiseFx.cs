/*
 * Puts a copy of another networked object's look over a pawn for a limited time and keeps it
 * moving with them. Begin creates one DisguiseFx per pawn in the static Active map, replacing any
 * earlier one and passing on whether the name tag was already hidden. Update counts down the
 * lifetime, retries Build each frame until the target appears in NetworkClient.spawned or two
 * seconds pass, and hides the pawn's name tag again twice a second. LateUpdate moves an anchor to
 * the pawn, turns it toward the direction of travel and blends idle and move clips on a
 * PlayableGraph, and OnDestroy releases what the effect created.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Close Up's disguise: the caster wears a copy of the target's look, which follows the
    /// caster and plays the target's idle and move clips. The caster's name tag is hidden.
    /// </summary>
    class DisguiseFx : MonoBehaviour
    {
        // One copy per player; recasting replaces it.
        static readonly Dictionary<Pawn, DisguiseFx> Active = new Dictionary<Pawn, DisguiseFx>();
        /// <summary>
        /// Meshes made by MiniMe.BuildBaked for the fallback copy; OnDestroy destroys each one.
        /// </summary>
        readonly List<Mesh> baked = new List<Mesh>();
        Pawn pawn;
        uint targetId;
        float duration;
        bool thirdPerson;
        float t;
        bool built;
        /// <summary>
        /// Time.time at which HideName next runs; it starts at zero, so the first Update hides the
        /// tag at once.
        /// </summary>
        float nextName;
        /// <summary>
        /// True once HideName has switched the tag off, or when inherited from the disguise this
        /// one replaced; OnDestroy turns the tag back on only in that case.
        /// </summary>
        bool nameHidden;

        // Motion: the copy follows our body, faces the way it moves, and blends an idle
        // and a move clip by speed.
        Transform anchor;            // our body's follow node
        GameObject copy;
        PlayableGraph graph;
        AnimationMixerPlayable mixer;
        AnimationClipPlayable idleClip, moveClip;
        AnimationClip idle, move;
        Vector3 lastPos;
        float moveWeight;
        float yaw;

        // ------------------------------------------------------------------ launch

        public static void Begin(Pawn pawn, uint targetId, float duration, bool thirdPerson, FMODUnity.EventReference sound)
        {
            // Unity defers Destroy to the end of the frame, so the old effect's OnDestroy runs
            // after Active already points at the new one and takes the replaced path, leaving the
            // name tag and the camera hold to the new effect.
            if (Active.TryGetValue(pawn, out DisguiseFx existing) && existing != null)
                Destroy(existing.gameObject);

            var fx = new GameObject("MOD_Disguise").AddComponent<DisguiseFx>();
            fx.pawn = pawn;
            fx.targetId = targetId;
            // A lifetime of 0 becomes 0.5 s, and 1000 becomes 600 s.
            fx.duration = Mathf.Clamp(duration, 0.5f, 600f);
            fx.thirdPerson = thirdPerson;
            // The replaced effect skips restoring the tag, so the new one must know the tag is off
            // in order to restore it later.
            if (existing != null) fx.nameHidden = existing.nameHidden;
            // The copy is parented to this anchor, which LateUpdate moves and turns; as a child of
            // the effect object it is destroyed along with it.
            fx.anchor = new GameObject("anchor").transform;
            fx.anchor.SetParent(fx.transform, false);
            fx.anchor.position = pawn.transform.position;
            // Seeding lastPos and yaw from the current pose keeps the first LateUpdate from
            // reading a jump from the origin as speed.
            fx.lastPos = pawn.transform.position;
            fx.yaw = pawn.transform.eulerAngles.y;
            Active[pawn] = fx;

            Fx.Poof(pawn.transform.position, sound);
            // Only the local player's camera is held, and OnDestroy releases it under the same
            // "copy" key.
            if (pawn.isLocalPlayer && thirdPerson)
                ThirdPersonHold.Hold(pawn, "copy", fx.duration);
        }

        void Update()
        {
            t += Time.deltaTime;
            // Destroying the object runs OnDestroy, which does all the cleanup.
            if (pawn == null || pawn.IsDead || t >= duration)
            {
                Destroy(gameObject);
                return;
            }

            // Build sets built itself, so this block stops after one attempt; until the target is
            // spawned it keeps polling, giving up once t passes 2 s.
            if (!built)
            {
                if (NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity target)
                    && target != null)
                    Build(target);
                else if (t > 2f)
                    built = true;   // they vanished before we could look
            }

            // Keep our own name tag hidden.
            if (Time.time >= nextName)
            {
                nextName = Time.time + 0.5f;
                HideName();
            }
        }

        // The body moves after Update, so the following happens here: stand where the
        // caster stands, face the way they're heading, and play the matching clip.
        void LateUpdate()
        {
            if (pawn == null || anchor == null) return;
            Vector3 p = pawn.transform.position;
            // The floor on dt prevents a division by zero on a zero-length frame.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            // Speed is the frame's displacement over dt; moving 0.05 units in a 0.02 s frame gives
            // 2.5 units/s.
            Vector3 vel = MayuriKit.Flat((p - lastPos) / dt);
            lastPos = p;
            anchor.position = p;

            float target = pawn.transform.eulerAngles.y;
            // A sqrMagnitude above 0.5 means faster than about 0.71 units/s; below that, the copy
            // turns toward the pawn's own facing instead.
            if (vel.sqrMagnitude > 0.5f)
                target = Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg;
            // Turns at most 360 degrees per second, taking the shorter way round.
            yaw = Mathf.MoveTowardsAngle(yaw, target, 360f * dt);
            anchor.rotation = Quaternion.Euler(0f, yaw, 0f);

            // The target weight is speed over 2.5, so 1.25 units/s gives 0.5 and 2.5 or more gives
            // the full move clip; the weight changes by at most 4 per second, so a full swing
            // takes 0.25 s.
            moveWeight = Mathf.MoveTowards(moveWeight, Mathf.Clamp01(vel.magnitude / 2.5f), dt * 4f);
            // The mixer is only valid once Build has created the graph.
            if (mixer.IsValid())
            {
                mixer.SetInputWeight(0, 1f - moveWeight);
                mixer.SetInputWeight(1, moveWeight);
            }
            // Each clip's time is wrapped by hand every frame.
            Loop(idleClip, idle);
            Loop(moveClip, move);
        }

        static void Loop(AnimationClipPlayable p, AnimationClip c)
        {
            // Skips invalid playables, missing clips and clips of 0.01 s or less.
            if (!p.IsValid() || c == null || c.length <= 0.01f) return;
            double time = p.GetTime();
            // Wraps the time back into the clip, so 1.5 s on a 1.2 s clip becomes 0.3 s.
            if (time > c.length) p.SetTime(time % c.length);
        }

        // ------------------------------------------------------------------ the copy

        void HideName()
        {
            // Any exception from the view lookup is swallowed, so the polling in Update carries
            // on.
            try
            {
                var label = pawn.View != null ? pawn.View.PlayerNameText : null;
                // Acts only while the tag is active, so nameHidden records that this effect is the
                // one that switched it off.
                if (label != null && label.gameObject.activeSelf)
                {
                    label.gameObject.SetActive(false);
                    nameHidden = true;
                }
            }
            catch (Exception) { }
        }

        void Build(NetworkIdentity target)
        {
            // Marked built before anything can throw, so a failed copy is not retried every frame.
            built = true;
            try
            {
                Transform source = target.transform;

                // The borrowed body's animator: an NPC's own, or a player's view animator.
                Animator anim = null;
                // An NpcBehaviour takes precedence; only without one is the target treated as a
                // Pawn, trying the view's AnimatorTransform first and the NetworkAnimator's
                // animator second.
                NpcBehaviour npc = target.GetComponent<NpcBehaviour>();
                Pawn borrowedPawn = npc == null ? target.GetComponent<Pawn>() : null;
                if (npc != null) anim = npc.Animator;
                else if (borrowedPawn != null && borrowedPawn.View != null)
                {
                    if (borrowedPawn.View.AnimatorTransform != null)
                        anim = borrowedPawn.View.AnimatorTransform.GetComponent<Animator>();
                    if (anim == null && borrowedPawn.View.NetworkAnimator != null)
                        anim = borrowedPawn.View.NetworkAnimator.animator;
                }

                GameObject snap = null;
                Transform snapHips = null;
                string sm = null;
                Vector3 hipsOff = Vector3.zero;
                Quaternion hipsRot = Quaternion.identity;
                // These defaults serve the baked copy: no hips offset or rotation, and the
                // source's own world scale.
                Vector3 refScale = source.lossyScale;

                if (anim != null)
                {
                    // Returns the copy template, plus sm, which is later used to find the copy's
                    // Animator, and the hips transform.
                    snap = MiniMe.BuildAnimatedCopy(source, anim, out sm, out snapHips);
                }
                if (snap != null)
                {
                    // Both values are taken in the source's rotation frame and applied as the
                    // copy's local pose under the anchor, so the hips keep the same relative
                    // offset whichever way the anchor faces.
                    hipsOff = Quaternion.Inverse(source.rotation) * (snapHips.position - source.position);
                    hipsRot = Quaternion.Inverse(source.rotation) * snapHips.rotation;
                    refScale = snapHips.lossyScale;
                    idle = MiniMe.PickIdleClip(anim);
                    move = PickMoveClip(anim);
                }
                else snap = MiniMe.BuildBaked(source, baked);

                // With nothing copied, built stays true and the effect simply runs out its time
                // with only the name tag hidden.
                if (snap == null) return;

                // The copy is instantiated from the template under the anchor, and the template is
                // then discarded.
                copy = Instantiate(snap, anchor);
                Destroy(snap);
                copy.name = "copy";
                copy.transform.localPosition = hipsOff;
                copy.transform.localRotation = hipsRot;
                copy.transform.localScale = refScale;
                // The baked copy is set on the floor only when no animator was found at all.
                if (anim == null) SitOnFloor();

                // Play the borrowed idle and move clips on the copy's own Animator.
                var copyAnim = sm != null ? MiniMe.Find(copy.transform, sm)?.GetComponent<Animator>() : null;
                if (copyAnim != null)
                {
                    if (idle != null || move != null)
                    {
                        // When only one clip was found, both mixer inputs play it, so the speed
                        // blend still has two inputs.
                        if (idle == null) idle = move;
                        if (move == null) move = idle;
                        graph = PlayableGraph.Create("MOD_Disguise");
                        // In GameTime mode the graph advances with scaled game time, while Loop
                        // keeps the clip times wrapped.
                        graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
                        mixer = AnimationMixerPlayable.Create(graph, 2);
                        idleClip = AnimationClipPlayable.Create(graph, idle);
                        moveClip = AnimationClipPlayable.Create(graph, move);
                        graph.Connect(idleClip, 0, mixer, 0);
                        graph.Connect(moveClip, 0, mixer, 1);
                        // Starts fully on idle; LateUpdate sets the weights from then on.
                        mixer.SetInputWeight(0, 1f);
                        mixer.SetInputWeight(1, 0f);
                        // The output drives the copy's own Animator, not the target's.
                        AnimationPlayableOutput.Create(graph, "disguise", copyAnim).SetSourcePlayable(mixer);
                        graph.Play();
                    }
                }

                // Outside first person the copy is yours to see; inside, your own view stays.
                if (pawn.isLocalPlayer && !thirdPerson)
                    foreach (Renderer r in copy.GetComponentsInChildren<Renderer>(true))
                        r.enabled = false;
            }
            catch (Exception e)
            {
                // On any failure the warning is logged and the effect runs to the end of its time
                // without a copy.
                Plugin.Log.LogWarning("Copy: couldn't copy the target's look: " + e.Message);
            }
        }

        // No animation to follow, so rest on the floor.
        void SitOnFloor()
        {
            // The bounds start empty and are replaced by the first renderer's bounds, so the
            // anchor point itself is not counted in the union.
            bool got = false;
            Bounds b = new Bounds(anchor.position, Vector3.zero);
            foreach (Renderer r in copy.GetComponentsInChildren<Renderer>(true))
            {
                if (!got) { b = r.bounds; got = true; }
                else b.Encapsulate(r.bounds);
            }
            // With no renderers there is nothing to place.
            if (!got) return;
            // Moves the copy up or down so its lowest point meets the anchor height; bounds whose
            // bottom lies 0.3 above the anchor move it down by 0.3.
            copy.transform.position += Vector3.up * (anchor.position.y - b.min.y);
            Vector3 c = b.center;
            // Then slides it horizontally so the centre of the bounds sits over the anchor.
            copy.transform.position += new Vector3(anchor.position.x - c.x, 0f, anchor.position.z - c.z);
        }

        // The likeliest walking or running clip on the animator's controller.
        public static AnimationClip PickMoveClip(Animator anim)
        {
            var rac = anim != null ? anim.runtimeAnimatorController : null;
            if (rac == null) return null;
            AnimationClip best = null;
            // Because bestScore starts at zero, a clip needs a positive score to be chosen, and
            // null comes back when none qualifies.
            int bestScore = 0;
            foreach (AnimationClip c in rac.animationClips)
            {
                if (c == null) continue;
                string n = c.name.ToLowerInvariant();
                // Names are matched as lowercase substrings, and the first keyword matched sets
                // the base score.
                int score = n.Contains("walk") ? 40 : n.Contains("run") ? 36 : n.Contains("move") ? 30
                          : n.Contains("locomotion") ? 28 : n.Contains("jog") ? 26
                          : n.Contains("chase") || n.Contains("sprint") ? 20 : 0;
                if (score == 0) continue;
                // Each unwanted word found subtracts 25 on its own, so Walk_Start scores 15 and
                // Run_Turn_Left scores -14 and drops out.
                foreach (string bad in new[] { "attack", "death", "die", "dead", "hit", "stun", "spawn",
                                               "idle", "turn", "start", "stop", "end", "jump", "fall",
                                               "land", "back", "left", "right", "strafe", "crouch",
                                               "carry", "cast" })
                    if (n.Contains(bad)) score -= 25;
                // A looping Run scores 41 and beats a non-looping Walk at 40.
                if (c.isLooping) score += 5;
                // The strict comparison keeps the first of several equal scores.
                if (score > bestScore) { bestScore = score; best = c; }
            }
            return best;
        }

        void OnDestroy()
        {
            bool replaced = false;
            // Removes the map entry only if it still points at this effect; if another live effect
            // holds it, this one was replaced and leaves the tag and camera hold to that effect.
            if (pawn != null && Active.TryGetValue(pawn, out DisguiseFx cur))
            {
                if (cur == this) Active.Remove(pawn);
                else replaced = cur != null;
            }

            // The graph and the baked meshes are released in every case.
            if (graph.IsValid()) graph.Destroy();
            foreach (Mesh m in baked)
                if (m != null) Destroy(m);
            if (pawn == null || replaced) return;
            try
            {
                // Only a tag that this effect hid on a non-local pawn is turned back on.
                if (nameHidden && pawn.View != null && pawn.View.PlayerNameText != null
                    && !pawn.isLocalPlayer)
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
            }
            catch (Exception) { }
            // The local player's hold under the "copy" key is released, and a soundless poof marks
            // the end.
            if (pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "copy");
            Fx.Poof(pawn.transform.position, default(FMODUnity.EventReference));
        }
    }
}
