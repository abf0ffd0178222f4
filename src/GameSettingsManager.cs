/*
 * Holds the game's settings object and audio mixer; LoadSettings must run before SaveSettings,
 * since saving uses the object that loading creates.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GameSettingsManager : MonoBehaviour
{
    public OverallGameSettings OverallGameSettings { get; private set; }

    [field: SerializeField] public AudioMixer MainAudioMixer { get; private set; }

    public void LoadSettings()
    {
        OverallGameSettings = new OverallGameSettings();
        OverallGameSettings.Load();
    }

    public void SaveSettings()
    {
        OverallGameSettings.Save();
    }
}
