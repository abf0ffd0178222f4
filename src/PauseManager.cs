using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Mole.AudioManagement;
using System;

public class PauseManager : MonoBehaviour
{
    public static PauseManager Instance { get; private set; }

    public static event Action<MultiplayerEventSystem> PauseGameTriggered;
    public static event Action UnpauseGameTriggered;
    public static event Action<string> PauseGameTriggeredWithReason;
    public static event Action UnpauseCooldownEnded;

    private bool _isPaused;
    private MultiplayerEventSystem _eventSystemThatTriggeredPause;
    private PlayerInput _playerInputThatTriggeredPause;
    private bool _canPause;
    private bool _isAutoPause;
    private int _disconnectedPlayerIndex = -1;
    private Coroutine _retryPauseCoroutine;
    private float _unpauseCooldownTimer;
    private float _unpauseCooldownTime = 0.2f; // Small buffer to prevent control focus conflicts
    private bool _wasInCooldownLastFrame;

    public bool IsPaused => _isPaused;

    /// <summary>
    /// The PlayerInput that triggered the current pause state (null for auto-pause from controller disconnect).
    /// </summary>
    public PlayerInput PlayerInputThatTriggeredPause => _playerInputThatTriggeredPause;

    /// <summary>
    /// Whether the current pause was triggered automatically (e.g., controller disconnect).
    /// </summary>
    public bool IsAutoPause => _isAutoPause;

    /// <summary>
    /// The index of the player whose controller was disconnected. -1 if unknown or general disconnect.
    /// </summary>
    public int DisconnectedPlayerIndex => _disconnectedPlayerIndex;

    /// <summary>
    /// Whether we are currently in the unpause cooldown period.
    /// </summary>
    public bool IsInUnpauseCooldown => _unpauseCooldownTimer > 0;


    private void Awake()
    {
        // A second instance destroys itself before subscribing, so only one set of event handlers
        // is ever attached.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Pausing stays off until LevelManager raises TriggerRoundStart.
        _canPause = false;

        PlayerMovement.TriggerPauseButtonClicked += HandlePauseButtonClicked;
        PlayerManager.OnTriggerRoundEnd += RoundEndedHandler;
        LevelManager.TriggerRoundStart += EnablePausing;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += QuitToMainMenuFromPauseMenu;
        LevelManager.OnGameEndedExitToMainMenu += HandleGameEnded;
    }

    private void OnDestroy()
    {
        // A duplicate destroyed in Awake never subscribed, so it must not unsubscribe the live
        // instance's handlers.
        if (Instance != this) return;

        PlayerMovement.TriggerPauseButtonClicked -= HandlePauseButtonClicked;
        PlayerManager.OnTriggerRoundEnd -= RoundEndedHandler;
        LevelManager.TriggerRoundStart -= EnablePausing;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= QuitToMainMenuFromPauseMenu;
        LevelManager.OnGameEndedExitToMainMenu -= HandleGameEnded;
    }

    private void Update()
    {
        // Update cooldown timer
        if (_unpauseCooldownTimer > 0)
        {
            _wasInCooldownLastFrame = true;
            // Uses unscaled time because pausing may set Time.timeScale to zero.
            _unpauseCooldownTimer -= Time.unscaledDeltaTime;
            if (_unpauseCooldownTimer <= 0)
            {
                UnpauseCooldownEnded?.Invoke();
                _wasInCooldownLastFrame = false;            
            }
        }
    }

    private void RoundEndedHandler(int winnerIndex = -1, PlayerTeamMode playerTeamMode = PlayerTeamMode.NoTeamsCompete)
    {
        DisablePausing();
    }

    private void DisablePausing()
    {
        // Forces an unpause first so a round end or exit never leaves the game paused with pausing
        // disabled.
        UnpauseButtonClicked();
        _canPause = false;

    }
    private void EnablePausing()
    {
        _canPause = true;
    }

    private void QuitToMainMenuFromPauseMenu()
    {
        DisablePausing();
    }

    private void HandleGameEnded()
    {
        DisablePausing();
    }


    /// <summary>
    /// Public method that invokes HandlePauseButtonClicked
    /// </summary>
    public void UnpauseButtonClicked()
    {
        HandlePauseButtonClicked(null, null, true);
    }

    /// <summary>
    /// Triggers an automatic pause when a controller is disconnected during gameplay.
    /// Can be called from anywhere to pause the game with a disconnect reason.
    /// Will only pause if the game is currently active and not already paused.
    /// Pausing is only disallowed if we're in a transition (post-game, countdown, etc).
    /// </summary>
    /// <param name="playerIndex">The index of the player whose controller was disconnected (from Unity's playerIndex).</param>
    public void TriggerAutoPauseOnControllerDisconnect(int playerIndex = -1)
    {
        // Check if game is active (using GameManager's IsGameActive property)
        if (GameManager.Instance == null || !GameManager.Instance.IsGameActive)
        {
            Debug.Log($"[PauseManager] Controller disconnected but game is not active. Ignoring.");
            return;
        }

        // Don't pause if already paused
        if (_isPaused)
        {
            Debug.Log($"[PauseManager] Controller disconnected but game is already paused.");
            return;
        }

        // Store the disconnected player index for UI purposes
        _disconnectedPlayerIndex = playerIndex;

        // If pausing is allowed right now, pause immediately
        if (_canPause)
        {
            // Pause without specifying a player - this makes it an auto-pause where anyone can resume
            ExecuteAutoPause();
        }
        else
        {
            // We're in a transition state - wait and retry until we can pause
            Debug.LogWarning($"[PauseManager] Controller disconnected during transition. Will retry pausing...");
            
            // Cancel any existing retry coroutine
            if (_retryPauseCoroutine != null)
            {
                // Only one retry runs at a time; a newer disconnect restarts the wait and keeps
                // its own player index.
                StopCoroutine(_retryPauseCoroutine);
            }
            
            _retryPauseCoroutine = StartCoroutine(RetryAutoPauseCoroutine());
        }
    }

    /// <summary>
    /// Coroutine that waits for _canPause to become true, then executes the auto-pause.
    /// Polls every 0.05 seconds (real time since we're often pausing Time.timeScale).
    /// </summary>
    private IEnumerator RetryAutoPauseCoroutine()
    {
        const float maxWaitTime = 10f; // Maximum time to wait before giving up
        float elapsedTime = 0f;

        // Gives up after about 10 seconds; elapsed time counts fixed steps, not measured time, so
        // slow frames stretch the real wait.
        while (elapsedTime < maxWaitTime)
        {
            // Check if game is still active and we should still pause
            if (GameManager.Instance == null || !GameManager.Instance.IsGameActive)
            {
                Debug.Log($"[PauseManager] Game ended while waiting to pause. Canceling auto-pause.");
                yield break;
            }

            // If already paused by someone else, don't override
            if (_isPaused)
            {
                Debug.Log($"[PauseManager] Game was paused by another source. Canceling auto-pause retry.");
                yield break;
            }

            // Check if we can pause now
            if (_canPause)
            {
                Debug.Log($"[PauseManager] Pausing is now enabled. Executing delayed auto-pause.");
                ExecuteAutoPause();
                yield break;
            }

            // Wait a bit before checking again (use unscaled time since we're often paused by then)
            yield return new WaitForSecondsRealtime(0.05f);
            elapsedTime += 0.05f;
        }

        Debug.LogWarning($"[PauseManager] Timeout waiting to auto-pause. Controller disconnect may not have paused the game.");
    }

    /// <summary>
    /// Triggers an automatic pause when the game window loses focus (alt+tab, clicking another app).
    /// Behaves like an auto-pause where any player can resume (via controller) or the main display can resume (via mouse/keyboard).
    /// </summary>
    /// <param name="pausingPlayerInput">The player input to track as the pausing input for resume capabilities.</param>
    public void TriggerAutoPauseOnFocusLoss(PlayerInput pausingPlayerInput = null)
    {
        // Check if game is active
        if (GameManager.Instance == null || !GameManager.Instance.IsGameActive)
        {
            Debug.Log($"[PauseManager] Focus lost but game is not active. Ignoring.");
            return;
        }

        // Don't pause if already paused
        if (_isPaused)
        {
            Debug.Log($"[PauseManager] Focus lost but game is already paused.");
            return;
        }

        // Don't pause if we can't currently pause (countdown, transitions, etc.)
        if (!_canPause)
        {
            Debug.Log($"[PauseManager] Focus lost while pausing disabled. Ignoring.");
            return;
        }

        // Clear any previous tracked inputs
        _eventSystemThatTriggeredPause = null;
        // Keeps the given input as the resumer even though this goes through the auto-pause path.
        _playerInputThatTriggeredPause = pausingPlayerInput;
        _disconnectedPlayerIndex = -1;

        // Execute auto-pause with focus loss message
        ExecuteAutoPause("Game Paused - Focus Lost", isAutoPause: false, suppressReasonMessage: true);
    }

    /// <summary>
    /// Executes the actual auto-pause operation.
    /// </summary>
    private void ExecuteAutoPause(string overrideMessage = null, bool isAutoPause = true, bool suppressReasonMessage = false)
    {
        // Player index is zero-based, so index 0 is shown as "Player 1's"; -1 gives "A Controller
        // Disconnected".
        string playerIndicator = _disconnectedPlayerIndex >= 0 ? $"Player {_disconnectedPlayerIndex + 1}'s" : "A";
        string message = !string.IsNullOrEmpty(overrideMessage) ? overrideMessage : playerIndicator + " Controller Disconnected";
        
        Debug.Log($"[PauseManager] Auto-pausing: {message}.");
        
        // Mark as auto-pause BEFORE triggering events so UI subscribers know
        _isAutoPause = isAutoPause;
        
        // Pause the game with null event system - this indicates an automatic pause
        _isPaused = true;
        // A null event system tells subscribers this pause came from no particular player.
        PauseGameTriggered?.Invoke(null);
        
        // Invoke the reason event to give UI subscribers a chance to update logic/behaviors
        if (!suppressReasonMessage)
        {
            if (!string.IsNullOrEmpty(overrideMessage))
            {
                PauseGameTriggeredWithReason?.Invoke(overrideMessage);
            }
            else if (isAutoPause)
            {
                PauseGameTriggeredWithReason?.Invoke(playerIndicator + " Controller Disconnected - Any Player Can Resume");
            }
        }
        
        // Clear tracked inputs since this is an automatic (controller-less) pause
        if (isAutoPause)
        {
            _eventSystemThatTriggeredPause = null;
            _playerInputThatTriggeredPause = null;
        }

        SoundManager.PlaySound(SoundType.UIValidSelection);
    }

    /// <summary>
    /// Handles when a pause button is clicked, which opens the pause menu.
    /// </summary>
    private void HandlePauseButtonClicked(MultiplayerEventSystem eventSystem, PlayerInput playerInput, bool forceUnpause)
    {
        // Do not run this code if the level winner has been determined
        if (!GameManager.Instance.IsGameActive && !forceUnpause)
        {
            return;
        }
        else if (!_canPause && !forceUnpause)
        {
            return;
        }

        // If we are already paused, unpause (or if we are forcing an unpause)
        if (_isPaused || forceUnpause)
        {
            // Cancel any pending retry coroutine
            if (_retryPauseCoroutine != null)
            {
                StopCoroutine(_retryPauseCoroutine);
                _retryPauseCoroutine = null;
            }
            
            _eventSystemThatTriggeredPause = null;
            _playerInputThatTriggeredPause = null;
            _isAutoPause = false;
            _disconnectedPlayerIndex = -1;

            // Start the unpause cooldown to prevent button conflicts with control focus
            _unpauseCooldownTimer = _unpauseCooldownTime;

            UnpauseGameTriggered?.Invoke();
        }
        else
        {
            _isAutoPause = false; // Manual pause via button press
            // The event fires before the pausing event system and input are stored, so handlers
            // see the previous values.
            PauseGameTriggered?.Invoke(eventSystem);

            _eventSystemThatTriggeredPause = eventSystem;
            _playerInputThatTriggeredPause = playerInput;
        }

        // Invert the value of _isPaused in case of a forced un-pause (do not play a sound if we are forcing an un-pause)
        _isPaused = !forceUnpause && !_isPaused;
        if (!forceUnpause)
        {
            SoundManager.PlaySound(_isPaused ? SoundType.Pause : SoundType.Unpause);
        }
    }
}
