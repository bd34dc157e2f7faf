// Stand-in for the Mirror networking library (see README.md): the component that makes a
// GameObject a networked object. Its runtime state (netId, server/client flags, owner) holds only
// while the object is spawned, so a copy made with Instantiate starts unspawned.
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [DisallowMultipleComponent]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        /// <summary>The prefab's id; set by hand for prefabs made at run time.</summary>
        public uint _assetId;

        /// <summary>Not 0 for objects placed in the scene (spawned when the server starts).</summary>
        public ulong sceneId;

        public bool serverOnly;

        uint m_NetId;
        bool m_IsServer;
        bool m_IsClient;
        NetworkConnectionToClient m_ConnectionToClient;

        internal bool destroyCalled;

        /// <summary>True while this very object is in a spawned table (copies are not).</summary>
        internal bool Spawned =>
            m_NetId != 0 &&
            ((NetworkServer.spawned.TryGetValue(m_NetId, out NetworkIdentity s) && ReferenceEquals(s, this)) ||
             (NetworkClient.spawned.TryGetValue(m_NetId, out NetworkIdentity c) && ReferenceEquals(c, this)));

        public uint netId
        {
            get => Spawned ? m_NetId : 0;
            internal set => m_NetId = value;
        }

        public uint assetId
        {
            get => _assetId;
            internal set => _assetId = value;
        }

        public bool isServer { get => m_IsServer && Spawned; internal set => m_IsServer = value; }
        public bool isClient { get => m_IsClient && Spawned; internal set => m_IsClient = value; }
        public bool isServerOnly => isServer && !isClient;
        public bool isClientOnly => isClient && !isServer;
        public bool isLocalPlayer => Spawned && ReferenceEquals(NetworkClient.localPlayer, this);

        /// <summary>True on the client that owns the object (here: the host's own objects).</summary>
        public bool isOwned => Spawned && m_ConnectionToClient != null && m_ConnectionToClient is LocalConnectionToClient;

        public NetworkConnectionToClient connectionToClient
        {
            get => Spawned ? m_ConnectionToClient : null;
            internal set => m_ConnectionToClient = value;
        }

        public NetworkConnection connectionToServer => isOwned ? NetworkClient.connection : null;

        /// <summary>The networked components of this object and its children.</summary>
        public NetworkBehaviour[] NetworkBehaviours
        {
            get
            {
                var list = new List<NetworkBehaviour>();
                foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>(true))
                    if (ReferenceEquals(b.netIdentity, this)) list.Add(b);
                return list.ToArray();
            }
        }

        internal void Reset()
        {
            m_NetId = 0;
            m_IsServer = false;
            m_IsClient = false;
            m_ConnectionToClient = null;
            destroyCalled = false;
        }

        internal void OnStartServer() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStartServer(); }
        internal void OnStopServer() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStopServer(); }
        internal void OnStartClient() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStartClient(); }
        internal void OnStopClient() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStopClient(); }
        internal void OnStartLocalPlayer() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStartLocalPlayer(); }
        internal void OnStartAuthority() { foreach (NetworkBehaviour b in NetworkBehaviours) b.OnStartAuthority(); }

        // An object destroyed without NetworkServer.Destroy still leaves the spawned tables.
        void OnDestroy()
        {
            if (Spawned && !destroyCalled) NetworkServer.DestroyObject(this, false);
        }
    }
}
