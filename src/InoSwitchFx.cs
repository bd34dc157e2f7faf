using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class InoSwitchFx : MonoBehaviour
    {
        private const int ThreadPoints = 16;
        private const int HaloSegments = 24;

        /// <summary>
        /// Maps each spell to its live effect. OnDestroy removes an entry only while it still
        /// points at that instance, so an older effect that is still fading cannot drop the newer
        /// one that replaced it.
        /// </summary>
        private static readonly Dictionary<Spell, InoSwitchFx> Active = new Dictionary<Spell, InoSwitchFx>();

        private Spell spell;
        private Pawn caster;
        private uint npcId;
        private NpcBehaviour npc;
        /// <summary>
        /// An absolute Time.time deadline, after which LateUpdate calls Finish.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since this effect started, added up in LateUpdate.
        /// </summary>
        private float t;
        /// <summary>
        /// The value of t when Finish ran, or -1 while the effect is still running. It also makes
        /// Finish run only once.
        /// </summary>
        private float endAt = -1f;

        /// <summary>
        /// The Time.time when Top next refreshes the NPC bounds.
        /// </summary>
        private float nextBounds;
        private Bounds bounds;
        /// <summary>
        /// Set when the caster is the local player. Only then are the camera and input taken.
        /// </summary>
        private bool local;

        private bool viewTaken;       // we moved the third-person camera
        /// <summary>
        /// Set before the attempt, so a failing attempt is not retried every frame.
        /// </summary>
        private bool viewTried;
        private bool sprintHooked;     // a sprint press lets the caster go
        /// <summary>
        /// True while a crouch press is held on the caster's input. GiveViewBack releases it.
        /// </summary>
        private bool crouchSent;
        private InputProvider input;

        private readonly Vector3[] pts = new Vector3[ThreadPoints];
        private InoSlumpFx slump;
        private LineRenderer thread;
        private LineRenderer threadCore;
        private LineRenderer halo;
        private ParticleSystem motes;
        private Light glow;

        /// <summary>
        /// A null spell or caster does nothing. Any earlier effect for the same spell starts fading
        /// before the new one takes its dictionary entry.
        /// </summary>
        public static void Begin(Spell spell, Pawn caster, uint npcId, float seconds)
        {
            if (spell == null || caster == null) return;
            InoSwitchFx old;
            if (Active.TryGetValue(spell, out old) && old != null) old.Finish();
            var fx = new GameObject("MOD_InoSwitch").AddComponent<InoSwitchFx>();
            fx.Init(spell, caster, npcId, seconds);
            Active[spell] = fx;
        }

        /// <summary>
        /// Only starts the fade-out. LateUpdate destroys the object once it has faded.
        /// </summary>
        public static void End(Spell spell)
        {
            InoSwitchFx fx;
            if (spell != null && Active.TryGetValue(spell, out fx) && fx != null) fx.Finish();
        }

        private void Init(Spell spell, Pawn caster, uint npcId, float seconds)
        {
            this.spell = spell;
            this.caster = caster;
            this.npcId = npcId;
            // Allows at least 1 s plus 2 s of margin. For example, seconds = 5 gives a deadline 7
            // s from now.
            until = Time.time + Mathf.Max(1f, seconds) + 2f;
            local = caster.isLocalPlayer;
            // The NPC may not be spawned on this client yet. LateUpdate calls Resolve again every
            // frame until it is found.
            Resolve();

            // Everyone sees the caster's body slump.
            slump = InoSlumpFx.Begin(caster);

            // Without Fx.LineMaterial no visuals are made and thread stays null. LateUpdate then
            // still runs its timing and Finish checks but draws nothing.
            if (Fx.LineMaterial != null)
            {
                thread = Fx.NewLine(transform, "thread");
                thread.sharedMaterial = Fx.SoftLine; // a line between two points of air has to soften
                thread.positionCount = ThreadPoints;
                threadCore = Fx.NewLine(transform, "threadCore");
                threadCore.positionCount = ThreadPoints;
                halo = Fx.NewLine(transform, "halo");
                halo.loop = true;
                halo.positionCount = HaloSegments;
                motes = Fx.NewParticles(transform, "motes", 300, -0.1f);
                var lo = new GameObject("glow");
                lo.transform.SetParent(transform, false);
                glow = Fx.AddLight(lo, Fx.InoMind, 5f);
            }

            // If the NPC is unresolved, TakeView returns without marking the attempt. LateUpdate
            // retries during the first 1.5 s.
            if (local) TakeView();
        }

        /// <summary>
        /// Looks up npcId among the client's spawned identities, stopping once found. It also seeds
        /// bounds so the halo and glow have a size before Top first refreshes them.
        /// </summary>
        private void Resolve()
        {
            if (npc != null) return;
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(npcId, out id) && id != null)
                npc = id.GetComponent<NpcBehaviour>();
            if (npc != null) bounds = Transmute.BoundsOf(npc.gameObject);
        }

        private void TakeView()
        {
            if (viewTried || npc == null) return;
            viewTried = true;
            try
            {
                // This return leaves TakeView entirely, so the sprint hook below is skipped too
                // when there is no camera or view authority.
                if (caster.PawnCamera == null || !caster.HasViewAuthority) return;
                var cam = caster.PawnCamera;
                cam.ReleaseCameraTemporary();
                // Counted lock: GiveViewBack decrements it and clears the forced view mode only
                // when the count reaches zero.
                cam.ViewModeOverrideLocks++;
                cam.SetOverrideForceViewMode(PawnCamera.ViewMode.ThirdPerson);
                if (caster.View != null) caster.View.SetLookAtIKWeight(0f, false);
                if (CameraManager.Instance != null) CameraManager.Instance.SetFollowTarget(npc.CameraTargetTransform);
                if (caster.ControllerStateMachine != null && caster.ControllerStateMachine.VisionComponent != null)
                    caster.ControllerStateMachine.VisionComponent.CanFindInteractable = false;
                // Set last, so GiveViewBack restores the camera only when this whole sequence ran.
                viewTaken = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mind Body Switch: couldn't move the camera: " + e.Message);
            }

            try
            {
                input = caster.InputProvider;
                if (input != null && !sprintHooked)
                {
                    input.OnSprintE += OnSprint;
                    sprintHooked = true;
                }
            }
            catch (Exception) { sprintHooked = false; }
        }

        /// <summary>
        /// Ignores releases, presses after Finish, presses in the first 0.3 s, and any repeat once
        /// crouch is held. The crouch stays pressed until GiveViewBack.
        /// </summary>
        private void OnSprint(bool pressed, InputProvider ip)
        {
            if (!pressed || endAt >= 0f || t < 0.3f || crouchSent) return;
            try { ip.ExternalSetCrouchInput(true); crouchSent = true; }
            catch (Exception e) { Plugin.Log.LogWarning("Mind Body Switch: couldn't let go: " + e.Message); }
        }

        /// <summary>
        /// Clears its flags as it goes, so it can run from both Finish and OnDestroy and only the
        /// first call acts.
        /// </summary>
        private void GiveViewBack()
        {
            if (sprintHooked && input != null)
            {
                try { input.OnSprintE -= OnSprint; } catch (Exception) { }
            }
            sprintHooked = false;
            if (crouchSent && input != null) { try { input.ExternalSetCrouchInput(false); } catch (Exception) { } }
            crouchSent = false;
            if (!viewTaken) return;
            viewTaken = false;
            try
            {
                if (caster == null || caster.PawnCamera == null) return;
                var cam = caster.PawnCamera;
                if (caster.HasViewAuthority) cam.TakeCameraTemporary();
                // Clamped so that an unmatched release cannot push the count below zero.
                cam.ViewModeOverrideLocks = Mathf.Max(0, cam.ViewModeOverrideLocks - 1);
                if (cam.ViewModeOverrideLocks <= 0) cam.SetOverrideForceViewMode(null);
                if (caster.HasViewAuthority) cam.SetCurrentViewModeState(false);
                if (caster.View != null) caster.View.SetLookAtIKWeight(1f, false);
                if (caster.ControllerStateMachine != null && caster.ControllerStateMachine.VisionComponent != null)
                    caster.ControllerStateMachine.VisionComponent.CanFindInteractable = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Mind Body Switch: couldn't give the camera back: " + e.Message);
            }
        }

        /// <summary>
        /// Starts the 0.45 s fade by recording endAt. The camera and input are given back at once.
        /// </summary>
        private void Finish()
        {
            if (endAt >= 0f) return;
            endAt = t;
            GiveViewBack(); // the camera comes back before the slump lets go
            // For the local caster the slump is removed instantly. Others see it ease back over
            // 0.4 s.
            if (slump != null) slump.End(local);
            if (npc != null && Fx.LineMaterial != null) Fx.Sparkle(npc.CenterPosition, Fx.InoMind, 1f);
        }

        /// <summary>
        /// Returns a point 0.15 above the top centre of the NPC bounds, refreshing them at most
        /// every 0.3 s. It needs npc to be non-null, which LateUpdate's gone check ensures.
        /// </summary>
        private Vector3 Top()
        {
            if (Time.time >= nextBounds)
            {
                nextBounds = Time.time + 0.3f;
                bounds = Transmute.BoundsOf(npc.gameObject);
            }
            return new Vector3(bounds.center.x, bounds.max.y + 0.15f, bounds.center.z);
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            Resolve();

            // The NPC counts as gone if it is unresolved, killed or inactive.
            bool gone = npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy;
            if (endAt < 0f)
            {
                // A resolved NPC that dies or deactivates ends the effect at once. An unresolved
                // one is tolerated for the first 1.5 s.
                if (caster == null || Time.time >= until || (gone && (npc != null || t > 1.5f)))
                    Finish();
            }
            if (local && !viewTried && endAt < 0f && npc != null && !gone && t < 1.5f) TakeView();

            // Alpha fades in over 0.35 s, then holds at 1. After Finish it falls from 1 over 0.45
            // s; for example, with endAt = 2, at t = 2.225 it is 0.5.
            float a = endAt < 0f ? Mathf.Clamp01(t / 0.35f) : 1f - Mathf.Clamp01((t - endAt) / 0.45f);
            // OnDestroy handles the cleanup.
            if (endAt >= 0f && a <= 0f) { Destroy(gameObject); return; }
            if (thread == null || caster == null || gone) return;

            // The caster's vertical scale, clamped to 0.2–3, scales the sideways ripple.
            float g = Mathf.Clamp(caster.transform.lossyScale.y, 0.2f, 3f);
            var from = Bones.Position(caster, HumanBodyBones.Head);
            var to = Top();

            // A thread runs between the two heads, bowing upward more with distance
            // and rippling sideways.
            var d = to - from;
            // A horizontal direction perpendicular to the thread. A near-vertical thread makes the
            // cross product vanish, so world right is used instead.
            var across = Vector3.Cross(d.normalized, Vector3.up);
            if (across.sqrMagnitude < 0.001f) across = Vector3.right;
            across.Normalize();
            // The height of the upward bow: 0.15 per metre, capped at 1.5. For example, heads 4 m
            // apart bow by 0.6.
            float droop = Mathf.Min(1.5f, d.magnitude * 0.15f);
            for (int i = 0; i < ThreadPoints; i++)
            {
                // u runs from 0 to 1 inclusive. The bow is zero at both ends, but the ripple is
                // not, so the ends wobble slightly.
                float u = i / (float)(ThreadPoints - 1);
                pts[i] = from + d * u
                    + Vector3.up * (Mathf.Sin(u * Mathf.PI) * droop)
                    + across * Mathf.Sin((u * 10f - t * 6f)) * 0.06f * g;
            }
            thread.SetPositions(pts);
            threadCore.SetPositions(pts);
            // Pulse varies between 0.5 and 1.
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * 5f);
            Fx.SetLine(thread, Fx.InoMind, 0.35f * a * pulse, 0.08f);
            Fx.SetLine(threadCore, Fx.InoMindCore, 0.6f * a * pulse, 0.02f);

            // A turning halo over the top of the creature.
            float r = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z) * 0.6f, 0.25f, 1.4f);
            for (int i = 0; i < HaloSegments; i++)
            {
                // The ring turns at 1.5 rad/s. The sin(aa * 3) term ripples it vertically three
                // times around.
                float aa = i / (float)HaloSegments * Mathf.PI * 2f + t * 1.5f;
                halo.SetPosition(i, to + new Vector3(Mathf.Cos(aa) * r, Mathf.Sin(aa * 3f + t * 4f) * 0.05f, Mathf.Sin(aa) * r));
            }
            Fx.SetLine(halo, Fx.InoMind, 0.7f * a, 0.045f);

            if (glow != null)
            {
                // Follows the bounds, which only change when Top refreshes them.
                glow.transform.position = bounds.center;
                glow.intensity = 2f * a * pulse;
            }

            // Per-frame odds of deltaTime * 18 give about 18 motes per second at normal frame
            // rates. None are emitted after Finish.
            if (endAt < 0f && UnityEngine.Random.value < Time.deltaTime * 18f)
            {
                // A random point inside the ellipsoid spanned by the bounds extents.
                var p = bounds.center + Vector3.Scale(UnityEngine.Random.insideUnitSphere, bounds.extents);
                Fx.Emit(motes, p, Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f),
                    UnityEngine.Random.Range(0.05f, 0.1f), UnityEngine.Random.Range(0.5f, 0.9f),
                    UnityEngine.Random.value < 0.7f ? Fx.InoMind : Color.white);
            }
        }

        /// <summary>
        /// Runs however the object is destroyed. GiveViewBack does nothing if it already ran.
        /// </summary>
        private void OnDestroy()
        {
            GiveViewBack();
            if (slump != null) slump.End(true);
            InoSwitchFx cur;
            if (spell != null && Active.TryGetValue(spell, out cur) && cur == this) Active.Remove(spell);
        }
    }

    /// <summary>
    /// The late execution order makes this LateUpdate run after default-order scripts. Each bend is
    /// then multiplied onto the bone's current rotation.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    internal class InoSlumpFx : MonoBehaviour
    {
        // The spine, neck and head, from the feet up. The head bends furthest.
        private static readonly HumanBodyBones[] Chain = { HumanBodyBones.Spine, HumanBodyBones.Chest, HumanBodyBones.Neck, HumanBodyBones.Head };
        /// <summary>
        /// Degrees per bone, indexed like Chain.
        /// </summary>
        private static readonly float[] Bend = { 24f, 20f, 18f, 30f };

        /// <summary>
        /// Filled in Chain order. A missing bone is null and is skipped.
        /// </summary>
        private readonly Transform[] bones = new Transform[4];
        private Pawn pawn;
        private float t;
        private float endAt = -1f;
        private float swayPhase;

        public static InoSlumpFx Begin(Pawn pawn)
        {
            var ino = new GameObject("MOD_InoSlump").AddComponent<InoSlumpFx>();
            ino.pawn = pawn;
            // A random phase from 0 to 6 radians, so separate slumps do not sway in step.
            ino.swayPhase = UnityEngine.Random.value * 6f;
            for (int i = 0; i < Chain.Length; i++) ino.bones[i] = Bones.Get(pawn, Chain[i]);
            return ino;
        }

        public void End(bool instant)
        {
            // Unity's overloaded equality treats a destroyed component as null, so a repeated End
            // from InoSwitchFx does nothing.
            if (this == null) return;
            if (instant) { Destroy(gameObject); return; }
            if (endAt < 0f) endAt = t;
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // Eases in with SmoothStep over 0.5 s. After End it falls linearly to zero over 0.4 s.
            float k = endAt < 0f ? Mathf.SmoothStep(0f, 1f, t / 0.5f) : 1f - Mathf.Clamp01((t - endAt) / 0.4f);
            if (endAt >= 0f && k <= 0f) { Destroy(gameObject); return; }
            // Starts easing out on its own after 120 s.
            if (endAt < 0f && t > 120f) endAt = t;

            // Bend about the pawn's own right-left axis.
            Vector3 lean = pawn.transform.right;
            // A small sway on the head so the slump isn't frozen.
            float sway = Mathf.Sin(t * 1.3f + swayPhase) * 3f;
            for (int i = 0; i < bones.Length; i++)
            {
                var b = bones[i];
                if (b == null) continue;
                // The head adds a ±3° sway, scaled by k like the bend. At full strength the head
                // bends 27–33°.
                b.rotation = Quaternion.AngleAxis((Bend[i] + (Chain[i] == HumanBodyBones.Head ? sway : 0f)) * k, lean) * b.rotation;
            }
        }
    }
}
