/*
 * Boots once with a saved master volume and checks, in one pass, that the managers exist, that the
 * value reached both the settings object and the audio mixer, that the demo unlocks and the
 * achievements are in place, and that the main menu has focus on Versus.
 */
using UnityEngine;
using Xunit;

public class BootTests : TestGame
{
    [Fact]
    public void J01_boot_reads_settings_applies_demo_unlocks_initialises_achievements_and_opens_the_main_menu()
    {
        // The pref is saved before Boot so that start-up reads it; 0.25 should reach the mixer as
        // 20·log10(0.25) ≈ -12.04 dB.
        PlayerPrefs.SetFloat("MasterVolume", 0.25f);
        PlayerPrefs.Save();
        Boot();

        GameManager gm = GameManager.Instance;
        Assert.NotNull(gm);
        Assert.NotNull(LevelManager.Instance);
        Assert.NotNull(PlayerManager.Instance);
        Assert.NotNull(RulesetManager.Instance);
        Assert.NotNull(gm.PowerUpPoolManager);
        Assert.Equal(0.25f, gm.GameSettingsManager.OverallGameSettings.masterVolume, 3);
        Assert.True(gm.GameSettingsManager.MainAudioMixer.GetFloat("MasterVolume", out float db));
        Assert.Equal(20f * Mathf.Log10(0.25f), db, 2);
        Assert.True(UnlockManager.Instance.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Tundra));
        Assert.False(UnlockManager.Instance.IsItemUnlocked(UnlockableType.PlanetRegion, (int)PlanetRegionName.Factory));
        Assert.NotEmpty(AchievementManager.Instance.GetAllAchievementsSorted());
        Assert.Equal("Versus", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
    }
}
