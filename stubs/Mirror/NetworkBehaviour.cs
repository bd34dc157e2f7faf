// Stand-in for the Mirror networking library (see README.md): the base of networked components.
// It also has what Mirror's build step adds to such classes and what that added code calls:
// sync-var setters and dirty bits, and the senders of commands and RPCs, which here (one process
// that is both server and client) run the call at once through the remote-call table.
using System;
using System.Collections.Generic;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>The NetworkIdentity on this object or the nearest parent.</summary>
        public NetworkIdentity netIdentity
        {
            get
            {
                GameObject go = gameObject;
                return (object)go != null ? go.GetComponentInParent<NetworkIdentity>(true) : null;
            }
        }

        public uint netId => netIdentity?.netId ?? 0;
        public bool isServer => netIdentity?.isServer ?? false;
        public bool isClient => netIdentity?.isClient ?? false;
        public bool isLocalPlayer => netIdentity?.isLocalPlayer ?? false;
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public bool isOwned => netIdentity?.isOwned ?? false;
        public bool authority => isOwned;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;
        public NetworkConnection connectionToServer => netIdentity?.connectionToServer;

        /// <summary>This component's place among its identity's networked components.</summary>
        public byte ComponentIndex
        {
            get
            {
                NetworkIdentity identity = netIdentity;
                if (identity == null) return 0;
                int i = Array.IndexOf(identity.NetworkBehaviours, this);
                return i < 0 ? (byte)0 : (byte)i;
            }
        }

        public float syncInterval = 0.1f;

        /// <summary>One bit per sync var changed since the last sync.</summary>
        protected ulong syncVarDirtyBits { get; private set; }
        ulong syncObjectDirtyBits;
        ulong syncVarHookGuard;

        protected readonly List<SyncObject> syncObjects = new List<SyncObject>();

        public virtual bool Weaved() => false;

        public void SetSyncVarDirtyBit(ulong dirtyBit) { syncVarDirtyBits |= dirtyBit; }

        public bool IsDirty() => (syncVarDirtyBits | syncObjectDirtyBits) != 0UL;

        public void ClearAllDirtyBits()
        {
            syncVarDirtyBits = 0UL;
            syncObjectDirtyBits = 0UL;
            foreach (SyncObject o in syncObjects) o.ClearChanges();
        }

        protected void InitSyncObject(SyncObject syncObject)
        {
            if (syncObject == null) throw new ArgumentNullException(nameof(syncObject));
            int index = syncObjects.Count;
            syncObjects.Add(syncObject);
            ulong bit = 1UL << index;
            syncObject.OnDirty = () => syncObjectDirtyBits |= bit;
            syncObject.IsWritable = () => NetworkServer.active || !NetworkClient.active;
        }

        protected bool GetSyncVarHookGuard(ulong dirtyBit) => (syncVarHookGuard & dirtyBit) != 0UL;

        protected void SetSyncVarHookGuard(ulong dirtyBit, bool value)
        {
            if (value) syncVarHookGuard |= dirtyBit;
            else syncVarHookGuard &= ~dirtyBit;
        }

        public static bool SyncVarEqual<T>(T value, ref T fieldValue) => EqualityComparer<T>.Default.Equals(value, fieldValue);

        public void SetSyncVar<T>(T value, ref T fieldValue, ulong dirtyBit)
        {
            SetSyncVarDirtyBit(dirtyBit);
            fieldValue = value;
        }

        /// <summary>What a sync var's property setter calls: stores the value, marks it dirty and,
        /// on the host, runs the hook at once (not again from inside the hook).</summary>
        public void GeneratedSyncVarSetter<T>(T value, ref T field, ulong dirtyBit, Action<T, T> OnChanged)
        {
            if (SyncVarEqual(value, ref field)) return;
            T oldValue = field;
            SetSyncVar(value, ref field, dirtyBit);
            if (OnChanged != null && NetworkServer.activeHost && !GetSyncVarHookGuard(dirtyBit))
            {
                SetSyncVarHookGuard(dirtyBit, true);
                try { OnChanged(oldValue, value); }
                finally { SetSyncVarHookGuard(dirtyBit, false); }
            }
        }

        /// <summary>Writes the sync vars (all, or those dirty); the build step overrides it per class.</summary>
        protected virtual void SerializeSyncVars(NetworkWriter writer, bool initialState) { }

        protected virtual void DeserializeSyncVars(NetworkReader reader, bool initialState) { }

        public virtual void OnSerialize(NetworkWriter writer, bool initialState) => SerializeSyncVars(writer, initialState);

        public virtual void OnDeserialize(NetworkReader reader, bool initialState) => DeserializeSyncVars(reader, initialState);

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStopLocalPlayer() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStopAuthority() { }

        /// <summary>A command: from the owning client to the server; run at once on the host.</summary>
        protected void SendCommandInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool requiresAuthority = true)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command " + functionFullName + " called on " + name + " without an active client.");
                return;
            }
            if (requiresAuthority && !isOwned)
            {
                Debug.LogWarning("Command " + functionFullName + " called on " + name + " without authority.");
                return;
            }
            Run(functionFullName, RemoteCallType.Command, writer, NetworkServer.localConnection);
        }

        /// <summary>An RPC: from the server to every client; run at once on the host.</summary>
        protected void SendRPCInternal(string functionFullName, int functionHashCode, NetworkWriter writer, int channelId, bool includeOwner)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function " + functionFullName + " called without an active server.");
                return;
            }
            if (!NetworkClient.active) return;
            Run(functionFullName, RemoteCallType.ClientRpc, writer, null);
        }

        /// <summary>An RPC to one client (the owner when conn is null); run at once on the host.</summary>
        protected void SendTargetRPCInternal(NetworkConnection conn, string functionFullName, int functionHashCode, NetworkWriter writer, int channelId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC " + functionFullName + " was called without an active server.");
                return;
            }
            if (conn == null) conn = connectionToClient;
            if (!(conn is LocalConnectionToClient)) return;
            Run(functionFullName, RemoteCallType.ClientRpc, writer, null);
        }

        // The call's arguments are read back from the bytes written; a failing call is logged.
        void Run(string functionFullName, RemoteCallType type, NetworkWriter writer, NetworkConnectionToClient sender)
        {
            ushort hash = RemoteProcedureCalls.HashOf(functionFullName);
            var reader = new NetworkReader(writer.ToArray());
            try
            {
                if (!RemoteProcedureCalls.Invoke(hash, type, reader, this, sender))
                    Debug.LogWarning("Found no receiver for " + functionFullName + " on " + name + ".");
            }
            catch (Exception e)
            {
                Debug.LogError("Exception in " + functionFullName + " on " + name + ": " + e);
            }
        }
    }
}
