using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// UI component for individual achievement icon slot in grid
/// Handles hover events, visual states, and navigation events
/// </summary>

public class AchievementSlotUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [Header("UI References")]
    [SerializeField] private Image achievementIcon;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private GameObject progressIndicator;
    [SerializeField] private Slider progressBar;
    [SerializeField] private Button button;
    
    [Header("Button Colors")]
    [Tooltip("Button colors (applied to background image)")]
    [SerializeField] private Color buttonNormal = new Color(0.3f, 0.3f, 0.3f, 1f);
    [SerializeField] private Color buttonHighlighted = new Color(0.5f, 0.5f, 0.5f, 1f);
    [SerializeField] private Color buttonPressed = new Color(0.2f, 0.2f, 0.2f, 1f);
    [SerializeField] private Color buttonSelected = new Color(0.45f, 0.45f, 0.45f, 1f);
    
    // Private state
    private AchievementDefinition achievement;
    private AchievementMenuUI parentMenu;
    private bool isUnlocked = false;
    
    // Public access
    public AchievementDefinition Achievement => achievement;
    
    /// <summary>
    /// Initializes the slot with achievement data and parent menu reference
    /// </summary>
    public void Initialize(AchievementDefinition achievementData, AchievementMenuUI menu)
    {
        achievement = achievementData;
        parentMenu = menu;
        
        // Find components if not assigned
        if (achievementIcon == null)
            achievementIcon = System.Array.Find(GetComponentsInChildren<Image>(), image => image.gameObject != gameObject);
        
        if (backgroundImage == null)
            backgroundImage = GetComponent<Image>();
            
        if (button == null)
            button = GetComponent<Button>();
        
        RefreshState();
    }
    
    /// <summary>
    /// Updates the visual state based on achievement unlock status
    /// </summary>
    public void RefreshState()
    {
        if (achievement == null)
            return;
        
        // Check unlock status via GameManager
        isUnlocked = GameManager.Instance?.AchievementManager?.IsAchievementUnlocked(achievement.achievementID) ?? false;
        
        UpdateVisuals();
    }
    
    /// <summary>
    /// Updates all visual elements based on current state
    /// </summary>
    private void UpdateVisuals()
    {
        // Update icon
        UpdateIcon();
        
        // Update background 
        UpdateBackground();
        
        // Update button visuals
        UpdateButton();
        
        // Update progress indicators
        UpdateIndicators();
        
        // Update progress bar if progress-based
        UpdateProgress();
    }
    
    /// <summary>
    /// Updates the achievement icon based on lock status
    /// </summary>
    private void UpdateIcon()
    {
        if (achievementIcon == null)
            return;
        
        if (isUnlocked)
        {
            achievementIcon.sprite = achievement.achievementIcon;
        }
        else
        {
            // Use locked sprite if available, otherwise use normal icon
            Sprite lockedIcon = parentMenu?.LockedAchievementSprite;
            // Locked slots still show the real icon when the menu has no locked sprite assigned.
            achievementIcon.sprite = lockedIcon != null ? lockedIcon : achievement.achievementIcon;
        }
        
        // Apply icon color
        if (parentMenu != null)
        {
            achievementIcon.color = parentMenu.AchievementIconColor;
        }
    }
    
    /// <summary>
    /// Updates the background image appearance
    /// </summary>
    private void UpdateBackground()
    {
        if (backgroundImage == null)
            return;
            
        // Apply normal state color directly to background image
        backgroundImage.color = buttonNormal;
    }
    
    /// <summary>
    /// Updates the button colors and visual states
    /// </summary>
    private void UpdateButton()
    {
        if (button == null)
            return;
        
        // Ensure background image is set as target graphic
        if (backgroundImage != null)
        {
            button.targetGraphic = backgroundImage;
        }
        
        // Configure button colors
        ColorBlock colors = button.colors;
        colors.normalColor = buttonNormal;
        colors.highlightedColor = buttonHighlighted;
        colors.pressedColor = buttonPressed;
        colors.selectedColor = buttonSelected;
        colors.disabledColor = new Color(1f, 1f, 1f, 0f); // Transparent when disabled (not used)
        colors.colorMultiplier = 1f;
        colors.fadeDuration = 0.1f;
        button.colors = colors;
        
        // Use ColorTint transition
        button.transition = Selectable.Transition.ColorTint;
    }
    
    /// <summary>
    /// Updates progress indicator visibility and content
    /// </summary>
    private void UpdateIndicators()
    {
        if (progressIndicator != null)
        {
            // The indicator is hidden once the achievement is unlocked, even though the bar keeps
            // its last value.
            bool showProgress = achievement.type == AchievementType.ProgressBased && !isUnlocked;
            progressIndicator.SetActive(showProgress);
        }
    }
    
    /// <summary>
    /// Updates progress bar for progress-based achievements
    /// </summary>
    private void UpdateProgress()
    {
        if (progressBar == null || achievement.type != AchievementType.ProgressBased)
            return;
        
        // Get current progress
        int currentProgress = GameManager.Instance?.AchievementManager?.GetAchievementProgress(achievement.achievementID) ?? 0;
        
        // Calculate fill percentage
        if (achievement.targetValue > 0)
        {
            float fillPercentage = (float)currentProgress / achievement.targetValue;
            progressBar.value = Mathf.Clamp01(fillPercentage);
        }
        else
        {
            progressBar.value = 0f;
        }
    }
    
    #region Mouse/Touch Event Handlers
    
    /// <summary>
    /// Handles mouse/touch hover enter
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (parentMenu != null && achievement != null)
        {
            parentMenu.ShowAchievementDetails(achievement);
        }
    }
    
    /// <summary>
    /// Handles mouse/touch hover exit
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (parentMenu != null)
        {
            // Moving straight onto a neighbouring slot calls its OnPointerEnter first. The delay
            // lets that slot's details stay up instead of flickering hidden.
            StartCoroutine(DelayedHideDetailsOnPointerExit());
        }
    }
    
    /// <summary>
    /// Delayed hide coroutine for pointer exit - prevents issues during rapid movement
    /// </summary>
    private IEnumerator DelayedHideDetailsOnPointerExit()
    {
        // Realtime wait, so the delay still runs when Time.timeScale is 0 while a menu is open.
        yield return new WaitForSecondsRealtime(0.1f);
        
        // Check if we're still on some UI element (could be another slot)
        if (parentMenu != null && !IsPointerOverUI())
        {
            parentMenu.HideDetails();
        }
    }
    
    /// <summary>
    /// Check if pointer is currently over any UI element
    /// </summary>
    private bool IsPointerOverUI()
    {
        // If event system current is null, return false
        if (EventSystem.current == null)
            return false;
            
        // Check if any EventSystem reports being over UI
        return EventSystem.current.IsPointerOverGameObject();
    }
    
    #endregion
    #region Navigation Event Handlers
    
    /// <summary>
    /// Handles controller/keyboard selection
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (parentMenu != null && achievement != null)
        {
            parentMenu.ShowAchievementDetails(achievement);
        }
    }
    
    /// <summary>
    /// Handles controller/keyboard deselection
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        if (parentMenu != null)
        {
            StartCoroutine(DelayedHideDetailsCoroutine());
        }
    }
    
    /// <summary>
    /// Delayed hide coroutine for deselection - gives new selection time to update
    /// </summary>
    private IEnumerator DelayedHideDetailsCoroutine()
    {
        // The same realtime delay lets the EventSystem report the newly selected object before
        // this check runs.
        yield return new WaitForSecondsRealtime(0.1f);
        
        // Only hide if the new selected object is not an achievement slot
        if (parentMenu != null && EventSystem.current != null)
        {
            var newSelected = EventSystem.current.currentSelectedGameObject;
            // Details stay visible only when selection moves to another slot; moving to any other
            // control or to nothing hides them.
            if (newSelected?.GetComponent<AchievementSlotUI>() == null)
            {
                parentMenu.HideDetails();
            }
        }
    }
    
    #endregion
}
