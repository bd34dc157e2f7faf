/*
 * Builds two procedural effects out of primitive parts: a tapered tentacle drawn as a chain of
 * stretched spheres with optional sucker discs, and a timed sword-spinning effect attached to a
 * pawn. A tentacle is moved by writing its Points and then calling Lay, which orients, sizes and
 * places each segment and sucker. The sword effect starts through Begin, which tracks one effect
 * per pawn in a static map and replaces any earlier one. Each LateUpdate advances elapsed time,
 * spins the pawn's animator transform, places seven swords and redraws wind rings. After its
 * duration plus a short fade the effect destroys itself and restores the model's rotation.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KillerBTentacle
    {
        
        /// <summary>
        /// Joint positions from base (index 0) to tip. They are filled from outside, and Lay only
        /// reads them.
        /// </summary>
        public readonly Vector3[] Points;
        
        private readonly Transform[] balls;
        private readonly Transform[] suckers;
        /// <summary>
        /// Indices into Points that carry a sucker, parallel to the suckers array.
        /// </summary>
        private readonly int[] suckerAt;
        /// <summary>
        /// Per-joint tangent, underside direction and radius cached by Lay so the sucker pass can
        /// reuse them.
        /// </summary>
        private readonly Vector3[] alongs;
        private readonly Vector3[] unders;
        private readonly float[] radii;
        private readonly float thickness;
        private readonly float tipRatio;
        /// <summary>
        /// Starts true because parts are never deactivated at creation, so the first Show(true) is
        /// a no-op.
        /// </summary>
        private bool shown = true;
        
        public KillerBTentacle(Transform parent, int count, float thickness, float tipRatio, bool withSuckers)
        {
            // At least two joints keep Points[n - 2] in TipDirection and the division by n - 1 in
            // Lay valid.
            count = Mathf.Max(2, count);
            this.Points = new Vector3[count];
            this.balls = new Transform[count];
            this.alongs = new Vector3[count];
            this.unders = new Vector3[count];
            this.radii = new float[count];
            this.thickness = thickness;
            this.tipRatio = tipRatio;
            for (int i = 0; i < count; i++)
                this.balls[i] = Fx.Part(parent, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, KillerBLook.Skin).transform;
            List<int> at = new List<int>();
            if (withSuckers)
            {
                // Suckers go on odd interior joints, and the last joint is excluded. For example,
                // six joints give indices 1 and 3, and seven give 1, 3 and 5.
                for (int i = 1; i < count - 1; i += 2)
                    at.Add(i);
            }
            this.suckerAt = at.ToArray();
            this.suckers = new Transform[this.suckerAt.Length];
            for (int i = 0; i < this.suckers.Length; i++)
                this.suckers[i] = Fx.Part(parent, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, KillerBLook.Sucker).transform;
        }
        
        public Vector3 Tip
        {
            get
            {
                return this.Points[this.Points.Length - 1];
            }
        }
        
        public Vector3 TipDirection
        {
            get
            {
                int n = this.Points.Length;
                Vector3 d = this.Points[n - 1] - this.Points[n - 2];
                // Falls back to up when the last two points coincide, so normalizing never divides
                // by zero.
                return d.sqrMagnitude > 1E-08f ? d.normalized : Vector3.up;
            }
        }
        
        public void Show(bool on)
        {
            // Skips SetActive calls when the state is unchanged.
            if (this.shown == on)
                return;
            this.shown = on;
            foreach (Transform t in this.balls)
            {
                if (t != null)
                    t.gameObject.SetActive(on);
            }
            foreach (Transform t in this.suckers)
            {
                if (t != null)
                    t.gameObject.SetActive(on);
            }
        }
        
        public void Lay(Vector3 under, float scale)
        {
            int n = this.Points.Length;
            for (int i = 0; i < n; i++)
            {
                // f runs from 0 at the base to 1 at the tip. With five joints, joint 2 gets f =
                // 0.5 and a radius of thickness * scale * Lerp(1, tipRatio, 0.5), never below
                // 0.005.
                float f = (float)i / (float)(n - 1);
                float r = Mathf.Max(0.005f, this.thickness * scale * Mathf.Lerp(1f, this.tipRatio, f));
                Vector3 along = this.Points[Mathf.Max(0, i - 1)];
                Vector3 to = this.Points[Mathf.Min(n - 1, i + 1)];
                Vector3 d = to - along;
                // Interior joints take a central difference across two segments, so half its
                // length approximates one segment. End joints see only one segment and keep the
                // full length.
                float len = d.magnitude * ((i == 0 || i == n - 1) ? 1f : 0.5f);
                d = d.sqrMagnitude > 1E-08f ? d.normalized : Vector3.up;
                // Removes the tangent component from under so the up axis of LookRotation is
                // perpendicular to the tangent. If under is parallel to the tangent, it falls back
                // to a cross with right, then to forward.
                Vector3 u = under - d * Vector3.Dot(under, d);
                if (u.sqrMagnitude < 1E-06f)
                    u = Vector3.Cross(d, Vector3.right);
                if (u.sqrMagnitude < 1E-06f)
                    u = Vector3.forward;
                u.Normalize();
                this.alongs[i] = d;
                this.unders[i] = u;
                this.radii[i] = r;
                Transform t = this.balls[i];
                if (!(t == null))
                {
                    t.position = this.Points[i];
                    t.rotation = Quaternion.LookRotation(d, u);
                    // The length axis is stretched to 1.5 times the local segment length, with a
                    // minimum of the diameter, so neighbouring spheres overlap into a continuous
                    // limb.
                    t.localScale = new Vector3(2f * r, 2f * r, Mathf.Max(2f * r, len * 1.5f));
                }
            }
            for (int s = 0; s < this.suckers.Length; s++)
            {
                Transform t = this.suckers[s];
                if (t == null)
                    continue;
                int i = this.suckerAt[s];
                float r = this.radii[i];
                // Each sucker sits on the underside at 0.8 of the local radius and is flattened to
                // a disc 1.15r wide and 0.32r thick.
                t.position = this.Points[i] + this.unders[i] * r * 0.8f;
                t.rotation = Quaternion.LookRotation(this.alongs[i], this.unders[i]);
                t.localScale = new Vector3(1.15f * r, 0.32f * r, 1.15f * r);
            }
        }
    }

    
    internal class KillerBSwordsFx : MonoBehaviour
    {
        
        /// <summary>
        /// Only entry point. A second call for the same pawn restores and destroys the running
        /// effect before creating the new one.
        /// </summary>
        public static void Begin(Pawn pawn, float duration, float radius)
        {
            KillerBSwordsFx old;
            if (Active.TryGetValue(pawn, out old) && old != null)
            {
                old.RestoreModel();
                // Destroy is deferred to the end of the frame, so the old effect's OnDestroy runs
                // after Active already points at the new one. The identity check in OnDestroy
                // keeps the new entry from being removed.
                UnityEngine.Object.Destroy(old.gameObject);
            }
            KillerBSwordsFx fx = new GameObject("MOD_KillerBSwords").AddComponent<KillerBSwordsFx>();
            fx.Init(pawn, duration, radius);
            Active[pawn] = fx;
            // Only the local player asks ThirdPersonHold for a hold, and it lasts 0.4 s longer
            // than the spin.
            if (pawn.isLocalPlayer)
                ThirdPersonHold.Hold(pawn, "killerb_swords", duration + 0.4f);
        }
        
        private void Init(Pawn pawn, float duration, float radius)
        {
            this.pawn = pawn;
            this.duration = Mathf.Clamp(duration, 0.3f, 10f);
            this.radius = Mathf.Clamp(radius, 1f, 12f);
            // Captured once as the flattened facing. It drives sword placement whenever the model
            // is not being spun.
            this.baseFwd = DomainHelpers.Flat(pawn.transform.forward);
            if (this.baseFwd.sqrMagnitude < 0.0001f)
                this.baseFwd = Vector3.forward;
            this.baseFwd.Normalize();
            try
            {
                // The animator transform is only taken when it differs from the pawn root, so
                // spinning it turns the visible body without rotating the pawn itself. Any
                // exception leaves model null and disables spinning.
                if (pawn.View != null && pawn.View.AnimatorTransform != null && pawn.View.AnimatorTransform != pawn.transform)
                {
                    this.model = pawn.View.AnimatorTransform;
                    this.modelStart = this.model.localRotation;
                }
            }
            catch (Exception)
            {
                this.model = null;
            }
            for (int i = 0; i < this.swords.Length; i++)
                this.swords[i] = MakeSword(base.transform);
            // Without a line material, the rings stay null and wind is never created. DrawWhirl
            // skips both cases.
            if (Fx.LineMaterial != null)
            {
                for (int i = 0; i < this.rings.Length; i++)
                {
                    LineRenderer l = Fx.NewLine(base.transform, "whirl");
                    l.positionCount = 28;
                    l.numCapVertices = 0;
                    l.alignment = LineAlignment.View;
                    this.rings[i] = l;
                }
                this.wind = Fx.NewParticles(base.transform, "wind", 220, 0f);
            }
        }
        
        private static Transform MakeSword(Transform parent)
        {
            Transform t = new GameObject("sword").transform;
            t.SetParent(parent, false);
            Fx.Part(t, PrimitiveType.Cube, new Vector3(0f, 0f, 0.58f), new Vector3(0.065f, 0.012f, 0.9f), Vector3.zero, KillerBLook.Blade);
            Fx.Part(t, PrimitiveType.Cube, new Vector3(0f, 0f, 1.05f), new Vector3(0.045f, 0.01f, 0.06f), new Vector3(0f, 45f, 0f), KillerBLook.Blade);
            Fx.Part(t, PrimitiveType.Cube, new Vector3(0f, 0f, 0.11f), new Vector3(0.22f, 0.03f, 0.045f), Vector3.zero, KillerBLook.Guard);
            Fx.Part(t, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.01f), new Vector3(0.05f, 0.1f, 0.05f), new Vector3(90f, 0f, 0f), KillerBLook.Grip);
            Fx.Part(t, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.13f), Vector3.one * 0.06f, Vector3.zero, KillerBLook.Guard);
            // The sword starts at zero scale and stays invisible until Place grows it.
            t.localScale = Vector3.zero;
            return t;
        }
        
        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            this.t += dt;
            // The lifetime ends 0.35 s after duration. Appear reaches zero at duration + 0.3, so
            // swords have shrunk away before destruction.
            if (this.pawn == null || this.pawn.IsDead || this.t > this.duration + 0.35f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            // Envelope that ramps in over 0.15 s and out over the last 0.25 s of duration. With
            // duration 2 and t = 0.075, phase is 0.5, so the spin advances 450 degrees per second.
            // After duration the value clamps to 0 and the angle stops.
            float phase = Mathf.Clamp01(this.t / 0.15f) * Mathf.Clamp01((this.duration - this.t) / 0.25f);
            this.angle += 900f * phase * dt;
            float s = Mathf.Clamp(this.pawn.transform.lossyScale.y, 0.2f, 4f);
            Vector3 feet = this.pawn.transform.position;
            // In first person the model is not spun, and the head sword is hidden further down.
            bool fps = this.pawn.isLocalPlayer && Bones.InFirstPerson(this.pawn);
            if (this.model != null && !fps && this.t <= this.duration)
            {
                this.model.localRotation = this.modelStart * Quaternion.Euler(0f, this.angle, 0f);
                this.spun = true;
            }
            else
            {
                this.RestoreModel();
            }
            // While spinning, the swords follow the model's actual forward. Otherwise they use the
            // same angle applied to the captured facing.
            Vector3 face = this.spun ? DomainHelpers.Flat(this.model.forward) : Quaternion.Euler(0f, this.angle, 0f) * this.baseFwd;
            if (face.sqrMagnitude < 0.0001f)
                face = this.baseFwd;
            face.Normalize();
            Vector3 up = Vector3.up;
            // side is the pawn's right (up × forward). The left-hand and left-arm swords use
            // -side.
            Vector3 side = Vector3.Cross(up, face);
            // Appear grows over 0.12 s and shrinks over the 0.25 s before duration + 0.3. At t =
            // duration + 0.175 it is 0.5.
            float appear = Mathf.Clamp01(this.t / 0.12f) * Mathf.Clamp01((this.duration + 0.3f - this.t) / 0.25f);
            Vector3 center = feet + Vector3.up * 1.05f * s;
            this.PlaceHandSword(this.swords[0], HumanBodyBones.LeftHand, -side, face, center, feet, s, appear);
            this.PlaceHandSword(this.swords[1], HumanBodyBones.RightHand, side, face, center, feet, s, appear);
            this.PlaceArmpitSword(this.swords[2], HumanBodyBones.LeftUpperArm, -side, face, feet, s, appear);
            this.PlaceArmpitSword(this.swords[3], HumanBodyBones.RightUpperArm, side, face, feet, s, appear);
            Transform headBone = Bones.Get(this.pawn, HumanBodyBones.Head);
            // The head sword is held crosswise just in front of and below the head bone. Without a
            // head bone it uses a fixed height of 1.55 × scale.
            Vector3 crown = headBone != null ? headBone.position + face * 0.11f * s - Vector3.up * 0.09f * s : feet + Vector3.up * 1.55f * s + face * 0.12f * s;
            Place(this.swords[4], crown - side * 0.06f * s, side, Vector3.up, s * 0.9f, fps ? 0f : appear);
            for (int i = 0; i < 2; i++)
            {
                // Two swords orbit at 1.25 times the spin rate, half a turn apart, 1.2 × scale
                // from the feet. Each lies along the orbit tangent and is shifted back 0.45 so its
                // length straddles the orbit point.
                float aa = (this.angle * 1.25f + i * 180f) * 0.017453292f;
                Vector3 dir = new Vector3(Mathf.Sin(aa), 0f, Mathf.Cos(aa));
                Vector3 s2 = Vector3.Cross(Vector3.up, dir);
                Vector3 grip = feet + Vector3.up * 0.95f * s + dir * 1.2f * s;
                Place(this.swords[5 + i], grip - s2 * 0.45f * s, s2, Vector3.up, s, appear);
            }
            this.DrawWhirl(feet, s, phase);
        }
        
        private void PlaceHandSword(Transform sword, HumanBodyBones bone, Vector3 sideNow, Vector3 face, Vector3 center, Vector3 feet, float s, float grow)
        {
            Transform hand = Bones.Get(this.pawn, bone);
            // Without a hand bone, the grip is estimated at chest height, offset to the side and
            // slightly forward.
            Vector3 grip = hand != null ? hand.position : feet + Vector3.up * 0.98f * s + sideNow * 0.34f * s + face * 0.12f * s;
            Vector3 fromTorso = DomainHelpers.Flat(grip - center);
            // If the grip is within 0.1 units of the torso axis, the outward direction becomes the
            // side vector.
            if (fromTorso.sqrMagnitude < 0.01f)
                fromTorso = sideNow;
            fromTorso.Normalize();
            // The blade points mostly outward from the torso, partly tangential so it trails the
            // spin, and tilts slightly up.
            Vector3 d = (fromTorso * 0.85f + Vector3.Cross(Vector3.up, fromTorso) * 0.45f + Vector3.up * 0.08f).normalized;
            Place(sword, grip, d, Vector3.up, s, grow);
        }
        
        private void PlaceArmpitSword(Transform sword, HumanBodyBones bone, Vector3 sideNow, Vector3 face, Vector3 feet, float s, float grow)
        {
            Transform up = Bones.Get(this.pawn, bone);
            Vector3 grip = (up != null ? up.position : feet + Vector3.up * 1.4f * s + sideNow * 0.2f * s) - Vector3.up * 0.1f * s + sideNow * 0.04f * s;
            Vector3 armpitOut = sideNow;
            // Since -Cross(up, side) equals face, the right sword points forward and down (0.7
            // face − 0.2 up). The left sword gets -face and points backward and down (−1.3 face −
            // 0.2 up).
            Vector3 d = -Vector3.Cross(Vector3.up, DomainHelpers.Flat(armpitOut).normalized) + face * -0.3f - Vector3.up * 0.2f;
            d.Normalize();
            Place(sword, grip - d * 0.15f * s, d, sideNow, s * 0.95f, grow);
        }
        
        private static void Place(Transform sword, Vector3 grip, Vector3 dir, Vector3 up, float s, float grow)
        {
            if (sword == null)
                return;
            if (dir.sqrMagnitude < 1E-06f)
                dir = Vector3.forward;
            sword.position = grip;
            // When the blade is nearly parallel to the requested up, forward is used as the up
            // hint so LookRotation stays well defined.
            sword.rotation = Quaternion.LookRotation(dir, Mathf.Abs(Vector3.Dot(dir.normalized, up.normalized)) > 0.95f ? Vector3.forward : up);
            sword.localScale = Vector3.one * s * grow;
        }
        
        private void DrawWhirl(Vector3 feet, float s, float envelope)
        {
            float[] height = { 0.35f, 0.95f, 1.6f };
            float[] coverage = { 0.75f, 0.95f, 0.65f };
            for (int ri = 0; ri < this.rings.Length; ri++)
            {
                LineRenderer ring = this.rings[ri];
                if (ring == null)
                    continue;
                // The three rings sit at 0.35, 0.95 and 1.6 × scale, with radii of 75, 95 and 65
                // percent of radius and a minimum of 0.8 × scale. For example, at radius 1 and
                // scale 1, the top ring uses 0.8 rather than 0.65.
                float R = Mathf.Max(0.8f * s, this.radius * coverage[ri]);
                float baseA = (this.angle * 1.1f + ri * 120f) * 0.017453292f;
                int n = ring.positionCount;
                for (int i = 0; i < n; i++)
                {
                    float f = (float)i / (float)(n - 1);
                    // Each ring is an arc of 3.8 radians trailing behind a leading angle that
                    // advances 1.1 times as fast as the spin. The rings are offset by 120 degrees,
                    // and each narrows by 8 percent toward its tail.
                    float a = baseA - f * 3.8f;
                    Vector3 p = feet + Vector3.up * height[ri] * s + new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * R * (1f - 0.08f * f);
                    ring.SetPosition(i, p);
                }
                // The alpha fades from head to tail and is scaled by the envelope, so the rings
                // vanish as the spin stops.
                Gradient g = new Gradient();
                g.SetKeys(new []
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(new Color(0.8f, 0.85f, 0.95f), 1f)
                }, new []
                {
                    new GradientAlphaKey(0.55f * envelope, 0f),
                    new GradientAlphaKey(0.25f * envelope, 0.4f),
                    new GradientAlphaKey(0f, 1f)
                });
                ring.colorGradient = g;
                ring.widthMultiplier = 0.07f * s;
            }
            // The chance per frame is deltaTime × 60, which is certain at 60 fps or below and
            // proportionally rarer above. Each hit emits two particles moving tangentially at 7–12
            // units with a small updraft.
            if (this.wind != null && envelope > 0.05f && UnityEngine.Random.value < Time.deltaTime * 60f)
            {
                for (int i = 0; i < 2; i++)
                {
                    float a = UnityEngine.Random.Range(0f, 6.2831855f);
                    Vector3 dir = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                    Vector3 from = feet + Vector3.up * UnityEngine.Random.Range(0.1f, 1.9f) * s + dir * UnityEngine.Random.Range(0.5f, 1f) * this.radius;
                    Fx.Emit(this.wind, from, Vector3.Cross(Vector3.up, dir) * UnityEngine.Random.Range(7f, 12f) + Vector3.up * 0.4f, UnityEngine.Random.Range(0.05f, 0.11f) * s, UnityEngine.Random.Range(0.15f, 0.3f), new Color(0.92f, 0.94f, 1f, 0.6f));
                }
            }
        }
        
        private void RestoreModel()
        {
            // spun guards against overwriting rotation the effect never changed. Clearing it first
            // makes repeated calls harmless.
            if (!this.spun || this.model == null)
                return;
            this.spun = false;
            try
            {
                this.model.localRotation = this.modelStart;
            }
            catch (Exception)
            {
            }
        }
        
        private void OnDestroy()
        {
            this.RestoreModel();
            KillerBSwordsFx cur;
            // The entry is removed only when it still maps to this instance, so a replacement
            // registered by Begin survives.
            if (this.pawn != null && Active.TryGetValue(this.pawn, out cur) && cur == this)
                Active.Remove(this.pawn);
        }
        
        /// <summary>
        /// One effect per pawn, used by Begin to replace and by OnDestroy to unregister.
        /// </summary>
        private static readonly Dictionary<Pawn, KillerBSwordsFx> Active = new Dictionary<Pawn, KillerBSwordsFx>();
        
        private Pawn pawn;
        private float duration;
        private float radius;
        /// <summary>
        /// t is elapsed seconds since Init, and angle is the accumulated spin in degrees.
        /// </summary>
        private float t;
        private float angle;
        /// <summary>
        /// Index order: 0–1 hands, 2–3 armpits, 4 head, 5–6 orbiting.
        /// </summary>
        private readonly Transform[] swords = new Transform[7];
        private readonly LineRenderer[] rings = new LineRenderer[3];
        private Transform model;
        private Quaternion modelStart;
        /// <summary>
        /// True while model.localRotation differs from modelStart because of the spin.
        /// </summary>
        private bool spun;
        private Vector3 baseFwd;
        private const float SpinSpeed = 900f;
        private ParticleSystem wind;
    }

}
