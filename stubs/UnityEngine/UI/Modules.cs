// Stand-in for the Unity engine's smaller modules (see README.md): events (UnityEvent), the profiler,
// test tools and the camera rig package. Only what the plug-in's namespaces and callers need.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A list of listeners called in the order they were added.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { if (call != null) m_Listeners.Add(call); }
        public void RemoveListener(UnityAction call) => m_Listeners.Remove(call);
        public void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke()
        {
            foreach (var call in m_Listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { if (call != null) m_Listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => m_Listeners.Remove(call);
        public void RemoveAllListeners() => m_Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var call in m_Listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Named samples for the profiler; there is no profiler here, so they do nothing.</summary>
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.TestTools
{
    /// <summary>Marks code left out of coverage reports.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class ExcludeFromCoverageAttribute : Attribute
    {
    }
}

namespace Unity.Cinemachine
{
    /// <summary>The camera rig's link to a Unity camera; the stand-in camera moves on its own.</summary>
    public class CinemachineBrain : UnityEngine.MonoBehaviour
    {
    }
}
