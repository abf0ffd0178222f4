using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the game as the start program does, on a fresh engine and an emptied persistent-data folder
/// (one folder per test process, since the game keeps paths under it in static fields).
/// </summary>
public abstract class TestGame : IDisposable
{
    protected static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Environment.ProcessId.ToString());

    protected TestGame()
    {
        Engine.Reset();
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        Application.SetPersistentDataPath(DataDir);
    }

    /// <summary>The players' gamepads, added by Boot.</summary>
    protected Gamepad[] Pads;

    /// <summary>Boots the persistent and main-menu scene, runs until the menu is up and plugs in that many gamepads.</summary>
    protected void Boot(int pads = 0)
    {
        Program.Boot();
        Pads = new Gamepad[pads];
        for (int i = 0; i < pads; i++) Pads[i] = InputSystem.AddDevice<Gamepad>();
    }

    /// <summary>Boots with that many pads and presses the main menu button that many steps below Versus (1 Co-op, 2 Endless),
    /// or Versus (0) and the ruleset at that place in its list.</summary>
    protected void OpenLobby(int button, int ruleset = 0, int pads = 2)
    {
        Boot(pads);
        if (button == 0) { Tap(1, "Submit"); button = ruleset + 1; }
        Nav(1, "D", button);
        Tap(1, "Submit");
    }

    protected void Tap(int player, string control)
    {
        StandInInput.Tap(Pads[player - 1], control);
        Engine.RunSeconds(0.3f);
    }

    protected void Hold(int player, string control, float seconds)
    {
        StandInInput.Hold(Pads[player - 1], control, seconds);
        Engine.RunSeconds(seconds + 0.3f);
    }

    /// <summary>Holds the player's stick that way for that long, and leaves it there.</summary>
    protected void Stick(int player, float x, float y, float seconds = 0.1f)
    {
        StandInInput.SetStick(Pads[player - 1], "Navigate", new Vector2(x, y));
        Engine.RunSeconds(seconds);
    }

    /// <summary>Holds the stick that way for that long, then lets it go for 0.1 s.</summary>
    protected void Walk(int player, float x, float y, float seconds = 0.1f)
    {
        Stick(player, x, y, seconds);
        Stick(player, 0, 0);
    }

    /// <summary>Menu steps with the stick (L, R, U, D), that many times over.</summary>
    protected void Nav(int player, string steps, int times = 1)
    {
        for (int i = 0; i < times; i++)
            foreach (char s in steps) Walk(player, s == 'L' ? -1 : s == 'R' ? 1 : 0, s == 'U' ? 1 : s == 'D' ? -1 : 0);
    }

    /// <summary>Players 1 to that number join and confirm the looks offered first.</summary>
    protected void JoinPlayers(int players)
    {
        for (int p = 1; p <= players; p++) { Tap(p, "Submit"); Tap(p, "SecondaryAction"); }
    }

    protected static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
    protected static string Text(string name) => GameObject.Find(name)?.GetComponent<TMP_Text>().text;
    protected static PlayerMovement Player(int n) => PlayerManager.Instance.GetPlayerMovementAtIndex(n - 1);
    protected static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>The name of the selected element of whichever event system (the menu's or a player's) has an active one.</summary>
    protected static string Selected => UnityEngine.Object.FindObjectsOfType<EventSystem>().Select(es => es.currentSelectedGameObject).FirstOrDefault(g => g != null && g.activeInHierarchy)?.name;

    /// <summary>Runs frames until the condition holds; fails the test if it never does.</summary>
    protected static void Until(Func<bool> condition, float seconds = 10f, string what = "condition") =>
        Assert.True(Engine.RunUntil(condition, seconds), what + " did not happen within " + seconds + " s");

    public void Dispose()
    {
        Engine.Reset();
    }
}
