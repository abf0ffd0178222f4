/*
 * Persistent singleton that finds its sibling and child manager components, loads settings and
 * achievements, and tracks whether a game is running and which ruleset applies. Start events from
 * the join and level managers mark the game active and re-enable the shared event system, while
 * exit-to-menu events clear the active flag and the ruleset. The current ruleset plus a long-round
 * adjustment from the level timer yields a clamped difficulty multiplier, which also decides
 * whether coop points levels are timed. Other code reaches the managers through the static
 * Instance once Awake has run.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

// Should be on the gameobject to manage mostly global game states: multiple/single player, etc.
// Should be placed on persistent scenes (scenes that remain open throughout the entire game sessions, like the game environment scene)
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public ScoreManager ScoreManager { get; private set; }
    public PowerUpManager PowerUpManager { get; private set; }
    public BulletPoolManager BulletPoolManager { get; private set; }
    public PowerUpPoolManager PowerUpPoolManager { get; private set; }
    public GameSettingsManager GameSettingsManager { get; private set; }
    public AchievementManager AchievementManager { get; private set; }
    public UnlockManager UnlockManager { get; private set; }

    public IRulesetData CurrentRuleset {
        get;
        private set;
    }

    /// <summary>
    /// Compared against the clamped multiplier, so it can only be reached when the ruleset and
    /// long-round adjustment together reach 1.4.
    /// </summary>
    private static readonly float DifficultyThresholdForCoopPointsLevelsBeingTimed = 1.4f;
    /// <summary>
    /// With no ruleset the base is 1.0; for example, a ruleset value of 1.2 plus an adjustment of
    /// 0.5 gives 1.7, which clamps to 1.5.
    /// </summary>
    public float GameDifficultyMultiplier => Mathf.Clamp((CurrentRuleset != null ? CurrentRuleset.GameDifficultyMultiplier : 1.0f) + LevelTimer.ChangeInDifficultyDueToRoundBeingLong, 0.5f, 1.5f);
    /// <summary>
    /// With the example above, 1.5 &gt;= 1.4 makes coop points levels timed, while the no-ruleset
    /// default of 1.0 leaves them untimed.
    /// </summary>
    public bool ShouldCoopPointsLevelBeTimed => GameDifficultyMultiplier >= DifficultyThresholdForCoopPointsLevelsBeingTimed;


    public delegate void GlobalEventSystemToggled(bool enabled, EventSystem eventSystem);
    /// <summary>
    /// Static, so listeners can subscribe before any GameManager exists and receive the component
    /// whenever it is switched.
    /// </summary>
    public static event GlobalEventSystemToggled OnGlobalEventSystemToggled;
    private EventSystem _eventSystem;

    void ToggleEventSystemGameobjectOnOff(bool enable)
    {
        if (enable == false)
        {
            // Clearing the selection before disabling keeps a UI element from staying highlighted
            // while input is off.
            EventSystem.current.SetSelectedGameObject(null);
        }
        _eventSystem.enabled = enable;
        OnGlobalEventSystemToggled?.Invoke(enable, _eventSystem);
    }

    public bool IsGameActive { get; private set; } = false;

    private void Awake()
    {
        // Enforce singleton pattern
        if (Instance != null && Instance != this)
        {
            // The duplicate returns before subscribing to anything; its OnDestroy still
            // unsubscribes, which has no effect for handlers that were never added.
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Ensure the cursor is hidden by default
        Cursor.visible = false;
        // Locking the cursor also keeps it centred until some other code unlocks it.
        Cursor.lockState = CursorLockMode.Locked;

        // Get the ScoreManager component
        ScoreManager = GetComponent<ScoreManager>();
        if (ScoreManager == null)
        {
            Debug.LogError("ScoreManager is missing on the GameManager GameObject!");
        }

        PowerUpManager = GetComponent<PowerUpManager>();
        if (PowerUpManager == null)
        {
            Debug.LogError("PowerUpManager is missing on the GameManager GameObject!");
        }

        BulletPoolManager = GetComponent<BulletPoolManager>();
        if (BulletPoolManager == null)
        {
            Debug.LogError("BulletPoolManager is missing on the GameManager GameObject!");
        }

        // Relies on the hierarchy order: the pool manager must sit on the third child, and the
        // event system on the first child is found the same way below.
        PowerUpPoolManager = transform.GetChild(2).GetComponent<PowerUpPoolManager>();
        if (PowerUpPoolManager == null)
        {
            Debug.LogError("PowerUpPoolManager is missing on the GameManager GameObject's child at index 2 (3rd child)!");
        }

        GameSettingsManager = GetComponent<GameSettingsManager>();
        if (GameSettingsManager == null)
        {
            Debug.LogError("GameSettingsManager is missing on the GameManager GameObject!");
        }
        else
        {
            // Settings are loaded here, during Awake, so their values exist before later frames
            // use them.
            GameSettingsManager.LoadSettings();
        }

        UnlockManager = GetComponent<UnlockManager>();
        if (UnlockManager == null)
        {
            Debug.LogError("UnlockManager is missing on the GameManager GameObject!");
        }

        AchievementManager = GetComponent<AchievementManager>();
        if (AchievementManager == null)
        {
            Debug.LogError("AchievementManager is missing on the GameManager GameObject!");
        }
        else
        {
            AchievementManager.Initialize();
        }

        // LevelManager may come up later than this object, so the coroutine checks once per frame
        // and initializes records only after its Instance exists.
        StartCoroutine(InitializeSinglePlayerRecordsDelayed());

        _eventSystem = transform.GetChild(0).gameObject.GetComponent<EventSystem>();

        //rogue ruleset
        PlayerCustomizationUIMenuManager.PlayerFaceSetChanged += SetRulesetBasedOnPlayerCharacterForRougeMode;
        //versus ruleset
        PlayerJoinManager.GameStartTriggered += HandleGameStarting;
        //coop ruleset
        LevelManager.OnGameRestarted += HandleGameStarting;

        // Enable the global event system when the player join manager is closed
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered += EnableGlobalEventSystem;
        PlayerJoinManager.PlayerJoinManagerOpened += DisableGlobalEventSystem;

        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu += HandleGameEnding;
        LevelManager.OnGameEndedExitToMainMenu += HandleGameEnding;
    }

    private void OnDestroy()
    {
        PlayerCustomizationUIMenuManager.PlayerFaceSetChanged -= SetRulesetBasedOnPlayerCharacterForRougeMode;
        PlayerJoinManager.GameStartTriggered -= HandleGameStarting;
        // Handle restarting the game
        LevelManager.OnGameRestarted -= HandleGameStarting;

        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered -= EnableGlobalEventSystem;
        PlayerJoinManager.PlayerJoinManagerOpened -= DisableGlobalEventSystem;

        PauseMenuUIManager.OnPauseMenuTriggeredExitToMainMenu -= HandleGameEnding;
        LevelManager.OnGameEndedExitToMainMenu -= HandleGameEnding;
    }

    private void HandleGameStarting()
    {
        IsGameActive = true;
        ToggleEventSystemGameobjectOnOff(true);
    }

    private void HandleGameEnding()
    {
        Debug.Log("handle game ending game manager");
        IsGameActive = false;
        // Dropping the ruleset makes GameDifficultyMultiplier fall back to a base of 1.0.
        CurrentRuleset = null;
    }

    private void EnableGlobalEventSystem()
    {
        ToggleEventSystemGameobjectOnOff(true);
    }

    /// <summary>
    /// Both overloads end in the same toggle, so whichever one the back-button subscription binds
    /// to, the event system is switched on.
    /// </summary>
    private void EnableGlobalEventSystem(bool pullUpVersusRulesetMenu)
    {
        EnableGlobalEventSystem();
    }

    private void DisableGlobalEventSystem()
    {
        ToggleEventSystemGameobjectOnOff(false);
    }

    public void DisableGlobalEventSystemPauseGame()
    {

    }

    public void SetRuleset(IRulesetData newRuleset, RulesetManager rulesetManager = null)
    {
        // The ruleset is stored before the checks, so a null ruleset or missing manager still
        // changes CurrentRuleset but records no last-used time.
        CurrentRuleset = newRuleset;
        if (newRuleset == null || rulesetManager == null)
        {
            return;
        }

        newRuleset.LastUsed = DateTime.UtcNow;

        // Custom rulesets are updated by object, predefined ones by name.
        if (newRuleset is SerializableRuleset customRuleset)
        {
            rulesetManager.UpdateCustomRulesetLastUsed(customRuleset, newRuleset.LastUsed);
        }
        else
        {
            rulesetManager.UpdatePredefinedRulesetLastUsed(newRuleset.RulesetName, newRuleset.LastUsed);
        }
    }

    // Rogue ruleset
    void SetRulesetBasedOnPlayerCharacterForRougeMode(int playerNumber, CharacterFaceSet characterFaceSet)
    {
        // Only player 0's face set chooses the ruleset, and only in full coop and endless.
        if (PlayerManager.Instance.PlayerTeamMode is PlayerTeamMode.FullCoop or PlayerTeamMode.Endless && playerNumber == 0)
        {
            // Passing no manager means the rogue ruleset becomes current without its LastUsed time
            // being set or saved.
            SetRuleset(characterFaceSet.rougeRuleset, null);
        }
    }

    private IEnumerator InitializeSinglePlayerRecordsDelayed()
    {
        while (LevelManager.Instance == null)
        {
            yield return null;
        }
        SinglePlayerRecordsManager.Initialize(LevelManager.Instance.AllLevelRegions);
        SinglePlayerRecordsManager.LoadRecords();
    }
}
