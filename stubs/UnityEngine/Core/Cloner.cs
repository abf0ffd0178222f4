// Stand-in for Unity's Instantiate (Unity engine core): clones a GameObject tree and points references inside the tree at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                return copy;
            }

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);

            Transform t = clone.transform;
            if (parent != null)
            {
                t.parentValue = parent;
                parent.children.Add(t);
                clone.SetSceneRecursive(parent.gameObject.sceneValue);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (worldSpace) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            }
            else if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }

            Engine.TreeCreated(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType());
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.activeSelfValue = source.activeSelfValue;
            map[source] = clone;
            Transform st = source.transform, ct = clone.transform;
            map[st] = ct;
            CopyFields(st, ct, map);
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObjectValue = clone;
                clone.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parentValue = ct;
                ct.children.Add(cg.transform);
            }
            return clone;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] f)) return f;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == StubAssembly;
                foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsNotSerialized || fi.IsInitOnly && !stub) continue;
                    if (!stub && !fi.IsPublic && !fi.IsDefined(typeof(SerializeField), true) && !fi.IsDefined(typeof(SerializeReference), true)) continue;
                    if (!stub && typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                    list.Add(fi);
                }
            }
            return _fields[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case string _: return value;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case Delegate d: return CopyDelegate(d, map);
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType && type.Assembly == StubAssembly && type.Namespace == "UnityEngine") return value;
            // A dictionary is not copied: the clone's field gets the same object. Unity does not
            // serialize dictionaries, so it would leave the clone's field at its initial value.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is IDictionary) && !type.IsGenericType)
            {
                // Unity serializes a [Serializable] class inline by value, so two fields sharing
                // one object end up holding two separate objects. Here the map keeps them shared
                // in the clone.
                if (!type.IsValueType && map.TryGetValue(value, out object seen)) return seen;
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                if (!type.IsValueType) map[value] = copy;
                // Every instance field is copied here, private and readonly ones included. Unity
                // copies only the public and [SerializeField] fields of such a class.
                foreach (FieldInfo f in AllFields(type))
                    if (!f.IsNotSerialized && !f.IsStatic) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
        }

        static Delegate CopyDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate copy = single.Target is Object o && map.TryGetValue(o, out object target)
                    ? Delegate.CreateDelegate(single.GetType(), target, single.Method)
                    : single;
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}
