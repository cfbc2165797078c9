// Stand-in for the Unity player loop, which no package can provide. It keeps the live objects, sends
// the lifecycle messages (found by name, private methods too), runs coroutines, Invoke and delayed
// Destroy, clones hierarchies for Instantiate and loads the scenes that the host registered.
// Host-facing members: RegisterScene, BuildAsset, Step, Run, RunUntil, FrameTime, Reset, LogToConsole.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal string methodName;
            internal float time;
        }

        private sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnGUI;
        }

        private sealed class LifeState
        {
            internal bool awoken, enabledSent, started;
        }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<GameObject> deferred = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        private static readonly ConditionalWeakTable<Component, LifeState> states = new ConditionalWeakTable<Component, LifeState>();
        private static readonly HashSet<Type> noStateTypes = new HashSet<Type> { typeof(Transform), typeof(RectTransform) };
        private static int loadingDepth;
        private static string pendingScene;
        private static bool inFrame;

        internal static bool BuildingAssets;

        /// <summary>Host: seconds that one frame advances the clock.</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Host: whether Debug messages are printed to standard output.</summary>
        public static bool LogToConsole = true;

        /// <summary>Host: set when the game called Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>Stand-ins hook in here: runs at the start of every frame, before Start and Update.</summary>
        public static event Action FrameStarted;

        /// <summary>Stand-ins hook in here: the physics step, after FixedUpdate.</summary>
        public static event Action<float> PhysicsStep;

        /// <summary>Host: registers the builder that creates a scene's objects, as the Unity scene holds them.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Host: builds a prefab asset: its objects get no lifecycle and are not in any scene.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            bool was = BuildingAssets;
            BuildingAssets = true;
            try
            {
                return build();
            }
            finally
            {
                BuildingAssets = was;
            }
        }

        /// <summary>Host: destroys every object and asset, forgets the scenes and resets the clock and input.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent is null) DestroyNow(go);
            }
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            deferred.Clear();
            scenes.Clear();
            pendingScene = null;
            loadingDepth = 0;
            QuitRequested = false;
            SceneManager.activeScene = new Scene("");
            Time.Reset();
            Input.Reset();
        }

        /// <summary>Host: runs frames until the given number of seconds has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Host: runs frames until the condition holds or the time is out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            float end = Time.time + timeoutSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step();
            }
            return true;
        }

        /// <summary>Host: runs one frame.</summary>
        public static void Step()
        {
            if (pendingScene != null)
            {
                string next = pendingScene;
                pendingScene = null;
                LoadNow(next);
            }

            inFrame = true;
            Time.Advance(FrameTime);
            Input.BeginFrame();
            Safe(FrameStarted);
            RunStarts();

            // FixedUpdate is sent exactly once per frame, and the physics step is given that
            // frame's Time.deltaTime. Unity differs: it runs FixedUpdate and physics on their own
            // fixed timestep (Time.fixedDeltaTime), so they can run zero, one or several times in
            // a frame.
            SendToAll(m => m.FixedUpdate, "FixedUpdate");
            float fixedStep = Time.deltaTime;
            if (PhysicsStep != null)
            {
                try { PhysicsStep(fixedStep); } catch (Exception e) { Debug.LogException(e); }
            }

            SendToAll(m => m.Update, "Update");
            ResumeCoroutines();
            RunInvokes();
            SendToAll(m => m.LateUpdate, "LateUpdate");
            SendGui();
            RunDestroys();
            inFrame = false;
        }

        private static void Safe(Action action)
        {
            if (action == null) return;
            foreach (Action a in action.GetInvocationList())
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---------------- registry ----------------

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (loadingDepth > 0 && !go.isAsset) deferred.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToArray();

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        private static bool IsLive(GameObject go) => !go.isAsset && !go.destroyed;

        private static LifeState State(Component c) => states.GetOrCreateValue(c);

        internal static bool IsAwoken(Component c) => states.TryGetValue(c, out LifeState s) && s.awoken;

        // ---------------- lifecycle ----------------

        private static Messages MessagesOf(Type type)
        {
            if (!messageCache.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = FindMethod(type, "Awake", 0),
                    OnEnable = FindMethod(type, "OnEnable", 0),
                    Start = FindMethod(type, "Start", 0),
                    Update = FindMethod(type, "Update", 0),
                    LateUpdate = FindMethod(type, "LateUpdate", 0),
                    FixedUpdate = FindMethod(type, "FixedUpdate", 0),
                    OnDisable = FindMethod(type, "OnDisable", 0),
                    OnDestroy = FindMethod(type, "OnDestroy", 0),
                    OnGUI = FindMethod(type, "OnGUI", 0),
                };
                messageCache[type] = m;
            }
            return m;
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount = -1)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && (parameterCount < 0 || mi.GetParameters().Length == parameterCount)) return mi;
                }
            }
            return null;
        }

        private static object Call(Component c, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
            catch (Exception e)
            {
                Debug.LogException(e, c);
            }
            return null;
        }

        private static bool IsEnabled(Component c) => !(c is Behaviour b) || b.enabled;

        private static void AwakeAndEnable(Component c)
        {
            if (c.destroyed || noStateTypes.Contains(c.GetType())) return;
            LifeState s = State(c);
            Messages m = MessagesOf(c.GetType());
            if (!s.awoken)
            {
                s.awoken = true;
                Call(c, m.Awake);
            }
            if (!c.destroyed && c.gameObject.activeInHierarchy && IsEnabled(c) && !s.enabledSent)
            {
                s.enabledSent = true;
                Call(c, m.OnEnable);
            }
        }

        private static void Disable(Component c)
        {
            if (noStateTypes.Contains(c.GetType())) return;
            if (!states.TryGetValue(c, out LifeState s) || !s.enabledSent) return;
            s.enabledSent = false;
            Call(c, MessagesOf(c.GetType()).OnDisable);
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            void Walk(GameObject g)
            {
                list.Add(g);
                foreach (Transform child in g.transform.children.ToArray()) Walk(child.gameObject);
            }
            Walk(root);
            return list;
        }

        private static void Activate(GameObject root)
        {
            if (!IsLive(root)) return;
            if (loadingDepth > 0)
            {
                foreach (GameObject g in Subtree(root)) if (!deferred.Contains(g)) deferred.Add(g);
                return;
            }
            foreach (GameObject g in Subtree(root))
            {
                if (!g.activeInHierarchy) continue;
                g.awakened = true;
                foreach (Component c in g.components.ToArray())
                {
                    if (!g.activeInHierarchy) break;
                    AwakeAndEnable(c);
                }
            }
        }

        private static void Deactivate(GameObject root)
        {
            foreach (GameObject g in Subtree(root))
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    Disable(c);
                }
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (!IsLive(go)) return;
            bool nowActive = go.activeInHierarchy;
            if (wasActive == nowActive) return;
            if (nowActive) Activate(go);
            else Deactivate(go);
        }

        internal static void Reparented(GameObject go, bool wasActive)
        {
            if (cloning) return;
            ActiveChanged(go, wasActive);
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (!IsLive(go) || cloning) return;
            if (loadingDepth > 0)
            {
                if (!deferred.Contains(go)) deferred.Add(go);
                return;
            }
            if (go.activeInHierarchy) AwakeAndEnable(c);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.gameObject;
            if (go == null || !IsLive(go) || !go.activeInHierarchy || !IsAwoken(b)) return;
            if (b.enabled) AwakeAndEnable(b);
            else Disable(b);
        }

        private static void RunStarts()
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed || noStateTypes.Contains(c.GetType()) || !IsEnabled(c)) continue;
                    if (!states.TryGetValue(c, out LifeState s) || !s.awoken || s.started) continue;
                    if (!go.activeInHierarchy) break;
                    s.started = true;
                    MethodInfo start = MessagesOf(c.GetType()).Start;
                    object result = Call(c, start);
                    if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, "Start");
                }
            }
        }

        private static void SendToAll(Func<Messages, MethodInfo> pick, string name)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.destroyed || !go.activeInHierarchy) continue;
                    MethodInfo m = pick(MessagesOf(c.GetType()));
                    if (m == null || !IsEnabled(c)) continue;
                    if (!states.TryGetValue(c, out LifeState s) || !s.started) continue;
                    Call(c, m);
                }
            }
        }

        private static void SendGui()
        {
            foreach (Event e in Input.GuiEvents())
            {
                Event.current = e;
                foreach (GameObject go in LiveObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (Component c in go.components.ToArray())
                    {
                        MethodInfo m = MessagesOf(c.GetType()).OnGUI;
                        if (m == null || c.destroyed || !IsEnabled(c) || !go.activeInHierarchy) continue;
                        if (!states.TryGetValue(c, out LifeState s) || !s.started) continue;
                        Call(c, m);
                    }
                }
            }
            Event.current = null;
        }

        /// <summary>Sends a message with arguments to every MonoBehaviour on the object that has a method of that name.</summary>
        internal static bool SendMessage(GameObject go, string methodName, object[] args)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, args.Length) ?? (args.Length > 0 ? FindMethod(c.GetType(), methodName, 0) : null);
                if (m == null) continue;
                received = true;
                Call(c, m, m.GetParameters().Length == 0 ? Array.Empty<object>() : args);
            }
            return received;
        }

        // ---------------- coroutines and Invoke ----------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            owner.coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Finish(Coroutine co)
        {
            co.finished = true;
            co.owner.coroutines.Remove(co);
            coroutines.Remove(co);
        }

        private static void Advance(Coroutine co)
        {
            co.lastStepFrame = Time.frameCount;
            co.waitingOn = null;
            while (true)
            {
                if (co.stopped || co.owner.destroyed) { Finish(co); return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.stopped) { Finish(co); return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        co.resumeTime = Time.time + w.seconds;
                        co.waitingOn = w;
                        return;
                    case Coroutine other:
                        if (other.finished) continue;
                        co.waitingOn = other;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    // Any other yielded value waits only until the next frame, as null does. In
                    // Unity, WaitForEndOfFrame resumes at the end of the same frame, and
                    // WaitForFixedUpdate resumes after the next physics step.
                    default:
                        return;
                }
            }
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (co.stopped || co.owner.destroyed) { Finish(co); continue; }
                bool ready;
                switch (co.waitingOn)
                {
                    case WaitForSeconds _:
                        ready = Time.time >= co.resumeTime - 1E-05f;
                        break;
                    case Coroutine other:
                        ready = other.finished;
                        break;
                    default:
                        ready = co.lastStepFrame != Time.frameCount;
                        break;
                }
                if (ready) Advance(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
        {
            owner.invocations.Add(new Invocation { methodName = methodName, time = Time.time + delay });
        }

        private static void RunInvokes()
        {
            foreach (GameObject go in LiveObjects())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed || mb.invocations.Count == 0) continue;
                    foreach (Invocation inv in mb.invocations.ToArray())
                    {
                        if (Time.time < inv.time - 1E-05f || !mb.invocations.Contains(inv)) continue;
                        mb.invocations.Remove(inv);
                        MethodInfo m = FindMethod(mb.GetType(), inv.methodName, 0);
                        if (m == null) Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{inv.methodName} couldn't be called.");
                        else Call(mb, m);
                    }
                }
            }
        }

        // ---------------- destroy ----------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            pendingDestroys.Add((obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (var entry in pendingDestroys.ToArray())
            {
                if (Time.time + 1E-05f < entry.time) continue;
                pendingDestroys.Remove(entry);
                DestroyNow(entry.target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> tree = Subtree(go);
                    if (go.activeInHierarchy) Deactivate(go);
                    foreach (GameObject g in tree)
                    {
                        foreach (Component c in g.components.ToArray()) DestroyComponent(c, false);
                    }
                    go.transform.parent?.children.Remove(go.transform);
                    foreach (GameObject g in tree)
                    {
                        g.destroyed = true;
                        objects.Remove(g);
                        deferred.Remove(g);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component comp:
                    DestroyComponent(comp, true);
                    comp.gameObject.components.Remove(comp);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c, bool single)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.invocations.Clear();
            }
            if (single) Disable(c);
            if (states.TryGetValue(c, out LifeState s) && s.awoken)
            {
                Call(c, MessagesOf(c.GetType()).OnDestroy);
            }
            c.destroyed = true;
        }

        // ---------------- scenes ----------------

        internal static void RequestScene(string name)
        {
            // Outside a frame, the scene is built and its objects are awoken during this call,
            // whereas Unity's SceneManager.LoadScene never finishes at once but completes in the
            // next frame. Inside a frame, the load waits for the start of the next Step, as in
            // Unity.
            if (inFrame) pendingScene = name;
            else LoadNow(name);
        }

        private static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            foreach (GameObject go in LiveObjects())
            {
                if (go.transform.parent is null) DestroyNow(go);
            }
            SceneManager.activeScene = new Scene(name);
            loadingDepth++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                loadingDepth--;
            }
            GameObject[] created = deferred.ToArray();
            deferred.Clear();
            foreach (GameObject g in created)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                g.awakened = true;
                foreach (Component c in g.components.ToArray())
                {
                    if (!g.activeInHierarchy) break;
                    AwakeAndEnable(c);
                }
            }
        }

        // ---------------- Instantiate ----------------

        private static bool cloning;
        private static readonly Assembly stubAssembly = typeof(Engine).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = so.name + "(Clone)";
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            cloning = true;
            try
            {
                root = CloneTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                    if (pair.Key is RectTransform rf) CopyFields(rf, (Component)pair.Value, map);
                }
                if (!(parent is null)) root.transform.SetParent(parent, worldPositionStays && position == null);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                cloning = false;
            }
            if (root.activeInHierarchy) Activate(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(true);
            go.name = source.name;
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveRaw(source.activeSelf);
            Transform t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            t.CopyLocal(source.transform);
            go.Attach(t);
            objects.Add(go);
            if (loadingDepth > 0) deferred.Add(go);
            map[source] = go;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(t, false);
            }
            return go;
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly FieldInfo behaviourEnabled = typeof(Behaviour).GetField("isEnabled", BindingFlags.Instance | BindingFlags.NonPublic);

        private static FieldInfo[] CopiedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (ShouldCopy(f)) fields.Add(f);
                }
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        private static bool ShouldCopy(FieldInfo f)
        {
            if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == stubAssembly) return true;
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializable(f.FieldType);
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Assembly == stubAssembly) return true;
            if (t.IsInterface || t.IsAbstract) return false;
            return t.GetCustomAttribute<SerializableAttribute>() != null && !t.IsGenericType;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            if (from is Behaviour) behaviourEnabled.SetValue(to, behaviourEnabled.GetValue(from));
            foreach (FieldInfo f in CopiedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return null;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal)) return value;
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
            {
                object list = Activator.CreateInstance(type);
                MethodInfo add = type.GetMethod("Add");
                foreach (object item in (IEnumerable)value) add.Invoke(list, new[] { CopyValue(item, map) });
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value) dict[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return dict;
            }
            if (!type.IsValueType && !IsSerializable(type)) return value;
            object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic) continue;
                    if (type.IsValueType && t.Assembly == stubAssembly) { f.SetValue(result, CopyValue(f.GetValue(value), map)); continue; }
                    if (ShouldCopy(f)) f.SetValue(result, CopyValue(f.GetValue(value), map));
                }
            }
            return result;
        }
    }
}
