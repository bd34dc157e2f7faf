/*
 * Plays a per-pawn staff effect: Begin makes one effect per pawn network id, kept in the static
 * Active map and replacing any earlier one for that pawn. A monkey hops in place, leaps to the
 * hand with a backflip, and when formTime runs out Form swaps it for the staff. Swing and Extend
 * set a move that UpdateStaff plays out frame by frame from moveT; with no move playing, the staff
 * eases toward the idle hand pose. Finish hides everything and the object is destroyed 1.3 s
 * later, OnDestroy drops its map entry, and round start or end destroys every effect.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A little monkey jumps off Hiruzen, lands beside him as the Enma staff, and back flips
    /// upright in his hand. The staff then swings, and extends from it.
    /// </summary>
    internal class HiruzenStaffFx : MonoBehaviour
    {
        // the staff's length behind and ahead of the grip
        private const float Before = 0.5f, Above = 1.7f;

        // the big swinging strike
        private const float SwingTime = 0.32f;

        // the thrust: the staff shoots out and pulls back
        private const float ExtendOut = 0.10f, ExtendHold = 0.10f, ExtendBack = 0.22f;

        /// <summary>
        /// One live effect per pawn netId; a second Begin for the same pawn destroys the first and
        /// takes its slot.
        /// </summary>
        private static readonly Dictionary<uint, HiruzenStaffFx> Active = new Dictionary<uint, HiruzenStaffFx>();
        /// <summary>
        /// Guards the round-event subscription so it happens once; the handlers are never removed.
        /// </summary>
        private static bool listening;

        private Pawn pawn;
        private uint id;
        /// <summary>
        /// t counts from creation and includes the forming phase, so the forming deadline is t
        /// reaching formTime.
        /// </summary>
        private float duration, formTime, t;
        /// <summary>
        /// Once ending is set by Finish, For ignores this effect and Update only counts endT toward
        /// destruction.
        /// </summary>
        private bool formed, ending;
        private float endT;

        private Transform monkey, monkeyHead;
        private Vector3 monkeySpot, leapFrom;
        private bool leaping;
        private readonly List<Transform> tail = new List<Transform>();

        private Transform staff, shaft, buttCap, tipCap, band1, band2, band3;
        private Vector3 dir = Vector3.up;
        /// <summary>
        /// Twelve points sampled along the swing's sweep so far, fed to the swoosh line.
        /// </summary>
        private readonly Vector3[] arc = new Vector3[12];

        private Move move = Move.None;
        /// <summary>
        /// moveT restarts at zero on each Swing or Extend and only advances while a move is set.
        /// </summary>
        private float moveT, moveYaw, moveReach;
        private Vector3 moveEnd;
        /// <summary>
        /// moveHit says whether the move lands on something; moveImpact latches so the impact plays
        /// at most once per move.
        /// </summary>
        private bool moveHit, moveImpact;
        private EventReference impact;

        private Vector3 grip;
        private float ext;
        /// <summary>
        /// False until a real pose is stored; while false the next UpdateStaff snaps straight to
        /// the target instead of easing.
        /// </summary>
        private bool posed;

        private LineRenderer swoosh;
        private float swooshFade;
        private ParticleSystem dust;

        private enum Move
        {
            None,
            Swing,
            Extend
        }

        /// <summary>
        /// Clamps the timings, so a duration of 0.2 becomes 0.5 and a formTime of 0.1 becomes 0.2.
        /// Destroy is deferred, so the old effect's OnDestroy runs after Active[id] already points
        /// at the new one, and its identity check leaves the new entry in place.
        /// </summary>
        public static void Begin(Pawn pawn, float duration, float formTime)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            var id = pawn.netId;
            if (Active.TryGetValue(id, out var old) && old != null) Destroy(old.gameObject);
            var f = new GameObject("MOD_HiruzenStaff").AddComponent<HiruzenStaffFx>();
            f.pawn = pawn;
            f.id = id;
            f.duration = Mathf.Max(0.5f, duration);
            f.formTime = Mathf.Max(0.2f, formTime);
            Active[id] = f;
            f.Build();
        }

        /// <summary>A swing that strikes on the given point.</summary>
        public static void Swing(Pawn pawn, float yaw, float reach, bool hit, EventReference impact)
        {
            // Ignored when the pawn has no effect or its effect is ending. EnsureFormed cuts the
            // monkey phase short, so a strike during forming shows the staff at once; a new move
            // replaces one still playing.
            var f = For(pawn);
            if (f == null) return;
            f.EnsureFormed();
            f.move = Move.Swing;
            f.moveT = 0f;
            f.moveYaw = yaw;
            // Reach is held to at least 1, which also sets the impact point's distance below.
            f.moveReach = Mathf.Max(1f, reach);
            f.moveHit = hit;
            f.moveImpact = false;
            f.impact = impact;
        }

        /// <summary>The staff shooting out on a point, and pulling back.</summary>
        public static void Extend(Pawn pawn, Vector3 end, bool hit, EventReference impact)
        {
            var f = For(pawn);
            if (f == null) return;
            f.EnsureFormed();
            f.move = Move.Extend;
            f.moveT = 0f;
            f.moveEnd = end;
            f.moveHit = hit;
            f.moveImpact = false;
            f.impact = impact;
        }

        /// <summary>
        /// Only starts the fade-out; Update destroys the object about 1.3 s later.
        /// </summary>
        public static void End(uint id)
        {
            if (Active.TryGetValue(id, out var f) && f != null) f.Finish();
        }

        private static HiruzenStaffFx For(Pawn pawn)
        {
            // Null for a null pawn, no entry, a destroyed component or an effect that is already
            // ending.
            return pawn != null && Active.TryGetValue(pawn.netId, out var f) && f != null && !f.ending ? f : null;
        }

        private static void EndAll()
        {
            // Active is cleared straight after, so when each deferred OnDestroy runs its lookup
            // finds nothing to remove.
            foreach (var f in new List<HiruzenStaffFx>(Active.Values))
                if (f != null) Destroy(f.gameObject);
            Active.Clear();
        }

        /// <summary>
        /// Every offset is scaled by this; a pawn scale of 5 gives 3, and a missing pawn gives 1.
        /// </summary>
        private float Size => pawn != null ? Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f) : 1f;

        private void Build()
        {
            var s = Size;
            var flat = pawn.transform.forward.Flat();
            // Falls back to world forward when the pawn's forward is nearly vertical and flattens
            // to almost nothing.
            if (flat.sqrMagnitude < 0.0001f) flat = Vector3.forward;
            flat.Normalize();
            var side = Vector3.Cross(Vector3.up, flat).normalized;

            // The monkey lands a little beside and behind him, on the ground.
            monkeySpot = Combat.GroundBelow(pawn.transform.position + (side * 0.85f + flat * 0.65f) * s + Vector3.up * 0.5f * s, pawn.transform, 2f);

            BuildMonkey(s);
            monkey.position = monkeySpot;
            // Faces the monkey toward the pawn, or along -flat if it somehow sits right on him.
            monkey.rotation = Quaternion.LookRotation((pawn.transform.position - monkeySpot).Flat().sqrMagnitude > 0.0001f
                ? (pawn.transform.position - monkeySpot).Flat().normalized
                : -flat);
            // Starts invisible; UpdateMonkey grows it to full size over the first 0.15 s.
            monkey.localScale = Vector3.zero;
            if (!Fx.GamePoof(monkeySpot + Vector3.up * 0.4f * s, 0.4f)) HiruzenLook.Puff(monkeySpot + Vector3.up * 0.4f * s, s, 18);

            BuildStaff();
            // Stays hidden until Form swaps the monkey for it.
            staff.gameObject.SetActive(false);

            swoosh = Fx.NewLine(transform, "swoosh");
            swoosh.positionCount = arc.Length;
            // Width runs from 0.2 at arc[0], the start of the sweep, to full at the newest end
            // near the staff tip.
            swoosh.widthCurve = AnimationCurve.Linear(0f, 0.2f, 1f, 1f);
            // The trail starts invisible; UpdateStaff gives it alpha and width only while a swing
            // has run.
            Fx.SetLine(swoosh, HiruzenLook.Streak, 0f, 0f);
            dust = Fx.NewParticles(transform, "dust", 120, 0.6f);
        }

        // A small chibi monkey — round head, round body, crossed arms and a long tail.
        private void BuildMonkey(float s)
        {
            monkey = new GameObject("monkey").transform;
            monkey.SetParent(transform, false);
            Material fur = HiruzenLook.FurMat, dark = HiruzenLook.FurDarkMat, pale = HiruzenLook.SkinMat, eye = HiruzenLook.EyeMat;

            // Body
            Fx.Part(monkey, PrimitiveType.Sphere, new Vector3(0f, 0.42f, 0f) * s, new Vector3(0.34f, 0.42f, 0.30f) * s, Vector3.zero, fur);
            Fx.Part(monkey, PrimitiveType.Sphere, new Vector3(0f, 0.40f, 0.08f) * s, new Vector3(0.24f, 0.30f, 0.18f) * s, Vector3.zero, pale);

            // Head
            monkeyHead = new GameObject("head").transform;
            monkeyHead.SetParent(monkey, false);
            monkeyHead.localPosition = new Vector3(0f, 0.78f, 0.02f) * s;
            Fx.Part(monkeyHead, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.30f, 0.28f, 0.28f) * s, Vector3.zero, fur);
            // the pale face
            Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(0f, -0.02f, 0.10f) * s, new Vector3(0.21f, 0.18f, 0.12f) * s, Vector3.zero, pale);
            Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(0f, -0.07f, 0.15f) * s, new Vector3(0.13f, 0.08f, 0.08f) * s, Vector3.zero, pale);
            // a darker brow over the face
            Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.11f) * s, new Vector3(0.22f, 0.06f, 0.08f) * s, Vector3.zero, dark);
            // side takes -1 and then +1, mirroring each limb and facial part across the body.
            for (int side = -1; side <= 1; side += 2)
            {
                // eyes
                Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(side * 0.05f, 0.015f, 0.155f) * s, new Vector3(0.035f, 0.04f, 0.03f) * s, Vector3.zero, eye);
                Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(side * 0.018f, -0.06f, 0.19f) * s, new Vector3(0.015f, 0.012f, 0.012f) * s, Vector3.zero, eye);
                // ears, angled outward
                Fx.Part(monkeyHead, PrimitiveType.Sphere, new Vector3(side * 0.155f, 0.02f, 0f) * s, new Vector3(0.09f, 0.10f, 0.04f) * s, new Vector3(0f, side * 70f, 0f), pale);

                // arms, crossed in front of the chest
                Fx.Bone(monkey, new Vector3(side * 0.15f, 0.60f, 0f) * s, new Vector3(side * 0.25f, 0.38f, 0.06f) * s, 0.06f * s, fur);
                Fx.Bone(monkey, new Vector3(side * 0.25f, 0.38f, 0.06f) * s, new Vector3(side * 0.20f, 0.18f, 0.13f) * s, 0.055f * s, fur);
                Fx.Part(monkey, PrimitiveType.Sphere, new Vector3(side * 0.20f, 0.16f, 0.14f) * s, new Vector3(0.06f, 0.05f, 0.07f) * s, Vector3.zero, pale);
                // legs
                Fx.Bone(monkey, new Vector3(side * 0.10f, 0.25f, 0f) * s, new Vector3(side * 0.16f, 0.13f, 0.08f) * s, 0.07f * s, fur);
                Fx.Bone(monkey, new Vector3(side * 0.16f, 0.13f, 0.08f) * s, new Vector3(side * 0.13f, 0.02f, 0.06f) * s, 0.06f * s, fur);
                Fx.Part(monkey, PrimitiveType.Sphere, new Vector3(side * 0.13f, 0.02f, 0.10f) * s, new Vector3(0.07f, 0.035f, 0.12f) * s, Vector3.zero, pale);
            }

            // The tail, reaching out behind. The vertebrae go light and dark in pairs, so it
            // reads as segmented and tapers away instead of being one round blob.
            for (int i = 0; i < 14; i++)
            {
                // u runs 0 to 1 over the 14 vertebrae, shrinking them from 0.075 to 0.05.
                float u = i / 13f;
                // i % 4 < 2 gives fur, fur, dark, dark, repeating.
                var v = Fx.Part(monkey, PrimitiveType.Sphere, Vector3.zero, Vector3.one * Mathf.Lerp(0.075f, 0.05f, u) * s, Vector3.zero, i % 4 < 2 ? fur : dark).transform;
                tail.Add(v);
            }
            PoseTail(0f);
        }

        private void PoseTail(float time)
        {
            float s = Size;
            for (int i = 0; i < tail.Count; i++)
            {
                float u = (float)i / (tail.Count - 1);
                // Amplitude grows with u, so the base stays put and the tip sways up to 0.06; the
                // u phase offset makes the sway travel along the tail.
                float sway = Mathf.Sin(time * 4f + u * 2.5f) * 0.06f * u;
                // Height rises from 0.28 to 0.70 with u squared, while the backward reach follows
                // a sine that peaks near u 0.56 and then curls in slightly.
                tail[i].localPosition = new Vector3(sway, 0.28f + 0.42f * u * u, -0.14f - 0.28f * Mathf.Sin(u * Mathf.PI * 0.9f)) * s;
            }
        }

        private void BuildStaff()
        {
            staff = new GameObject("staff").transform;
            staff.SetParent(transform, false);
            // All parts are built at unit size; PlaceStaff stretches and places them every frame.
            shaft = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.WoodMat).transform;
            buttCap = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.IronMat).transform;
            tipCap = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.IronMat).transform;
            band1 = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.IronMat).transform;
            band2 = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.IronMat).transform;
            band3 = Fx.Part(staff, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, default, HiruzenLook.IronMat).transform;
        }

        /// <summary>Where the staff is held and which way it points once formed.</summary>
        private void IdlePose(out Vector3 g, out Vector3 d)
        {
            // Hand position and pointing direction computed fresh every call, so the pose tracks
            // the pawn.
            float s = Size;
            Vector3 face = Bones.Facing(pawn);
            Vector3 fwd = face.Flat();
            if (fwd.sqrMagnitude < 0.0001f) fwd = pawn.transform.forward.Flat();
            fwd.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
            // A zero result is treated as no hand, and a point at 1 up, 0.3 to the left and 0.2
            // ahead is used instead.
            g = Bones.Hand(pawn, true);
            // In first person the staff leans along the full view facing, pitch included;
            // otherwise it stands nearly upright, tipped slightly forward. Both lean a little to
            // the pawn's left.
            if (Bones.InFirstPerson(pawn)) d = (face * 0.75f + Vector3.up * 0.6f - side * 0.12f).normalized;
            else d = (fwd * 0.3f + Vector3.up * 0.94f - side * 0.12f).normalized;
            if (g == Vector3.zero) g = pawn.transform.position + (Vector3.up * 1f - side * 0.3f + fwd * 0.2f) * s;
        }

        private Vector3 Chest()
        {
            float s = Size;
            Vector3 fwd = Bones.Facing(pawn).Flat();
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            // The swing pivots here, 1.15 up and 0.2 ahead of the pawn, scaled by Size.
            return pawn.transform.position + Vector3.up * 1.15f * s + fwd.normalized * 0.2f * s;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (ending)
            {
                endT += dt;
                // After Finish the object lingers 1.3 s before it is destroyed.
                if (endT > 1.3f) Destroy(gameObject);
                return;
            }
            // Ends on a missing or dead pawn, and also 2 s past the expected lifetime in case End
            // is never called.
            if (pawn == null || pawn.IsDead || t > formTime + duration + 2f) { Finish(); return; }
            // Until formed only the monkey animates.
            if (!formed) { UpdateMonkey(); return; }
            if (move != Move.None) moveT += dt;
            UpdateStaff(dt);
        }

        private void UpdateMonkey()
        {
            float s = Size;
            float u = t / formTime;
            monkey.localScale = Vector3.one * Mathf.Clamp01(t / 0.15f);
            PoseTail(t);
            if (u < 0.6f)
            {
                // During the first 60% of formTime the monkey hops in place, up to 0.12 high, with
                // a bobbing head.
                monkey.position = monkeySpot + Vector3.up * Mathf.Abs(Mathf.Sin(t * 9f)) * 0.12f * s;
                if (monkeyHead != null) monkeyHead.localRotation = Quaternion.Euler(-15f + 8f * Mathf.Sin(t * 5f), 0f, 10f * Mathf.Sin(t * 3f));
            }
            else
            {
                // leapFrom is latched on the first leap frame, so the start stays fixed while the
                // landing point follows the live hand.
                if (!leaping) { leaping = true; leapFrom = monkey.position; }
                IdlePose(out Vector3 g, out Vector3 _);
                Vector3 land = g - Vector3.up * 0.4f * s;
                // v spans the last 40% of formTime. With formTime 1 at t 0.8, v is 0.5: halfway
                // along, at the 0.6 peak of the hop, and pitched -180 degrees mid-flip.
                float v = Mathf.Clamp01((u - 0.6f) / 0.4f);
                monkey.position = Vector3.Lerp(leapFrom, land, v) + Vector3.up * Mathf.Sin(v * Mathf.PI) * 0.6f * s;
                monkey.rotation = Quaternion.LookRotation((g - leapFrom).Flat().sqrMagnitude > 0.0001f ? (g - leapFrom).Flat().normalized : Vector3.forward)
                    * Quaternion.Euler(-360f * v, 0f, 0f);
            }
            // Formation happens on the frame the leap completes.
            if (u >= 1f) Form();
        }

        private void EnsureFormed()
        {
            // Skipped for a missing pawn, since IdlePose reads it.
            if (!formed && pawn != null) Form();
        }

        private void Form()
        {
            formed = true;
            IdlePose(out Vector3 g, out Vector3 d);
            if (monkey != null) monkey.gameObject.SetActive(false);
            HiruzenLook.Puff(g, Size, 14);
            grip = g;
            dir = d;
            ext = 0f;
            posed = true;
            staff.gameObject.SetActive(true);
            // Snaps straight to the idle pose and places the staff once, so it shows on the
            // forming frame itself.
            PlaceStaff(0.05f);
        }

        private void UpdateStaff(float dt)
        {
            float s = Size;
            // The idle pose is the resting target whenever no move overrides it.
            IdlePose(out Vector3 g, out Vector3 d);
            Vector3 wantGrip = g, wantDir = d;
            float wantExt = 0f;
            bool wanted = false;

            if (move == Move.Swing)
            {
                if (moveT <= SwingTime)
                {
                    // SmoothStep eases the sweep from moveYaw+75 to moveYaw-75; at moveT 0.16 of
                    // 0.32, u is 0.5 and the staff points along moveYaw.
                    float u = Mathf.SmoothStep(0f, 1f, moveT / SwingTime);
                    float yawNow = moveYaw + Mathf.Lerp(75f, -75f, u);
                    wantGrip = Chest();
                    // A +6 degree pitch tips the staff slightly below horizontal.
                    wantDir = Quaternion.Euler(6f, yawNow, 0f) * Vector3.forward;
                    // Extends so the tip sits moveReach from the chest: a reach of 3 at Size 1
                    // gives 1.3 beyond the 1.7 length.
                    wantExt = Mathf.Max(0f, moveReach - Above * s);
                    wanted = true;
                    for (int i = 0; i < arc.Length; i++)
                    {
                        // Point i covers a share of the sweep done so far, so the trail runs from
                        // the starting angle to the current one.
                        float yaw = moveYaw + Mathf.Lerp(75f, -75f, u * i / (arc.Length - 1f));
                        arc[i] = wantGrip + Quaternion.Euler(6f, yaw, 0f) * Vector3.forward * (Above * s + wantExt);
                    }
                    swoosh.SetPositions(arc);
                    swooshFade = 1f;

                    // The impact fires once, at the sweep's midpoint, placed along moveYaw at 60%
                    // of the reach.
                    if (moveHit && !moveImpact && u >= 0.5f)
                    {
                        moveImpact = true;
                        Vector3 at = wantGrip + Quaternion.Euler(0f, moveYaw, 0f) * Vector3.forward * moveReach * 0.6f;
                        Fx.PlayQuiet(impact, at, 0.8f);
                        Fx.Shake(at, 6f, 0.15f);
                    }
                }
                else move = Move.None;
            }
            else if (move == Move.Extend)
            {
                float total = ExtendOut + ExtendHold + ExtendBack;
                if (moveT <= total)
                {
                    // Aims from the idle hand at the target; maxExt lets the tip reach it, so a
                    // target 4 away at Size 1 gives 2.3.
                    Vector3 to = moveEnd - g;
                    float dist = to.magnitude;
                    if (dist > 0.001f) wantDir = to / dist;
                    float maxExt = Mathf.Max(0f, dist - Above * s);
                    // k ramps 0 to 1 over 0.10 s, holds for 0.10 s, then returns over 0.22 s; at
                    // moveT 0.31 it is 0.5.
                    float k = moveT < ExtendOut ? moveT / ExtendOut
                        : moveT < ExtendOut + ExtendHold ? 1f
                        : 1f - (moveT - ExtendOut - ExtendHold) / ExtendBack;
                    wantExt = maxExt * Mathf.Clamp01(k);
                    wanted = true;
                    // Latches at full extension even on a miss; sound, shake and dust come only
                    // with a hit.
                    if (!moveImpact && moveT >= ExtendOut)
                    {
                        moveImpact = true;
                        if (moveHit)
                        {
                            Fx.PlayQuiet(impact, moveEnd, 0.8f);
                            Fx.Shake(moveEnd, 8f, 0.15f);
                            for (int i = 0; i < 14; i++)
                                Fx.Emit(dust, moveEnd, (Random.onUnitSphere - wantDir).normalized * Random.Range(1f, 3.5f), Random.Range(0.08f, 0.2f), Random.Range(0.3f, 0.6f),
                                    i % 3 == 0 ? new Color(1f, 0.85f, 0.55f) : new Color(0.7f, 0.66f, 0.6f, 0.8f));
                        }
                    }
                }
                else move = Move.None;
            }

            // Snaps during a move or before any pose exists; otherwise eases by 1 - e^(-14·dt),
            // about 0.21 per frame at 60 fps, so the speed doesn't depend on frame rate.
            if (wanted || !posed) { grip = wantGrip; dir = wantDir; ext = wantExt; posed = true; }
            else
            {
                float k = 1f - Mathf.Exp(-dt * 14f);
                grip = Vector3.Lerp(grip, wantGrip, k);
                dir = Vector3.Slerp(dir, wantDir, k).normalized;
                ext = Mathf.Lerp(ext, wantExt, k);
            }
            // After a swing the trail fades over 0.25 s; it stays full while the swing runs.
            if (swooshFade > 0f && move != Move.Swing) swooshFade = Mathf.Max(0f, swooshFade - dt / 0.25f);
            Fx.SetLine(swoosh, HiruzenLook.Streak, 0.5f * swooshFade, 0.25f * s * swooshFade);
            PlaceStaff(ext);
        }

        private void PlaceStaff(float extension)
        {
            float s = Size;
            // The butt sits 0.5 behind the grip and the tip Above plus extension ahead, so only
            // the front end grows.
            Vector3 butt = grip - dir * 0.5f * s;
            Vector3 tip = grip + dir * (Above * s + extension);
            float r = 0.075f * s;
            Fx.PlaceBone(shaft, butt, tip, r);
            // The iron caps overlap each end by 0.02, run 0.10 inward and are 1.35 times the shaft
            // radius.
            Fx.PlaceBone(buttCap, butt - dir * 0.02f * s, butt + dir * 0.10f * s, r * 1.35f);
            Fx.PlaceBone(tipCap, tip - dir * 0.10f * s, tip + dir * 0.02f * s, r * 1.35f);
            Fx.PlaceBone(band1, grip + dir * 0.10f * s, grip + dir * 0.16f * s, r * 1.25f);
            Fx.PlaceBone(band2, tip - dir * 0.42f * s, tip - dir * 0.36f * s, r * 1.25f);
            Fx.PlaceBone(band3, butt + dir * 0.26f * s, butt + dir * SwingTime * s, r * 1.25f);
        }

        private void Finish()
        {
            // Repeated calls do nothing, so End, the lifetime check and Update can all reach it.
            if (ending) return;
            ending = true;
            // The parting puff goes at the grip if formed, otherwise at the monkey's middle,
            // otherwise at the object origin.
            Vector3 at = formed ? grip : (monkey != null ? monkey.position + Vector3.up * 0.4f : transform.position);
            if (staff != null) staff.gameObject.SetActive(false);
            if (monkey != null) monkey.gameObject.SetActive(false);
            Fx.SetLine(swoosh, HiruzenLook.Streak, 0f, 0f);
            // The puff is skipped only when the pawn is gone and the staff never formed.
            if (pawn != null || formed) HiruzenLook.Puff(at, Size, 12);
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points at this instance, so a replaced effect
            // can't evict its successor.
            if (Active.TryGetValue(id, out var f) && f == this) Active.Remove(id);
        }
    }
}
