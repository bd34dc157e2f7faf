// Stand-in for the game (see README.md): the player's body (Pawn) and the parts hanging off it:
// view, camera, blackboard, materials. Written from what the plug-in calls; plain but real.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>
    /// A player's body. Make one in code with <c>new GameObject("Player").AddComponent&lt;Pawn&gt;()</c>:
    /// its Awake adds what it lacks (NetworkIdentity, Rigidbody, CapsuleCollider, PawnHurtbox, the
    /// movement controller, blackboard, view, camera, material and status parts).
    /// </summary>
    public class Pawn : NetworkBehaviour
    {
        public static Pawn LocalInstance;

        /// <summary>Every live pawn, in the order made.</summary>
        public static readonly List<Pawn> All = new List<Pawn>();

        /// <summary>Force multiplier the game uses on ragdoll-layer bodies.</summary>
        public static float MassCorrectedForce = 1f;

        public string PlayerName = "Player";
        public string PlayerId;
        public int CostumeId;
        public bool IsPolymorphed;
        public int InputLock;
        public int GrabbedByNpcLocks;
        /// <summary>Extra air jumps the pawn has from the game itself.</summary>
        public int EffectiveAdditiveExtraAirJumps;
        /// <summary>Whether the player has left the dungeon this round.</summary>
        public bool IsExtracted;
        /// <summary>Whether a shrink effect is on, and the scale it shrinks to.</summary>
        public bool IsShrunk;
        public float shrunkSize = 0.5f;
        /// <summary>Whether this client drives the view (the local player's pawn).</summary>
        public bool HasViewAuthority => isLocalPlayer || LocalInstance == this;

        public PawnHurtbox Hurtbox;
        public PawnBlackboard Blackboard;
        public PawnMaterial PawnMaterial;
        public PawnView View;
        public PawnCamera PawnCamera;
        public PawnStatus PawnStatus;
        public PlayerController ControllerStateMachine;
        public PawnInventory Inventory;
        public PlayerInputProvider InputProvider;
        public PawnVoice Voice;
        public PawnPropInteractions PropInteractions;
        public Rigidbody Rigidbody => ControllerStateMachine != null ? ControllerStateMachine.Rigidbody : GetComponent<Rigidbody>();

        /// <summary>Where the player looks from (eye height).</summary>
        public Vector3 LookOrigin => transform.position + Vector3.up * 1.6f;
        public Vector3 CenterPosition => transform.position + Vector3.up * 0.9f;
        /// <summary>Where the player aims: the body's forward unless set.</summary>
        public Vector3 AimDirection
        {
            get => aim.sqrMagnitude > 0.0001f ? aim : transform.forward;
            set => aim = value.normalized;
        }
        private Vector3 aim;

        public bool IsDead => Hurtbox != null && Hurtbox.IsDead;

        protected virtual void Awake()
        {
            if (GetComponent<NetworkIdentity>() == null) gameObject.AddComponent<NetworkIdentity>();
            var body = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
            // The body stands on its pivot (the feet), so the capsule sits above it.
            if (GetComponent<Collider>() == null) gameObject.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            Hurtbox = GetComponentInChildren<PawnHurtbox>() ?? gameObject.AddComponent<PawnHurtbox>();
            Blackboard = GetComponent<PawnBlackboard>() ?? gameObject.AddComponent<PawnBlackboard>();
            PawnMaterial = GetComponent<PawnMaterial>() ?? gameObject.AddComponent<PawnMaterial>();
            View = GetComponent<PawnView>() ?? gameObject.AddComponent<PawnView>();
            PawnCamera = GetComponent<PawnCamera>() ?? gameObject.AddComponent<PawnCamera>();
            PawnStatus = GetComponent<PawnStatus>() ?? gameObject.AddComponent<PawnStatus>();
            ControllerStateMachine = GetComponent<PlayerController>() ?? gameObject.AddComponent<PlayerController>();
            ControllerStateMachine.Rigidbody = body;
            PropInteractions = GetComponent<PawnPropInteractions>() ?? gameObject.AddComponent<PawnPropInteractions>();
            Voice = GetComponent<PawnVoice>() ?? gameObject.AddComponent<PawnVoice>();
            if (Inventory == null) Inventory = GetComponent<PawnInventory>();
            if (InputProvider == null) InputProvider = GetComponent<PlayerInputProvider>();
            if (!All.Contains(this)) All.Add(this);
        }

        protected virtual void OnDestroy()
        {
            All.Remove(this);
            if (LocalInstance == this) LocalInstance = null;
        }

        /// <summary>Moves the body to a spot (server side); the flags say whether to keep the
        /// rotation and whether to clear the velocity.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SvTeleport(Vector3 position, bool keepRotation, bool resetVelocity)
        {
            transform.position = position;
            var body = ControllerStateMachine != null ? ControllerStateMachine.Rigidbody : null;
            if (resetVelocity && body != null) body.linearVelocity = Vector3.zero;
            NotifyTeleported();
            Report.Say("move", PlayerName + " teleported to " + position);
        }

        /// <summary>Tells the movement parts the body jumped, so they don't smooth the move.</summary>
        public void NotifyTeleported()
        {
            var movement = ControllerStateMachine != null && ControllerStateMachine.MoveJumpState != null
                ? ControllerStateMachine.MoveJumpState.MovementComponent : null;
            if (movement != null) movement._goalVel = Vector3.zero;
        }

        /// <summary>Pushes the body (server side).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SvAddExternalImpulse(Vector3 impulse)
        {
            var body = ControllerStateMachine != null ? ControllerStateMachine.Rigidbody : GetComponent<Rigidbody>();
            if (body != null) body.AddForce(impulse, ForceMode.Impulse);
            else transform.position += impulse;
            Report.Say("push", PlayerName + " pushed by " + impulse);
        }

        /// <summary>Height the body last stood at, and whether it is now carried well above it.</summary>
        private float groundY;
        private bool airborne;

        /// <summary>Tells when the body is carried a metre or more above where it stood, and when it comes down.</summary>
        private void LateUpdate()
        {
            float y = transform.position.y;
            var body = ControllerStateMachine != null ? ControllerStateMachine.Rigidbody : null;
            float vy = body != null ? body.linearVelocity.y : 0f;
            TellCarry(body);
            if (airborne)
            {
                if (y > groundY + 0.2f) return;
                airborne = false;
                Report.Say("move", PlayerName + " is back on the ground at " + transform.position);
            }
            else if (y > groundY + 1f)
            {
                airborne = true;
                Report.Say("move", PlayerName + " rises into the air (" + (y - groundY).ToString("0.#") + "m up)");
                return;
            }
            if (Mathf.Abs(vy) < 0.5f || y < groundY) groundY = y;
        }

        /// <summary>Where a carry faster than a sprint (a dash, a pull, a throw) began, while it lasts.</summary>
        private Vector3? carriedFrom;

        /// <summary>Tells where such a carry ended and how far it took the body.</summary>
        private void TellCarry(Rigidbody body)
        {
            Vector3 v = body != null ? body.linearVelocity : Vector3.zero;
            float flat = Mathf.Sqrt(v.x * v.x + v.z * v.z);
            if (carriedFrom == null) { if (flat > 8f) carriedFrom = transform.position; return; }
            if (flat > 3f) return;
            Report.Say("move", PlayerName + " was carried " + Vector3.Distance(carriedFrom.Value, transform.position).ToString("0.#") + "m to " + transform.position);
            carriedFrom = null;
        }

        public override string ToString() => PlayerName;
    }

    /// <summary>The pawn's animated look: the name plate, the animator, bones.</summary>
    public class PawnView : MonoBehaviour
    {
        public TMPro.TMP_Text PlayerNameText;
        public Transform AnimatorTransform;
        public Transform HeadBone;
        public Rigidbody PuppetRootRigidbody;
        public RootMotion.Dynamics.PuppetMaster PuppetMaster;
        public NetworkAnimator NetworkAnimator;
        public float LookAtIKWeight = 1f;
        public GameObject _magicPoofVfxPrefab;

        private void Awake()
        {
            if (AnimatorTransform == null) AnimatorTransform = transform;
            if (HeadBone == null)
            {
                var head = new GameObject("Head");
                head.transform.SetParent(transform, false);
                head.transform.localPosition = Vector3.up * 1.6f;
                HeadBone = head.transform;
            }
        }

        public void SetLookAtIKWeight(float weight, bool instant) => LookAtIKWeight = weight;

        public void SpawnMagicPoof() => Report.Say("vfx", "magic poof at " + transform.position);
    }

    /// <summary>The pawn's camera rig.</summary>
    public class PawnCamera : MonoBehaviour
    {
        public enum ViewMode { FirstPerson, ThirdPerson }

        public Transform camTransform;
        public ViewMode CurrentViewMode = ViewMode.FirstPerson;
        public ViewMode? overrideForceViewMode;
        public int ViewModeOverrideLocks;
        public bool HasCamera = true;

        private void Awake()
        {
            if (camTransform == null)
            {
                var cam = new GameObject("Camera");
                cam.transform.SetParent(transform, false);
                cam.transform.localPosition = Vector3.up * 1.6f;
                camTransform = cam.transform;
            }
        }

        public void SetCurrentViewModeState(bool handsFov) { }
        public void SetThirdPersonViewMode() => CurrentViewMode = ViewMode.ThirdPerson;
        public void SetOverrideForceViewMode(ViewMode? mode)
        {
            overrideForceViewMode = mode;
            if (mode.HasValue) CurrentViewMode = mode.Value;
        }
        public void TakeCameraTemporary() => HasCamera = true;
        public void ReleaseCameraTemporary() => HasCamera = false;
    }

    /// <summary>What the pawn holds in its hands.</summary>
    public class PawnPropInteractions : NetworkBehaviour
    {
        public NetworkPuppetProp NetworkCurrentRightHandNetworkProp;
        public NetworkPuppetProp NetworkCurrentLeftHandNetworkProp;
        /// <summary>The inventory slot in the main hand (a property: the server sets it through its setter).</summary>
        public int NetworkCurrentMainHandSlot { get; set; }
    }

    /// <summary>The player's voice as others hear it: pitch and wobble effects.</summary>
    public class PawnVoice : MonoBehaviour
    {
        public float Pitch = 1f;
        public float Wobble;

        public void SetPitchEffect(float pitch) => Pitch = pitch;
        public void SetWobbleEffect(float wobble) => Wobble = wobble;
    }

    /// <summary>What the pawn is doing right now, as flags and counters.</summary>
    public class PawnBlackboard : MonoBehaviour
    {
        /// <summary>Raised when the player presses fire.</summary>
        public event Action OnFireInputPressedEvent;

        public void RaiseFireInputPressed() => OnFireInputPressedEvent?.Invoke();

        public bool IsSprinting;
        public bool IsCrouching;
        public bool IsRagdollMode;
        private int isHidingLocks;
        /// <summary>While above 0 monsters don't see the pawn; hiding and showing are reported.</summary>
        public int IsHidingLocks
        {
            get => isHidingLocks;
            set
            {
                if ((value > 0) != (isHidingLocks > 0))
                    Report.Say("status", (GetComponent<Pawn>() != null ? GetComponent<Pawn>().PlayerName : name) + (value > 0 ? " is hidden from monsters" : " is seen by monsters again"));
                isHidingLocks = value;
            }
        }
        public bool IsHiding => IsHidingLocks > 0;
    }

    /// <summary>The materials of the pawn's renderers; overrides stack and revert.</summary>
    public class PawnMaterial : MonoBehaviour
    {
        [Serializable]
        public class RendererMaterialSetup
        {
            public Renderer targetRenderer;
            public int materialIndex;
            public Material[] runtimeMaterials;
        }

        public RendererMaterialSetup[] rendererSetups = new RendererMaterialSetup[0];
        /// <summary>Which renderer material slots a costume colour property is written to.</summary>
        [Serializable]
        public class PropertyRendererMapping
        {
            public string propertyName;
            public List<RendererMaterialSetup> targets = new List<RendererMaterialSetup>();
        }

        public List<PropertyRendererMapping> propertyRendererMappings = new List<PropertyRendererMapping>();
        public bool IsVisible { get; private set; } = true;
        public bool SkeletonVisual { get; private set; }
        public int Costume { get; private set; }
        private readonly List<Material> overrides = new List<Material>();

        public Material CurrentOverride => overrides.Count > 0 ? overrides[overrides.Count - 1] : null;

        public void SetOverrideMaterial(Material material)
        {
            if (material == null) return;
            overrides.Add(material);
        }

        public void RevertOverrideMaterial(Material material)
        {
            int i = overrides.LastIndexOf(material);
            if (i >= 0) overrides.RemoveAt(i);
        }

        /// <summary>Shows or hides the body; a change is reported.</summary>
        public void SetVisibility(bool visible)
        {
            if (visible != IsVisible) Report.Say("status", name + (visible ? " can be seen again" : " is invisible"));
            IsVisible = visible;
        }
        public void SetPawnSkeletonVisual(bool on) => SkeletonVisual = on;
        public void ApplyCostume(int costumeId) => Costume = costumeId;
    }
}
