/*
 * Checks the main menu flows from one pad after Boot(1): each button opens its menu, Cancel
 * returns focus to the button that opened it, settings survive a reset and a reboot, tips show
 * localized text, and the menu music plays. Open checks for a menu by GameObject name, so an
 * inactive menu counts as closed. Played counts the clips the SoundManager's AudioSource has
 * played whose name equals the SoundType's name, so the difference between two counts shows how
 * many of that sound a step played.
 */
using System.Linq;
using E7.Introloop;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu and its submenus driven with one gamepad, as a player would (joining is off on the menu).</summary>
public class MainMenuTests : TestGame
{
    static bool Open(string menu) => GameObject.Find(menu) != null;
    static int Played(SoundType sound) => Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>().Played.Count(p => p.clip.name == sound.ToString());

    [Fact]
    public void J02_main_menu_buttons_open_their_menus_cancel_backs_out_and_exit_quits()
    {
        Boot(1);
        Tap(1, "Submit");
        Assert.True(Open("VersusRulesetSelectionMenu"));
        Tap(1, "Cancel");
        Assert.True(Open("MainMenu") && !Open("VersusRulesetSelectionMenu"));
        Assert.Equal("Versus", Selected);

        // The move sounds are counted before and after, so each of the three cursor moves must
        // play exactly one.
        int moves = Played(SoundType.UIMoveCursor);
        Nav(1, "D", 3);
        Assert.Equal(moves + 3, Played(SoundType.UIMoveCursor));
        // Three steps down from Versus is Settings, and nine steps down inside it reach the
        // Credits entry.
        Tap(1, "Submit");
        Nav(1, "D", 9);
        Assert.Equal("Credits", Selected);
        Tap(1, "Submit");
        Assert.True(Open("CreditsMenu") && !Open("SettingsMenu"));
        // Each Cancel backs out one level and selects again the entry used to go in: Credits, then
        // Settings.
        Tap(1, "Cancel");
        Assert.Equal("Credits", Selected);
        Tap(1, "Cancel");
        Assert.Equal("Settings", Selected);

        Nav(1, "D", 2);
        Tap(1, "Submit");
        // Two more steps down reach a button that opens a Steam store URL instead of a menu; no
        // achievement menu appears.
        Assert.Contains("store.steampowered.com", Application.OpenedURLs.Last());
        Assert.False(Open("AchievementMenu"));
        Nav(1, "D");
        Tap(1, "Submit");
        // Exit asks first, and the second Submit confirms it and requests a quit.
        Assert.Equal("Confirm exit", Selected);
        Tap(1, "Submit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J02_coop_and_endless_open_the_join_lobby_with_their_team_mode()
    {
        Boot(1);
        PlayerTeamMode mode = PlayerTeamMode.NoTeamsCompete;
        // The handler records the mode the menu raises; the finally block removes it so that the
        // static event stops calling into this test after it ends.
        MainMenuUIManager.GameModeSelected selected = m => mode = m;
        MainMenuUIManager.OnPlayerTeamModeSelected += selected;
        try
        {
            Nav(1, "D");
            Tap(1, "Submit");
            Assert.Equal(PlayerTeamMode.FullCoop, mode);
            Assert.True(Open("PlayerJoinManager") && !Open("MainMenu"));
            // GameObject.Find skips inactive objects, so the Endless button on the now hidden main
            // menu is reached with transform.Find and pressed through onClick.
            GameObject.Find("MainMenuCanvas").transform.Find("MainMenu/Endless").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(PlayerTeamMode.Endless, mode);
        }
        finally { MainMenuUIManager.OnPlayerTeamModeSelected -= selected; }
    }

    [Fact]
    public void J03_settings_change_reach_the_mixer_save_to_player_prefs_load_on_next_boot_and_restore_defaults()
    {
        Boot(1);
        Nav(1, "D", 3);
        Tap(1, "Submit");
        Nav(1, "LDLLDDD");
        Tap(1, "Submit");
        Nav(1, "DRD");
        Tap(1, "Submit");
        Nav(1, "D");
        Tap(1, "Submit");
        GameSettingsManager manager = GameManager.Instance.GameSettingsManager;
        Assert.True(manager.MainAudioMixer.GetFloat("MusicVolume", out float db));
        // Music at 0.8 reaches the mixer as 20·log10(0.8) ≈ -1.94 dB.
        Assert.Equal(20f * Mathf.Log10(0.8f), db, 2);

        // Reset clears engine state, so the data path is set back to the test folder before the
        // second boot, and the settings then come only from what was saved.
        Engine.Reset();
        Application.SetPersistentDataPath(DataDir);
        Boot(1);
        OverallGameSettings s = GameManager.Instance.GameSettingsManager.OverallGameSettings;
        Assert.Equal((0.9f, 0.8f, 1f, false, 1920, true, false),
            ((float)System.Math.Round(s.masterVolume, 3), (float)System.Math.Round(s.musicVolume, 3), s.sfxVolume, s.fullscreen, s.resolutionWidth, s.allowDuplicatePlayerColors, s.nameTagsEnabled));
        // The saved width of 1920 comes back together with a screen height of 1080.
        Assert.Equal(1080, Screen.height);

        Nav(1, "D", 3);
        Tap(1, "Submit");
        // The entry eight steps down restores the defaults, which are written straight to
        // PlayerPrefs and shown on the sliders at once.
        Nav(1, "D", 8);
        Tap(1, "Submit");
        Assert.Equal((1f, true, 2560, false, true), (PlayerPrefs.GetFloat("MasterVolume"), PlayerPrefs.GetInt("Fullscreen") == 1,
            PlayerPrefs.GetInt("ResolutionWidth"), PlayerPrefs.GetInt("AllowDuplicatePlayerColors") == 1, PlayerPrefs.GetInt("NameTagsEnabled") == 1));
        Assert.Equal(1f, Find<Slider>("Master volume").value);
    }

    [Fact]
    public void J03_on_a_display_without_16_9_modes_settings_offer_the_current_resolution()
    {
        // Only 16:10 modes are reported, yet the menu shows 2560 x 1440, the default width and
        // height for unset prefs.
        Screen.resolutions = new[] { new Resolution { width = 1280, height = 800 }, new Resolution { width = 1920, height = 1200 } };
        Boot(1);
        Nav(1, "D", 3);
        Tap(1, "Submit");
        Assert.Equal("2560 x 1440", Text("Resolution Text"));
    }

    [Fact]
    public void J04_how_to_play_shows_each_selected_tips_localized_title_and_text()
    {
        Boot(1);
        Nav(1, "D", 4);
        Tap(1, "Submit");
        var seen = new System.Collections.Generic.HashSet<string>();
        // The step down comes after each check, so five tips in a row are compared with their
        // card's keys; the set proves that the five titles differ.
        for (int i = 0; i < 5; i++, Nav(1, "D"))
        {
            // Selected is the selected object's name, which here is the tip card's GameObject.
            TipCardUI card = Find<TipCardUI>(Selected);
            string title = Text("Tip title"), text = Text("Tip text");
            Assert.Equal((card.TitleKey.Localize(LocalizedTable.GameplayTips), card.DescriptionKey.Localize(LocalizedTable.GameplayTips)), (title, text));
            Assert.DoesNotContain("Tip_", title + text);
            seen.Add(title);
        }
        Assert.Equal(5, seen.Count);
    }

    [Fact]
    public void J24_J25_boot_plays_the_main_menu_music_with_the_screen_faded_in()
    {
        Boot(1);
        // Only players that are playing are counted, and the main menu track must be the only clip
        // among them.
        Assert.Equal(new[] { "mainMenu" }, Object.FindObjectsOfType<IntroloopPlayer>().Where(p => p.IsPlaying).Select(p => p.PlayingAudio.name));
        Assert.True(ScreenTransitionEffectsManager.ScreenIsFullyFadedIn);
    }
}
