// Stand-in for the game (see README.md): hitboxes and hurtboxes: a player's health, hits,
// heals, death and revival; a monster's hurtbox. Written from what the plug-in calls.
using System;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>Something that can be hit by a melee hitbox.</summary>
    public class HitboxBase : NetworkBehaviour
    {
        /// <summary>Whose hitbox or hurtbox this is.</summary>
        public NetworkIdentity owner;

        /// <summary>What a hitbox reports when it touches a hurtbox.</summary>
        public struct HitInfo
        {
            public int damage;
            public float impactForce;
            public Vector3 forceDir;
            public Transform sourceTransform;
            public uint ownerNetId;
            public StatusSO status;
        }

        /// <summary>Names a net id for the report lines ("nobody" for 0).</summary>
        internal static string NameOf(uint netId)
        {
            if (netId == 0) return "nobody";
            if (NetworkServer.spawned.TryGetValue(netId, out NetworkIdentity who) && who != null) return NameOf(who);
            foreach (var id in UnityEngine.Object.FindObjectsByType<NetworkIdentity>(FindObjectsSortMode.None))
                if (id != null && id.netId == netId) return NameOf(id);
            return "#" + netId;
        }

        internal static string NameOf(NetworkIdentity who)
        {
            if (who == null) return "nobody";
            var pawn = who.GetComponent<Pawn>();
            if (pawn != null) return pawn.PlayerName;
            return who.name;
        }
    }

    /// <summary>A player's hurtbox: health, hits, invulnerability, death and revival.</summary>
    public class PawnHurtbox : HitboxBase
    {
        public int Network_health = 100;
        public int Network_maxHealth = 100;
        public int Health => Network_health;
        public int MaxHealth => Network_maxHealth;

        /// <summary>Hits are ignored until this time (Time.time).</summary>
        public float InvulnerableTime;
        public int InvulnerableLocks;
        /// <summary>While above 0, a killing hit leaves 1 health instead (and raises DeathInvulnerableTriggeredEvent); turning on and off is reported.</summary>
        public int DeathInvulnerableLocks
        {
            get => deathLocks;
            set
            {
                if ((deathLocks > 0) != (value > 0)) Report.Say("status", Who + (value > 0 ? " can't be killed" : " can be killed again"));
                deathLocks = value;
            }
        }
        private int deathLocks;
        public bool IsDead { get; private set; }
        /// <summary>The pawn this hurtbox belongs to.</summary>
        public Pawn pawn;

        public bool IsInvulnerable => InvulnerableLocks > 0 || Time.time < InvulnerableTime;
        public bool IsProtected => IsInvulnerable;

        /// <summary>Raised after a hit lands.</summary>
        public event Action HitEvent;
        /// <summary>Raised when a death lock kept the player alive.</summary>
        public event Action DeathInvulnerableTriggeredEvent;

        private string Who => Owner != null ? Owner.PlayerName : name;

        private Pawn Owner => pawn != null ? pawn : (pawn = GetComponentInParent<Pawn>());

        private void Awake()
        {
            if (owner == null && Owner != null) owner = Owner.netIdentity;
        }

        /// <summary>A hit on the player (server side). Returns whether it landed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnHit(int damage, float impactForce, Vector3 forceDir, StatusSO status, bool forceRagdoll,
            bool hitInvulnerability, bool ignoreInvulnerability, uint ownerNetId)
        {
            if (IsDead || damage < 0) return false;
            if (!ignoreInvulnerability && IsInvulnerable) return false;
            int before = Network_health;
            Network_health = Mathf.Max(0, Network_health - damage);
            Report.Say("damage", Who + " took " + damage + " from " + NameOf(ownerNetId) + " (health " + before + " -> " + Network_health + ")");
            if (impactForce > 0f && forceDir.sqrMagnitude > 0f)
            {
                if (Owner != null) Owner.SvAddExternalImpulse(forceDir.normalized * impactForce);
            }
            if (status != null && Owner != null && Owner.PawnStatus != null)
                Owner.PawnStatus.AddStatus(status, status.duration, 0f);
            if (forceRagdoll && Owner != null && Owner.Blackboard != null)
                Owner.Blackboard.IsRagdollMode = true;
            if (hitInvulnerability) InvulnerableTime = Time.time + 0.5f;
            HitEvent?.Invoke();
            if (Network_health <= 0)
            {
                if (DeathInvulnerableLocks > 0)
                {
                    Network_health = 1;
                    Report.Say("status", Who + " was kept alive at 1 health");
                    DeathInvulnerableTriggeredEvent?.Invoke();
                }
                else SvDoKill();
            }
            return true;
        }

        /// <summary>A melee hitbox touched this hurtbox.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHitboxHit(HitboxBase.HitInfo hitInfo)
        {
            if (!OnHit(hitInfo.damage, hitInfo.impactForce, hitInfo.forceDir, hitInfo.status, false, true, false, hitInfo.ownerNetId))
                Report.Say("damage", Who + " took no damage from " + NameOf(hitInfo.ownerNetId) + " (hit did not land)");
        }

        /// <summary>Kills the player (server side).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SvDoKill()
        {
            if (IsDead) return;
            Network_health = 0;
            IsDead = true;
            Report.Say("kill", Who + " died");
        }

        /// <summary>Brings a dead player back at full health.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SvDoRevive()
        {
            if (!IsDead) return;
            IsDead = false;
            Network_health = Network_maxHealth;
            if (Owner != null && Owner.Blackboard != null) Owner.Blackboard.IsRagdollMode = false;
            Report.Say("heal", Who + " was revived (health " + Network_health + ")");
        }

        public void SvApplyHeal(int amount)
        {
            if (IsDead || amount <= 0) return;
            int before = Network_health;
            Network_health = Mathf.Min(Network_maxHealth, Network_health + amount);
            Report.Say("heal", Who + " healed " + (Network_health - before) + " (health " + before + " -> " + Network_health + ")");
        }

        public void SvSetHealth(int health)
        {
            int before = Network_health;
            Network_health = Mathf.Clamp(health, 0, Network_maxHealth);
            if (Network_health > before) Report.Say("heal", Who + " healed " + (Network_health - before) + " (health " + before + " -> " + Network_health + ")");
            else if (Network_health < before) Report.Say("damage", Who + " lost " + (before - Network_health) + " (health " + before + " -> " + Network_health + ")");
            if (Network_health <= 0 && !IsDead) SvDoKill();
        }

        /// <summary>Raises (or lowers, for a negative amount) the maximum health by that much.</summary>
        public void SvModifyMaxHp(int amount)
        {
            Network_maxHealth = Mathf.Max(1, Network_maxHealth + amount);
            if (Network_health > Network_maxHealth) Network_health = Network_maxHealth;
            Report.Say("status", Who + " max health now " + Network_maxHealth);
        }

        public void SvIncreaseInvulnerableLocks()
        {
            if (InvulnerableLocks++ == 0) Report.Say("status", Who + " is invulnerable");
        }

        public void SvDecreaseInvulnerableLocks()
        {
            if (InvulnerableLocks == 1) Report.Say("status", Who + " can be hurt again");
            InvulnerableLocks = Mathf.Max(0, InvulnerableLocks - 1);
        }

        /// <summary>Client-side hit feedback.</summary>
        public void RpcOnHit(int damage) { }
        /// <summary>Client-side heal feedback.</summary>
        public void RpcOnHeal() { }
    }

    /// <summary>A monster's hurtbox: hits on it damage the NpcBehaviour it belongs to.</summary>
    public class NpcHurtbox : HitboxBase
    {
        public NpcBehaviour npc;

        private NpcBehaviour Npc => npc != null ? npc : (npc = GetComponentInParent<NpcBehaviour>());
        public int Health => Npc != null ? Npc.Health : 0;
        public int MaxHealth => Npc != null ? Npc.MaxHealth : 0;

        /// <summary>A hit on the monster (server side).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHit(int damage, Vector3 dir, bool stun, NetworkIdentity source)
        {
            if (Npc != null) Npc.TakeDamage(damage, dir, stun, source);
        }
    }
}
