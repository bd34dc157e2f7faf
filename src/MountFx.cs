/*
 * Runs a summoned mount that a pawn rides, keeping at most one live mount per pawn in a static map
 * that Begin creates, extends or replaces. Each instance moves through three phases from
 * LateUpdate: it forms, then rides, then vanishes and destroys itself. Its own clock T and the
 * endedAt mark decide which phase runs. While riding, it turns the pawn's measured velocity into
 * yaw, bank and pitch and places the model at a seat offset. For the local player, starting and
 * ending the ride grants and withdraws flight and a third-person view hold. Subclasses supply the
 * model through Build and the phase hooks.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Base for riding summons: follows the pawn, turns toward travel, banks in corners, pitches a little.
    internal abstract class MountFx : MonoBehaviour
    {
        protected Pawn Rider;
        /// <summary>
        /// T counts seconds since creation and is advanced in LateUpdate. Duration is the riding
        /// time after forming and is at least 1 second.
        /// </summary>
        protected float Duration, T;
        protected Transform Model;
        protected Vector3 Velocity;
        /// <summary>
        /// Degrees, fed straight into the model's Euler rotation in Place, in the order pitch, yaw,
        /// bank.
        /// </summary>
        protected float Yaw, Bank, Pitch;
        /// <summary>
        /// Flight speed and climb passed to CrackFlight each time flight is granted or refreshed.
        /// </summary>
        private float speed, climb;
        private bool thirdPerson, riding;
        /// <summary>
        /// Value of T when the ride ended; negative means the mount is still live. End sets it once
        /// and returns early on any later call.
        /// </summary>
        private float endedAt = -1f;
        /// <summary>
        /// Time.time at which the flight this mount granted runs out, or -1 if it granted none. End
        /// compares it with the flight's own end before cutting the flight short.
        /// </summary>
        private float flightEnds = -1f;
        /// <summary>
        /// Rider position from the previous frame, used to measure velocity by difference.
        /// </summary>
        private Vector3 lastPos;
        /// <summary>
        /// Materials made through Mat or Clear, destroyed in OnDestroy.
        /// </summary>
        protected readonly List<Material> Materials = new List<Material>();
        /// <summary>
        /// Maps each pawn to its live mount. An entry is removed only by the mount it points to, so
        /// a replaced mount cannot evict its successor.
        /// </summary>
        private static readonly Dictionary<Pawn, MountFx> Active = new Dictionary<Pawn, MountFx>();

        protected virtual float FormTime { get { return 0.8f; } }
        protected virtual float VanishTime { get { return 1f; } }
        protected virtual Vector3 Seat { get { return new Vector3(0f, -0.12f, 0f); } }
        protected virtual float MaxBank { get { return 30f; } }
        protected virtual float MaxPitch { get { return 18f; } }
        /// <summary>
        /// False while forming and after End, even though the model is still visible while it
        /// vanishes.
        /// </summary>
        public bool IsRiding { get { return riding && endedAt < 0f; } }
        /// <summary>
        /// Seconds spent riding, e.g. T 3.8 with FormTime 0.8 gives 3. It reads 0 while forming,
        /// which is what Extend and the dismount check rely on.
        /// </summary>
        public float RideAge { get { return riding ? T - FormTime : 0f; } }
        /// <summary>
        /// The rider's vertical scale clamped to 0.2–3, so a shrunken or enlarged pawn gets a
        /// proportionate mount.
        /// </summary>
        public float Scale { get { return Rider != null ? Mathf.Clamp(Rider.transform.localScale.y, 0.2f, 3f) : 1f; } }

        protected abstract void Build(Transform root);

        /// <summary>
        /// A live mount of the same type is extended rather than rebuilt. A live mount of another
        /// type is ended and replaced. An ended or missing mount gets a fresh one.
        /// </summary>
        public static T Begin<T>(Pawn pawn, float duration, float speed, float climb, bool thirdPerson) where T : MountFx
        {
            if (pawn == null) return null;
            MountFx existing;
            if (Active.TryGetValue(pawn, out existing) && existing != null && existing.endedAt < 0f)
            {
                T re = existing as T;
                if (re != null)
                {
                    re.Extend(duration);
                    return re;
                }
                bool wasRiding = existing.IsRiding;
                // Ended as replaced so it neither releases the view hold nor cuts the flight the
                // new mount continues. End also removes its map entry before the new Init claims
                // the pawn.
                existing.End(true);
                var fresh = new GameObject("MOD_Mount_" + typeof(T).Name).AddComponent<T>();
                fresh.Init(pawn, duration, speed, climb, thirdPerson);
                // Without this, the local player would lose flight during the new mount's forming
                // phase.
                if (wasRiding) fresh.KeepFlying();
                return fresh;
            }
            var made = new GameObject("MOD_Mount_" + typeof(T).Name).AddComponent<T>();
            made.Init(pawn, duration, speed, climb, thirdPerson);
            return made;
        }

        public static MountFx For(Pawn pawn)
        {
            MountFx m;
            // Returns null for a pawn whose mount has already ended, even while that mount is
            // still vanishing.
            return pawn != null && Active.TryGetValue(pawn, out m) && m != null && m.endedAt < 0f ? m : null;
        }

        /// <summary>
        /// Registers the material so OnDestroy frees it; Clear below does the same for tinted ones.
        /// </summary>
        protected Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow);
            Materials.Add(m);
            return m;
        }

        protected Material Clear(Color c)
        {
            Material m = Fx.Tinted(c);
            Materials.Add(m);
            return m;
        }

        private void Init(Pawn pawn, float duration, float speed, float climb, bool thirdPerson)
        {
            Rider = pawn;
            Duration = Mathf.Max(1f, duration);
            this.speed = speed;
            this.climb = climb;
            this.thirdPerson = thirdPerson;
            // Overwrites any entry. Begin has already ended a different live mount before getting
            // here.
            Active[pawn] = this;
            lastPos = pawn.transform.position;
            // Initial heading from the flattened aim, or from the pawn's forward when the aim is
            // near zero; Atan2(x, z) gives degrees clockwise from +z.
            Vector3 aim = DomainHelpers.Flat(pawn.AimDirection.sqrMagnitude > 0.01f ? pawn.AimDirection : pawn.transform.forward);
            Yaw = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            Model = new GameObject("model").transform;
            Model.SetParent(transform, false);
            // A failing Build is only logged, and the ride still runs with an empty model.
            try { Build(Model); }
            catch (System.Exception e) { Plugin.Log.LogWarning(GetType().Name + " model failed: " + e.Message); }
            // dt 0 snaps the model to the seat instead of sliding in from the origin.
            Place(0f);
            try { OnForm(0f); } catch (System.Exception) { }
        }

        // Casting again keeps the ride going; the local player's flight and view hold are
        // refreshed for the time that is left.
        private void Extend(float more)
        {
            // extending only pushes the end further out, never resets it from zero
            Duration = Mathf.Max(Duration, RideAge + more);
            // Before the ride starts, RideAge is 0, so Duration simply becomes at least the new
            // amount and StartRide grants the flight later. Example: Duration 10 and RideAge 7
            // with 10 more gives 17, and 10 seconds of flight are refreshed.
            if (riding && Rider != null && Rider.isLocalPlayer)
            {
                float left = Mathf.Max(0.5f, Duration - RideAge);
                CrackFlight.Begin(Rider, left, speed, climb);
                flightEnds = Time.time + left;
                if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", left);
            }
        }

        // Replaced a mount that was already riding: carry on by flight alone, skipping the dismount.
        private void KeepFlying()
        {
            if (Rider == null || !Rider.isLocalPlayer) return;
            // Covers the forming phase plus the whole ride; StartRide later grants Duration again
            // and keeps the later end in flightEnds.
            float left = FormTime + Duration;
            CrackFlight.Begin(Rider, left, speed, climb);
            flightEnds = Time.time + left;
            if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", left);
        }

        public void End() { End(false); }

        private void End(bool replaced)
        {
            // Makes End idempotent: the dismount check in LateUpdate can call it every frame.
            if (endedAt >= 0f) return;
            endedAt = T;
            if (Rider != null)
            {
                if (Rider.isLocalPlayer && !replaced)
                {
                    ThirdPersonHold.Release(Rider, "mount");
                    // Flight is only cut short when nothing else has pushed it past this ride's end.
                    CrackFlight cf = Rider.GetComponent<CrackFlight>();
                    // Allows 0.25 seconds of slack. With flightEnds 100, a flight ending at 100.1
                    // is cut, but one pushed to 105 by another source is left alone.
                    if (cf != null && flightEnds > 0f && cf.FlightUntil <= flightEnds + 0.25f) cf.EndFlightSoon();
                }
                MountFx cur;
                if (Active.TryGetValue(Rider, out cur) && cur == this) Active.Remove(Rider);
            }
            try { OnEnd(); } catch (System.Exception) { }
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            T += dt;
            // Force dismount: rider gone, dead, or past the duration.
            if (endedAt < 0f && (Rider == null || Rider.IsDead || (riding && RideAge >= Duration))) End();
            // Track the pawn's own motion rather than aim direction, so the ride still turns and
            // banks while the wand is pointed somewhere else. Clamped so the first frame and any
            // teleport snap do not flick the mount around.
            if (Rider != null)
            {
                Vector3 p = Rider.transform.position;
                // Measures the pawn's real motion from frame to frame; the Max guards against a
                // zero frame time.
                Vector3 raw = (p - lastPos) / Mathf.Max(dt, 0.0001f);
                lastPos = p;
                // Anything over 30 m/s is treated as a teleport or first-frame jump and counted as
                // standing still.
                if (raw.sqrMagnitude > 30f * 30f) raw = Vector3.zero;
                // Frame-rate-independent smoothing: at 60 fps each frame closes about 1 - e^-0.1 ≈
                // 9.5% of the gap.
                Velocity = Vector3.Lerp(Velocity, raw, 1f - Mathf.Exp(-dt * 6f));
            }
            if (endedAt >= 0f)
            {
                // Vanish progress from 0 to 1 over VanishTime, floored at 0.05 seconds to avoid
                // dividing by zero.
                float k = Mathf.Clamp01((T - endedAt) / Mathf.Max(0.05f, VanishTime));
                // any failure in the end animation must not strand the object alive in the world
                try { OnVanish(k, dt); } catch (System.Exception) { k = 1f; }
                if (k >= 1f) Destroy(gameObject);
                return;
            }
            if (!riding)
            {
                // Form progress measured from creation, since T starts at 0 in Init.
                float k = Mathf.Clamp01(T / Mathf.Max(0.05f, FormTime));
                Place(dt);
                // a failing form animation must not keep the ride forming forever
                try { OnForm(k); } catch (System.Exception) { k = 1f; }
                if (k >= 1f) StartRide();
                return;
            }
            Steer(dt);
            Place(dt);
            try { Animate(dt); } catch (System.Exception) { }
        }

        private void StartRide()
        {
            riding = true;
            // the local player gets the flight and, if asked for, the third-person view for the ride
            if (Rider != null && Rider.isLocalPlayer)
            {
                CrackFlight.Begin(Rider, Duration, speed, climb);
                // Max keeps a later end already set by KeepFlying or Extend.
                flightEnds = Mathf.Max(flightEnds, Time.time + Duration);
                if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", Duration);
            }
            try { OnMount(); } catch (System.Exception) { }
        }

        private void Steer(float dt)
        {
            Vector3 flat = Velocity;
            flat.y = 0f;
            float target = Yaw;
            // Faces the direction of travel only above 1 m/s of horizontal speed. Otherwise it
            // faces the aim, or keeps its current heading.
            if (flat.sqrMagnitude > 1f) target = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
            else if (Rider != null && Rider.AimDirection.sqrMagnitude > 0.01f)
            {
                Vector3 aim = DomainHelpers.Flat(Rider.AimDirection);
                target = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            }
            float from = Yaw;
            // Turns at up to 200 degrees per second along the shorter way round.
            Yaw = Mathf.MoveTowardsAngle(Yaw, target, 200f * dt);
            float yawRate = Mathf.DeltaAngle(from, Yaw) / Mathf.Max(dt, 0.0001f);
            // Banks against the turn. A full 200°/s turn gives -44 degrees, clamped to -30 by the
            // default MaxBank, and the bank eases in at rate 4.
            Bank = Mathf.Lerp(Bank, Mathf.Clamp(-yawRate * 0.22f, -MaxBank, MaxBank), 1f - Mathf.Exp(-dt * 4f));
            // Noses down with forward speed and up when climbing. At 10 m/s level the target is 12
            // degrees; climbing at 3 m/s subtracts 6 more.
            Pitch = Mathf.Lerp(Pitch, Mathf.Clamp(flat.magnitude * 1.2f, 0f, MaxPitch) - Mathf.Clamp(Velocity.y * 2f, -MaxPitch, MaxPitch), 1f - Mathf.Exp(-dt * 4f));
        }

        private void Place(float dt)
        {
            if (Rider == null || Model == null) return;
            float s = Scale;
            Quaternion flatRot = Quaternion.Euler(0f, Yaw, 0f);
            // The seat offset turns with yaw only and scales with the rider, so bank and pitch
            // never shift the seat.
            Vector3 want_ = Rider.transform.position + flatRot * (Seat * s);
            // Follows the seat tightly (rate 30) to hide frame jitter, but snaps when called with
            // dt 0.
            Model.position = dt <= 0f ? want_ : Vector3.Lerp(Model.position, want_, 1f - Mathf.Exp(-dt * 30f));
            Model.rotation = Quaternion.Euler(Pitch, Yaw, Bank);
            Model.localScale = Vector3.one * s;
        }

        // proportions scale with the rider, and the ride grows in instead of popping out
        protected virtual void OnForm(float k) { if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.01f, k * k * (3f - 2f * k)); }
        protected virtual void OnMount() { }
        protected virtual void Animate(float dt) { }
        protected virtual void OnEnd() { }
        /// <summary>
        /// Shrinks linearly to the 0.01 floor as k goes to 1.
        /// </summary>
        protected virtual void OnVanish(float k, float dt)
        {
            if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.01f, 1f - k);
        }

        protected virtual void OnDestroy()
        {
            if (Rider != null)
            {
                MountFx cur;
                if (Active.TryGetValue(Rider, out cur) && cur == this) Active.Remove(Rider);
                // Releases the view hold only when End never ran, because End has already released
                // it otherwise.
                if (Rider.isLocalPlayer && endedAt < 0f) ThirdPersonHold.Release(Rider, "mount");
            }
            // Frees every material this mount created through Mat or Clear.
            foreach (Material m in Materials)
                if (m != null) Destroy(m);
        }
    }
}
