using UnityEngine;
using UnityEngine.Rendering;
using System;
using FMODUnity;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Carries the caster in a straight line by steering his own Rigidbody and the game's movement
    /// component. It stops when he arrives, meets a wall, stops getting anywhere, or runs out of time.
    /// </summary>
    internal class HeroMover : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 target;
        private float speed;
        private float until;
        private float stuckFor;
        private Vector3 lastPos;
        private Vector3 endPush;

        public static void Begin(Pawn pawn, Vector3 target, float speed, float maxTime, Vector3 endPush = default(Vector3))
        {
            if (pawn == null || !pawn.isLocalPlayer) return;   // the body is his own; the server's copy follows it
            // Calling Begin again on a pawn already travelling retargets the same component.
            HeroMover m = pawn.GetComponent<HeroMover>() ?? pawn.gameObject.AddComponent<HeroMover>();
            m.pawn = pawn;
            m.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            m.movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            m.target = target;
            // Speed is held to 2..60 m/s and travel time to 0.1..5 s.
            m.speed = Mathf.Clamp(speed, 2f, 60f);
            m.until = Time.time + Mathf.Clamp(maxTime, 0.1f, 5f);
            m.stuckFor = 0f;
            m.lastPos = pawn.transform.position;
            m.endPush = endPush;
            m.enabled = true;
            // no damage while he travels, and for a moment after
            if (pawn.Hurtbox != null) pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime,
                Time.time + Mathf.Clamp(maxTime, 0.1f, 5f) + 1f);
        }

        private void Stop()
        {
            try
            {
                // The optional end push becomes the final velocity. The movement component gets
                // only its horizontal part as its goal.
                if (body != null && !body.isKinematic) body.linearVelocity = endPush;
                if (movement != null) movement._goalVel = new Vector3(endPush.x, 0f, endPush.z);
            }
            catch (Exception) { }
            UnityEngine.Object.Destroy(this);
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead || Time.time >= until) { Stop(); return; }
            // A kinematic body is being driven by something else, so the mover leaves without
            // applying the end push.
            if (body.isKinematic) { UnityEngine.Object.Destroy(this); return; }
            Vector3 pos = body.position;
            Vector3 to = target - pos;
            float left = to.magnitude;
            // Arrival within 0.5 m counts as reached.
            if (left < 0.5f) { Stop(); return; }
            // Moving less than 0.02 m in a physics step counts as stuck. With a 0.02 s step, the
            // 0.2 s limit below is ten steps.
            if ((pos - lastPos).sqrMagnitude < 0.0004f) stuckFor += Time.fixedDeltaTime; else stuckFor = 0f;
            lastPos = pos;
            if (stuckFor > 0.2f) { Stop(); return; }   // it has met a wall, or the floor it was walking
            // The last step is capped so it lands on the target instead of passing it. For
            // example, at 30 m/s with a 0.02 s step and 0.55 m left, the speed becomes 27.5 m/s.
            Vector3 v = to / left * Mathf.Min(speed, left / Time.fixedDeltaTime);
            body.linearVelocity = v;
            try
            {
                if (movement != null)
                {
                    movement._goalVel = new Vector3(v.x, 0f, v.z);
                    // off whatever was underfoot as soon as it launched, or the next surface is never found
                    if (movement._groundingComponent != null && Mathf.Abs(v.y) > 0.5f)
                        movement._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception) { movement = null; }
            // This cancels gravity so the path stays straight. Acceleration mode ignores the
            // body's mass.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }
}
