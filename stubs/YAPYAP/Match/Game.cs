// Stand-in for the game (see README.md): the match side: the network manager and its spawnable
// prefabs, the game manager (rounds, players, the team's gold), the save, things to interact
// with, loot spawners, the dungeon's rooms and the grimoire.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>The game's network manager: knows every spawnable prefab by asset id.</summary>
    public class YapNetworkManager : NetworkManager
    {
        public static YapNetworkManager Instance;

        public Dictionary<uint, NetworkIdentity> _prefabByAssetId = new Dictionary<uint, NetworkIdentity>();
        public bool initialised;

        public override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (Instance == this) Instance = null;
        }

        /// <summary>Maps every spawnable prefab by its asset id (run once the manager starts).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialise()
        {
            _prefabByAssetId.Clear();
            foreach (GameObject prefab in spawnPrefabs)
            {
                if (prefab == null) continue;
                NetworkIdentity id = prefab.GetComponent<NetworkIdentity>();
                if (id != null) _prefabByAssetId[id.assetId] = id;
            }
            initialised = true;
            Report.Say("round", "network manager initialised with " + spawnPrefabs.Count + " spawnable prefabs");
        }
    }

    /// <summary>A key-value save, kept in a file once one is opened (a line per key: key=value).</summary>
    public class SaveManager : MonoBehaviour
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private string file;

        private void Awake() => Service.Register(this);

        /// <summary>Reads the save file, if there is one, and keeps writing to it.</summary>
        public void Open(string path)
        {
            file = path;
            if (!System.IO.File.Exists(path)) return;
            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            Report.Say("save", "loaded " + values.Count + " saved values");
        }

        private void Write()
        {
            if (file == null) return;
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in values) lines.Add(kv.Key + "=" + kv.Value);
            System.IO.File.WriteAllLines(file, lines);
        }

        public bool TryGetString(string key, out string value) => values.TryGetValue(key, out value);
        public void SetString(string key, string value) { values[key] = value ?? ""; Write(); }

        public bool TryGetInt(string key, out int value)
        {
            value = 0;
            return values.TryGetValue(key, out string s) && int.TryParse(s, out value);
        }

        public void SetInt(string key, int value) { values[key] = value.ToString(); Write(); }
    }

    /// <summary>The match: players, rounds and the team's gold.</summary>
    public class GameManager : NetworkBehaviour
    {
        public static GameManager Instance;

        public int TotalRoundsPlayed;
        public bool RoundPlaying;
        public int TeamGold = 500;
        public Dictionary<string, Pawn> playersByPlayerId = new Dictionary<string, Pawn>();

        private void Awake() => Instance = this;

        private void OnDestroy() { if (Instance == this) Instance = null; }

        public bool RoundActive => RoundPlaying;

        public void AddPlayer(Pawn pawn)
        {
            if (pawn != null) playersByPlayerId[pawn.PlayerId] = pawn;
        }

        /// <summary>The spawnable prefab with this asset id.</summary>
        public bool TryGetNetworkPrefabFromAssetId(uint assetId, out NetworkIdentity prefab)
        {
            prefab = null;
            YapNetworkManager mgr = YapNetworkManager.Instance;
            if (mgr == null) return false;
            if (!mgr._prefabByAssetId.TryGetValue(assetId, out prefab))
                foreach (GameObject go in mgr.spawnPrefabs)
                {
                    NetworkIdentity id = go != null ? go.GetComponent<NetworkIdentity>() : null;
                    if (id != null && id.assetId == assetId) { prefab = id; break; }
                }
            return prefab != null;
        }

        /// <summary>A push scaled for the body's mass, so light things don't fly off and heavy ones still move.</summary>
        public static float GetMassClampedForce(float force, float mass) => force * Mathf.Clamp(mass, 0.5f, 5f);

        public static GameObject SpawnNetworkPrefab(NetworkIdentity prefab, Vector3 position, Quaternion rotation, bool spawn)
        {
            return SpawnNetworkPrefab(prefab, position, rotation, prefab != null ? prefab.transform.localScale : Vector3.one, spawn);
        }

        public static GameObject SpawnNetworkPrefab(NetworkIdentity prefab, Vector3 position, Quaternion rotation, Vector3 scale, bool spawn)
        {
            if (prefab == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(prefab.gameObject, position, rotation);
            go.transform.localScale = scale;
            go.SetActive(true);
            if (spawn && NetworkServer.active && go.GetComponent<NetworkIdentity>() != null) NetworkServer.Spawn(go);
            return go;
        }

        /// <summary>A noise or sight that draws monsters within the radius.</summary>
        public void CreateInterestEvent(Vector3 position, float radius, InterestEventType type, uint sourceNetId, float strength)
        {
            NetworkServer.spawned.TryGetValue(sourceNetId, out NetworkIdentity source);
            foreach (NpcBehaviour npc in UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
                if (npc != null && !npc.IsKilled && Vector3.Distance(npc.transform.position, position) <= radius)
                    npc.OnAggro(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnStartServer()
        {
            Report.Say("round", "game started on the server");
        }

        /// <summary>Starts a round (server side) and tells every client.</summary>
        public void StartRound()
        {
            RoundPlaying = true;
            RpcOnRoundStarted();
        }

        /// <summary>
        /// In this stub the Rpc method just runs its body on whichever side calls it, unlike
        /// Mirror, where a ClientRpc called on the server is sent over the network and runs on the
        /// clients.
        /// </summary>
        [ClientRpc]
        public void RpcOnRoundStarted() => UserCode_RpcOnRoundStarted();

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_RpcOnRoundStarted()
        {
            Report.Say("round", "round " + (TotalRoundsPlayed + 1) + " started");
        }

        /// <summary>Ends the round (server side).</summary>
        public void EndRound()
        {
            if (!RoundPlaying) return;
            RoundPlaying = false;
            TotalRoundsPlayed++;
            OnRoundEndClosed();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRoundEndClosed()
        {
            Report.Say("round", "round " + TotalRoundsPlayed + " ended");
        }

        /// <summary>Kills every player (the round is lost).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillAllPlayers()
        {
            Report.Say("round", "every player is killed");
            foreach (Pawn p in new List<Pawn>(Pawn.All))
                if (p != null && p.Hurtbox != null && !p.IsDead) p.Hurtbox.SvDoKill();
        }
    }

    /// <summary>Something a player can use by looking at it and pressing the key.</summary>
    public class Interactable : NetworkBehaviour
    {
        public string interactStr = "Interact";
        public bool isInteractable = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Awake() { }

        /// <summary>A player interacts (server side).</summary>
        public void Interact(Pawn who)
        {
            if (!isInteractable) { Report.Say("interact", name + " can't be used now"); return; }
            SvOnInteract(who != null ? who.netIdentity : null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SvOnInteract(NetworkIdentity identity)
        {
            Report.Say("interact", (identity != null ? identity.name : "someone") + " used " + name);
        }
    }

    /// <summary>Gives the player a new copy of a prefab (a wand off the tree); then waits for the next round.</summary>
    public class InteractableSpawnItem : Interactable
    {
        public NetworkIdentity networkPrefab;
        public bool spawnerActive = true;
        public GameObject activeHolderObj;
        public Outline Outline;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SvOnInteract(NetworkIdentity identity)
        {
            Pawn pawn = identity != null ? identity.GetComponent<Pawn>() : null;
            if (!spawnerActive || networkPrefab == null)
            {
                Report.Say("interact", name + " has nothing to give now");
                return;
            }
            GameObject go = UnityEngine.Object.Instantiate(networkPrefab.gameObject, transform.position, transform.rotation);
            go.name = networkPrefab.gameObject.name;
            go.SetActive(true);
            NetworkServer.Spawn(go);
            spawnerActive = false;
            if (activeHolderObj != null) activeHolderObj.SetActive(false);
            NetworkPuppetProp prop = go.GetComponent<NetworkPuppetProp>();
            Report.Say("interact", (pawn != null ? pawn.PlayerName : "someone") + " took " + (prop != null ? prop.DisplayName : go.name) + " from " + name);
            if (pawn != null && pawn.Inventory != null && prop != null) pawn.Inventory.ServerTryAddItem(prop);
        }

        /// <summary>Grows back (a new round).</summary>
        public void Regrow()
        {
            spawnerActive = true;
            if (activeHolderObj != null) activeHolderObj.SetActive(true);
        }
    }

    /// <summary>A list of things a loot spot may spawn.</summary>
    public class SpawnTable : ScriptableObject
    {
        public RandomEntitySpawner.SpawnEntity[] Entities = new RandomEntitySpawner.SpawnEntity[0];
    }

    /// <summary>A loot spot: spawns one thing from its table at random when the round starts.</summary>
    public class RandomEntitySpawner : NetworkBehaviour
    {
        [Serializable]
        public class SpawnEntity
        {
            public GameObject prefab;
            public float chance = 1f;
            public Vector3 posOffset;
            public Vector3 rotOffset;
        }

        public SpawnTable spawnTable;
        public SpawnEntity[] spawnEntities = new SpawnEntity[0];
        public System.Random random = new System.Random(99);
        public GameObject lastSpawned;

        /// <summary>Draws one entry by chance (each entry's chance is its weight) and spawns it.</summary>
        public GameObject Spawn()
        {
            SpawnEntity[] list = spawnTable != null ? spawnTable.Entities : spawnEntities;
            if (list == null || list.Length == 0) return null;
            float total = 0f;
            foreach (SpawnEntity e in list) if (e != null && e.prefab != null) total += Mathf.Max(0f, e.chance);
            if (total <= 0f) return null;
            double roll = random.NextDouble() * total;
            foreach (SpawnEntity e in list)
            {
                if (e == null || e.prefab == null) continue;
                roll -= Mathf.Max(0f, e.chance);
                if (roll < 0) return SpawnObject(e);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GameObject SpawnObject(SpawnEntity spawnEntity)
        {
            if (spawnEntity == null || spawnEntity.prefab == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(spawnEntity.prefab, transform.position + spawnEntity.posOffset,
                transform.rotation * Quaternion.Euler(spawnEntity.rotOffset));
            go.name = spawnEntity.prefab.name;
            go.SetActive(true);
            if (NetworkServer.active && go.GetComponent<NetworkIdentity>() != null) NetworkServer.Spawn(go);
            lastSpawned = go;
            NetworkPuppetProp prop = go.GetComponent<NetworkPuppetProp>();
            Report.Say("loot", (prop != null ? prop.DisplayName : go.name) + " turns up at " + name);
            return go;
        }
    }
}

namespace DungeonGeneration
{
    /// <summary>A room of the dungeon: its name and space.</summary>
    public class RoomData : MonoBehaviour
    {
        public string roomType = "";
        public Bounds bounds;
    }

    public class GraphNode
    {
        public RoomData data;
        public List<GraphNode> neighbours = new List<GraphNode>();
    }

    /// <summary>The generated dungeon: its rooms as a graph.</summary>
    public class DungeonGenerator : MonoBehaviour
    {
        public List<GraphNode> DungeonGraph = new List<GraphNode>();

        public RoomData AddRoom(string roomType, Vector3 center, Vector3 size)
        {
            var go = new GameObject(roomType);
            go.transform.position = center;
            RoomData room = go.AddComponent<RoomData>();
            room.roomType = roomType;
            room.bounds = new Bounds(center, size);
            var node = new GraphNode { data = room };
            if (DungeonGraph.Count > 0)
            {
                node.neighbours.Add(DungeonGraph[DungeonGraph.Count - 1]);
                DungeonGraph[DungeonGraph.Count - 1].neighbours.Add(node);
            }
            DungeonGraph.Add(node);
            return room;
        }

        public RoomData GetRoomAtPosition(Vector3 position)
        {
            foreach (GraphNode n in DungeonGraph)
                if (n != null && n.data != null && n.data.bounds.Contains(position)) return n.data;
            return null;
        }

        public List<RoomData> FindRoomsOfType(string roomType)
        {
            var rooms = new List<RoomData>();
            foreach (GraphNode n in DungeonGraph)
                if (n != null && n.data != null && (n.data.roomType == roomType || n.data.name == roomType)) rooms.Add(n.data);
            return rooms;
        }
    }
}
