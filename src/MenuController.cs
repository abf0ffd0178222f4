using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))] // ensures theres always a CanvasGroup on menu controller objects
public class MenuController : MonoBehaviour
{
    [SerializeField]
    GameObject _defaultSelectedButton; // the button that is first selected when a menu first opens
    
    UIMenusManager _parentUIMenusManager;

    protected UIMenusManager ParentUIMenusManager => _parentUIMenusManager;
    /// <summary>
    /// Only valid once a parent manager has been assigned.
    /// </summary>
    protected GameObject CurrentlySelectedGameObject => _parentUIMenusManager.EventSystemToUse.currentSelectedGameObject;

    public CanvasGroup CanvasGroup { get; private set; }

    protected virtual void Start()
    {
        CanvasGroup = GetComponent<CanvasGroup>();
    }

    protected virtual void OnEnable()
    {
        RestoreOrSelectDefault();
    }

    public void AssignParentUIMenusManager(UIMenusManager parentUIMenusManager)
    {
        _parentUIMenusManager = parentUIMenusManager;
    }

    public void SelectDefaultButton()
    {
        if (_parentUIMenusManager.EventSystemToUse != null)
        {
            _parentUIMenusManager.EventSystemToUse.SetSelectedGameObject(null);

            // we need to do this to ensure we properly re-select the button and don't just de-highlight it
            _parentUIMenusManager.EventSystemToUse.SetSelectedGameObject(_defaultSelectedButton);
        }
    }

    private void RestoreOrSelectDefault()
    {
        // no need to do anything if the _parentUIMenusManager is null
        // this shouldn't really happen, but just in case
        if (_parentUIMenusManager == null)
        {
            return;
        }

        // get the currently selected GameObject
        GameObject currentlySelected = _parentUIMenusManager.EventSystemToUse != null ? 
            _parentUIMenusManager.EventSystemToUse.currentSelectedGameObject : 
            null;

        // we need to select the default menu button
        // if the currently selected GameObject is destroyed or inactive
        if (currentlySelected == null || !currentlySelected.activeInHierarchy)
        {
            SelectDefaultButton();
        }
    }

}
