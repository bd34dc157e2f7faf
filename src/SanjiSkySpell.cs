/*
 * Runs Sky Walk. The host sends the duration, jump count and jump speed to every client. The
 * caster's own client attaches SanjiSkyWalk, and every client shows the aura. While the component
 * lives, each fresh jump press in the air spends one jump and sets the upward speed. It removes
 * itself once time or jumps run out, the pawn dies, or no rigidbody is found.
 */
using System;
using System.Linq;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace JujutsuWand
{
    // Sky Walk gives the caster extra mid-air jumps, each one needing a real
    // key press.
    internal class SanjiSkyWalk : MonoBehaviour
    {
        private Pawn pawn;
        private Rigidbody body;
        private InputAction jump;
        private float until;
        private int left;
        private float speed;

        public static void Begin(Pawn pawn, float seconds, int jumps, float speed)
        {
            if (pawn == null || !pawn.isLocalPlayer)
            {
                return;
            }

            // Recasting reuses the component: the timer restarts from now and the jump count keeps
            // the larger of the old and new values.
            SanjiSkyWalk walk = pawn.GetComponent<SanjiSkyWalk>() ?? pawn.gameObject.AddComponent<SanjiSkyWalk>();
            walk.pawn = pawn;
            walk.body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            walk.until = Time.time + seconds;
            walk.left = Mathf.Max(walk.left, jumps);
            walk.speed = speed;
            try
            {
                InputManager input = InputManager.Instance;
                if (input != null)
                {
                    // If the jump action lookup throws, jump is left null.
                    walk.jump = input.GetActionByInputTarget(InputTarget.PLAYER_JUMP);
                }
            }
            catch (Exception)
            {
                walk.jump = null;
            }
        }

        private bool Grounded()
        {
            // Rays start 0.25 above the feet and reach 0.6 down, so ground within 0.35 below the
            // feet counts. Hits on the pawn's own colliders and on player ragdolls are skipped.
            RaycastHit[] hits = Physics.RaycastAll(pawn.transform.position + Vector3.up * 0.25f, Vector3.down, 0.6f, -1, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider != null && !hit.collider.transform.IsChildOf(pawn.transform) && !Combat.IsPlayerRagdoll(hit.collider))
                {
                    return true;
                }
            }

            return false;
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until || left <= 0 || body == null)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }

            // Presses on the ground or while the body is kinematic cost no jump.
            if (!SanjiKit.JumpPressedThisFrame(jump) || body.isKinematic || Grounded())
            {
                return;
            }

            // Every press costs exactly one of the remaining jumps.
            left--;
            Vector3 current = body.linearVelocity;
            // Downward speed is dropped before the boost: speed 8 while falling at -5 gives 8,
            // while rising at 3 it gives 11.
            body.linearVelocity = new Vector3(current.x, Mathf.Max(current.y, 0f) + speed, current.z);
            try
            {
                ControllerMovementComponent movement = pawn.ControllerStateMachine.MoveJumpState != null
                    ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
                // Failures in this step are swallowed; the velocity change has already been made.
                if (movement != null && movement._groundingComponent != null)
                {
                    movement._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception)
            {
            }

            // The steps are what tell the caster the extra jump really happened.
            new GameObject("MOD_SanjiAirStep").AddComponent<SanjiStepFx>().Init(pawn.transform.position);
        }
    }

    public class SanjiSkySpell : SanjiKitSpell
    {
        private const int SkyCode = Fx.SanjiSkyCode;

        protected override string Label => "Sky Walk";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.SanjiSkySeconds.Value, 1f, 120f);
            int jumps = Mathf.Clamp(Cfg.SanjiSkyJumps.Value, 1, 50);
            // y carries the duration, z the jump count and w the jump speed, clamped to 2-20.
            Send(SkyCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, jumps, Mathf.Clamp(Cfg.SanjiSkyJumpSpeed.Value, 2f, 20f)));
        }

        protected override bool Show(int code, Vector3 position, Quaternion data)
        {
            if (code != SkyCode)
            {
                return false;
            }

            Pawn pawn = CasterNamed(data.x);
            if (pawn == null)
            {
                return true;
            }

            if (pawn.isLocalPlayer)
            {
                // The jump count is rounded back from the float it travelled in.
                SanjiSkyWalk.Begin(pawn, data.y, Mathf.RoundToInt(data.z), data.w);
            }

            new GameObject("MOD_SanjiSkyFx").AddComponent<SanjiSkyAuraFx>().Init(pawn, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
    }
}
