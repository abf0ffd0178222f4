using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

/// <summary>Co-op and endless started from the main menu's buttons through the lobby, as players would.</summary>
public class ModesTests : TestGame
{
    /// <summary>Joins and confirms shape, colour (that many steps right) and face set (that many steps right of the first unlocked).</summary>
    void Join(int player, string colour, string faceSet)
    {
        Tap(player, "Submit");
        Nav(player, "D");
        Tap(player, "Submit");
        Nav(player, colour + "D");
        Tap(player, "Submit");
        Nav(player, "DD" + faceSet + "D");
        Tap(player, "Submit");
    }

    /// <summary>Walks the joined players up into the ready region and runs until the level's round is on, with its turrets switched off.</summary>
    void ReadyAndPlay(string level, int players)
    {
        for (int p = 1; p <= players; p++) Stick(p, 0, 1, 0);
        Engine.RunSeconds(0.4f);
        for (int p = 1; p <= players; p++) Stick(p, 0, 0, 0);
        Until(() => Scene == level, 15f, level);
        foreach (Transform c in GameObject.Find(level).transform)
            if (c.GetComponentsInChildren<NonPlayerObject>(true).Any(o => o is IRotatableSpawner)) c.gameObject.SetActive(false);
        Until(() => LevelManager.Instance.RoundInProgress, 5f, "Go!");
    }

    static void Defeat(int player) => Player(player).GetComponent<PlayerHealth>().TakeDamage(1);

    [Fact]
    public void J15_coop_plays_rounds_on_a_planet_by_player_ones_ruleset_then_the_boss_round_then_the_next_planet()
    {
        OpenLobby(1);
        Join(1, "", "R"); // Faces2: the Classic ruleset, three rounds a planet from Space
        Join(2, "R", ""); // Faces1: Quick, which only player 1's choice may set
        ReadyAndPlay("Space1", 2);
        Assert.Same(Data.Current.Rulesets[0], GameManager.Instance.CurrentRuleset);
        Tilemap[] layouts = Object.FindObjectOfType<RandomTilemapSelector>().GetComponentsInChildren<Tilemap>();
        GameObject boss = GameObject.Find("Space1").transform.Find("Co-op boss").gameObject;

        for (int round = 1; round <= 3; round++)
        {
            Assert.Equal(LevelWinCondition.EarnMostPointsTimed, LevelManager.Instance.CurrentLevelWinCondition);
            Assert.Contains(LevelManager.Instance.ActiveTilemap, layouts);
            Assert.Equal(round == 3, boss.activeSelf);
            Assert.True(Player(1).CanMove && Player(2).CanMove && GameObject.Find("P2 out") == null);
            Defeat(2);
            Engine.RunSeconds(2.5f); // longer than a revive: a defeated co-op player stays out of the round
            Assert.True(LevelManager.Instance.RoundInProgress && Player(1).CanMove && !Player(2).CanMove);
            Defeat(1); // all defeated: the round ends
            Until(() => !LevelManager.Instance.RoundInProgress, 1f, "round end");
            if (round < 3) Until(() => LevelManager.Instance.RoundInProgress, 6f, "next round on the same planet");
            Assert.Equal("Space1", Scene);
        }
        Until(() => Scene == "Tundra1", 10f, "next planet");
        Until(() => LevelManager.Instance.RoundInProgress, 5f, "Go!");
        Assert.False(GameObject.Find("Tundra1").transform.Find("Co-op boss").gameObject.activeSelf);
    }

    [Fact]
    public void Coop_a_player_out_for_a_round_that_ended_by_time_is_back_in_the_next_which_goes_on_while_anyone_stands()
    {
        OpenLobby(1);
        Join(1, "", "R");
        Join(2, "R", "");
        ReadyAndPlay("Space1", 2);
        Defeat(1);
        Until(() => !LevelManager.Instance.RoundInProgress, 25f, "time up");
        Until(() => LevelManager.Instance.RoundInProgress, 6f, "round 2");
        Defeat(2);
        Engine.RunSeconds(1f);
        Assert.True(LevelManager.Instance.RoundInProgress && Player(1).CanMove);
    }

    /// <summary>The records manager as at a fresh start of the game: it keeps its state in static fields.</summary>
    static void FreshRecords() =>
        typeof(SinglePlayerRecordsManager).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

    [Fact]
    public void J16_endless_waves_come_in_and_a_solo_best_time_is_saved_read_back_and_not_saved_for_a_skipped_round()
    {
        string file = Path.Combine(DataDir, "SinglePlayerRecords.json");
        FreshRecords();
        OpenLobby(2);
        Join(1, "", "R");
        ReadyAndPlay("Space1", 1);
        Engine.RunSeconds(5f);
        string[] spawned = Object.FindObjectsOfType<NonPlayerObject>().OfType<IRotatableSpawner>().Select(s => ((Object)s).name).ToArray();
        Assert.Contains("Centre spawner(Clone)", spawned);
        Assert.Single(spawned, n => new[] { "Left", "Right", "Top", "Bottom" }.Any(side => n == side + " spawner(Clone)")); // the other waits for difficulty
        Defeat(1);
        Until(() => Text("RoundEnded Text")?.EndsWith("NEW RECORD!") == true, 1f, "new record");
        float best = SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Space, 0).bestTime;
        Assert.Equal("Survived: " + System.TimeSpan.FromSeconds(best).ToString(@"mm\:ss\.ff") + "\nNEW RECORD!", Text("RoundEnded Text"));
        string saved = File.ReadAllText(file);

        Engine.Reset();
        FreshRecords();
        OpenLobby(2);
        Assert.Equal(best, SinglePlayerRecordsManager.GetRecord(PlanetRegionName.Space, 0).bestTime);
        Join(1, "", "R");
        ReadyAndPlay("Space1", 1);
        Tap(1, "Pause");
        Nav(1, "DDD");
        Tap(1, "Submit");
        Tap(1, "Submit");
        Until(() => Text("RoundEnded Text") == "Draw!", 1f, "skipped round");
        Assert.Equal(saved, File.ReadAllText(file));
    }

    [Fact]
    public void Endless_keeps_its_team_mode_once_a_character_spawns_so_leaving_the_lobby_goes_back_to_the_main_menu()
    {
        OpenLobby(2);
        JoinPlayers(1);
        Assert.Equal(PlayerTeamMode.Endless, PlayerManager.Instance.PlayerTeamMode);
        Hold(1, "Cancel", 1.2f);
        Assert.NotNull(GameObject.Find("MainMenu"));
        Assert.Null(GameObject.Find("VersusRulesetSelectionMenu"));
    }
}
