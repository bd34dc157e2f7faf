using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Multiplies a pawn's movement speed for a while by adding to the movement component's additive
// walk and sprint speeds, and takes exactly that amount off again afterwards. Several boosts on one
// pawn under different keys stack; a second application under the SAME key only extends its
// duration, so a skill re-applied mid-effect refreshes its boost.
internal class SpeedBoost : MonoBehaviour
{
    private string key;
    private Pawn pawn;
    private ControllerMovementComponent movement;
    private float addWalk;
    private float addSprint;
    private float until;
    private bool applied;

    public static void Apply(Pawn pawn, string key, float multiplier, float duration)
    {
        // Multipliers at or below about 1 are ignored, so this can only speed a pawn up, never
        // slow it.
        if (pawn == null || multiplier <= 1.001f) return;

        foreach (SpeedBoost existing in pawn.GetComponents<SpeedBoost>())
        {
            if (existing.key == key)
            {
                // Max keeps the later end time, so a shorter re-application never cuts a running
                // boost short; the original multiplier is kept.
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }
        }

        SpeedBoost boost = pawn.gameObject.AddComponent<SpeedBoost>();
        boost.key = key;
        boost.Begin(pawn, multiplier, duration);
    }

    public static void Remove(Pawn pawn, string key)
    {
        if (pawn == null) return;
        foreach (SpeedBoost existing in pawn.GetComponents<SpeedBoost>())
        {
            if (existing.key == key)
            {
                Destroy(existing);
            }
        }
    }

    private void Begin(Pawn pawn, float multiplier, float duration)
    {
        this.pawn = pawn;
        this.until = Time.time + duration;

        movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent
            : null;

        if (movement == null || movement._settings == null)
        {
            Plugin.Log.LogWarning("Couldn't find your movement settings to change your speed.");
            // applied stays false here, so OnDestroy takes nothing off.
            Destroy(this);
            return;
        }

        // ADDING a step rather than assigning the multiplied settings: other additions on the same
        // components must survive the boost's removal untouched - so the boost removes exactly
        // what it added, not an absolute snapshot.
        float walk = movement._settings.walkSpeed;
        float sprint = movement._settings.sprintSpeed;
        // Example: walk 3, sprint 6, multiplier 1.5 gives addWalk 1.5 and addSprint 1.5; the
        // sprint addition is taken on the sprint-minus-walk gap, which suggests sprint speed
        // builds on the walk addition.
        addWalk = walk * (multiplier - 1f);
        addSprint = (sprint - walk) * (multiplier - 1f);
        movement.AdditiveWalkSpeed += addWalk;
        movement.AdditiveSprintSpeed += addSprint;

        // Already sprinting: the current speed was taken before the step, so it goes up by the
        // sprint step right away.
        if (pawn.Blackboard != null && pawn.Blackboard.IsSprinting)
        {
            movement._speed += addSprint;
        }

        applied = true;
    }

    private void Update()
    {
        if (Time.time >= until || pawn == null || pawn.IsDead)
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        // applied guards against subtracting twice or subtracting what a failed Begin never added.
        if (!applied || movement == null) return;

        movement.AdditiveWalkSpeed -= addWalk;
        movement.AdditiveSprintSpeed -= addSprint;

        // Mirrors the immediate bump in Begin; a pawn that changed sprint state in between is not
        // corrected here.
        if (pawn != null && pawn.Blackboard != null && pawn.Blackboard.IsSprinting)
        {
            movement._speed -= addSprint;
        }

        applied = false;
    }
}
