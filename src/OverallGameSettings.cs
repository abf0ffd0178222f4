/*
 * Holds the player's audio, display and gameplay preferences, stores them in PlayerPrefs and
 * applies them to the screen and the main AudioMixer. Load reads each key with a fallback and
 * applies the resolution at once. It then has GameManager run a coroutine that applies the volumes
 * one frame later. Save writes every field and flushes. RestoreDefaults only resets the fields.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class OverallGameSettings
{
    /// <summary>
    /// Initializers match the Default* constants below, so a new instance and RestoreDefaults give
    /// the same values.
    /// </summary>
    public float masterVolume = 1f;
    public float musicVolume = 1f;
    public float sfxVolume = 1f;
    public float uiVolume = 1f;
    public bool fullscreen = true;
    public int resolutionWidth = 2560;
    public int resolutionHeight = 1440;
    public bool allowDuplicatePlayerColors = false;
    public bool nameTagsEnabled = true;

    // Default values (accessible for other scripts)
    public static readonly float DefaultMasterVolume = 1f;
    public static readonly float DefaultMusicVolume = 1f;
    public static readonly float DefaultSfxVolume = 1f;
    public static readonly float DefaultUiVolume = 1f;
    public static readonly bool DefaultFullscreen = true;
    public static readonly int DefaultResolutionWidth = 2560;
    public static readonly int DefaultResolutionHeight = 1440;
    public static readonly bool DefaultAllowDuplicatePlayerColors = false;
    public static readonly bool DefaultNameTagsEnabled = true;

    public void Load()
    {
        // Load settings from PlayerPrefs
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", DefaultMasterVolume);
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", DefaultMusicVolume);
        sfxVolume = PlayerPrefs.GetFloat("SFXVolume", DefaultSfxVolume);
        uiVolume = PlayerPrefs.GetFloat("UIVolume", DefaultUiVolume);
        // Booleans are stored as ints, and only a stored value of exactly 1 reads as true.
        fullscreen = PlayerPrefs.GetInt("Fullscreen", 1) == 1;
        resolutionWidth = PlayerPrefs.GetInt("ResolutionWidth", DefaultResolutionWidth);
        resolutionHeight = PlayerPrefs.GetInt("ResolutionHeight", DefaultResolutionHeight);
        
        // Apply resolution and fullscreen mode
        Screen.SetResolution(resolutionWidth, resolutionHeight, fullscreen);

        allowDuplicatePlayerColors = PlayerPrefs.GetInt("AllowDuplicatePlayerColors", 0) == 1;
        nameTagsEnabled = PlayerPrefs.GetInt("NameTagsEnabled", 1) == 1;

        // The class is not a MonoBehaviour, so it runs its coroutine on GameManager.Instance,
        // which must exist when Load is called.
        GameManager.Instance.StartCoroutine(ApplyMixerWithDelay());
    }

    IEnumerator ApplyMixerWithDelay()
    {
        yield return null;
        ApplyVolumeSettings();
    }

    public void ApplyVolumeSettings()
    {
        // Volumes are read from the instance held by GameSettingsManager, not from this object's
        // fields.
        OverallGameSettings overallGameSettings = GameManager.Instance.GameSettingsManager.OverallGameSettings;
        AudioMixer mainAudioMixer = GameManager.Instance.GameSettingsManager.MainAudioMixer;

        // Apply the volume settings to the audio mixer (convert linear to decibels: dB = log10(linear) * 20)
        mainAudioMixer.SetFloat("MasterVolume", Mathf.Log10(Mathf.Max(overallGameSettings.masterVolume, 0.0001f)) * 20f);
        mainAudioMixer.SetFloat("MusicVolume", Mathf.Log10(Mathf.Max(overallGameSettings.musicVolume, 0.0001f)) * 20f);
        mainAudioMixer.SetFloat("SfxVolume", Mathf.Log10(Mathf.Max(overallGameSettings.sfxVolume, 0.0001f)) * 20f);
        mainAudioMixer.SetFloat("UiVolume", Mathf.Log10(Mathf.Max(overallGameSettings.uiVolume, 0.0001f)) * 20f);
    }

    public void Save()
    {
        PlayerPrefs.SetFloat("MasterVolume", this.masterVolume);
        PlayerPrefs.SetFloat("MusicVolume", this.musicVolume);
        PlayerPrefs.SetFloat("SFXVolume", this.sfxVolume);
        PlayerPrefs.SetFloat("UIVolume", this.uiVolume);
        PlayerPrefs.SetInt("Fullscreen", this.fullscreen ? 1 : 0);
        PlayerPrefs.SetInt("ResolutionWidth", this.resolutionWidth);
        PlayerPrefs.SetInt("ResolutionHeight", this.resolutionHeight);

        PlayerPrefs.SetInt("AllowDuplicatePlayerColors", this.allowDuplicatePlayerColors ? 1 : 0);
        PlayerPrefs.SetInt("NameTagsEnabled", this.nameTagsEnabled ? 1 : 0);

        PlayerPrefs.Save();
    }

    public void RestoreDefaults()
    {
        // Only the fields change here; nothing is saved or applied to the screen or mixer.
        this.masterVolume = DefaultMasterVolume;
        this.musicVolume = DefaultMusicVolume;
        this.sfxVolume = DefaultSfxVolume;
        this.uiVolume = DefaultUiVolume;
        this.fullscreen = DefaultFullscreen;
        this.resolutionWidth = DefaultResolutionWidth;
        this.resolutionHeight = DefaultResolutionHeight;
        this.allowDuplicatePlayerColors = DefaultAllowDuplicatePlayerColors;
        this.nameTagsEnabled = DefaultNameTagsEnabled;
    }
}
