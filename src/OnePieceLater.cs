namespace JujutsuWand;

using System;
using Mirror;
using UnityEngine;
using YAPYAP;

// Runs a step a little later, where a spell's own effect isn't enough on its own.
internal class OnePieceLater : MonoBehaviour
{
    /// <summary>Run <paramref name="action"/> after <paramref name="delay"/> seconds (right away for 0 or less).</summary>
    public static void Run(float delay, Action action)
    {
        if (action == null)
        {
            return;
        }
        // Zero or negative delays run at once on any machine; delayed steps only ever run on the
        // server.
        if (delay <= 0f)
        {
            Safe(action);
            return;
        }
        // Each pending step gets its own GameObject.
        OnePieceLater later = new GameObject("MOD_W14Later").AddComponent<OnePieceLater>();
        later.action = action;
        later.at = Time.time + delay;
        // A round starting or ending cancels the step, so it never fires into the next round.
        RoundEvents.Started += later.Stop;
        RoundEvents.Ended += later.Stop;
    }

    /// <summary>
    /// Failures are logged rather than thrown, so one broken step cannot break its caller or the
    /// frame.
    /// </summary>
    private static void Safe(Action a)
    {
        try
        {
            a();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("A delayed W14 spell step failed: " + ex);
        }
    }

    private void Stop()
    {
        action = null;
        // Stop can arrive from a round event after destruction; the check avoids destroying twice.
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Without a server running, a pending step is dropped, not run.
        if (!NetworkServer.active)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < at)
        {
            return;
        }
        // The action is cleared and the object destroyed before running, so the step runs at most
        // once even if it throws.
        Action a = action;
        action = null;
        Destroy(gameObject);
        if (a != null)
        {
            Safe(a);
        }
    }

    void OnDestroy()
    {
        // Unsubscribing here covers every way the object ends.
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }

    private Action action;
    private float at;
}

// Lifts a pawn into the air at a steady climb and carries them forward while they rise.
//
// Every move here is time-based, not frame-based: this runs at the physics tick, and the climb speed
// is a velocity, so the rise time follows from the height.
internal class OnePieceLaunch : MonoBehaviour
{
    /// <summary>Lift the pawn <paramref name="height"/> metres and push them <paramref name="forward"/>
    /// along <paramref name="dir"/> while they climb.</summary>
    public static void Begin(Pawn pawn, Vector3 dir, float height, float forward)
    {
        // Only the local, living player is launched.
        if (pawn == null || !pawn.isLocalPlayer || pawn.IsDead)
        {
            return;
        }
        // An existing launch is reused and restarted from the beginning.
        OnePieceLaunch launch = pawn.GetComponent<OnePieceLaunch>() ?? pawn.gameObject.AddComponent<OnePieceLaunch>();
        launch.Setup(pawn, dir, height, forward);
    }

    private void Setup(Pawn pawn, Vector3 dir, float height, float forward)
    {
        this.pawn = pawn;
        dir.y = 0f;
        // The push is flattened; a vertical or empty direction falls back to the pawn's facing.
        this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
        this.forward = forward;
        body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
        movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
        // A tall pawn's head sits higher, so the headroom is measured from there.
        float scale = Mathf.Max(0.2f, pawn.transform.localScale.y);
        // Headroom is searched up to height + 1 m from head level, with 0.3 m kept clear.
        float headroom = Combat.HeadroomAbove((body != null ? body.position : pawn.transform.position)
            + Vector3.up * 1.7f * scale, pawn.transform, height + 1f) - 0.3f;
        // Climb is clamped to 0.1–20 m at Rise m/s; 5 m of clear climb gives 5 / 11 ≈ 0.45 s.
        riseTime = Mathf.Clamp(Mathf.Min(height, headroom), 0.1f, 20f) / Rise;
        t = 0f;
        stuck = 0f;
        if (pawn.Hurtbox != null)
        {
            // This overwrites any earlier window: the rise plus four seconds for the fall.
            pawn.Hurtbox.InvulnerableTime = Time.time + riseTime + 4f;
        }
    }

    void FixedUpdate()
    {
        if (pawn == null || body == null || pawn.IsDead)
        {
            Destroy(this);
            return;
        }
        // Time advances while held too, so time held counts against the rise.
        t += Time.fixedDeltaTime;
        // While the body is kinematic something else holds the pawn; give up if that lasts.
        if (body.isKinematic)
        {
            stuck += Time.fixedDeltaTime;
            if (stuck > 0.2f)
            {
                Destroy(this);
            }
            return;
        }
        if (t >= riseTime)
        {
            // The last velocity keeps the forward push and a small lift; gravity takes over once
            // this component is gone.
            body.linearVelocity = dir * forward + Vector3.up * 1.5f;
            Destroy(this);
            return;
        }
        Vector3 vel = dir * forward + Vector3.up * Rise;
        body.linearVelocity = vel;
        try
        {
            if (movement != null)
            {
                movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                if (movement._groundingComponent != null)
                {
                    // Forced ungrounded every tick so the controller does not pull the pawn back
                    // onto the ground.
                    movement._groundingComponent.ForceUngrounded();
                }
            }
        }
        catch (Exception) { movement = null; }
        if (body.useGravity)
        {
            // Gravity is cancelled so the climb holds a steady Rise.
            body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }

    private const float Rise = 11f;

    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private Vector3 dir;
    private float forward;
    private float riseTime;
    private float t;
    private float stuck;
}
