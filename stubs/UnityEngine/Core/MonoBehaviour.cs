// Stand-in for the Unity engine (see README.md): MonoBehaviour (script components: coroutines, Invoke timers), ScriptableObject and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public bool useGUILayout { get; set; } = true;
        public bool didAwake => m_Awoken;
        public bool didStart => m_Started;

        public static void print(object message) => Debug.Log(message);

        // ---------------------------------------------------------------- coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = CoreWorld.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, value == null ? null : new[] { value }) as IEnumerator;
            if (routine == null) return null;
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) CoroutineRunner.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) CoroutineRunner.StopEnumerator(this, routine); }
        public void StopCoroutine(string methodName) => CoroutineRunner.StopNamed(this, methodName);
        public void StopAllCoroutines() => CoroutineRunner.StopAll(this);

        // ---------------------------------------------------------------- Invoke

        public void Invoke(string methodName, float time) => InvokeTimers.Add(this, methodName, time, -1f);
        /// <summary>
        /// A repeatRate of exactly zero becomes a one-shot call in InvokeTimers.Add, as in Unity.
        /// Unity also throws a UnityException for any other repeatRate at or below 0.00001. This
        /// stub has no such check, and a negative rate silently gives a single call.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => InvokeTimers.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => InvokeTimers.Cancel(this, null);
        public void CancelInvoke(string methodName) => InvokeTimers.Cancel(this, methodName);
        public bool IsInvoking() => InvokeTimers.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => InvokeTimers.IsInvoking(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(string className)
        {
            Type t = CoreWorld.FindTypeByName(className);
            if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) return null;
            return CreateInstance(t);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            CoreWorld.RegisterScriptable(so);
            CoreWorld.SendMessage(so, "Awake");
            CoreWorld.SendMessage(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    // ---------------------------------------------------------------- yield instructions

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal bool m_Done;
        internal object m_Waiting;       // the current yield value
        internal float m_ResumeTime;     // for WaitForSeconds
        internal int m_ResumeFrame;      // a null yield resumes on a later frame
        internal Coroutine() { }
    }

    /// <summary>Runs the coroutines of every MonoBehaviour; driven by the frame loop.</summary>
    internal static class CoroutineRunner
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();

        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            All.Add(c);
            Step(c);
            return c;
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            All.Remove(c);
        }

        /// <summary>Runs the coroutine until its next yield.</summary>
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done) return; // stopped from inside
                if (!more) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                c.m_Waiting = y;
                switch (y)
                {
                    case null:
                        c.m_ResumeFrame = Time.frameCount + 1;
                        return;
                    case WaitForSeconds w:
                        c.m_ResumeTime = Time.time + w.m_Seconds;
                        c.m_ResumeFrame = Time.frameCount + 1;
                        return;
                    case Coroutine _:
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                        return;
                    case IEnumerator nested:
                        // CustomYieldInstruction and nested routines run as part of this coroutine.
                        if (nested is CustomYieldInstruction cy)
                        {
                            bool wait;
                            try { wait = cy.keepWaiting; }
                            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                            if (!wait) continue;
                            return;
                        }
                        c.m_Stack.Push(nested);
                        c.m_Waiting = null;
                        continue;
                    default:
                        c.m_ResumeFrame = Time.frameCount + 1;
                        return;
                }
            }
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            object y = c.m_Waiting;
            switch (y)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                default:
                    if (phase != Phase.Update) return false;
                    switch (y)
                    {
                        case null: return Time.frameCount >= c.m_ResumeFrame;
                        case WaitForSeconds _: return Time.time >= c.m_ResumeTime - 1e-5f && Time.frameCount >= c.m_ResumeFrame;
                        case Coroutine other: return other.m_Done;
                        case CustomYieldInstruction cy:
                            try { return !cy.keepWaiting; }
                            catch (Exception e) { Debug.LogException(e); return true; }
                        default: return Time.frameCount >= c.m_ResumeFrame;
                    }
            }
        }

        internal static void Tick(Phase phase)
        {
            if (All.Count == 0) return;
            var snapshot = All.ToArray();
            foreach (var c in snapshot)
            {
                if (c.m_Done) continue;
                var owner = c.m_Owner;
                if (!Object.IsAlive(owner) || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, phase)) Step(c);
            }
        }

        internal static void Stop(Coroutine c) { if (!c.m_Done) Finish(c); }

        internal static void StopEnumerator(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in All.ToArray())
                if (c.m_Owner == (object)owner && ReferenceEquals(c.m_Routine, routine)) Finish(c);
        }

        internal static void StopNamed(MonoBehaviour owner, string name)
        {
            foreach (var c in All.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && c.m_MethodName == name) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in All.ToArray())
                if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }

        internal static void StopAllOn(GameObject go)
        {
            foreach (var c in All.ToArray())
                if (c.m_Owner != null && ReferenceEquals(c.m_Owner.m_GameObject, go)) Finish(c);
        }

        internal static void Clear()
        {
            foreach (var c in All) { c.m_Done = true; c.m_Stack.Clear(); }
            All.Clear();
        }
    }

    /// <summary>The pending Invoke / InvokeRepeating calls.</summary>
    internal static class InvokeTimers
    {
        sealed class Timer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<Timer> s_Timers = new List<Timer>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (repeat == 0f) repeat = -1f;
            s_Timers.Add(new Timer { Owner = owner, Method = method, Due = Time.time + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var t in s_Timers)
                if (ReferenceEquals(t.Owner, owner) && (method == null || t.Method == method)) t.Cancelled = true;
            s_Timers.RemoveAll(t => t.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (var t in s_Timers)
                if (!t.Cancelled && ReferenceEquals(t.Owner, owner) && (method == null || t.Method == method)) return true;
            return false;
        }

        internal static void Tick()
        {
            if (s_Timers.Count == 0) return;
            foreach (var t in s_Timers.ToArray())
            {
                if (t.Cancelled) continue;
                if (!Object.IsAlive(t.Owner)) { t.Cancelled = true; continue; }
                if (Time.time < t.Due) continue;
                if (t.Repeat > 0f) t.Due += t.Repeat; else t.Cancelled = true;
                if (!t.Owner.m_GameObject.activeInHierarchy && t.Repeat > 0f) continue;
                MethodInfo m = CoreWorld.FindMethod(t.Owner.GetType(), t.Method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + t.Owner.GetType().Name + "." + t.Method + " couldn't be called."); continue; }
                CoreWorld.Call(t.Owner, m, null);
            }
            s_Timers.RemoveAll(t => t.Cancelled);
        }

        internal static void Clear() => s_Timers.Clear();
    }
}
