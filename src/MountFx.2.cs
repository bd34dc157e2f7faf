using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Base for rideable mounts. Three phases -- the mount forms under the rider,
    /// the riding phase (the model follows the rider's seat, turning toward their
    /// movement and banking and pitching with it), and the dismount (the model
    /// shrinks away and the object is destroyed).
    ///
    /// The local rider is given the flight lift and, if asked, the third-person
    /// view for the ride's length. The model's motion is the same on every peer:
    /// its inputs are the rider's position and aim.
    /// </summary>
    internal abstract class MountFx : MonoBehaviour
    {
        /// <summary>
        /// One live mount per pawn; an entry is removed only by the mount it names, so a replaced
        /// mount can't evict its successor.
        /// </summary>
        private static readonly Dictionary<Pawn, MountFx> Active = new Dictionary<Pawn, MountFx>();

        protected Pawn Rider;
        protected float Duration;
        protected float T;                                // seconds since it began

        protected Transform Model;                        // the world-space shape
        protected Vector3 Velocity;                       // the rider's, smoothed
        protected float Yaw = 0f;                         // degrees, smoothed toward the aim at rate
        protected float Bank;                             // degrees
        protected float Pitch;                            // degrees, nose up positive
        /// <summary>
        /// Negative until the dismount starts; afterwards it holds T at that moment, and every "is
        /// it alive" check compares against zero.
        /// </summary>
        private float endedAt = -1f;                      // time the dismount began
        /// <summary>
        /// Negative means this mount never started a lift; End uses it to tell whether the current
        /// lift is still this mount's.
        /// </summary>
        private float flightEnds = -1f;                   // when this (re)started the lift

        private float speed;
        private float climb;
        private bool thirdPerson;
        private bool riding;                              // the riding phase has begun
        private Vector3 lastPos;
        protected readonly List<Material> Materials = new List<Material>();

        /// <summary>Seconds the mount takes to form.</summary>
        protected virtual float FormTime => 0.8f;
        /// <summary>
        /// Dismount length in seconds; LateUpdate treats anything under 0.05 as 0.05 to avoid
        /// dividing by zero.
        /// </summary>
        protected virtual float VanishTime => 1f;
        protected virtual Vector3 Seat => new Vector3(0f, -0.12f, 0f);
        protected virtual float MaxBank => 30f;
        protected virtual float MaxPitch => 18f;

        protected abstract void Build(Transform root);

        /// <summary>Ride time so far (zero while forming).</summary>
        public float RideAge => riding ? T - FormTime : 0f;
        /// <summary>
        /// False while forming and from the moment the dismount begins.
        /// </summary>
        public bool IsRiding => riding && endedAt < 0f;

        /// <summary>
        /// The rider's size, so the mount fits them: their vertical scale, clamped,
        /// and 1 without a rider.
        /// </summary>
        public float Scale =>
            Rider != null ? Mathf.Clamp(Rider.transform.localScale.y, 0.2f, 3f) : 1f;

        /// <summary>
        /// Mounts a rideable. A rider already on one of this kind has that one
        /// extended instead; one on another kind has it ended first. Null when
        /// the pawn is gone.
        /// </summary>
        public static T Begin<T>(Pawn pawn, float duration, float speed, float climb, bool thirdPerson)
            where T : MountFx
        {
            if (pawn == null) return null;
            if (Active.TryGetValue(pawn, out MountFx current) && current != null && current.endedAt < 0f)
            {
                if (current is T same)
                {
                    same.Extend(duration);
                    return same;
                }
                // Read before End, which sets endedAt and so makes IsRiding false.
                bool keepFlying = current.IsRiding;               // one already riding carries its flight over
                // A replaced mount leaves the lift and the view hold alone, since the new mount
                // takes them over.
                current.End(replaced: true);                      // the rider's lift is kept for the new one
                T fresh = new GameObject("MOD_Mount_" + typeof(T).Name).AddComponent<T>();
                fresh.Init(pawn, duration, speed, climb, thirdPerson);
                if (keepFlying) fresh.KeepFlying();
                return fresh;
            }

            T made = new GameObject("MOD_Mount_" + typeof(T).Name).AddComponent<T>();
            made.Init(pawn, duration, speed, climb, thirdPerson);
            return made;
        }

        /// <summary>The rider's mount, if they have one alive.</summary>
        public static MountFx For(Pawn pawn)
        {
            return pawn != null && Active.TryGetValue(pawn, out MountFx m) && m != null && m.endedAt < 0f ? m : null;
        }

        private void Init(Pawn pawn, float duration, float speed, float climb, bool thirdPerson)
        {
            Rider = pawn;
            // At least one second of ride, whatever the caller asks.
            Duration = Mathf.Max(1f, duration);
            this.speed = speed;
            this.climb = climb;
            this.thirdPerson = thirdPerson;
            Active[pawn] = this;
            lastPos = pawn.transform.position;

            Vector3 aim = DomainHelpers.Flat(pawn.AimDirection.sqrMagnitude > 0.01f
                ? pawn.AimDirection : pawn.transform.forward);
            // Yaw is measured from +Z toward +X, e.g. an aim of (1, 0, 0) gives 90 degrees.
            Yaw = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            
            Model = new GameObject("model").transform;
            Model.SetParent(transform, false);
            try { Build(Model); }
            catch (System.Exception e) { Plugin.Log.LogWarning(GetType().Name + " model failed: " + e.Message); }
            // dt 0 snaps the model to the seat so it doesn't slide in from the origin on the first
            // frame.
            Place(0f);
            try { OnForm(0f); } catch (System.Exception) { }
        }

        /// <summary>Another move with time left: ride that long from now.</summary>
        private void Extend(float more)
        {
            // Never shortens the ride: a shorter new request keeps the remaining time, e.g.
            // RideAge 4, Duration 10, more 3 stays 10.
            Duration = Mathf.Max(Duration, RideAge + more);
            if (riding && Rider != null && Rider.isLocalPlayer)
            {
                // Before the ride starts, StartRide gives the lift anyway; at least half a second
                // is granted so a call near the end still lifts.
                float f = Mathf.Max(0.5f, Duration - RideAge);
                CrackFlight.Begin(Rider, f, speed, climb);
                flightEnds = Time.time + f;
                if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", f);
            }
        }

        /// <summary>Takes over the flight of the mount this one replaced, forming time included.</summary>
        private void KeepFlying()
        {
            if (Rider == null || !Rider.isLocalPlayer) return;
            // Forming time is included because the replacement still has to form before its own
            // ride starts.
            float f = FormTime + Duration;
            CrackFlight.Begin(Rider, f, speed, climb);
            flightEnds = Time.time + f;
            if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", f);
        }

        /// <summary>Ends the ride early: the dismount begins.</summary>
        public void End() => End(false);

        private void End(bool replaced)
        {
            // Ending is idempotent: the timer and callbacks run once.
            if (endedAt >= 0f) return;
            endedAt = T;
            if (Rider != null)
            {
                if (Rider.isLocalPlayer && !replaced)
                {
                    ThirdPersonHold.Release(Rider, "mount");
                    // Shorten the lift rather than cut it (its own drop), but only while
                    // it's ours to shorten -- someone else may be lifting the rider now.
                    var cf = Rider.GetComponent<CrackFlight>();
                    // The 0.25 s slack allows for rounding between this mount's recorded end and
                    // the lift's own; a lift that runs later belongs to something else and is left
                    // alone.
                    if (cf != null && flightEnds > 0f && cf.FlightUntil <= flightEnds + 0.25f)
                        cf.EndFlightSoon();
                }
                // Removed at once rather than on destroy, so For and Begin see no mount during the
                // dismount.
                if (Active.TryGetValue(Rider, out MountFx cur) && cur == this) Active.Remove(Rider);
            }
            try { OnEnd(); } catch (System.Exception) { }
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            T += dt;

            if (endedAt < 0f)
            {
                // The rider is gone, dead, or out of ride time: the dismount begins.
                if (Rider == null || Rider.IsDead || (riding && RideAge >= Duration)) End();
            }
            if (Rider != null)
            {
                Vector3 pos = Rider.transform.position;
                // dt is floored so a zero-length frame can't divide by zero.
                Vector3 raw = (pos - lastPos) / Mathf.Max(dt, 0.0001f);
                lastPos = pos;
                // Over 30 units per second is taken as a jump in position and zeroed, so the
                // smoothed velocity isn't flung.
                if (raw.sqrMagnitude > 30f * 30f) raw = Vector3.zero;    // a teleport, not a flight
                // Frame-rate independent smoothing: the weight 1 - e^(-6 dt) is about 0.095 at 60
                // fps.
                Velocity = Vector3.Lerp(Velocity, raw, 1f - Mathf.Exp(-dt * 6f));
            }

            if (endedAt >= 0f)
            {
                // Dismount: the shape shrinks away; once it's gone, so is the object.
                float k = Mathf.Clamp01((T - endedAt) / Mathf.Max(0.05f, VanishTime));
                // A failing override counts as finished, so a broken subclass still gets destroyed
                // instead of lingering.
                try { OnVanish(k, dt); }
                catch (System.Exception) { k = 1f; }
                if (k >= 1f) Destroy(gameObject);
                return;
            }

            if (!riding)
            {
                // Forming: the form builds, and the ride starts once it is whole.
                float k = Mathf.Clamp01(T / Mathf.Max(0.05f, FormTime));
                Place(dt);
                // Likewise, a failing OnForm starts the ride at once rather than forming forever.
                try { OnForm(k); } catch (System.Exception) { k = 1f; }
                if (k >= 1f) StartRide();
                return;
            }

            Steer(dt);
            Place(dt);
            try { Animate(dt); } catch (System.Exception) { }
        }

        /// <summary>The ride begins: the local rider gets the lift (and the view, if asked).</summary>
        private void StartRide()
        {
            riding = true;
            if (Rider != null && Rider.isLocalPlayer)
            {
                CrackFlight.Begin(Rider, Duration, speed, climb);
                // Max keeps a longer lift that KeepFlying already granted.
                flightEnds = Mathf.Max(flightEnds, Time.time + Duration);
                if (thirdPerson) ThirdPersonHold.Hold(Rider, "mount", Duration);
            }
            try { OnMount(); } catch (System.Exception) { }
        }

        /// <summary>
        /// Facing follows the rider's horizontal movement; while they are nearly
        /// still, it follows their flattened aim. The turn is rate-limited, and
        /// bank and pitch follow the turn rate and the speed and climb.
        /// </summary>
        private void Steer(float dt)
        {
            Vector3 vel = Velocity;
            vel.y = 0f;
            float target = Yaw;
            // Above 1 unit per second horizontally the mount faces its movement; slower, it faces
            // the aim, else it holds its yaw.
            if (vel.sqrMagnitude > 1f) target = Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg;
            else if (Rider != null && Rider.AimDirection.sqrMagnitude > 0.01f)
            {
                Vector3 aim = DomainHelpers.Flat(Rider.AimDirection);
                target = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            }
            // At 60 fps that is about 3.3 degrees per frame.
            float limit = 200f * dt;                       // ~200 deg/s max turn
            float next = Mathf.MoveTowardsAngle(Yaw, target, limit);
            // The turn actually made per second, which drives the bank: 200 deg/s right gives -44,
            // clamped to -MaxBank.
            float rate = Mathf.DeltaAngle(Yaw, next) / Mathf.Max(dt, 1e-4f);
            Yaw = next;

            Bank = Mathf.Lerp(Bank, Mathf.Clamp(-rate * 0.22f, -MaxBank, MaxBank), 1f - Mathf.Exp(-dt * 4f));
            // Nose rises with horizontal speed and dips when climbing, each part clamped to
            // MaxPitch.
            Pitch = Mathf.Lerp(Pitch, Mathf.Clamp(vel.magnitude * 1.2f, 0f, MaxPitch)
                - Mathf.Clamp(Velocity.y * 2f, -MaxPitch, MaxPitch), 1f - Mathf.Exp(-dt * 4f));
        }

        /// <summary>
        /// Keeps the model under the rider's seat, following closely; dt 0 snaps
        /// it there.
        /// </summary>
        private void Place(float dt)
        {
            if (Rider == null || Model == null) return;
            float s = Scale;
            Quaternion fy = Quaternion.Euler(0f, Yaw, 0f);
            Vector3 target = Rider.transform.position + fy * (Seat * s);
            // A follow rate of 30 keeps the model close behind the rider without jitter.
            Model.position = dt <= 0f ? target : Vector3.Lerp(Model.position, target, 1f - Mathf.Exp(-dt * 30f));
            Model.rotation = Quaternion.Euler(Pitch, Yaw, Bank);
            Model.localScale = Vector3.one * s;
        }

        protected virtual void OnForm(float k)
        {
            // Smoothstep growth from 1% to full size; never zero so the transform stays
            // invertible.
            if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.01f, k * k * (3f - 2f * k));
        }

        protected virtual void OnMount() { }

        protected virtual void Animate(float dt) { }

        protected virtual void OnEnd() { }

        protected virtual void OnVanish(float k, float dt)
        {
            // Linear shrink, floored at 1% for the same reason.
            if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.01f, 1f - k);
        }

        protected virtual void OnDestroy()
        {
            if (Rider != null)
            {
                if (Active.TryGetValue(Rider, out MountFx cur) && cur == this) Active.Remove(Rider);
                // Destroyed without a dismount (e.g. the scene unloading), so the view hold is
                // released here.
                if (Rider.isLocalPlayer && endedAt < 0f) ThirdPersonHold.Release(Rider, "mount");
            }
            // Materials made through Mat and Clear belong to this mount and go with it.
            foreach (Material m in Materials) if (m != null) Destroy(m);
        }

        protected Material Mat(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            Materials.Add(m);
            return m;
        }

        protected Material Clear(Color c)
        {
            Material m = Fx.Tinted(c);
            Materials.Add(m);
            return m;
        }
    }
}
