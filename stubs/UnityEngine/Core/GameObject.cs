// Stand-in for UnityEngine.GameObject (Unity engine core): components, activation, tags, layers, scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal Scene sceneValue;

        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is accepted here; Unity only allows layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneValue = Engine.SceneForNewObjects;
            isAsset = Engine.BuildingAsset;
            Engine.Register(this);
            Type transformType = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AddComponentInternal(transformType, false);
            foreach (Type t in components) if (t != transformType) AddComponent(t);
        }

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            sceneValue = Engine.SceneForNewObjects;
            Engine.Register(this);
            AddComponentInternal(transformType, false);
        }

        public Transform transform => (Transform)components[0];
        internal bool InScene => !isAsset && !destroyed;

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !isAsset && !destroyed && activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            List<GameObject> before = Engine.Subtree(this).Where(g => g.activeInHierarchy).ToList();
            activeSelfValue = value;
            if (value) Engine.Activated(this);
            else Engine.Deactivated(before);
        }

        internal void SetSceneRecursive(Scene s)
        {
            sceneValue = s;
            foreach (Transform c in transform.children) c.gameObject.SetSceneRecursive(s);
        }

        public Component AddComponent(Type type) => AddComponentInternal(type, true);
        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T), true);

        internal Component AddComponentInternal(Type type, bool sendMessages)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            components.Add(c);
            // Only the first type of each RequireComponent is added here; Unity's attribute can
            // name up to three types and adds them all.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0 })
                    if (t != null && GetComponent(t) == null) AddComponentInternal(t, sendMessages);
            if (sendMessages) Engine.ComponentAdded(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => !c.destroyed && c is T);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Engine.Subtree(this).Where(g => includeInactive || g.activeInHierarchy || (g == this && isAsset)).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy || isAsset)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.GameObjects)
            {
                if (!g.InScene || !g.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    string path = name.TrimStart('/');
                    if (Engine.PathOf(g).EndsWith(path) && (name.StartsWith("/") ? Engine.PathOf(g) == path : true)) return g;
                }
                else if (g.name == name) return g;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.GameObjects.Where(g => g.InScene && g.activeInHierarchy && g.tag == tag).ToArray();
    }
}
