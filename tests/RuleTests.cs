/*
 * Exercises the rules under the player flows by calling managers and persistence classes directly,
 * and by writing saved files into DataDir before Boot to test missing, empty, broken and repeated
 * entries. The records tests first reset SinglePlayerRecordsManager through reflection, because
 * its state is static and would otherwise carry over from an earlier test. The health and team
 * tests start real versus matches through StartMatch, which readies every player in the lobby and
 * then switches off every level child not named in Fixtures. That leaves only players, targets and
 * hazards acting, so health, scoring and team rules can be checked without turrets, enemies or
 * power-ups interfering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The rules, branches and error paths the jobs rest on: saved files that are missing, empty or broken, record and
/// unlock rules, settings defaults, the planet play order, health and team rules.</summary>
public class RuleTests : TestGame
{
    /// <summary>
    /// Custom("") gives the folder itself, which the first test creates before writing files into
    /// it.
    /// </summary>
    static string Custom(string name) => Path.Combine(DataDir, "CustomRulesets", name);

    [Fact]
    public void Rulesets_an_empty_list_file_reads_as_none_the_first_of_a_repeated_name_is_found_and_mru_times_come_from_the_file()
    {
        Directory.CreateDirectory(Custom(""));
        File.WriteAllText(Custom("ruleset_list.json"), "");
        // Both files are written before Boot, so the manager reads an empty list and an MRU file
        // whose key Quick appears twice, with 100 and then 300.
        File.WriteAllText(Custom("ruleset_mru.json"), "{\"keys\":[\"Quick\",\"Classic\",\"Quick\"],\"values\":[100,200,300]}");
        Boot(1);
        RulesetManager m = RulesetManager.Instance;
        // The empty list file gives no custom rulesets, which leaves only the two built-in ones.
        Assert.Equal(new[] { "Classic", "Quick" }, m.GetAllRulesets().Select(r => r.RulesetName));
        // The lookup calls GetAllRulesetsWithMRU again on every use, and the asserts below show
        // that each call consults the MRU file as it is at that moment.
        long Ticks(string name) => m.GetAllRulesetsWithMRU().First(r => r.RulesetName == name).LastUsed.Ticks;
        Assert.Equal(300, Ticks("Quick")); // a repeated key keeps its later value
        // Classic is set to 500 ticks in memory, but the next read returns the 200 from the file.
        m.UpdatePredefinedMRU("Classic", new DateTime(500));
        Assert.Equal(200, Ticks("Classic")); // unsaved times give way to the file
        File.WriteAllText(Custom("ruleset_mru.json"), "");
        Assert.Equal(300, Ticks("Quick")); // a file that reads as nothing keeps the times in memory
        File.Delete(Custom("ruleset_mru.json"));
        Assert.Equal(0, Ticks("Quick")); // no file: never used

        RulesetPersistence.SaveRuleset(new SerializableRuleset { rulesetName = "a", roundsToPlay = 1 });
        RulesetPersistence.SaveRuleset(new SerializableRuleset { rulesetName = "a", roundsToPlay = 2 }, "b"); // a rename only removes the old name
        m.LoadCustomRulesets();
        // Two saves now carry the name "a", and the lookup returns the first of them, the one with
        // 1 round.
        Assert.Equal(1, m.FindCustomRulesetFromName("a").roundsToPlay);
        m.AddCustomRuleset(new SerializableRuleset { rulesetName = "a", roundsToPlay = 3 }, null);
        // Adding "a" again leaves a single saved ruleset, the latest one with 3 rounds.
        Assert.Equal(3, Assert.Single(RulesetPersistence.LoadAll()).roundsToPlay);

        Tap(1, "Submit"); // never-used rulesets tie: built-in ones stay first
        // Submit from the main menu opens the versus ruleset list, and the names are read from
        // each row under Rulesets in child order.
        Assert.Equal(new[] { "Classic", "Quick", "a" }, GameObject.Find("Rulesets").transform.Cast<Transform>().Select(r => r.GetComponentInChildren<TMP_Text>().text));
    }

    [Fact]
    public void Achievements_a_missing_cut_short_or_overwritten_save_loads_as_nothing_and_the_game_starts_fresh()
    {
        // A fresh data folder has no save, so loading gives null, and saving null reports failure.
        Assert.Null(AchievementPersistence.LoadUnlockData());
        Assert.False(AchievementPersistence.SaveUnlockData(null));
        var save = new UnlockSaveData();
        save.achievements.Add(new AchievementSaveData("TOURIST") { isUnlocked = true });
        save.achievements.Add(new AchievementSaveData("SURVIVOR") { currentProgress = 4 });
        Assert.True(AchievementPersistence.SaveUnlockData(save));
        string path = AchievementPersistence.GetSaveFilePath();
        byte[] bytes = File.ReadAllBytes(path);
        // bytes[..^1] drops the last byte, cutting the file short by one; a file of zeros of the
        // same length is tried next.
        File.WriteAllBytes(path, bytes[..^1]);
        Assert.Null(AchievementPersistence.LoadUnlockData());
        File.WriteAllBytes(path, new byte[bytes.Length]);
        Assert.Null(AchievementPersistence.LoadUnlockData());

        Boot();
        AchievementManager a = AchievementManager.Instance;
        Assert.Equal(3, a.GetAllAchievementsSorted().Count);
        Assert.False(a.IsAchievementUnlocked("TOURIST"));
        // After booting over the broken file, all three achievements exist, but TOURIST is locked
        // and SURVIVOR has no progress, so nothing from the save survived.
        Assert.Equal(0, a.GetAchievementProgress("SURVIVOR"));
    }

    /// <summary>The records manager as at a fresh start of the game: it keeps its state in static fields.</summary>
    static void FreshRecords() =>
        typeof(SinglePlayerRecordsManager).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

    [Fact]
    public void Records_a_corrupt_file_leaves_the_defaults_and_entries_land_by_their_planet_not_their_place()
    {
        string file = Path.Combine(DataDir, "SinglePlayerRecords.json");
        Directory.CreateDirectory(DataDir);
        // The file stops right after the opening bracket, so it cannot be parsed, and Boot keeps
        // the default records.
        File.WriteAllText(file, "{ \"planetRecords\": [");
        FreshRecords();
        Boot();
        Assert.Equal(3540f, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Space, 1).bestTime); // a race level's "no record"
        // The 3540 s default does not count as a valid race record.
        Assert.False(SinglePlayerRecordsManager.HasValidRecord(PlanetRegionName.Space, 1, LevelWinCondition.ReachPointTotal));

        // Each entry names its planet by number, and the asserts show 1 as Tundra and 0 as Space;
        // the Space entry comes last in the list and still lands on Space, with its levelRecords
        // indexed by level.
        File.WriteAllText(file, "{\"planetRecords\":[" +
            "{\"planetRegion\":1,\"levelRecords\":[{\"bestTime\":0,\"bestScore\":7},{\"bestTime\":42.5,\"bestScore\":0},{\"bestTime\":1,\"bestScore\":1}]}," +
            "{\"planetRegion\":9,\"levelRecords\":[{\"bestTime\":5,\"bestScore\":5}]}," +
            "{\"planetRegion\":0,\"levelRecords\":[{\"bestTime\":30,\"bestScore\":0}]}]}");
        SinglePlayerRecordsManager.LoadRecords();
        Assert.Equal(7, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Tundra, 0).bestScore);
        Assert.Equal(42.5f, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Tundra, 1).bestTime);
        Assert.Equal(30f, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Space, 0).bestTime);
        // The file has no record for Space level 1, so that level keeps its default.
        Assert.Equal(3540f, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Space, 1).bestTime);
    }

    [Fact]
    public void Records_survival_keeps_the_longest_time_races_the_shortest_and_timed_levels_the_highest_score_until_a_reset()
    {
        FreshRecords();
        Boot();
        bool Try(PlanetRegionName p, int level, LevelWinCondition c, float time, int score) => SinglePlayerRecordsManager.TryUpdateRecord(p, level, c, time, score);
        const PlanetRegionName Space = PlanetRegionName.Space, Tundra = PlanetRegionName.Tundra;

        // Survival keeps the longest time: 10 is set, 5 is refused, and 12 replaces it.
        Assert.True(Try(Space, 0, LevelWinCondition.Survive, 10f, 0));
        Assert.False(Try(Space, 0, LevelWinCondition.Survive, 5f, 0));
        Assert.True(Try(Space, 0, LevelWinCondition.Survive, 12f, 0));

        Assert.True(Try(Space, 1, LevelWinCondition.ReachPointTotal, 50f, 0)); // under the 59-minute "no record"
        // A race keeps the shortest time, so 60 is slower than 50 and refused, 0 is refused too,
        // and 40 replaces 50.
        Assert.False(Try(Space, 1, LevelWinCondition.ReachPointTotal, 60f, 0));
        Assert.False(Try(Space, 1, LevelWinCondition.ReachPointTotal, 0f, 0));
        Assert.True(Try(Space, 1, LevelWinCondition.ReachPointTotal, 40f, 0));
        Assert.True(SinglePlayerRecordsManager.HasValidRecord(Space, 1, LevelWinCondition.ReachPointTotal));

        Assert.True(Try(Tundra, 0, LevelWinCondition.EarnMostPointsTimed, 10f, 3));
        // A timed level keeps the highest score, and an equal 3 is refused, so a tie is no new
        // record.
        Assert.False(Try(Tundra, 0, LevelWinCondition.EarnMostPointsTimed, 10f, 3));
        // Tundra level 2 and the Random region are refused, and the last assert shows that neither
        // changes the kept records.
        Assert.False(Try(Tundra, 2, LevelWinCondition.EarnMostPointsTimed, 10f, 9));
        Assert.False(Try(PlanetRegionName.Random, 0, LevelWinCondition.Survive, 99f, 0));

        Assert.Equal((12f, 40f, 3), (SinglePlayerRecordsManager.GetRecord(Space, 0).bestTime, SinglePlayerRecordsManager.GetRecord(Space, 1).bestTime,
            SinglePlayerRecordsManager.GetRecord(Tundra, 0).bestScore));

        SinglePlayerRecordsManager.DebugResetAllRecords();
        Assert.False(SinglePlayerRecordsManager.HasValidRecord(Space, 0, LevelWinCondition.Survive));
        SinglePlayerRecordsManager.LoadRecords(); // the file holds no records either
        Assert.False(SinglePlayerRecordsManager.HasValidRecord(Space, 1, LevelWinCondition.ReachPointTotal));
        // With the records cleared, a score of 1 on Tundra level 0 is new again, where before it
        // would have lost to 3.
        Assert.True(Try(Tundra, 0, LevelWinCondition.EarnMostPointsTimed, 10f, 1));
    }

    [Fact]
    public void Settings_unset_prefs_load_the_defaults_and_sfx_and_ui_volumes_reach_their_mixer_groups_a_silent_one_at_minus_80_db()
    {
        // Only the SFX and UI volumes are saved, so every other setting must fall back to its
        // default.
        PlayerPrefs.SetFloat("SFXVolume", 0f);
        PlayerPrefs.SetFloat("UIVolume", 0.5f);
        PlayerPrefs.Save();
        Boot();
        GameSettingsManager manager = GameManager.Instance.GameSettingsManager;
        OverallGameSettings s = manager.OverallGameSettings;
        Assert.Equal((1f, 1f, 0f, 0.5f, true, 2560, 1440, false, true), (s.masterVolume, s.musicVolume, s.sfxVolume, s.uiVolume, s.fullscreen,
            s.resolutionWidth, s.resolutionHeight, s.allowDuplicatePlayerColors, s.nameTagsEnabled));
        float Db(string group) => manager.MainAudioMixer.GetFloat(group, out float db) ? db : float.NaN;
        // A volume of 0 has no finite log (log10(0) is negative infinity), so silence sits at -80
        // dB; 0.5 gives 20·log10(0.5) ≈ -6.02 dB and the default 1 gives 0 dB.
        Assert.Equal(-80f, Db("SfxVolume"), 2);
        Assert.Equal(20f * Mathf.Log10(0.5f), Db("UiVolume"), 2);
        Assert.Equal(0f, Db("MusicVolume"), 2);
    }

    [Fact]
    public void Unlocks_out_of_range_items_are_ignored_eyes_unlock_for_every_shape_and_a_reload_keeps_only_the_demo_defaults()
    {
        Boot();
        UnlockManager u = UnlockManager.Instance;
        // Indices 99, -1, 7 and 42 fall outside their lists and raise no error; the asserts check
        // that the shape and planet ones stay locked.
        u.UnlockItem(UnlockableType.PlayerShape, 99);
        u.UnlockItem(UnlockableType.PlayerColor, -1);
        u.UnlockItem(UnlockableType.PlayerHat, 7);
        u.UnlockItem(UnlockableType.PlanetRegion, 42);
        Assert.False(u.IsItemUnlocked(UnlockableType.PlayerShape, 99));
        Assert.False(u.IsItemUnlocked(UnlockableType.PlanetRegion, 42));

        u.UnlockItem(UnlockableType.PlayerEyes, 0);
        u.UnlockItem(UnlockableType.PlanetRegion, (int)PlanetRegionName.Lava);
        // Unlocking eyes index 0 unlocks entry 0 in the eye list of every shape, not just one.
        Assert.All(Data.Current.EyesPerShape, eyes => Assert.True(eyes.Data[0].IsUnlocked));
        Assert.True(u.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Lava));

        AchievementManager.Instance.Initialize();
        // Initialize reloads the unlocks: the eyes and Lava unlocked above are locked again, while
        // the demo's Tundra stays unlocked.
        Assert.False(u.IsItemUnlocked(UnlockableType.PlayerEyes, 0));
        Assert.False(u.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Lava));
        Assert.True(u.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Tundra));
    }

    [Fact]
    public void Localize_gives_a_missing_key_back_as_it_is_and_fills_arguments()
    {
        Assert.Equal("No_such_key", "No_such_key".Localize(LocalizedTable.RoundWinMessages, 3));
        // A missing key comes back unchanged even when an argument is given, while a found key
        // gets the argument 3 filled into its message.
        Assert.Equal("First to 3 wins!", "FirstTo".Localize(LocalizedTable.RoundWinMessages, 3));
    }

    /// <summary>
    /// Builds the ruleset the planet, health and team tests use: nine rounds, no difficulty
    /// scaling, and the chosen starting planet stored as its int value.
    /// </summary>
    static SerializableRuleset Rules(PlanetRegionName start) =>
        new SerializableRuleset { rulesetName = "test", roundsToPlay = 9, gameDifficultyMultiplier = 1f, planetRegionNameDataSOIntSelected = (int)start };

    [Fact]
    public void Planets_play_from_the_chosen_one_on_in_order_and_a_locked_or_random_choice_starts_on_an_unlocked_planet()
    {
        Boot();
        // Lava and Bouncy are unlocked so that the play order can be followed past the demo
        // planets.
        foreach (PlanetRegionName p in new[] { PlanetRegionName.Lava, PlanetRegionName.Bouncy })
            UnlockManager.Instance.UnlockItem(UnlockableType.PlanetRegion, (int)p);
        var loaded = new List<string>();
        // Records the name of every scene that loads, in load order.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        GameManager.Instance.SetRuleset(Rules(PlanetRegionName.Lava));
        PlayerJoinManager.GameStartTriggered();
        for (int round = 0; round < 3; round++)
        {
            Until(() => LevelManager.Instance.RoundInProgress, 15f, "round " + round);
            // Each round is ended by hand once it is in progress, so three ends followed by the
            // fourth load give the order checked below, starting from Lava and going on to Bouncy
            // and then Space.
            PlayerManager.Instance.TriggerRoundEndManually(-1);
        }
        Until(() => loaded.Count == 4, 15f, "the fourth level");
        Assert.Equal(new[] { "Lava1", "Bouncy1", "Space1", "Space2" }, loaded);

        var unlocked = new[] { PlanetRegionName.Space, PlanetRegionName.Tundra, PlanetRegionName.Lava, PlanetRegionName.Bouncy };
        // Factory is locked and Random leaves the choice open, so in both cases the region started
        // must be one of the four unlocked ones.
        foreach (PlanetRegionName start in new[] { PlanetRegionName.Factory, PlanetRegionName.Random })
        {
            GameManager.Instance.SetRuleset(Rules(start));
            PlayerJoinManager.GameStartTriggered();
            Assert.Contains(LevelManager.Instance.CurrentRegion, unlocked);
        }
    }

    /// <summary>
    /// The level children StartMatch keeps active: grid, targets, dummy, settings, score zone,
    /// hazards and pause objects.
    /// </summary>
    static readonly string[] Fixtures = { "Grid", "Target A", "Target B", "Dummy", "LevelSettings", "Score zone", "Spikes", "Acid", "Pit", "BulletDestroyedEffectManager", "PauseManager", "PauseCanvas" };

    /// <summary>Versus with that ruleset and players (player 2 on the other team if asked), until the level's round is on with its turrets, enemies and power-ups off.</summary>
    void StartMatch(IRulesetData ruleset, int players, string level, bool teams = false)
    {
        OpenLobby(0, pads: players);
        // The ruleset is set before anyone joins, so the match the lobby starts uses it.
        GameManager.Instance.SetRuleset(ruleset);
        JoinPlayers(players);
        if (teams)
        {
            Walk(2, 0, -1, 0.2f);
            // The same charged dash into the team switch as in the lobby test, which puts player 2
            // on the other team.
            Hold(2, "Dash", 0.6f);
        }
        for (int p = 1; p <= players; p++)
        {
            Stick(p, 0, 1, 0);
            // Until polls this lambda within the same iteration, so it reads the current p.
            Until(() => Player(p).transform.position.y > 3f, 3f, "ready");
            Stick(p, 0, 0);
        }
        Until(() => Scene == level, 15f, level);
        // Every child of the level root not named in Fixtures is switched off before the round
        // begins.
        foreach (Transform c in GameObject.Find(level).transform) if (!Fixtures.Contains(c.name)) c.gameObject.SetActive(false);
        Until(() => LevelManager.Instance.RoundInProgress, 5f, "Go!");
    }

    [Fact]
    public void Health_heals_up_to_its_max_invincibility_is_only_ever_lengthened_and_a_full_dash_or_defeat_blocks_damage_or_healing()
    {
        StartMatch(Rules(PlanetRegionName.Space), 2, "Space1");
        PlayerHealth h = Player(1).GetComponent<PlayerHealth>();
        h.SetMaxHealth(3);
        h.Heal(5);
        // Healing 5 with a max of 3 stops at 3.
        Assert.Equal(3, h.CurrentHealth);
        h.TakeDamage(1);
        h.TakeDamage(1); // while invincible
        // The first hit takes health from 3 to 2 and starts invincibility, so the second hit does
        // nothing.
        Assert.Equal((2, true), (h.CurrentHealth, h.IsInvincible));
        h.TriggerInvincibility(InvincibilityReason.Reviving); // 2 s
        h.TriggerInvincibility(InvincibilityReason.TookDamage); // 1.5 s: does not shorten it
        Engine.RunSeconds(1.7f);
        Assert.True(h.IsInvincible);
        Engine.RunSeconds(0.5f);
        // Reviving runs 2 s and the later TookDamage does not cut it to 1.5 s: still invincible at
        // 1.7 s, and off by 2.2 s.
        Assert.False(h.IsInvincible);

        Walk(1, -1, 0);
        StandInInput.Hold(Pads[0], "Dash", 0.6f);
        Until(() => Player(1).IsFullyChargedDash, 2f, "a full dash");
        h.TakeDamage(1);
        // During a full dash a hit takes no health and grants no invincibility, so health stays at
        // 2.
        Assert.Equal((2, false), (h.CurrentHealth, h.IsInvincible));
        Until(() => !Player(1).IsFullyChargedDash, 2f, "the dash ending");
        h.TakeDamage(2);
        h.Heal(1);
        // Once the dash ends, 2 damage takes health from 2 to 0, and a defeated player is not
        // healed by the 1 that follows.
        Assert.True(h.IsDefeated);
    }

    [Fact]
    public void Teams_spare_teammates_unless_friendly_fire_is_on_and_a_tied_target_round_goes_to_the_team_that_scored_last()
    {
        SerializableRuleset rules = Rules(PlanetRegionName.Tundra);
        StartMatch(rules, 3, "Tundra1", teams: true); // players 1 and 3 against player 2
        Assert.Equal(PlayerTeamMode.TeamsCompete, PlayerManager.Instance.PlayerTeamMode);
        int hits = 0;
        // Only events flagged as damage are counted, so hits is the number of times player 3 was
        // hurt.
        Player(3).GetComponent<PlayerHealth>().OnHealthChanged += (health, max, tookDamage) => hits += tookDamage ? 1 : 0;
        Player(1).PowerUpHandler.ApplyPowerUpEffect(Data.Current.PowerUps[(int)PowerUpType.Sharp]); // any bump hurts
        Walk(1, -1, 0, 0.5f); // into player 3
        Walk(1, 1, 0, 0.3f);
        // Teammates 1 and 3 bump with friendly fire off, and player 3 takes no damage.
        Assert.Equal(0, hits);
        rules.friendlyFireEnabled = true;
        Walk(1, -1, 0, 0.5f);
        // With friendly fire turned on in the ruleset, the same bump hurts player 3 once.
        Assert.Equal(1, hits);

        Tap(1, "Pause");
        // Skip level is found by stepping down and confirmed by a second Submit, which moves play
        // to Tundra2 with its targets.
        for (int i = 0; i < 6 && Selected != "Skip level"; i++) Nav(1, "D");
        Tap(1, "Submit");
        Tap(1, "Submit");
        Until(() => Scene == "Tundra2", 15f, "Tundra2");
        Until(() => LevelManager.Instance.RoundInProgress, 5f, "Go!");
        Find<NonPlayerHealth>("Target A").TakeDamage(1, Player(3));
        Find<NonPlayerHealth>("Target B").TakeDamage(1, Player(2)); // one target each team: 1 - 1, team 2 last
        ScoreManager scores = GameManager.Instance.ScoreManager;
        Assert.Equal(1, scores.GetScore(1));
        // Player 3's team hits A first and player 2's team hits B last: the score ties at 1, and
        // player 2 ranks 1 while players 1 and 3 share rank 2.
        Assert.Equal(new[] { 2, 1, 2 }, scores.GetPlayerCurrentRankings()); // tied players share a rank
    }
}
