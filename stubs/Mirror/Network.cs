// Stand-in for the Mirror networking library (see README.md): the server and client sides of one
// hosted game in one process. An object spawned on the server gets the next netId and is in both
// spawned tables at once; messages, commands and RPCs are handed over at once.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Mirror
{
    /// <summary>Marks a struct sent with Send/SendToAll.</summary>
    public interface NetworkMessage { }

    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isReady;
        public bool isAuthenticated;
        public object authenticationData;

        /// <summary>The player object of this connection.</summary>
        public NetworkIdentity identity { get; internal set; }

        /// <summary>Objects this connection owns.</summary>
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        public virtual string address => "localhost";

        public abstract void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage;

        public override string ToString() => "connection(" + connectionId + ")";
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

        /// <summary>To the client of this connection; only the host's own client is here.</summary>
        public override void Send<T>(T message, int channelId = 0) { }
    }

    /// <summary>The server's connection to the client in the same process.</summary>
    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        public LocalConnectionToClient() : base(0) { }

        /// <summary>
        /// The client's handler runs inside this call, before Send returns, unlike Mirror, which
        /// queues messages for a local client and handles them in its update.
        /// </summary>
        public override void Send<T>(T message, int channelId = 0) => NetworkClient.Handle(message);
    }

    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0) { }

        /// <summary>
        /// Drops the message: only the local subclass delivers anything, unlike Mirror, where this
        /// connection sends the message to the server over the transport.
        /// </summary>
        public override void Send<T>(T message, int channelId = 0) { }
    }

    /// <summary>The client's connection to the server in the same process.</summary>
    public class LocalConnectionToServer : NetworkConnectionToServer
    {
        public override void Send<T>(T message, int channelId = 0) => NetworkServer.Handle(NetworkServer.localConnection, message);
    }

    public static class NetworkTime
    {
        /// <summary>The server's clock in seconds (shared here: the engine's time).</summary>
        public static double time => Time.timeAsDouble;
        public static double localTime => Time.timeAsDouble;
    }

    public static class NetworkServer
    {
        public static bool active { get; internal set; }

        /// <summary>Server with its own client in the same process.</summary>
        public static bool activeHost => active && localConnection != null;

        public static int maxConnections;

        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        public static LocalConnectionToClient localConnection { get; private set; }

        static uint nextNetworkId = 1;

        static readonly Dictionary<Type, Action<NetworkConnectionToClient, object>> handlers = new Dictionary<Type, Action<NetworkConnectionToClient, object>>();

        internal static uint NextNetworkId() => nextNetworkId++;

        public static void Listen(int maxConns)
        {
            // Only records the limit and marks the server active; nothing listens and the limit is
            // never checked here, unlike Mirror, which starts the transport.
            maxConnections = maxConns;
            active = true;
        }

        /// <summary>Connects the client in this process (host mode).</summary>
        internal static void SetLocalConnection(LocalConnectionToClient conn)
        {
            localConnection = conn;
            if (conn != null) connections[conn.connectionId] = conn;
        }

        /// <summary>Stops the server: spawned run-time objects are destroyed, scene objects reset.</summary>
        public static void Shutdown()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity == null) continue;
                try
                {
                    if (NetworkClient.active) identity.OnStopClient();
                    identity.OnStopServer();
                }
                catch (Exception e) { Debug.LogException(e); }
                bool sceneObject = identity.sceneId != 0;
                identity.Reset();
                if (!sceneObject) UnityEngine.Object.Destroy(identity.gameObject);
            }
            spawned.Clear();
            NetworkClient.spawned.Clear();
            connections.Clear();
            handlers.Clear();
            localConnection = null;
            active = false;
            nextNetworkId = 1;
        }

        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true)
            where T : struct, NetworkMessage
        {
            // requireAuthentication is ignored, so the handler also runs for connections that are
            // not authenticated, unlike Mirror, which refuses their messages.
            handlers[typeof(T)] = (conn, msg) => handler(conn, (T)msg);
        }

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        internal static void Handle<T>(NetworkConnectionToClient conn, T message) where T : struct, NetworkMessage
        {
            if (handlers.TryGetValue(typeof(T), out var handler)) handler(conn, message);
            else Debug.LogWarning("Unknown message " + typeof(T).Name + " from " + conn + ".");
        }

        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active)
            {
                Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active");
                return;
            }
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
                if (!sendToReadyOnly || conn.isReady) conn.Send(message, channelId);
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null) => SpawnObject(obj, ownerConnection);

        public static void Spawn(GameObject obj, GameObject ownerPlayer)
        {
            NetworkIdentity owner = ownerPlayer != null ? ownerPlayer.GetComponent<NetworkIdentity>() : null;
            if (owner == null || owner.connectionToClient == null)
            {
                Debug.LogError("Player object has no NetworkIdentity or connection.");
                return;
            }
            SpawnObject(obj, owner.connectionToClient);
        }

        public static void Spawn(GameObject obj, uint assetId, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity != null) identity.assetId = assetId;
            SpawnObject(obj, ownerConnection);
        }

        static void SpawnObject(GameObject obj, NetworkConnection ownerConnection)
        {
            if (obj == null)
            {
                Debug.LogError("NetworkServer.Spawn: the object is null.");
                return;
            }
            if (!active)
            {
                Debug.LogError("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnObject " + obj.name + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj.name);
                return;
            }
            if (identity.Spawned)
            {
                Debug.LogWarning(obj.name + " has already been spawned.");
                return;
            }

            identity.Reset();
            uint id = NextNetworkId();
            identity.netId = id;
            identity.isServer = true;
            identity.connectionToClient = ownerConnection as NetworkConnectionToClient;
            if (identity.connectionToClient != null) identity.connectionToClient.owned.Add(identity);
            spawned[id] = identity;
            // Only the host's own client learns of the object, through the shared table; no spawn
            // message goes to other connections, unlike Mirror, which sends one to each observer.
            if (NetworkClient.active)
            {
                identity.isClient = true;
                NetworkClient.spawned[id] = identity;
            }
            Report.Say("net", "spawned " + obj.name + " #" + id);

            identity.OnStartServer();
            if (identity.isClient)
            {
                identity.OnStartClient();
                if (identity.isOwned) identity.OnStartAuthority();
            }
        }

        /// <summary>Spawns the scene's networked objects (those with a scene id).</summary>
        public static bool SpawnObjects()
        {
            if (!active) return false;
            NetworkIdentity[] all = UnityEngine.Object.FindObjectsByType<NetworkIdentity>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (NetworkIdentity identity in all.OrderBy(i => i.sceneId))
            {
                if (identity == null || identity.sceneId == 0 || identity.Spawned) continue;
                if (!identity.gameObject.activeSelf) identity.gameObject.SetActive(true);
                SpawnObject(identity.gameObject, null);
            }
            return true;
        }

        /// <summary>Makes the object the connection's player (owned by it) and spawns it if needed.</summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player != null ? player.GetComponent<NetworkIdentity>() : null;
            if (identity == null)
            {
                Debug.LogWarning("AddPlayer: player GameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
                return false;
            }
            if (conn == null) return false;
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            conn.identity = identity;
            conn.isReady = true;
            if (conn is LocalConnectionToClient) NetworkClient.localPlayer = identity;

            if (identity.Spawned)
            {
                identity.connectionToClient = conn;
                conn.owned.Add(identity);
                if (identity.isOwned) identity.OnStartAuthority();
            }
            else SpawnObject(player, conn);
            if (identity.isLocalPlayer) identity.OnStartLocalPlayer();
            return true;
        }

        /// <summary>Takes the object off the network and destroys it.</summary>
        public static void Destroy(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning("NetworkServer.Destroy() called without an active server. Servers can only destroy while active.");
                return;
            }
            if (obj == null)
            {
                Debug.Log("NetworkServer.Destroy(): object is null");
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogWarning("NetworkServer.Destroy: " + obj.name + " has no NetworkIdentity.");
                return;
            }
            DestroyObject(identity, true);
        }

        /// <summary>Takes the object off the network but keeps it.</summary>
        public static void UnSpawn(GameObject obj)
        {
            if (!active || obj == null) return;
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null || !identity.Spawned) return;
            uint id = identity.netId;
            Leave(identity);
            identity.Reset();
            Report.Say("net", "unspawned " + obj.name + " #" + id);
        }

        internal static void DestroyObject(NetworkIdentity identity, bool destroyGameObject)
        {
            uint id = identity.netId;
            if (identity.Spawned) Leave(identity);
            identity.Reset();
            identity.destroyCalled = true;
            Report.Say("net", "destroyed " + identity.gameObject.name + " #" + id);
            if (destroyGameObject) UnityEngine.Object.Destroy(identity.gameObject);
        }

        // Off both spawned tables, with the stop callbacks, and away from its owner.
        static void Leave(NetworkIdentity identity)
        {
            uint id = identity.netId;
            NetworkConnectionToClient owner = identity.connectionToClient;
            if (identity.isClient) identity.OnStopClient();
            if (identity.isServer) identity.OnStopServer();
            if (owner != null)
            {
                owner.owned.Remove(identity);
                if (ReferenceEquals(owner.identity, identity)) owner.identity = null;
            }
            if (ReferenceEquals(NetworkClient.localPlayer, identity)) NetworkClient.localPlayer = null;
            spawned.Remove(id);
            NetworkClient.spawned.Remove(id);
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static bool isConnected => active && connection != null;
        public static bool ready => connection != null && connection.isReady;

        public static NetworkConnection connection { get; internal set; }

        /// <summary>The local player's object.</summary>
        public static NetworkIdentity localPlayer { get; internal set; }

        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>The prefabs the client can spawn, by asset id.</summary>
        public static readonly Dictionary<uint, GameObject> prefabs = new Dictionary<uint, GameObject>();

        static readonly Dictionary<Type, Action<object>> handlers = new Dictionary<Type, Action<object>>();

        /// <summary>Connects to the server in the same process (host mode).</summary>
        public static void ConnectHost()
        {
            var toServer = new LocalConnectionToServer();
            // Both sides count as ready at once, unlike Mirror, where the client becomes ready
            // only after NetworkClient.Ready and the server marks its connection ready on that
            // message.
            toServer.isReady = true;
            connection = toServer;
            var toClient = new LocalConnectionToClient();
            toClient.isReady = true;
            NetworkServer.SetLocalConnection(toClient);
            active = true;
        }

        public static void Shutdown()
        {
            spawned.Clear();
            handlers.Clear();
            connection = null;
            localPlayer = null;
            active = false;
        }

        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Debug.LogError("Could not register prefab because it was null");
                return;
            }
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
                return;
            }
            RegisterPrefab(prefab, identity.assetId);
        }

        public static void RegisterPrefab(GameObject prefab, uint newAssetId)
        {
            if (prefab == null)
            {
                Debug.LogError("Could not register prefab because it was null");
                return;
            }
            if (newAssetId == 0)
            {
                Debug.LogError("Could not register '" + prefab.name + "' with new assetId because the new assetId was empty");
                return;
            }
            if (prefabs.TryGetValue(newAssetId, out GameObject existing) && existing != null && !ReferenceEquals(existing, prefab))
                Debug.LogWarning("Replacing existing prefab with assetId '" + newAssetId + "'. Old prefab '" + existing.name + "', New prefab '" + prefab.name + "'");
            prefabs[newAssetId] = prefab;
        }

        public static void UnregisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab != null ? prefab.GetComponent<NetworkIdentity>() : null;
            if (identity != null) prefabs.Remove(identity.assetId);
        }

        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage
        {
            // requireAuthentication is ignored here, as on the server.
            handlers[typeof(T)] = msg => handler((T)msg);
        }

        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T));

        internal static void Handle<T>(T message) where T : struct, NetworkMessage
        {
            if (handlers.TryGetValue(typeof(T), out var handler)) handler(message);
            else Debug.LogWarning("Unknown message " + typeof(T).Name + " from the server.");
        }

        public static void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            if (connection == null)
            {
                Debug.LogError("NetworkClient Send with no connection");
                return;
            }
            connection.Send(message, channelId);
        }
    }
}
