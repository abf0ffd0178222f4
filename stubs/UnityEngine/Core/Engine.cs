// Engine stand-in (replaces the Unity player loop): object registry, messages by reflection, the frame loop on a simulated clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            public readonly string Method; public readonly float Due;
            public Invocation(string method, float due) { Method = method; Due = due; }
        }

        static readonly List<GameObject> _gameObjects = new List<GameObject>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly List<(Object obj, float due)> _delayedDestroys = new List<(Object, float)>();
        static readonly List<Component> _pendingAwake = new List<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        static int _building;
        static float _fixedAccumulator;

        /// <summary>Unscaled length of one simulated frame.</summary>
        public static float FrameLength = 1f / 60f;
        public static event Action FrameStarted;
        public static event Action FixedStepped;
        public static event Action FrameEnded;
        internal static Scene SceneForNewObjects = Scene.Active;
        internal static bool BuildingAsset;

        internal static IReadOnlyList<GameObject> GameObjects => _gameObjects;
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) => _gameObjects.Add(go);

        /// <summary>All live components of type T in the loaded scenes (active or not).</summary>
        public static IEnumerable<T> Behaviours<T>() => _gameObjects.ToArray().Where(g => g.InScene).SelectMany(g => g.components.ToArray()).Where(c => !c.destroyed).OfType<T>();

        /// <summary>Objects made inside a Build scope get Awake/OnEnable only when the scope ends, as a loaded scene does.</summary>
        public static IDisposable Build() { _building++; return new Scope(EndBuild); }

        /// <summary>Objects made inside this scope are assets (prefabs): never in a scene, never sent messages; Instantiate makes live copies.</summary>
        public static IDisposable BuildPrefabs() { bool was = BuildingAsset; BuildingAsset = true; return new Scope(() => BuildingAsset = was); }

        sealed class Scope : IDisposable
        {
            readonly Action _end; public Scope(Action end) { _end = end; }
            public void Dispose() => _end();
        }

        static void EndBuild()
        {
            if (--_building > 0) return;
            List<Component> pending = _pendingAwake.ToList();
            _pendingAwake.Clear();
            foreach (Component c in pending.OrderBy(ExecutionOrder))
                if (!c.destroyed && c.gameObject.activeInHierarchy) AwakeAndEnable(c, false);
            foreach (Component c in pending.OrderBy(ExecutionOrder))
                if (!c.destroyed && c.gameObject.activeInHierarchy && c is Behaviour b && b.EnabledRaw) Call(c, "OnEnable");
        }

        static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();
        static int ExecutionOrder(Component c)
        {
            Type t = c.GetType();
            // Only the DefaultExecutionOrder attribute sets the order here, and a type without it
            // gets 0; Unity also applies the order set in the project's Script Execution Order
            // settings.
            if (!_orders.TryGetValue(t, out int order)) _orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (_building > 0) { _pendingAwake.Add(c); return; }
            if (c.gameObject.activeInHierarchy) AwakeAndEnable(c, true);
        }

        static void AwakeAndEnable(Component c, bool enable)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Call(c, "Awake");
                if (c.destroyed) return;
            }
            if (enable && c is Behaviour b && b.EnabledRaw && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        /// <summary>Awakes and enables a freshly made (cloned) tree, in hierarchy order.</summary>
        internal static void TreeCreated(GameObject root)
        {
            if (root.isAsset) return;
            foreach (GameObject g in Subtree(root).ToList())
                foreach (Component c in g.components.ToList())
                    ComponentAdded(c);
        }

        internal static void Activated(GameObject go)
        {
            if (_building > 0 && !go.isAsset)
            {
                foreach (GameObject g in Subtree(go)) foreach (Component c in g.components) if (!c.awoken && !_pendingAwake.Contains(c)) _pendingAwake.Add(c);
                return;
            }
            foreach (GameObject g in Subtree(go).ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                    if (!c.destroyed && g.activeInHierarchy) AwakeAndEnable(c, true);
            }
        }

        internal static void Deactivated(List<GameObject> wereActive)
        {
            foreach (GameObject g in wereActive)
            {
                if (g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (c is MonoBehaviour mb)
                    {
                        foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop();
                    }
                    if (c.awoken && c is Behaviour b && b.EnabledRaw) Call(c, "OnDisable");
                }
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activated(go);
            else if (!now && wasActive) Deactivated(Subtree(go).ToList());
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToArray())
                foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        internal static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;

        // ---------- messages ----------

        internal static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return _methods[(type, name)] = m;
        }

        /// <summary>Calls a message method (public or private) on one component, if it has it. Returns what it returned.</summary>
        public static object Call(Object c, string message, object arg = null)
        {
            MethodInfo m = Method(c.GetType(), message);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
            try
            {
                object result = m.Invoke(c, args);
                if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Sends a message to every MonoBehaviour on the GameObject that has it (Unity: also to disabled ones).</summary>
        public static void SendMessage(GameObject go, string message, object arg = null)
        {
            if (go == null) return;
            // If no component has the method, nothing happens here; Unity's SendMessage by default
            // logs an error that the message has no receiver.
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Call(c, message, arg);
        }

        // ---------- destroy ----------

        internal static void QueueDestroy(Object obj) { if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj); }
        internal static void DestroyLater(Object obj, float delay) => _delayedDestroys.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = Subtree(go).ToList();
                    foreach (GameObject g in tree.AsEnumerable().Reverse())
                        foreach (Component c in g.components.ToList()) DestroyComponent(c);
                    foreach (GameObject g in tree) { g.destroyed = true; _gameObjects.Remove(g); }
                    go.transform.parentValue?.children.Remove(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    so.destroyed = true;
                    ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop();
                mb.invocations.Clear();
            }
            if (c.awoken && c is Behaviour b && b.EnabledRaw && c.gameObject.activeInHierarchy) Call(c, "OnDisable");
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
        }

        // ---------- loop ----------

        /// <summary>Runs one frame: Start, FixedUpdate steps (physics), Update, coroutines, Invoke, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            Time.BeginFrame(FrameLength);
            FrameStarted?.Invoke();
            SceneManager.ProcessPending();

            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.started && mb.isActiveAndEnabled && mb.awoken) { mb.started = true; Call(mb, "Start"); }
            List<MonoBehaviour> live = LiveBehaviours();

            _fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && _fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in live) if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "FixedUpdate");
                FixedStepped?.Invoke();
                foreach (MonoBehaviour mb in live) foreach (Coroutine co in mb.coroutines.ToArray()) co.Resume(Coroutine.Phase.Fixed);
            }

            foreach (MonoBehaviour mb in live) if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "Update");
            foreach (MonoBehaviour mb in live)
            {
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Resume(Coroutine.Phase.Update);
                foreach (Invocation inv in mb.invocations.ToArray())
                {
                    if (inv.Due > Time.time || mb.destroyed) continue;
                    mb.invocations.Remove(inv);
                    Call(mb, inv.Method);
                }
            }
            foreach (MonoBehaviour mb in live) if (!mb.destroyed && mb.isActiveAndEnabled && mb.started) Call(mb, "LateUpdate");
            foreach (MonoBehaviour mb in live) foreach (Coroutine co in mb.coroutines.ToArray()) co.Resume(Coroutine.Phase.EndOfFrame);
            FrameEnded?.Invoke();

            foreach (var d in _delayedDestroys.ToArray())
                if (d.due <= Time.time) { _delayedDestroys.Remove(d); Object.Destroy(d.obj); }
            FlushDestroys();
        }

        internal static void FlushDestroys()
        {
            while (_destroyQueue.Count > 0)
            {
                Object[] batch = _destroyQueue.ToArray();
                _destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in _gameObjects.ToArray())
                if (g.InScene)
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour mb && !c.destroyed) list.Add(mb);
            return list.OrderBy(ExecutionOrder).ToList();
        }

        /// <summary>Runs frames until the given game time (unscaled seconds) has passed or the game quit.</summary>
        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / FrameLength);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Runs frames until the condition holds or the timeout (unscaled seconds) passes. Returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float timeout)
        {
            float end = Time.unscaledTime + timeout;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>Destroys every object and clears the clock, for a fresh start (tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in _gameObjects.ToArray()) if (g.transform.parent == null && !g.destroyed) DestroyNow(g);
            _gameObjects.Clear();
            _destroyQueue.Clear();
            _delayedDestroys.Clear();
            _pendingAwake.Clear();
            ScriptableObjects.Clear();
            _building = 0;
            _fixedAccumulator = 0;
            BuildingAsset = false;
            QuitRequested = false;
            FrameStarted = null; FixedStepped = null; FrameEnded = null;
            Time.Reset();
            SceneManager.Reset();
            PlayerPrefs.Unload();
            ResetHooks?.Invoke();
        }

        /// <summary>Other stand-ins clear their static state here.</summary>
        public static event Action ResetHooks;

        /// <summary>Destroys every root object that is not in the DontDestroyOnLoad scene (scene unload).</summary>
        internal static void UnloadSceneObjects()
        {
            foreach (GameObject g in _gameObjects.ToArray())
                if (g.InScene && g.transform.parent == null && !g.sceneValue.IsPersistent) DestroyNow(g);
            _destroyQueue.RemoveAll(o => o.destroyed);
        }
    }
}
