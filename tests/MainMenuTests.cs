using System.Linq;
using E7.Introloop;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu and its submenus driven with one gamepad, as a player would (joining is off on the menu).</summary>
public class MainMenuTests : TestGame
{
    Gamepad pad;

    void BootWithPad()
    {
        Boot();
        pad = InputSystem.AddDevice<Gamepad>();
    }

    void Press(string action)
    {
        StandInInput.Tap(pad, action);
        Engine.RunSeconds(0.3f);
    }

    void Move(float x, float y, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            StandInInput.SetStick(pad, "Navigate", new Vector2(x, y));
            Engine.RunSeconds(0.1f);
            StandInInput.SetStick(pad, "Navigate", Vector2.zero);
            Engine.RunSeconds(0.1f);
        }
    }

    static string Selected => EventSystem.current.currentSelectedGameObject.name;
    static bool Open(string menu) => GameObject.Find(menu) != null;
    static int Played(SoundType sound) => Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>().Played.Count(p => p.clip.name == sound.ToString());

    [Fact]
    public void J02_main_menu_buttons_open_their_menus_cancel_backs_out_and_exit_quits()
    {
        BootWithPad();
        Press("Submit");
        Assert.True(Open("VersusRulesetSelectionMenu"));
        Press("Cancel");
        Assert.True(Open("MainMenu") && !Open("VersusRulesetSelectionMenu"));
        Assert.Equal("Versus", Selected);

        int moves = Played(SoundType.UIMoveCursor);
        Move(0, -1, 3);
        Assert.Equal(moves + 3, Played(SoundType.UIMoveCursor));
        Press("Submit");
        Move(0, -1, 9);
        Assert.Equal("Credits", Selected);
        Press("Submit");
        Assert.True(Open("CreditsMenu") && !Open("SettingsMenu"));
        Press("Cancel");
        Assert.Equal("Credits", Selected);
        Press("Cancel");
        Assert.Equal("Settings", Selected);

        Move(0, -1, 2);
        Press("Submit");
        Assert.Contains("store.steampowered.com", Application.OpenedURLs.Last());
        Assert.False(Open("AchievementMenu"));
        Move(0, -1);
        Press("Submit");
        Assert.Equal("Confirm exit", Selected);
        Press("Submit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J02_coop_and_endless_open_the_join_lobby_with_their_team_mode()
    {
        BootWithPad();
        PlayerTeamMode mode = PlayerTeamMode.NoTeamsCompete;
        MainMenuUIManager.GameModeSelected selected = m => mode = m;
        MainMenuUIManager.OnPlayerTeamModeSelected += selected;
        try
        {
            Move(0, -1);
            Press("Submit");
            Assert.Equal(PlayerTeamMode.FullCoop, mode);
            Assert.True(Open("PlayerJoinManager") && !Open("MainMenu"));
            GameObject.Find("MainMenuCanvas").transform.Find("MainMenu/Endless").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(PlayerTeamMode.Endless, mode);
        }
        finally { MainMenuUIManager.OnPlayerTeamModeSelected -= selected; }
    }

    [Fact]
    public void J03_settings_change_reach_the_mixer_save_to_player_prefs_load_on_next_boot_and_restore_defaults()
    {
        BootWithPad();
        Move(0, -1, 3);
        Press("Submit");
        Move(-1, 0);
        Move(0, -1);
        Move(-1, 0, 2);
        Move(0, -1, 3);
        Press("Submit");
        Move(0, -1);
        Move(1, 0);
        Move(0, -1);
        Press("Submit");
        Move(0, -1);
        Press("Submit");
        GameSettingsManager manager = GameManager.Instance.GameSettingsManager;
        Assert.True(manager.MainAudioMixer.GetFloat("MusicVolume", out float db));
        Assert.Equal(20f * Mathf.Log10(0.8f), db, 2);

        Engine.Reset();
        Application.SetPersistentDataPath(DataDir);
        BootWithPad();
        OverallGameSettings s = GameManager.Instance.GameSettingsManager.OverallGameSettings;
        Assert.Equal((0.9f, 0.8f, 1f, false, 1920, true, false),
            ((float)System.Math.Round(s.masterVolume, 3), (float)System.Math.Round(s.musicVolume, 3), s.sfxVolume, s.fullscreen, s.resolutionWidth, s.allowDuplicatePlayerColors, s.nameTagsEnabled));
        Assert.Equal(1080, Screen.height);

        Move(0, -1, 3);
        Press("Submit");
        Move(0, -1, 8);
        Press("Submit");
        Assert.Equal((1f, true, 2560, false, true), (PlayerPrefs.GetFloat("MasterVolume"), PlayerPrefs.GetInt("Fullscreen") == 1,
            PlayerPrefs.GetInt("ResolutionWidth"), PlayerPrefs.GetInt("AllowDuplicatePlayerColors") == 1, PlayerPrefs.GetInt("NameTagsEnabled") == 1));
        Assert.Equal(1f, GameObject.Find("Master volume").GetComponent<Slider>().value);
    }

    [Fact]
    public void J04_how_to_play_shows_each_selected_tips_localized_title_and_text()
    {
        BootWithPad();
        Move(0, -1, 4);
        Press("Submit");
        var seen = new System.Collections.Generic.HashSet<string>();
        for (int i = 0; i < 5; i++, Move(0, -1))
        {
            TipCardUI card = GameObject.Find(Selected).GetComponent<TipCardUI>();
            string title = GameObject.Find("Tip title").GetComponent<TMPro.TMP_Text>().text, text = GameObject.Find("Tip text").GetComponent<TMPro.TMP_Text>().text;
            Assert.Equal((card.TitleKey.Localize(LocalizedTable.GameplayTips), card.DescriptionKey.Localize(LocalizedTable.GameplayTips)), (title, text));
            Assert.DoesNotContain("Tip_", title + text);
            seen.Add(title);
        }
        Assert.Equal(5, seen.Count);
    }

    [Fact]
    public void J24_J25_boot_plays_the_main_menu_music_with_the_screen_faded_in()
    {
        BootWithPad();
        Assert.Equal(new[] { "mainMenu" }, Object.FindObjectsOfType<IntroloopPlayer>().Where(p => p.IsPlaying).Select(p => p.PlayingAudio.name));
        Assert.True(ScreenTransitionEffectsManager.ScreenIsFullyFadedIn);
    }
}
