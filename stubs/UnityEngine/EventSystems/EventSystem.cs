// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package): the selected GameObject, select/deselect events, EventSystem.current.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's EventSystem, this one has no Update, so it never runs an input module's
    /// Process, and the selection changes only through SetSelectedGameObject.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        // Unity's rule: current is the first enabled event system (enabled ones are added in OnEnable order).
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        static EventSystem() { Engine.ResetHooks += () => s_EventSystems.Clear(); }

        public static EventSystem current
        {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index > 0) { s_EventSystems.RemoveAt(index); s_EventSystems.Insert(0, value); }
                else if (index < 0) Debug.LogError("Failed setting EventSystem.current to unknown EventSystem " + value);
            }
        }

        [System.NonSerialized] GameObject m_CurrentSelected;
        [System.NonSerialized] bool m_SelectionGuard;

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        /// <summary>No pointer is simulated here.</summary>
        public bool IsPointerOverGameObject() => false;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }
}
