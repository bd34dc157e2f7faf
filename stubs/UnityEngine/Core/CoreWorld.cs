// Stand-in for the Unity engine (see README.md): the engine's bookkeeping of live objects: component creation, engine messages,
// activation, destruction, Instantiate's deep copy, the Find family and the frame loop that StandIn.Engine drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class CoreWorld
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_Scriptables = new List<ScriptableObject>();
        /// <summary>Components that declare at least one frame message (Start/Update/LateUpdate/FixedUpdate).</summary>
        static readonly List<Component> s_Updatables = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> s_TimedDestroy = new List<KeyValuePair<float, Object>>();

        internal static IEnumerable<GameObject> LiveGameObjects() => s_GameObjects.ToArray();

        internal static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);
        internal static void RegisterScriptable(ScriptableObject so) => s_Scriptables.Add(so);

        // ---------------------------------------------------------------- messages (found by reflection, any access level)

        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();
        static readonly Dictionary<Type, bool> s_IsUpdatable = new Dictionary<Type, bool>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (s_Messages.TryGetValue((type, name), out var mi)) return mi;
            mi = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(AnyInstance))
                {
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsAbstract && !m.ContainsGenericParameters) { mi = m; break; }
                }
                if (mi != null) break;
            }
            s_Messages[(type, name)] = mi;
            return mi;
        }

        /// <summary>A method by name taking no argument or (paramCount 1) one argument; for Invoke, SendMessage and StartCoroutine(string).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            if (s_Methods.TryGetValue((type, name, paramCount), out var mi)) return mi;
            mi = null;
            for (Type t = type; t != null && t != typeof(object) && mi == null; t = t.BaseType)
                foreach (var m in t.GetMethods(AnyInstance))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.ContainsGenericParameters) { mi = m; break; }
            s_Methods[(type, name, paramCount)] = mi;
            return mi;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        /// <summary>Sends an engine message (no arguments); a Start/OnEnable that is a coroutine is started.</summary>
        internal static void SendMessage(Object target, string message)
        {
            if (!Object.IsAlive(target)) return;
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null) return;
            object r = Call(target, m, null);
            // Here any engine message whose method returns IEnumerator is started as a coroutine,
            // Awake included, while Unity does not run Awake as a coroutine.
            if (r is IEnumerator routine && target is MonoBehaviour mb && Object.IsAlive(mb) && mb.m_GameObject.activeInHierarchy)
                CoroutineRunner.Start(mb, routine, message);
        }

        /// <summary>SendMessage / BroadcastMessage from user code; true if a receiver was found.</summary>
        internal static bool SendUserMessage(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 1);
            object[] args = null;
            if (m != null) args = new[] { value };
            else m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            object r = Call(target, m, args);
            if (r is IEnumerator routine && target.m_GameObject.activeInHierarchy) CoroutineRunner.Start(target, routine, name);
            return true;
        }

        static bool IsUpdatable(Type t)
        {
            if (s_IsUpdatable.TryGetValue(t, out bool u)) return u;
            u = FindMessage(t, "Start") != null || FindMessage(t, "Update") != null || FindMessage(t, "LateUpdate") != null || FindMessage(t, "FixedUpdate") != null;
            s_IsUpdatable[t] = u;
            return u;
        }

        static int ExecutionOrder(Type t)
        {
            if (s_ExecutionOrder.TryGetValue(t, out int o)) return o;
            var a = t.GetCustomAttribute<DefaultExecutionOrder>(true);
            o = a != null ? a.order : 0;
            s_ExecutionOrder[t] = o;
            return o;
        }

        internal static Type FindTypeByName(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types) if (t.Name == name || t.FullName == name) return t;
            }
            return null;
        }

        // ---------------------------------------------------------------- components

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject prev = Component.s_Constructing;
            Component.s_Constructing = go;
            try { return (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Component.s_Constructing = prev; }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);

            if (type.GetCustomAttribute<DisallowMultipleComponent>(true) != null)
                foreach (var existing in go.m_Components)
                    if (existing.GetType() == type)
                    {
                        Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                        return null;
                    }

            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);

            Component c = CreateComponent(go, type);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            Track(c);
            if (go.activeInHierarchy) Activate(c);
            return c;
        }

        static void Track(Component c)
        {
            if (IsUpdatable(c.GetType())) s_Updatables.Add(c);
            if (c is Collider col) Physics.s_Colliders.Add(col);
            if (c is Rigidbody rb) Physics.s_Bodies.Add(rb);
        }

        static void Untrack(Component c)
        {
            if (IsUpdatable(c.GetType())) s_Updatables.Remove(c);
            if (c is Collider col) Physics.s_Colliders.Remove(col);
            if (c is Rigidbody rb) Physics.s_Bodies.Remove(rb);
        }

        /// <summary>A Transform subclass (e.g. RectTransform) takes the place of the plain Transform.</summary>
        static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_Transform;
            if (old != null && type.IsInstanceOfType(old)) return old;
            var t = (Transform)CreateComponent(go, type);
            t.m_GameObject = go;
            if (old != null)
            {
                t.m_LocalPosition = old.m_LocalPosition;
                t.m_LocalRotation = old.m_LocalRotation;
                t.m_LocalScale = old.m_LocalScale;
                t.m_Parent = old.m_Parent;
                if (t.m_Parent != null)
                {
                    int i = t.m_Parent.m_Children.IndexOf(old);
                    if (i >= 0) t.m_Parent.m_Children[i] = t; else t.m_Parent.m_Children.Add(t);
                }
                t.m_Children = old.m_Children;
                foreach (var ch in t.m_Children) ch.m_Parent = t;
                old.m_Children = new List<Transform>();
                old.m_Parent = null;
                old.m_Destroyed = true;
                int idx = go.m_Components.IndexOf(old);
                go.m_Components[idx] = t;
            }
            else go.m_Components.Insert(0, t);
            go.m_Transform = t;
            Track(t);
            if (go.activeInHierarchy) Activate(t);
            return t;
        }

        /// <summary>Awake (first time) and OnEnable for a component whose object is active in the hierarchy.</summary>
        static void Activate(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                SendMessage(c, "Awake");
            }
            if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            if (c is Behaviour b && b.m_Enabled) SendMessage(c, "OnEnable");
        }

        // ---------------------------------------------------------------- activation

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            if (nowActive) ActivateTree(go, true);
            else DeactivateTree(go, true);
        }

        static void ActivateTree(GameObject go, bool isRoot)
        {
            if (go.m_Destroyed || (!isRoot && !go.m_ActiveSelf)) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return; // deactivated again from a message
                Activate(c);
            }
            foreach (var child in go.m_Transform.m_Children.ToArray()) ActivateTree(child.m_GameObject, false);
        }

        static void DeactivateTree(GameObject go, bool isRoot)
        {
            if (go.m_Destroyed || (!isRoot && !go.m_ActiveSelf)) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Enabled && b.m_Awoken && !b.m_Destroyed) SendMessage(b, "OnDisable");
            CoroutineRunner.StopAllOn(go);
            foreach (var child in go.m_Transform.m_Children.ToArray()) DeactivateTree(child.m_GameObject, false);
        }

        // ---------------------------------------------------------------- destruction

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj)) return;
            if (t <= 0f) { if (!s_PendingDestroy.Contains(obj)) s_PendingDestroy.Add(obj); }
            else s_TimedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    bool wasActive = go.activeInHierarchy;
                    if (wasActive) DeactivateTree(go, true);
                    if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                    DestroyTree(go);
                    break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + tr.name + "' instead.");
                    break;
                case Component c:
                    if (c is Behaviour b && b.m_Enabled && b.m_Awoken && c.m_GameObject.activeInHierarchy) SendMessage(b, "OnDisable");
                    if (c.m_Awoken) SendMessage(c, "OnDestroy");
                    if (c is MonoBehaviour mb) CoroutineRunner.StopAll(mb);
                    c.m_GameObject.m_Components.Remove(c);
                    Untrack(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    s_Scriptables.Remove(so);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
                if (c.m_Awoken && !c.m_Destroyed) SendMessage(c, "OnDestroy");
            CoroutineRunner.StopAllOn(go);
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            foreach (var c in go.m_Components)
            {
                Untrack(c);
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
        }

        static void ProcessDestroys()
        {
            if (s_TimedDestroy.Count > 0)
            {
                var due = s_TimedDestroy.Where(p => p.Key <= Time.time + 1e-5f).ToList();
                foreach (var p in due) { s_TimedDestroy.Remove(p); if (!s_PendingDestroy.Contains(p.Value)) s_PendingDestroy.Add(p.Value); }
            }
            while (s_PendingDestroy.Count > 0)
            {
                var batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null) return;
            Transform root = go.m_Transform.root;
            root.m_GameObject.m_Scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int i = 0;
            foreach (var go in s_GameObjects)
            {
                if (go.m_Transform.m_Parent != null) continue;
                if (ReferenceEquals(go.m_Transform, t)) return i;
                i++;
            }
            return 0;
        }

        // ---------------------------------------------------------------- find

        internal static List<Object> FindAll(Type type, bool includeInactive, bool sort)
        {
            var result = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            bool wantComponents = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
            foreach (var go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantGo) result.Add(go);
                if (wantComponents)
                    foreach (var c in go.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
                foreach (var so in s_Scriptables.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) result.Add(so);
            if (sort) result.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return result;
        }

        internal static T[] FindAll<T>(bool includeInactive, bool sort) where T : Object
            => FindAll(typeof(T), includeInactive, sort).Cast<T>().ToArray();

        internal static T FindFirst<T>(bool includeInactive) where T : Object
        {
            var all = FindAll(typeof(T), includeInactive, false);
            return all.Count > 0 ? (T)all[0] : null;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : path.Substring(slash + 1);
                foreach (var go in s_GameObjects.ToArray())
                {
                    if (go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    Transform t = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                    if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (var go in s_GameObjects.ToArray())
                if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        // ---------------------------------------------------------------- Instantiate

        static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields a copy must re-point: every instance field below the engine's own base types.</summary>
        static FieldInfo[] CopyFields(Type type)
        {
            if (s_CopyFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject)) continue;
                foreach (var f in t.GetFields(AnyInstance))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum) list.Add(f);
            }
            fields = list.ToArray();
            s_CopyFields[type] = fields;
            return fields;
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)so.CloneMembers();
                copy.m_Destroyed = false;
                copy.NewInstanceID();
                copy.name = so.name + "(Clone)";
                var map1 = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [so] = copy };
                Remap(copy, map1);
                RegisterScriptable(copy);
                SendMessage(copy, "Awake");
                SendMessage(copy, "OnEnable");
                return copy;
            }

            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot == null)
            {
                var plain = (Object)original.CloneMembers();
                plain.NewInstanceID();
                plain.name = original.name + "(Clone)";
                return plain;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            GameObject root = CloneTree(srcRoot, map, copies);
            root.name = srcRoot.name + "(Clone)";

            Transform srcT = srcRoot.m_Transform, t = root.m_Transform;
            if (parent != null && parent.m_Destroyed) parent = null;
            if (position.HasValue)
            {
                t.m_Parent = parent;
                if (parent != null) parent.m_Children.Add(t);
                t.position = position.Value;
                t.rotation = rotation.Value;
                t.m_LocalScale = srcT.m_LocalScale;
            }
            else if (parent != null && !worldSpace)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                t.m_LocalPosition = srcT.m_LocalPosition;
                t.m_LocalRotation = srcT.m_LocalRotation;
                t.m_LocalScale = srcT.m_LocalScale;
            }
            else
            {
                t.m_LocalPosition = srcT.position;
                t.m_LocalRotation = srcT.rotation;
                t.m_LocalScale = srcT.lossyScale;
                if (parent != null) t.SetParent(parent, true);
            }

            // Every non-primitive instance field of each copy is re-pointed to the matching new
            // object, private and non-serialized fields included, while Unity's Instantiate copies
            // and re-points serialized fields only.
            foreach (var go in copies)
                foreach (var c in go.m_Components) Remap(c, map);

            foreach (var go in copies)
            {
                RegisterGameObject(go);
                foreach (var c in go.m_Components) Track(c);
            }
            if (root.activeInHierarchy) ActivateTree(root, true);

            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> copies)
        {
            var go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Layer = src.m_Layer;
            go.m_Tag = src.m_Tag;
            go.hideFlags = src.hideFlags;
            go.isStatic = src.isStatic;
            map[src] = go;
            copies.Add(go);
            foreach (var c in src.m_Components)
            {
                var copy = (Component)c.CloneMembers();
                copy.NewInstanceID();
                copy.m_Destroyed = false;
                copy.m_GameObject = go;
                copy.m_Awoken = false;
                if (copy is MonoBehaviour mb) mb.m_Started = false;
                if (copy is Transform tr)
                {
                    tr.m_Parent = null;
                    tr.m_Children = new List<Transform>();
                    go.m_Transform = tr;
                }
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map, copies);
                cc.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static void Remap(object copy, Dictionary<Object, Object> map)
        {
            foreach (var f in CopyFields(copy.GetType()))
            {
                object v = f.GetValue(copy);
                if (v == null) continue;
                object nv = RemapValue(v, map);
                if (!ReferenceEquals(nv, v)) f.SetValue(copy, nv);
            }
        }

        static object RemapValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case string _:
                    return v;
                case Array arr:
                    {
                        var na = (Array)arr.Clone();
                        if (!arr.GetType().GetElementType().IsValueType && arr.Rank == 1)
                            for (int i = 0; i < na.Length; i++)
                            {
                                object e = na.GetValue(i);
                                if (e is Object eo && map.TryGetValue(eo, out var me)) na.SetValue(me, i);
                            }
                        return na;
                    }
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out var me) ? me : e);
                        return nl;
                    }
                default:
                    {
                        Type t = v.GetType();
                        if (t.IsGenericType)
                        {
                            Type d = t.GetGenericTypeDefinition();
                            if (d == typeof(Dictionary<,>) || d == typeof(HashSet<>) || d == typeof(Queue<>))
                            {
                                try { return Activator.CreateInstance(t, v); } catch { return v; }
                            }
                        }
                        return v;
                    }
            }
        }

        // ---------------------------------------------------------------- primitives

        internal static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Plane: go.AddComponent<MeshCollider>().m_FallbackBounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f)); break;
                case PrimitiveType.Quad: go.AddComponent<MeshCollider>().m_FallbackBounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); break;
            }
            return go;
        }

        // ---------------------------------------------------------------- frame loop

        static bool IsRunning(Component c) =>
            !c.m_Destroyed && c.m_Awoken && c.m_GameObject != null && c.m_GameObject.activeInHierarchy && (!(c is Behaviour b) || b.m_Enabled);

        static Component[] Snapshot()
        {
            var arr = s_Updatables.ToArray();
            // Stable sort by [DefaultExecutionOrder].
            var keyed = arr.Select((c, i) => (c, i, o: ExecutionOrder(c.GetType()))).ToList();
            keyed.Sort((a, b) => a.o != b.o ? a.o.CompareTo(b.o) : a.i.CompareTo(b.i));
            return keyed.Select(k => k.c).ToArray();
        }

        static void RunStarts(Component[] list)
        {
            foreach (var c in list)
            {
                if (!IsRunning(c)) continue;
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_Started) continue;
                    mb.m_Started = true;
                }
                else continue;
                SendMessage(c, "Start");
            }
        }

        static void Broadcast(Component[] list, string message)
        {
            foreach (var c in list)
            {
                if (!IsRunning(c)) continue;
                if (c is MonoBehaviour mb && !mb.m_Started)
                {
                    mb.m_Started = true;
                    SendMessage(c, "Start");
                    if (!IsRunning(c)) continue;
                }
                MethodInfo m = FindMessage(c.GetType(), message);
                if (m != null) Call(c, m, null);
            }
        }

        static double s_FixedAccumulator;

        internal static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            RunStarts(Snapshot());

            s_FixedAccumulator += Time.deltaTime;
            float fixedDt = Time.fixedDeltaTime;
            int steps = 0;
            while (fixedDt > 0f && s_FixedAccumulator >= fixedDt - 1e-6 && steps < 8)
            {
                s_FixedAccumulator -= fixedDt;
                steps++;
                Time.BeginFixedStep();
                Broadcast(Snapshot(), "FixedUpdate");
                Physics.Step(fixedDt);
                CoroutineRunner.Tick(CoroutineRunner.Phase.FixedUpdate);
                Time.EndFixedStep();
            }
            // At most 8 fixed steps run per frame, and any backlog left after that is dropped.
            // Unity instead limits fixed-step catch-up through Time.maximumDeltaTime rather than a
            // fixed step count.
            if (steps == 8) s_FixedAccumulator = 0;

            Broadcast(Snapshot(), "Update");
            CoroutineRunner.Tick(CoroutineRunner.Phase.Update);
            InvokeTimers.Tick();
            Broadcast(Snapshot(), "LateUpdate");
            CoroutineRunner.Tick(CoroutineRunner.Phase.EndOfFrame);
            ProcessDestroys();
        }

        internal static void Reset()
        {
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            CoroutineRunner.Clear();
            InvokeTimers.Clear();
            foreach (var go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            for (int pass = 0; pass < 4 && (s_GameObjects.Count > 0 || s_Scriptables.Count > 0); pass++)
            {
                // Objects made by OnDestroy handlers go too.
                foreach (var go in s_GameObjects.ToArray()) DestroyNow(go);
                foreach (var so in s_Scriptables.ToArray()) DestroyNow(so);
            }
            foreach (var go in s_GameObjects) go.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Scriptables.Clear();
            s_Updatables.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            CoroutineRunner.Clear();
            InvokeTimers.Clear();
            Physics.ResetWorld();
            s_FixedAccumulator = 0;
            Time.ResetClock();
        }
    }
}
