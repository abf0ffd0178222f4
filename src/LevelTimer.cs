using System;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;

public class LevelTimer : MonoBehaviour
{
    [Header("UI Visuals")]
    [SerializeField]
    private TextMeshProUGUI _levelTimerText;
    [SerializeField]
    private GameObject _levelTimerContainer;

    private const float _timerWarningThresholdSeconds = 10f; // Start warning color at this point
    private const float _countdownSoundThresholdSeconds = 7f; // Start countdown beeping at this point
    private bool _isInWarningState = false;
    /// <summary>
    /// A value of -1 means no beep has played yet, so the first second that qualifies always
    /// sounds.
    /// </summary>
    private int _lastCountdownSecond = -1; // Track last second to trigger beep only once per second
    private readonly Color _defaultTimerColor = Color.black;
    private readonly Color _warningTimerColor = Color.red;

    [Header("Stopwatches")]
    [SerializeField]
    private StopwatchInstance _timeRemainingCountdownStopwatch;
    private bool _countdownStopwatchBeingUsedForCurrentLevel = false;
    [SerializeField]
    private StopwatchInstance _totalTimeEllapsed;
    [SerializeField]
    private StopwatchInstance _singlePlayerCompletionTimer;
    private bool _isSinglePlayerTimerActive = false;
    /// <summary>
    /// A countdown never starts below 10 seconds, whatever the level sets.
    /// </summary>
    private static readonly float _minimumStartingRoundTimeSeconds = 10f;

    /// <summary>
    /// Static and shared across instances; it is reset to zero at every round end.
    /// </summary>
    private static float _changeInDifficultyDueToRoundBeingLong = 0f;

    private int _lastDifficultyChangeThresholdIndex = -1;
    /// <summary>
    /// From 45 seconds of elapsed time, each full 15 seconds adds one 0.1 step. At 80 seconds the
    /// index is floor(35 / 15) = 2, so three steps have been applied in total since -1.
    /// </summary>
    private static readonly float _startDifficultyChangeAfterSeconds = 45f;
    private static readonly float _difficultyChangeTimeIntervalSeconds = 15f;
    private static readonly float _difficultyChangeIncrementAmount = 0.1f;

    // Focus loss handling
    private bool _countdownWasRunningBeforeFocusLost = false;
    private bool _totalTimerWasRunningBeforeFocusLost = false;
    private bool _singlePlayerTimerWasRunningBeforeFocusLost = false;
    private bool _stopwatchesPausedFromFocusLoss = false;

    public delegate void RoundTimerEnded();
    public static event RoundTimerEnded OnRoundTimerEnded;

    public delegate void DifficultyChangedViaTimeElapsed();
    public static event DifficultyChangedViaTimeElapsed OnDifficultyChangedViaTimeElapsed;

    public static LevelTimer Instance { get; private set; }

    public static float ChangeInDifficultyDueToRoundBeingLong
    {
        get { return _changeInDifficultyDueToRoundBeingLong; }
    }

    /// <summary>
    /// A duplicate destroys itself before it subscribes to anything in Start.
    /// </summary>
    private void Awake()
    {
        // Singleton pattern
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        DisableTimerDisplay();

        // These static events are subscribed to here and unsubscribed in OnDestroy. The lists must
        // stay in step, or a destroyed timer keeps receiving calls.
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += DisableTimerDisplay;
        LevelManager.OnWinConditionInitialized += InitializeTimeRemainingCountdownStopwatch;

        LevelManager.TriggerRoundStart += RoundStartedTrigger;
        PlayerManager.OnTriggerRoundEnd += HandleRoundEnded;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += HandleQuitToMainMenu;
        LevelManager.OnGameEndedExitToMainMenu += HandleQuitToMainMenu;

        PauseManager.PauseGameTriggered += HandleGamePaused;
        PauseManager.UnpauseGameTriggered += HandleGameUnpaused;
        ScoreManager.OnSuddenDeathToggled += HandleSuddenDeathToggled;
    }

    private void OnDestroy()
    {
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= DisableTimerDisplay;
        LevelManager.OnWinConditionInitialized -= InitializeTimeRemainingCountdownStopwatch;

        LevelManager.TriggerRoundStart -= RoundStartedTrigger;
        PlayerManager.OnTriggerRoundEnd -= HandleRoundEnded;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= HandleQuitToMainMenu;
        LevelManager.OnGameEndedExitToMainMenu -= HandleQuitToMainMenu;

        // Unsubscribe from pause events
        PauseManager.PauseGameTriggered -= HandleGamePaused;
        PauseManager.UnpauseGameTriggered -= HandleGameUnpaused;
        ScoreManager.OnSuddenDeathToggled -= HandleSuddenDeathToggled;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        HandleApplicationFocusChanged(hasFocus);
    }

    /// <summary>
    /// Pause(true) is mapped to losing focus, so both callbacks feed the same handler.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // OnApplicationPause(true) means the application is losing focus
        // OnApplicationPause(false) means the application is gaining focus
        HandleApplicationFocusChanged(!pauseStatus);
    }

    private void Update()
    {
        // Nothing advances or beeps while the round is off or movement is frozen.
        if (!LevelManager.Instance.RoundInProgress || LevelManager.Instance.MovementIsFrozen)
        {
            return;
        }

        // Handle countdown timer logic
        if (_countdownStopwatchBeingUsedForCurrentLevel)
        {
            UpdateTimerDisplay();
            
            float remainingSeconds = _timeRemainingCountdownStopwatch.GetMillisecondsForDisplay / 1000f;
            if (remainingSeconds <= _timerWarningThresholdSeconds && remainingSeconds > 0)
            {
                if (!_isInWarningState)
                {
                    _isInWarningState = true;
                    _levelTimerText.color = _warningTimerColor;
                }
                
                // Play countdown beeps when 7 seconds or less remain
                if (remainingSeconds <= _countdownSoundThresholdSeconds)
                {
                    // CeilToInt makes 6.3 seconds show as 7. The check below only allows 6 down to
                    // 0, so the first beep happens at 6 and seconds 1 and 2 play the end sound.
                    int currentSecond = Mathf.CeilToInt(remainingSeconds);
                    
                    // Check if we've crossed into a new second
                    if (currentSecond != _lastCountdownSecond && currentSecond >= 0 && currentSecond <= 6)
                    {
                        _lastCountdownSecond = currentSecond;
                        
                        // Play final sound on 1 and 2 seconds, countdown sound on other seconds
                        if (currentSecond == 1 || currentSecond == 2)
                        {
                            SoundManager.PlaySound(SoundType.CountdownEnd);
                        }
                        else
                        {
                            SoundManager.PlaySound(SoundType.CountdownBuildup);
                        }
                    }
                }
            }
            else if (_isInWarningState && remainingSeconds > _timerWarningThresholdSeconds)
            {
                _isInWarningState = false;
                _levelTimerText.color = _defaultTimerColor;
                _lastCountdownSecond = -1; // Reset countdown tracking
            }
            
            // The countdown is switched off before the event is raised, so later frames do not
            // fire it again.
            if (_timeRemainingCountdownStopwatch.GetMillisecondsForDisplay <= 0)
            {
                _countdownStopwatchBeingUsedForCurrentLevel = false;
                _timeRemainingCountdownStopwatch.StopStopwatch();
                _isInWarningState = false;
                _levelTimerText.color = _defaultTimerColor; // Reset to default color when timer ends
                _lastCountdownSecond = -1; // Reset countdown tracking
                OnRoundTimerEnded?.Invoke();
            }
        }
        // Handle single player completion timer (when not using countdown)
        else if (_isSinglePlayerTimerActive && PlayerManager.Instance.PlayerCount == 1)
        {
            UpdateTimerDisplay();
        }

        // Handle difficulty change based on time elapsed
        if (PlayerManager.Instance.PlayerTeamMode != PlayerTeamMode.FullCoop
            && LevelManager.Instance.CurrentLevelWinCondition != LevelWinCondition.EarnMostPointsTimed) // Check "time elapsed" only matters for Survive and DefeatNonPlayerHealths levels
        {
            float secondsElapsed = _totalTimeEllapsed.GetMillisecondsForDisplay / 1000f;
            if (secondsElapsed >= _startDifficultyChangeAfterSeconds)
            {
                int thresholdIndex = Mathf.FloorToInt((secondsElapsed - _startDifficultyChangeAfterSeconds) / _difficultyChangeTimeIntervalSeconds);
                if (thresholdIndex > _lastDifficultyChangeThresholdIndex)
                {
                    // Applying every step crossed covers frames that skip past more than one
                    // 15-second boundary.
                    int stepsCrossed = thresholdIndex - _lastDifficultyChangeThresholdIndex;
                    // The change is positive for Survive and negative for other conditions.
                    _changeInDifficultyDueToRoundBeingLong += stepsCrossed * _difficultyChangeIncrementAmount * (LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.Survive ? 1 : -1); // Positive if survive, negative if DefeatNonPlayerHealths (times until defeat all health sources would get higher)
                    _lastDifficultyChangeThresholdIndex = thresholdIndex;
                    OnDifficultyChangedViaTimeElapsed?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Resets the visuals, then shows either the countdown, the count-up timer for a single player,
    /// or nothing.
    /// </summary>
    private void InitializeTimeRemainingCountdownStopwatch(LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel)
    {
        _countdownStopwatchBeingUsedForCurrentLevel = ShouldLevelCountdownTimerBeUsed(levelWinCondition);

        // Reset timer visual state
        _isInWarningState = false;
        _lastCountdownSecond = -1;
        if (_levelTimerText != null)
        {
            _levelTimerText.color = _defaultTimerColor;
        }

        bool isSinglePlayerMode = PlayerManager.Instance.PlayerCount == 1;

        // Disable timer display if no timer is needed for this level/mode combination
        if (!_countdownStopwatchBeingUsedForCurrentLevel && !isSinglePlayerMode)
        {
            DisableTimerDisplay();
            return;
        }

        // Handle countdown timer display
        if (_countdownStopwatchBeingUsedForCurrentLevel)
        {
            long adjustedMilliseconds = Mathf.RoundToInt(Mathf.Max(maxTimerSecondsCurrentLevel, _minimumStartingRoundTimeSeconds) * 1000);
            _timeRemainingCountdownStopwatch.PrepForCountdownWithoutStarting(adjustedMilliseconds);
            _levelTimerContainer.SetActive(true);
            UpdateTimerDisplay();
        }
        // Handle single player completion timer display
        else if (isSinglePlayerMode)
        {
            _levelTimerContainer.SetActive(true);
            // The completion timer starts with the round, so it shows zero until then.
            _singlePlayerCompletionTimer.ResetStopwatch();
            _levelTimerText.text = _singlePlayerCompletionTimer.GetTimeForDisplayAsString(false, true, false);
        }
    }

    private bool ShouldLevelCountdownTimerBeUsed(LevelWinCondition levelWinCondition)
    {
        if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop)
        {
            if (levelWinCondition == LevelWinCondition.DefeatNonPlayerHealths)
            {
                return false; // No timer for full coop defeat levels
            }
            
            return true; // Countdown timer used for all other full coop situations
        }

        return levelWinCondition == LevelWinCondition.EarnMostPointsTimed; // Countdown timer only used if EarnMostPoints gamemode
    }

    private void RoundStartedTrigger()
    {
        ToggleStopwatchesRunning(true);
        
        // Start single player completion timer if applicable
        if (PlayerManager.Instance.PlayerCount == 1 && ShouldTrackSinglePlayerTime())
        {
            _singlePlayerCompletionTimer.StartStopwatch(true);
            _isSinglePlayerTimerActive = true;
        }
    }

    private void ToggleStopwatchesRunning(bool isRunning)
    {
        if (isRunning)
        {
            if (_countdownStopwatchBeingUsedForCurrentLevel)
            {
                _timeRemainingCountdownStopwatch.StartStopwatch();
            }
            // The true argument is passed only outside full co-op; it is not passed when resuming
            // after a pause.
            _totalTimeEllapsed.StartStopwatch(!PlayerManager.Instance.PlayerTeamMode.Equals(PlayerTeamMode.FullCoop));
        }
        else
        {
            if (_countdownStopwatchBeingUsedForCurrentLevel)
            {
                _timeRemainingCountdownStopwatch.StopStopwatch();
            }
            _totalTimeEllapsed.StopStopwatch();
        }
    }

    private bool ShouldTrackSinglePlayerTime()
    {
        LevelWinCondition winCondition = LevelManager.Instance.CurrentLevelWinCondition;
        return winCondition == LevelWinCondition.Survive || 
               winCondition == LevelWinCondition.DefeatNonPlayerHealths ||
               winCondition == LevelWinCondition.ReachPointTotal ||
               winCondition == LevelWinCondition.EarnMostPointsTimed;
    }

    /// <summary>
    /// Gets the single player completion time in seconds
    /// </summary>
    public float GetSinglePlayerCompletionTime()
    {
        return _singlePlayerCompletionTimer.GetMillisecondsElapsed / 1000f;
    }

    /// <summary>
    /// Stops the single player completion timer (called when level is completed)
    /// </summary>
    public void StopSinglePlayerTimer()
    {
        if (_isSinglePlayerTimerActive)
        {
            _singlePlayerCompletionTimer.StopStopwatch();
            _isSinglePlayerTimerActive = false;
        }
    }

    /// <summary>
    /// This adds to the countdown to add to the current time remaining. It will not add to the count up timer on single-player completion-based levels.
    /// </summary>
    public void AddTimeToCountdown(float seconds)
    {
        long milliseconds = Mathf.RoundToInt(seconds * 1000);
        _timeRemainingCountdownStopwatch.AdjustCountdownTime(milliseconds);
        UpdateTimerDisplay();
    }

    /// <summary>
    /// This removes from the countdown to remove from the current time remaining. It will not remove from the count up timer on single-player completion-based levels.
    /// </summary>
    public void RemoveTimeFromCountdown(float seconds)
    {
        long milliseconds = Mathf.RoundToInt(seconds * 1000);
        _timeRemainingCountdownStopwatch.AdjustCountdownTime(-milliseconds);
        UpdateTimerDisplay();
    }

    /// <summary>
    /// Gets the total time elapsed in seconds from the total elapsed time stopwatch.
    /// </summary>
    public float TotalTimeElapsedSeconds
    {
        get
        {
            if (_totalTimeEllapsed != null)
            {
                return _totalTimeEllapsed.GetMillisecondsElapsed / 1000f;
            }
            return 0f;
        }
    }

    /// <summary>
    /// The defaults allow this to be called with no winner, which is how quitting to the menu
    /// reuses it.
    /// </summary>
    private void HandleRoundEnded(int winnerIndex = -1, PlayerTeamMode playerTeamMode = PlayerTeamMode.NoTeamsCompete)
    {
        // Difficulty added by a long round never carries into the next round.
        _changeInDifficultyDueToRoundBeingLong = 0f;
        _lastDifficultyChangeThresholdIndex = -1;

        ToggleStopwatchesRunning(false);

        // Reset timer visual state
        _isInWarningState = false;
        _lastCountdownSecond = -1;
        if (_levelTimerText != null)
        {
            _levelTimerText.color = _defaultTimerColor;
        }
    }

    private void HandleQuitToMainMenu()
    {
        HandleRoundEnded();
    }

    private void HandleGamePaused(MultiplayerEventSystem eventSystem)
    {
        if (_countdownStopwatchBeingUsedForCurrentLevel)
        {
            _timeRemainingCountdownStopwatch.StopStopwatch();
        }
        _totalTimeEllapsed.StopStopwatch();
        
        if (_isSinglePlayerTimerActive)
        {
            _singlePlayerCompletionTimer.StopStopwatch();
        }
    }

    private void HandleGameUnpaused()
    {
        if (LevelManager.Instance.RoundInProgress)
        {
            if (_countdownStopwatchBeingUsedForCurrentLevel)
            {
                _timeRemainingCountdownStopwatch.StartStopwatch();
            }
            _totalTimeEllapsed.StartStopwatch();
            
            if (_isSinglePlayerTimerActive)
            {
                _singlePlayerCompletionTimer.StartStopwatch();
            }
        }
    }

    private void UpdateTimerDisplay()
    {
        if (_countdownStopwatchBeingUsedForCurrentLevel)
        {
            _levelTimerText.text = _timeRemainingCountdownStopwatch.GetTimeForDisplayAsString(false, true, false);
        }
        else if (_isSinglePlayerTimerActive && PlayerManager.Instance.PlayerCount == 1)
        {
            _levelTimerText.text = _singlePlayerCompletionTimer.GetTimeForDisplayAsString(false, true, false);
        }
        else
        {
            // This branch shows the countdown text even when the countdown is not in use.
            _levelTimerText.text = _timeRemainingCountdownStopwatch.GetTimeForDisplayAsString(false, true, false);
        }
    }

    private void DisableTimerDisplay()
    {
        // This can run before any level is set up, because Start calls it.
        _levelTimerContainer.SetActive(false);

        // Reset timer visual state
        _isInWarningState = false;
        _lastCountdownSecond = -1;
        if (_levelTimerText != null)
        {
            _levelTimerText.color = _defaultTimerColor;
        }
    }

    private void HandleSuddenDeathToggled(bool suddenDeathActive)
    {
        if (suddenDeathActive)
        {
            _levelTimerContainer.SetActive(false);
        }
    }

    private void HandleApplicationFocusChanged(bool hasFocus)
    {
        // Ignores callbacks outside play mode and while this component is disabled.
        if (!Application.isPlaying || !enabled)
            return;

        if (!hasFocus)
        {
            // Pause and focus loss can both arrive; a second call keeps what the first one recorded.
            if (_stopwatchesPausedFromFocusLoss)
                return;

            // Application is losing focus - record stopwatch state and pause if running
            _stopwatchesPausedFromFocusLoss = false;

            // Handle countdown stopwatch
            if (_countdownStopwatchBeingUsedForCurrentLevel && _timeRemainingCountdownStopwatch != null)
            {
                _countdownWasRunningBeforeFocusLost = _timeRemainingCountdownStopwatch.IsStopwatchRunning;
                if (_countdownWasRunningBeforeFocusLost)
                {
                    _timeRemainingCountdownStopwatch.StopStopwatch();
                    _stopwatchesPausedFromFocusLoss = true;
                }
            }
            else
            {
                _countdownWasRunningBeforeFocusLost = false;
            }

            // Handle total elapsed time stopwatch
            if (_totalTimeEllapsed != null)
            {
                _totalTimerWasRunningBeforeFocusLost = _totalTimeEllapsed.IsStopwatchRunning;
                if (_totalTimerWasRunningBeforeFocusLost)
                {
                    _totalTimeEllapsed.StopStopwatch();
                    _stopwatchesPausedFromFocusLoss = true;
                }
            }
            else
            {
                _totalTimerWasRunningBeforeFocusLost = false;
            }

            // Handle single-player completion timer
            if (_isSinglePlayerTimerActive && _singlePlayerCompletionTimer != null)
            {
                _singlePlayerTimerWasRunningBeforeFocusLost = _singlePlayerCompletionTimer.IsStopwatchRunning;
                if (_singlePlayerTimerWasRunningBeforeFocusLost)
                {
                    _singlePlayerCompletionTimer.StopStopwatch();
                    _stopwatchesPausedFromFocusLoss = true;
                }
            }
            else
            {
                _singlePlayerTimerWasRunningBeforeFocusLost = false;
            }
            
            // Trigger auto-pause if not already paused
            // Skip auto-pause in Unity Editor for easier testing
            if (!Application.isEditor && 
                PauseManager.Instance != null && 
                !PauseManager.Instance.IsPaused && 
                LevelManager.Instance != null && 
                LevelManager.Instance.RoundInProgress)
            {
                // Use the first player's input for auto-pause
                var playerInput = PlayerManager.Instance?.GetPlayerInputAtIndex(0);
                PauseManager.Instance.TriggerAutoPauseOnFocusLoss(playerInput);
            }
        }
        else
        {
            // Application is regaining focus - selectively restart only what was running before focus loss
            // But only if we paused due to focus loss, not manually
            if (_stopwatchesPausedFromFocusLoss && 
                LevelManager.Instance != null && 
                LevelManager.Instance.RoundInProgress && 
                (PauseManager.Instance == null || !PauseManager.Instance.IsPaused))
            {
                // Restart countdown stopwatch if it was running before focus loss
                if (_countdownWasRunningBeforeFocusLost && _countdownStopwatchBeingUsedForCurrentLevel)
                {
                    _timeRemainingCountdownStopwatch.StartStopwatch();
                }

                // Restart total elapsed stopwatch if it was running before focus loss
                if (_totalTimerWasRunningBeforeFocusLost)
                {
                    _totalTimeEllapsed.StartStopwatch();
                }

                // Restart single-player timer if it was running before focus loss
                if (_singlePlayerTimerWasRunningBeforeFocusLost && _isSinglePlayerTimerActive)
                {
                    _singlePlayerCompletionTimer.StartStopwatch();
                }

                // Reset the focus loss tracking variables
                _countdownWasRunningBeforeFocusLost = false;
                _totalTimerWasRunningBeforeFocusLost = false;
                _singlePlayerTimerWasRunningBeforeFocusLost = false;
                _stopwatchesPausedFromFocusLoss = false;
            }
            else
            {
                // Reset focus loss state even if we don't restart anything
                ResetFocusLossState();
            }
        }
    }

    private void ResetFocusLossState()
    {
        _countdownWasRunningBeforeFocusLost = false;
        _totalTimerWasRunningBeforeFocusLost = false;
        _singlePlayerTimerWasRunningBeforeFocusLost = false;
        _stopwatchesPausedFromFocusLoss = false;
    }
}
