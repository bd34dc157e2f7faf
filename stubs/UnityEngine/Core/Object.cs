// Stand-in for the Unity engine (see README.md): Object, the base of every engine object, with Instantiate, Destroy and the Find family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Mirrors UnityEngine.Object. Each instance takes the next value of a static counter as its
    /// instance ID, which is also its hash code. A destroyed flag makes a live reference compare
    /// equal to null and convert to false. Instantiate, Destroy, DontDestroyOnLoad and the Find
    /// overloads all forward to CoreWorld, turning each overload's defaults and the
    /// FindObjectsInactive and FindObjectsSortMode values into CoreWorld's boolean flags.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int s_NextInstanceID;

        int m_InstanceID;
        string m_Name = "";
        internal bool m_Destroyed;

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
        }

        public string name
        {
            get => GetNameInternal();
            set => SetNameInternal(value);
        }

        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string value) { m_Name = value ?? ""; }

        public int GetInstanceID() => m_InstanceID;
        internal void NewInstanceID() { m_InstanceID = ++s_NextInstanceID; }
        internal object CloneMembers() => MemberwiseClone();

        /// <summary>True while the object has not been destroyed.</summary>
        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null && (object)y == null) return true;
            if ((object)y == null) return !IsAlive(x);
            if ((object)x == null) return !IsAlive(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other == null) return !IsAlive(this);
            if (!(other is Object o)) return false;
            return this == o;
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---------------------------------------------------------------- Instantiate

        public static Object Instantiate(Object original) => CoreWorld.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => CoreWorld.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CoreWorld.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CoreWorld.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CoreWorld.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)CoreWorld.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CoreWorld.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CoreWorld.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)CoreWorld.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)CoreWorld.Instantiate(original, parent, true, position, rotation);

        // ---------------------------------------------------------------- Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => CoreWorld.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => CoreWorld.DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored, so both DestroyImmediate overloads take the same path,
        /// whereas Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => CoreWorld.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => CoreWorld.DontDestroyOnLoad(target);

        // ---------------------------------------------------------------- Find

        public static T[] FindObjectsOfType<T>() where T : Object => CoreWorld.FindAll<T>(false, false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => CoreWorld.FindAll<T>(includeInactive, false);
        public static Object[] FindObjectsOfType(Type type) => CoreWorld.FindAll(type, false, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => CoreWorld.FindAll(type, includeInactive, false).ToArray();
        public static T FindObjectOfType<T>() where T : Object => CoreWorld.FindFirst<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => CoreWorld.FindFirst<T>(includeInactive);
        public static Object FindObjectOfType(Type type) { var l = CoreWorld.FindAll(type, false, false); return l.Count > 0 ? l[0] : null; }
        public static Object FindObjectOfType(Type type, bool includeInactive) { var l = CoreWorld.FindAll(type, includeInactive, false); return l.Count > 0 ? l[0] : null; }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => CoreWorld.FindAll<T>(false, sortMode == FindObjectsSortMode.InstanceID);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => CoreWorld.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode)
            => CoreWorld.FindAll(type, false, sortMode == FindObjectsSortMode.InstanceID).ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            => CoreWorld.FindAll(type, findObjectsInactive == FindObjectsInactive.Include, sortMode == FindObjectsSortMode.InstanceID).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => CoreWorld.FindFirst<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => CoreWorld.FindFirst<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) { var l = CoreWorld.FindAll(type, false, true); return l.Count > 0 ? l[0] : null; }
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive) { var l = CoreWorld.FindAll(type, findObjectsInactive == FindObjectsInactive.Include, true); return l.Count > 0 ? l[0] : null; }
        public static T FindAnyObjectByType<T>() where T : Object => CoreWorld.FindFirst<T>(false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => CoreWorld.FindFirst<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object FindAnyObjectByType(Type type) => FindFirstObjectByType(type);
        public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive) => FindFirstObjectByType(type, findObjectsInactive);
    }
}
