/*
 * Builds and runs a grid menu that lists every achievement, shows details for the selected one and
 * can push local unlocks to Steam. Start builds the grid once: it clears the container, makes one
 * slot per achievement, sorted by category and then by display order, and links the slots with
 * explicit grid navigation. The slot list and the button list are filled in step, so index i in
 * each refers to the same slot. Each time the menu is enabled, it refreshes lock states and then,
 * one frame later, selects the first slot. After that, Update keeps scrolling the view toward
 * whatever the event system has selected.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Components;
using TMPro;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Grid menu for achievements, built on MenuController; slots call back into it through
/// ShowAchievementDetails and read the locked sprite and icon colour from it.
/// </summary>
public class AchievementMenuUI : MenuController
{
    [Header("UI References")]
    [SerializeField] private GameObject achievementMenuPanel;
    [SerializeField] private Transform achievementGridContainer;
    [SerializeField] private GameObject achievementSlotPrefab;
    [SerializeField] private Button backButton;
    [SerializeField] private Button syncSteamButton;
    [SerializeField] private ScrollRect scrollRect;

    [Header("Detail Panel")]
    [SerializeField] private GameObject detailPanel;
    [SerializeField] private Image detailIcon;
    [SerializeField] private TextMeshProUGUI detailNameText;
    [SerializeField] private TextMeshProUGUI detailDescriptionText;
    [SerializeField] private TextMeshProUGUI detailUnlockText;
    [SerializeField] private TextMeshProUGUI detailProgressText;
    [SerializeField] private Slider detailProgressBar;
    [SerializeField] private GameObject progressContainer;

    [Header("Achievement Icons")]
    [SerializeField] private Sprite lockedAchievementSprite;

    [Header("Category Colors")]
    [SerializeField] private Color completionCategoryColor = new Color(0.2f, 0.8f, 0.2f, 1f);
    [SerializeField] private Color challengeCategoryColor = new Color(0.8f, 0.6f, 0.2f, 1f);
    [SerializeField] private Color competitiveCategoryColor = new Color(0.8f, 0.2f, 0.2f, 1f);
    [Tooltip("Icon color for all achievements (no color change between locked/unlocked)")]
    [SerializeField] private Color achievementIconColor = Color.white;

    [Header("Navigation Settings")]
    [Tooltip("Number of achievements per row - should match Grid Layout Group's column count")]
    [SerializeField] private int achievementsPerRow = 14;

    /// <summary>
    /// Filled in the same order as allNavigableButtons by CreateAchievementSlot.
    /// </summary>
    private List<AchievementSlotUI> achievementSlots = new List<AchievementSlotUI>();
    private List<Button> allNavigableButtons = new List<Button>();
    /// <summary>
    /// Remembered so RefreshAchievementStates can redraw the open detail panel; cleared by
    /// HideDetails.
    /// </summary>
    private AchievementDefinition currentSelectedAchievement;
    
    // Public property for accessing locked sprite
    public Sprite LockedAchievementSprite => lockedAchievementSprite;
    
    // Public property for accessing achievement icon color
    public Color AchievementIconColor => achievementIconColor;

    protected override void Start()
    {
        base.Start();

        // Initialize detail panel visibility
        if (detailPanel != null)
        {
            detailPanel.SetActive(false);
        }

        // Configure Steam sync button
        ConfigureSteamSyncButton();

        // Build the achievement UI
        BuildAchievementMenu();
    }

    /// <summary>
    /// Shows the sync button only when tracking is enabled and the Steam wrapper exists and reports
    /// Steam as available; otherwise it hides the button and adds no listener.
    /// </summary>
    private void ConfigureSteamSyncButton()
    {
        if (syncSteamButton == null)
        {
            return;
        }

        // Only show sync button if Steam is available and achievements/stats are enabled
        bool showSyncButton = DebugGlobals.EnableAchievementsAndStatTracking 
                           && SteamAchievementWrapper.Instance != null 
                           && SteamAchievementWrapper.Instance.IsSteamAvailable();
        
        syncSteamButton.gameObject.SetActive(showSyncButton);

        if (showSyncButton)
        {
            // Clearing first keeps a repeated call from stacking a second click handler.
            syncSteamButton.onClick.RemoveAllListeners();
            syncSteamButton.onClick.AddListener(OnSyncSteamButtonClicked);
        }
    }

    /// <summary>
    /// Reached through the sync button, which is wired only when SteamAchievementWrapper.Instance
    /// was non-null. Unlocks on Steam each achievement that is unlocked locally but not yet on
    /// Steam, and logs how many it pushed; those already unlocked on Steam are skipped.
    /// </summary>
    private void OnSyncSteamButtonClicked()
    {
        if (GameManager.Instance?.AchievementManager == null)
        {
            Debug.LogWarning("AchievementMenuUI: Cannot sync - AchievementManager not found");
            return;
        }

        var achievementManager = GameManager.Instance.AchievementManager;
        int syncedCount = 0;

        // Sync all unlocked achievements to Steam
        foreach (var achievement in achievementManager.GetAllAchievementsSorted())
        {
            bool unlocked = achievementManager.IsAchievementUnlocked(achievement.achievementID);
            bool alreadyUnlockedOnSteam = SteamAchievementWrapper.Instance.IsSteamAchievementUnlocked(achievement.achievementID);

            if (unlocked && !alreadyUnlockedOnSteam)
            {
                SteamAchievementWrapper.Instance.UnlockSteamAchievement(achievement.achievementID);
                syncedCount++;
            }
        }

        Debug.Log($"Steam Sync Complete: {syncedCount} achievements synced to Steam");
    }

    /// <summary>
    /// Unity runs OnEnable before Start, so on the first enable the slot list is still empty and
    /// the refresh does nothing; the delayed selection below runs after Start has built the grid.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        RefreshAchievementStates();
        
        // Delay setting initial selection to ensure UI elements are fully initialized
        StartCoroutine(SetInitialSelectionDelayed());
    }

    /// <summary>
    /// Needs the slot and button lists to line up, so that button 0 and slot 0 are the same
    /// achievement.
    /// </summary>
    private System.Collections.IEnumerator SetInitialSelectionDelayed()
    {
        // Wait a frame to ensure all UI elements are properly initialized
        yield return null;
        
        if (allNavigableButtons.Count > 0 && ParentUIMenusManager != null &&
            ParentUIMenusManager.EventSystemToUse != null)
        {
            // Clear any existing selection first
            ParentUIMenusManager.EventSystemToUse.SetSelectedGameObject(null);
            
            // Force select the first achievement
            ParentUIMenusManager.EventSystemToUse.SetSelectedGameObject(
                allNavigableButtons[0].gameObject);
            
            // Also trigger showing the first achievement's details
            if (achievementSlots.Count > 0)
            {
                ShowAchievementDetails(achievementSlots[0].Achievement);
            }
            
            // Reset scroll position to top
            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = 1f;
            }
        }
    }

    /// <summary>
    /// Runs every frame while anything is selected, so scrolling keeps easing toward the selection
    /// rather than moving once.
    /// </summary>
    private void Update()
    {
        // Handle scrolling to selected item
        if (ParentUIMenusManager != null && ParentUIMenusManager.EventSystemToUse != null)
        {
            GameObject selected = ParentUIMenusManager.EventSystemToUse.currentSelectedGameObject;
            if (selected != null && scrollRect != null)
            {
                ScrollToSelected(selected);
            }
        }
    }

    /// <summary>
    /// Hides the details first so that a later RefreshAchievementStates does not reopen a stale
    /// panel.
    /// </summary>
    public void CloseMenu()
    {
        // Hide detail panel before closing
        HideDetails();

        if (ParentUIMenusManager != null)
        {
            ParentUIMenusManager.CloseMenu();
        }
    }

    /// <summary>
    /// Does nothing beyond a warning when the achievement manager is missing, which leaves any
    /// existing grid in place.
    /// </summary>
    private void BuildAchievementMenu()
    {
        if (GameManager.Instance?.AchievementManager == null)
        {
            Debug.LogWarning("AchievementMenuUI: Could not access achievement data");
            return;
        }

        var achievements = GameManager.Instance.AchievementManager.GetAllAchievementsSorted();

        // Clear existing content
        ClearExistingContent();

        // Sort by category first, then display order for organized layout
        var sortedAchievements = achievements
            .OrderBy(a => (int)a.category)
            .ThenBy(a => a.displayOrder)
            .ToList();

        // Create achievement slots
        foreach (var achievement in sortedAchievements)
        {
            CreateAchievementSlot(achievement, achievementGridContainer);
        }

        // Logs the manager's count; fewer slots exist if the prefab is missing.
        Debug.Log($"AchievementMenuUI: Built menu with {achievements.Count} achievements");

        // Setup navigation and default selection
        SetupNavigation();
        // Navigation and the default selection both read allNavigableButtons, so they must run
        // after every slot has been created.
        SetDefaultSelectedButton();
    }

    /// <summary>
    /// Returns before adding to either list when no prefab is set, so the two lists stay the same
    /// length. A slot with no AchievementSlotUI or Button gets one added at runtime.
    /// </summary>
    private void CreateAchievementSlot(AchievementDefinition achievement, Transform parent)
    {
        if (achievementSlotPrefab == null)
        {
            Debug.LogWarning("AchievementMenuUI: Achievement slot prefab not assigned");
            return;
        }

        GameObject slotObject = Instantiate(achievementSlotPrefab, parent);
        AchievementSlotUI slotUI = slotObject.GetComponent<AchievementSlotUI>();

        if (slotUI == null)
        {
            slotUI = slotObject.AddComponent<AchievementSlotUI>();
        }

        // The menu passes itself so the slot can read the locked sprite and icon colour and report
        // selection back here.
        slotUI.Initialize(achievement, this);
        achievementSlots.Add(slotUI);

        // Add to navigation
        Button slotButton = slotObject.GetComponent<Button>();
        if (slotButton == null)
        {
            Debug.LogWarning("AchievementMenuUI: No Button component found on achievement slot prefab. Please add Button component to prefab.");
            slotButton = slotObject.AddComponent<Button>();
        }
        allNavigableButtons.Add(slotButton);
    }

    /// <summary>
    /// Fills the detail panel for one achievement. If the manager is missing it shows the
    /// achievement as locked with progress 0. The icon switches between the achievement's own icon
    /// and the locked sprite, and the icon colour stays fixed.
    /// </summary>
    public void ShowAchievementDetails(AchievementDefinition achievement)
    {
        if (detailPanel == null || achievement == null) return;

        currentSelectedAchievement = achievement;

        // Check if achievement is unlocked
        bool isUnlocked = GameManager.Instance?.AchievementManager?.IsAchievementUnlocked(achievement.achievementID) ?? false;
        int currentProgress = GameManager.Instance?.AchievementManager?.GetAchievementProgress(achievement.achievementID) ?? 0;

        detailPanel.SetActive(true);

        // Update icon
        if (detailIcon != null)
        {
            detailIcon.sprite = isUnlocked ? achievement.achievementIcon : lockedAchievementSprite;
            detailIcon.color = achievementIconColor; // Always use same color regardless of lock status
        }

        // Update name
        if (detailNameText != null)
        {
            detailNameText.text = achievement.GetLocalizedName();
        }

        // Update description
        if (detailDescriptionText != null)
        {
            detailDescriptionText.text = achievement.GetLocalizedDescription();
        }

        // Update unlock text with appropriate coloring and styling
        if (detailUnlockText != null)
        {
            if (isUnlocked)
            {
                detailUnlockText.text = "Unlocked: " + achievement.GetLocalizedUnlockName();
                // Unlocked rewards reuse the Completion category colour.
                detailUnlockText.color = completionCategoryColor; // Green for unlocked rewards
            }
            else
            {
                detailUnlockText.text = "Reward: " + achievement.GetLocalizedUnlockName();
                detailUnlockText.color = Color.gray; // Muted gray for locked rewards
            }
        }

        // Handle progress display
        bool isProgressBased = achievement.type == AchievementType.ProgressBased;
        if (progressContainer != null)
        {
            progressContainer.SetActive(isProgressBased);
        }

        if (isProgressBased && detailProgressBar != null && detailProgressText != null)
        {
            // For example, progress 3 with target 10 sets the bar to 0.3 and the text to "3 / 10";
            // a target of 0 or less sets the bar to 0 instead of dividing.
            float progressPercent = achievement.targetValue > 0 ?
                (float)currentProgress / achievement.targetValue : 0f;

            detailProgressBar.value = progressPercent;
            detailProgressText.text = $"{currentProgress} / {achievement.targetValue}";
        }
    }

    public void HideDetails()
    {
        if (detailPanel != null)
        {
            detailPanel.SetActive(false);
        }
        currentSelectedAchievement = null;
    }

    /// <summary>
    /// Redraws each slot's lock state, then redraws the detail panel only when one is open.
    /// </summary>
    public void RefreshAchievementStates()
    {
        foreach (var slot in achievementSlots)
        {
            slot.RefreshState();
        }

        // Refresh detail panel if showing an achievement
        if (currentSelectedAchievement != null)
        {
            ShowAchievementDetails(currentSelectedAchievement);
        }
    }

    /// <summary>
    /// Rebuilds the explicit links from the current button list without recreating slots, for
    /// example after achievementsPerRow or the back button changes.
    /// </summary>
    public void RefreshNavigation()
    {
        SetupNavigation();
    }

    /// <summary>
    /// Writes the first slot into MenuController's non-public _defaultSelectedButton field by
    /// reflection; if the field is not found, nothing is set and no error is raised.
    /// </summary>
    private void SetDefaultSelectedButton()
    {
        if (allNavigableButtons.Count == 0) return;

        // Use reflection to set the non-public field in MenuController
        var defaultSelectedButtonField = typeof(MenuController)
            .GetField("_defaultSelectedButton",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance);

        if (defaultSelectedButtonField != null)
        {
            defaultSelectedButtonField.SetValue(this, allNavigableButtons[0].gameObject);
            Debug.Log("AchievementMenuUI: Set default selected button to first achievement");
        }
    }

    /// <summary>
    /// Finds the selected item's offset from the viewport's centre in viewport space and nudges the
    /// normalized position by a tenth of that offset over the scrollable height. This runs every
    /// frame, so the view eases in over several frames instead of snapping.
    /// </summary>
    private void ScrollToSelected(GameObject selected)
    {
        if (scrollRect == null || scrollRect.content == null || scrollRect.viewport == null) return;
        
        RectTransform selectedRect = selected.GetComponent<RectTransform>();
        if (selectedRect == null) return;

        // Forces a layout pass so that the item's position and the content size reflect this
        // frame's layout before they are measured.
        Canvas.ForceUpdateCanvases();

        Vector2 viewportLocalPosition = scrollRect.viewport.rect.center;
        // Converts the item's world position into viewport-local space so it can be compared with
        // the viewport rect's centre.
        Vector2 childLocalPosition = scrollRect.viewport.InverseTransformPoint(selectedRect.position);
        Vector2 offsetFromCenter = childLocalPosition - viewportLocalPosition;

        // Get the content size and container size
        Vector2 contentSize = scrollRect.content.rect.size;
        Vector2 containerSize = scrollRect.viewport.rect.size;

        // Calculate required scroll amount (only for vertical scrolling in this case)
        float extraHeight = contentSize.y - containerSize.y;

        // Only scroll if the content is larger than the container
        if (extraHeight > 0)
        {
            // Calculate normalized scroll position; an item below the centre (negative offset)
            // moves the position toward 0, the bottom
            // Small adjustment to make scrolling feel more natural
            float scrollDeltaY = offsetFromCenter.y / extraHeight;
            // Worked example: offset -200 with extraHeight 1000 gives -0.2, scaled to -0.02, so
            // from 0.5 the target becomes 0.48. With a 0.016 s frame, the step factor is 0.16 and
            // the position moves to about 0.4968 this frame.
            float newVerticalPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + (scrollDeltaY * 0.1f));

            // Apply smooth scrolling
            float scrollSpeed = Mathf.Clamp01(Time.unscaledDeltaTime * 10f);
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(
                scrollRect.verticalNormalizedPosition, 
                newVerticalPosition, 
                scrollSpeed
            );
        }
    }

    /// <summary>
    /// Turns the three known categories into fixed English names and any other value into its enum
    /// name.
    /// </summary>
    private string GetCategoryDisplayName(AchievementCategory category)
    {
        switch (category)
        {
            case AchievementCategory.Completion:
                return "Completion";
            case AchievementCategory.Challenge:
                return "Challenge";
            case AchievementCategory.Competitive:
                return "Competitive";
            default:
                return category.ToString();
        }
    }

    /// <summary>
    /// Any category without its own field falls back to white.
    /// </summary>
    private Color GetCategoryColor(AchievementCategory category)
    {
        switch (category)
        {
            case AchievementCategory.Completion:
                return completionCategoryColor;
            case AchievementCategory.Challenge:
                return challengeCategoryColor;
            case AchievementCategory.Competitive:
                return competitiveCategoryColor;
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Destroy only removes children at the end of the frame, so during play the old slots stay in
    /// the hierarchy until then. The tracking lists, however, are cleared at once.
    /// </summary>
    private void ClearExistingContent()
    {
        // Clear achievement slots
        achievementSlots.Clear();
        allNavigableButtons.Clear();

        // Destroy all children in the grid container
        if (achievementGridContainer != null)
        {
            foreach (Transform child in achievementGridContainer)
            {
                if (Application.isPlaying)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Gives every slot explicit links for a row-major grid. Left and right step through the list
    /// in order and wrap across rows. Up and down jump by one row. Moves off the top row, off the
    /// bottom, before the first slot or past the last slot go to the back button when there is one;
    /// otherwise that direction has no target.
    /// </summary>
    private void SetupNavigation()
    {
        if (allNavigableButtons.Count == 0)
        {
            Debug.LogWarning("AchievementMenuUI: No navigable buttons found for navigation setup");
            return;
        }

        // Setup grid navigation
        for (int i = 0; i < allNavigableButtons.Count; i++)
        {
            Button currentButton = allNavigableButtons[i];
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;

            // Calculate grid position
            int row = i / achievementsPerRow;
            int col = i % achievementsPerRow;

            // Left navigation
            if (col > 0)
            {
                navigation.selectOnLeft = allNavigableButtons[i - 1];
            }
            else if (row > 0)
            {
                // Wrap to end of previous row
                int prevRowEnd = (row - 1) * achievementsPerRow + (achievementsPerRow - 1);
                navigation.selectOnLeft = allNavigableButtons[prevRowEnd];
            }
            else
            {
                // First achievement wraps to back button
                if (backButton != null)
                    navigation.selectOnLeft = backButton;
            }

            // Right navigation
            if (col < achievementsPerRow - 1 && i + 1 < allNavigableButtons.Count)
            {
                navigation.selectOnRight = allNavigableButtons[i + 1];
            }
            else if (i + 1 < allNavigableButtons.Count)
            {
                // Wrap to start of next row
                navigation.selectOnRight = allNavigableButtons[i + 1];
            }
            else
            {
                // Last achievement wraps to back button
                if (backButton != null)
                    navigation.selectOnRight = backButton;
            }

            // Up navigation
            if (row > 0)
            {
                int upIndex = i - achievementsPerRow;
                if (upIndex >= 0)
                {
                    navigation.selectOnUp = allNavigableButtons[upIndex];
                }
            }
            else
            {
                // Top row wraps to back button
                if (backButton != null)
                    navigation.selectOnUp = backButton;
            }

            // Down navigation
            int downIndex = i + achievementsPerRow;
            // In a short final row, and in the row above it for columns past the final row's end,
            // down goes to the back button instead of a slot.
            if (downIndex < allNavigableButtons.Count)
            {
                navigation.selectOnDown = allNavigableButtons[downIndex];
            }
            else
            {
                // Bottom row wraps to back button
                if (backButton != null)
                    navigation.selectOnDown = backButton;
            }

            currentButton.navigation = navigation;
        }

        // Setup back button navigation
        if (backButton != null)
        {
            // From the back button, up and left go to the last slot and down and right to the
            // first, which closes the loop with the slots' wrap links.
            Navigation backNavigation = new Navigation();
            backNavigation.mode = Navigation.Mode.Explicit;

            if (allNavigableButtons.Count > 0)
            {
                backNavigation.selectOnUp = allNavigableButtons[allNavigableButtons.Count - 1];
                backNavigation.selectOnDown = allNavigableButtons[0];
                backNavigation.selectOnLeft = allNavigableButtons[allNavigableButtons.Count - 1];
                backNavigation.selectOnRight = allNavigableButtons[0];
            }

            backButton.navigation = backNavigation;
        }

        Debug.Log($"AchievementMenuUI: Set up navigation for {allNavigableButtons.Count} achievements in {achievementsPerRow}-column grid + back button");
    }
}
