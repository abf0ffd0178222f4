// Stand-in for UnityEngine.SceneManagement (Unity engine core): loading a scene by name destroys what is not persistent,
// asks the host for that scene's content (SceneManager.SceneBuilder) and raises sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad", -1);
        internal static Scene Active = new Scene("", 0);
        static int _nextHandle = 1;

        readonly string _name;
        readonly int _handle;
        internal Scene(string name, int handle) { _name = name; _handle = handle; }
        internal static Scene New(string name) => new Scene(name, _nextHandle++);

        public string name => _name;
        internal bool IsPersistent => _handle == -1;

        public bool Equals(Scene other) => _handle == other._handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        static readonly List<(string name, AsyncOperation op)> _pending = new List<(string, AsyncOperation)>();

        /// <summary>The host builds a scene's content by name (inside Engine.Build()).</summary>
        public static Action<string> SceneBuilder;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Scene.Active;

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Nothing loads yet. ProcessPending later loads the first queued scene, but only once
            // its allowSceneActivation is set. In Unity, loading runs in the background while
            // activation is held back.
            var op = new AsyncOperation();
            _pending.Add((sceneName, op));
            return op;
        }

        /// <summary>Loads a scene right away (the host's first scene).</summary>
        public static void LoadSceneNow(string sceneName)
        {
            Scene old = Scene.Active;
            Engine.UnloadSceneObjects();
            Scene.Active = Scene.New(sceneName);
            Engine.SceneForNewObjects = Scene.Active;
            // A name the builder does not know gives an empty scene, unlike Unity, which will not
            // load a scene missing from the build.
            using (Engine.Build()) SceneBuilder?.Invoke(sceneName);
            sceneLoaded?.Invoke(Scene.Active, LoadSceneMode.Single);
        }

        internal static void ProcessPending()
        {
            if (_pending.Count == 0) return;
            var (name, op) = _pending[0];
            if (!op.allowSceneActivation) return;
            _pending.RemoveAt(0);
            LoadSceneNow(name);
            op.Complete();
        }

        internal static void Reset()
        {
            _pending.Clear();
            sceneLoaded = null;
            Scene.Active = new Scene("", 0);
            Engine.SceneForNewObjects = Scene.Active;
        }
    }
}
