// Stand-in for the game (see README.md): the player's movement controller: the state machine,
// the move/jump state and its movement, grounding, stamina, jump and vision components.
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>The player's controller state machine (Pawn.ControllerStateMachine).</summary>
    public class PlayerController : MonoBehaviour
    {
        public Rigidbody Rigidbody;
        public StateMoveJump MoveJumpState = new StateMoveJump();
        public ControllerVisionComponent VisionComponent = new ControllerVisionComponent();

        private void Awake()
        {
            if (Rigidbody == null) Rigidbody = GetComponent<Rigidbody>();
            MoveJumpState.MovementComponent = GetComponent<ControllerMovementComponent>() ?? gameObject.AddComponent<ControllerMovementComponent>();
            MoveJumpState.StaminaComponent = GetComponent<ControllerStaminaComponent>() ?? gameObject.AddComponent<ControllerStaminaComponent>();
            MoveJumpState.JumpComponent = GetComponent<ControllerJumpComponent>() ?? gameObject.AddComponent<ControllerJumpComponent>();
        }
    }

    /// <summary>The walking/jumping state and its components.</summary>
    public class StateMoveJump
    {
        public ControllerMovementComponent MovementComponent;
        public ControllerStaminaComponent StaminaComponent;
        public ControllerJumpComponent JumpComponent;
    }

    /// <summary>Whether the player can look at and pick interactables.</summary>
    public class ControllerVisionComponent
    {
        public bool CanFindInteractable = true;
    }

    /// <summary>Walk/sprint/crouch speeds.</summary>
    [System.Serializable]
    public class MovementSettings
    {
        public float walkSpeed = 3f;
        public float sprintSpeed = 5.5f;
        public float crouchSpeed = 1.5f;
    }

    /// <summary>Whether the feet touch the ground.</summary>
    public class ControllerGroundingComponent
    {
        public bool IsGrounded = true;
        public void ForceUngrounded() => IsGrounded = false;
    }

    /// <summary>
    /// Walks the body: each physics step the goal velocity is the move input times the current
    /// speed (walk, sprint or crouch, plus the additive bonuses), and the body moves by it.
    /// </summary>
    public class ControllerMovementComponent : MonoBehaviour
    {
        public MovementSettings _settings = new MovementSettings();
        public ControllerGroundingComponent _groundingComponent = new ControllerGroundingComponent();
        public Vector3 _goalVel;
        public float _speed;
        private float additiveWalkSpeed;
        /// <summary>Added to the walk speed; a change is reported.</summary>
        public float AdditiveWalkSpeed
        {
            get => additiveWalkSpeed;
            set
            {
                if (Mathf.Approximately(value, additiveWalkSpeed)) return;
                additiveWalkSpeed = value;
                var who = GetComponent<Pawn>();
                Report.Say("status", (who != null ? who.PlayerName : name) + " walk speed now " + (_settings.walkSpeed + value).ToString("0.##"));
            }
        }
        public float AdditiveSprintSpeed;
        public int InputLock;
        /// <summary>The wanted move direction in world space (x/z); set by the input side.</summary>
        public Vector3 MoveInput;

        private void FixedUpdate()
        {
            var pawn = GetComponent<Pawn>();
            var bb = pawn != null ? pawn.Blackboard : null;
            _speed = bb != null && bb.IsCrouching ? _settings.crouchSpeed
                : bb != null && bb.IsSprinting ? _settings.sprintSpeed + AdditiveSprintSpeed
                : _settings.walkSpeed + AdditiveWalkSpeed;
            bool locked = InputLock > 0 || (pawn != null && (pawn.InputLock > 0 || pawn.IsDead));
            Vector3 input = locked ? Vector3.zero : new Vector3(MoveInput.x, 0f, MoveInput.z);
            if (input.sqrMagnitude > 1f) input = input.normalized;
            _goalVel = input * Mathf.Max(0f, _speed);
            if (_goalVel.sqrMagnitude > 0f) transform.position += _goalVel * Time.fixedDeltaTime;
            _groundingComponent.IsGrounded = true;
        }
    }

    /// <summary>Stamina for sprinting; may be made infinite.</summary>
    public class ControllerStaminaComponent : MonoBehaviour
    {
        public float Stamina = 100f;
        public bool InfiniteStamina { get; private set; }

        public void SetInfiniteStamina(bool value)
        {
            InfiniteStamina = value;
            if (value) Stamina = 100f;
            Report.Say("status", name + (value ? " has infinite stamina" : " has normal stamina"));
        }
    }

    /// <summary>Jumping, including extra jumps in the air.</summary>
    public class ControllerJumpComponent : MonoBehaviour
    {
        private int additiveMaxInAirJumpCount;
        /// <summary>Extra jumps in the air; a change is reported.</summary>
        public int AdditiveMaxInAirJumpCount
        {
            get => additiveMaxInAirJumpCount;
            set
            {
                if (value == additiveMaxInAirJumpCount) return;
                additiveMaxInAirJumpCount = value;
                Report.Say("status", name + " can jump " + value + " more time(s) in the air");
            }
        }
    }
}
