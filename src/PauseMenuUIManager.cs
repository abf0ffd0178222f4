/*
 * Drives the pause overlay from PauseManager events: a pause swaps in the pausing player's event
 * system, waits one frame and, if still paused, shows the grey panel, refreshes the header, replay
 * toggle, level name and skip tint, then opens the first menu. While paused, Update feeds
 * navigation from the pausing player, or from the first active player on an auto-pause. Unpausing,
 * by event or by a confirm button, hides the panel, closes every menu and hides the level and
 * notice texts. Exit and skip confirmations close the menus locally before raising their static
 * events.
 */
using System.Collections;
using System.Collections.Generic;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class PauseMenuUIManager : UIMenusManager
{
    [SerializeField] private GameObject _greyOutBackgroundPanel;
    [SerializeField] private MenuController _initialPauseMenu;
    /// <summary>
    /// Set true only at the end of ReopenMenus and false in UnpauseTriggered; Update reads no input
    /// while it is false.
    /// </summary>
    private bool _isPaused;

    // Sub-Menus
    [SerializeField] private MenuController _settingsMenu;
    [SerializeField] private AchievementMenuUI _achievementMenu;
    [SerializeField] private Button _achievementsButton;
    [SerializeField] private TextMeshProUGUI _achievementsButtonText;
    [SerializeField] private MenuController _confirmExitToMainMenuMenu;
    [SerializeField] private MenuController _confirmSkipLevelMenu;
    [SerializeField] private CreditsMenuController _creditsMenu;

    // Text Elements
    [Header("Pause Menu Text (Optional)")]
    [SerializeField] private TextMeshProUGUI _pauseMenuHeaderText;
    [SerializeField] private TextMeshProUGUI _autoPauseNotificationText;

    // Current level info
    [Header("Current Level Display")]
    [SerializeField] private TextMeshProUGUI _currentLevelInfoText;

    // Replay level toggle
    [Header("Replay Level Toggle")]
    [SerializeField] private Toggle _replayCurrentLevelToggle;
    [SerializeField] private TextMeshProUGUI _replayCurrentLevelText;

    [Header("Skip Level Button")]
    [SerializeField] private Image _skipLevelButtonImage;


    public delegate void PauseMenuTriggeredExitToMainMenu();

    /// <summary>
    /// Static, so listeners need no reference to this instance; raised only after UnpauseTriggered
    /// has closed the menus.
    /// </summary>
    public static event PauseMenuTriggeredExitToMainMenu OnPauseMenuTriggeredExitToMainMenu;

    public delegate void PauseMenuTriggeredSkipLevel();
    public static event PauseMenuTriggeredSkipLevel OnPauseMenuTriggeredSkipLevel;

    /// <summary>
    /// Hides the overlay before the first frame; needs _greyOutBackgroundPanel assigned, since
    /// UnpauseTriggered calls SetActive on it without a check.
    /// </summary>
    private void Awake()
    {
        UnpauseTriggered();
    }

    protected override void Start()
    {
        base.Start();
        // No event system yet; ReopenPauseMenus passes the pausing player's one through
        // UpdateEventSystem when a pause arrives.
        InitializeMenus(null);

        PauseManager.PauseGameTriggered += ReopenPauseMenus;
        PauseManager.UnpauseGameTriggered += UnpauseTriggered;
        PauseManager.PauseGameTriggeredWithReason += ShowPauseReason;

        if (_autoPauseNotificationText != null)
            _autoPauseNotificationText.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Mirrors the subscriptions in Start; static events would otherwise keep calling into this
        // destroyed object.
        PauseManager.PauseGameTriggered -= ReopenPauseMenus;
        PauseManager.UnpauseGameTriggered -= UnpauseTriggered;
        PauseManager.PauseGameTriggeredWithReason -= ShowPauseReason;
    }

    private void Update()
    {
        if (!_isPaused) return;

        // An auto-pause has no triggering player, so the first active input drives navigation; the
        // count check avoids indexing an empty list.
        if (PauseManager.Instance.IsAutoPause) // dynamically grab first player in list if auto paused
        {
            if (PlayerManager.Instance != null && PlayerManager.Instance.ActivePlayerInputs.Count > 0)
            {
                UpdateFrameForDetectingNavigation(PlayerManager.Instance.ActivePlayerInputs[0]);
            }
        }
        else
        {
            if (PauseManager.Instance.PlayerInputThatTriggeredPause != null)
            {
                UpdateFrameForDetectingNavigation(PauseManager.Instance.PlayerInputThatTriggeredPause);
            }
        }
    }

    /// <summary>
    /// Back with no menu left on the stack resumes the game through PauseManager.
    /// </summary>
    protected override void HandleBackButtonPressedWhenStackEmpty()
    {
        PauseManager.Instance.UnpauseButtonClicked();
    }

    private void UnpauseTriggered()
    {
        _isPaused = false;
        _greyOutBackgroundPanel.SetActive(false);
        CloseAllMenus();

        // Hide reason text on unpause
        if (_currentLevelInfoText != null)
            _currentLevelInfoText.gameObject.SetActive(false);

        if (_autoPauseNotificationText != null)
            _autoPauseNotificationText.gameObject.SetActive(false);
    }

    /// <summary>
    /// With a notice text assigned, an empty or null reason leaves it as it was; without one, the
    /// reason only goes to the log.
    /// </summary>
    private void ShowPauseReason(string reason)
    {
        // show reason text if available
        if (_autoPauseNotificationText != null && !string.IsNullOrEmpty(reason))
        {
            _autoPauseNotificationText.text = reason;
            _autoPauseNotificationText.gameObject.SetActive(true);
        }
        else if (_autoPauseNotificationText == null)
        {
            Debug.Log($"[PauseMenuUI] Auto-pause reason: {reason}");
        }
    }

    protected override void InitializeMenus(MultiplayerEventSystem eventSystem)
    {
        base.InitializeMenus(eventSystem);

        _initialPauseMenu.AssignParentUIMenusManager(this);
        _settingsMenu.AssignParentUIMenusManager(this);
        _achievementMenu.AssignParentUIMenusManager(this);
        _confirmExitToMainMenuMenu.AssignParentUIMenusManager(this);

        // The four menus above are used unchecked; skip confirmation and credits are optional and
        // left unwired when missing.
        if (_confirmSkipLevelMenu != null)
        {
            _confirmSkipLevelMenu.AssignParentUIMenusManager(this);
        }

        if (_creditsMenu != null)
        {
            _creditsMenu.AssignParentUIMenusManager(this);
        }

        // configure achievement button based on debug setting
        ConfigureAchievementButton();

        // setup replay level toggle
        if (_replayCurrentLevelToggle != null)
        {
            // Set before the listener is added, so this reset does not call SetReplayCurrentLevel.
            _replayCurrentLevelToggle.isOn = false; // start as false
            _replayCurrentLevelToggle.onValueChanged.AddListener(OnReplayLevelToggleChanged);
        }

        // Leaves the overlay hidden until the first pause event.
        UnpauseTriggered();
    }

    /// <summary>
    /// configures achievement button to open steam store page if achievements/stat tracking are disabled
    /// otherwise opens the achievement menu normally
    /// </summary>
    private void ConfigureAchievementButton()
    {
        if (_achievementsButton == null)
        {
            Debug.LogWarning("PauseMenuUIManager: Achievements button not assigned!");
            return;
        }

        // when achievements/stat tracking are disabled, change text but keep the actual achievement menu functionality
        if (!DebugGlobals.EnableAchievementsAndStatTracking)
        {
            if (_achievementsButtonText != null)
            {
                // Only the label changes here; OnAchievementsButtonClicked reads the same flag to
                // choose between the store page and the achievement menu.
                _achievementsButtonText.text = "Wishlist on Steam";
            }
        }
        else
        {
            // achievements/stat tracking are enabled, ensure normal behavior
            if (_achievementsButtonText != null)
            {
                _achievementsButtonText.text = "Achievements";
            }
        }
    }

    /// <summary>
    /// Refreshes every display element before opening the first menu, and sets _isPaused last so
    /// Update does not drive navigation before a menu is open.
    /// </summary>
    protected override void ReopenMenus()
    {
        _greyOutBackgroundPanel.SetActive(true);

        // update pause header text to show which player paused/disconnected
        UpdatePauseHeaderText();

        // initialize replay toggle state from LevelManager
        if (_replayCurrentLevelToggle != null && LevelManager.Instance != null)
        {
            // Assigning isOn raises onValueChanged when the value differs, which runs
            // OnReplayLevelToggleChanged and refreshes its label with the same value.
            _replayCurrentLevelToggle.isOn = LevelManager.Instance.IsReplayingCurrentLevel;
        }

        // update current level info display
        UpdateCurrentLevelInfoText();

        // update skip level button state based on ruleset
        UpdateSkipLevelButtonState();

        OpenMenu(_initialPauseMenu);
        _isPaused = true;
    }

    private void UpdatePauseHeaderText()
    {
        if (_pauseMenuHeaderText != null)
        {
            _pauseMenuHeaderText.text = GetPauseSourceText();
        }
    }

    private void ReopenPauseMenus(MultiplayerEventSystem eventSystem)
    {
        // Swaps to the pausing player's event system now, but opening waits a frame in
        // ReopenPauseMenusDelay.
        UpdateEventSystem(eventSystem);
        StartCoroutine(ReopenPauseMenusDelay());
    }

    /// <summary>
    /// determines what text to show based on pause source
    /// returns "P1 Paused", "P2 Paused", or "Controller Disconnected" based on why game is paused
    /// </summary>
    private string GetPauseSourceText()
    {
        // For example, DisconnectedPlayerIndex 1 gives "P2 Controller Disconnected" and a negative
        // index the generic text; a manual pause by playerIndex 0 gives "P1 Paused"; with neither,
        // "Game Paused".
        if (PauseManager.Instance.IsAutoPause)
        {
            int disconnectedIndex = PauseManager.Instance.DisconnectedPlayerIndex;
            if (disconnectedIndex >= 0)
            {
                return $"P{disconnectedIndex + 1} Controller Disconnected";
            }
            return "Controller Disconnected";
        }

        if (PauseManager.Instance.PlayerInputThatTriggeredPause != null)
        {
            int playerIndex = PauseManager.Instance.PlayerInputThatTriggeredPause.playerIndex;
            return $"P{playerIndex + 1} Paused";
        }

        return "Game Paused";
    }

    IEnumerator ReopenPauseMenusDelay()
    {
        yield return null;
        // Rechecked after the frame, so a pause undone within that frame does not reopen the
        // menus.
        if (PauseManager.Instance.IsPaused)
            ReopenMenus();
    }

    /// <summary>
    /// updates the current level info text to display the level name
    /// </summary>
    private void UpdateCurrentLevelInfoText()
    {
        if (_currentLevelInfoText == null)
        {
            return;
        }

        // Without a LevelManager or a readable name the text is hidden rather than left showing
        // its previous content.
        if (LevelManager.Instance == null)
        {
            _currentLevelInfoText.gameObject.SetActive(false);
            return;
        }

        string levelName = LevelManager.Instance.GetCurrentLevelDisplayName();

        if (string.IsNullOrWhiteSpace(levelName))
        {
            _currentLevelInfoText.gameObject.SetActive(false);
            return;
        }

        _currentLevelInfoText.text = levelName;
        _currentLevelInfoText.gameObject.SetActive(true);
    }

    public void OnSettingButtonClicked()
    {
        OpenMenu(_settingsMenu);
    }

    public void OnAchievementsButtonClicked()
    {
        // if achievements/stat tracking are disabled, this button opens the steam store page instead
        if (!DebugGlobals.EnableAchievementsAndStatTracking)
        {
            // The store page is opened in place of the menu while tracking is off; OpenMenu is not
            // called.
            Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID/");
        }
        else
        {
            // normal achievements behavior
            OpenMenu(_achievementMenu);
        }
    }

    public void OnExitToMainMenuButtonClicked()
    {
        OpenMenu(_confirmExitToMainMenuMenu);
    }

    public void OnConfirmedExitingButtonClicked()
    {
        // Closes the overlay locally first; it does not call PauseManager to unpause.
        UnpauseTriggered();
        OnPauseMenuTriggeredExitToMainMenu?.Invoke();
    }

    public void OnSkipLevelButtonClicked()
    {
        // Blocked only when a ruleset exists and forbids skipping; with no GameManager or ruleset
        // the skip is allowed, matching the default in UpdateSkipLevelButtonState.
        if (GameManager.Instance?.CurrentRuleset != null && !GameManager.Instance.CurrentRuleset.AllowSkipLevel)
        {
            SoundManager.PlaySound(SoundType.UIInvalidSelection, 1f);
            return;
        }

        if (_confirmSkipLevelMenu != null)
        {
            OpenMenu(_confirmSkipLevelMenu);
        }
        else
        {
            Debug.LogWarning("Skip Level confirmation menu not assigned!");
        }
    }

    public void OnConfirmedSkipLevelButtonClicked()
    {
        UnpauseTriggered();
        OnPauseMenuTriggeredSkipLevel?.Invoke();
    }

    private void UpdateSkipLevelButtonState()
    {
        if (_skipLevelButtonImage == null)
        {
            return;
        }

        // A null GameManager or ruleset falls back to true, so the button shows white unless
        // skipping is forbidden.
        bool skipEnabled = GameManager.Instance?.CurrentRuleset?.AllowSkipLevel ?? true;
        _skipLevelButtonImage.color = skipEnabled ? Color.white : Color.gray;
    }

    // called when the replay level toggle value changes
    public void OnReplayLevelToggleChanged(bool isOn)
    {
        // Without a LevelManager the toggle still flips visually but nothing is stored and the
        // label keeps its old text.
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.SetReplayCurrentLevel(isOn);

            if (_replayCurrentLevelText != null)
                _replayCurrentLevelText.text = isOn ? "Replay Current Level: ON" : "Replay Current Level: OFF";
        }
    }

    // called when credits button is clicked in settings menu
    public void OnCreditsButtonClickedFromSettings()
    {
        // Does nothing when no credits menu is assigned.
        if (_creditsMenu != null)
        {
            OpenMenu(_creditsMenu);
        }
    }

}
