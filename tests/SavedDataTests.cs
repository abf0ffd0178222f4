using System;
using System.IO;
using System.Linq;
using E7.Introloop;
using Mole.AudioManagement;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The saved data behind the menus: versus rulesets, achievements, unlocks; and the music and sounds.</summary>
public class SavedDataTests : TestGame
{
    /// <summary>
    /// Takes the first TMP_Text found under the object, so a row's or button's label comes from its
    /// first text child.
    /// </summary>
    static string Label(GameObject go) => go.GetComponentInChildren<TMP_Text>().text;
    /// <summary>
    /// Gives the labels of the direct children of "Rulesets" in hierarchy order, which is the order
    /// the tests compare against.
    /// </summary>
    static string[] Rows() => GameObject.Find("Rulesets").transform.Cast<Transform>().Select(r => Label(r.gameObject)).ToArray();
    /// <summary>
    /// The lobby counts as open once any object named PlayerJoinManager exists.
    /// </summary>
    static bool LobbyOpen => GameObject.Find("PlayerJoinManager") != null;

    /// <summary>Types into the Steam overlay's open text input and submits it.</summary>
    void Type(string text)
    {
        // The assertion fails the test if the call reports that no text was taken.
        Assert.True(SteamUtils.TypeGamepadText(text));
        // Waits the same 0.3 s as Tap so the menu can take the text and move selection on.
        Engine.RunSeconds(0.3f);
    }

    /// <summary>
    /// The 2020 LastUsed date makes this ruleset older than any saved during the test, and the list
    /// order in later tests depends on that.
    /// </summary>
    static void SaveCustom(string name) =>
        RulesetPersistence.SaveRuleset(new SerializableRuleset { rulesetName = name, roundsToPlay = 5, gameDifficultyMultiplier = 1f, LastUsed = new DateTime(2020, 1, 1) });

    [Fact]
    public void J05_a_ruleset_named_by_typing_is_saved_under_that_name_chosen_and_opens_the_lobby()
    {
        Boot(1);
        Tap(1, "Submit");
        // With nothing saved, only the two predefined rulesets are listed.
        Assert.Equal(new[] { "Classic", "Quick" }, Rows());
        Tap(1, "Submit");
        Assert.Equal("Name", Selected);
        Tap(1, "Submit"); // opens the Steam overlay's text input
        Type("Long Rounds");
        Assert.Equal("Rounds", Selected); // the keyboard hands on to the next element
        Nav(1, "RDDDRDRR");
        Assert.Equal("First to win 25 Rounds", Text("Rounds value"));
        Assert.Equal("Tundra", Text("Planet Text"));
        Assert.Equal("Difficulty (7)", Text("Difficulty value"));
        Nav(1, "D", 3);
        Assert.Equal("Save", Selected);
        Tap(1, "Submit");

        SerializableRuleset saved = Assert.Single(RulesetPersistence.LoadAll());
        // The typed "Long Rounds" is stored lowercased, the Tundra shown in the menu is stored as
        // 1, and difficulty 7 is stored as multiplier 1.2.
        Assert.Equal(("long rounds", 25, 1, 1.2f, true), (saved.rulesetName, saved.roundsToPlay, saved.planetRegionNameDataSOIntSelected, saved.gameDifficultyMultiplier, saved.powerupsEnabled));
        Assert.Equal("long rounds", GameManager.Instance.CurrentRuleset.RulesetName);
        Assert.True(LobbyOpen);
    }

    [Fact]
    public void J05_renaming_a_custom_ruleset_to_a_taken_name_replaces_its_entry_under_a_numbered_name()
    {
        SaveCustom("arena");
        Boot(1);
        Tap(1, "Submit");
        // Saved custom rulesets are listed above the predefined ones.
        Assert.Equal(new[] { "arena", "Classic", "Quick" }, Rows());
        Nav(1, "DR");
        Assert.Equal("Edit", Selected);
        Tap(1, "Submit");
        Assert.Equal("arena", Find<TMP_InputField>("Name").text);
        Tap(1, "Submit");
        // "Quick " clashes with the predefined Quick, so the name becomes "quick.1". Because this
        // is an edit, it replaces "arena" and does not add a second entry.
        Type("Quick ");
        Nav(1, "D", 7);
        Tap(1, "Submit");

        SerializableRuleset saved = Assert.Single(RulesetPersistence.LoadAll());
        Assert.Equal(("quick.1", 5), (saved.rulesetName, saved.roundsToPlay));
    }

    [Fact]
    public void J05_an_empty_typed_name_gives_a_new_ruleset_the_first_free_custom_number_and_leaves_an_edited_one_its_old_name()
    {
        SaveCustom("custom 1");
        Boot(1);
        Tap(1, "Submit");
        Tap(1, "Submit"); // Create ruleset
        Tap(1, "Submit");
        // An empty name on a new ruleset skips the taken "custom 1" and takes "custom 2".
        Type("");
        Nav(1, "D", 7);
        Tap(1, "Submit");
        Assert.Equal("custom 2", GameManager.Instance.CurrentRuleset.RulesetName);

        // Only the engine is reset; DataDir is kept, so the next boot finds both saved rulesets.
        Engine.Reset();
        Boot(1);
        Tap(1, "Submit");
        Nav(1, "DDR"); // the older one's Edit
        Tap(1, "Submit");
        Tap(1, "Submit");
        // A name of only a space, given while editing, keeps the old name "custom 1"; LoadAll
        // lists the more recently used "custom 2" first.
        Type(" ");
        Nav(1, "D", 7);
        Tap(1, "Submit");
        Assert.Equal(new[] { "custom 2", "custom 1" }, RulesetPersistence.LoadAll().Select(r => r.rulesetName));
    }

    [Fact]
    public void J05_delete_asks_first_and_choosing_a_predefined_ruleset_stamps_its_use_and_opens_the_lobby()
    {
        SaveCustom("arena");
        Boot(1);
        Tap(1, "Submit");
        // From the first row, down and then left reaches the Delete button of "arena".
        Nav(1, "DL");
        Assert.Equal("Delete", Selected);
        Tap(1, "Submit");
        Assert.Equal("arena", Text("Ruleset to delete"));
        // Confirms the dialog; nothing is deleted until this second Submit.
        Tap(1, "Submit");
        Assert.Empty(RulesetPersistence.LoadAll());
        Assert.Equal(new[] { "Classic", "Quick" }, Rows());

        Nav(1, "D");
        Assert.Equal("Quick", Label(EventSystem.current.currentSelectedGameObject));
        // Choosing a predefined ruleset saves no ruleset entry, but its name is written to
        // ruleset_mru.json.
        Tap(1, "Submit");
        Assert.Equal("Quick", GameManager.Instance.CurrentRuleset.RulesetName);
        Assert.Contains("\"Quick\"", File.ReadAllText(Path.Combine(DataDir, "CustomRulesets", "ruleset_mru.json")));
        Assert.True(LobbyOpen);
    }

    static void SaveAchievements()
    {
        var save = new UnlockSaveData();
        // TOURIST is unlocked, and SURVIVOR is part-way, at 4 of the 10 the menu shows.
        save.achievements.Add(new AchievementSaveData("TOURIST") { isUnlocked = true });
        save.achievements.Add(new AchievementSaveData("SURVIVOR") { currentProgress = 4 });
        Assert.True(AchievementPersistence.SaveUnlockData(save));
    }

    [Fact]
    public void J22_the_achievement_menu_shows_the_saved_state_sorted_and_the_demo_keeps_steam_sync_off()
    {
        SaveAchievements();
        Boot(1);
        // In the demo the main menu's Achievements button opens the store page, so the menu is opened through its manager.
        var menu = UnityEngine.Object.FindObjectOfType<AchievementMenuUI>(true);
        UnityEngine.Object.FindObjectOfType<MainMenuUIManager>().OpenMenu(menu);
        Engine.RunSeconds(0.3f);

        AchievementSlotUI[] slots = menu.GetComponentsInChildren<AchievementSlotUI>();
        // The unlocked TOURIST comes first, then SURVIVOR with progress, then the untouched
        // FIRST_WIN.
        Assert.Equal(new[] { "TOURIST", "SURVIVOR", "FIRST_WIN" }, slots.Select(s => s.Achievement.achievementID));
        Assert.Equal(new[] { "TouristIcon", "Locked", "Locked" }, slots.Select(s => s.transform.Find("Icon").GetComponent<Image>().sprite.name));
        Assert.Equal(("Tourist", "Unlocked: Planet"), (Text("Achievement name"), Text("Achievement reward")));
        Nav(1, "R");
        Assert.Equal(("Survivor", "Reward: Colour", "4 / 10"), (Text("Achievement name"), Text("Achievement reward"), Text("Achievement progress")));
        // 4 of 10 fills the bar to 0.4, compared to three decimal places.
        Assert.Equal(0.4f, Find<Slider>("Progress bar").value, 3);

        // The demo shows no Sync Steam button.
        Assert.Null(GameObject.Find("Sync Steam"));
        Assert.True(SteamAchievementWrapper.Instance.IsSteamAvailable());
        SteamAchievementWrapper.Instance.UnlockSteamAchievement("TOURIST");
        Engine.RunSeconds(0.1f);
        // Steam is reported available, yet the unlock never reaches SteamUserStats.
        Assert.Empty(SteamUserStats.Achievements);
    }

    [Fact]
    public void J22_custom_statistics_come_back_from_the_saved_achievement_data()
    {
        var save = new UnlockSaveData();
        save.statistics.customStats["DummyHits"] = 7;
        Assert.True(AchievementPersistence.SaveUnlockData(save));
        // The custom statistic survives a save and load through disk.
        Assert.Equal(7, AchievementPersistence.LoadUnlockData().statistics.customStats["DummyHits"]);
    }

    [Fact]
    public void J22_unlock_toasts_show_one_at_a_time_in_order()
    {
        Boot(1);
        var toasts = UnityEngine.Object.FindObjectOfType<AchievementNotificationUI>();
        toasts.QueueNotification(new AchievementNotificationData { achievementName = "Tourist", unlockRewardName = "Planet" });
        toasts.QueueNotification(new AchievementNotificationData { achievementName = "Survivor", unlockRewardName = "Colour" });
        Engine.RunSeconds(1f);
        // After 1 s only the first toast is showing; the second waits in the queue.
        Assert.Equal(("Tourist", "Unlocked: Planet"), (Text("ToastName"), Text("ToastReward")));
        Engine.RunSeconds(6.5f);
        // By 7.5 s the first toast has gone and the second is shown.
        Assert.Equal("Survivor", Text("ToastName"));
        Engine.RunSeconds(7f);
        // By 14.5 s both have finished and no toast object remains.
        Assert.Null(GameObject.Find("AchievementToast"));
        var played = UnityEngine.Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>().Played;
        // Each toast plays the AchievementUnlocked sound once at full volume.
        Assert.Equal(2, played.Count(p => p.clip.name == nameof(SoundType.AchievementUnlocked) && p.volume == 1f));
    }

    [Fact]
    public void J23_demo_unlocks_ignore_saved_achievement_rewards_and_menus_offer_only_unlocked_planets()
    {
        SaveAchievements(); // TOURIST's reward is the Factory planet
        Boot(1);
        // Even though the save marks TOURIST unlocked, the demo keeps its Factory reward locked.
        Assert.False(UnlockManager.Instance.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Factory));
        Tap(1, "Submit");
        Tap(1, "Submit");
        Nav(1, "D", 4);
        Assert.Equal("Space", Text("Planet Text"));
        Nav(1, "R");
        Assert.Equal("Tundra", Text("Planet Text"));
        Nav(1, "R");
        // The planet choice cycles only through Space and Tundra, wrapping from Tundra back to
        // Space.
        Assert.Equal("Space", Text("Planet Text"));
    }

    [Fact]
    public void J24_menu_music_crossfades_to_the_planet_then_drum_roll_and_victory_and_sounds_play_at_their_volume()
    {
        Boot(1);
        IntroloopPlayer[] players = UnityEngine.Object.FindObjectOfType<MusicLoopingManager>().GetComponentsInChildren<IntroloopPlayer>();
        // Returns the player whose current clip has that name, or null if none does.
        IntroloopPlayer Playing(string music) => players.FirstOrDefault(p => p.PlayingAudio != null && p.PlayingAudio.name == music);
        Assert.NotNull(Playing("mainMenu"));

        Tap(1, "Submit");
        // With nothing saved, two steps down from the first row is Quick.
        Nav(1, "D", 2);
        Tap(1, "Submit");
        Assert.Equal("Quick", GameManager.Instance.CurrentRuleset.RulesetName); // starts on Tundra
        // Raises the game start directly rather than waiting out the lobby countdown.
        PlayerJoinManager.GameStartTriggered(); // what the lobby countdown raises
        Until(() => Playing("P1_Tundra") != null, 1f, "Tundra music");
        Engine.RunSeconds(0.05f);
        // The ?? 0f turns a menu player that is already gone into a range failure instead of a
        // null exception.
        Assert.InRange(Playing("mainMenu")?.FadeVolume ?? 0f, 0.1f, 0.9f); // the menu music fades out as the planet's fades in
        Assert.InRange(Playing("P1_Tundra").FadeVolume, 0.1f, 0.9f);
        Engine.RunSeconds(0.3f);
        Assert.Null(Playing("mainMenu"));

        // The versus end's calls (VersusEndedManager.CoreProcessing); the match that leads there is J09's.
        MusicLoopingManager.Instance.PlayMusicBasedOnEnum(MusicName.drumRoll, 0.5f);
        Until(() => Playing("drumRoll") != null, 1f, "drum roll");
        MusicLoopingManager.Instance.PlayMusicBasedOnEnum(MusicName.victory, 0.3f);
        // Waits for victory to reach full fade volume; by then the drum roll has stopped.
        Until(() => Playing("victory")?.FadeVolume == 1f, 1f, "victory");
        Assert.Null(Playing("drumRoll"));

        var played = UnityEngine.Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>().Played;
        foreach (SoundType type in Enum.GetValues(typeof(SoundType)))
        {
            SoundManager.PlaySound(type, 0.5f);
            // Each SoundType's clip is named after its enum value and plays at exactly the
            // requested volume.
            Assert.Equal((type.ToString(), 0.5f), (played.Last().clip.name, played.Last().volume));
        }
    }
}
