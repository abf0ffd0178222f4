// Stand-in for UnityEngine.Events.UnityEvent / UnityEvent<T0> / UnityAction (Unity engine core): listeners kept in a serialized list, so Instantiate copies them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        // Not [NonSerialized]: Instantiate copies the listeners and points those aimed at the cloned tree at the clone.
        [SerializeField] List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction call) => m_Calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [SerializeField] List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Calls.RemoveAll(c => c.Equals(call));

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_Calls.ToArray()) call(arg0);
        }
    }
}
