/*
 * Builds a per-pawn visual effect out of primitive parts under its own GameObject, then each frame
 * follows the pawn, grows the model in, animates the hull, legs and a curved segmented tail, and
 * later shrinks it away before destroying itself. The static Begin, End and Stab methods find the
 * instance for a pawn netId in the shared Active dictionary, so the dictionary holds at most one
 * entry per pawn id. Finish switches the instance into its ending state and unregisters it, after
 * which LateUpdate runs the shrink and destroys the object. Stab records a time and a local target
 * that PoseTail plays out as a 0.75-second strike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using Mirror;

namespace JujutsuWand
{
    /// Детальная модель формы Хируко: лакированный корпус с рядами пластин,
    /// четыре ноги и хвост из сегментов с жалом, который может наносить удар.
    internal class SasoriHirukoFx : MonoBehaviour
    {
        /// <summary>
        /// Pawn netId captured in Init, so the dictionary entry can still be removed after the pawn
        /// reference becomes null.
        /// </summary>
        private uint id;
        private Pawn pawn;
        /// <summary>
        /// Time.time deadline checked in LateUpdate; Begin can push it later while the effect is
        /// live.
        /// </summary>
        private float until;
        private const int Segments = 12;
        private const float FormTime = 0.45f;
        /// <summary>
        /// Seconds since creation, summed from deltaTime; growth, idle sway and stab timing are all
        /// measured on this clock rather than Time.time.
        /// </summary>
        private float t;
        private float yaw;
        private float phase;
        /// <summary>
        /// Walk blend from 0 (idle) to 1 (moving at 2 units per second or faster); it weights the
        /// bobbing, the hull tilt and the leg swing.
        /// </summary>
        private float moveK;
        private Vector3 lastPos;
        private bool ending;
        /// <summary>
        /// Value of t when Finish ran; the shrink is measured from it.
        /// </summary>
        private float endT;
        private float nextView;
        private float scale = 1f;

        private Transform root, model, hull, stinger, drip;
        private ParticleSystem drops;
        private readonly Transform[] legs = new Transform[4];
        private readonly Transform[] tail = new Transform[Segments];
        private Vector3 stabLocal;
        /// <summary>
        /// Starting at -10 makes t - stabAt at least 10, well past the 0.75-second strike window,
        /// so no strike plays until Stab is called.
        /// </summary>
        private float stabAt = -10f;

        /// <summary>
        /// A live effect is only extended to the later of its deadline and now + duration, without
        /// a rebuild; an ending one is replaced at once by a fresh instance.
        /// </summary>
        public static void Begin(Pawn pawn, float duration)
        {
            Active.TryGetValue(pawn.netId, out var existing);
            if (existing != null)
            {
                if (!existing.ending)
                {
                    existing.until = Mathf.Max(existing.until, Time.time + duration);
                    return;
                }
                // The old instance already removed itself from Active in Finish, and its OnDestroy
                // removes only an entry that still points to itself, so the new entry written
                // below survives.
                UnityEngine.Object.Destroy(existing.gameObject);
            }
            var go = new GameObject("MOD_SasoriHiruko");
            var fx = go.AddComponent<SasoriHirukoFx>();
            fx.Init(pawn, duration);
            Active[pawn.netId] = fx;
        }

        public static void End(uint pawnId)
        {
            // Finish returns early once ending, so repeated End calls are harmless.
            if (Active.TryGetValue(pawnId, out var fx) && fx != null) fx.Finish();
        }

        /// <summary>
        /// Ignored when there is no instance, when it is ending, or when it has no root.
        /// </summary>
        public static void Stab(uint pawnId, Vector3 target)
        {
            if (!Active.TryGetValue(pawnId, out var fx) || fx == null
                || fx.ending || fx.root == null) return;
            fx.stabAt = fx.t;
            // Tail points live in the model's local space, and the model is scaled by scale while
            // root is not, so the root-local point is divided by scale (floored at 0.1); e.g. a
            // target 2 units ahead at scale 2 becomes local z = 1.
            fx.stabLocal = fx.root.InverseTransformPoint(target) / Mathf.Max(0.1f, fx.scale);
        }

        private static readonly Dictionary<uint, SasoriHirukoFx> Active =
            new Dictionary<uint, SasoriHirukoFx>();

        /// <summary>
        /// Materials created for this instance; OnDestroy destroys each of them.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        private Material Keep(Material m)
        {
            mats.Add(m);
            return m;
        }

        private void Init(Pawn pawn, float duration)
        {
            this.pawn = pawn;
            id = pawn.netId;
            // One extra second beyond the requested duration; extensions from Begin do not add it.
            until = Time.time + duration + 1f;
            scale = SasoriHelpers.Scale(pawn);
            yaw = pawn.transform.eulerAngles.y;
            try
            {
                Vector3 f = DomainHelpers.Flat(pawn.AimDirection);
                // Atan2(x, z) gives the Unity yaw in degrees, e.g. f = (1, 0, 0) gives 90; a
                // flattened aim shorter than 0.1 keeps the body's yaw.
                if (f.sqrMagnitude > 0.01f) yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            }
            catch (Exception) { }
            lastPos = pawn.transform.position;
            Vector3 center = pawn.transform.position + Vector3.up * 0.9f * scale;
            // Fx.Poof is the fallback when Fx.GamePoof returns false.
            if (!Fx.GamePoof(center, 0.9f)) Fx.Poof(pawn.transform.position + Vector3.up * 0.4f);

            Material lacquer = Keep(SasoriLook.Wood(SasoriLook.Lacquer, 2.5f));
            Material woodMid = Keep(SasoriLook.Wood(SasoriLook.WoodMid, 2f));
            Material woodLight = Keep(SasoriLook.Wood(SasoriLook.WoodLight, 1.5f));
            Material woodDark = Keep(SasoriLook.Wood(SasoriLook.WoodDark, 2f));
            Material silver = Keep(SasoriLook.MetalMat(SasoriLook.Metal, 0.55f));
            Material iron = Keep(SasoriLook.MetalMat(SasoriLook.Iron, FormTime));
            Material poison = Keep(SasoriLook.Glow(SasoriLook.Poison, 0.9f));

            root = transform;
            model = new GameObject("model").transform;
            model.SetParent(root, false);
            hull = new GameObject("hull").transform;
            hull.SetParent(model, false);

            Fx.Part(hull, PrimitiveType.Sphere, new Vector3(0f, 0.98f, -0.08f),
                new Vector3(1.32f, 1.06f, 1.58f), new Vector3(-12f, 0f, 0f), lacquer);
            // Four plates run front to back: rowPt 0, 1/3, 2/3, 1 gives pitch -38 to 42 degrees
            // and z from 0.42 to -0.72; row 0 sits at y = 1 + 0.5·sin(0.35) ≈ 1.17, and width
            // peaks on the middle rows (sin(π/3) ≈ 0.87 gives about 1.10).
            int scaleRows = 4;
            for (int row = 0; row < scaleRows; row++)
            {
                float rowPt = row / (float)(scaleRows - 1);
                float pitch = Mathf.Lerp(-38f, 42f, rowPt);
                Vector3 p = new Vector3(0f, 1f + 0.5f * Mathf.Sin(Mathf.Lerp(0.35f, 2.75f, rowPt)),
                    Mathf.Lerp(0.42f, -0.72f, rowPt));
                float width = Mathf.Lerp(0.95f, 1.12f, Mathf.Sin(rowPt * Mathf.PI));
                Transform ribRow = Fx.Part(hull, PrimitiveType.Cube, p,
                    new Vector3(width, 0.07f, 0.44f), new Vector3(pitch, 0f, 0f), woodLight).transform;
                Fx.Part(ribRow, PrimitiveType.Sphere, new Vector3(-0.42f, 0.6f, 0f),
                    new Vector3(0.06f, 0.8f, 0.14f), Vector3.zero, silver);
                Fx.Part(ribRow, PrimitiveType.Sphere, new Vector3(0.42f, 0.6f, 0f),
                    new Vector3(0.06f, 0.8f, 0.14f), Vector3.zero, silver);
            }
            // Twelve panels at 30-degree steps around an ellipse of radii 0.62 by 0.72, each
            // turned by its own angle to face outward.
            for (int i = 0; i < Segments; i++)
            {
                float ang = i / (float)Segments * Mathf.PI * 2f;
                Fx.Part(hull, PrimitiveType.Cube,
                    new Vector3(Mathf.Sin(ang) * 0.62f, 0.58f, Mathf.Cos(ang) * 0.72f),
                    new Vector3(0.2f, 0.4f, 0.05f), new Vector3(-8f, ang * Mathf.Rad2Deg, 0f), woodDark);
            }
            Fx.Part(hull, PrimitiveType.Sphere, new Vector3(0f, 0.8f, 0.6f),
                new Vector3(0.8f, 0.62f, 0.5f), Vector3.zero, woodMid);
            Fx.Part(hull, PrimitiveType.Cube, new Vector3(0f, 0.86f, 0.83f),
                new Vector3(0.58f, 0.07f, 0.08f), new Vector3(-6f, 0f, 0f), iron);
            Fx.Part(hull, PrimitiveType.Sphere, new Vector3(-0.31f, 0.86f, 0.8f),
                Vector3.one * 0.08f, Vector3.zero, silver);
            Fx.Part(hull, PrimitiveType.Sphere, new Vector3(0.31f, 0.86f, 0.8f),
                Vector3.one * 0.08f, Vector3.zero, silver);

            for (int li = 0; li < 4; li++)
            {
                // Even indices go to -x and indices 0 and 1 go forward, so the order is left
                // front, right front, left back, right back.
                float side = li % 2 == 0 ? -1f : 1f;
                float front = li < 2 ? 1f : -1f;
                Transform leg = new GameObject("leg").transform;
                leg.SetParent(model, false);
                leg.localPosition = new Vector3(side * 0.42f, 0.44f, front * 0.38f);
                Fx.Part(leg, PrimitiveType.Cylinder, new Vector3(0f, -0.2f, 0f),
                    new Vector3(0.16f, 0.2f, 0.16f), Vector3.zero, woodDark);
                Fx.Part(leg, PrimitiveType.Sphere, new Vector3(0f, -0.42f, 0.04f),
                    new Vector3(0.24f, 0.08f, 0.3f), Vector3.zero, iron);
                legs[li] = leg;
            }

            for (int i = 0; i < Segments; i++)
            {
                bool seam = i % 2 == 1;
                // Odd segments are silver seams; PoseTail sets every position, rotation and scale.
                tail[i] = Fx.Part(model, PrimitiveType.Sphere, Vector3.zero,
                    Vector3.one * 0.1f, Vector3.zero, seam ? silver : lacquer).transform;
            }
            stinger = SasoriLook.MeshPart(model, SasoriLook.Spike, Vector3.zero,
                new Vector3(0.09f, 0.4f, 0.09f), Quaternion.identity, iron).transform;
            drip = Fx.Part(model, PrimitiveType.Sphere, Vector3.zero,
                Vector3.one * 0.06f, Vector3.zero, poison).transform;
            drops = Fx.NewParticles(this.transform, "drops", 60, 0.6f);

            // The model starts near zero size for the grow-in; Follow(0) has zero dt, so velocity,
            // moveK and phase stay unchanged while the root snaps to the pawn.
            model.localScale = Vector3.one * 0.01f;
            Follow(0f);
            PoseTail();
        }

        private void Finish()
        {
            if (ending) return;
            ending = true;
            endT = t;
            // The entry is removed only if it still maps to this instance, so a replacement
            // registered by Begin is left in place.
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
            Vector3 pos = root != null ? root.position + Vector3.up * 0.9f * scale
                : this.transform.position;
            if (!Fx.GamePoof(pos, 0.9f)) Fx.Poof(pos - Vector3.up * 0.5f);
        }

        private void Follow(float dt)
        {
            if (pawn == null) return;
            Vector3 p = pawn.transform.position;
            // Horizontal speed comes from the position change since the last frame; the dt guard
            // avoids dividing by zero.
            Vector3 v = dt > 1e-5f ? MayuriKit.Flat(p - lastPos) / dt : Vector3.zero;
            lastPos = p;
            // The blend heads toward speed / 2, clamped to 0–1, at up to 4 per second; speed 1
            // gives a target of 0.5, reached from 0 in 0.125 s. Phase advances at 2 rad/s when
            // idle plus 3.2 per unit of speed.
            moveK = Mathf.MoveTowards(moveK, Mathf.Clamp01(v.magnitude / 2f), dt * 4f);
            phase += dt * (2f + v.magnitude * 3.2f);
            float y = pawn.transform.eulerAngles.y;
            try
            {
                Vector3 f = DomainHelpers.Flat(pawn.AimDirection);
                if (f.sqrMagnitude > 0.01f) y = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            }
            catch (Exception) { }
            // The turn rate is capped at 260 degrees per second so the body swings instead of
            // snapping.
            yaw = Mathf.MoveTowardsAngle(yaw, y, 260f * dt);
            root.position = p;
            root.rotation = Quaternion.Euler(0f, yaw, 0f);
            scale = SasoriHelpers.Scale(pawn);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Follow still runs after ending, so the shrinking model keeps tracking the pawn.
            if (!ending && (pawn == null || pawn.IsDead || Time.time >= until)) Finish();
            Follow(dt);
            if (model == null) return;

            float sc;
            if (!ending)
            {
                float grow = Mathf.Clamp01(t / FormTime);
                // Sine ease with a small bump: grow 0.5 gives 0.707 · 1.12 ≈ 0.79, grow 0.8 gives
                // about 1.02, and the value settles at 1 once t reaches 0.45 s.
                sc = grow < 1f ? Mathf.Sin(grow * Mathf.PI * 0.5f)
                    * (1f + 0.12f * Mathf.Sin(grow * Mathf.PI)) : 1f;
            }
            else
            {
                // Linear shrink over 0.3 s, after which the object is destroyed.
                sc = 1f - Mathf.Clamp01((t - endT) / 0.3f);
                if (sc <= 0f) { Destroy(gameObject); return; }
            }
            // The 0.01 floor keeps the scale from reaching zero.
            model.localScale = Vector3.one * Mathf.Max(0.01f, sc * scale);

            // Bobbing appears only while moving and the slow drift only while idle, cross-faded by
            // moveK.
            float breath = Mathf.Abs(Mathf.Sin(phase * 2f)) * 0.04f * moveK;
            float drone = Mathf.Sin(t * 1.6f) * 0.012f * (1f - moveK);
            if (hull != null)
            {
                hull.localPosition = new Vector3(0f, breath + drone, 0f);
                hull.localRotation = Quaternion.Euler(Mathf.Sin(phase * 2f) * 1.5f * moveK,
                    0f, Mathf.Sin(phase) * 2.5f * moveK);
            }
            for (int li = 0; li < 4; li++)
            {
                if (legs[li] == null) continue;
                // Diagonal legs 0 and 3 swing together, and 1 and 2 swing half a cycle later, up
                // to 24 degrees at full walk.
                bool front = li == 0 || li == 3;
                float leg = Mathf.Sin(phase + (front ? 0f : Mathf.PI)) * 24f * moveK;
                legs[li].localRotation = Quaternion.Euler(leg, 0f, 0f);
            }

            PoseTail();

            // The hull is hidden in first person; the check runs every 0.25 s, and SetActive is
            // called only when the state actually changes.
            if (Time.time >= nextView && hull != null)
            {
                nextView = Time.time + 0.25f;
                bool first = pawn != null && Bones.InFirstPerson(pawn);
                if (hull.gameObject.activeSelf == first) hull.gameObject.SetActive(!first);
            }
        }

        /// <summary>
        /// Tail control points in model-local space at full size.
        /// </summary>
        private static readonly Vector3 TailBase = new Vector3(0f, 1.32f, -0.78f);
        private static readonly Vector3 TailTipRest = new Vector3(0f, 2.22f, 0.22f);
        private static readonly Vector3 TailBendRest = new Vector3(0f, 2.75f, -1.05f);

        /// <summary>
        /// The tail is a quadratic Bezier from TailBase through bend to tip. A stab winds the tip
        /// up to strike over 0–0.12 s, lunges with u² easing to the target over 0.12–0.24 s while
        /// bend rises to coil, holds until 0.34 s, then eases back over 0.41 s.
        /// </summary>
        private void PoseTail()
        {
            Vector3 tip = TailTipRest + new Vector3(Mathf.Sin(t * 1.3f) * 0.06f,
                Mathf.Sin(t * 1.7f) * 0.05f, 0f);
            Vector3 bend = TailBendRest;
            float since = t - stabAt;
            if (since >= 0f && since < 0.75f)
            {
                Vector3 target = stabLocal;
                Vector3 span = target - TailBase;
                // Reach is clamped to 3.2 units from the tail base.
                if (span.magnitude > 3.2f) target = TailBase + span.normalized * 3.2f;
                Vector3 strike = TailTipRest + new Vector3(0f, 0.28f, -0.22f);
                Vector3 coil = (TailBase + target) * 0.5f + Vector3.up * 1.1f;
                if (since < 0.12f)
                {
                    float w = since / 0.12f;
                    tip = Vector3.Lerp(tip, strike, w);
                }
                else if (since < 0.24f)
                {
                    float u = (since - 0.12f) / 0.12f;
                    u = u * u;
                    tip = Vector3.Lerp(strike, target, u);
                    bend = Vector3.Lerp(TailBendRest, coil, u);
                }
                else if (since < 0.34f)
                {
                    tip = target;
                    bend = coil;
                }
                else
                {
                    float l = Mathf.SmoothStep(0f, 1f, (since - 0.34f) / 0.41f);
                    // The blend returns to the current swaying idle tip, not the fixed rest point.
                    tip = Vector3.Lerp(target, tip, l);
                    bend = Vector3.Lerp(coil, TailBendRest, l);
                }
            }

            Vector3 prev = TailBase;
            for (int i = 0; i < Segments; i++)
            {
                // u runs from 1/13 to 12/13, so no segment sits on the base or on the tip where
                // the stinger goes.
                float u = (i + 1) / (float)(Segments + 1);
                Vector3 center = Bezier(TailBase, bend, tip, u);
                Vector3 delta = center - prev;
                // Radius tapers from 0.17 to 0.075, and odd seam segments are 82% as wide.
                float r = Mathf.Lerp(0.17f, 0.075f, u)
                    * (i % 2 == 1 ? 0.82f : 1f);
                Transform tr = tail[i];
                if (tr != null)
                {
                    tr.localPosition = center;
                    tr.localRotation = delta.sqrMagnitude > 1e-6f
                        ? Quaternion.FromToRotation(Vector3.up, delta.normalized)
                        : Quaternion.identity;
                    // Length is stretched to at least 1.25 times the gap to the previous center so
                    // neighbouring segments overlap.
                    tr.localScale = new Vector3(r * 2f, Mathf.Max(r * 2f, delta.magnitude * 1.25f), r * 2f);
                }
                prev = center;
            }
            // A quadratic Bezier's tangent at its end points along tip minus bend, so the stinger
            // follows the curve.
            Vector3 dir = (tip - bend).normalized;
            if (stinger != null)
            {
                stinger.localPosition = tip - dir * 0.05f;
                stinger.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
            }
            if (drip != null)
            {
                Vector3 dp = tip + dir * 0.36f;
                drip.localPosition = dp;
                drip.localScale = Vector3.one * (0.05f + 0.015f * Mathf.Sin(t * 5f));
                // A per-frame chance of deltaTime × 2.5 averages about 2.5 drops per second; the
                // local drip point is converted to world space for emission.
                if (drops != null && !ending && UnityEngine.Random.value < Time.deltaTime * 2.5f)
                    Fx.Emit(drops, model.TransformPoint(dp), Vector3.down * 0.3f,
                        UnityEngine.Random.Range(0.04f, 0.07f), 0.8f,
                        new Color(0.45f, 1f, 0.3f, 0.9f));
            }
        }

        private static Vector3 Bezier(Vector3 a, Vector3 b, Vector3 c, float u)
        {
            float m = 1f - u;
            // u = 0 returns a and u = 1 returns c; u = 0.5 gives 0.25a + 0.5b + 0.25c.
            return m * m * a + 2f * m * u * b + u * u * c;
        }

        private void OnDestroy()
        {
            // Also unregisters when the object is destroyed without Finish, then destroys every
            // material collected through Keep.
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
