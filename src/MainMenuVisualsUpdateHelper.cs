/*
 * Shows a set of scene objects only while player joining is open. They are hidden on start,
 * activated by PlayerJoinManagerOpened and hidden again when the join manager's back event fires.
 * OnDestroy removes both static subscriptions.
 */
using UnityEngine;

// Attach to the MainMenu empty game object
public class MainMenuVisualsUpdateHelper : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _objectsToToggle;
    
    private void Start()
    {
        ToggleStatusOfVisuals(false);
        PlayerJoinManager.PlayerJoinManagerOpened += PlayerJoinManagerOpenedHelper;
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered += PlayerJoinManagerClosedHelper;
    }

    private void OnDestroy()
    {
        PlayerJoinManager.PlayerJoinManagerOpened -= PlayerJoinManagerOpenedHelper;
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered -= PlayerJoinManagerClosedHelper;
    }

    private void PlayerJoinManagerOpenedHelper()
    {
        ToggleStatusOfVisuals(true);
    }

    private void PlayerJoinManagerClosedHelper(bool value)
    {
        // The ruleset-menu flag does not matter here; every back-out hides the visuals.
        ToggleStatusOfVisuals(false);
    }

    private void ToggleStatusOfVisuals(bool enable)
    {
        foreach(GameObject obj in _objectsToToggle)
        {
            obj.SetActive(enable);
        }
    }
}
