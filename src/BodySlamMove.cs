/*
 * Moves the casting player's own rigidbody through a short leap and a downward slam, one physics
 * step at a time. Begin reuses or adds the component, and Setup works out the launch: upward speed
 * from the headroom above the head, forward speed from the leap distance, and a window of hurtbox
 * invulnerability. FixedUpdate then sets the velocity each step, rising until the apex and then
 * slamming straight down, cancelling engine gravity and keeping the game's movement component in
 * step. When a raycast finds ground or time runs out, Land stops the body and calls Fx.Shake, and
 * the component removes itself 0.15 s later.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Runs on the casting player's own client and drives their rigidbody through the leap and the slam.
    [DefaultExecutionOrder(-1000)]
    internal class BodySlamMove : MonoBehaviour
    {
        /// <summary>
        /// Gravity only shapes the climb; the slam uses the fixed SlamSpeed instead. MaxTime caps
        /// the whole move and also sets the invulnerability window, 1.4 + 0.8 = 2.2 s from the
        /// cast.
        /// </summary>
        private const float Gravity = 24f;
        private const float SlamSpeed = 19f;
        private const float MaxTime = 1.4f;

        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 dir;
        private float forward;
        private float rise;
        private float apexTime;
        private float t;
        private bool slamming;
        private bool landed;
        private float landedAt;
        private float stuckFor;

        /// <summary>
        /// A second cast while a slam is running reuses the same component, so Setup restarts it
        /// from t = 0 instead of stacking two movers on one body.
        /// </summary>
        public static void Begin(Pawn pawn, Vector3 dir, float leap)
        {
            BodySlamMove m = pawn.GetComponent<BodySlamMove>();
            if (m == null) m = pawn.gameObject.AddComponent<BodySlamMove>();
            m.Setup(pawn, dir, leap);
        }

        private void Setup(Pawn pawn, Vector3 dir, float leap)
        {
            this.pawn = pawn;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            t = 0f; stuckFor = 0f; slamming = false; landed = false;

            // Never launch past what is overhead.
            float bodyScale = Mathf.Max(0.2f, pawn.transform.localScale.y);
            // Example: if HeadroomAbove returns 3, reach is 3 - 0.25 = 2.75, clamped to 1.5; then
            // rise = sqrt(2·24·1.5) ≈ 8.49 m/s, apexTime ≈ 0.35 s and fallTime = 1.5/19 + 0.04 ≈
            // 0.12 s, so a 12 m leap gives 12/0.47 ≈ 25.4, capped at 16 m/s.
            float reach = Mathf.Clamp(
                Combat.HeadroomAbove((body != null ? body.position : pawn.transform.position) + Vector3.up * 1.7f * bodyScale, pawn.transform, 3f) - 0.25f,
                0.15f, 1.5f);
            rise = Mathf.Sqrt(2f * Gravity * reach);
            apexTime = rise / Gravity;
            float fallHeight = reach;
            float fallTime = fallHeight / SlamSpeed + 0.04f;
            // forward is marching during both phases, so it must cover the whole climb and the whole drop.
            forward = Mathf.Min(16f, Mathf.Clamp(leap, 0f, 12f) / Mathf.Max(0.2f, apexTime + fallTime));
            if (pawn.Hurtbox != null) pawn.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.8f;
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
            t += Time.fixedDeltaTime;

            // A kinematic body cannot be driven; give up after a short wait.
            if (body.isKinematic)
            {
                // stuckFor only counts steps spent kinematic; the move ends after 0.2 s of that or
                // at MaxTime.
                stuckFor += Time.fixedDeltaTime;
                if (stuckFor > 0.2f || t >= MaxTime) Destroy(this);
                return;
            }
            if (landed)
            {
                if (t > landedAt + 0.15f) Destroy(this);
                return;
            }

            Vector3 vel;
            if (!slamming)
            {
                float up = rise - Gravity * t;
                // The step that reaches the apex still sends this step's rising velocity; the
                // downward slam starts on the next step.
                if (up <= 0f || t >= apexTime) slamming = true;
                vel = dir * forward + Vector3.up * Mathf.Max(0f, up);
            }
            else
            {
                // Keep a little forward drift while slamming down.
                vel = dir * forward * 0.35f + Vector3.down * SlamSpeed;
                // Ground is only checked while slamming, so a ledge touched during the climb does
                // not end the move early.
                if (OnGround() || t >= MaxTime) { Land(); return; }
            }

            body.linearVelocity = vel;
            try
            {
                // The controller's goal velocity is given the same horizontal motion so it does
                // not steer against the set velocity; any exception here drops the movement
                // component for the rest of this move.
                if (movement != null) movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                if (movement != null && movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
            }
            catch (Exception) { movement = null; }
            // Cancel the engine's gravity so the set velocity holds.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }

        /// <summary>
        /// With a 0.02 s step the ray reaches 0.3 + 19·0.02·1.5 = 0.87 m from a start 0.25 m above
        /// the body, so 0.62 m below it; colliders that Combat.IsPassable accepts for this pawn are
        /// skipped.
        /// </summary>
        private bool OnGround()
        {
            // Look ahead a little more than one step's fall at SlamSpeed.
            float lead = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
            RaycastHit[] hits = Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down, lead,
                ~0, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit h in hits)
                if (!Combat.IsPassable(h.collider, pawn.transform)) return true;
            return false;
        }

        private void Land()
        {
            // landedAt lets FixedUpdate hold the body still for 0.15 s before the component is
            // destroyed.
            landed = true; landedAt = t;
            body.linearVelocity = Vector3.zero;
            try { if (movement != null) movement._goalVel = Vector3.zero; } catch (Exception) { }
            Fx.Shake(pawn.transform.position, 6f, 0.7f);
        }
    }
}
