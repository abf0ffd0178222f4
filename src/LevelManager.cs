/*
 * Drives the game's level flow as one instance that survives scene loads: at game start it builds
 * a planet play order and a level order per planet, and at each round end it shows the result,
 * then either loads the next level scene or, in FullCoop, raises events to play again on the same
 * planet. Round end runs HandleRoundEnding, RoundEndingSpecialEffects, PrepTransitionToNextLevel,
 * LoadNextLevel and LoadLevel, and the scene load comes back through OnSceneLoaded, which reads
 * the level's settings and runs the Ready/Go start. Versus play ends once a player reaches
 * RoundsToPlay wins, and single-player rounds update saved records.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Raised when a FullCoop round ends and play stays on the current planet; the next-round event
    /// follows after a short wait in PrepTransitionToNextLevel.
    /// </summary>
    public delegate void TriggerCoopRoundEndedStayingOnSamePlanet();
    public static event TriggerCoopRoundEndedStayingOnSamePlanet OnTriggerCoopRoundEndedStayingOnSamePlanet;
    public delegate void TriggerCoopReadyToSetupNextRoundOnSamePlanet();
    public static event TriggerCoopReadyToSetupNextRoundOnSamePlanet OnTriggerCoopReadyToSetupNextRoundOnSamePlanet;
    /// <summary>
    /// Raised with the level's final win condition and timer length, after either scene settings or
    /// coop round settings have been applied.
    /// </summary>
    public delegate void WinConditionInitialized(LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel);
    public static event WinConditionInitialized OnWinConditionInitialized;
    public delegate void GameEndedExitToMainMenu();
    public static event GameEndedExitToMainMenu OnGameEndedExitToMainMenu;
    public delegate void GameRestarted();
    public static event GameRestarted OnGameRestarted;
    /// <summary>
    /// isGameStart is true only for the first planet chosen in HandleGameStarting; later planet
    /// advances in LoadNextLevel pass false.
    /// </summary>
    public delegate void PlanetRegionChanged(PlanetRegionName newPlanetRegion, bool isGameStart);
    public static event PlanetRegionChanged OnPlanetRegionChanged;
    [Header("General Level Management")]
    [SerializeField] List<LevelRegionSO> _allLevelRegions;
    [SerializeField] PlanetRegionNameDataSO _planetRegionNameDataSO;
    /// <summary>
    /// Names of scenes that have been left, added in LoadLevel and LoadVersusModeGameEndScene;
    /// emptied at game start and replaced on exit to the main menu.
    /// </summary>
    HashSet<string> _playedLevels = new HashSet<string>();
    string _currentLevelName;
    PlanetRegionName _currentRegion;
    /// <summary>
    /// Position within _levelIndicesInCurrentRegion, not a level number; it is -1 before a planet's
    /// first level so the increment in LoadNextLevel lands on 0. In debug replay it holds the level
    /// index directly.
    /// </summary>
    int _currentLevelIndex;

    // New record tracking
    bool _isNewRecord;
    float _completionTime;
    int _finalScore;
    bool _wasRoundSkipped;

    #region Debug
    [Header("DEBUG Level Selection")]
    [SerializeField] bool _replaySameLevelEndlesslyDEBUG = false;
    [SerializeField] PlanetRegionName _planetRegionReplayDEBUG;
    [SerializeField] int _levelNameNumberReplayDEBUG;
    /// <summary>
    /// True only when both the inspector flag and the global debug switch are on.
    /// </summary>
    bool ReplaySameLevelEndlesslyDEBUG
    {
        get
        {
            return _replaySameLevelEndlesslyDEBUG && DebugGlobals.LevelManagerShouldUseDebugSettingsForStartingAndLooping;
        }
    }
    /// <summary>
    /// Set through SetReplayCurrentLevel; while on, LoadNextLevel reloads the same level once its
    /// winner check has found no winner.
    /// </summary>
    bool _isReplayingCurrentLevel = false;
    #endregion

    LevelWinCondition _currentLevelWinCondition;
    /// <summary>
    /// Returns a new array on each call, so callers cannot change the serialized list through it.
    /// </summary>
    public LevelRegionSO[] AllLevelRegions
    {
        get
        {
            return _allLevelRegions.ToArray();
        }
    }
    int _roundsPlayed;
    #region ProgressingThroughLevelOrder
    int _currentPlanetIndex;
    /// <summary>
    /// Planets in the order they will be played, rebuilt in HandleGameStarting; LoadNextLevel walks
    /// it and wraps back to the start.
    /// </summary>
    List<PlanetRegionName> _planetPlayOrder = new List<PlanetRegionName>();
    HashSet<PlanetRegionName> _playedPlanets = new HashSet<PlanetRegionName>();
    /// <summary>
    /// Level indices of the current planet in play order, shuffled when the ruleset asks;
    /// _currentLevelIndex selects an entry.
    /// </summary>
    List<int> _levelIndicesInCurrentRegion = new List<int>();
    /// <summary>
    /// Set in PrepTransitionToNextLevel when a FullCoop round is the planet's last; it sends play
    /// down the scene-loading path and makes LoadNextLevel move on to the next planet.
    /// </summary>
    bool _coopRougeTransitionToNewPlanet = false;

    /// <summary>
    /// Maps the play position to a real level index, e.g. list [2, 0, 1] with _currentLevelIndex 1
    /// gives level 0. Valid only while _currentLevelIndex is within the list's range.
    /// </summary>
    int CurrentLevelIndexRandomOrderAdjusted
    {
        get
        {
            return _levelIndicesInCurrentRegion[_currentLevelIndex];
        }
    }
    /// <summary>
    /// Debug replay uses _currentLevelIndex as the level index itself, bypassing the shuffled
    /// mapping.
    /// </summary>
    int CurrentLevelIndexToUseTakingDebugIntoAccount
    {
        get
        {
            return ReplaySameLevelEndlesslyDEBUG ? _currentLevelIndex : CurrentLevelIndexRandomOrderAdjusted;
        }
    }

    public PlanetRegionName CurrentRegion
    {
        get
        {
            return _currentRegion;
        }
    }

    public int CurrentLevelIndex
    {
        get
        {
            return CurrentLevelIndexToUseTakingDebugIntoAccount;
        }
    }

    /// <summary>
    /// Takes the first non-null entry for the region, and falls back to the enum name when the data
    /// asset is missing or empty, no entry matches, or the matched name is blank.
    /// </summary>
    string GetPlanetDisplayName(PlanetRegionName region)
    {
        if (_planetRegionNameDataSO == null)
        {
            return region.ToString();
        }

        PlanetRegionNameData[] data = _planetRegionNameDataSO.Data;
        if (data == null || data.Length == 0)
        {
            return region.ToString();
        }

        PlanetRegionNameData match = null;
        for (int i = 0; i < data.Length; i++)
        {
            PlanetRegionNameData entry = data[i];
            if (entry == null) continue;

            if (entry.PlanetRegion == region)
            {
                match = entry;
                break;
            }
        }

        if (match == null || string.IsNullOrWhiteSpace(match.Name))
        {
            return region.ToString();
        }

        return match.Name;
    }

    /// <summary>
    /// Builds "&lt;planet&gt; - Level &lt;n&gt;" with n one-based, e.g. index 2 gives "Level 3"; a
    /// negative index leaves just the planet name.
    /// </summary>
    public string GetCurrentLevelDisplayName()
    {
        string planetName = GetPlanetDisplayName(_currentRegion);
        if (string.IsNullOrWhiteSpace(planetName))
        {
            planetName = _currentRegion.ToString();
        }

        int displayLevelNumber = CurrentLevelIndex + 1;
        if (displayLevelNumber <= 0)
        {
            return planetName;
        }

        return $"{planetName} - Level {displayLevelNumber}";
    }

    /// <summary>
    /// Hides the intro holder instead of showing an empty label when no name is available.
    /// </summary>
    void ShowLevelIntroText()
    {
        string levelDisplayName = GetCurrentLevelDisplayName();
        if (string.IsNullOrWhiteSpace(levelDisplayName))
        {
            _levelIntroTextWithHolder.ToggleActiveState(false);
            return;
        }

        _levelIntroTextWithHolder.EnableAndAssignText(levelDisplayName);
    }

    #endregion

    public static LevelManager Instance { get; private set; }

    #region UIComponents

    [Header("UI Components")]
    [SerializeField] UITextWithHolder _readyGoTextWithHolder;
    [SerializeField] MMF_Player _readyGoTextWithHolderFeedback;
    [SerializeField] UITextWithHolder _levelIntroTextWithHolder;
    [SerializeField] UITextWithHolder _roundEndedTextWithHolder;
    [SerializeField] MMF_Player _roundEndedTextWithHolderFeedback;
    [SerializeField] UITextWithHolder _roundEndedScoreText;

    /// <summary>
    /// Waits one frame after enabling the text before playing its feedback, the same order
    /// RoundEndingSpecialEffects uses.
    /// </summary>
    public IEnumerator DisplayVictoryMessage(string messageKey, Color winnerColor)
    {
        _roundEndedTextWithHolder.EnableAndAssignText(messageKey, winnerColor);

        yield return null;

        _roundEndedTextWithHolderFeedback.PlayFeedbacks();
    }

    public void HideVictoryMessage()
    {
        _roundEndedTextWithHolder.ToggleActiveState(false);
    }

    #endregion

    /// <summary>
    /// Round-start cue raised by HandleLevelStartUI at "Go!", the moment movement unfreezes.
    /// </summary>
    public static event System.Action TriggerRoundStart;
    public static event System.Action TriggerRoundStartScreenTransition;
    /// <summary>
    /// Starts the fade-out; callers then poll ScreenTransitionEffectsManager.ScreenIsFullyFadedOut
    /// before changing scenes.
    /// </summary>
    public static event System.Action TriggerRoundEndScreenTransition;
    /// <summary>
    /// Raised once the screen is fully faded out, one frame before the next scene load begins.
    /// </summary>
    public static event System.Action TriggerFullyFadedOutPreNewSceneLoad;
    private void Awake()
    {
        // A second LevelManager from a later scene destroys itself and returns before subscribing,
        // so each event is handled by one instance only.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Each overlay text starts hidden with its material initialized once, since this object
        // persists across scenes.
        _readyGoTextWithHolder.ToggleActiveState(false);
        _readyGoTextWithHolder.InitializeMaterial();

        _levelIntroTextWithHolder.ToggleActiveState(false);
        _levelIntroTextWithHolder.InitializeMaterial();

        _roundEndedTextWithHolder.ToggleActiveState(false);
        _roundEndedTextWithHolder.InitializeMaterial();
        _roundEndedScoreText.ToggleActiveState(false);
        _roundEndedScoreText.InitializeMaterial();

        // These subscriptions wire the whole loop: game start, scene loads, round ends, pause-menu
        // actions, join-menu navigation, versus-end choices and coop round setup.
        PlayerJoinManager.GameStartTriggered += HandleGameStarting;
        SceneManager.sceneLoaded += OnSceneLoaded;
        PlayerManager.OnTriggerRoundEnd += HandleRoundEnding;
        // Leaving through the pause menu both clears replay mode and runs ExitToMainMenu, as two
        // handlers on the same event.
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += ResetReplayMode;
        PauseMenuUIManager.OnPauseMenuTriggeredSkipLevel += HandleSkipLevel;
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered += PlayerJoinMenuGoingBackOneMenu;
        PlayerJoinManager.PlayerJoinManagerOpened += OpenPlayerJoinMenu;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += ExitToMainMenu;
        VersusEndedUIManager.OnVersusEndedSelectionMade += VersusEndSelectionMade;
        CoopRougeManager.OnFinishedInitializingNextRound += UpdateSceneSettingsCoopRougeMode;
    }

    void OnDestroy()
    {
        // Only the registered instance subscribed in Awake, so a destroyed duplicate has nothing
        // to remove.
        if (Instance != this)
        {
            return;
        }


        PlayerJoinManager.GameStartTriggered -= HandleGameStarting;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= ResetReplayMode;
        PauseMenuUIManager.OnPauseMenuTriggeredSkipLevel -= HandleSkipLevel;
        PlayerManager.OnTriggerRoundEnd -= HandleRoundEnding;
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered -= PlayerJoinMenuGoingBackOneMenu;
        PlayerJoinManager.PlayerJoinManagerOpened -= OpenPlayerJoinMenu;
        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= ExitToMainMenu;
        VersusEndedUIManager.OnVersusEndedSelectionMade -= VersusEndSelectionMade;
        CoopRougeManager.OnFinishedInitializingNextRound -= UpdateSceneSettingsCoopRougeMode;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (GameManager.Instance.IsGameActive)
        {
            // The _VersusEnd check comes first so the end scene gets its own start sequence in
            // every team mode.
            if (scene.name.EndsWith("_VersusEnd"))
            {
                StartCoroutine(HandleVersusEndLevelStart());
                return;
            }

            // FullCoop gets its level setup and start cue from CoopRougeManager through
            // UpdateSceneSettingsCoopRougeMode rather than from the scene load.
            if (PlayerManager.Instance.PlayerTeamMode != PlayerTeamMode.FullCoop)
            {
                UpdateSceneSpecificReferencesVersusMode();
                ShowLevelIntroText();
                StartCoroutine(HandleLevelStartUI(true));
            }
        }
        else
        {
            // Reaching the main menu with no game running clears the freeze set by
            // TransitionBackToMainMenu.
            if (scene.name == "MainMenu")
            {
                _movementIsFrozen = false;
            }
        }

    }

    void PlayerJoinMenuGoingBackOneMenu(bool pullUpVersusRulesetMenu)
    {
        // Only going back to the ruleset menu freezes movement; false leaves the flag as it is.
        if (pullUpVersusRulesetMenu)
        {
            _movementIsFrozen = true;
        }
    }

    void OpenPlayerJoinMenu()
    {
        _movementIsFrozen = false;
    }

    /// <summary>
    /// Resets per-game state, builds the planet order, then reuses PrepTransitionToNextLevel to
    /// load the first level. In FullCoop _roundsPlayed is 0 here, so IsFinalCoopRoundOnPlanet is
    /// true and the scene-loading path is taken.
    /// </summary>
    void HandleGameStarting()
    {
        ResetPlayedLevels();
        _roundsPlayed = 0;
        _wasRoundSkipped = false;
        _playedPlanets.Clear();
        ResetReplayMode();

        //prep play order
        PlanetRegionName selectedStartingPlanetRegion = _planetRegionNameDataSO.
                                                            GetData(GameManager.Instance
                                                            .CurrentRuleset.PlanetRegionNameDataSOIntSelected).PlanetRegion;

        

        // Unlocked planets in data order, without the Random entry.
        _planetPlayOrder = _planetRegionNameDataSO.GetUnlockedAssetDataList()
            .Where(data => data.PlanetRegion != PlanetRegionName.Random)
            .Select(data => data.PlanetRegion)
            .ToList();

        // A Random selection picks any unlocked planet; a selection that is not unlocked is
        // replaced the same way, with a warning.
        if (selectedStartingPlanetRegion == PlanetRegionName.Random)
        {
            int randomIndex = UnityEngine.Random.Range(0, _planetPlayOrder.Count);
            selectedStartingPlanetRegion = _planetPlayOrder[randomIndex];
        }

        if (!_planetPlayOrder.Contains(selectedStartingPlanetRegion))
        {
            Debug.LogWarning($"Starting planet {selectedStartingPlanetRegion} is not unlocked. Defaulting to random unlocked planet.");
            int randomIndex = UnityEngine.Random.Range(0, _planetPlayOrder.Count);
            selectedStartingPlanetRegion = _planetPlayOrder[randomIndex];
        }

        // Rotates the list so the start planet comes first and the rest keep their cyclic order,
        // e.g. [A, B, C, D] starting at C becomes [C, D, A, B].
        int startingPlanetIndex = _planetPlayOrder.IndexOf(selectedStartingPlanetRegion);
        if (startingPlanetIndex >= 0)
        {
            _planetPlayOrder = _planetPlayOrder.Skip(startingPlanetIndex)
                .Concat(_planetPlayOrder.Take(startingPlanetIndex))
                .ToList();
        }

        // Shuffles only the entries after the first, so the chosen start planet stays first, e.g.
        // [C, D, A, B] may become [C, A, B, D].
        if (GameManager.Instance.CurrentRuleset.RandomizePlanetOrder && _planetPlayOrder.Count > 1)
        {
            PlanetRegionName startingPlanet = _planetPlayOrder[0];
            List<PlanetRegionName> randomizedRemainder = _planetPlayOrder.Skip(1).ToList();
            randomizedRemainder.ShuffleList();
            _planetPlayOrder = new List<PlanetRegionName>() { startingPlanet };
            _planetPlayOrder.AddRange(randomizedRemainder);
        }

        _currentPlanetIndex = 0;
        _currentRegion = _planetPlayOrder[_currentPlanetIndex];
        // Listeners hear the first planet with isGameStart true before any level has loaded.
        OnPlanetRegionChanged?.Invoke(_currentRegion, true);
        _coopRougeTransitionToNewPlanet = false;
        // Leaves _currentLevelIndex at -1, or at the debug level, so LoadNextLevel's first
        // increment selects the first entry.
        SetLevelOrderForCurrentRegion();

        StartCoroutine(PrepTransitionToNextLevel());
    }

    /// <summary>
    /// Builds 0 to LevelCount-1 for the current planet, e.g. LevelCount 4 gives [0, 1, 2, 3],
    /// shuffled when the ruleset asks, like [3, 1, 0, 2].
    /// </summary>
    void SetLevelOrderForCurrentRegion()
    {
        _levelIndicesInCurrentRegion = new List<int>();
        int levelCount = _allLevelRegions[(int)_currentRegion].LevelCount;
        for (int i = 0; i < levelCount; i++)
        {
            _levelIndicesInCurrentRegion.Add(i);
        }

        if (GameManager.Instance.CurrentRuleset.RandomizeLevelOrder)
        {
            _levelIndicesInCurrentRegion.ShuffleList<int>();
        }

        // The debug level number is one-based, so 3 gives index 2; otherwise -1 waits for
        // LoadNextLevel's increment.
        _currentLevelIndex = ReplaySameLevelEndlesslyDEBUG ? _levelNameNumberReplayDEBUG - 1 : -1;
        if (ReplaySameLevelEndlesslyDEBUG) _currentRegion = _planetRegionReplayDEBUG;
    }

    /// <summary>
    /// Logs every player's score, then hands off to the round-end coroutine.
    /// </summary>
    void HandleRoundEnding(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        Debug.Log($"===== HandleRoundEnding() called ===== Winner: Player {winnerIndex}, TeamMode: {playerTeamMode}");

        // Log current scores for debugging
        if (GameManager.Instance?.ScoreManager != null && PlayerManager.Instance != null)
        {
            for (int i = 0; i < PlayerManager.Instance.PlayerCount; i++)
            {
                int score = GameManager.Instance.ScoreManager.GetScore(i);
                Debug.Log($"  Player {i} current score: {score}");
            }
        }

        StartCoroutine(RoundEndingSpecialEffects(winnerIndex, playerTeamMode));
    }

    void HandleSkipLevel()
    {
        // Only a round in progress can be skipped; RoundEndingSpecialEffects clears
        // RoundInProgress, so repeated skips during the end sequence do nothing.
        if (!RoundInProgress)
        {
            Debug.LogWarning("Skip Level: No round in progress");
            return;
        }

        Debug.Log("===== Skip Level triggered - ending round with no winner =====");
        // Read later by CheckAndSaveNewRecord and GetSinglePlayerVictoryText; the latter and each
        // game start clear it, so a skipped single-player round shows a draw and saves no record.
        _wasRoundSkipped = true;
        // Winner index -1 means no winner, which RoundEndingSpecialEffects shows as a draw when
        // more than one player is in the game.
        PlayerManager.Instance.TriggerRoundEndManually(-1);
    }

    /// <summary>
    /// Shows the round result, waits 2.75 seconds of real time so the time scale does not stretch
    /// it, then starts the next transition.
    /// </summary>
    IEnumerator RoundEndingSpecialEffects(int winnerIndex, PlayerTeamMode playerTeamMode)
    {
        // Cleared first so HandleSkipLevel ignores input during the result display.
        RoundInProgress = false;

        // Check for new record BEFORE calling PrepTransitionToNextLevel
        CheckAndSaveNewRecord();

        // CheckAndSaveNewRecord ran before the text is built because GetSinglePlayerVictoryText
        // reads the _completionTime, _finalScore and _isNewRecord it fills.
        yield return null;

        string victoryText;
        Color victoryColor;

        // A single player sees the GetSinglePlayerVictoryText result whatever winnerIndex is; with
        // more players a negative index is a draw in black.
        if (PlayerManager.Instance.PlayerCount == 1)
        {
            victoryText = GetSinglePlayerVictoryText();
            victoryColor = PlayerManager.Instance.GetPlayerMovementAtIndex(0).ShapeColor;
        }
        else if (winnerIndex < 0)
        {
            // Draw
            victoryText = LocalizationExtensions.Localize("Draw", LocalizedTable.RoundWinMessages);
            victoryColor = Color.black;
        }
        else
        {
            victoryText = GetContextualVictoryMessage(winnerIndex);
            victoryColor = PlayerManager.Instance.GetPlayerMovementAtIndex(winnerIndex).ShapeColor;
        }

        _roundEndedTextWithHolder.EnableAndAssignText(victoryText, victoryColor);

        yield return null;

        _roundEndedTextWithHolderFeedback.PlayFeedbacks();

        // The subtitle shows the ruleset's RoundsToPlay, the number of wins needed.
        _roundEndedScoreText.EnableAndAssignText(LocalizationExtensions.Localize("FirstTo", LocalizedTable.RoundWinMessages, GameManager.Instance.CurrentRuleset.RoundsToPlay));

        SoundManager.PlaySound(SoundType.CheeringCelebrate, 1f);

        yield return new WaitForSecondsRealtime(2.75f);

        StartCoroutine(PrepTransitionToNextLevel());

    }

    /// <summary>
    /// FullCoop example with RoundsToPlay 3: the first load raises _roundsPlayed to 1; rounds
    /// ending at 1 and 2 stay on the planet and bump it to 2 and 3; the round ending at 3 gives 3 %
    /// 3 == 0, so LoadNextLevel runs and moves to the next planet.
    /// </summary>
    IEnumerator PrepTransitionToNextLevel()
    {
        Debug.Log($"===== PrepTransitionToNextLevel() called ===== TeamMode: {PlayerManager.Instance.PlayerTeamMode}");

        // FullCoop stays on the same scene between rounds and hands control to coop listeners
        // instead of loading a level; the planet-change flag, set at game start and after a
        // planet's final round, forces the normal scene-loading path.
        _coopRougeTransitionToNewPlanet = PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop && IsFinalCoopRoundOnPlanet;
        if (PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop && !_coopRougeTransitionToNewPlanet)
        {
            Debug.Log($"FullCoop mode detected - using coop round transition (NOT calling LoadNextLevel!)");

            // The coop path counts the round here because LoadNextLevel, which counts it
            // otherwise, is not called.
            _movementIsFrozen = true;
            Time.timeScale = 1f;
            _roundEndedTextWithHolder.ToggleActiveState(false);
            _roundEndedScoreText.ToggleActiveState(false);
            _roundsPlayed++;

            OnTriggerCoopRoundEndedStayingOnSamePlanet?.Invoke();

            yield return Globals.OneHalfSecWait;

            // After the wait held in Globals.OneHalfSecWait, coop listeners are told to set up the
            // next round on this planet.
            OnTriggerCoopReadyToSetupNextRoundOnSamePlanet?.Invoke();

            yield break;
        }

        TriggerRoundEndScreenTransition?.Invoke();

        // One frame lets the transition start before ScreenIsFullyFadedOut is polled.
        yield return null;

        yield return new WaitUntil(() => ScreenTransitionEffectsManager.ScreenIsFullyFadedOut);

        // Movement stays frozen until HandleLevelStartUI reaches "Go!" in the next scene, and the
        // time scale is reset to 1 before the load.
        _movementIsFrozen = true;
        Time.timeScale = 1f;
        _roundEndedTextWithHolder.ToggleActiveState(false);
        _roundEndedScoreText.ToggleActiveState(false);

        TriggerFullyFadedOutPreNewSceneLoad?.Invoke();

        yield return null;

        LoadNextLevel();
    }

    /// <summary>
    /// Counts the round, ends a versus game when a player has reached RoundsToPlay wins, and
    /// otherwise picks the next level and loads it.
    /// </summary>
    private void LoadNextLevel()
    {
        Debug.Log("===== LoadNextLevel() called =====");

        _roundsPlayed++;
        Debug.Log($"Rounds played: {_roundsPlayed}, Replay mode: {_isReplayingCurrentLevel}, Debug loop: {ReplaySameLevelEndlesslyDEBUG}");

        // Check if game should end (someone just reached win condition)
        // CRITICAL: Must happen BEFORE replay check so replays don't bypass winner detection
        if (!ReplaySameLevelEndlesslyDEBUG)
        {
            // Add null checks before accessing GameManager
            if (GameManager.Instance == null)
            {
                Debug.LogError("GameManager.Instance is NULL! Cannot check winner!");
                return;
            }

            if (GameManager.Instance.ScoreManager == null)
            {
                Debug.LogError("GameManager.Instance.ScoreManager is NULL! Cannot check winner!");
                return;
            }

            int targetRounds = GameManager.Instance.CurrentRuleset.RoundsToPlay;
            Debug.Log($"Target rounds to win: {targetRounds}");

            // A negative result means no player has reached the target yet.
            int winnerIndex = GameManager.Instance.ScoreManager.DetermineIfPlayerReachedTargetRoundsToWin(targetRounds);

            Debug.Log($"LoadNextLevel: Checking if game should end. Winner check result: {winnerIndex}, Target: {targetRounds}");

            if (winnerIndex >= 0)
            {
                Debug.Log($"!!! Game ending! Player {winnerIndex} reached target score!");
                LoadVersusModeGameEndScene();
                return;
            }
            else
            {
                Debug.Log($"No winner yet, loading next level...");
            }
        }

        if (_isReplayingCurrentLevel)
        {
            Debug.Log("Replay mode is ON - looping same level (no winner yet)");
            LoadLevel(_currentRegion, CurrentLevelIndexToUseTakingDebugIntoAccount);
            return;
        }

        if (!ReplaySameLevelEndlesslyDEBUG)
        {
            // After the increment, a value above 0 means a level was already played on this
            // planet, so the first load after game start keeps the first planet even though the
            // co-op flag is set.
            _currentLevelIndex++;

            // After the last level of a planet, or a co-op planet's final round, the next planet in
            // the play order is used, wrapping to the first so play never runs out of levels.
            if (_currentLevelIndex >= _levelIndicesInCurrentRegion.Count || (_coopRougeTransitionToNewPlanet && _currentLevelIndex > 0))
            {
                // Mark this planet as played
                _playedPlanets.Add(_currentRegion);

                // Advance to next planet
                _currentPlanetIndex++;
                // With three planets, index 2 becomes 3 and wraps to 0, returning to the starting
                // planet.
                if (_currentPlanetIndex >= _planetPlayOrder.Count)
                {
                    _currentPlanetIndex = 0;
                }
                _currentRegion = _planetPlayOrder[_currentPlanetIndex];

                OnPlanetRegionChanged?.Invoke(_currentRegion, false);

                // Prepare next region: new independent order for this planet
                SetLevelOrderForCurrentRegion();
                // SetLevelOrderForCurrentRegion leaves -1, and no further increment follows, so
                // the position is set to 0 directly.
                _currentLevelIndex = 0;
            }
        }

        LoadLevel(_currentRegion, CurrentLevelIndexToUseTakingDebugIntoAccount);
    }

    /// <summary>
    /// Records the scene being left before switching names, then loads asynchronously;
    /// OnSceneLoaded continues once the new scene is in.
    /// </summary>
    void LoadLevel(PlanetRegionName regionType, int levelIndex)
    {
        string sceneName = GetSceneName(regionType, levelIndex);
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("Scene name (" + sceneName + ") is invalid. Attempting to load next level");
            LoadNextLevel();
            return;
        }

        _playedLevels.Add(_currentLevelName);
        _currentLevelName = sceneName;
        SceneManager.LoadSceneAsync(sceneName);
    }

    /// <summary>
    /// Raises the fade-in, waits a frame so it can begin, then waits until the screen is fully
    /// faded in.
    /// </summary>
    IEnumerator TriggerAndWaitForScreenFadeInRoundStart()
    {
        TriggerRoundStartScreenTransition?.Invoke();

        yield return null;

        yield return new WaitUntil(() => ScreenTransitionEffectsManager.ScreenIsFullyFadedIn);
    }

    /// <summary>
    /// fadeInScreen is true after a scene load and for the first coop round in a new scene; later
    /// coop rounds on the same scene skip the fade and the one-second pause.
    /// </summary>
    IEnumerator HandleLevelStartUI(bool fadeInScreen)
    {
        if (fadeInScreen)
        {
            yield return StartCoroutine(TriggerAndWaitForScreenFadeInRoundStart());
            yield return new WaitForSecondsRealtime(1f);
        }


        // Every wait in this sequence uses real time, so a zero time scale does not stall the
        // countdown; "Ready?" shows for 0.4 seconds.
        _readyGoTextWithHolder.EnableAndAssignText("Ready?");

        yield return new WaitForSecondsRealtime(0.4f);

        _readyGoTextWithHolderFeedback.PlayFeedbacks();
        SoundManager.PlaySound(SoundType.BellDing);

        _readyGoTextWithHolder.AssignText("Go!");
        _levelIntroTextWithHolder.ToggleActiveState(false);

        // Round start, unfreezing and RoundInProgress all happen together at "Go!", which is also
        // the point from which the round can be skipped.
        TriggerRoundStart?.Invoke();
        _movementIsFrozen = false;
        RoundInProgress = true;

        yield return new WaitForSecondsRealtime(0.5f);

        _readyGoTextWithHolder.ToggleActiveState(false);
    }

    /// <summary>
    /// Co-op plays RoundsToPlay rounds on a planet, the last with the boss: every multiple of it.
    /// </summary>
    public bool IsFinalCoopRoundOnPlanet => _roundsPlayed % GameManager.Instance.CurrentRuleset.RoundsToPlay == 0;
    public bool IsReplayingCurrentLevel { get { return _isReplayingCurrentLevel; } }
    public LevelWinCondition CurrentLevelWinCondition
    {
        get
        {
            return _currentLevelWinCondition;
        }
    }

    /// <summary>
    /// Clears replay mode so a following game starts without it, then loads
    /// "&lt;region&gt;_VersusEnd", the name OnSceneLoaded matches with EndsWith.
    /// </summary>
    void LoadVersusModeGameEndScene()
    {
        ResetReplayMode();

        string sceneName = string.Format("{0}_VersusEnd", _currentRegion);

        _playedLevels.Add(_currentLevelName);
        _currentLevelName = sceneName;
        SceneManager.LoadSceneAsync(sceneName);
    }

    IEnumerator HandleVersusEndLevelStart()
    {
        // With no VersusEndedManager in the scene, the return-to-main-menu handling runs instead.
        VersusEndedManager versusEndedManager = FindAnyObjectByType<VersusEndedManager>();
        if (versusEndedManager == null)
        {
            Debug.LogError("No versus ended manger existed in ending screen...");
            VersusEndSelectionMade(VersusEndedSelection.returnToMainMenu);
            yield break;
        }


        yield return StartCoroutine(TriggerAndWaitForScreenFadeInRoundStart());

        // The scene's manager takes over only after the fade-in has completed.
        StartCoroutine(versusEndedManager.CoreProcessing());
    }

    /// <summary>
    /// playAgain reruns HandleGameStarting, which clears round counts and builds a new planet
    /// order; returnToMainMenu raises OnGameEndedExitToMainMenu before ExitToMainMenu clears
    /// progress.
    /// </summary>
    void VersusEndSelectionMade(VersusEndedSelection selection)
    {
        switch (selection)
        {
            case VersusEndedSelection.returnToMainMenu:
                SoundManager.PlaySound(SoundType.Teleport);
                OnGameEndedExitToMainMenu?.Invoke();
                ExitToMainMenu();
                break;
            case VersusEndedSelection.playAgain:
                SoundManager.PlaySound(SoundType.BellDing);
                OnGameRestarted?.Invoke();
                HandleGameStarting();
                break;
        }
    }

    #region  ExitingToMainMenu

    /// <summary>
    /// Returns level progress and the scene-specific values to their field defaults, ends any
    /// round, then fades out to the main menu.
    /// </summary>
    void ExitToMainMenu()
    {
        // Clear all level progress
        _playedLevels = new HashSet<string>();
        _currentLevelName = null;
        _currentLevelIndex = 0;
        _roundsPlayed = 0;
        _currentPlanetIndex = 0;
        _coopRougeTransitionToNewPlanet = false;
        _playedPlanets = new HashSet<PlanetRegionName>();
        _levelIndicesInCurrentRegion = new List<int>();
        _activeTilemap = null;
        _maxTimerSecondsCurrentLevel = 60f;
        _pointsNeededToWinCurrentLevel = 0;
        _pointsLostIfDefeatedAndRevivedCurrentLevel = 0;
        _specificHealthSourcesToDefeatForRoundToEnd = null;
        _remainingHealthToDefeat = null;
        RoundInProgress = false;

        // Trigger screen transition before loading main menu
        StartCoroutine(TransitionBackToMainMenu());
    }

    /// <summary>
    /// Follows the same fade-out steps as PrepTransitionToNextLevel, returns pooled bullets, then
    /// loads the main menu, where OnSceneLoaded unfreezes movement.
    /// </summary>
    IEnumerator TransitionBackToMainMenu()
    {
        TriggerRoundEndScreenTransition?.Invoke();

        yield return null;

        yield return new WaitUntil(() => ScreenTransitionEffectsManager.ScreenIsFullyFadedOut);

        _movementIsFrozen = true;
        Time.timeScale = 1f;
        _roundEndedTextWithHolder.ToggleActiveState(false);
        _roundEndedScoreText.ToggleActiveState(false);

        TriggerFullyFadedOutPreNewSceneLoad?.Invoke();

        yield return null;

        // Force return all bullets before scene transition to prevent warnings about destroyed bullets
        if (GameManager.Instance?.BulletPoolManager != null)
        {
            GameManager.Instance.BulletPoolManager.ForceReturnAllBullets();
        }

        _currentLevelName = "MainMenu";
        SceneManager.LoadSceneAsync(_currentLevelName);
    }
    #endregion
    /// <summary>
    /// An out-of-range region or level index is logged and replaced by 0. The name is the region's
    /// enum name plus the one-based level, e.g. level index 2 gives "&lt;region&gt;3".
    /// </summary>
    string GetSceneName(PlanetRegionName regionType, int levelIndex)
    {
        int regionIndex = (int)regionType;
        if (regionIndex < 0 || regionIndex >= _allLevelRegions.Count)
        {
            Debug.LogError($"RegionType {regionType} is out of bounds for the regions list.");
            regionIndex = 0;
        }

        if (levelIndex < 0 || levelIndex >= _allLevelRegions[regionIndex].LevelCount)
        {
            Debug.LogError($"Level index {levelIndex} is out of bounds for region {regionType}.");
            levelIndex = 0;
        }

        return $"{regionType}{levelIndex + 1}";
    }

    public Tilemap ActiveTilemap
    {
        get { return _activeTilemap; }
    }

    bool _movementIsFrozen = false;
    /// <summary>
    /// Also reports frozen whenever the time scale is 0 or below, regardless of the flag.
    /// </summary>
    public bool MovementIsFrozen
    {
        get { return _movementIsFrozen || Time.timeScale <= 0f; }
    }

    // Properties for UI display
    public int PointsNeededToWinCurrentLevel { get { return _pointsNeededToWinCurrentLevel; } }
    public int PointsLostIfDefeatedAndRevivedCurrentLevel { get { return _pointsLostIfDefeatedAndRevivedCurrentLevel; } }
    /// <summary>
    /// Exposes the live set that HandleNonPlayerHealtDefeated shrinks; null until a
    /// DefeatNonPlayerHealths level has been set up.
    /// </summary>
    public IReadOnlyCollection<NonPlayerHealth> RemainingHealthSourcesToDefeatForWinCondition { get { return _remainingHealthToDefeat; } }

    #region SceneSpecificReferences
    Tilemap _activeTilemap;
    float _maxTimerSecondsCurrentLevel = 60f;
    int _pointsNeededToWinCurrentLevel = 0;
    int _pointsLostIfDefeatedAndRevivedCurrentLevel = 0;
    NonPlayerHealth[] _specificHealthSourcesToDefeatForRoundToEnd;
    HashSet<NonPlayerHealth> _remainingHealthToDefeat;

    /// <summary>
    /// Reads the loaded scene's tilemap, the level's win condition and its LevelSettings. The win
    /// condition comes from the region data at the real level index, then may fall back to Survive
    /// or become a timed points goal based on those settings.
    /// </summary>
    void UpdateSceneSpecificReferencesVersusMode()
    {
        //IMPORTANT -- Tilemap should be the last step of any level workup -- so that certain behaviors (ground reset) get a chance to trigger off of it
        //using events instead of specifically getting a refernce to the tilemap is recommended...
        var gridTilemapHolder = FindAnyObjectByType<GridTilemapHolder>();
        if (gridTilemapHolder == null)
        {
            Debug.LogError("No GridTilemapHolder found in the current scene.");
        }
        else
        {
            _activeTilemap = gridTilemapHolder.GroundTilemapForSpecialEffects;
            if (_activeTilemap == null)
            {
                Debug.LogError($"GridTilemapHolder found and but no ground tilemap specified. GridTilemapHolder is: {gridTilemapHolder}");
            }
        }

        _currentLevelWinCondition = _allLevelRegions[(int)_currentRegion].GetLevelWinConditionAtIndex(CurrentLevelIndexToUseTakingDebugIntoAccount);
        LevelSettings levelSettings = FindAnyObjectByType<LevelSettings>();
        if (levelSettings != null)
        {
            levelSettings.ApplyLevelSettings(out _pointsNeededToWinCurrentLevel,
                                            out _pointsLostIfDefeatedAndRevivedCurrentLevel,
                                            out _maxTimerSecondsCurrentLevel,
                                            out _specificHealthSourcesToDefeatForRoundToEnd);

            // A point total below 1 cannot serve as a goal, so the level falls back to Survive.
            if (_currentLevelWinCondition == LevelWinCondition.ReachPointTotal && _pointsNeededToWinCurrentLevel < 1)
            {
                Debug.LogError("win condition set to reach points total but no points total provided in level settings.");
                _currentLevelWinCondition = LevelWinCondition.Survive;
            }

            if (_currentLevelWinCondition == LevelWinCondition.DefeatNonPlayerHealths && _specificHealthSourcesToDefeatForRoundToEnd.Length == 0)
            {
                Debug.LogError("win condition set to defeat non player health sources but no non player health sources specified in _specificHealthSourcesToDefeatForRoundToEnd array for level settings");
                _currentLevelWinCondition = LevelWinCondition.Survive;
            }
            else if (_currentLevelWinCondition == LevelWinCondition.DefeatNonPlayerHealths)
            {
                // Copies the targets into a set so each defeat is removed once and the win is
                // reported when it empties.
                _remainingHealthToDefeat = new HashSet<NonPlayerHealth>(_specificHealthSourcesToDefeatForRoundToEnd);
            }

            // In FullCoop with timed coop points enabled, a point-total level becomes a timed
            // most-points level.
            if (_currentLevelWinCondition == LevelWinCondition.ReachPointTotal && GameManager.Instance.ShouldCoopPointsLevelBeTimed && PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop)
            {
                _currentLevelWinCondition = LevelWinCondition.EarnMostPointsTimed;
            }

            // Raised only when LevelSettings exists; without it the condition is set to Survive
            // and no event fires.
            OnWinConditionInitialized?.Invoke(_currentLevelWinCondition, _maxTimerSecondsCurrentLevel);
        }
        else
        {
            Debug.LogError("No level settings found in the current scene.");
            _currentLevelWinCondition = LevelWinCondition.Survive;
        }

    }

    /// <summary>
    /// Called by CoopRougeManager once a coop round is set up, taking values it supplies instead of
    /// reading scene objects; firstRoundInNewScene decides whether HandleLevelStartUI fades in.
    /// </summary>
    void UpdateSceneSettingsCoopRougeMode(bool firstRoundInNewScene, Tilemap newActiveTilemap, LevelWinCondition levelWinCondition, float maxTimerSecondsCurrentLevel)
    {
        _activeTilemap = newActiveTilemap;

        _currentLevelWinCondition = levelWinCondition;
        _maxTimerSecondsCurrentLevel = maxTimerSecondsCurrentLevel;
        OnWinConditionInitialized?.Invoke(_currentLevelWinCondition, _maxTimerSecondsCurrentLevel);


        // Show level display name intro on first round of a newly loaded level scene.
        // Must run AFTER OnWinConditionInitialized.Invoke so the win condition is set up before the
        // level's name is shown.
        ShowLevelIntroText();

        StartCoroutine(HandleLevelStartUI(firstRoundInNewScene));
    }
    #endregion
    void ResetPlayedLevels()
    {
        _playedLevels.Clear();
    }

    /// <summary>
    /// Set at "Go!" in HandleLevelStartUI and cleared when the round-end effects start and on exit
    /// to the main menu.
    /// </summary>
    public bool RoundInProgress { get; private set; } = false;

    //this returns true if level win condition, defeat all, is reached
    public bool HandleNonPlayerHealtDefeated(NonPlayerHealth nonPlayerHealth)
    {
        // Returns true only for the defeat that empties the set; a defeat of a non-target, or of
        // the same target again, returns false.
        if (_remainingHealthToDefeat != null && _currentLevelWinCondition == LevelWinCondition.DefeatNonPlayerHealths && _remainingHealthToDefeat.Contains(nonPlayerHealth))
        {
            _remainingHealthToDefeat.Remove(nonPlayerHealth);
            if (_remainingHealthToDefeat.Count == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Read by LoadNextLevel after its winner check; cleared at game start, when the versus end
    /// scene loads, and on exit through the pause menu.
    /// </summary>
    public void SetReplayCurrentLevel(bool enable)
    {
        _isReplayingCurrentLevel = enable;
        Debug.Log("Replay Current Level mode: " + (enable ? "ON" : "OFF"));
    }

    void ResetReplayMode()
    {
        _isReplayingCurrentLevel = false;
    }

    #region Records

    /// <summary>
    /// Single-player only: reads the completion time before stopping the timer, takes player 0's
    /// round points, and saves to disk only when TryUpdateRecord reports a new record for this
    /// region, level and win condition.
    /// </summary>
    void CheckAndSaveNewRecord()
    {
        // Only handle records for single player
        if (PlayerManager.Instance.PlayerCount != 1)
        {
            return;
        }

        // If round was skipped, don't save any record and don't show new record text
        if (_wasRoundSkipped)
        {
            Debug.Log("Round was skipped - no record will be saved");
            _isNewRecord = false;
            return;
        }

        // Get completion time from LevelTimer
        _completionTime = LevelTimer.Instance.GetSinglePlayerCompletionTime();

        // Get final score (round points collected in this round)
        _finalScore = GameManager.Instance.ScoreManager.GetRoundPoints(0);

        // Stop the single player timer
        LevelTimer.Instance.StopSinglePlayerTimer();

        // Try to update record
        _isNewRecord = SinglePlayerRecordsManager.TryUpdateRecord(
            _currentRegion,
            CurrentLevelIndexToUseTakingDebugIntoAccount,
            _currentLevelWinCondition,
            _completionTime,
            _finalScore
        );

        // Save records to disk if new record
        if (_isNewRecord)
        {
            SinglePlayerRecordsManager.SaveRecords();
        }
    }

    string GetSinglePlayerVictoryText()
    {
        // Check if round was skipped
        if (_wasRoundSkipped)
        {
            // The skip flag is consumed here, so the next round starts without it.
            Debug.Log("Round was skipped - showing Draw message");
            _wasRoundSkipped = false;
            return LocalizationExtensions.Localize("Draw", LocalizedTable.RoundWinMessages);
        }

        LevelWinCondition condition = _currentLevelWinCondition;
        string timeText = "";

        // Timed levels show the score, Survive levels show how long the player lasted, and other
        // conditions show the finishing time.
        if (condition == LevelWinCondition.EarnMostPointsTimed)
        {
            // For timed mode, show final score
            timeText = $"Score: {_finalScore}";
        }
        else if (condition == LevelWinCondition.Survive)
        {
            timeText = "Survived: " + FormatTime(_completionTime);
        }
        else
        {
            timeText = "Time: " + FormatTime(_completionTime);
        }

        // Add new record text
        if (_isNewRecord)
        {
            timeText += "\nNEW RECORD!";
        }

        return timeText;
    }

    /// <summary>
    /// Minutes and seconds below an hour, e.g. 75.5 gives "01:15.50"; from 3600 seconds hours are
    /// added, e.g. 3725 gives "01:02:05.00".
    /// </summary>
    string FormatTime(float seconds)
    {
        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(seconds);
        if (seconds >= 3600f) // 1 hour or more
        {
            return timeSpan.ToString(@"hh\:mm\:ss\.ff");
        }
        else
        {
            return timeSpan.ToString(@"mm\:ss\.ff");
        }
    }

    /// <summary>
    /// Returns a victory message that includes close-to-winning warnings if applicable
    /// </summary>
    string GetContextualVictoryMessage(int winnerIndex)
    {
        // Check if any players are close to winning (within 2 rounds)
        List<int> closePlayers = GetPlayersCloseToWinning();

        Debug.Log($"GetContextualVictoryMessage: Winner={winnerIndex}, ClosePlayers={closePlayers.Count}, WinCondition={_currentLevelWinCondition}");

        // If match point warning exists, prioritize it over standard message
        if (closePlayers.Count > 0)
        {
            // When a leader is within two wins of the target, a "WonBut" line in the winner's
            // color is followed by a gray warning line; otherwise a random message for the level's
            // win condition is used.
            Debug.Log("Adding close-to-winning warning to message");

            // Show combined message with match-point warning
            string winnerColor = ColorUtility.ToHtmlStringRGB(PlayerManager.Instance.GetPlayerMovementAtIndex(winnerIndex).ShapeColor);
            string winMessage = LocalizationExtensions.Localize("WonBut", LocalizedTable.RoundWinMessages, winnerIndex + 1);
            string coloredWinMessage = $"<color=#{winnerColor}>{winMessage}</color>";

            string closePlayersWarning = GetCloseToWinningMessageMultiple(closePlayers);

            // Format: "Blue Player Wins!\n<color=#808080>Watch out! P2 is close to winning!</color>"
            return $"{coloredWinMessage}\n<color=#808080>{closePlayersWarning}</color>";
        }

        // No close-to-winning players, just return the standard win message
        Debug.Log("Showing standard win-condition-specific message only");
        return GetWinConditionSpecificMessage(winnerIndex);
    }

    /// <summary>
    /// Returns a random win-condition-specific message (ignoring close-to-winning)
    /// </summary>
    string GetWinConditionSpecificMessage(int winnerIndex)
    {
        // Integer Random.Range excludes its upper bound, so each condition picks one of four keys,
        // e.g. ReachPointTotal with a roll of 2 gives "NoTeamsWin_202"; unlisted conditions use
        // the Survive range.
        int messageNumber;

        switch (_currentLevelWinCondition)
        {
            case LevelWinCondition.Survive:
                // NoTeamsWin_100-103
                messageNumber = 100 + Random.Range(0, 4);
                break;
            case LevelWinCondition.ReachPointTotal:
                // NoTeamsWin_200-203
                messageNumber = 200 + Random.Range(0, 4);
                break;
            case LevelWinCondition.EarnMostPointsTimed:
                // NoTeamsWin_300-303
                messageNumber = 300 + Random.Range(0, 4);
                break;
            case LevelWinCondition.DefeatNonPlayerHealths:
                // NoTeamsWin_400-403
                messageNumber = 400 + Random.Range(0, 4);
                break;
            default:
                messageNumber = 100 + Random.Range(0, 4);
                break;
        }

        return LocalizationExtensions.Localize($"NoTeamsWin_{messageNumber}", LocalizedTable.RoundWinMessages, winnerIndex + 1);
    }

    /// <summary>
    /// Picks one of the keys NoTeamsWin_500 to NoTeamsWin_503 and passes the one-based player
    /// number.
    /// </summary>
    string GetCloseToWinningMessage(int playerIndex)
    {
        // Use NoTeamsWin_500-503 which is specifically designed for "close to winning" warning
        // Format: "P{PLAYER} is close to winning!"
        int randomMessageNumber = 500 + Random.Range(0, 4);
        return LocalizationExtensions.Localize($"NoTeamsWin_{randomMessageNumber}", LocalizedTable.RoundWinMessages, playerIndex + 1);
    }

    /// <summary>
    /// Example with target 5 and scores [3, 3, 1]: the highest is 3, two wins away, so players 0
    /// and 1 are returned. A leader at 5 is 0 away and nobody is returned; targets of 2 or less
    /// always return an empty list.
    /// </summary>
    List<int> GetPlayersCloseToWinning()
    {
        List<int> closePlayers = new List<int>();

        // Check each player's score against target
        if (GameManager.Instance?.ScoreManager == null || PlayerManager.Instance == null)
        {
            Debug.Log("GetPlayersCloseToWinning: GameManager or PlayerManager is null");
            return closePlayers;
        }

        int targetScore = GameManager.Instance.CurrentRuleset.RoundsToPlay;
        Debug.Log($"GetPlayersCloseToWinning: Target score = {targetScore}");

        // Skip warning for 2-round games (too trivial, warning always shows)
        if (targetScore <= 2)
        {
            Debug.Log("Target score <= 2, close-to-winning disabled");
            return closePlayers;
        }

        // Find the highest score among all players
        int highestScore = -1;
        for (int i = 0; i < PlayerManager.Instance.PlayerCount; i++)
        {
            int score = GameManager.Instance.ScoreManager.GetScore(i);
            Debug.Log($"  Player {i} score: {score}");
            if (score > highestScore)
            {
                highestScore = score;
            }
        }

        // Calculate how many rounds away the leader is from winning
        int roundsAwayFromWinning = targetScore - highestScore;
        Debug.Log($"Highest score: {highestScore}, Rounds away: {roundsAwayFromWinning}");

        // Only show "close to winning" if the leader is 1 or 2 rounds away
        if (roundsAwayFromWinning > 0 && roundsAwayFromWinning <= 2)
        {
            // Players tied for highest get warned
            for (int i = 0; i < PlayerManager.Instance.PlayerCount; i++)
            {
                if (GameManager.Instance.ScoreManager.GetScore(i) == highestScore)
                {
                    closePlayers.Add(i);
                    Debug.Log($"✓ Player {i} IS CLOSE! Score: {highestScore}/{targetScore} ({roundsAwayFromWinning} rounds away)");
                }
            }
        }
        else
        {
            Debug.Log($"No player is close enough to winning");
        }

        return closePlayers;
    }

    /// <summary>
    /// Joins colored names, e.g. two players give "P1 and P2" and three give "P1, P2 and P3".
    /// </summary>
    string GetCloseToWinningMessageMultiple(List<int> closePlayers)
    {
        if (closePlayers.Count == 0)
        {
            return "";
        }

        // Build list of colored player names: "P2 and P3" or "P2, P3, and P4"
        string playerList = "";
        for (int i = 0; i < closePlayers.Count; i++)
        {
            int playerIndex = closePlayers[i];
            string playerColor = ColorUtility.ToHtmlStringRGB(PlayerManager.Instance.GetPlayerMovementAtIndex(playerIndex).ShapeColor);
            string playerName = $"<color=#{playerColor}>P{playerIndex + 1}</color>";

            if (i == 0)
            {
                playerList = playerName;
            }
            else if (i == closePlayers.Count - 1)
            {
                playerList += " and " + playerName;
            }
            else
            {
                playerList += ", " + playerName;
            }
        }

        // Use existing "close to winning" message format but replace player number
        // Format: "P{PLAYER} is close to winning!" needs to become "P2 and P3 are close to winning!"
        if (closePlayers.Count == 1)
        {
            // Single player - use the original message
            int randomMessageNumber = 500 + Random.Range(0, 4);
            // The literal "{PLAYER}" is passed as the argument, and any "P{PLAYER}" in the result
            // is then replaced by the colored name.
            string template = LocalizationExtensions.Localize($"NoTeamsWin_{randomMessageNumber}", LocalizedTable.RoundWinMessages, "{PLAYER}");
            return template.Replace("P{PLAYER}", playerList);
        }
        else
        {
            // Multiple players - create custom message
            return $"Watch out! {playerList} are close to winning!";
        }
    }

    #endregion
}
