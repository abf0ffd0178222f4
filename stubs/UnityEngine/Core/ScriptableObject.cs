// Stand-in for UnityEngine.ScriptableObject (Unity engine core): data assets the host makes in code.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public ScriptableObject() { Engine.ScriptableObjects.Add(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }
}
