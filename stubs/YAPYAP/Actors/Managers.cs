// Stand-in for the game (see README.md): the game's services and managers the plug-in reaches
// for: the service registry, effects, sound, camera, input, layers, dungeon guidance.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using StandIn;

namespace YAPYAP
{
    /// <summary>
    /// The game's service registry. Get finds a registered service, or else a live object of that
    /// type in the world.
    /// </summary>
    public static class Service
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void Register<T>(T service) where T : class => services[typeof(T)] = service;

        public static void Unregister<T>() where T : class => services.Remove(typeof(T));

        public static bool Get<T>(out T service) where T : class
        {
            if (services.TryGetValue(typeof(T), out object found) && found != null
                && !(found is UnityEngine.Object o && o == null))
            {
                service = (T)found;
                return true;
            }
            service = null;
            if (typeof(UnityEngine.Object).IsAssignableFrom(typeof(T)))
                service = UnityEngine.Object.FindFirstObjectByType(typeof(T)) as T;
            return service != null;
        }
    }

    /// <summary>Spawns visual effects.</summary>
    public class VfxManager : MonoBehaviour
    {
        private static VfxManager instance;

        public static VfxManager Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("VfxManager").AddComponent<VfxManager>();
                return instance;
            }
        }

        /// <summary>Copies the effect prefab at a spot (under a parent if given) and removes it after a while.</summary>
        public GameObject SpawnVfx(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, float lifetime)
        {
            if (prefab == null) return null;
            GameObject fx = Instantiate(prefab, position, rotation);
            if (parent != null) fx.transform.SetParent(parent, true);
            if (lifetime > 0f) Destroy(fx, lifetime);
            Report.Say("vfx", prefab.name + " at " + position);
            return fx;
        }
    }

    /// <summary>Plays FMOD events (reported, not heard).</summary>
    public class AudioManager : MonoBehaviour
    {
        private void Awake() => Service.Register(this);

        public void PlayEvent(FMODUnity.EventReference ev, Vector3 position, float volume, bool is3D, Transform follow, bool networked)
        {
            if (ev.IsNull) return;
            Report.Say("sound", ev + " at " + position + " volume " + volume.ToString("0.##"));
        }

        public FMOD.Studio.EventInstance PlayLoopingEvent(FMODUnity.EventReference ev, Transform at, float volume, bool is3D, Transform follow, bool networked)
            => PlayLoopingEvent(ev, at != null ? at.position : Vector3.zero, volume, is3D, follow != null ? follow : at, networked);

        public FMOD.Studio.EventInstance PlayLoopingEvent(FMODUnity.EventReference ev, Vector3 position, float volume, bool is3D, Transform follow, bool networked)
        {
            if (ev.IsNull) return default;
            Report.Say("sound", ev + " looping at " + position);
            return FMODUnity.RuntimeManager.CreateInstance(ev);
        }
    }

    /// <summary>The scene camera rig: what it follows and its post-process volume.</summary>
    /// <summary>The camera shake: trauma 0..1, raised by hits.</summary>
    public class ScreenShake
    {
        public float trauma;

        public void AddShakeTrauma(float amount)
        {
            trauma = Mathf.Clamp01(trauma + amount);
            StandIn.Report.Say("shake", "screen shake trauma " + trauma.ToString("0.##"));
        }
    }

    public class CameraManager : MonoBehaviour
    {
        private static CameraManager instance;

        public static CameraManager Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("CameraManager").AddComponent<CameraManager>();
                return instance;
            }
        }

        public UnityEngine.Rendering.Volume postProcessVolume;
        /// <summary>The camera the rig moves.</summary>
        public Camera cinemachineCam;
        public Transform FollowTarget { get; private set; }

        public void SetFollowTarget(Transform target) => FollowTarget = target;

        /// <summary>The camera's shake: trauma rises with hits and is read as the shake's strength.</summary>
        public ScreenShake screenShake = new ScreenShake();

        /// <summary>Turns the camera to look along a direction.</summary>
        public void ForceLookAtDirection(Vector3 direction)
        {
            if (cinemachineCam != null && direction.sqrMagnitude > 0f)
                cinemachineCam.transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
        }
    }

    /// <summary>What an input action is for.</summary>
    public enum InputTarget
    {
        Move, Jump, Crouch, Sprint, Interact, Fire, Slot1, UpdateSlot1,
        MOVE, PLAYER_JUMP
    }

    /// <summary>The game's input actions, one per target.</summary>
    public class InputManager : MonoBehaviour
    {
        private static InputManager instance;
        private readonly Dictionary<InputTarget, InputAction> actions = new Dictionary<InputTarget, InputAction>();
        private InputActionMap map;

        // The keys the game binds its actions to (targets without a key get an unbound action).
        private static readonly Dictionary<InputTarget, string> Keys = new Dictionary<InputTarget, string>
        {
            { InputTarget.Slot1, "<Keyboard>/1" }, { InputTarget.Jump, "<Keyboard>/space" },
            { InputTarget.PLAYER_JUMP, "<Keyboard>/space" }, { InputTarget.Interact, "<Keyboard>/e" },
            { InputTarget.Sprint, "<Keyboard>/leftShift" }, { InputTarget.Crouch, "<Keyboard>/leftCtrl" },
        };

        public static InputManager Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("InputManager").AddComponent<InputManager>();
                return instance;
            }
        }

        public InputAction GetActionByInputTarget(InputTarget target)
        {
            if (!actions.TryGetValue(target, out InputAction action))
            {
                if (map == null) map = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("Player");
                Keys.TryGetValue(target, out string key);
                actions[target] = action = map.AddAction(target.ToString(), InputActionType.Button, key);
                action.Enable();
            }
            return action;
        }
    }

    /// <summary>The physics layers the game uses.</summary>
    public static class TagLayerManager
    {
        public static int RagdollLayer = 11;
    }

    /// <summary>Kinds of noise monsters may hear.</summary>
    public enum InterestEventType { Sound, Sight, Touch }

    /// <summary>How the caster's arms move when a spell is cast.</summary>
    public enum CastingAnimationType { Default, None, NotCasting, NoCasting, Small, Throw, SitDown, RightHand, normalCategory }

    /// <summary>How the caster's arms move while a spell keeps going.</summary>
    public enum CastingLoopAnimationType { Default, None, NoAnimation }

    /// <summary>The dungeon round: the map and guidance toward rooms.</summary>
    public class DungeonGameplay : MonoBehaviour
    {
        public static DungeonGameplay Instance;

        public DungeonGeneration.DungeonGenerator generator;

        /// <summary>A kind of room to guide toward: a name and a test.</summary>
        public class RoomGuidance
        {
            public string roomName;
            public Func<DungeonGeneration.RoomData, bool> predicate;

            public RoomGuidance(string roomName, Func<DungeonGeneration.RoomData, bool> predicate)
            {
                this.roomName = roomName;
                this.predicate = predicate;
            }
        }

        private void Awake() => Instance = this;

        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>
        /// A path from 'from' to the nearest room that one of the goals accepts (by room type and
        /// test), walking the dungeon graph room to room, with a point every 'spacing' metres.
        /// Without a matching room it heads for the nearest extraction circle in a straight line.
        /// </summary>
        public bool TryGetGuidancePath(Transform from, RoomGuidance[] goals, out Vector3[] path, float spacing)
        {
            path = null;
            if (from == null || goals == null || goals.Length == 0) return false;
            var corners = new List<Vector3> { from.position };
            List<Vector3> route = generator != null ? RoomRoute(from.position, goals) : null;
            if (route != null) corners.AddRange(route);
            else
            {
                TeleportExtractionCircle best = null;
                float bestDist = float.MaxValue;
                foreach (var c in UnityEngine.Object.FindObjectsByType<TeleportExtractionCircle>(FindObjectsSortMode.None))
                {
                    float d = (c.transform.position - from.position).sqrMagnitude;
                    if (d < bestDist) { bestDist = d; best = c; }
                }
                if (best == null) return false;
                corners.Add(best.transform.position);
            }
            path = Resample(corners, Mathf.Max(0.1f, spacing));
            return path.Length > 1;
        }

        private static bool Accepts(RoomGuidance[] goals, DungeonGeneration.RoomData room)
        {
            foreach (RoomGuidance g in goals)
            {
                if (g == null || room == null) continue;
                bool named = string.IsNullOrEmpty(g.roomName) || room.roomType == g.roomName || room.name == g.roomName;
                if (named && (g.predicate == null || g.predicate(room))) return true;
            }
            return false;
        }

        /// <summary>Room centres from the room holding 'start' to the nearest accepted room (breadth-first).</summary>
        private List<Vector3> RoomRoute(Vector3 start, RoomGuidance[] goals)
        {
            var graph = generator.DungeonGraph;
            DungeonGeneration.GraphNode first = null;
            float nearest = float.MaxValue;
            foreach (var n in graph)
            {
                if (n == null || n.data == null) continue;
                if (n.data.bounds.Contains(start)) { first = n; break; }
                float d = (n.data.bounds.center - start).sqrMagnitude;
                if (d < nearest) { nearest = d; first = n; }
            }
            if (first == null) return null;
            var cameFrom = new Dictionary<DungeonGeneration.GraphNode, DungeonGeneration.GraphNode> { { first, null } };
            var queue = new Queue<DungeonGeneration.GraphNode>();
            queue.Enqueue(first);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                if (Accepts(goals, node.data))
                {
                    var route = new List<Vector3>();
                    for (var at = node; at != null; at = cameFrom[at]) route.Add(at.data.bounds.center);
                    route.Reverse();
                    return route;
                }
                foreach (var next in node.neighbours)
                    if (next != null && next.data != null && !cameFrom.ContainsKey(next)) { cameFrom[next] = node; queue.Enqueue(next); }
            }
            return null;
        }

        private static Vector3[] Resample(List<Vector3> corners, float spacing)
        {
            var points = new List<Vector3> { corners[0] };
            for (int i = 1; i < corners.Count; i++)
            {
                Vector3 a = corners[i - 1], b = corners[i];
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / spacing));
                for (int k = 1; k <= steps; k++) points.Add(Vector3.Lerp(a, b, (float)k / steps));
            }
            return points.ToArray();
        }
    }

    /// <summary>The circle that carries the team out of the dungeon.</summary>
    public class TeleportExtractionCircle : MonoBehaviour { }

    /// <summary>A teleport circle at a dead end.</summary>
    public class TeleportDeadEndCircle : MonoBehaviour { }

    /// <summary>Brews potions in the cauldron.</summary>
    public class CauldronPotionManager : MonoBehaviour { }
}
