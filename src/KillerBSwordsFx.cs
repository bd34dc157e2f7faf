/*
 * Spins a pawn in a sword whirlwind for a clamped duration. Begin replaces any effect already on
 * that pawn, creates a new host object and registers it per pawn. Each LateUpdate then advances
 * time, turns the character model, places seven swords on bones or fallback offsets, and redraws
 * three trailing whirl rings with wind particles. Sword scale and ring alpha follow short fade-in
 * and fade-out envelopes. On destruction the model goes back to its captured start pose and the
 * registry entry is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Killer B's Swords: seven swords placed on the pawn (both hands, both armpits,
    // through the head) and orbiting it, with whirl rings and wind particles, while
    // the character model spins for the length of the effect.
    internal class KillerBSwordsFx : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second at full envelope. At 60 fps that is 15 degrees a frame.
        /// </summary>
        private const float SpinSpeed = 900f;

        private Pawn pawn;
        private float duration;
        private float radius;
        private float t;
        private float angle;
        private Transform model;      // the character animator, spun while the effect runs
        private Quaternion modelStart;
        /// <summary>
        /// Set whenever LateUpdate writes a spun rotation; RestoreModel clears it so the start pose
        /// is written back once.
        /// </summary>
        private bool spun;             // the model is off its start pose (restore before handing off)
        // Facing at the start, spun by `angle` when the model itself is not spun.
        private Vector3 baseFwd;
        /// <summary>
        /// Slots: 0–1 hands, 2–3 armpits, 4 through the head, 5–6 orbiting.
        /// </summary>
        private readonly Transform[] swords = new Transform[7];
        private readonly LineRenderer[] rings = new LineRenderer[3]; // 0..2 whirl
        private ParticleSystem wind;

        /// <summary>
        /// At most one live effect per pawn. Begin overwrites the entry, and OnDestroy removes it
        /// only if it still points at the destroyed instance.
        /// </summary>
        private static readonly Dictionary<Pawn, KillerBSwordsFx> Active = new Dictionary<Pawn, KillerBSwordsFx>();

        public static void Begin(Pawn pawn, float duration, float radius)
        {
            KillerBSwordsFx prior;
            // Restoring before destroying matters because Destroy is deferred to the end of the
            // frame, while Init below immediately captures the model's current rotation as its
            // start pose. Without this, a spun pose would become the new baseline.
            if (Active.TryGetValue(pawn, out prior) && prior != null) { prior.RestoreModel(); Destroy(prior.gameObject); }

            var go = new GameObject("MOD_KillerBSwords");
            var fx = go.AddComponent<KillerBSwordsFx>();
            fx.Init(pawn, duration, radius);
            Active[pawn] = fx;
            // The third-person hold outlasts the effect by 0.4 s, covering the fade-out that runs
            // past the duration.
            if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, "killerb_swords", duration + 0.4f);
        }

        private void Init(Pawn pawn, float duration, float radius)
        {
            this.pawn = pawn;
            // Duration is clamped to 0.3–10 s and radius to 1–12 units, so odd inputs still give a
            // bounded effect.
            this.duration = Mathf.Clamp(duration, 0.3f, 10f);
            this.radius = Mathf.Clamp(radius, 1f, 12f);
            baseFwd = DomainHelpers.Flat(pawn.transform.forward);
            if (baseFwd.sqrMagnitude < 0.0001f) baseFwd = Vector3.forward;
            baseFwd.Normalize();
            try
            {
                // A model is captured only when the animator transform is a separate object from
                // the pawn root. Otherwise the pawn's own transform would be rotated.
                if (pawn.View != null && pawn.View.AnimatorTransform != null && pawn.View.AnimatorTransform != pawn.transform)
                {
                    model = pawn.View.AnimatorTransform;
                    modelStart = model.localRotation;
                }
            }
            catch (Exception) { model = null; }

            for (int i = 0; i < swords.Length; i++) swords[i] = MakeSword(transform);
            // Without a line material no rings or wind are made. The arrays stay null, and
            // DrawWhirl skips them.
            if (Fx.LineMaterial != null)
            {
                for (int i = 0; i < rings.Length; i++)
                {
                    LineRenderer lr = Fx.NewLine(transform, "whirl");
                    lr.positionCount = 28;
                    lr.numCapVertices = 0;
                    lr.alignment = LineAlignment.View;
                    rings[i] = lr;
                }
                wind = Fx.NewParticles(transform, "wind", 220, 0f);
            }
        }

        // One sword modelled along +Z: a flat blade and tip, a guard, a grip and a
        // pommel, with the grip near the origin. Starts at zero scale.
        private static Transform MakeSword(Transform parent)
        {
            var sw = new GameObject("sword").transform;
            sw.SetParent(parent, false);
            Fx.Part(sw, PrimitiveType.Cube, new Vector3(0f, 0f, 0.58f), new Vector3(0.065f, 0.012f, 0.9f), Vector3.zero, KillerBLook.Blade);
            Fx.Part(sw, PrimitiveType.Cube, new Vector3(0f, 0f, 1.05f), new Vector3(0.045f, 0.01f, 0.06f), new Vector3(0f, 45f, 0f), KillerBLook.Blade);
            Fx.Part(sw, PrimitiveType.Cube, new Vector3(0f, 0f, 0.11f), new Vector3(0.22f, 0.03f, 0.045f), Vector3.zero, KillerBLook.Guard);
            Fx.Part(sw, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.01f), new Vector3(0.05f, 0.1f, 0.05f), new Vector3(90f, 0f, 0f), KillerBLook.Grip);
            Fx.Part(sw, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.13f), Vector3.one * 0.06f, Vector3.zero, KillerBLook.Guard);
            sw.localScale = Vector3.zero;
            return sw;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The host lives 0.35 s past the duration so the sword shrink, which ends at duration
            // + 0.3, can finish first.
            if (pawn == null || pawn.IsDead || t > duration + 0.35f) { Destroy(gameObject); return; }

            // Ramps in over 0.15 s and out over the last 0.25 s, reaching 0 at the duration. At t
            // = 0.05 it is 0.33, and after the duration it clamps to 0, which stops the spin.
            float env = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01((duration - t) / 0.25f);
            angle += SpinSpeed * env * dt;
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 4f);
            Vector3 feet = pawn.transform.position;
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);

            // Spin the model only when it is seen from outside and within the
            // duration; otherwise hand it back in its start pose.
            if (model != null && !firstPerson && t <= duration)
            {
                model.localRotation = modelStart * Quaternion.Euler(0f, angle, 0f);
                spun = true;
            }
            else RestoreModel();

            // When the model is spun, its actual forward is read back so the swords follow it.
            // Otherwise the start facing is turned by the same angle.
            Vector3 face = spun ? DomainHelpers.Flat(model.forward) : Quaternion.Euler(0f, angle, 0f) * baseFwd;
            if (face.sqrMagnitude < 0.0001f) face = baseFwd;
            face.Normalize();
            Vector3 side = Vector3.Cross(Vector3.up, face);
            // Swords grow in 0.12 s, stay full size until duration + 0.05, then shrink to zero by
            // duration + 0.3.
            float grow = Mathf.Clamp01(t / 0.12f) * Mathf.Clamp01((duration + 0.3f - t) / 0.25f);
            // Reference point 1.05·s above the feet that the hand blades point away from.
            Vector3 headCenter = feet + Vector3.up * 1.05f * s;

            // Blades held out from both hands.
            PlaceHandSword(swords[0], HumanBodyBones.LeftHand, -side, face, headCenter, feet, s, grow);
            PlaceHandSword(swords[1], HumanBodyBones.RightHand, side, face, headCenter, feet, s, grow);
            // Blades planted into both armpits.
            PlaceArmpitSword(swords[2], HumanBodyBones.LeftUpperArm, -side, face, feet, s, grow);
            PlaceArmpitSword(swords[3], HumanBodyBones.RightUpperArm, side, face, feet, s, grow);
            // One blade side to side through the head, hidden in first person.
            Transform head = Bones.Get(pawn, HumanBodyBones.Head);
            Vector3 skywardGrip = head != null ? head.position + face * 0.11f * s - Vector3.up * 0.09f * s
                : feet + Vector3.up * 1.55f * s + face * 0.12f * s;
            // The grip is pulled back 0.06·s along the side so the blade passes sideways through
            // the head. Zero scale hides it in first person.
            Place(swords[4], skywardGrip - side * 0.06f * s, side, Vector3.up, s * 0.9f, firstPerson ? 0f : grow);
            // Two blades orbiting the body, 180 degrees apart.
            for (int k = 0; k < 2; k++)
            {
                // The orbit runs 1.25 times faster than the body spin, and the second blade sits
                // opposite the first.
                float an = (angle * 1.25f + k * 180f) * Mathf.Deg2Rad;
                Vector3 ring = new Vector3(Mathf.Sin(an), 0f, Mathf.Cos(an));
                Vector3 tangent = Vector3.Cross(Vector3.up, ring);
                Vector3 grip = feet + Vector3.up * 0.95f * s + ring * 1.2f * s;
                // The model spans about 1.1 units along +Z from the pommel to the tip. Backing the
                // grip 0.45·s along the tangent roughly centres the sword on its orbit point.
                Place(swords[5 + k], grip - tangent * 0.45f * s, tangent, Vector3.up, s, grow);
            }

            DrawWhirl(feet, s, env);
        }

        // The hand blades point outward from the body, angled a little along the
        // spin and slightly up.
        private void PlaceHandSword(Transform sword, HumanBodyBones bone, Vector3 sideNow, Vector3 face,
            Vector3 center, Vector3 feet, float s, float grow)
        {
            Transform hand = Bones.Get(pawn, bone);
            // Without the bone, the grip is estimated at hand height, 0.34·s out to the side and
            // slightly forward.
            Vector3 grip = hand != null ? hand.position
                : feet + Vector3.up * 0.98f * s + sideNow * 0.34f * s + face * 0.12f * s;
            Vector3 outward = DomainHelpers.Flat(grip - center);
            // If the grip lies within 0.1 units horizontally of the centre, the outward direction
            // would be unstable, so the side vector is used instead.
            if (outward.sqrMagnitude < 0.01f) outward = sideNow;
            outward.Normalize();
            // Mostly outward, with 0.45 of the horizontal perpendicular added to sweep it along
            // the spin, plus a small upward lift.
            Vector3 dir = (outward * 0.85f + Vector3.Cross(Vector3.up, outward) * 0.45f + Vector3.up * 0.08f).normalized;
            Place(sword, grip, dir, Vector3.up, s, grow);
        }

        // Planted into the underarm: a blade slanting slightly down.
        private void PlaceArmpitSword(Transform sword, HumanBodyBones bone, Vector3 sideNow, Vector3 face,
            Vector3 feet, float s, float grow)
        {
            Transform arm = Bones.Get(pawn, bone);
            Vector3 pit = (arm != null ? arm.position : feet + Vector3.up * 1.4f * s + sideNow * 0.2f * s)
                         - Vector3.up * 0.1f * s + sideNow * 0.04f * s;
            Vector3 tilt = DomainHelpers.Flat(sideNow);
            // A horizontal perpendicular to sideNow, pushed 0.3 against the facing and 0.2
            // downward, which gives the slight down slant.
            tilt = (-Vector3.Cross(Vector3.up, tilt.normalized) + face * -0.3f - Vector3.up * 0.2f);
            Vector3 dir = tilt.normalized;
            // The grip sits 0.15·s behind the pit along the blade, so the blade starts in the
            // underarm and runs outward.
            Place(sword, pit - dir * 0.15f * s, dir, sideNow, s * 0.95f, grow);
        }

        private static void Place(Transform sword, Vector3 grip, Vector3 dir, Vector3 up, float s, float grow)
        {
            if (sword == null) return;
            if (dir.sqrMagnitude < 0.000001f) dir = Vector3.forward;
            sword.position = grip;
            // LookRotation is degenerate when up is almost parallel to the direction, so any
            // alignment above 0.95 switches to world forward as the up hint.
            sword.rotation = Quaternion.LookRotation(dir, Mathf.Abs(Vector3.Dot(dir.normalized, up.normalized)) > 0.95f ? Vector3.forward : up);
            // When grow is 0, the sword collapses to zero scale, which is how blades are hidden.
            sword.localScale = Vector3.one * s * grow;
        }

        private void DrawWhirl(Vector3 feet, float s, float envelope)
        {
            // Per-ring height above the feet (scaled by s) and fraction of the effect radius.
            float[] heights = { 0.35f, 0.95f, 1.6f };
            float[] fracs = { 0.75f, 0.95f, 0.65f };
            for (int k = 0; k < rings.Length; k++)
            {
                LineRenderer lr = rings[k];
                if (lr == null) continue;
                // Never tighter than 0.8·s. For example, a radius of 3 with fraction 0.75 gives
                // 2.25.
                float r = Mathf.Max(0.8f * s, radius * fracs[k]);
                float baseAngle = (angle * 1.1f + k * 120f) * Mathf.Deg2Rad;
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float f = (float)i / (n - 1);
                    // Point 0 leads. The ring trails 3.8 radians, about 218 degrees, behind it and
                    // narrows by up to 8% toward the tail.
                    float a = baseAngle - f * 3.8f;
                    lr.SetPosition(i, feet + Vector3.up * heights[k] * s + new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * r * (1f - 0.08f * f));
                }
                var grad = new Gradient();
                // Alpha fades from 0.55·envelope at the leading point to 0 at the tail, so the
                // rings vanish as the spin envelope closes.
                grad.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.8f, 0.85f, 0.95f), 1f) },
                    new[] { new GradientAlphaKey(0.55f * envelope, 0f), new GradientAlphaKey(0.25f * envelope, 0.4f), new GradientAlphaKey(0f, 1f) });
                lr.colorGradient = grad;
                lr.widthMultiplier = 0.07f * s;
            }

            // Wind particles blown along the whirl.
            if (wind != null && envelope > 0.05f && UnityEngine.Random.value < Time.deltaTime * 60f)
            {
                for (int i = 0; i < 2; i++)
                {
                    float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    Vector3 ring = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                    Vector3 at = feet + Vector3.up * UnityEngine.Random.Range(0.1f, 1.9f) * s + ring * UnityEngine.Random.Range(0.5f, 1f) * radius;
                    // Velocity is mostly tangential at 7–12 units/s, so particles are flung around
                    // the whirl, with a slight upward drift.
                    Fx.Emit(wind, at, Vector3.Cross(Vector3.up, ring) * UnityEngine.Random.Range(7f, 12f) + Vector3.up * 0.4f,
                        UnityEngine.Random.Range(0.05f, 0.11f) * s, UnityEngine.Random.Range(0.15f, 0.3f), new Color(0.92f, 0.94f, 1f, 0.6f));
                }
            }
        }

        private void RestoreModel()
        {
            // Writes the start pose only once per spin. The try guards against a model destroyed
            // in the meantime.
            if (!spun || model == null) return;
            spun = false;
            try { model.localRotation = modelStart; } catch (Exception) { }
        }

        private void OnDestroy()
        {
            RestoreModel();
            KillerBSwordsFx active;
            // A replacement registered by Begin keeps its entry, because the entry is removed only
            // when it still refers to this instance.
            if (pawn != null && Active.TryGetValue(pawn, out active) && active == this) Active.Remove(pawn);
        }
    }
}
