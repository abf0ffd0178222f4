using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the game as the start program does, on a fresh engine and its own persistent-data folder.
/// </summary>
public abstract class TestGame : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected TestGame()
    {
        Engine.Reset();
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
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
