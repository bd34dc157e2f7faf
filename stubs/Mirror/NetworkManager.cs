// Stand-in for the Mirror networking library (see README.md): the component that starts and stops
// the network. Only host mode is here: StartHost makes this process server and client at once.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        /// <summary>The prefabs the network can spawn (registered with the client on start).</summary>
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public string networkAddress = "localhost";
        public int maxConnections = 100;

        public NetworkManagerMode mode { get; private set; }

        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        public virtual void Awake()
        {
            if (singleton != null && !ReferenceEquals(singleton, this))
                Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time.");
            singleton = this;
        }

        public virtual void OnDestroy()
        {
            if (mode != NetworkManagerMode.Offline) StopHost();
            if (ReferenceEquals(singleton, this)) singleton = null;
        }

        /// <summary>Starts the server and the client in this process: the scene's networked objects
        /// are spawned, the client's prefabs registered, and the player added if there is a prefab.</summary>
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active)
            {
                Debug.LogWarning("Server or Client already started.");
                return;
            }
            if (singleton == null) singleton = this;
            mode = NetworkManagerMode.Host;

            NetworkServer.Listen(maxConnections);
            OnStartServer();
            NetworkClient.ConnectHost();
            RegisterClientMessages();
            NetworkServer.SpawnObjects();
            OnStartHost();
            OnStartClient();

            if (autoCreatePlayer && playerPrefab != null)
                OnServerAddPlayer(NetworkServer.localConnection);
        }

        public void StopHost()
        {
            if (mode == NetworkManagerMode.Offline) return;
            OnStopHost();
            OnStopClient();
            OnStopServer();
            NetworkServer.Shutdown();
            NetworkClient.Shutdown();
            mode = NetworkManagerMode.Offline;
        }

        /// <summary>The client's side of start-up: registers the prefabs it can spawn.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void RegisterClientMessages()
        {
            if (playerPrefab != null) NetworkClient.RegisterPrefab(playerPrefab);
            foreach (GameObject prefab in spawnPrefabs)
                if (prefab != null) NetworkClient.RegisterPrefab(prefab);
        }

        /// <summary>Makes the connection's player from playerPrefab.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null) return;
            GameObject player = Instantiate(playerPrefab);
            player.name = playerPrefab.name + " [connId=" + conn.connectionId + "]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
    }
}
