// Stand-in for TMPro.TMP_InputField (TextMeshPro package): a selectable text field; its text, and onSelect/onDeselect raised with the text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Unlike TextMeshPro's field, selecting does not activate it for editing: no caret
            // opens, and keystrokes do not change the text.
            m_OnSelect.Invoke(m_Text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }
    }
}
