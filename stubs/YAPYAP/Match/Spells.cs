// Stand-in for the game (see README.md): spells and their data, the match side. A spell spends
// charges, recharges over time, is cast and stopped, and plays its effects through the RPC that
// Mirror's build step would generate (written out here by hand).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>The effect codes a spell sends to every client. Mods send their own numbers too.</summary>
    public enum SpellEffectType
    {
        None = 0,
        Cast = 1,
        Spawn = 2,
        Impact = 3,
        End = 4,
    }

    /// <summary>A spell's rules and looks: charges, recharge, cooldown, sounds and effect prefabs.</summary>
    public class SpellData : ScriptableObject
    {
        public string spellName = "";
        public string voiceCommandKey = "";
        public Sprite icon;

        public int charges = 3;
        public int chargePerCast = 1;
        public float chargeCostPerSecondCast;
        public float chargeRegenInterval = 5f;
        public int chargesRegenPerInterval = 1;
        public float chargeRegenDelay;
        public float cooldown = 0.5f;

        public GameObject objectToSpawnPrefab;
        public GameObject castVFXPrefab;
        public GameObject spawnVFXPrefab;
        public GameObject impactVFXPrefab;
        public GameObject endVFXPrefab;

        public CastingAnimationType castingAnimationType = CastingAnimationType.Default;
        public CastingLoopAnimationType castingLoopAnimationType = CastingLoopAnimationType.Default;

        public EventReference startEvent;
        public EventReference castEvent;
        public EventReference loopEvent;
        public EventReference impactEvent;
        public EventReference endEvent;
        public EventReference customEvent;
    }

    /// <summary>
    /// One spell on a wand. Holds its charges (spent per cast, given back one interval at a time
    /// after the regen delay), its caster and whether it is being cast.
    /// </summary>
    public class Spell : NetworkBehaviour
    {
        /// <summary>Raised on every cast, with the spell that was cast.</summary>
        public static event Action<Spell> OnSpellCast;

        public SpellData spellData;
        public bool isSecret;

        [SyncVar] public NetworkIdentity casterIdentity;
        public Pawn casterPawn;

        public int currentCharges;
        [SyncVar] public float lastCastTime = -1000f;
        public bool isCasting;
        public bool isInitialized;
        public bool isWandHeld;

        // When the next charge comes back; negative while the spell is full.
        private float nextRegenAt = -1f;
        private bool chargesSet;

        public SpellData SpellData { get => spellData; set => spellData = value; }
        public bool IsSecret => isSecret;
        public bool IsCasting => isCasting;
        public string VoiceCommandKey => spellData != null ? spellData.voiceCommandKey : null;
        public virtual bool IsInstantCast => true;

        public NetworkIdentity NetworkcasterIdentity
        {
            get => casterIdentity;
            set
            {
                casterIdentity = value;
                casterPawn = value != null ? value.GetComponent<Pawn>() : null;
            }
        }

        public float NetworklastCastTime { get => lastCastTime; set => lastCastTime = value; }
        public bool NetworkisCasting { get => isCasting; set => isCasting = value; }

        /// <summary>When the charges began coming back, and how many there were then.</summary>
        [SyncVar] public double regenerationStartTime;
        [SyncVar] public int chargesAtRegenStart;

        /// <summary>Writing either moves the next charge to where that start and count put it.</summary>
        public double NetworkregenerationStartTime { get => regenerationStartTime; set { regenerationStartTime = value; Reschedule(); } }
        public int NetworkchargesAtRegenStart { get => chargesAtRegenStart; set { chargesAtRegenStart = value; Reschedule(); } }

        // The next charge is due one delay plus one interval per charge already back since the start.
        private void Reschedule()
        {
            if (spellData == null || currentCharges >= MaxCharges) return;
            int back = Mathf.Max(0, (currentCharges - chargesAtRegenStart) / Mathf.Max(1, spellData.chargesRegenPerInterval));
            nextRegenAt = (float)regenerationStartTime + spellData.chargeRegenDelay + Mathf.Max(0.05f, spellData.chargeRegenInterval) * (back + 1);
        }

        public int MaxCharges => spellData != null ? Mathf.Max(1, spellData.charges) : 1;
        public bool HasInfiniteCharges => spellData != null && spellData.charges < 0;
        public int CurrentCharges { get { Recharge(); return currentCharges; } }
        public bool IsOnCooldown => spellData != null && Time.time - lastCastTime < spellData.cooldown;

        protected virtual void Awake()
        {
            if (spellData != null && !chargesSet) FillCharges();
        }

        protected virtual void OnDestroy() { }

        private void Update()
        {
            Recharge();
        }

        private void FillCharges()
        {
            chargesSet = true;
            currentCharges = MaxCharges;
            nextRegenAt = -1f;
        }

        /// <summary>Gives back the charges due since the last spend.</summary>
        private void Recharge()
        {
            if (spellData == null) return;
            if (!chargesSet) { FillCharges(); return; }
            int max = MaxCharges;
            if (currentCharges >= max) { nextRegenAt = -1f; return; }
            float interval = Mathf.Max(0.05f, spellData.chargeRegenInterval);
            if (nextRegenAt < 0f) StartRegen();
            while (currentCharges < max && Time.time >= nextRegenAt)
            {
                currentCharges = Mathf.Min(max, currentCharges + Mathf.Max(1, spellData.chargesRegenPerInterval));
                nextRegenAt += interval;
            }
            if (currentCharges >= max) nextRegenAt = -1f;
        }

        private void StartRegen()
        {
            regenerationStartTime = Time.timeAsDouble;
            chargesAtRegenStart = currentCharges;
            nextRegenAt = Time.time + spellData.chargeRegenDelay + Mathf.Max(0.05f, spellData.chargeRegenInterval);
        }

        public void SetCurrentCharges(int charges)
        {
            chargesSet = true;
            int was = currentCharges;
            currentCharges = Mathf.Clamp(charges, 0, MaxCharges);
            if (currentCharges >= MaxCharges) nextRegenAt = -1f;
            // Another player's wand: its charges were set from outside (e.g. given by the local player).
            if (currentCharges != was && casterPawn != null && casterPawn != Pawn.LocalInstance)
                Report.Say("charges", casterPawn.PlayerName + "'s " + Describe() + " now has " + currentCharges + "/" + MaxCharges + " charges");
        }

        /// <summary>Sets (or clears) who casts this spell.</summary>
        public virtual void Initialize(NetworkIdentity caster)
        {
            NetworkcasterIdentity = caster;
            isInitialized = caster != null;
            if (caster == null && isCasting) StopSpell();
        }

        public void SetWandHeld(bool held)
        {
            isWandHeld = held;
            if (!held && isCasting) StopSpell();
        }

        public virtual bool CanCast()
        {
            if (!isInitialized || isCasting || IsOnCooldown) return false;
            if (HasInfiniteCharges) return true;
            int cost = spellData != null ? Mathf.Max(0, spellData.chargePerCast) : 1;
            return CurrentCharges >= Mathf.Max(1, cost);
        }

        /// <summary>Starts the spell (server side); the base activation spends the charge and tells of the cast.</summary>
        public void CastSpell()
        {
            lastCastTime = Time.time;
            isCasting = true;
            castTold = false;
            SetCastData();
            OnSpellActivate();
            if (!castTold) TellCast();
        }

        private bool castTold;

        private void TellCast()
        {
            castTold = true;
            Report.Say("cast", Describe() + " cast by " + CasterName() + " (" + currentCharges + "/" + MaxCharges + " charges left)");
        }

        /// <summary>Ends a cast that is running.</summary>
        public void StopSpell()
        {
            if (!isCasting) return;
            isCasting = false;
            OnSpellDeactivate();
        }

        public virtual void SetCastData() { }

        /// <summary>Spends the cast's charge and raises the cast event; an override that skips it casts for free.</summary>
        public virtual void OnSpellActivate()
        {
            Recharge();
            if (!HasInfiniteCharges)
            {
                int cost = spellData != null ? Mathf.Max(1, spellData.chargePerCast) : 1;
                bool wasFull = currentCharges >= MaxCharges;
                currentCharges = Mathf.Max(0, currentCharges - cost);
                if (wasFull || (spellData != null && spellData.chargeRegenDelay > 0f))
                {
                    if (spellData != null) StartRegen();
                    else nextRegenAt = Time.time + 1f;
                }
            }
            TellCast();
            OnSpellCast?.Invoke(this);
        }

        public virtual void OnSpellDeactivate() { }

        internal string Describe()
        {
            string n = spellData != null && !string.IsNullOrEmpty(spellData.spellName) ? spellData.spellName : GetType().Name;
            return n + (string.IsNullOrEmpty(VoiceCommandKey) ? "" : " [" + VoiceCommandKey + "]");
        }

        internal string CasterName()
        {
            return casterPawn != null ? casterPawn.PlayerName : casterIdentity != null ? casterIdentity.name : "nobody";
        }

        /// <summary>Where the caster aims from, and which way.</summary>
        /// <summary>Where the spell's effect starts: the caster's eyes, facing the aim.</summary>
        protected void GetSpawnPositionRotation(ref Vector3 position, ref Quaternion rotation)
        {
            Aim(out position, out Vector3 direction);
            rotation = Quaternion.LookRotation(direction);
        }

        protected void Aim(out Vector3 origin, out Vector3 direction)
        {
            if (casterPawn != null) { origin = casterPawn.LookOrigin; direction = casterPawn.AimDirection; }
            else { origin = transform.position; direction = transform.forward; }
        }

        // ------------------------------------------------------------ RpcPlayEffect

        private const string RpcPlayEffectName =
            "System.Void YAPYAP.Spell::RpcPlayEffect(YAPYAP.SpellEffectType,UnityEngine.Vector3,UnityEngine.Quaternion)";

        static Spell()
        {
            Mirror.RemoteCalls.RemoteProcedureCalls.RegisterRpc(typeof(Spell), RpcPlayEffectName,
                InvokeUserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion);
        }

        /// <summary>Plays an effect on every client (as the generated RPC does: the arguments are
        /// written and sent; each client reads them back and runs the user code).</summary>
        [ClientRpc]
        public virtual void RpcPlayEffect(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            NetworkWriter writer = new NetworkWriter();
            writer.WriteInt((int)effectType);
            writer.WriteVector3(position);
            writer.WriteQuaternion(rotation);
            SendRPCInternal(RpcPlayEffectName, RpcPlayEffectName.GetStableHashCode(), writer, 0, true);
        }

        protected virtual void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            Report.Say("effect", Describe() + ": " + effectType + " at " + position);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void InvokeUserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient conn)
        {
            SpellEffectType type = (SpellEffectType)reader.ReadInt();
            Vector3 position = reader.ReadVector3();
            Quaternion rotation = reader.ReadQuaternion();
            ((Spell)obj).UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(type, position, rotation);
        }
    }

    /// <summary>Colours the game gives a spell's parts.</summary>
    public class SpellChoice
    {
        public class SpellComponent
        {
            public enum BaseColor { White, Red, Orange, Yellow, Green, Cyan, Blue, Purple, Pink, Black }

            public BaseColor baseColor;
        }
    }
}
