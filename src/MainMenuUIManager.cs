/*
 * Drives the main menu scene: it hides every submenu on wake, opens the main menu on start and
 * routes button clicks to the settings, how-to-play, achievement, credits, exit and versus-ruleset
 * menus through the inherited OpenMenu and CloseMenu. Play buttons announce the chosen
 * PlayerTeamMode through a static event, then either open ruleset selection for versus or hand
 * over to the PlayerJoinManager. Events from the ruleset menus and the join manager's back action
 * are subscribed in Start and removed in OnDestroy, so those components steer which menu appears
 * next. Two coroutines wait two frames after start and return any pooled bullets or power-ups
 * still active.
 */
using System.Collections;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class MainMenuUIManager : UIMenusManager
{
    public delegate void GameModeSelected(PlayerTeamMode playerTeamMode);
    /// <summary>
    /// Raised by each play button before the menu changes, so listeners know the mode before
    /// ruleset selection or joining begins.
    /// </summary>
    public static event GameModeSelected OnPlayerTeamModeSelected;

    public delegate void MainMenuSceneOpened();
    public static event MainMenuSceneOpened OnMainMenuSceneOpened;

    [SerializeField]
    private Canvas _mainMenuCanvas;
    [SerializeField]
    private Canvas _playerControlsCanvas;

    [SerializeField]
    private MenuController _mainMenu;
    [SerializeField]
    private PlayerJoinManager _playerJoinManager;
    [SerializeField]
    private MenuController _settingsMenu;
    [SerializeField]
    private HowToPlayMenuController _howToPlayMenu;
    [SerializeField]
    private AchievementMenuUI _achievementMenu;
    [SerializeField]
    private Button _achievementsButton;
    [SerializeField]
    private TextMeshProUGUI _achievementsButtonText;
    [SerializeField]
    private MenuController _confirmExitMenu;
    [SerializeField]
    private CreditsMenuController _creditsMenu;

    [Header("Versus Ruleset Management")]
    [SerializeField]
    private VersusRulesetSelectionMenuController _versusRulesetSelectionMenu;
    [SerializeField]
    private MenuController _versusRulesetConfirmDeletionMenu;
    /// <summary>
    /// Becomes the remembered selection for the main menu when the join manager backs out to the
    /// ruleset menu.
    /// </summary>
    [SerializeField]
    private GameObject _mainMenuButtonForSelectingVersusMode;
    [SerializeField]
    private VersusRulesetEditMenuController _versusRulesetEditMenu;

    private void Awake()
    {
        // Every submenu starts inactive so that only the menu opened in Start is visible, and the
        // join manager stays off until a play path activates it.
        _playerJoinManager.gameObject.SetActive(false);
        _settingsMenu.gameObject.SetActive(false);
        _howToPlayMenu.gameObject.SetActive(false);
        _achievementMenu.gameObject.SetActive(false);
        _confirmExitMenu.gameObject.SetActive(false);
        _creditsMenu.gameObject.SetActive(false);
        _versusRulesetSelectionMenu.gameObject.SetActive(false);
        _versusRulesetEditMenu.gameObject.SetActive(false);
        _versusRulesetConfirmDeletionMenu.gameObject.SetActive(false);

        // Setting up world space canvases
        if (GameCamera.Instance && GameCamera.Instance.Camera)
        {
            // Both world-space canvases are given the game camera; when no camera exists they keep
            // whatever camera they already had.
            _mainMenuCanvas.worldCamera = GameCamera.Instance.Camera;
            _playerControlsCanvas.worldCamera = GameCamera.Instance.Camera;
            // The camera keeps the last level's framing until the menu puts its defaults back.
            GameCamera.Instance.ResetToDefaultSettings();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Null is passed as the event system, and every menu is handed this manager as its parent
        // before any of them is opened.
        InitializeMenus(null);
        _mainMenu.gameObject.SetActive(true);

        ReopenMenus();

        // Any previously set ruleset is dropped until the player selects one again.
        GameManager.Instance.SetRuleset(null);

        // BUG FIX: DO NOT REMOVE THIS LINE OF CODE!!!
        // Forces the music manager to pick up on the playing song
        MusicLoopingManager.Instance.PlayMusicBasedOnEnum(MusicName.mainMenu, 0f);

        // PlayerJoinManager's event is static and would keep a reference to this instance after
        // the scene is gone, which is why OnDestroy removes each of these four handlers.
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered += ReopenMenusPlayerJoinManagerBackButton;
        _versusRulesetSelectionMenu.OnRulesetSelected += OpenPlayerJoinManager;
        _versusRulesetSelectionMenu.OnEditCreateRuleset += OnEditCreateRuleset;
        _versusRulesetEditMenu.OnCloseEditMenu += OnRulesetEditMenuClosed;

        // SAFETY: Final cleanup pass after everything initializes
        StartCoroutine(SafetyCleanupStrayBullets());
        StartCoroutine(SafetyCleanupStrayPowerUps());
    }
    
    /// <summary>
    /// Safety cleanup that runs after initialization to catch any stray bullets
    /// </summary>
    private IEnumerator SafetyCleanupStrayBullets()
    {
        // Wait a couple frames to ensure everything is initialized
        yield return null;
        yield return null;

        // Safety cleanup - just in case anything got through
        if (GameManager.Instance?.BulletPoolManager != null && GameManager.Instance.BulletPoolManager.ActiveBullets.Count > 0)
        {
            Debug.Log($"Main Menu Safety Cleanup: Found {GameManager.Instance.BulletPoolManager.ActiveBullets.Count} stray bullet(s). Repooling them.");
            GameManager.Instance.BulletPoolManager.ForceReturnAllBullets();
        }
    }

    /// <summary>
    /// Safety cleanup that runs after initialization to catch any stray power-ups
    /// </summary>
    private IEnumerator SafetyCleanupStrayPowerUps()
    {
        yield return null;
        yield return null;

        // Safety cleanup - just in case anything got through
        if (GameManager.Instance?.PowerUpPoolManager != null && GameManager.Instance.PowerUpPoolManager.TotalActiveObjects > 0)
        {
            Debug.Log($"Main Menu Safety Cleanup: Found {GameManager.Instance.PowerUpPoolManager.TotalActiveObjects} stray power-up(s). Repooling them.");
            GameManager.Instance.PowerUpPoolManager.ForceReturnAllPowerUps();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        PlayerJoinManager.OnPlayerJoinManagerBackButtonTriggered -= ReopenMenusPlayerJoinManagerBackButton;
        _versusRulesetSelectionMenu.OnRulesetSelected -= OpenPlayerJoinManager;
        _versusRulesetSelectionMenu.OnEditCreateRuleset -= OnEditCreateRuleset;
        _versusRulesetEditMenu.OnCloseEditMenu -= OnRulesetEditMenuClosed;
    }

    protected override void InitializeMenus(MultiplayerEventSystem eventSystem)
    {
        base.InitializeMenus(eventSystem);
        _mainMenu.AssignParentUIMenusManager(this);
        _settingsMenu.AssignParentUIMenusManager(this);
        _howToPlayMenu.AssignParentUIMenusManager(this);
        _achievementMenu.AssignParentUIMenusManager(this);
        _confirmExitMenu.AssignParentUIMenusManager(this);
        _creditsMenu.AssignParentUIMenusManager(this);
        _versusRulesetSelectionMenu.AssignParentUIMenusManager(this);
        _versusRulesetEditMenu.AssignParentUIMenusManager(this);
        _versusRulesetConfirmDeletionMenu.AssignParentUIMenusManager(this);

        // Configure achievements button based on flag
        ConfigureAchievementButton();
    }

    /// <summary>
    /// Keeps the button label in step with OnAchievementsButtonClicked, which checks the same flag
    /// to choose between the store page and the achievements menu.
    /// </summary>
    private void ConfigureAchievementButton()
    {
        if (_achievementsButton == null)
        {
            Debug.LogWarning("MainMenuUIManager: Achievements button not assigned!");
            return;
        }

        if (!DebugGlobals.EnableAchievementsAndStatTracking)
        {
            // When disabled, update button text to show Steam link
            if (_achievementsButtonText != null)
            {
                _achievementsButtonText.text = "Wishlist on Steam";
            }
        }
        else
        {
            // When enabled, make sure button text is correct
            if (_achievementsButtonText != null)
            {
                _achievementsButtonText.text = "Achievements";
            }
        }
    }

    protected override void ReopenMenus()
    {
        OpenMenu(_mainMenu);
    }

    protected override bool OpenMenuAssignSelectedGameObjectSpecialCase(MenuController menu)
    {
        // True only when the menu being opened is the ruleset selection menu and that menu reports
        // it is reopening after a deletion; every other menu yields false.
        return (menu == _versusRulesetSelectionMenu && _versusRulesetSelectionMenu.ReopenMenuAfterDeletion());
    }

    private void ReopenMenusPlayerJoinManagerBackButton(bool pullUpVersusRulesetMenu)
    {
        if (pullUpVersusRulesetMenu)
        {
            // The main menu is pushed onto the previous-menu stack without being shown, paired
            // with the versus button, so the ruleset menu opens with the main menu beneath it as
            // if reached through that button.
            AddMenuToPreviousStackWithoutOpening(_mainMenu, _mainMenuButtonForSelectingVersusMode);
            OpenMenu(_versusRulesetSelectionMenu);
        }
        else
        {
            OpenMenu(_mainMenu);
        }
    }

    public void OnPlayMultiplayerButtonClicked()
    {
        SharedPlayButtonClicked(PlayerTeamMode.NoTeamsCompete);
        // Versus play picks a ruleset first; that menu's OnRulesetSelected event then opens the
        // join manager.
        OpenMenu(_versusRulesetSelectionMenu);
    }

    public void OnPlayCoopButtonClicked()
    {
        SharedPlayButtonClicked(PlayerTeamMode.FullCoop);
        // Co-op and endless need no ruleset, so they go straight to joining.
        OpenPlayerJoinManager();
    }

    public void OnPlayEndlessButtonClicked()
    {
        SharedPlayButtonClicked(PlayerTeamMode.Endless);
        OpenPlayerJoinManager();
    }

    private void SharedPlayButtonClicked(PlayerTeamMode playerTeamMode)
    {
        OnPlayerTeamModeSelected?.Invoke(playerTeamMode);
    }

    private void OpenPlayerJoinManager()
    {
        // Closing every menu first leaves only the join manager active; its OnEnable raises
        // PlayerJoinManagerOpened and turns on player joining.
        CloseAllMenus();
        _playerJoinManager.gameObject.SetActive(true);

        // Play UI sound selection effect
        SoundManager.PlaySound(SoundType.UIValidSelection);
    }

    private void OnEditCreateRuleset(SerializableRuleset ruleset)
    {
        // A null ruleset from the selection menu means the player asked for a new one.
        if (ruleset != null)
        {
            _versusRulesetEditMenu.EditRuleset(ruleset);
        }
        else
        {
            _versusRulesetEditMenu.CreateNewRuleset();
        }

        OpenMenu(_versusRulesetEditMenu);
    }

    private void OnRulesetEditMenuClosed(bool backwards)
    {
        // Backing out returns to the previous menu, while confirming the edit goes straight to
        // player joining.
        if (backwards == true)
        {
            CloseMenu();
        }
        else
        {
            OpenPlayerJoinManager();
        }
    }

    public void OnSettingButtonClicked()
    {
        OpenMenu(_settingsMenu);
    }

    public void OnHowToPlayButtonClicked()
    {
        OpenMenu(_howToPlayMenu);
    }

    public void OnAchievementsButtonClicked()
    {
        // With tracking disabled the achievements menu is never opened, and the Steam store page
        // opens instead.
        if (!DebugGlobals.EnableAchievementsAndStatTracking)
        {
            // Open Steam wishlist page
            Application.OpenURL("https://store.steampowered.com/app/YOUR_STEAM_APP_ID/");
        }
        else
        {
            OpenMenu(_achievementMenu);
        }
    }

    public void OnSteamPageButtonClicked()
    {
        // Flag-independent button to always open Steam page
        Application.OpenURL("https://store.steampowered.com/app/YOUR_STEAM_APP_ID/");
    }

    public void OnExitButtonClicked()
    {
        OpenMenu(_confirmExitMenu);
    }

    public void OnCreditsButtonClickedFromSettings()
    {
        OpenMenu(_creditsMenu);
    }
}
