/*
 * Shows one player slot's control prompts while that player is joined and hides them when the
 * player leaves. Start subscribes to static join, leave and back-button events, and OnDestroy
 * removes those subscriptions. Each handler ignores events for other slot numbers. On join, the
 * stored PlayerInput feeds icon lookups for the submit, cancel and left-stick prompts. The
 * back-button image shows a fill value sent per player.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PlayerControlPromptsManager : MonoBehaviour
{
    private PlayerInput _playerInput;

    [SerializeField] [Range(0, 3)] private int _playerNumber;
    [SerializeField] private GameObject _promptsContainer;

    [SerializeField] private ControlPromptElement _leftStickPrompt;
    [SerializeField] private ControlPromptElement _submitPrompt;
    [SerializeField] private ControlPromptElement _cancelPrompt;

    [SerializeField] private Image _backButtonFill;

    private void Start()
    {
        _promptsContainer.SetActive(false);
        _backButtonFill.fillAmount = 0f;
        PlayerManager.OnPlayerJoinComplete += HandlePlayerJoined;
        PlayerManager.OnPlayerLeftComplete += HandlePlayerLeft;
        PlayerJoinManager.OnBackButtonPlayerJoinUpdated += BackButtonFillUpdated;
    }

    private void OnDestroy()
    {
        PlayerManager.OnPlayerJoinComplete -= HandlePlayerJoined;
        PlayerManager.OnPlayerLeftComplete -= HandlePlayerLeft;
        PlayerJoinManager.OnBackButtonPlayerJoinUpdated -= BackButtonFillUpdated;
    }

    private void HandlePlayerJoined(int playerNumber, PlayerInput playerInput)
    {
        if (playerNumber != _playerNumber) return;

        // Stored before SetPromptsBasedOnPlayerInput, which reads it for every icon lookup.
        _playerInput = playerInput;
        SetPromptsBasedOnPlayerInput();
        _backButtonFill.fillAmount = 0f;
        _promptsContainer.SetActive(true);
    }

    private void HandlePlayerLeft(int playerNumber)
    {
        if (playerNumber != _playerNumber) return;
        _backButtonFill.fillAmount = 0f;
        _promptsContainer.SetActive(false);
        _playerInput = null;
    }

    private void SetPromptsBasedOnPlayerInput()
    {
        SetupPrompt(_submitPrompt, ControlAction.Submit);
        SetupPrompt(_cancelPrompt, ControlAction.Cancel);
        SetupPrompt(_leftStickPrompt, ControlAction.LeftStick);
    }

    private void SetupPrompt(ControlPromptElement element, ControlAction action)
    {
        if (element == null) return;

        // SetPromptIcon ignores a null icon, so the element keeps its previous sprite.
        var icon = PlayerManager.Instance.GetControlIcon(_playerInput, action);
        element.SetPromptIcon(icon);
    }

    private void BackButtonFillUpdated(int playerIndex, float fillPercentage)
    {
        // Image clamps fillAmount to 0–1, so out-of-range values show as empty or full.
        if( playerIndex == _playerNumber) _backButtonFill.fillAmount = fillPercentage;
    }
}
