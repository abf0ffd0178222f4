/*
 * A dash switch that, each time it toggles, sets one list of linked objects to match its state and
 * another list to the opposite. It can itself be switched through IToggleable. Linked objects are
 * resolved to IToggleable components once in Awake, before the base setup runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnOffDashSwitch : DashSwitch, IToggleable
{
    #region Variables

    [SerializeField] private GameObject[] _onWhenSwitchOn;
    [SerializeField] private GameObject[] _onWhenSwitchOff;

    private List<IToggleable> _toggleablesOn = new();
    private List<IToggleable> _toggleablesOff = new();

    #endregion

    #region Core

    protected override void Awake()
    {
        ValidateAndCacheObjects(_onWhenSwitchOn, _toggleablesOn);
        ValidateAndCacheObjects(_onWhenSwitchOff, _toggleablesOff);

        base.Awake();
    }

    private void ValidateAndCacheObjects(GameObject[] gameObjects, List<IToggleable> list)
    {
        foreach (var obj in gameObjects)
        {
            // Objects without an IToggleable are logged and left out, so the lists never hold
            // nulls from missing components.
            if (obj != null && obj.TryGetComponent<IToggleable>(out var toggle))
                list.Add(toggle);
            else
                Debug.LogWarning((obj != null ? obj.name : "Null object") + " is missing IToggleable!", obj);
        }
    }

    protected override void ToggleSwitch(bool initialize)
    {
        base.ToggleSwitch(initialize);

        foreach (var toggle in _toggleablesOn)
        {
            // Casting to Object uses Unity's null check, so linked objects destroyed after Awake
            // are skipped.
            if (toggle as Object != null)
            {
                if (IsOn)
                    toggle.ToggleOn();
                else
                    toggle.ToggleOff();
            }
        }

        foreach (var toggle in _toggleablesOff)
        {
            if (toggle as Object != null)
            {
                // Inverted list: these turn off when the switch is on.
                if (IsOn)
                    toggle.ToggleOff();
                else
                    toggle.ToggleOn();
            }
        }
    }

    #endregion

    #region IToggleable

    public void ToggleOn()
    {
        ToggleSwitchOnOffViaAnotherSwitch(true);
    }

    public void ToggleOff()
    {
        ToggleSwitchOnOffViaAnotherSwitch(false);
    }

    public bool IsToggledOn()
    {
        return IsOn;
    }

    #endregion
}
