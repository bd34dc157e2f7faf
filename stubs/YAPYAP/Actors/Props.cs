// Stand-in for the game (see README.md): breakable physics props, valuables, lockable doors,
// treasure chests and projectiles. Written from what the plug-in calls; plain but real.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using StandIn;

namespace YAPYAP
{
    /// <summary>
    /// A physics prop that breaks when damage reaches its health. Make one in code with
    /// <c>new GameObject("Crate").AddComponent&lt;NetworkPhysicsPropDestroy&gt;()</c> (set
    /// <see cref="maxHealth"/> after; Awake adds a NetworkIdentity, Rigidbody and BoxCollider).
    /// </summary>
    public class NetworkPhysicsPropDestroy : NetworkBehaviour
    {
        public bool hasHealth = true;
        public int maxHealth = 30;
        public int health = 30;
        public bool invincible;
        /// <summary>Breaks on any damaging hit, whatever its health.</summary>
        public bool destroyOnDamageHit;
        public bool isDestroyed { get; private set; }
        /// <summary>Set while the prop sits in someone's inventory.</summary>
        public bool InInventory;

        protected virtual void Awake()
        {
            if (GetComponent<NetworkIdentity>() == null) gameObject.AddComponent<NetworkIdentity>();
            var body = GetComponent<Rigidbody>() ?? gameObject.AddComponent<Rigidbody>();
            if (GetComponent<Collider>() == null) gameObject.AddComponent<BoxCollider>();
            health = maxHealth;
        }

        public bool IsInInventory() => InInventory;

        /// <summary>Damages the prop and pushes it (server side); it breaks at 0 health.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyDamage(int damageAmount, Vector3 push, NetworkIdentity sourceObj)
        {
            if (isDestroyed || invincible || damageAmount <= 0) return;
            var body = GetComponent<Rigidbody>();
            if (push.sqrMagnitude > 0f && body != null && !body.isKinematic)
            {
                body.AddForce(push, ForceMode.Impulse);
                Report.Say("push", name + " pushed by " + push);
            }
            if (!hasHealth && !destroyOnDamageHit) return;
            int before = health;
            health = Mathf.Max(0, health - damageAmount);
            Report.Say("damage", name + " took " + damageAmount + " from " + HitboxBase.NameOf(sourceObj) + " (health " + before + " -> " + health + ")");
            if (destroyOnDamageHit || health <= 0) SvDoDestroy(push, false, sourceObj);
        }

        /// <summary>Breaks the prop (server side).</summary>
        public void SvDoDestroy(Vector3 force, bool silent, NetworkIdentity source)
        {
            if (isDestroyed) return;
            isDestroyed = true;
            health = 0;
            Report.Say("kill", name + " broke" + (source != null ? " (by " + HitboxBase.NameOf(source) + ")" : ""));
            Object.Destroy(gameObject);
        }
    }

    /// <summary>Loot worth money; remembers who last touched it.</summary>
    public class ValuableObject : NetworkBehaviour
    {
        public int Value = 100;
        public uint RecentInteractorNetId;

        public void SetRecentInteractor(uint netId) => RecentInteractorNetId = netId;

        public void SetValue(int value) => Value = value;

        /// <summary>Shows the item's value over it to the local player.</summary>
        public void ShowValue() => StandIn.Report.Say("value", name + " shows its value " + Value);
    }

    /// <summary>A door that may be locked (with or without a key) or frozen shut.</summary>
    public class LockableDoor : NetworkBehaviour
    {
        [System.Serializable]
        public class LockState
        {
            public bool locked;
            public bool needsKey;
        }

        public LockState lockState = new LockState();
        public bool Frozen;
        public bool IsLocked => lockState != null && lockState.locked;

        /// <summary>Opens the lock whatever it needs (server side).</summary>
        public void ServerForceUnlock()
        {
            if (lockState == null || !lockState.locked) return;
            lockState.locked = false;
            Report.Say("status", name + " was unlocked");
        }
    }

    /// <summary>A treasure chest in the dungeon.</summary>
    public class XilanhuaChest : NetworkBehaviour
    {
        public bool IsUnlocked;
    }

    /// <summary>A spell's flying object: who cast it and which spell it belongs to.</summary>
    public class BaseProjectile : NetworkBehaviour
    {
        public NetworkIdentity Caster;
        public SpellData spellData;
        /// <summary>Seconds it lives.</summary>
        public float ttl = 5f;
        public Vector3 velocity;
        private float born = -1f;

        protected virtual void Update()
        {
            if (born < 0f) born = Time.time;
            if (velocity.sqrMagnitude > 0f) transform.position += velocity * Time.deltaTime;
            if (Time.time - born >= ttl) Object.Destroy(gameObject);
        }
    }

    /// <summary>The tornado a tornado spell spawns.</summary>
    public class ProjectileTornado : BaseProjectile
    {
    }

    /// <summary>Something spells may spawn (marks spell-made objects).</summary>
    public interface ISpellSpawnable
    {
    }
}
