/*
 * Plays the cursor-move sound whenever the selection of the EventSystem on the same GameObject
 * changes to a different object that carries a Selectable, checking once per frame.
 */
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISelectionSoundTracker : MonoBehaviour
{
    private EventSystem eventSystem;
    private GameObject lastSelected;

    private void Awake()
    {
        eventSystem = GetComponent<EventSystem>();
        if (eventSystem == null)
        {
            Debug.LogWarning("UISelectionSoundTracker requires an EventSystem on the same GameObject.");
        }
    }

    private void Update()
    {
        if (eventSystem == null) return;

        GameObject currentSelected = eventSystem.currentSelectedGameObject;
        
        if (currentSelected != null && currentSelected != lastSelected)
        {
            // Check if the new selection has a Selectable component
            if (currentSelected.GetComponent<Selectable>() != null)
            {
                SoundManager.PlaySound(SoundType.UIMoveCursor);
            }
            
            // This is updated even for objects without a Selectable. A null selection leaves it
            // unchanged, so reselecting the same object after a deselection plays no sound.
            lastSelected = currentSelected;
        }
    }
}
