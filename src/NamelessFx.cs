using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;

namespace JujutsuWand
{
    // ================================================================ the effects of Nameless moves

    /// <summary>Perfection's shard fan and hit streaks.</summary>
    internal class NamelessShatterFx : MonoBehaviour
    {
        private ParticleSystem shards;
        private LineRenderer[] streaks;
        private Vector3 from;
        private NpcBehaviour target;
        private float t;

        public void Init(Vector3 at, uint targetId)
        {
            from = at; transform.position = at;
            target = Fx.NpcById(targetId);
            shards = Fx.NewParticles(transform, "shards", 120, 0.6f);
            for (int i = 0; i < 40; i++)
            {
                Vector3 v = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f);
                // Every shard leaves with at least 0.5 of upward speed.
                v.y = Mathf.Abs(v.y) + 0.5f;                  // mostly outward-up
                Fx.Emit(shards, at + UnityEngine.Random.insideUnitSphere * 0.2f, v,
                    UnityEngine.Random.Range(0.03f, 0.08f), UnityEngine.Random.Range(0.5f, 1f),
                    UnityEngine.Random.value < 0.5f ? Fx.NamelessGlass : new Color(1f, 1f, 1f, 0.9f));
            }
            if (target != null)
            {
                streaks = new LineRenderer[4];
                for (int i = 0; i < streaks.Length; i++)
                {
                    LineRenderer l = Fx.NewLine(transform, "streak" + i);
                    l.sharedMaterial = Fx.SoftLine;
                    streaks[i] = l;
                }
            }
            // Streaks are gone by 0.55 s and shards live at most 1 s, so 1.3 s outlasts both.
            Destroy(gameObject, 1.3f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // With no target found, there are no streaks to drive.
            if (streaks == null) { return; }
            bool alive = target != null && !target.IsKilled;
            // A dead or missing target collapses the streaks onto the start and hides them.
            Vector3 to = alive ? target.CenterPosition : from;
            for (int i = 0; i < streaks.Length; i++)
            {
                LineRenderer l = streaks[i];
                if (l == null) { continue; }
                // Streaks start 0.04 s apart and take 0.18 s to arrive. The fourth starts at 0.12
                // s and lands at 0.30 s.
                float startAt = i * 0.04f;
                float grow = Mathf.Clamp01((t - startAt) / 0.18f);
                // The jitter depends only on the index, so each streak keeps a fixed offset of up
                // to 0.25. The offset shrinks to 40% at the target.
                Vector3 jitter = new Vector3(Mathf.Sin(i * 2.1f), Mathf.Cos(i * 1.7f), Mathf.Sin(i * 3.3f)) * 0.25f;
                Vector3 tip = Vector3.Lerp(from + jitter, to + jitter * 0.4f, grow);
                // The tail trails 0.35 of the way behind the tip, so a streak is a moving dash,
                // not a full line.
                Vector3 tail = Vector3.Lerp(from + jitter, to + jitter * 0.4f, Mathf.Max(0f, grow - 0.35f));
                l.SetPosition(0, tail); l.SetPosition(1, tip);
                // A streak fades over 0.25 s once it arrives. It has zero width before its start.
                float fade = alive ? 1f - Mathf.Clamp01((t - startAt - 0.18f) / 0.25f) : 0f;
                Fx.SetLine(l, Fx.NamelessGlass, 0.9f * fade * (grow > 0f ? 1f : 0f), 0.04f);
            }
        }
    }

    /// <summary>Nagini -- for its bearer, the snake wears the camera.  Every
    /// client still sees the snake itself: a head, a body that follows the
    /// path sent over the network, two eyes.</summary>
    internal class NamelessSnakeFx : MonoBehaviour
    {
        private static readonly Dictionary<int, NamelessSnakeFx> Active = new Dictionary<int, NamelessSnakeFx>();
        private const int Segments = 14;
        private const float Spacing = 0.22f;

        private Pawn caster;
        private int castId;
        private float speed;
        private float until;
        private bool local;
        private bool viewTaken;
        private bool ending;
        private float endAt;
        private int incomingVersion = -1;
        private float t;

        private Transform headT;
        private readonly List<Transform> body = new List<Transform>();
        private Transform eye;

        private readonly List<Vector3> trail = new List<Vector3>();
        private Vector3[] path;
        private float[] dist;
        private float s;
        private Vector3 head;
        private Vector3 facing = Vector3.forward;

        // The path arrives across several lines, because a cast string is
        // not as long as the corridor.
        private Vector3[] incoming;
        private int incomingCount;
        private int got;

        public static void Begin(Pawn caster, int castId, float speed, float seconds, Vector3 at)
        {
            NamelessSnakeFx old;
            // Destroy is deferred, so the old snake's OnDestroy runs after the new one is stored
            // under the same castId. Its me == this check then leaves the new entry alone.
            if (Active.TryGetValue(castId, out old) && old != null) { old.GiveViewBack(); Destroy(old.gameObject); }
            NamelessSnakeFx s = new GameObject("MOD_NamelessSnake").AddComponent<NamelessSnakeFx>();
            s.Init(caster, castId, speed, seconds, at);
            Active[castId] = s;
        }
        public static void Point(int castId, int index, int count, int version, Vector3 p)
        {
            NamelessSnakeFx s; if (Active.TryGetValue(castId, out s) && s != null) { s.AddPoint(index, count, version, p); }
        }
        public static void Bite(int castId, Vector3 at)
        {
            NamelessSnakeFx s; if (Active.TryGetValue(castId, out s) && s != null) { s.Lunge(at); }
        }
        public static void End(int castId)
        {
            NamelessSnakeFx s; if (Active.TryGetValue(castId, out s) && s != null) { s.Finish(); }
        }

        private void Init(Pawn caster, int castId, float speed, float seconds, Vector3 at)
        {
            this.caster = caster; this.castId = castId;
            this.speed = Mathf.Max(0.5f, speed);
            // The snake lives at least 3 s, which is the cast time plus 2 s of slack.
            this.until = Time.time + Mathf.Max(1f, seconds) + 2f;
            local = caster != null && caster.isLocalPlayer;
            head = at;
            // The trail is pre-filled with the spawn point so Place can index it before the snake
            // has moved.
            for (int i = 0; i < Segments; i++) { trail.Add(at); }
            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;

            // Without a line material only a bare head is made and body stays empty. The eye still
            // needs a parent.
            if (Fx.LineMaterial != null) { Build(); }
            else
            {
                headT = new GameObject("head").transform;
                headT.SetParent(transform, false);
            }
            // The camera follows a point a little above and behind the head.
            eye = new GameObject("eye").transform;
            eye.SetParent(headT, false);
            eye.localPosition = new Vector3(0f, 0.35f, -0.6f);

            Place();
            // Only the caster's own client moves its camera. Others just see the snake.
            if (local) { TakeView(); }
        }

        private readonly List<Material> mats = new List<Material>();
        private Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow);
            if (m != null) { mats.Add(m); }
            return m;
        }

        /// <summary>The serpent itself: a green head, then a body that tapers
        /// towards the tip of its tail.</summary>
        private void Build()
        {
            Material skin = Mat(Fx.NamelessSnake, 0.05f), belly = Mat(Fx.NamelessSnakeBelly, 0.05f),
                     eyeMat = Mat(new Color(1f, 0.7f, 0.15f, 1f), 1.2f);
            headT = new GameObject("head").transform;
            headT.SetParent(transform, false);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(0f, 0.11f, 0.06f), new Vector3(0.26f, 0.16f, 0.36f), Vector3.zero, skin);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(0f, 0.07f, 0.08f), new Vector3(0.20f, 0.08f, 0.30f), Vector3.zero, belly); // the jaw
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(0.09f, 0.16f, 0.14f), Vector3.one * 0.05f, Vector3.zero, eyeMat);
            Fx.Part(headT, PrimitiveType.Sphere, new Vector3(-0.09f, 0.16f, 0.14f), Vector3.one * 0.05f, Vector3.zero, eyeMat);
            for (int i = 0; i < Segments; i++)
            {
                float u = 1f - i / (float)Segments;          // 1 at the head, 0 at the tip
                Transform t = new GameObject("seg" + i).transform;
                t.SetParent(transform, false);
                // The width peaks mid-body and thins at both ends. For example, w is about 0.087
                // behind the head, 0.22 at i = 7 and 0.13 at i = 13.
                float w = Mathf.Lerp(0.07f, Spacing, Mathf.Sin(u * Mathf.PI * 0.9f + 0.2f));
                Fx.Part(t, PrimitiveType.Sphere, new Vector3(0f, w * 0.5f, 0f), new Vector3(w, w * 0.75f, Spacing * 1.6f), Vector3.zero, skin);
                Fx.Part(t, PrimitiveType.Sphere, new Vector3(0f, w * 0.3f, 0f), new Vector3(w * 0.8f, w * 0.4f, Spacing * 1.5f), Vector3.zero, belly);
                body.Add(t);
            }
        }

        /// <summary>One point of the snake's path.</summary>
        private void AddPoint(int index, int count, int version, Vector3 p)
        {
            // A new version, or index 0, throws away any half-received path and starts a new
            // buffer of 2 to 64 points.
            if (version != incomingVersion || index == 0)
            {
                incomingVersion = version;
                incomingCount = Mathf.Clamp(count, 2, 64);
                incoming = new Vector3[incomingCount];
                got = 0;
            }
            if (index < 0 || index >= incomingCount) { return; }
            incoming[index] = p;
            // Arrivals are counted, not distinct indices, so a repeated index counts again towards
            // completion.
            got++;
            if (got < incomingCount) { return; }

            // Complete.  Distance along the path is what the head is placed by.
            path = incoming;
            dist = new float[path.Length];
            // dist holds cumulative length. For example, points (0,0,0), (3,0,0), (3,4,0) give 0,
            // 3, 7.
            for (int i = 1; i < path.Length; i++) { dist[i] = dist[i - 1] + Vector3.Distance(path[i - 1], path[i]); }
            s = 0f;
        }

        private void Lunge(Vector3 at)
        {
            // While a path is set, the next Update puts the head back at At(s). The lunge then
            // shows mainly as a turn in facing.
            head = Vector3.Lerp(head, at, 0.6f);
            if (Fx.LineMaterial != null)
            {
                Fx.Sparkle(at, new Color(0.5f, 0.9f, 0.3f, 1f), 0.6f);
            }
        }

        /// <summary>A point distance <paramref name="d"/> along the path.</summary>
        private Vector3 At(float d)
        {
            if (path == null || path.Length == 0) { return head; }
            if (d <= 0f) { return path[0]; }
            for (int i = 1; i < path.Length; i++)
            {
                if (d <= dist[i])
                {
                    float seg = dist[i] - dist[i - 1];
                    // Zero-length segments return the far point instead of dividing by nearly
                    // zero.
                    return Vector3.Lerp(path[i - 1], path[i], seg > 0.0001f ? (d - dist[i - 1]) / seg : 1f);
                }
            }
            // Past the end the head stays on the last point until the snake times out.
            return path[path.Length - 1];
        }

        private void Update()
        {
            t += Time.deltaTime;
            // If the caster disappears, the snake ends after 1 s.
            if (!ending && (Time.time >= until || (caster == null && t > 1f))) { Finish(); }
            if (ending)
            {
                float fade = 1f - Mathf.Clamp01((Time.time - endAt) / 0.5f);
                // The scale is floored at 0.01 so it never reaches zero before the object is
                // destroyed.
                transform.localScale = Vector3.one * Mathf.Max(0.01f, fade);
                if (fade <= 0f) { Destroy(gameObject); }
                return;
            }
            if (path != null)
            {
                s += speed * Time.deltaTime;
                Vector3 to = At(s);
                // The height difference is dropped so the head only turns horizontally, at a rate
                // of 10 per second.
                Vector3 ahead = to - head; ahead.y = 0f;
                if (ahead.sqrMagnitude > 0.00001f) { facing = Vector3.Slerp(facing, ahead.normalized, Mathf.Clamp01(Time.deltaTime * 10f)); }
                head = to;
            }
            Place();
        }

        /// <summary>The head at the front of the trail; each segment a little
        /// further back, a little behind the last one.</summary>
        private void Place()
        {
            if (headT == null) { return; }
            headT.position = head;
            if (facing.sqrMagnitude > 0.0001f) { headT.rotation = Quaternion.LookRotation(facing, Vector3.up); }

            // 0.0121 is 0.11 squared, half of Spacing. A trail point is added each time the head
            // has moved more than 0.11, and at most 16 are kept.
            if ((trail[0] - head).sqrMagnitude > 0.0121f)
            {
                trail.Insert(0, head);
                if (trail.Count > Segments + 2) { trail.RemoveAt(trail.Count - 1); }
            }
            for (int i = 0; i < body.Count; i++)
            {
                Transform t = body[i];
                // Segment i sits on trail[i + 1], clamped to the last point while the trail is
                // short.
                Vector3 point = trail[Mathf.Min(i + 1, trail.Count - 1)];
                // Look back along the body: from itself to the bit it follows.
                Vector3 back = (i == 0 ? head : body[i - 1].position) - point; back.y = 0f;
                Vector3 side = back.sqrMagnitude > 0.00001f ? Vector3.Cross(Vector3.up, back.normalized) : Vector3.right;
                // Each segment lags 0.7 rad behind the one in front, so a 0.05 sideways wave runs
                // down the body.
                t.position = point + side * Mathf.Sin(this.t * 8f - i * 0.7f) * 0.05f;   // slithering
                if (back.sqrMagnitude > 0.00001f) { t.rotation = Quaternion.LookRotation(back.normalized, Vector3.up); }
            }
        }

        // ---------------------------------------------------------- the camera

        private void TakeView()
        {
            try
            {
                if (caster == null || caster.PawnCamera == null || !caster.HasViewAuthority) { return; }
                PawnCamera cam = caster.PawnCamera;
                cam.ReleaseCameraTemporary();
                cam.ViewModeOverrideLocks++;
                cam.SetOverrideForceViewMode(PawnCamera.ViewMode.ThirdPerson);
                if (caster.View != null) { caster.View.SetLookAtIKWeight(0f, false); }
                if (CameraManager.Instance != null) { CameraManager.Instance.SetFollowTarget(eye); }
                if (caster.ControllerStateMachine != null && caster.ControllerStateMachine.VisionComponent != null)
                {
                    caster.ControllerStateMachine.VisionComponent.CanFindInteractable = false;
                }
                // Set only after every step ran, so GiveBack runs only for a borrow that
                // completed.
                viewTaken = true;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Nagini: couldn't move the camera: " + e.Message); }
        }

        private void GiveViewBack()
        {
            if (!viewTaken) { return; }
            // Cleared first, so Finish followed by OnDestroy returns the camera once.
            viewTaken = false;
            NamelessView.GiveBack(caster, "Nagini");
        }

        private void Finish()
        {
            if (this == null || ending) { return; }     // this == null checks : scene change can have already destroyed us
            ending = true; endAt = Time.time;
            GiveViewBack();
        }

        private void OnDestroy()
        {
            // These are static events, so without unhooking they would keep calling Finish on a
            // dead object.
            RoundEvents.Started -= Finish; RoundEvents.Ended -= Finish;
            GiveViewBack();
            NamelessSnakeFx me; if (Active.TryGetValue(castId, out me) && me == this) { Active.Remove(castId); }
            // The materials are made per snake by Mat and belong to it.
            foreach (Material m in mats) { if (m != null) { Destroy(m); } }
        }
    }

    /// <summary>Gives the camera back to the bearer after a move has
    /// borrowed it.</summary>
    internal static class NamelessView
    {
        /// <summary>Give the camera back to whoever it was with.</summary>
        public static void GiveBack(Pawn caster, string what)
        {
            try
            {
                if (caster == null || caster.PawnCamera == null) { return; }
                PawnCamera cam = caster.PawnCamera;
                if (caster.HasViewAuthority) { cam.TakeCameraTemporary(); }
                // The lock count is shared by every move that borrows the camera, so the forced
                // view mode is cleared only when the last borrower returns it. Clamping at zero
                // keeps an extra return from driving the count negative.
                cam.ViewModeOverrideLocks = Mathf.Max(0, cam.ViewModeOverrideLocks - 1);
                if (cam.ViewModeOverrideLocks <= 0) { cam.SetOverrideForceViewMode(null); }
                if (caster.HasViewAuthority) { cam.SetCurrentViewModeState(handsFov: false); }
                if (caster.View != null) { caster.View.SetLookAtIKWeight(1f, false); }
                if (caster.ControllerStateMachine != null && caster.ControllerStateMachine.VisionComponent != null)
                {
                    caster.ControllerStateMachine.VisionComponent.CanFindInteractable = true;
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning(what + ": couldn't give the camera back: " + e.Message); }
        }
    }

    /// <summary>Control of the Imperio target while the bearer wears its
    /// body: the target's head becomes the view, really the real camera on
    /// it.</summary>
    internal class NamelessImperioFx : MonoBehaviour
    {
        private static readonly Dictionary<int, NamelessImperioFx> Active = new Dictionary<int, NamelessImperioFx>();
        private const int ThreadPoints = 14;

        private Pawn caster;
        private uint npcId;
        private NpcBehaviour npc;
        private int castId;
        private float until;
        private float t, endAt = -1f;
        private bool local;
        private bool viewTaken;
        private bool viewTried;
        private bool sprintHooked;
        private bool crouchSent;
        private InputProvider input;
        private InoSlumpFx slump;

        private LineRenderer thread;
        private readonly Vector3[] pts = new Vector3[ThreadPoints];
        private ParticleSystem haze;
        private Light glow;

        public static void Begin(Pawn caster, uint npcId, float seconds, int castId)
        {
            // Unlike the snake, the old effect is finished rather than destroyed, so it fades out
            // beside the new one until its own OnDestroy. That OnDestroy skips removal once the
            // entry points elsewhere.
            NamelessImperioFx old; if (Active.TryGetValue(castId, out old) && old != null) { old.Finish(); }
            NamelessImperioFx f = new GameObject("MOD_NamelessImperio").AddComponent<NamelessImperioFx>();
            f.Init(caster, npcId, seconds, castId);
            Active[castId] = f;
        }
        public static void End(int castId)
        {
            NamelessImperioFx f; if (Active.TryGetValue(castId, out f) && f != null) { f.Finish(); }
        }

        private void Init(Pawn caster, uint npcId, float seconds, int castId)
        {
            this.caster = caster; this.npcId = npcId; this.castId = castId;
            this.until = Time.time + Mathf.Max(1f, seconds) + 2f;
            local = caster.isLocalPlayer;
            npc = Fx.NpcById(npcId);
            slump = InoSlumpFx.Begin(caster);
            RoundEvents.Started += Finish;
            RoundEvents.Ended += Finish;

            if (Fx.LineMaterial != null)
            {
                thread = Fx.NewLine(transform, "thread");
                thread.sharedMaterial = Fx.SoftLine;
                thread.positionCount = ThreadPoints;
                haze = Fx.NewParticles(transform, "haze", 200, -0.05f);
                GameObject g = new GameObject("glow"); g.transform.SetParent(transform, false);
                glow = Fx.AddLight(g, Fx.NamelessImperio, 4f);
            }

            if (local) { TakeView(); }
        }

        private void TakeView()
        {
            // Only one attempt is made. While the npc is not yet found, the method returns before
            // viewTried is set, and LateUpdate tries again during the first 1.5 s.
            if (viewTried || npc == null) { return; }
            viewTried = true;
            try
            {
                if (caster.PawnCamera == null || !caster.HasViewAuthority) { return; }
                PawnCamera cam = caster.PawnCamera;
                cam.ReleaseCameraTemporary();
                cam.ViewModeOverrideLocks++;
                cam.SetOverrideForceViewMode(PawnCamera.ViewMode.ThirdPerson);
                if (caster.View != null) { caster.View.SetLookAtIKWeight(0f, false); }
                if (CameraManager.Instance != null) { CameraManager.Instance.SetFollowTarget(npc.CameraTargetTransform); }
                if (caster.ControllerStateMachine != null && caster.ControllerStateMachine.VisionComponent != null)
                {
                    caster.ControllerStateMachine.VisionComponent.CanFindInteractable = false;
                }
                viewTaken = true;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Imperio: couldn't move the camera: " + e.Message); }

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

        /// <summary>Pressing sprint lets go of the puppet: it sends a crouch
        /// press, once.</summary>
        private void OnSprint(bool pressed, InputProvider ip)
        {
            // Presses in the first 0.3 s, after the end, or after one crouch was sent are ignored.
            if (!pressed || endAt >= 0f || t < 0.3f || crouchSent) { return; }
            try { ip.ExternalSetCrouchInput(true); crouchSent = true; }
            catch (Exception e) { Plugin.Log.LogWarning("Imperio: couldn't let go: " + e.Message); }
        }

        private void GiveViewBack()
        {
            if (sprintHooked && input != null)
            {
                try { input.OnSprintE -= OnSprint; } catch (Exception) { }     // <-- swallow errors, do not spill into scene
            }
            sprintHooked = false;
            // The crouch sent on sprint stays held until it is released here.
            if (crouchSent && input != null) { try { input.ExternalSetCrouchInput(false); } catch (Exception) { } } // <-- swallow errors, do not spill into scene
            crouchSent = false;
            if (!viewTaken) { return; }
            viewTaken = false;
            NamelessView.GiveBack(caster, "Imperio");
        }

        private void Finish()
        {
            // endAt is on this component's clock t, not Time.time, and -1 means still running.
            if (this == null || endAt >= 0f) { return; }   // <-- this == null is intentional, scene change can have already destroyed us
            endAt = t;
            GiveViewBack();
            if (slump != null) { slump.End(local); }
            slump = null;
            if (npc != null && Fx.LineMaterial != null) { Fx.Sparkle(npc.CenterPosition, Fx.NamelessImperio, 1f); }
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (npc == null) { npc = Fx.NpcById(npcId); }
            bool dead = npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy;

            // The 1.5 s grace gives the npc lookup time to resolve before a missing target ends
            // the move.
            if (endAt < 0f && (caster == null || Time.time >= until || (dead && t > 1.5f))) { Finish(); }
            if (local && !viewTried && endAt < 0f && !dead && t < 1.5f) { TakeView(); }

            // The effect fades in over 0.35 s and out over 0.45 s.
            float fade = endAt < 0f ? Mathf.Clamp01(t / 0.35f) : 1f - Mathf.Clamp01((t - endAt) / 0.45f);
            if (endAt >= 0f && fade <= 0f) { Destroy(gameObject); return; }
            if (thread == null || caster == null || dead) { return; }

            // a loose thread from the bearer's head to just above the
            // target's middle, a little sagging, waving
            Vector3 a = Bones.Position(caster, HumanBodyBones.Head);
            Vector3 b = npc.CenterPosition + Vector3.up * 0.4f;
            Vector3 d = b - a;
            for (int i = 0; i < ThreadPoints; i++)
            {
                float u = i / (float)(ThreadPoints - 1);
                // The sag peaks mid-thread at 12% of the distance, up to 1.2. For example, 5 units
                // gives 0.6.
                pts[i] = a + d * u
                    + Vector3.up * (Mathf.Sin(u * Mathf.PI) * Mathf.Min(1.2f, d.magnitude * 0.12f))
                    + Vector3.right * (Mathf.Sin(u * 9f - t * 5f) * 0.04f);
            }
            thread.SetPositions(pts);
            // The width pulses between 0.3 and 0.4 times the fade.
            Fx.SetLine(thread, Fx.NamelessImperio, 0.4f * fade * (0.75f + 0.25f * Mathf.Sin(t * 4f)), 0.05f);

            if (glow != null) { glow.transform.position = npc.CenterPosition; glow.intensity = 1.6f * fade; }
            // This averages about 20 haze particles a second, whatever the frame rate.
            if (endAt < 0f && UnityEngine.Random.value < Time.deltaTime * 20f)
            {
                Vector3 p = npc.CenterPosition + UnityEngine.Random.insideUnitSphere * 0.7f;
                Fx.Emit(haze, p, Vector3.up * UnityEngine.Random.Range(0.1f, 0.4f), UnityEngine.Random.Range(0.15f, 0.3f),
                    UnityEngine.Random.Range(0.6f, 1.1f), new Color(Fx.NamelessImperio.r, Fx.NamelessImperio.g, Fx.NamelessImperio.b, 0.35f));
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish; RoundEvents.Ended -= Finish;
            GiveViewBack();
            // Only reached when Finish never ran, since Finish clears slump.
            if (slump != null) { slump.End(true); }
            NamelessImperioFx me; if (Active.TryGetValue(castId, out me) && me == this) { Active.Remove(castId); }
        }
    }
}
