using System.Linq;
using System.Reflection;
using E7.Introloop;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A versus match played with two gamepads from the main menu: levels, rounds, win conditions, control, health, scoring, pause.</summary>
public class VersusTests : TestGame
{
    const int Classic = 0, Quick = 1;

    /// <summary>Steps the player's menu down until the named element is selected.</summary>
    void Select(int player, string name)
    {
        for (int i = 0; i < 6 && Selected != name; i++) Nav(player, "D");
        Assert.Equal(name, Selected);
    }

    static ScoreManager Scores => GameManager.Instance.ScoreManager;
    static bool Playing(string music) => Object.FindObjectsOfType<IntroloopPlayer>().Any(p => p.PlayingAudio?.name == music);

    /// <summary>Boots, picks a ruleset, joins two players with random looks and walks them into the ready region.</summary>
    void StartMatch(int ruleset, bool teams = false)
    {
        OpenLobby(0, ruleset);
        JoinPlayers(2);
        if (teams) // player 2 dashes into the team switch below it
        {
            Walk(2, 0, -1, 0.2f);
            Hold(2, "Dash", 0.6f);
        }
        for (int p = 1; p <= 2; p++) // up into the ready region
        {
            Stick(p, 0, 1, 0);
            Until(() => Player(p).transform.position.y > 3f, 3f, "ready");
            Stick(p, 0, 0);
        }
    }

    static readonly string[] Fixtures = { "Grid", "Target A", "Target B", "Dummy", "LevelSettings", "Score zone", "Spikes", "Acid", "Pit", "BulletDestroyedEffectManager", "PauseManager", "PauseCanvas" };

    /// <summary>Runs until the level has loaded and the round is on, with the arena's own turrets, enemies and power-ups switched off.</summary>
    void Arrive(string level)
    {
        Until(() => Scene == level, 15f, level);
        foreach (Transform c in GameObject.Find(level).transform) if (!Fixtures.Contains(c.name)) c.gameObject.SetActive(false);
        Until(() => LevelManager.Instance.RoundInProgress, 5f, "Go!");
    }

    void Skip(int player)
    {
        Tap(player, "Pause");
        Select(player, "Skip level");
        Tap(player, "Submit");
        Tap(player, "Submit");
    }

    [Fact]
    public void J09_a_match_goes_level_by_level_to_the_versus_end_then_plays_again_or_returns_to_the_main_menu()
    {
        StartMatch(Quick);
        Until(() => Text("ReadyGo Text") == "Ready?", 15f, "Ready?");
        Assert.Equal("Tundra1", Scene); // Quick starts on its planet, level 1
        Arrive("Tundra1");
        Assert.Equal("Go!", Text("ReadyGo Text"));

        Skip(1);
        Assert.Equal("Draw!", Text("RoundEnded Text"));
        Assert.Equal("First to 1 wins!", Text("RoundEndedScore Text"));
        Arrive("Tundra2");
        Hold(1, "Dash", 0.55f); // each defeats the target above; the later point breaks the tie
        Hold(2, "Dash", 0.55f);
        Assert.StartsWith("P2 ", Text("RoundEnded Text"));

        Until(() => Scene == "Tundra_VersusEnd", 10f, "versus end");
        Until(() => Playing("drumRoll"), 1f, "drum roll");
        Until(() => Selected == "Play again", 10f, "end menu");
        Assert.True(Playing("victory"));
        Assert.Equal(("1st", "2nd"), (Text("P2 ranking"), Text("P1 ranking")));
        Assert.True(Find<ParticleSystem>("Confetti").isPlaying);

        Tap(1, "Submit");
        Arrive("Tundra1");
        Assert.Equal(0, Scores.GetScore(1));
        Skip(1);
        Arrive("Tundra2");
        Skip(1);
        Arrive("Space1"); // the next planet after the last level
        Walk(2, 0, -1, 0.5f); // into the spikes: player 1 survives
        Until(() => Scene == "Space_VersusEnd", 10f, "versus end");
        Until(() => Selected == "Play again", 10f, "end menu");
        Select(1, "Return to main menu");
        Tap(1, "Submit");
        Until(() => Scene == "MainMenu", 5f, "main menu");
        Assert.False(GameManager.Instance.IsGameActive);
        Assert.Equal(0, PlayerManager.Instance.PlayerCount);
        Camera camera = GameCamera.Instance.Camera; // the level's framing is gone
        Assert.Equal((new Vector3(0, 0, -10), 12f), (camera.transform.position, camera.orthographicSize));
    }

    [Fact]
    public void J25_the_screen_fades_out_before_a_level_loads_and_in_after_with_the_levels_camera_and_spawn_points()
    {
        bool fadedOutAtLoad = false;
        SceneManager.sceneLoaded += (scene, mode) => fadedOutAtLoad |= scene.name == "Space1" && ScreenTransitionEffectsManager.ScreenIsFullyFadedOut;
        StartMatch(Classic);
        Until(() => Scene == "Space1", 15f, "Space1");
        Assert.True(fadedOutAtLoad);
        Until(() => ScreenTransitionEffectsManager.ScreenIsFullyFadedIn, 1f, "fade in");
        Camera camera = GameCamera.Instance.Camera;
        Assert.Equal((new Vector3(0, 1, -10), 10f), (camera.transform.position, camera.orthographicSize));
        Assert.Equal((new Vector3(-5, 0, 0), new Vector3(5, 0, 0)), (Player(1).transform.position, Player(2).transform.position));
        Assert.Equal(0f, Player(1).transform.eulerAngles.z);
    }

    [Fact]
    public void Bullets_still_flying_when_a_round_ends_go_back_to_their_pools_before_the_next_level()
    {
        StartMatch(Classic);
        Arrive("Space1");
        GameObject bullet = GameManager.Instance.BulletPoolManager.GetBullet(BulletType.Standard, Vector2.up, 1, 0.1f, 0, 0, 60f, false, true);
        bullet.transform.position = new Vector3(0, -20, 0); // far below, out of everyone's way
        Walk(2, 0, -1, 0.5f); // into the spikes: the round ends
        Arrive("Space2");
        Assert.Empty(GameManager.Instance.BulletPoolManager.ActiveBullets);
    }

    [Fact]
    public void J10_each_win_condition_ends_its_round_with_the_right_winner_and_the_timer_and_long_rounds_work()
    {
        StartMatch(Classic);
        Arrive("Space1"); // Survive
        Assert.Null(Text("Time left"));
        Engine.RunSeconds(46f);
        Assert.Equal(1.1f, GameManager.Instance.GameDifficultyMultiplier, 3);
        Walk(2, 0, -1, 0.5f); // into the spikes
        Assert.Equal((1, 0), (Scores.GetScore(0), Scores.GetScore(1)));
        Assert.Equal(1f, GameManager.Instance.GameDifficultyMultiplier, 3);

        Arrive("Space2"); // ReachPointTotal: 3 points
        Assert.Equal("First to 3 points wins!", Text("Goal"));
        Walk(1, 1, 0, 0.35f); // into the score region
        Until(() => Scores.GetScore(0) == 2, 5f, "P1 reaches 3 points");
        Assert.Equal(3, Scores.GetRoundPoints(0));

        Arrive("Tundra1"); // EarnMostPointsTimed, nobody scores: sudden death
        Assert.Equal("00:10", Text("Time left"));
        Engine.RunSeconds(5f);
        Assert.Equal("00:05", Text("Time left"));
        Until(() => Text("Sudden death") != null, 6f, "sudden death");
        Assert.Null(Text("Time left"));
        Walk(2, -1, 0, 0.35f);
        Until(() => Scores.GetScore(1) == 1, 3f, "P2 scores first");

        Arrive("Tundra2"); // DefeatNonPlayerHealths: one target each, the later point breaks the tie
        Hold(1, "Dash", 0.55f);
        Assert.Null(Text("RoundEnded Text"));
        Hold(2, "Dash", 0.55f);
        Assert.Equal((2, 2), (Scores.GetScore(0), Scores.GetScore(1)));
    }

    /// <summary>The player's top speed from a dash held this long, then a wait for the dash cooldown.</summary>
    float DashPeak(int player, float hold)
    {
        StandInInput.Hold(Pads[player - 1], "Dash", hold);
        float peak = 0;
        for (int i = 0; i < (hold + 0.4f) / Engine.FrameLength; i++)
        {
            Engine.Step();
            peak = Mathf.Max(peak, Player(player).Rigidbody.linearVelocity.magnitude);
        }
        Engine.RunSeconds(0.6f);
        return peak;
    }

    [Fact]
    public void J11_players_move_and_dash_harder_the_longer_they_hold_a_dash_hit_knocks_back_and_a_bot_chases_and_dashes()
    {
        StartMatch(Classic);
        Arrive("Space1");
        Walk(1, 1, 0, 0.5f);
        Assert.InRange(Player(1).transform.position.x, -2f, 2f);
        Assert.True(Player(1).FacingDirection.x > 0.99f);

        float wellTimed = DashPeak(1, 0.55f); // released just after full charge, into player 2
        Assert.True(Player(2).transform.position.x > 6f, "knocked back");
        Assert.Equal(1, Player(2).GetComponent<PlayerHealth>().CurrentHealth);
        Walk(1, -1, 0, 0.1f);
        float partial = DashPeak(1, 0.2f), full = DashPeak(1, 0.8f);
        Assert.True(partial < full && full < wellTimed, $"{partial} < {full} < {wellTimed}");

        PlayerMovement bot = Player(2);
        bot.Initialize(1, bot.GetComponentInParent<PlayerContainer>(), new PlayerCustomizationData { Color = Color.blue }, playerIsAI: true);
        Vector2 ToP1() => Player(1).transform.position - bot.transform.position;
        float distance = ToP1().magnitude;
        Until(() => bot.IsFullyChargedDash, 8f, "the bot dashes");
        Assert.True(ToP1().magnitude < distance - 2f, "the bot closes in");
        Assert.True(Vector2.Dot(bot.FacingDirection, ToP1().normalized) > 0.9f, "the bot dashes at player 1");

        // The bot leaves: nothing keeps its input source hooked to the unpause event.
        PlayerManager.Instance.RemovePlayer(1);
        Engine.Step();
        var unpause = (System.Delegate)typeof(PauseManager).GetField("UnpauseCooldownEnded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.DoesNotContain(unpause.GetInvocationList(), d => d.Target is AIInputSource);
    }

    [Fact]
    public void J12_bullets_and_hazards_defeat_players_who_sit_out_or_revive_invincible_and_the_pit_defeats_targets()
    {
        StartMatch(Classic);
        Arrive("Space1"); // Survive: a defeated player is out and the last one standing wins
        GameObject bullet = GameManager.Instance.BulletPoolManager.GetBullet(BulletType.Standard, Vector2.down, 1, 10f, 0, 0, 5f, false, true);
        bullet.transform.position = Player(2).transform.position + Vector3.up * 3;
        Engine.RunSeconds(0.5f);
        Assert.True(Player(2).GetComponent<PlayerHealth>().IsDefeated);
        Assert.False(Player(2).CanMove);
        Assert.Equal(("OUT", "0"), (Text("P2 out"), Text("P2 health")));
        Assert.False(Player(2).GetComponentInChildren<TextMeshPro>().enabled); // name tag
        Assert.Equal(1, Scores.GetScore(0));

        Arrive("Space2"); // ReachPointTotal: defeated players revive
        NonPlayerHealth target = Find<NonPlayerHealth>("Target A");
        Walk(1, 0, 1, 0.15f);
        StandInInput.Hold(Pads[0], "Dash", 0.3f); // a partly charged dash does no damage but knocks the target into the pit
        Until(() => target.IsDefeated, 2f, "pit");
        Assert.Equal(0, Scores.GetRoundPoints(0));
        Engine.RunSeconds(0.5f);

        Walk(1, 0, -1, 0.65f); // into the acid: a point of damage each second
        Until(() => Player(1).GetComponent<PlayerHealth>().IsDefeated, 1.5f, "acid defeat");
        Assert.Equal("OUT", Text("P1 out"));
        Until(() => !Player(1).GetComponent<PlayerHealth>().IsDefeated, 3f, "revival");
        Assert.Equal(new Vector3(-5, 0, 0), Player(1).transform.position);
        Assert.True(Player(1).GetComponent<PlayerHealth>().IsInvincible);
        Assert.Equal(("1", null), (Text("P1 health"), Text("P1 out")));
        Walk(1, 0, -1, 0.45f); // back into the acid, harmless while invincible
        Engine.RunSeconds(1f);
        Assert.False(Player(1).GetComponent<PlayerHealth>().IsDefeated);

        Walk(2, 0, -1, 0.5f); // the spikes
        Assert.True(Player(2).GetComponent<PlayerHealth>().IsDefeated);
    }

    [Fact]
    public void J13_defeats_damage_and_score_regions_earn_points_for_players_and_teams_and_the_hud_shows_round_wins_and_rankings()
    {
        StartMatch(Quick, teams: true);
        Assert.Equal(PlayerTeamMode.TeamsCompete, PlayerManager.Instance.PlayerTeamMode);
        Arrive("Tundra1"); // EarnMostPointsTimed, 10 s
        Hold(1, "Dash", 0.55f); // defeats the target above: 1 point
        Until(() => Text("P1 round points") == "1", 1f, "P1's HUD counts up");
        Assert.Equal("1", Text("Team 1 score"));

        Walk(2, -1, 0, 0.45f); // into the score region: a point a second
        Until(() => Scores.GetRoundPoints(1) == 1, 1.5f, "region point");
        Walk(2, 0, 1, 0.3f); // out of it, turning to the dummy
        int points = Scores.GetRoundPoints(1);
        Hold(2, "Dash", 0.55f); // hits the dummy: a point for the damage
        Assert.Equal((points + 1, 2), (Scores.GetRoundPoints(1), Find<NonPlayerHealth>("Dummy").CurrentHealth));
        Until(() => Text("Team 2 score") == $"{points + 1}", 1f, "team score");

        Until(() => Text("RoundEnded Text") != null, 10f, "time up");
        Engine.RunSeconds(1f);
        Assert.Equal(("1", "1st"), (Text("P2 rounds won"), Text("P2 ranking")));
        Assert.Equal(("0", "2nd"), (Text("P1 rounds won"), Text("P1 ranking")));
    }

    [Fact]
    public void J14_a_players_pause_stops_time_for_their_menu_with_settings_skip_replay_and_exit_and_disconnects_and_focus_loss_pause()
    {
        RulesetPersistence.SaveRuleset(new SerializableRuleset { rulesetName = "no skips", roundsToPlay = 3, gameDifficultyMultiplier = 1f, allowSkipLevel = false,
            LastUsed = new System.DateTime(2020, 1, 1) });
        StartMatch(0); // listed first
        Arrive("Space1");
        Tap(2, "Pause");
        Assert.Equal((true, 0f), (PauseManager.Instance.IsPaused, Time.timeScale));
        Assert.Equal(("P2 Paused", "Resume"), (Text("Pause header"), Player(2).GetComponentInParent<PlayerContainer>().EventSystemAccess.currentSelectedGameObject.name));
        Vector3 at = Player(1).transform.position;
        Walk(1, 1, 0, 0.3f);
        Assert.Equal(at, Player(1).transform.position);

        Select(2, "Settings");
        Tap(2, "Submit");
        Assert.Equal("Master volume", Selected);
        Tap(2, "Cancel");
        Assert.Equal("Settings", Selected);
        Select(2, "Skip level");
        Tap(2, "Submit"); // this ruleset does not allow it
        Assert.Equal("Skip level", Selected);
        Select(2, "Replay level");
        Tap(2, "Submit");
        Assert.Equal("Replay Current Level: ON", Text("Replay level text"));
        Tap(2, "Pause"); // resume
        Assert.Equal((false, 1f), (PauseManager.Instance.IsPaused, Time.timeScale));
        Walk(2, 0, -1, 0.5f); // into the spikes: player 1 wins, and the level is played again
        Arrive("Space1");
        Assert.Equal(1, Scores.GetScore(0));

        StandInInput.Disconnect(Pads[0]);
        Engine.RunSeconds(0.3f);
        Assert.True(PauseManager.Instance.IsAutoPause);
        Assert.Equal("P1 Controller Disconnected", Text("Pause header"));
        StandInInput.Reconnect(Pads[0]);
        Tap(2, "Pause"); // anyone resumes
        Assert.False(PauseManager.Instance.IsPaused);
        Application.SetFocus(false);
        Engine.RunSeconds(0.3f);
        Assert.Equal((true, 0f), (PauseManager.Instance.IsPaused, Time.timeScale));
        Application.SetFocus(true);

        Select(1, "Exit to main menu");
        Tap(1, "Submit");
        Assert.Equal("Confirm exit", Selected);
        Tap(1, "Submit");
        Until(() => Scene == "MainMenu", 5f, "main menu");
        Assert.False(GameManager.Instance.IsGameActive);
    }
}
