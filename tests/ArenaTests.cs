using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

/// <summary>The arena in a versus match started from the lobby: turrets and bullets, enemies and hazards, power-ups, tiles, difficulty.</summary>
public class ArenaTests : TestGame
{
    readonly ITestOutputHelper _out;
    public ArenaTests(ITestOutputHelper o) { _out = o; }

    readonly Gamepad[] pads = new Gamepad[2];

    void Tap(int player, string control) { StandInInput.Tap(pads[player - 1], control); Engine.RunSeconds(0.3f); }
    void Stick(int player, float x, float y, float seconds = 0.1f) { StandInInput.SetStick(pads[player - 1], "Navigate", new Vector2(x, y)); Engine.RunSeconds(seconds); }

    /// <summary>Versus with the ruleset at that place in the list (0 Classic: Space1; 1 Quick: Tundra1), two players in the ready region, until Go.</summary>
    void StartMatch(int ruleset)
    {
        Boot();
        for (int i = 0; i < pads.Length; i++) pads[i] = InputSystem.AddDevice<Gamepad>();
        Tap(1, "Submit");
        for (int i = 0; i <= ruleset; i++) { Stick(1, 0, -1); Stick(1, 0, 0); }
        Tap(1, "Submit");
        for (int p = 1; p <= 2; p++) { Tap(p, "Submit"); Tap(p, "SecondaryAction"); }
        StandInInput.SetStick(pads[1], "Navigate", Vector2.up);
        Stick(1, 0, 1, 0.5f);
        StandInInput.SetStick(pads[1], "Navigate", Vector2.zero);
        Stick(1, 0, 0);
        Until(() => LevelManager.Instance.RoundInProgress, 15f, "round start");
    }

    [Fact]
    public void Debug_start()
    {
        StartMatch(0);
        for (int i = 0; i < 20; i++)
        {
            Engine.RunSeconds(0.3f);
            _out.WriteLine(SceneManager.GetActiveScene().name + " " + string.Join(" ", PlayerManager.Instance.ActivePlayerMovements.Select(m => m.transform.position.ToString())));
            _out.WriteLine(string.Join(" ", GameManager.Instance.BulletPoolManager.ActiveBullets.Select(b => b.name + b.transform.position)));
        }
    }
}
