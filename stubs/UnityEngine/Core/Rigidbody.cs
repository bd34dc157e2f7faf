// Stand-in for the Unity engine (see README.md): Rigidbody, moved by the frame loop's physics step (forces, gravity, damping,
// constraints, collide-and-slide with OnCollisionEnter/Stay/Exit), and Joint as a plain holder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum RigidbodySleepMode { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

    public class Rigidbody : Component
    {
        Vector3 m_Velocity, m_AngularVelocity;
        Vector3 m_PendingVelocityChange, m_PendingAngularChange;
        Vector3? m_MoveTarget;
        Quaternion? m_RotateTarget;
        float m_Mass = 1f;
        bool m_Kinematic;
        bool m_Sleeping;
        HashSet<Collider> m_Touching = new HashSet<Collider>();

        public bool useGravity { get; set; } = true;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float drag { get => linearDamping; set => linearDamping = value; }
        public float angularDrag { get => angularDamping; set => angularDamping = value; }
        public RigidbodyConstraints constraints { get; set; }
        /// <summary>
        /// The physics step never reads collisionDetectionMode or interpolation; they are only
        /// stored, whereas Unity uses them for fast-moving bodies and for smoothing.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxLinearVelocity { get; set; } = 1e16f;
        /// <summary>
        /// maxDepenetrationVelocity, sleepThreshold and the solver iteration counts are only
        /// stored. No body falls asleep on its own here, while Unity puts slow bodies to sleep
        /// below sleepThreshold.
        /// </summary>
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;
        public bool automaticCenterOfMass { get; set; } = true;
        public bool automaticInertiaTensor { get; set; } = true;
        /// <summary>
        /// centerOfMass stays zero unless it is set, even with automaticCenterOfMass true, and
        /// torque ignores inertiaTensor and its rotation. Unity computes both from the colliders
        /// when they are automatic and uses them.
        /// </summary>
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = Math.Max(1e-7f, value);
        }

        public bool isKinematic
        {
            get => m_Kinematic;
            set => m_Kinematic = value;
        }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public Vector3 linearVelocity
        {
            get => m_Velocity;
            set { m_Velocity = value; m_Sleeping = false; }
        }

        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }

        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set { m_AngularVelocity = value; m_Sleeping = false; }
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public void MovePosition(Vector3 position)
        {
            if (m_Kinematic) m_MoveTarget = position;
            else transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            if (m_Kinematic) m_RotateTarget = rot;
            else transform.rotation = rot;
        }

        public void Move(Vector3 position, Quaternion rotation) { MovePosition(position); MoveRotation(rotation); }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        /// <summary>Forces take effect at the next physics step, as in the engine.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_Kinematic) return;
            m_Sleeping = false;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: m_PendingVelocityChange += force * (dt / m_Mass); break;
                case ForceMode.Acceleration: m_PendingVelocityChange += force * dt; break;
                case ForceMode.Impulse: m_PendingVelocityChange += force / m_Mass; break;
                case ForceMode.VelocityChange: m_PendingVelocityChange += force; break;
            }
        }

        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z), ForceMode.Force);
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (m_Kinematic) return;
            m_Sleeping = false;
            float dt = Time.fixedDeltaTime;
            // The inertia is taken as the mass times the (unit) inertia tensor.
            switch (mode)
            {
                case ForceMode.Force: m_PendingAngularChange += torque * (dt / m_Mass); break;
                case ForceMode.Acceleration: m_PendingAngularChange += torque * dt; break;
                case ForceMode.Impulse: m_PendingAngularChange += torque / m_Mass; break;
                case ForceMode.VelocityChange: m_PendingAngularChange += torque; break;
            }
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var cols = gameObject.GetComponentsInChildren<Collider>();
            if (cols.Length == 0) return position;
            Bounds b = cols[0].bounds;
            for (int i = 1; i < cols.Length; i++) b.Encapsulate(cols[i].bounds);
            return b.ClosestPoint(position);
        }

        public void WakeUp() { m_Sleeping = false; }
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public bool IsSleeping() => m_Sleeping;
        public void ResetCenterOfMass() { centerOfMass = Vector3.zero; }
        public void ResetInertiaTensor() { inertiaTensor = Vector3.one; }

        List<Collider> OwnColliders()
        {
            var list = new List<Collider>();
            foreach (var c in gameObject.GetComponentsInChildren<Collider>())
                if (!c.isTrigger && ReferenceEquals(c.attachedRigidbody, this)) list.Add(c);
            return list;
        }

        /// <summary>One physics step for this body.</summary>
        internal void Integrate(float dt)
        {
            if (m_Kinematic)
            {
                m_PendingVelocityChange = m_PendingAngularChange = Vector3.zero;
                if (m_MoveTarget.HasValue) { transform.position = m_MoveTarget.Value; m_MoveTarget = null; }
                if (m_RotateTarget.HasValue) { transform.rotation = m_RotateTarget.Value; m_RotateTarget = null; }
                return;
            }

            Vector3 v = m_Velocity + m_PendingVelocityChange;
            Vector3 w = m_AngularVelocity + m_PendingAngularChange;
            m_PendingVelocityChange = m_PendingAngularChange = Vector3.zero;
            if (m_Sleeping && v == Vector3.zero && w == Vector3.zero && !useGravity) return;
            if (useGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + dt * linearDamping);
            w *= 1f / (1f + dt * angularDamping);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            if (v.magnitude > maxLinearVelocity) v = v.normalized * maxLinearVelocity;

            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;

            Vector3 delta = v * dt;
            var touching = new HashSet<Collider>();
            var enter = new List<(Physics.SweepContact contact, Vector3 relVel)>();
            // Contacts are found only by sweeping this step's motion. A body that does not move
            // therefore sends OnCollisionExit to everything it touched, while Unity keeps resting
            // contacts.
            if (detectCollisions && delta.sqrMagnitude > 0f)
            {
                var contacts = new List<Physics.SweepContact>();
                Vector3 moved = Physics.SlideMove(OwnColliders(), delta, contacts);
                transform.position += moved;
                foreach (var ct in contacts)
                {
                    // Only this body's velocity changes on contact. The other body gets no push,
                    // unlike Unity, which resolves the contact for both bodies.
                    Rigidbody otherBody = ct.other.attachedRigidbody;
                    Vector3 rel = v - (otherBody != null ? otherBody.m_Velocity : Vector3.zero);
                    // The velocity into the surface is lost (no bounce).
                    float into = Vector3.Dot(v, ct.normal);
                    if (into < 0f) v -= ct.normal * into;
                    // Sliding friction on surfaces that hold the body up.
                    if (ct.normal.y > 0.5f)
                    {
                        Vector3 tangent = v - ct.normal * Vector3.Dot(v, ct.normal);
                        float speed = tangent.magnitude;
                        if (speed > 1e-6f)
                        {
                            float mu = Friction(ct.self, ct.other);
                            float drop = mu * Physics.gravity.magnitude * dt * ct.normal.y;
                            v -= tangent * (Math.Min(speed, drop) / speed);
                        }
                    }
                    if (touching.Add(ct.other)) enter.Add((ct, rel));
                }
            }
            else transform.position += delta;

            if (w.sqrMagnitude > 1e-12f)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;

            m_Velocity = v;
            m_AngularVelocity = w;

            // Collision messages.
            foreach (var (ct, rel) in enter)
            {
                string msg = m_Touching.Contains(ct.other) ? "OnCollisionStay" : "OnCollisionEnter";
                SendCollision(msg, ct, rel);
            }
            foreach (var gone in m_Touching)
                if (!touching.Contains(gone) && Object.IsAlive(gone))
                    SendCollision("OnCollisionExit", new Physics.SweepContact { self = null, other = gone }, Vector3.zero);
            m_Touching = touching;
        }

        /// <summary>
        /// Averages dynamicFriction whatever the materials' combine setting, taking 0.6 for a
        /// collider without a material. Unity honours the friction combine mode and static
        /// friction.
        /// </summary>
        static float Friction(Collider a, Collider b)
        {
            PhysicsMaterial ma = a != null ? a.sharedMaterial : null, mb = b != null ? b.sharedMaterial : null;
            float fa = ma != null ? ma.dynamicFriction : 0.6f, fb = mb != null ? mb.dynamicFriction : 0.6f;
            return (fa + fb) * 0.5f;
        }

        void SendCollision(string message, Physics.SweepContact ct, Vector3 relativeVelocity)
        {
            // The impulse is estimated from the relative speed times this body's mass along the
            // contact normal, not taken from a contact solve as in Unity.
            var toOther = new Collision
            {
                m_Collider = ct.other,
                m_Body = ct.other.attachedRigidbody,
                m_RelativeVelocity = relativeVelocity,
                m_Impulse = ct.normal * (relativeVelocity.magnitude * m_Mass),
                m_Contacts = ct.self == null ? new ContactPoint[0] : new[] { new ContactPoint { m_Point = ct.point, m_Normal = ct.normal, m_This = ct.self, m_Other = ct.other } }
            };
            Deliver(gameObject, message, toOther);
            if (ct.self != null && !ReferenceEquals(ct.self.m_GameObject, m_GameObject)) Deliver(ct.self.m_GameObject, message, toOther);

            var toSelf = new Collision
            {
                m_Collider = ct.self,
                m_Body = this,
                m_RelativeVelocity = relativeVelocity,
                m_Impulse = -toOther.m_Impulse,
                m_Contacts = ct.self == null ? new ContactPoint[0] : new[] { new ContactPoint { m_Point = ct.point, m_Normal = -ct.normal, m_This = ct.other, m_Other = ct.self } }
            };
            if (Object.IsAlive(ct.other)) Deliver(ct.other.m_GameObject, message, toSelf);
        }

        static void Deliver(GameObject go, string message, Collision collision)
        {
            if (!Object.IsAlive(go) || !go.activeInHierarchy) return;
            foreach (var c in go.m_Components.ToArray())
            {
                // Disabled behaviours are skipped here, whereas Unity also sends collision
                // messages to disabled MonoBehaviours.
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !mb.m_Enabled) continue;
                var m1 = CoreWorld.FindMethod(mb.GetType(), message, 1);
                if (m1 != null && m1.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(Collision))) { CoreWorld.Call(mb, m1, new object[] { collision }); continue; }
                var m0 = CoreWorld.FindMethod(mb.GetType(), message, 0);
                if (m0 != null) CoreWorld.Call(mb, m0, null);
            }
        }
    }

    /// <summary>Plain holder: joints keep their settings; the stand-in physics does not solve them.</summary>
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        /// <summary>
        /// Break limits are stored, but no joint ever breaks here, and currentForce and
        /// currentTorque always read zero, unlike Unity.
        /// </summary>
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
        public Vector3 currentForce => Vector3.zero;
        public Vector3 currentTorque => Vector3.zero;
    }
}
