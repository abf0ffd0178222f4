// Stand-in for UnityEngine.Object (Unity engine core): Unity null, Destroy at frame end, Instantiate, the Find* calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Gives objects Unity-style null: == and the bool conversion treat a destroyed object as
        /// null. Destroy hands the object to Engine, either queued or after a delay, while
        /// DestroyImmediate calls Engine at once. Instantiate goes through Cloner. The Find calls
        /// filter Engine's GameObject list to those in a scene and, unless includeInactive is set,
        /// active in the hierarchy.
        /// </summary>
        static int _nextId = 1;
        [NonSerialized] internal int instanceId = _nextId++;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name;

        public virtual string name { get => _name; set => _name = value; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => (name ?? GetType().Name) + " (" + GetType().Name + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            if (delay > 0f) { Engine.DestroyLater(obj, delay); return; }
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.SetSceneRecursive(SceneManagement.Scene.DontDestroyOnLoadScene);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, null, null, false);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, null, null, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, position, rotation, true);

        static IEnumerable<T> Live<T>(bool includeInactive) where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
                return Engine.GameObjects.Where(g => g.InScene && (includeInactive || g.activeInHierarchy)).Cast<T>();
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
                return Engine.ScriptableObjects.OfType<T>();
            return Engine.GameObjects.Where(g => g.InScene && (includeInactive || g.activeInHierarchy))
                .SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>();
        }

        public static T FindObjectOfType<T>() where T : Object => Live<T>(false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => Live<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => Live<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>(false).ToArray();
    }
}
