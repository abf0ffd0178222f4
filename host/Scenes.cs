/*
 * Builds the game's scenes in code instead of loading them: Build sends "MainMenu" to a builder
 * that creates the persistent managers and the main menu's screens, and any other name to partial
 * level and mode builders, logging an error when none of them claims the name. The makers create
 * UI objects with components and wire button, toggle and slider events to the menus' handlers,
 * while serialized fields are filled by Add, Set and Field calls that take alternating field names
 * and values. Several steps depend on order: a menu is found through a child created earlier,
 * layout runs once a menu's selectables exist, and GameManager is added after everything it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using E7.Introloop;
using Mole.AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using static Make;

/// <summary>
/// The scenes the engine would load, built in code from the game's own classes with the serialized values the code reads.
/// </summary>
public static partial class Scenes
{
    public static void Build(string name)
    {
        // The match is exact and case-sensitive; any other name goes through the partial builders.
        if (name == "MainMenu") MainMenu();
        else BuildOther(name);
    }

    /// <summary>
    /// A partial method with no implementing declaration is dropped together with every call to it,
    /// so an unimplemented builder leaves built false.
    /// </summary>
    static partial void BuildLevel(string name, ref bool built);
    /// <summary>
    /// Fills the level canvas; MainMenu calls it once with the LevelCanvas transform.
    /// </summary>
    static partial void LevelHud(Transform canvas);

    static void BuildOther(string name)
    {
        // Starts false so that, when no builder claims the name, the error below is logged.
        bool built = false;
        BuildLevel(name, ref built);
        // The flag is passed by reference through both builders, so either one can claim the name.
        BuildModeScene(name, ref built);
        // Logged rather than thrown, so Build returns normally for an unknown name.
        if (!built) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
    }

    // ---------- small makers ----------

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "", bool active = true)
    {
        // The active flag lets a text start hidden, as the lobby countdown does.
        TextMeshProUGUI t = UI(name, parent, active).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    public static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        GameObject go = UI(name, parent);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        // A null handler leaves the button with no listener.
        if (onClick != null) b.onClick.AddListener(onClick);
        // The label is a child named after the button and shows that name: "Exit" gets a child
        // "Exit Label" reading "Exit". MainMenuUI later reads the achievements label back through
        // GetComponentInChildren.
        Text(name + " Label", go.transform, name);
        return b;
    }

    public static Toggle Toggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onChanged)
    {
        var t = UI(name, parent).AddComponent<Toggle>();
        if (onChanged != null) t.onValueChanged.AddListener(onChanged);
        return t;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, bool whole, UnityEngine.Events.UnityAction<float> onChanged)
    {
        var s = UI(name, parent).AddComponent<Slider>();
        // wholeNumbers makes the slider snap to integers, which the rounds and difficulty sliders
        // use.
        s.minValue = min; s.maxValue = max; s.wholeNumbers = whole;
        if (onChanged != null) s.onValueChanged.AddListener(onChanged);
        return s;
    }

    /// <summary>
    /// Each menu gets its own fresh UI object carrying the controller component.
    /// </summary>
    public static T Menu<T>(string name, Transform parent) where T : MenuController => UI(name, parent).AddComponent<T>();

    public static UITextWithHolder TextWithHolder(string name, Transform parent)
    {
        GameObject holder = UI(name, parent);
        holder.AddComponent<Image>();
        // Field is given the boxed instance so its writes land in the object that is cast back
        // below; if UITextWithHolder is a value type, writing into an unboxed copy would lose the
        // values.
        object boxed = new UITextWithHolder();
        Field(boxed, "_textHolderGO", holder);
        // The text is a child of the holder, which carries the Image.
        Field(boxed, "_text", Text(name + " Text", holder.transform));
        return (UITextWithHolder)boxed;
    }

    /// <summary>An input actions asset with the player and UI maps the code names.</summary>
    public static InputActionAsset Actions()
    {
        // The asset exists only in memory; MainMenu gives it to the EventSystem's input module.
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap player = asset.AddActionMap("Player");
        player.AddAction("Navigate", InputActionType.Value);
        foreach (string b in new[] { "Dash", "Pause", "Cancel", "Submit" }) player.AddAction(b, InputActionType.Button);
        InputActionMap ui = asset.AddActionMap("UI");
        // The UI map's Navigate is PassThrough, unlike the Player map's Value action of the same
        // name.
        ui.AddAction("Navigate", InputActionType.PassThrough);
        foreach (string b in new[] { "Submit", "Cancel", "SecondaryAction" }) ui.AddAction(b, InputActionType.Button);
        return asset;
    }

    // ---------- MainMenu: the persistent objects and the menus ----------

    static void MainMenu()
    {
        // Data.Current supplies the prefabs and data assets used below; one actions asset serves
        // the whole menu UI.
        Data data = Data.Current;
        InputActionAsset uiActions = Actions();

        // GameManager: children 0 EventSystem, 1 pools, 2 PowerUpPoolManager (the order GameManager.Awake reads)
        GameObject gm = Obj("GameManager");
        GameObject eventSystem = Obj("EventSystem", gm.transform);
        eventSystem.AddComponent<MultiplayerEventSystem>();
        eventSystem.AddComponent<UISelectionSoundTracker>();
        // Add returns the component, so actionsAsset is set directly rather than by field name.
        Add<InputSystemUIInputModule>(eventSystem).actionsAsset = uiActions;
        GameObject pools = Obj("Pools", gm.transform);
        GameObject powerUpPool = Obj("PowerUpPoolManager", gm.transform);
        // This pool is parented to the PowerUpPoolManager object itself, while the score popup
        // pool goes under Pools.
        Add<PowerUpPoolManager>(powerUpPool, "_powerUpComponentInstancePool", Pool("PowerUpPool", powerUpPool.transform, data.PowerUpPrefab));
        Add<ScoreManager>(gm, "scorePopupPool", Pool("ScorePopupPool", pools.transform, data.ScorePopupPrefab));
        Add<PowerUpManager>(gm, "_powerUpSpriteDatabase", data.PowerUpSprites, "FlameTrailPrefab", data.FlameTrailPrefab);
        // The bullet pools receive the Pools transform as their parent; BulletPoolManager later
        // collects active bullets from each pool's children.
        Add<BulletPoolManager>(gm, "_bulletPools", data.BulletPools(pools.transform));
        Add<GameSettingsManager>(gm, "MainAudioMixer", data.Mixer);
        // UnlockManager must share this object with AchievementManager, whose Initialize finds it
        // with GetComponent and hands it the save data.
        Add<UnlockManager>(gm, "planetRegionData", data.Planets, "playerShapeData", data.Shapes, "playerColorData", data.Colors,
            "playerFaceSetData", data.FaceSets, "eyesDataPerShape", data.EyesPerShape, "hatsDataPerShape", data.HatsPerShape,
            "defaultUnlocksConfig", data.DefaultUnlocks, "demoDefaultUnlocksConfig", data.DemoUnlocks);
        Add<AchievementManager>(gm, "_achievementDefinitions", data.Achievements);
        // Added last because AddComponent on an active object runs Awake at once, so GameManager's
        // Awake, which calls AchievementManager.Initialize, finds the three children and the
        // manager components already in place.
        gm.AddComponent<GameManager>();

        // LevelManager with its round texts
        GameObject lm = Obj("LevelManager");
        // LevelCanvas is a child of LevelManager, so it shares that object's lifetime.
        GameObject lmCanvas = UI("LevelCanvas", lm.transform);
        lmCanvas.AddComponent<Canvas>();
        // The ReadyGo feedback player sits on the canvas itself, while the round-ended one gets
        // its own child object.
        Add<LevelManager>(lm, "_allLevelRegions", data.LevelRegions, "_planetRegionNameDataSO", data.Planets,
            "_readyGoTextWithHolder", TextWithHolder("ReadyGo", lmCanvas.transform),
            "_readyGoTextWithHolderFeedback", lmCanvas.AddComponent<MoreMountains.Feedbacks.MMF_Player>(),
            "_levelIntroTextWithHolder", TextWithHolder("LevelIntro", lmCanvas.transform),
            "_roundEndedTextWithHolder", TextWithHolder("RoundEnded", lmCanvas.transform),
            "_roundEndedTextWithHolderFeedback", UI("RoundEndedFeedback", lmCanvas.transform).AddComponent<MoreMountains.Feedbacks.MMF_Player>(),
            "_roundEndedScoreText", TextWithHolder("RoundEndedScore", lmCanvas.transform));
        LevelHud(lmCanvas.transform);

        // PlayerManager joins players through the PlayerInputManager beside it
        GameObject pm = Obj("PlayerManager");
        // At most four players, with joining off; the lobby's four prompts and spawn points match
        // that count.
        Add<PlayerInputManager>(pm, "m_PlayerPrefab", data.PlayerPrefab, "m_MaxPlayerCount", 4, "m_AllowJoining", false);
        Add<ControlIconDatabase>(pm, "spriteAtlas", data.ControlIcons);
        pm.AddComponent<PlayerManager>();

        Add<RulesetManager>(Obj("RulesetManager"), "predefinedRulesets", data.Rulesets);

        // Music: two Introloop players, one addressable reference per MusicName
        GameObject music = Obj("MusicLoopingManager");
        // Nested builds an array of the nested ActiveMusicPlayers type, one element per object[]
        // of field names and values: here two, each with its own IntroloopPlayer child.
        Array players = Nested(typeof(MusicLoopingManager), "ActiveMusicPlayers",
            new object[] { "_musicSourceIntroloopPlayer", Obj("MusicPlayer0", music.transform).AddComponent<IntroloopPlayer>() },
            new object[] { "_musicSourceIntroloopPlayer", Obj("MusicPlayer1", music.transform).AddComponent<IntroloopPlayer>() });
        Add<MusicLoopingManager>(music, "_introloopMusicFileReferences", data.MusicReferences, "_activeMusicPlayers", players);

        GameObject sound = Obj("SoundManager");
        sound.AddComponent<AudioSource>();
        Add<SoundManager>(sound, "_soundClips", data.SoundClips());

        GameObject camera = Obj("GameCamera");
        // Camera.main finds the camera by this tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<GameCamera>();

        GameObject overlay = UI("OverlayCanvas", lm.transform); // persistent with LevelManager: the fade spans each scene load
        overlay.AddComponent<Canvas>();
        // ScreenTransition must be the overlay's first child, since the next line fetches it with
        // GetChild(0).
        Add<Image>(UI("ScreenTransition", overlay.transform));
        // GetChild(0) is the ScreenTransition object just made, so the effects manager shares it
        // with the Image; adding another overlay child before it would change which object gets
        // the manager.
        Add<ScreenTransitionEffectsManager>(overlay.transform.GetChild(0).gameObject, "_transitionEffectSprites", new[] { Data.BlankSprite("Transition") });
        Obj("TimeScaleManager", lm.transform).AddComponent<TimeScaleManager>();
        Obj("SteamAchievementWrapper").AddComponent<SteamAchievementWrapper>();
        // The toast panel and the notification UI are siblings under the overlay; the panel holds
        // the icon, the name and reward texts and the CanvasGroup.
        GameObject toastPanel = UI("AchievementToast", overlay.transform);
        Add<AchievementNotificationUI>(UI("AchievementNotificationUI", overlay.transform), "notificationPanel", toastPanel,
            "achievementIcon", UI("ToastIcon", toastPanel.transform).AddComponent<Image>(), "achievementNameText", Text("ToastName", toastPanel.transform),
            "unlockRewardText", Text("ToastReward", toastPanel.transform), "canvasGroup", toastPanel.AddComponent<CanvasGroup>());

        // The menus are built after the persistent managers exist.
        MainMenuUI(data);
    }

    public static ObjectPool Pool(string name, Transform parent, GameObject prefab)
    {
        // Each pool is a plain child object whose ObjectPool hands out copies of the given prefab.
        GameObject go = Obj(name, parent);
        return Add<ObjectPool>(go, "_prefab", prefab);
    }

    static void MainMenuUI(Data data)
    {
        GameObject root = UI("MainMenuCanvas");
        Canvas canvas = root.AddComponent<Canvas>();
        // The controls canvas is a separate root, not a child of the menu canvas.
        Canvas controlsCanvas = UI("PlayerControlsCanvas").AddComponent<Canvas>();
        GameObject managerGo = UI("MainMenuUIManager", root.transform);
        // The manager must exist under the menu canvas before RulesetSelectionMenu runs, because
        // that method finds it with GetComponentInChildren to wire its Back button.
        MainMenuUIManager manager = managerGo.AddComponent<MainMenuUIManager>();
        Transform t = root.transform;

        MenuController main = Menu<MenuController>("MainMenu", t);
        // Versus and Achievements are kept because the fields set at the end need them.
        Button versus = Button("Versus", main.transform, manager.OnPlayMultiplayerButtonClicked);
        Button("Co-op", main.transform, manager.OnPlayCoopButtonClicked);
        Button("Endless", main.transform, manager.OnPlayEndlessButtonClicked);
        Button("Settings", main.transform, manager.OnSettingButtonClicked);
        Button("How to play", main.transform, manager.OnHowToPlayButtonClicked);
        Button achievements = Button("Achievements", main.transform, manager.OnAchievementsButtonClicked);
        Button("Exit", main.transform, manager.OnExitButtonClicked);
        // The seven buttons stack from y 0 down to -360.
        Vertical(main.transform);
        Set(main, "_defaultSelectedButton", versus.gameObject);

        SettingsMenuController settings = SettingsMenu(t, data);
        HowToPlayMenuController howToPlay = HowToPlayMenu(t);
        AchievementMenuUI achievementMenu = AchievementMenu(t, data);

        var confirmExit = Menu<ConfirmExitMenuController>("ConfirmExitMenu", t);
        Button confirm = Button("Confirm exit", confirmExit.transform, confirmExit.ConfirmExitButtonClicked);
        // Cancel closes the menu through the manager, while Confirm calls the exit menu's own
        // handler.
        Button("Cancel exit", confirmExit.transform, manager.CloseMenu);
        Vertical(confirmExit.transform);
        Set(confirmExit, "_defaultSelectedButton", confirm.gameObject);

        var credits = Menu<CreditsMenuController>("CreditsMenu", t);
        Text("Credits", credits.transform, "Credits");
        Button creditsBack = Button("Back", credits.transform, manager.CloseMenu);
        Set(credits, "_defaultSelectedButton", creditsBack.gameObject);
        // The Credits button is added to settings only here, after the credits menu exists and
        // before the settings layout runs.
        Button("Credits", settings.transform, settings.OnCreditsButtonClicked);
        // SettingsMenu does not lay itself out, so this stacks its sliders, toggles and buttons,
        // Credits included.
        Vertical(settings.transform);

        // The confirm-deletion menu comes back with the selection menu because the manager stores
        // both.
        var (selection, confirmDeletion) = RulesetSelectionMenu(t, data);
        VersusRulesetEditMenuController edit = RulesetEditMenu(t, data);

        // Lobby is built inside this call as a separate root object; GetComponentInChildren
        // returns the label child made by Button, since the button object itself has no text.
        Set(manager, "_mainMenuCanvas", canvas, "_playerControlsCanvas", controlsCanvas, "_mainMenu", main,
            "_playerJoinManager", Lobby(data), "_settingsMenu", settings, "_howToPlayMenu", howToPlay,
            "_achievementMenu", achievementMenu, "_achievementsButton", achievements,
            "_achievementsButtonText", achievements.GetComponentInChildren<TextMeshProUGUI>(), "_confirmExitMenu", confirmExit,
            "_creditsMenu", credits, "_versusRulesetSelectionMenu", selection, "_versusRulesetConfirmDeletionMenu", confirmDeletion,
            "_mainMenuButtonForSelectingVersusMode", versus.gameObject, "_versusRulesetEditMenu", edit);
    }

    /// <summary>Stacks the menu's selectables top to bottom, as a vertical layout group would.</summary>
    public static void Vertical(Transform menu)
    {
        float y = 0;
        foreach (Transform child in menu)
        {
            // Only direct children with a Selectable are placed; texts and containers keep their
            // position and take no slot.
            if (child.GetComponent<Selectable>() == null) continue;
            child.localPosition = new Vector3(0, y, 0);
            // Each selectable sits 60 units lower: three give y 0, -60 and -120.
            y -= 60;
        }
    }

    static SettingsMenuController SettingsMenu(Transform t, Data data)
    {
        var menu = Menu<SettingsMenuController>("SettingsMenu", t);
        Transform m = menu.transform;
        // All four volume sliders are continuous from 0.0001 to 1.
        Slider master = Slider("Master volume", m, 0.0001f, 1, false, menu.OnMasterVolumeChanged);
        Slider music = Slider("Music volume", m, 0.0001f, 1, false, menu.OnMusicVolumeChanged);
        Slider sfx = Slider("SFX volume", m, 0.0001f, 1, false, menu.OnSFXVolumeChanged);
        Slider ui = Slider("UI volume", m, 0.0001f, 1, false, menu.OnUIVolumeChanged);
        Toggle fullscreen = Toggle("Fullscreen", m, menu.OnFullscreenToggleChanged);
        GameObject resolution = UI("Resolution", m);
        // The resolution selector is made of two arrow Images and a text, all on its own child
        // object.
        var selector = Add<LeftRightSelectableElement>(resolution, "_leftArrow", UI("Left", resolution.transform).AddComponent<Image>(),
            "_rightArrow", UI("Right", resolution.transform).AddComponent<Image>(), "_textMesh", Text("Resolution Text", resolution.transform));
        Toggle duplicates = Toggle("Allow duplicate colours", m, menu.OnAllowDuplicatePlayerColorsToggleChanged);
        Toggle nameTags = Toggle("Name tags", m, menu.OnNameTagsEnabledToggleChanged);
        Button("Restore defaults", m, menu.RestoreDefaultSettings);
        Set(menu, "_audioMixer", data.Mixer, "_masterVolumeSlider", master, "_musicVolumeSlider", music, "_sfxVolumeSlider", sfx,
            "_uiVolumeSlider", ui, "_fullscreenToggle", fullscreen, "_resolutionSelector", selector,
            "_allowDuplicatePlayerColorsToggle", duplicates, "_nameTagsEnabledToggle", nameTags, "_defaultSelectedButton", master.gameObject);
        return menu;
    }

    static HowToPlayMenuController HowToPlayMenu(Transform t)
    {
        var menu = Menu<HowToPlayMenuController>("HowToPlayMenu", t);
        Transform m = menu.transform;
        var cards = new List<TipCardUI>();
        // Each key makes one card. "Tip_Move_" names the object "Tip_Move", because Trim strips
        // the trailing underscore. Its label is "Tip_Move_Label", and its title and description
        // keys are "Tip_Move_Title" and "Tip_Move_Text".
        foreach (string key in new[] { "Tip_Move_", "Tip_Dash_", "Tip_WellTimedDash_", "Tip_PowerUps_", "Tip_WinConditions_" })
        {
            GameObject card = UI(key.Trim('_'), m);
            card.AddComponent<Image>();
            cards.Add(Add<TipCardUI>(card, "_button", card.AddComponent<Button>(), "_titleText", Text(key + "Label", card.transform),
                "_titleKey", key + "Title", "_descriptionKey", key + "Text"));
        }
        // Layout runs before the detail texts and screenshot are added; as non-selectables they
        // would be skipped anyway.
        Vertical(m);
        GameObject screenshot = UI("Screenshot", m);
        // cards[0] is the Move card, from the first key.
        Set(menu, "_detailTitleText", Text("Tip title", m), "_detailDescriptionText", Text("Tip text", m),
            "_detailScreenshotImage", screenshot.AddComponent<Image>(), "_detailScreenshotContainer", screenshot,
            "_tipCards", cards.ToArray(), "_defaultSelectedButton", cards[0].gameObject);
        return menu;
    }

    static AchievementMenuUI AchievementMenu(Transform t, Data data)
    {
        var menu = Menu<AchievementMenuUI>("AchievementMenu", t);
        Transform m = menu.transform;
        GameObject grid = UI("Grid", m);
        // The grid is arranged by its GridLayoutGroup rather than by Vertical.
        grid.AddComponent<GridLayoutGroup>();
        GameObject detail = UI("Detail", m);
        GameObject progress = UI("Progress", detail.transform);
        Button back = Button("Back", m, menu.CloseMenu);
        // The panel field is the menu's own object, and the detail icon sits on the Detail object
        // that parents the texts.
        Set(menu, "achievementMenuPanel", menu.gameObject, "achievementGridContainer", grid.transform, "achievementSlotPrefab", data.AchievementSlotPrefab,
            "backButton", back, "syncSteamButton", Button("Sync Steam", m, null), "scrollRect", UI("Scroll", m).AddComponent<ScrollRect>(),
            "detailPanel", detail, "detailIcon", detail.AddComponent<Image>(), "detailNameText", Text("Achievement name", detail.transform),
            "detailDescriptionText", Text("Achievement description", detail.transform), "detailUnlockText", Text("Achievement reward", detail.transform),
            "detailProgressText", Text("Achievement progress", progress.transform), "detailProgressBar", Slider("Progress bar", progress.transform, 0, 1, false, null),
            "progressContainer", progress, "lockedAchievementSprite", Data.BlankSprite("Locked"), "_defaultSelectedButton", back.gameObject);
        return menu;
    }

    static (VersusRulesetSelectionMenuController, MenuController) RulesetSelectionMenu(Transform t, Data data)
    {
        var menu = Menu<VersusRulesetSelectionMenuController>("VersusRulesetSelectionMenu", t);
        Transform m = menu.transform;
        GameObject content = UI("Rulesets", m);
        Button create = Button("Create ruleset", m, menu.OnCreateRulesetClicked);
        // This finds the MainMenuUIManager made earlier under the same canvas; with no manager
        // there, the lookup returns null.
        Button back = Button("Back", m, t.GetComponentInChildren<MainMenuUIManager>().CloseMenu);
        // The deletion prompt is a sibling of the selection menu under the canvas, not its child.
        var confirm = Menu<MenuController>("ConfirmDeletionMenu", t);
        // Both buttons call one handler: true for Delete, false for Keep.
        Button yes = Button("Delete", confirm.transform, () => menu.OnConfirmDeletionChoice(true));
        Button("Keep", confirm.transform, () => menu.OnConfirmDeletionChoice(false));
        Vertical(confirm.transform);
        Set(confirm, "_defaultSelectedButton", yes.gameObject);
        Set(menu, "scrollViewContentRoot", content.transform, "rulesetButtonPrefab", data.RulesetEntryPrefab, "_createButton", create,
            "_backButton", back, "_confirmDeletionMenuController", confirm, "_rulesetToDeleteTextMesh", Text("Ruleset to delete", confirm.transform),
            "_defaultSelectedButton", create.gameObject);
        return (menu, confirm);
    }

    static VersusRulesetEditMenuController RulesetEditMenu(Transform t, Data data)
    {
        var menu = Menu<VersusRulesetEditMenuController>("VersusRulesetEditMenu", t);
        Transform m = menu.transform;
        GameObject name = UI("Name", m);
        var field = name.AddComponent<TMP_InputField>();
        // The keyboard component shares the Name object with the input field it is given.
        Set(name.AddComponent<UniversalControllerKeyboard>(), "inputField", field);
        // Rounds snap to fives (a new ruleset starts at 20); difficulty is shown 0..10, 5 being the internal 1.0.
        Slider rounds = Slider("Rounds", m, 1, 50, true, _ => menu.OnRoundsChanged());
        Toggle randomPlanets = Toggle("Random planet order", m, null), randomLevels = Toggle("Random level order", m, null);
        GameObject planet = UI("Starting planet", m);
        var planetSelector = Add<LeftRightSelectableElement>(planet, "_leftArrow", UI("Left", planet.transform).AddComponent<Image>(),
            "_rightArrow", UI("Right", planet.transform).AddComponent<Image>(), "_textMesh", Text("Planet Text", planet.transform));
        // As with rounds, the handler ignores the value.
        Slider difficulty = Slider("Difficulty", m, 0, 10, true, _ => menu.OnDifficultyChanged());
        Set(menu, "nameField", field, "roundsSlider", rounds, "roundsValueText", Text("Rounds value", m),
            "_randomizePlanetOrderToggle", randomPlanets, "_randomizeLevelOrderToggle", randomLevels,
            "_startingPlanetLeftRightSelectableElement", planetSelector, "_planetRegionNameDataSO", data.Planets,
            "difficultySlider", difficulty, "difficultyValueText", Text("Difficulty value", m),
            "powerupsToggle", Toggle("Power-ups", m, null), "allowSkipLevelToggle", Toggle("Allow skip level", m, null),
            "_defaultSelectedButton", name);
        // Save and Cancel are created after Set, so they come last in the layout that Vertical
        // runs next.
        Button("Save", m, menu.OnSaveChangesToRulesetClicked);
        Button("Cancel", m, menu.OnCancelEditClicked);
        Vertical(m);
        return menu;
    }

    /// <summary>The player-join lobby: join prompts, countdown text and spawn points.</summary>
    static PlayerJoinManager Lobby(Data data)
    {
        GameObject lobby = UI("PlayerJoinManager");
        var prompts = new GameObject[4];
        // The prompts are named "Join prompt 1" to "Join prompt 4", and each starts with the same
        // text.
        for (int i = 0; i < 4; i++) prompts[i] = Text("Join prompt " + (i + 1), lobby.transform, "Press a button to join").gameObject;
        var spawns = new Vector3[4];
        // The spawn x values are -6, -2, 2 and 6: four units apart and centred on 0.
        for (int i = 0; i < 4; i++) spawns[i] = new Vector3(-6 + 4 * i, 0, 0);
        // The countdown text starts inactive.
        var join = Add<PlayerJoinManager>(lobby, "_playerJoinPrompts", prompts, "countdownText", Text("Countdown", lobby.transform, "", false),
            "_mainMenuSpawnPoints", spawns);
        // LobbyContent receives the lobby transform and data after PlayerJoinManager's fields are
        // set.
        LobbyContent(lobby.transform, data);
        return join;
    }

    /// <summary>
    /// Declared without a body here; with no body anywhere, the call in Lobby is dropped.
    /// </summary>
    static partial void LobbyContent(Transform lobby, Data data);
}
