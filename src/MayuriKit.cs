/*
 * Spell helpers and two reusable components. The static helpers pass refunds and new ids on to
 * BellatrixShared, look up NPCs by network id, flatten aim directions, gather NPCs in a cone or
 * players in a radius, and clip a throw's travel against walls. MayuriMover is added to the local
 * pawn and, each physics step, sets its rigidbody velocity and controller goal velocity toward a
 * point, cancelling gravity. It stops and removes itself on arrival, when stuck, on death, or at a
 * deadline. MayuriAnim is the base for timed visual effects: a subclass calls Begin, then draws
 * each frame in Tick until the effect's life runs out.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class MayuriKit
    {
        public static void Refund(Spell spell, string what, string why)
        {
            BellatrixShared.Refund(spell, what, why);
        }

        public static int NewId()
        {
            return BellatrixShared.NewId();
        }

        public static NpcBehaviour NpcById(uint id)
        {
            // Id 0 is treated as "no object" and is never looked up.
            if (id == 0) return null;
            NetworkIdentity ni;
            // The client's spawned table is checked first. The server's table is searched only
            // when a server is running, so a host can find an NPC in either table. A found object
            // without an NpcBehaviour still returns null.
            if (NetworkClient.spawned.TryGetValue(id, out ni) && ni != null) return ni.GetComponent<NpcBehaviour>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.GetComponent<NpcBehaviour>();
            return null;
        }

        /// <summary>XZ part of aim, so a sweep keeps one height even when
        /// the caster is aiming downwards.</summary>
        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v;
        }

        /// <summary>Aim direction with height removed, caster forward as
        /// fallback.</summary>
        public static Vector3 FlatAim(Pawn pawn)
        {
            Vector3 dir, tip;
            PokeAim.Get(pawn, out tip, out dir);
            Vector3 flat = Flat(dir);
            // A near-vertical aim flattens to almost nothing, below 0.001 squared or about 3 cm
            // long, so the caster's flattened forward is used instead. If that is flat too, world
            // forward is the last resort. For example, aiming straight down at (0,-1,0) falls
            // through to the caster's forward.
            if (flat.sqrMagnitude < 0.001f) flat = Flat(pawn.transform.forward);
            return flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
        }

        /// <summary>NPCs whose centre lies inside a cone, or very close to
        /// the origin, and has a clear line from the origin.</summary>
        public static List<NpcBehaviour> InCone(Vector3 origin, Vector3 dir, float range,
            float halfAngle, Transform casterRoot)
        {
            List<NpcBehaviour> result = new List<NpcBehaviour>();
            // A vertical dir flattens to zero, so every dot product is 0. Only NPCs within half a
            // metre then pass, unless halfAngle is above 90.
            Vector3 d = Flat(dir).normalized;
            // The half-angle is clamped to 1..180 degrees, and 180 gives cos -1, so every
            // direction passes. With 30 degrees, cos is about 0.866. An NPC 45 degrees off the aim
            // has a dot of about 0.707 and is skipped.
            float cos = Mathf.Cos(Mathf.Clamp(halfAngle, 1f, 180f) * Mathf.Deg2Rad);
            foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range))
            {
                Vector3 to = Flat(npc.CenterPosition - origin);
                // Within 0.5 m horizontally (0.25 squared) the angle test is skipped, because the
                // direction to such a close NPC is unreliable. The wall test still applies.
                if (to.sqrMagnitude > 0.25f && Vector3.Dot(to.normalized, d) < cos) continue;
                if (Combat.BlockedByWall(origin, npc.CenterPosition, casterRoot, npc.transform)) continue;
                result.Add(npc);
            }
            return result;
        }

        /// <summary>Living players near a point, never the excluded one.</summary>
        public static List<Pawn> PlayersNear(Vector3 center, float radius, Pawn except)
        {
            List<Pawn> result = new List<Pawn>();
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p == except || p.IsDead) continue;
                // Squared distances are compared to avoid a square root. The distance is from the
                // player's transform position and includes height, so this is a sphere, not a
                // cylinder.
                if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                result.Add(p);
            }
            return result;
        }

        /// <summary>How far a throw can actually travel along <paramref name="dir"/>
        /// before a wall, measured from above the start point and kept
        /// half a metre short of the obstacle.</summary>
        public static Vector3 ReachAlong(Vector3 from, Vector3 dir, float distance, Transform root)
        {
            // The probe starts 0.9 m above the start point so low floor bumps do not cut the throw
            // short.
            float space = Combat.FreeDistance(from + Vector3.up * 0.9f, dir, distance, 0.35f, root);
            // The result stays 0.5 m short of the free distance, and is clamped at zero. With
            // distance 10 and 6 m free, the point lands 5.5 m along dir. With 0.3 m free it stays
            // at from. Distances are in metres only when dir is unit length.
            return from + dir * Mathf.Max(0f, space - 0.5f);
        }
    }

    /// <summary>Moves the local pawn through the same velocity and goal
    /// velocity path ChadArcFlight uses, toward <see cref="target"/>, until
    /// it arrives, gets stuck, dies or times out.</summary>
    [DefaultExecutionOrder(-1000)]
    internal class MayuriMover : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 target;
        private float speed;
        /// <summary>
        /// Absolute Time.time deadline, not a duration.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds accumulated in a row with almost no movement.
        /// </summary>
        private float stuckFor;
        private Vector3 lastPos;

        public static void Begin(Pawn pawn, Vector3 target, float speed, float maxTime)
        {
            // Calls for any pawn other than the local player do nothing.
            if (pawn == null || !pawn.isLocalPlayer) return;
            // An existing mover is reused, so a second Begin retargets and restarts the timer
            // instead of stacking two movers.
            MayuriMover m = pawn.GetComponent<MayuriMover>() ?? pawn.gameObject.AddComponent<MayuriMover>();
            m.pawn = pawn;
            m.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            m.movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            m.target = target;
            // Speed is clamped to 2..60 m/s and the time limit to 0.1..5 s.
            m.speed = Mathf.Clamp(speed, 2f, 60f);
            m.until = Time.time + Mathf.Clamp(maxTime, 0.1f, 5f);
            m.stuckFor = 0f;
            m.lastPos = pawn.transform.position;
            // Re-enables a mover that was disabled but not yet destroyed.
            m.enabled = true;
            // half a second past the max time, so the invulnerability ends on
            // its own even if this object dies early.
            if (pawn.Hurtbox != null)
                pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime,
                    Time.time + Mathf.Clamp(maxTime, 0.1f, 5f) + 0.5f);
        }

        /// <summary>
        /// True only while a mover component exists and is enabled. Stop destroys the component, so
        /// this turns false once the destroy takes effect.
        /// </summary>
        public static bool Moving(Pawn pawn)
        {
            MayuriMover m = pawn != null ? pawn.GetComponent<MayuriMover>() : null;
            return m != null && m.enabled;
        }

        /// <summary>
        /// Zeroes both velocities so the pawn does not keep sliding after the move, then removes
        /// only this component. A kinematic body's velocity is left alone, and errors from the
        /// movement fields are ignored so the component is still removed.
        /// </summary>
        private void Stop()
        {
            try
            {
                if (body != null && !body.isKinematic) body.linearVelocity = Vector3.zero;
                if (movement != null) movement._goalVel = Vector3.zero;
            }
            catch (Exception) { }
            Destroy(this);
        }

        private void FixedUpdate()
        {
            // Losing the pawn or body, death, and the deadline all end the move through Stop, so
            // velocity is zeroed.
            if (pawn == null || body == null || pawn.IsDead || Time.time >= until) { Stop(); return; }
            // A kinematic body ends the move without touching its velocity.
            if (body.isKinematic) { Destroy(this); return; }
            Vector3 pos = body.position;
            Vector3 to = target - pos;
            float dist = to.magnitude;
            // Arrival counts as being within 0.6 m of the target.
            if (dist < 0.6f) { Stop(); return; }
            // Moving less than 2 cm in a step (0.0004 squared) counts as stuck. With 0.02 s steps,
            // about ten stuck steps in a row pass the 0.2 s limit and stop the move.
            if ((pos - lastPos).sqrMagnitude < 0.0004f) stuckFor += Time.fixedDeltaTime;
            else stuckFor = 0f;
            lastPos = pos;
            if (stuckFor > 0.2f) { Stop(); return; }

            // The speed is capped so one step cannot overshoot. dist / fixedDeltaTime covers the
            // remaining distance in exactly one step. With speed 60, dist 1 and a 0.02 s step,
            // that is min(60, 50) = 50 m/s.
            Vector3 vel = to / dist * Mathf.Min(speed, dist / Time.fixedDeltaTime);
            body.linearVelocity = vel;
            try
            {
                if (movement != null)
                {
                    // The controller gets only the horizontal part. It is released from grounding
                    // only when the path climbs or drops faster than 0.5 m/s.
                    movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                    if (movement._groundingComponent != null && Mathf.Abs(vel.y) > 0.5f)
                        movement._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception) { movement = null; }
            // An upward acceleration equal to gravity cancels it, so the body follows the set
            // velocity in a straight line.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }

    /// <summary>Base for effect objects: one Update animates a progress
    /// value 0..1 over <see cref="life"/> seconds, then materials go away.
    /// Round transitions kill the object so nothing survives the level.</summary>
    internal abstract class MayuriAnim : MonoBehaviour
    {
        /// <summary>
        /// Stays 1 second unless Begin sets it. t is elapsed time.
        /// </summary>
        protected float life = 1f;
        protected float t;
        /// <summary>
        /// Materials made through Mat, which are destroyed in OnDestroy.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// k is progress in 0..1 and dt is the frame time. Returning false or throwing ends the
        /// effect at once.
        /// </summary>
        protected abstract bool Tick(float k, float dt);

        /// <summary>
        /// Subclasses must call this to set the life (at least 0.05 s) and to hook round events.
        /// Without it, life stays 1 s and round changes do not remove the effect.
        /// </summary>
        protected void Begin(float life)
        {
            this.life = Mathf.Max(0.05f, life);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// The tinted material is recorded so OnDestroy can free it.
        /// </summary>
        protected Material Mat(Color c)
        {
            Material m = Fx.Tinted(c);
            mats.Add(m);
            return m;
        }

        protected LineRenderer Line(string name, int points, Material mat = null)
        {
            LineRenderer l = Fx.NewLine(transform, name);
            // A line always gets at least two points.
            l.positionCount = Mathf.Max(2, points);
            l.sharedMaterial = mat != null ? mat : Fx.SoftLine;
            return l;
        }

        protected ParticleSystem Particles(string name, int max, float gravity)
        {
            return Fx.NewParticles(transform, name, max, gravity);
        }

        protected void Kill()
        {
            // Unity's overloaded null check skips a component that is already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The last frame still calls Tick with k exactly 1 before destruction. With life 0.5
            // and t 0.52, k is 1, Tick runs, then the object is destroyed.
            float k = Mathf.Clamp01(t / life);
            bool ok;
            try { ok = Tick(k, dt); }
            catch (Exception) { ok = false; }
            if (!ok || t >= life) Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            // Removing handlers that were never added, because Begin was not called, does nothing.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }

        protected static void Ring(LineRenderer lr, Vector3 center, Vector3 a, Vector3 b, float r)
        {
            int pts = lr.positionCount;
            for (int i = 0; i < pts; i++)
            {
                // Dividing by pts - 1 makes the last point land on the first, closing the ring
                // without the loop flag. With 5 points the angles are 0, 90, 180, 270 and 360
                // degrees.
                float ang = (float)i / (pts - 1) * Mathf.PI * 2f;
                lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
            }
        }

        protected static void Straight(LineRenderer lr, Vector3 from, Vector3 to)
        {
            int pts = lr.positionCount;
            for (int i = 0; i < pts; i++)
                lr.SetPosition(i, Vector3.Lerp(from, to, (float)i / (pts - 1)));
        }
    }
}
