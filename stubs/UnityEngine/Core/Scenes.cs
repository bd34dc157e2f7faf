// Stand-in for the Unity engine (see README.md): scenes (the one game scene plus the DontDestroyOnLoad scene) and Resources.
using System;
using System.Collections.Generic;


namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        public string path => "Assets/Scenes/" + name + ".unity";
        public int buildIndex => m_Handle == SceneManager.DontDestroyHandle ? -1 : m_Handle - 1;
        public bool isLoaded => m_Handle != 0;
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (var go in CoreWorld.LiveGameObjects())
                if (go.m_Transform.m_Parent == null && go.m_Scene.m_Handle == m_Handle) rootGameObjects.Add(go);
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string> { [1] = "Game", [DontDestroyHandle] = "DontDestroyOnLoad" };
        static int s_Active = 1;


        internal static string NameOf(int handle) => s_Names.TryGetValue(handle, out var n) ? n : "";
        internal static Scene DontDestroyOnLoadScene => new Scene(DontDestroyHandle);

        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => s_Names.Count - 1;

        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene) { if (!scene.IsValid()) return false; s_Active = scene.m_Handle; return true; }
        /// <summary>
        /// The index is ignored and the active scene always comes back. Unity returns the scene at
        /// that index among the loaded scenes and throws an ArgumentException for an index out of
        /// range.
        /// </summary>
        public static Scene GetSceneAt(int index) => new Scene(s_Active);

        public static Scene GetSceneByName(string name)
        {
            foreach (var kv in s_Names) if (kv.Value == name) return new Scene(kv.Key);
            return default;
        }

        public static Scene GetSceneByBuildIndex(int index) => s_Names.ContainsKey(index + 1) && index >= 0 ? new Scene(index + 1) : default;

    }
}

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>Objects that callers registered as loadable assets, by path (the stand-ins put their assets here).</summary>
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        internal static void Register(string path, Object asset) => s_Assets[path] = asset;

        public static Object Load(string path) => s_Assets.TryGetValue(path, out var o) && Object.IsAlive(o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null; }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var kv in s_Assets) if (kv.Key.StartsWith(path, StringComparison.Ordinal) && kv.Value is T t && Object.IsAlive(t)) list.Add(t);
            return list.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => CoreWorld.FindAll<T>(true, false);
        public static Object[] FindObjectsOfTypeAll(Type type) => CoreWorld.FindAll(type, true, false).ToArray();

        /// <summary>
        /// This does nothing in this stub, while Unity unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
        public float progress => 1f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// This event is never raised here, so handlers added to it never run; Unity calls them
        /// when the operation completes.
        /// </summary>
        public event Action<AsyncOperation> completed;
    }
}
