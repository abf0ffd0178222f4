/*
 * Creates game objects and assets and fills their serialized fields by reflection. Obj and UI make
 * an object, optionally parented and inactive; UI adds a RectTransform. Add fetches or adds a
 * component, and Set applies name/value pairs to it through Field. Field walks the type's base
 * chain to find a field or an auto-property's backing field. Nested and Asset use Set to build
 * instances of private nested types and ScriptableObjects.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What a scene file does when it loads: makes objects and sets their serialized fields, by reflection.
/// </summary>
public static class Make
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale as they were, instead
        // of preserving its world placement.
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static GameObject UI(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component
    {
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        Set(c, fieldsAndValues);
        return c;
    }

    public static T Set<T>(T target, params object[] fieldsAndValues)
    {
        // Arguments alternate name, value. An odd count throws IndexOutOfRangeException on the
        // last name, and a non-string name throws InvalidCastException.
        for (int i = 0; i < fieldsAndValues.Length; i += 2) Field(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        return target;
    }

    public static void Field(object target, string name, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // DeclaredOnly checks one type at a time, so private fields declared on base classes
            // are found as the loop climbs.
            FieldInfo f = t.GetField(name, all) ?? t.GetField("<" + name + ">k__BackingField", all);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    /// <summary>Values of a game class's private nested serialized type, one per field list, in an array of that type.</summary>
    public static Array Nested(Type owner, string type, params object[][] fieldsAndValues)
    {
        // Only non-public nested types are looked up.
        Type t = owner.GetNestedType(type, BindingFlags.NonPublic);
        Array array = Array.CreateInstance(t, fieldsAndValues.Length);
        for (int i = 0; i < fieldsAndValues.Length; i++) array.SetValue(Set(Activator.CreateInstance(t, true), fieldsAndValues[i]), i);
        return array;
    }

    public static T Asset<T>(string name, params object[] fieldsAndValues) where T : ScriptableObject
    {
        T so = (T)Activator.CreateInstance(typeof(T), true);
        so.name = name;
        Set(so, fieldsAndValues);
        // OnEnable is invoked only after the fields are set, so it sees the configured values.
        Engine.Call(so, "OnEnable");
        return so;
    }
}
