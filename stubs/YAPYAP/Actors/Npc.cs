// Stand-in for the game (see README.md): monsters (NpcBehaviour): health, hits, death, speed,
// turning and chasing a target, their state machines and the kinds of NPC the plug-in asks about.
using System;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>
    /// A monster. Make one in code with <c>new GameObject("Monster 1").AddComponent&lt;NpcBehaviour&gt;()</c>
    /// (set <see cref="MaxHealth"/>/<see cref="Health"/> after, default 100): its Awake adds a
    /// NetworkIdentity, Rigidbody, CapsuleCollider, NpcTargeting, NpcToggler and a plain state machine.
    /// Each frame it updates its speed, turns to its target and moves toward it at <see cref="Speed"/>.
    /// </summary>
    public class NpcBehaviour : NetworkBehaviour
    {
        public int Health = 100;
        public int MaxHealth = 100;
        public bool IsKilled { get; private set; }
        public bool IsPolymorphed;
        /// <summary>Score the team gets for killing it.</summary>
        public int npcKillScore = 10;
        /// <summary>Set by whatever hit the monster this frame; cleared after the frame.</summary>
        public bool CollisionHitThisFrame;

        public float BaseWalkSpeed = 2f;
        public float BaseRunSpeed = 4f;
        public float _currentWalkSpeed = 2f;
        public float _currentRunSpeed = 4f;
        public bool IsSprinting;
        public bool modifySpeedByLinearDamping = true;
        public float modifySpeedLinearDampingFactor = 1f;
        public float originalLinearDamping;
        /// <summary>Degrees per second it turns toward its target, times TurnSpeedMultiplier.</summary>
        public float TurnSpeed = 360f;
        public float TurnSpeedMultiplier = 1f;
        /// <summary>How close it stops from its target.</summary>
        public float StopDistance = 1.2f;
        /// <summary>Height of its middle above its feet.</summary>
        public float Height = 1.8f;

        public Rigidbody rb;
        public Rigidbody Rigidbody => rb;
        public Animator Animator;
        public UnityEngine.AI.NavMeshAgent Agent;
        public NpcTargeting targeting;
        public NpcToggler npcToggler;
        public NpcStateMachine stateMachine;
        public Transform CameraTargetTransform;
        /// <summary>The player steering this monster, if any.</summary>
        public Pawn ControllingPawn;

        /// <summary>Raised on each hit: damage, direction, source.</summary>
        public event Action<int, Vector3, NetworkIdentity> OnHitAction;

        private float speed;
        private Transform chase;
        private float stunnedUntil;

        public float Speed
        {
            get => speed;
            set
            {
                // A change after its start is reported (its first speed is set in Awake).
                if (value != speed && speed > 0f) Report.Say("move", name + " now moves at " + value.ToString("0.##") + " (was " + speed.ToString("0.##") + ")");
                speed = value;
                if (Agent != null) Agent.speed = value;
            }
        }

        public bool IsKinematic
        {
            get => rb != null && rb.isKinematic;
            set { if (rb != null) rb.isKinematic = value; }
        }

        /// <summary>Where it is heading: its target's position, or where it stands.</summary>
        public Vector3 Destination
        {
            get
            {
                Pawn pawn = CurrentTargetPawn;
                if (pawn != null) return pawn.transform.position;
                return chase != null ? chase.position : transform.position;
            }
        }

        public Vector3 CenterPosition => transform.position + Vector3.up * (Height * 0.5f);
        public Pawn CurrentTargetPawn => targeting != null ? targeting.Target : null;
        public bool IsStunned => Time.time < stunnedUntil;

        protected virtual void Awake()
        {
            if (GetComponent<NetworkIdentity>() == null) gameObject.AddComponent<NetworkIdentity>();
            rb = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
            originalLinearDamping = rb.linearDamping;
            if (GetComponent<Collider>() == null) gameObject.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            targeting = GetComponent<NpcTargeting>() ?? gameObject.AddComponent<NpcTargeting>();
            npcToggler = GetComponent<NpcToggler>() ?? gameObject.AddComponent<NpcToggler>();
            if (stateMachine == null) stateMachine = GetComponent<NpcStateMachine>() ?? gameObject.AddComponent<NpcStateMachine>();
            if (Agent == null) Agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            if (CameraTargetTransform == null) CameraTargetTransform = transform;
            Speed = _currentWalkSpeed;
        }

        protected virtual void Update()
        {
            if (IsKilled) return;
            UpdateSpeed();
            if (npcToggler != null && (npcToggler.Locked || npcToggler.NavigationDisabled)) return;
            if (stateMachine != null && stateMachine.IsPaused) return;
            if (IsStunned || ControllingPawn != null) return;
            Transform target = chase;
            Pawn pawn = CurrentTargetPawn;
            if (pawn != null) target = pawn.IsDead ? null : pawn.transform;
            if (target == null) return;
            UpdateTurnToTargetDirection();
            Vector3 to = target.position - transform.position;
            to.y = 0f;
            float dist = to.magnitude;
            if (dist <= StopDistance) return;
            float step = Mathf.Min(Speed * Time.deltaTime, dist - StopDistance);
            if (step > 0f) transform.position += to / dist * step;
        }

        protected virtual void LateUpdate() => CollisionHitThisFrame = false;

        /// <summary>Works out this frame's speed: run or walk, slowed by extra linear damping.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateSpeed()
        {
            float s = IsSprinting ? _currentRunSpeed : _currentWalkSpeed;
            if (modifySpeedByLinearDamping && rb != null && !rb.isKinematic)
            {
                float extra = rb.linearDamping - originalLinearDamping;
                if (extra > 0f) s /= 1f + Mathf.Min(extra / Mathf.Max(0.0001f, rb.mass) * modifySpeedLinearDampingFactor, 5f);
            }
            if (Speed != s) Speed = s;
        }

        /// <summary>Turns toward the current target by TurnSpeed * TurnSpeedMultiplier this frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTurnToTargetDirection()
        {
            Pawn pawn = CurrentTargetPawn;
            Transform target = pawn != null ? pawn.transform : chase;
            if (target == null) return;
            Vector3 to = target.position - transform.position;
            to.y = 0f;
            if (to.sqrMagnitude < 0.0001f) return;
            Quaternion want = Quaternion.LookRotation(to.normalized, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, want, TurnSpeed * TurnSpeedMultiplier * Time.deltaTime);
        }

        /// <summary>A hit on the monster (server side): through its hurtbox when it has one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHit(int damage, Vector3 dir, bool stun, NetworkIdentity source)
        {
            var hurtbox = GetComponentInChildren<NpcHurtbox>();
            if (hurtbox != null) hurtbox.OnHit(damage, dir, stun, source);
            else TakeDamage(damage, dir, stun, source);
        }

        /// <summary>Lowers health, reports, stuns, and kills at 0.</summary>
        internal void TakeDamage(int damage, Vector3 dir, bool stun, NetworkIdentity source)
        {
            if (IsKilled) return;
            damage = Mathf.Max(0, damage);
            int before = Health;
            Health = Mathf.Max(0, Health - damage);
            Report.Say("damage", name + " took " + damage + " from " + HitboxBase.NameOf(source) + " (health " + before + " -> " + Health + ")");
            OnHitAction?.Invoke(damage, dir, source);
            if (Health <= 0) { SvKill(false, source); return; }
            if (stun) OnStunned();
            if (source != null && CurrentTargetPawn == null) OnAggro(source);
        }

        /// <summary>Kills the monster (server side).</summary>
        public void SvKill(bool instant, NetworkIdentity killer)
        {
            if (IsKilled) return;
            IsKilled = true;
            Health = 0;
            Report.Say("kill", name + " was killed by " + HitboxBase.NameOf(killer));
        }

        public void AddForce(Vector3 force)
        {
            if (IsKilled || force.sqrMagnitude <= 0f) return;
            if (rb != null && !rb.isKinematic) rb.AddForce(force, ForceMode.Impulse);
            else transform.position += force / Mathf.Max(1f, rb != null ? rb.mass : 1f);
            Report.Say("push", name + " pushed by " + force);
        }

        /// <summary>Makes the monster chase the given object.</summary>
        public void OnAggro(NetworkIdentity who)
        {
            if (IsKilled || who == null) return;
            var pawn = who.GetComponent<Pawn>();
            if (targeting != null) targeting.SetTarget(pawn);
            chase = who.transform;
            Report.Say("move", name + " chases " + HitboxBase.NameOf(who));
        }

        /// <summary>Stuns the monster for a moment.</summary>
        public void OnStunned()
        {
            stunnedUntil = Time.time + 1.5f;
            if (stateMachine != null) stateMachine.CurrentState = new NpcStateStunned();
            Report.Say("status", name + " is stunned");
        }

        public override string ToString() => name;
    }

    /// <summary>Who a monster is after, and from how far it notices and loses players.</summary>
    public class NpcTargeting : MonoBehaviour
    {
        public const float DefaultSearchRange = 15f;
        public const float DefaultLoseRange = 25f;
        public Pawn Target { get; private set; }
        public float _searchRange = DefaultSearchRange;
        public float TargetSearchRange { get => _searchRange; set => _searchRange = value; }
        public float TargetLoseRange = DefaultLoseRange;

        public void SetTarget(Pawn target) => Target = target;

        public void SetDefaultRanges()
        {
            if (_searchRange < 1f) Report.Say("status", name + " can see again");
            TargetSearchRange = DefaultSearchRange;
            TargetLoseRange = DefaultLoseRange;
        }

        /// <summary>Narrows or widens how far it notices players; going blind (under 1m) is reported.</summary>
        public void SetOverrideRanges(float search, float lose)
        {
            if (search < 1f && _searchRange >= 1f) Report.Say("status", name + " can't see anyone");
            TargetSearchRange = search;
            TargetLoseRange = lose;
        }

        private void Update()
        {
            if (Target != null && (Target.IsDead || (Target.transform.position - transform.position).magnitude > TargetLoseRange))
                Target = null;
            if (Target != null) return;
            var npc = GetComponent<NpcBehaviour>();
            if (npc == null || npc.IsKilled || npc.ControllingPawn != null) return;
            // Notices the nearest live player within the search range.
            Pawn best = null;
            float bestDist = TargetSearchRange;
            foreach (Pawn p in Pawn.All)
            {
                if (p == null || p.IsDead) continue;
                float d = (p.transform.position - transform.position).magnitude;
                if (d <= bestDist) { bestDist = d; best = p; }
            }
            if (best != null)
            {
                Target = best;
                Report.Say("move", name + " noticed " + best.PlayerName);
            }
        }
    }

    /// <summary>Freezes a monster in place (locked) and lets it go again.</summary>
    public class NpcToggler : NetworkBehaviour
    {
        public bool Locked { get; private set; }
        public bool NavigationDisabled { get; private set; }

        /// <summary>Turns the monster's brain on or off.</summary>
        public void Toggle(bool on)
        {
            var npc = GetComponent<NpcBehaviour>();
            if (npc != null && npc.stateMachine != null) npc.stateMachine.IsPaused = !on;
            Report.Say("status", name + (on ? " woke up" : " was switched off"));
        }

        public void SvDisableNavigation(bool disabled) => NavigationDisabled = disabled;

        public void RpcLockNpc()
        {
            Locked = true;
            Report.Say("status", name + " is locked in place");
        }

        public void RpcUnlockNpc()
        {
            Locked = false;
            Report.Say("status", name + " is free to move");
        }
    }

    /// <summary>A monster's state machine: the current state and whether it is paused.</summary>
    public class NpcStateMachine : MonoBehaviour, IPlayerControllableNpc
    {
        public bool IsPaused;
        public object CurrentState;

        /// <summary>True while a player steers this monster.</summary>
        public bool IsPlayerControlled
        {
            get { var npc = GetComponent<NpcBehaviour>(); return npc != null && npc.ControllingPawn != null; }
        }

        /// <summary>Hands the monster to a player to steer (null gives it back to its own mind).</summary>
        public void SetPlayerControlled(Pawn pawn)
        {
            var npc = GetComponent<NpcBehaviour>();
            if (npc == null || npc.ControllingPawn == pawn) return;
            npc.ControllingPawn = pawn;
            Report.Say("status", npc.name + (pawn != null ? " is steered by " + pawn.name : " is back to its own mind"));
        }
    }

    /// <summary>The stunned state.</summary>
    public class NpcStateStunned
    {
    }

    /// <summary>A monster that a player can take over and steer.</summary>
    public interface IPlayerControllableNpc
    {
        bool IsPlayerControlled { get; }
        void SetPlayerControlled(Pawn pawn);
    }

    /// <summary>The state of a monster that has caught a player; it hurts the player it holds.</summary>
    public class StateNpcPawnCaughtComponent : MonoBehaviour
    {
        public Pawn caughtPawn;
        public int damage = 10;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyPawnHit()
        {
            if (caughtPawn == null || caughtPawn.Hurtbox == null) return;
            var npc = GetComponentInParent<NpcBehaviour>();
            caughtPawn.Hurtbox.OnHit(damage, 0f, Vector3.zero, null, false, false, false, npc != null ? npc.netId : 0u);
        }
    }
}
