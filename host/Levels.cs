/*
 * Builds the level scenes and the versus end scenes by scene name, plus the HUD canvas that the
 * LevelManager keeps. BuildLevel matches the name against each planet that has a row in
 * Data.Levels and sets built once it has made one, so it does nothing for an unknown name or a
 * scene that is already built. Every level is the same arena whatever its win condition: grid,
 * targets, LevelSettings, hazards, bullet effects and a pause menu, after which ArenaContent adds
 * that planet's own content. LevelHud wires each player's panel, the team scores, the timer and
 * the round goal into their managers.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Make;

/// <summary>
/// The level scenes ("&lt;Planet&gt;&lt;n&gt;"), the versus end scenes ("&lt;Planet&gt;_VersusEnd") and the in-match HUD that lives on the
/// persistent LevelManager (it hears the lobby's joins and each level's win condition, raised before a level's own Start).
/// </summary>
public static partial class Scenes
{
    /// <summary>Spawn points of the levels and the versus end, on one line: players 1 and 2 inside, 3 and 4 outside.</summary>
    static readonly Vector2[] SpawnPositions = { new Vector2(-5, 0), new Vector2(5, 0), new Vector2(-9, 0), new Vector2(9, 0) };

    /// <summary>
    /// A new list on each call, so each scene owns its spawn points; the order is player order,
    /// with index 0 for player 1.
    /// </summary>
    static List<SpawnPoint> SpawnPoints()
    {
        var points = new List<SpawnPoint>();
        foreach (Vector2 p in SpawnPositions) points.Add(new SpawnPoint(p, 0f)); // facing up
        return points;
    }

    static partial void ArenaContent(string sceneName, Transform root);

    /// <summary>
    /// Stops as soon as built is true, including when it is already true on entry. Scene names use
    /// the enum member names: Tundra has two win conditions, so Tundra1 and Tundra2 build levels,
    /// Tundra3 matches nothing, and Tundra_VersusEnd builds the end scene.
    /// </summary>
    static partial void BuildLevel(string name, ref bool built)
    {
        for (int p = 0; p < Data.Levels.Length && !built; p++)
        {
            string planet = ((PlanetRegionName)p).ToString();
            if (name == planet + "_VersusEnd")
            {
                VersusEnd();
                built = true;
            }
            for (int i = 0; i < Data.Levels[p].Length && !built; i++)
                if (name == planet + (i + 1))
                {
                    Level(name, Data.Current);
                    built = true;
                }
        }
    }

    /// <summary>
    /// One arena serves every win condition: two targets above players 1 and 2 (the ones to defeat, worth a point each) with a pit
    /// beyond the first that defeats what falls in, a dummy between them that pays for damage, a score region between the players,
    /// spikes below player 2 and acid below player 1.
    /// </summary>
    static void Level(string name, Data data)
    {
        // The ground tilemap is registered in a GridTilemapHolder here because ArenaContent, which
        // runs last, looks it up under root to place terrain tiles.
        Transform root = Obj(name).transform;
        GameObject grid = Obj("Grid", root);
        grid.AddComponent<Grid>();
        Add<GridTilemapHolder>(grid, "GroundTilemapForSpecialEffects", Obj("Ground", grid.transform).AddComponent<Tilemap>());

        // Only these two targets count toward ending the round by defeat; the dummy below is not
        // in the list. The settings require 3 points to win, allow a range of 2 to 5, and set a
        // 10-second timer.
        var targets = new[] { Target("Target A", root, new Vector2(-5, 4)), Target("Target B", root, new Vector2(5, 4)) };
        Add<LevelSettings>(Obj("LevelSettings", root), "_cameraPos", new Vector2(0, 1), "_cameraOrthographicSize", 10f,
            "_useDefaultCameraSettings", false, "_maxTimerSeconds", 10f, "_specificHealthSourcesToDefeatForRoundToEnd", targets,
            "_pointsNeededToWin", 3, "_minPointsAllowed", 2, "_maxPointsAllowed", 5, "_spawnPoints", SpawnPoints());

        // Target gives 1 health worth 1 point. These overrides make the dummy take 3 hits, score
        // nothing on defeat and pay points for damage instead.
        Set(Target("Dummy", root, new Vector2(0, 4)), "_maxHealth", 3, "PlayerPointsScoredForDefeatingThisHealth", 0, "_playerEarnPointsForAnyDamageDealt", true);
        Area("Score zone", root, new Vector2(0, 0), new Vector2(2, 2)).AddComponent<ScoreChangeOverTimeRegion>(); // a point a second
        // The spikes hurt on contact and knock back with a force of 20.
        Add<DamageSource>(Area("Spikes", root, new Vector2(5, -4), new Vector2(2, 1)), "_knockbackForce", 20f);
        Area("Acid", root, new Vector2(-5, -4.5f), new Vector2(4, 3)).AddComponent<HealthChangeOverTimeRegion>(); // a point of damage a second
        Area("Pit", root, new Vector2(-5, 6.5f), new Vector2(2, 1)).AddComponent<HealthDefeatZone>();

        GameObject effects = Obj("BulletDestroyedEffectManager", root);
        Add<BulletDestroyedEffectManager>(effects, "_bulletImpactEffect", Obj("Impact", effects.transform).AddComponent<ParticleSystem>(),
            "_explosionEffect", Obj("Explosion", effects.transform).AddComponent<ParticleSystem>(), "_playerLayer", (LayerMask)LayerMask.GetMask("Player"));

        PauseMenu(root, data, Obj("PauseManager", root).AddComponent<PauseManager>());
        // Runs last, so the planet's content finds the grid, tilemap and root already in place.
        ArenaContent(name, root);
    }

    /// <summary>
    /// A trigger box centred on position: it detects overlaps without blocking movement.
    /// </summary>
    static GameObject Area(string name, Transform root, Vector2 position, Vector2 size)
    {
        GameObject go = Obj(name, root);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    /// <summary>
    /// Placed plus a circle collider of default radius and a gravity-free body whose damping of 1
    /// slows a pushed target to rest. Health is 1, worth 1 point, so one hit defeats it; callers
    /// override these values with Set.
    /// </summary>
    static NonPlayerHealth Target(string name, Transform root, Vector2 position)
    {
        GameObject go = Placed(name, root, position);
        go.AddComponent<CircleCollider2D>();
        Rigidbody2D body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        body.linearDamping = 1;
        var health = Add<NonPlayerHealth>(go, "_maxHealth", 1, "PlayerPointsScoredForDefeatingThisHealth", 1);
        go.AddComponent<NonPlayerObject>();
        return health;
    }

    /// <summary>The pause menu with its sub-menus; it opens on the pausing player's event system while time stands still.</summary>
    static void PauseMenu(Transform root, Data data, PauseManager pauseManager)
    {
        // The grey-out image and the PauseMenuUIManager live on the canvas. Buttons call into that
        // manager, except Resume, which calls PauseManager directly.
        GameObject canvas = UI("PauseCanvas", root);
        canvas.AddComponent<Canvas>();
        Transform t = canvas.transform;
        GameObject grey = UI("Grey out", t);
        grey.AddComponent<Image>();
        var manager = canvas.AddComponent<PauseMenuUIManager>();

        MenuController pause = Menu<MenuController>("PauseMenu", t);
        Transform m = pause.transform;
        Button resume = Button("Resume", m, pauseManager.UnpauseButtonClicked);
        Button("Settings", m, manager.OnSettingButtonClicked);
        Button achievements = Button("Achievements", m, manager.OnAchievementsButtonClicked);
        Button skip = Button("Skip level", m, manager.OnSkipLevelButtonClicked);
        // The replay toggle gets no callback here; the manager is handed the toggle and its text
        // below.
        Toggle replay = Toggle("Replay level", m, null);
        Button("Exit to main menu", m, manager.OnExitToMainMenuButtonClicked);
        Vertical(m);
        Set(pause, "_defaultSelectedButton", resume.gameObject);

        // Credits is added to the settings menu after the controls that SettingsMenu builds, then
        // the whole menu is laid out.
        SettingsMenuController settings = SettingsMenu(t, data);
        Button("Credits", settings.transform, settings.OnCreditsButtonClicked);
        Vertical(settings.transform);
        var credits = Menu<CreditsMenuController>("CreditsMenu", t);
        Set(credits, "_defaultSelectedButton", Button("Back", credits.transform, manager.CloseMenu).gameObject);

        // Each confirm menu gives default focus to its yes button; Cancel closes the menu through
        // the manager.
        MenuController Confirm(string name, string yes, UnityEngine.Events.UnityAction onYes)
        {
            var menu = Menu<MenuController>(name, t);
            Set(menu, "_defaultSelectedButton", Button(yes, menu.transform, onYes).gameObject);
            Button("Cancel", menu.transform, manager.CloseMenu);
            Vertical(menu.transform);
            return menu;
        }

        // The header text sits inside the pause menu, the auto-pause notice and level info on the
        // canvas, and the replay text inside its toggle.
        Set(manager, "transitionDuration", 0f, "_useCustomEventSystem", true, "_greyOutBackgroundPanel", grey, "_initialPauseMenu", pause,
            "_settingsMenu", settings, "_achievementMenu", AchievementMenu(t, data), "_achievementsButton", achievements,
            "_achievementsButtonText", achievements.GetComponentInChildren<TextMeshProUGUI>(),
            "_confirmExitToMainMenuMenu", Confirm("ConfirmExitToMainMenuMenu", "Confirm exit", manager.OnConfirmedExitingButtonClicked),
            "_confirmSkipLevelMenu", Confirm("ConfirmSkipLevelMenu", "Confirm skip", manager.OnConfirmedSkipLevelButtonClicked),
            "_creditsMenu", credits, "_pauseMenuHeaderText", Text("Pause header", m), "_autoPauseNotificationText", Text("Pause reason", t),
            "_currentLevelInfoText", Text("Level info", t), "_replayCurrentLevelToggle", replay,
            "_replayCurrentLevelText", Text("Replay level text", replay.transform), "_skipLevelButtonImage", skip.GetComponent<Image>());
        // Every menu under the canvas starts inactive, confirm, credits and settings menus
        // included; the manager is what shows them.
        foreach (MenuController menu in canvas.GetComponentsInChildren<MenuController>()) menu.gameObject.SetActive(false);
    }

    /// <summary>The match's end: players placed for the rankings, confetti and the Play again / Wishlist / Return menu.</summary>
    static void VersusEnd()
    {
        // The canvas and the manager are created without a parent. Reusing the level spawn points
        // places players in the same four spots for the rankings.
        GameObject canvas = UI("VersusEndCanvas");
        canvas.AddComponent<Canvas>();
        var ui = canvas.AddComponent<VersusEndedUIManager>();
        MenuController menu = Menu<MenuController>("VersusEndMenu", canvas.transform);
        Button again = Button("Play again", menu.transform, ui.PlayAgainButtonClicked);
        Button wishlist = Button("Wishlist", menu.transform, ui.WishlistOnSteamButtonClicked);
        Button back = Button("Return to main menu", menu.transform, ui.ReturnToMainMenuButtonClicked);
        Vertical(menu.transform);
        Set(menu, "_defaultSelectedButton", again.gameObject);
        Set(ui, "_initialSelectionMenu", menu, "_playAgainButton", again, "_wishlistButton", wishlist, "_returnToMainMenuButton", back);
        Add<VersusEndedManager>(Obj("VersusEndedManager"), "_versusEndedUI", ui,
            "_confettiParticleSystem", Obj("Confetti").AddComponent<ParticleSystem>(), "_spawnPoints", SpawnPoints());
    }

    /// <summary>Health panels, team scores, sudden death, the round timer and the round goal, under the persistent LevelManager.</summary>
    static partial void LevelHud(Transform canvas)
    {
        // Four panels, P1 to P4, stored in the containers array by index. Each panel's sub-objects
        // carry its player prefix, for example P2 health bar, through the Child helper.
        GameObject hud = UI("PlayerHud", canvas);
        var containers = new PlayerHealthContainer[4];
        for (int i = 0; i < 4; i++)
        {
            string p = "P" + (i + 1);
            GameObject panel = UI(p + " health panel", hud.transform);
            GameObject points = UI(p + " points", panel.transform);
            GameObject popup = UI(p + " points popup", panel.transform);
            GameObject Child(string name) => UI(p + " " + name, panel.transform);
            containers[i] = Add<PlayerHealthContainer>(panel, "_borderBackgroundImage", panel.AddComponent<Image>(),
                "_playerTeamColorIndicator", Child("team").AddComponent<Image>(), "_healthBarImage", Child("health bar").AddComponent<Image>(),
                "_characterPortraitImage", Child("portrait").AddComponent<Image>(), "_playerOutOverlayGameObject", Text(p + " out", panel.transform, "OUT").gameObject,
                "_currentHealthText", Text(p + " health", panel.transform), "_takeDamageFeedback", Child("damage").AddComponent<MMF_Player>(),
                "_healingFeedback", Child("heal").AddComponent<MMF_Player>(), "_currentRoundsWonText", Text(p + " rounds won", panel.transform),
                "_currentRankingText", Text(p + " ranking", panel.transform), "_nonPlayerHealthCurrentPointsEarnedText", Text(p + " round points", points.transform),
                "_earnedPointsPopupContainer", popup, "_earnedPointsPopupCanvasGroup", popup.AddComponent<CanvasGroup>(),
                "_earnedPointsPopupText", Text(p + " points earned", popup.transform));
        }

        // Three team score entries, each a coloured image with its score text inside it.
        GameObject teams = UI("Team scores", hud.transform);
        var teamImages = new Image[3];
        var teamTexts = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            teamImages[i] = UI("Team " + (i + 1), teams.transform).AddComponent<Image>();
            teamTexts[i] = Text("Team " + (i + 1) + " score", teamImages[i].transform);
        }
        // The sudden-death text serves as its own container and also carries its feedback player.
        GameObject suddenDeath = Text("Sudden death", hud.transform, "Sudden death!").gameObject;
        GameObject record = UI("Best record", hud.transform);
        Add<PlayerHudManager>(hud, "_playerHealthContainers", containers,
            "_teamRoundScoreMasterContainer", teams, "_teamRoundScoreContainerImages", teamImages, "_teamRoundScoreTexts", teamTexts,
            "_suddenDeathContainer", suddenDeath, "_suddenDeathFeedback", suddenDeath.AddComponent<MMF_Player>(),
            "_singlePlayerBestRecordContainer", record, "_singlePlayerBestRecordText", Text("Best record time", record.transform));

        // Three stopwatches: the countdown sits on the timer object itself, while total elapsed
        // time and single-player completion time sit on children.
        GameObject timer = UI("LevelTimer", canvas);
        GameObject timerBox = UI("Timer", timer.transform);
        Add<LevelTimer>(timer, "_levelTimerText", Text("Time left", timerBox.transform), "_levelTimerContainer", timerBox,
            "_timeRemainingCountdownStopwatch", timer.AddComponent<StopwatchInstance>(), "_totalTimeEllapsed", UI("Total", timer.transform).AddComponent<StopwatchInstance>(),
            "_singlePlayerCompletionTimer", UI("Solo", timer.transform).AddComponent<StopwatchInstance>());

        // The box, its text and a separate Goal HUD spot target are all wired into the animator;
        // one feedback player sits on the box and the looping pulse sits on the goal root.
        GameObject goal = UI("Round goal", canvas);
        GameObject box = UI("Goal box", goal.transform);
        Add<WinConditionContainerAnimator>(goal, "_winConditionContainer", box, "_winConditionText", Text("Goal", box.transform),
            "_textBox", (RectTransform)box.transform, "_targetHUDPosition", (RectTransform)UI("Goal HUD spot", goal.transform).transform,
            "_feedbacks", box.AddComponent<MMF_Player>(), "_loopingPulseFeedbacks", goal.AddComponent<MMF_Player>());
    }
}
