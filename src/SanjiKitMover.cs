/*
 * Moves the local player's pawn toward a target point, one physics tick at a time. It sets the
 * rigidbody's velocity directly, cancels gravity, and copies the horizontal velocity into the
 * controller's movement goal. Begin reuses or adds one mover per pawn and resets its state.
 * FixedUpdate ends the move on arrival within 0.6 m, at the time cap, on death, or after 0.2 s of
 * stalling.
 */
namespace JujutsuWand;

using System;
using Mirror;
using UnityEngine;
using YAPYAP;

// One shared blink/dash driver instead of a mover per spell.
[DefaultExecutionOrder(-1000)]
internal class SanjiKitMover : MonoBehaviour
{
    /// <summary>Carries <paramref name="pawn"/> to <paramref name="target"/> at roughly <paramref name="speed"/>
    /// (capped at what the path allows) for at most <paramref name="maxTime"/> seconds.</summary>
    public static void Begin(Pawn pawn, Vector3 target, float speed, float maxTime)
    {
        if (pawn == null || !pawn.isLocalPlayer)
        {
            return;
        }
        // Reusing an existing mover means a second Begin mid-move simply replaces the target,
        // speed and deadline.
        SanjiKitMover mover = pawn.GetComponent<SanjiKitMover>() ?? pawn.gameObject.AddComponent<SanjiKitMover>();
        mover.pawn = pawn;
        mover.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
        mover.movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
        mover.target = target;
        mover.speed = Mathf.Clamp(speed, 2f, 60f);
        mover.until = Time.time + Mathf.Clamp(maxTime, 0.1f, 5f);
        mover.stuckFor = 0f;
        mover.lastPos = pawn.transform.position;
        mover.enabled = true;
        if (pawn.Hurtbox != null)
        {
            // Max keeps any longer invulnerability already granted; the extra 0.5 s covers the
            // moment after the move ends.
            pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime,
                Time.time + Mathf.Clamp(maxTime, 0.1f, 5f) + 0.5f);
        }
    }

    void Stop()
    {
        try
        {
            if (body != null && !body.isKinematic)
            {
                body.linearVelocity = Vector3.zero;
            }
            if (movement != null)
            {
                movement._goalVel = Vector3.zero;
            }
        }
        catch (Exception) { }
        Destroy(this);
    }

    void FixedUpdate()
    {
        if (pawn == null || body == null || pawn.IsDead || Time.time >= until)
        {
            Stop();
            return;
        }
        // A kinematic body is held by something else, so the mover leaves without touching its
        // velocity.
        if (body.isKinematic)
        {
            Destroy(this);
            return;
        }

        Vector3 from = body.position;
        Vector3 d = target - from;
        float dist = d.magnitude;
        if (dist < 0.6f)
        {
            Stop();
            return;
        }
        // Counts as stalled when the body moved under 2 cm since the previous tick.
        if ((from - lastPos).sqrMagnitude < 0.02f * 0.02f)
        {
            stuckFor += Time.fixedDeltaTime;
        }
        else
        {
            stuckFor = 0f;
        }
        lastPos = from;
        if (stuckFor > 0.2f)
        {
            Stop();
            return;
        }

        // Caps speed so one tick never overshoots: speed 60, dist 1, fixedDeltaTime 0.02 gives
        // min(60, 50) = 50, landing exactly on target.
        Vector3 vel = d / dist * Mathf.Min(speed, dist / Time.fixedDeltaTime);
        body.linearVelocity = vel;
        try
        {
            if (movement != null)
            {
                movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                // Only clearly vertical motion forces ungrounding, so flat dashes stay on the
                // ground.
                if (movement._groundingComponent != null && Mathf.Abs(vel.y) > 0.5f)
                {
                    movement._groundingComponent.ForceUngrounded();
                }
            }
        }
        catch (Exception) { movement = null; }
        // Cancelling gravity keeps the body on the straight line toward the target.
        if (body.useGravity)
        {
            body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }

    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private Vector3 target;
    private float speed;
    private float until;
    private float stuckFor;
    private Vector3 lastPos;
}
