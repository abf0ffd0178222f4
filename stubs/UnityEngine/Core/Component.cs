// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine core): messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectValue;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue.transform;
        public override string name { get => gameObjectValue.name; set => gameObjectValue.name = value; }

        /// <summary>
        /// An undefined tag just compares false here, unlike Unity, which reports an error.
        /// </summary>
        public bool CompareTag(string tag) => gameObjectValue.tag == tag;
        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObjectValue.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObjectValue.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObjectValue.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectValue.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObjectValue.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || destroyed || !gameObjectValue.activeInHierarchy) return;
                Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        internal bool EnabledRaw { get => _enabled; set => _enabled = value; }
        public bool isActiveAndEnabled => _enabled && !destroyed && gameObjectValue.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Engine.Invocation> invocations = new List<Engine.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObjectValue.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Stop();
        }

        /// <summary>
        /// A name with no matching method is silently skipped when due here; Unity logs an error
        /// for it.
        /// </summary>
        public void Invoke(string methodName, float time) => invocations.Add(new Engine.Invocation(methodName, Time.time + time));

        public static void print(object message) => Debug.Log(message);
    }
}
