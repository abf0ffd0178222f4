/*
 * Drives the join lobby through gamepads with the TestGame helpers, which open it, press buttons,
 * move sticks and run the engine clock. Each test then reads player, team and menu state back from
 * PlayerManager and the scene. Pad numbers given to Tap, Hold and Nav start at 1, while
 * PlayerManager's joined indices start at 0, so pad 1 joining shows up as index 0. Each test runs
 * one flow in order, and every step relies on the state the earlier taps left behind.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The player-join lobby driven with gamepads as players would: joining, leaving, customising, teams and ready-up.</summary>
public class LobbyTests : TestGame
{
    /// <summary>
    /// An expression-bodied property, so it reads the singleton on every access and follows
    /// whichever instance the current boot created.
    /// </summary>
    static PlayerManager Players => PlayerManager.Instance;

    [Fact]
    public void J06_devices_join_at_their_spawn_points_and_leave_by_holding_cancel_or_unplugging()
    {
        OpenLobby(0, pads: 4);
        Tap(1, "Submit");
        // Pad 1's Submit joins it as index 0; its join prompt is then gone and the leave hint
        // shows the cancel sprite.
        Assert.Equal(new[] { 0 }, Players.GetJoinedPlayerIndices());
        Assert.Null(GameObject.Find("Join prompt 1"));
        Assert.Equal("switch_cancel", Find<UnityEngine.UI.Image>("Hold to leave").sprite.name);
        Tap(1, "SecondaryAction");
        // After SecondaryAction the first character is expected at (-6, 0, 0), its spawn point.
        Assert.Equal(new Vector3(-6, 0, 0), Player(1).transform.position);

        Tap(2, "Submit");
        Tap(3, "Submit");
        // Pads 2 and 3 join as indices 1 and 2, and pad 2 holding Cancel for 1.2 s removes index
        // 1, which leaves [0, 2].
        Hold(2, "Cancel", 1.2f);
        Assert.Equal(new[] { 0, 2 }, Players.GetJoinedPlayerIndices());
        // Pads is zero-based, so Pads[2] is the third pad, the one at index 2; the 0.2 s run lets
        // the unplug take effect, which leaves [0].
        StandInInput.Disconnect(Pads[2]);
        Engine.RunSeconds(0.2f);
        Assert.Equal(new[] { 0 }, Players.GetJoinedPlayerIndices());

        Tap(2, "Submit");
        Hold(1, "Cancel", 1.2f);
        Assert.Equal(0, Players.PlayerCount);
        Assert.Null(GameObject.Find("PlayerJoinManager"));
        // Once the lobby is left empty, the join manager object is gone and the versus ruleset
        // menu is shown again.
        Assert.NotNull(GameObject.Find("VersusRulesetSelectionMenu"));
    }

    [Fact]
    public void J07_players_pick_only_unlocked_looks_in_their_own_menus_and_cannot_share_a_colour()
    {
        OpenLobby(1, pads: 4);
        Data data = Data.Current;
        Tap(1, "Submit");
        Nav(1, "L");
        Assert.Equal("Oval", Text("Shape Text")); // left from Circle wraps past the locked shapes
        Nav(1, "D");
        Tap(1, "Submit");
        Nav(1, "D");
        Tap(1, "Submit");
        Nav(1, "RD", 3);
        Tap(1, "Submit");

        PlayerMovement first = Player(1);
        Transform shape = first.transform.GetChild(0);
        Assert.StartsWith("Oval", first.name);
        // EyesPerShape and HatsPerShape are indexed by shape, and the Oval's entry is index 3
        // here; the eye and hat sprites are the first and second children of the shape child.
        Assert.Equal(data.Colors.Data[1].Color, first.ShapeColor);
        Assert.Same(data.EyesPerShape[3].Data[2].Sprite, shape.GetChild(0).GetComponent<SpriteRenderer>().sprite);
        Assert.Same(data.HatsPerShape[3].Data[1].Sprite, shape.GetChild(1).GetComponent<SpriteRenderer>().sprite);
        Assert.Equal("P1", first.GetComponentInChildren<TextMeshPro>().text);

        Tap(2, "Submit");
        Nav(2, "D");
        Tap(2, "Submit");
        Nav(2, "D");
        Tap(2, "Submit"); // player 1's colour: refused
        // Player 2's second step down lands on player 1's colour, so Submit is refused: the colour
        // menu stays open and no character exists at index 1.
        Assert.NotNull(GameObject.Find("Colour menu"));
        Assert.False(Players.PlayerMovementExists(1));
        Tap(2, "SecondaryAction");
        PlayerMovement second = Player(2);
        Assert.NotEqual(first.ShapeColor, second.ShapeColor);
        // After SecondaryAction, player 2's colour must differ from player 1's and be one of
        // colours 1 to 4.
        Assert.Contains(second.ShapeColor, new[] { 1, 2, 3, 4 }.Select(i => data.Colors.Data[i].Color));
        // The "(Clone)" suffix Unity adds to instantiated prefabs is removed before comparing with
        // shape names.
        Assert.Contains(second.name.Replace("(Clone)", ""), new[] { "Circle", "Triangle", "Oval" });
    }

    [Fact]
    public void J08_a_charged_dash_into_a_team_switch_sets_teams_and_all_ready_players_start_the_game_unless_cancel_is_held()
    {
        OpenLobby(0, pads: 4);
        JoinPlayers(2);

        Walk(2, 0, -1, 0.2f);
        // Walking down and then holding Dash for 0.6 s charges a dash into the team switch; the
        // extra 0.3 s lets it land, which puts index 1 (pad 2) on team 1 and turns on team play.
        Hold(2, "Dash", 0.6f);
        Engine.RunSeconds(0.3f);
        Assert.Equal(1, Players.GetPlayerTeamNumber(1));
        Assert.Equal(PlayerTeamMode.TeamsCompete, Players.PlayerTeamMode);

        // Pad 2 keeps its stick up through the whole 1.1 s run, while pad 1 walks up for 0.4 s, so
        // both reach the ready band.
        Stick(2, 0, 1, 0);
        Walk(1, 0, 1, 0.4f);
        Engine.RunSeconds(1.1f);
        Stick(2, 0, 0, 0);
        Until(() => Text("Countdown") == "3", 2f, "countdown");
        // Holding Cancel on the first pad during the countdown stops it and the game does not
        // start; once Cancel is released, the game still starts within 5 s.
        StandInInput.Hold(Pads[0], "Cancel", 0.5f);
        Engine.RunSeconds(0.3f);
        Assert.Null(Text("Countdown"));
        Assert.False(GameManager.Instance.IsGameActive);
        Until(() => GameManager.Instance.IsGameActive, 5f, "game start");
        // Once the game is on, new devices can no longer join.
        Assert.False(PlayerInputManager.instance.joiningEnabled);
    }

    /// <summary>Walks the player up into the ready band.</summary>
    void Ready(int player)
    {
        Stick(player, 0, 1, 0);
        // The stick is held until the player passes y = 3 and then released, so the player stops
        // inside the band.
        Until(() => Player(player).transform.position.y > 3f, 3f, "ready");
        Stick(player, 0, 0);
    }

    [Fact]
    public void J08_a_ready_player_who_leaves_does_not_start_the_countdown_and_exiting_the_game_removes_the_players_left()
    {
        OpenLobby(0, pads: 3);
        JoinPlayers(3);
        Ready(2); // player 2 ready, then gone
        Hold(2, "Cancel", 1.2f);
        Ready(1);
        Engine.RunSeconds(1f);
        Assert.Null(Text("Countdown")); // player 3 is not ready
        Ready(3);
        // With every remaining player ready, the countdown runs and the level loads; 15 s covers
        // both.
        Until(() => LevelManager.Instance.RoundInProgress, 15f, "Go!");
        Tap(1, "Pause");
        // The pause menu's order is not assumed: it steps down at most six times until the exit
        // entry is selected.
        for (int i = 0; i < 6 && Selected != "Exit to main menu"; i++) Nav(1, "D");
        Tap(1, "Submit");
        Tap(1, "Submit"); // Confirm exit
        Until(() => Scene == "MainMenu", 5f, "main menu");
        // Leaving the game for the main menu removes every player.
        Assert.Equal(0, Players.PlayerCount);
    }
}
