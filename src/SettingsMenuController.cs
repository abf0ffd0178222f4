/*
 * Keeps the settings menu's sliders and toggles in step with the shared OverallGameSettings
 * object, writing every change back and saving at once. OnEnable copies the stored values into the
 * controls, reapplies volumes and builds the resolution list. The resolution handler is subscribed
 * there and removed in OnDisable, so it is attached once for each showing of the menu. Volumes
 * reach the audio mixer in decibels, and every screen change sets the fullscreen mode before
 * calling Screen.SetResolution. Restoring defaults updates the controls silently, then applies and
 * saves everything in one pass.
 */
using System.Linq;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingsMenuController : MenuController
{
    [Header("Settings Menu Controller Specific Values")]
    [SerializeField] private AudioMixer _audioMixer;
    [SerializeField] private Slider _masterVolumeSlider;
    [SerializeField] private Slider _musicVolumeSlider;
    [SerializeField] private Slider _sfxVolumeSlider;
    [SerializeField] private Slider _uiVolumeSlider;
    [SerializeField] private Toggle _fullscreenToggle;
    [SerializeField] private LeftRightSelectableElement _resolutionSelector;
    [SerializeField] private Toggle _allowDuplicatePlayerColorsToggle;
    [SerializeField] private Toggle _nameTagsEnabledToggle;

    private Resolution[] _sixteenByNineResolutions;

    /// <summary>
    /// Keeps only 16:9 modes. The float cast avoids integer division, and Approximately has a tiny
    /// tolerance, so 1920x1080 (1.7778) passes while 1366x768 (1.7786) does not. Grouping on width
    /// and height drops the repeats the platform lists per refresh rate, and sorting by width puts
    /// the largest mode first.
    /// </summary>
    private void InitializeResolutionSelector()
    {
        // Filter for 16:9 resolutions
        _sixteenByNineResolutions = Screen.resolutions
            .Where(r => Mathf.Approximately((float)r.width / r.height, 16f / 9f))
            .GroupBy(r => (r.width, r.height))
            .Select(g => g.First())
            .OrderByDescending(r => r.width)
            .ToArray();
        if (_sixteenByNineResolutions.Length == 0)
        {
            // A display that reports no 16:9 mode offers its current one alone.
            _sixteenByNineResolutions = new[] { Screen.currentResolution };
        }

        // Width alone is the option key, and the resolution handler looks entries up by width.
        IntStringCombo[] options = _sixteenByNineResolutions
            .Select(r => new IntStringCombo
            {
                number = r.width,
                text = $"{r.width} x {r.height}"
            })
            .ToArray();

        // Check if saved resolution is valid, otherwise use default
        OverallGameSettings settings = GameManager.Instance.GameSettingsManager.OverallGameSettings;
        // The first entry, which is the widest, is the fallback default.
        int defaultWidth = _sixteenByNineResolutions[0].width;
        int defaultHeight = _sixteenByNineResolutions[0].height;

        // A size of zero or below in either dimension counts as never saved.
        bool savedResolutionIsValid = settings.resolutionWidth > 0 && settings.resolutionHeight > 0;
        int savedWidth = savedResolutionIsValid ? settings.resolutionWidth : defaultWidth;

        // Check if savedWidth exists in available resolutions
        bool widthExists = _sixteenByNineResolutions.Any(r => r.width == savedWidth);
        // Only the width is compared with the list; the saved height is not checked.
        int selectedWidth = widthExists ? savedWidth : defaultWidth;

        // The selector starts on the stored width, or on the widest mode when the stored one is
        // unusable.
        _resolutionSelector.Initialize(options, selectedWidth, false);
        _resolutionSelector.OnValueChanged += OnResolutionSelectionChanged;

        // If current settings are invalid, update them
        if (!savedResolutionIsValid || !widthExists)
        {
            // Only the stored settings change; the screen is not resized here. For example, a
            // saved width of 1366 that is missing from the list is replaced by the widest listed
            // mode and saved.
            settings.resolutionWidth = defaultWidth;
            settings.resolutionHeight = defaultHeight;
            GameManager.Instance.GameSettingsManager.SaveSettings();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        OverallGameSettings settings = GameManager.Instance.GameSettingsManager.OverallGameSettings;

        // Assigning value, unlike the toggles' SetIsOnWithoutNotify, raises the slider's change
        // event when the value differs.
        _masterVolumeSlider.value = settings.masterVolume;
        _musicVolumeSlider.value = settings.musicVolume;
        _sfxVolumeSlider.value = settings.sfxVolume;
        _uiVolumeSlider.value = settings.uiVolume;
        settings.ApplyVolumeSettings();

        // Set without notify so that opening the menu does not run the toggle handlers, which
        // would resize the screen and save.
        _fullscreenToggle.SetIsOnWithoutNotify(settings.fullscreen);
        _allowDuplicatePlayerColorsToggle.SetIsOnWithoutNotify(settings.allowDuplicatePlayerColors);
        _nameTagsEnabledToggle.SetIsOnWithoutNotify(settings.nameTagsEnabled);

        InitializeResolutionSelector();
    }

    private void OnDisable()
    {
        _resolutionSelector.OnValueChanged -= OnResolutionSelectionChanged;
    }

    public void OnMasterVolumeChanged(float volume)
    {
        GameManager.Instance.GameSettingsManager.OverallGameSettings.masterVolume = volume;
        // Maps the 0 to 1 slider to decibels. A value of 1 gives 0 dB and 0.5 gives about -6 dB. A
        // value of 0 is raised to 0.0001, giving -80 dB instead of Log10(0), which is negative
        // infinity.
        _audioMixer.SetFloat("MasterVolume", Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20);
        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    public void OnMusicVolumeChanged(float volume)
    {
        GameManager.Instance.GameSettingsManager.OverallGameSettings.musicVolume = volume;
        // Same decibel mapping as master volume, applied to the mixer's music parameter.
        _audioMixer.SetFloat("MusicVolume", Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20);
        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    public void OnSFXVolumeChanged(float volume)
    {
        GameManager.Instance.GameSettingsManager.OverallGameSettings.sfxVolume = volume;
        _audioMixer.SetFloat("SfxVolume", Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20);
        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    public void OnUIVolumeChanged(float volume)
    {
        GameManager.Instance.GameSettingsManager.OverallGameSettings.uiVolume = volume;
        _audioMixer.SetFloat("UiVolume", Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20);
        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    public void OnFullscreenToggleChanged(bool isFullscreen)
    {
        OverallGameSettings settings = GameManager.Instance.GameSettingsManager.OverallGameSettings;
        settings.fullscreen = isFullscreen;

        // A stored size of zero or below falls back to the display's current resolution.
        int currentWidth = settings.resolutionWidth > 0 ? settings.resolutionWidth : Screen.currentResolution.width;
        int currentHeight = settings.resolutionHeight > 0 ? settings.resolutionHeight : Screen.currentResolution.height;

        // Only exclusive fullscreen and windowed are chosen. The mode is set before SetResolution,
        // which gets the same flag.
        Screen.fullScreenMode = isFullscreen
            ? FullScreenMode.ExclusiveFullScreen
            : FullScreenMode.Windowed;

        Screen.SetResolution(currentWidth, currentHeight, isFullscreen);

        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    private void OnResolutionSelectionChanged(int selectedWidth)
    {
        Resolution? chosen = _sixteenByNineResolutions.FirstOrDefault(r => r.width == selectedWidth);
        if (chosen.HasValue)
        {
            // Keeps the stored fullscreen choice while changing the size.
            bool isFullscreen = GameManager.Instance.GameSettingsManager.OverallGameSettings.fullscreen;
            Screen.fullScreenMode = isFullscreen
                ? FullScreenMode.ExclusiveFullScreen
                : FullScreenMode.Windowed;

            Screen.SetResolution(chosen.Value.width, chosen.Value.height, isFullscreen);
            GameManager.Instance.GameSettingsManager.OverallGameSettings.resolutionWidth = chosen.Value.width;
            GameManager.Instance.GameSettingsManager.OverallGameSettings.resolutionHeight = chosen.Value.height;
            GameManager.Instance.GameSettingsManager.SaveSettings();
            Debug.Log($"Set resolution to: {chosen.Value.width} x {chosen.Value.height}, " +
                      $"fullscreen: {isFullscreen}");
        }
    }

    public void OnAllowDuplicatePlayerColorsToggleChanged(bool isEnabled)
    {
        // Do not allow change if there's a round currently
        if (LevelManager.Instance != null && LevelManager.Instance.RoundInProgress)
        {
            // Rejected while a round runs. The toggle is put back to the stored value without
            // notify, so this handler is not re-entered and nothing is saved.
            SoundManager.PlaySound(SoundType.UIInvalidSelection, 1f);
            bool currentSetting = GameManager.Instance.GameSettingsManager.OverallGameSettings.allowDuplicatePlayerColors;
            _allowDuplicatePlayerColorsToggle.SetIsOnWithoutNotify(currentSetting);
            return;
        }

        GameManager.Instance.GameSettingsManager.OverallGameSettings.allowDuplicatePlayerColors = isEnabled;
        GameManager.Instance.GameSettingsManager.SaveSettings();
    }

    public void OnNameTagsEnabledToggleChanged(bool isEnabled)
    {
        GameManager.Instance.GameSettingsManager.OverallGameSettings.nameTagsEnabled = isEnabled;
        GameManager.Instance.GameSettingsManager.SaveSettings();

        // Update nametags in current round if there are active players
        if (PlayerManager.Instance != null)
        {
            // Applies the new choice to players already spawned; null entries are skipped. Without
            // a PlayerManager there is nothing to update.
            foreach (PlayerMovement playerMovement in PlayerManager.Instance.ActivePlayerMovements)
            {
                if (playerMovement != null)
                {
                    playerMovement.SetNameTagVisibility(isEnabled);
                }
            }
        }
    }

    /// <summary>
    /// Controls are set without notify so their handlers do not each apply and save; the method
    /// applies and saves once at the end.
    /// </summary>
    public void RestoreDefaultSettings()
    {
        OverallGameSettings settings = GameManager.Instance.GameSettingsManager.OverallGameSettings;

        // Reset to default values
        settings.RestoreDefaults();

        // Update UI elements
        _masterVolumeSlider.SetValueWithoutNotify(settings.masterVolume);
        _musicVolumeSlider.SetValueWithoutNotify(settings.musicVolume);
        _sfxVolumeSlider.SetValueWithoutNotify(settings.sfxVolume);
        _uiVolumeSlider.SetValueWithoutNotify(settings.uiVolume);
        _fullscreenToggle.SetIsOnWithoutNotify(settings.fullscreen);
        _allowDuplicatePlayerColorsToggle.SetIsOnWithoutNotify(settings.allowDuplicatePlayerColors);
        _nameTagsEnabledToggle.SetIsOnWithoutNotify(settings.nameTagsEnabled);

        // The selector moves only when the default width and height are both in the 16:9 list. The
        // screen is still set to the stored size below either way.
        if (_sixteenByNineResolutions != null && _sixteenByNineResolutions.Length != 0 && System.Array.FindIndex(_sixteenByNineResolutions, r => r.width == settings.resolutionWidth && r.height == settings.resolutionHeight) >= 0)
        {
            _resolutionSelector.ForceChangeValue(settings.resolutionWidth);
        }

        // Apply settings
        settings.ApplyVolumeSettings();
        Screen.fullScreenMode = settings.fullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        Screen.SetResolution(settings.resolutionWidth, settings.resolutionHeight, settings.fullscreen);

        // Save settings
        GameManager.Instance.GameSettingsManager.SaveSettings();

        Debug.Log("Settings restored to defaults.");
    }

    public void OnCreditsButtonClicked()
    {
        // Routes to whichever parent menu manager type owns this menu. With no parent, or a parent
        // of neither type, the click does nothing.
        if (ParentUIMenusManager != null)
        {
            // Check if we're in the main menu
            MainMenuUIManager mainMenuManager = ParentUIMenusManager as MainMenuUIManager;
            if (mainMenuManager != null)
            {
                mainMenuManager.OnCreditsButtonClickedFromSettings();
                return;
            }
            
            // Check if we're in PauseMenu
            PauseMenuUIManager pauseMenuManager = ParentUIMenusManager as PauseMenuUIManager;
            if (pauseMenuManager != null)
            {
                pauseMenuManager.OnCreditsButtonClickedFromSettings();
            }
        }
    }
}
