using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The dropping half of "Everything in an Instant".  Freeze your victim
    /// above you, hang for a moment, then slam down into whatever is there.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    internal class MinatoFlashMove : MonoBehaviour
    {
        /// <summary>
        /// Seconds the victim hangs still before the slam starts. Until t reaches this, the
        /// velocity set each step is zero.
        /// </summary>
        private const float Hang = 0.22f;

        /// <summary>
        /// Downward speed of the slam. OnSomething also uses it to size its ground probe.
        /// </summary>
        private const float SlamSpeed = 20f;

        /// <summary>
        /// Hard cap on the whole move. Past this the victim lands wherever they are, and Begin
        /// sizes the invulnerability from it.
        /// </summary>
        private const float MaxTime = 1.3f;

        private Pawn pawn;

        private Rigidbody body;

        private ControllerMovementComponent movement;

        private float t;

        private bool landed;

        private float landedAt;

        private float stuckFor;

        /// <summary>
        /// Invulnerability is granted even when above is false; only the mover itself needs above.
        /// A mover already on the pawn is reused and restarted, so two calls never stack two
        /// movers.
        /// </summary>
        public static void Begin(Pawn pawn, bool above)
        {
            if (pawn == null)
            {
                return;
            }

            // Nobody should be able to stab them to death on their way down.
            if (pawn.Hurtbox != null)
            {
                // Runs MaxTime + 1 = 2.3 s past now, so it outlasts the longest possible fall.
                pawn.Hurtbox.InvulnerableTime = Time.time + MaxTime + 1f;
            }

            if (!above)
            {
                return;
            }

            var flight = pawn.GetComponent<MinatoFlashMove>() ?? pawn.gameObject.AddComponent<MinatoFlashMove>();
            flight.Setup(pawn);
        }

        private void Setup(Pawn pawn)
        {
            this.pawn = pawn;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            t = 0f;
            landed = false;
            stuckFor = 0f;
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead)
            {
                Destroy(this);
                return;
            }

            t += Time.fixedDeltaTime;

            // The victim's body went kinematic, so something else is moving it.
            // Don't fight it.
            if (body.isKinematic)
            {
                stuckFor += Time.fixedDeltaTime;
                // Gives another system 0.2 s of kinematic control before giving up, or gives up at
                // MaxTime.
                if (stuckFor > 0.2f || t >= MaxTime)
                {
                    Destroy(this);
                }

                return;
            }

            if (landed)
            {
                // Lingers 0.1 s after landing. In that time it no longer zeroes velocity,
                // ungrounds or cancels gravity.
                if (t > landedAt + 0.1f)
                {
                    Destroy(this);
                }

                return;
            }

            Vector3 velocity = Vector3.zero;
            if (t >= Hang)
            {
                // Checked only after the hang. A victim released over the floor still waits out
                // Hang first.
                if (OnSomething() || t >= MaxTime)
                {
                    Land();
                    return;
                }

                velocity = Vector3.down * SlamSpeed;
            }

            // Written every step, so during the hang this pins the victim in place.
            body.linearVelocity = velocity;

            try
            {
                // These two are what keep the capsule on the floor.  Zero them or
                // the slam is lost the first physics step.
                if (movement != null)
                {
                    movement._goalVel = Vector3.zero;
                    if (movement._groundingComponent != null)
                    {
                        movement._groundingComponent.ForceUngrounded();
                    }
                }
            }
            catch (Exception)
            {
                // One failure drops the movement component, so later steps skip these fields.
                movement = null;
            }

            // Cancels the gravity the game adds every physics step, so it is
            // the same as saying the body doesn't weigh anything up here.
            if (body.useGravity)
            {
                // Applies during the hang as well as the slam.
                body.AddForce(-Physics.gravity, ForceMode.Acceleration);
            }
        }

        /// <summary>
        /// True when there is something under us within the next step and a half of the slam.
        /// </summary>
        private bool OnSomething()
        {
            // At a 0.02 s fixed step this is 0.3 + 20 × 0.02 × 1.5 = 0.9 m. The ray starts 0.25 m
            // above the body, so it reaches about 0.65 m below it.
            float reach = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
            // Every layer, triggers ignored. RaycastAll is needed so the victim's own colliders
            // can be skipped.
            RaycastHit[] hits = Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down, reach, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits.Length; i++)
            {
                Collider col = hits[i].collider;
                if (col == null)
                {
                    continue;
                }

                // Their own parts, and the ragdoll we may have left behind.
                if (col.transform.IsChildOf(pawn.transform) || Combat.IsPlayerRagdoll(col))
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        private void Land()
        {
            landed = true;
            landedAt = t;
            body.linearVelocity = Vector3.zero;
            try
            {
                if (movement != null)
                {
                    movement._goalVel = Vector3.zero;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
