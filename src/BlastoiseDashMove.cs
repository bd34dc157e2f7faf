/*
 * On the caster's own client, a component on the pawn sets the rigidbody's velocity every physics
 * step. During the windup it holds the pawn still, then charges along dir at speed until the time
 * runs out or a wall comes close. Both timers count from Setup, and Release clears the horizontal
 * motion before the component removes itself.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Skull Bash's own drive-mode: pure rigidbody velocity at execution order -1000,
    // wall-stopped by a capsule cast. Ends by dropping the horizontal speed.
    [DefaultExecutionOrder(-1000)]
    internal class BlastoiseDashMove : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 dir;
        private float speed;
        private float windup, duration, t;
        private float stuckFor;

        public static void Begin(Pawn pawn, Vector3 dir, float speed, float windup, float duration)
        {
            // An existing component is reused, so recasting restarts its timer instead of adding a
            // second driver.
            var m = pawn.GetComponent<BlastoiseDashMove>() ?? pawn.gameObject.AddComponent<BlastoiseDashMove>();
            m.Setup(pawn, dir, speed, windup, duration);
        }

        private void Setup(Pawn pawn, Vector3 dir, float speed, float windup, float duration)
        {
            this.pawn = pawn;
            // A zero direction falls back to the pawn's flat facing.
            this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
            this.speed = speed;
            this.windup = windup;
            this.duration = duration;
            t = 0f;
            stuckFor = 0f;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            if (pawn.Hurtbox != null)
                pawn.Hurtbox.InvulnerableTime = Time.time + windup + duration + 0.5f;
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
            t += Time.fixedDeltaTime;
            float total = windup + duration;
            if (t >= total) { Release(); return; }
            // If the body stays kinematic for more than 0.2 s in total, the component removes
            // itself without running Release.
            if (body.isKinematic) { if ((stuckFor += Time.fixedDeltaTime) > 0.2f) Destroy(this); return; }

            Vector3 vel;
            if (t < windup)
            {
                // Winding up, planted.
                vel = new Vector3(0f, Mathf.Min(0f, body.linearVelocity.y), 0f);
            }
            else
            {
                // The height scale, never below 0.3, scales the probe's height and radius to the
                // pawn's size.
                float s = Mathf.Max(0.3f, pawn.transform.localScale.y);
                float reach = speed * Time.fixedDeltaTime;
                // A close wall just ends it controlled.
                if (Combat.FreeDistance(body.position + Vector3.up * 0.9f * s, dir, 0.6f + reach, 0.35f * s, pawn.transform) < 0.45f)
                { Release(); return; }
                vel = dir * speed + Vector3.up * Mathf.Min(0f, body.linearVelocity.y);
            }
            body.linearVelocity = vel;
            // The horizontal velocity is also written to the movement component's goal velocity.
            // If that access throws, the component is dropped for the rest of the dash.
            try { if (movement != null) movement._goalVel = new Vector3(vel.x, 0f, vel.z); }
            catch (System.Exception) { movement = null; }
        }

        private void Release()
        {
            // Flat off; a jump/fall carries on with gravity.
            try
            {
                if (body != null)
                    body.linearVelocity = new Vector3(0f, Mathf.Min(0f, body.linearVelocity.y), 0f);
                if (movement != null) movement._goalVel = Vector3.zero;
            }
            catch (System.Exception) { }
            Destroy(this);
        }
    }
}
