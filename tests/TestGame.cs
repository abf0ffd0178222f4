using System;
using System.IO;
using UnityEngine;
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

    /// <summary>Boots the persistent and main-menu scene and runs until the menu is up.</summary>
    protected void Boot() => Program.Boot();

    /// <summary>Runs frames until the condition holds; fails the test if it never does.</summary>
    protected static void Until(Func<bool> condition, float seconds = 10f, string what = "condition") =>
        Assert.True(Engine.RunUntil(condition, seconds), what + " did not happen within " + seconds + " s");

    public void Dispose()
    {
        Engine.Reset();
    }
}
