/*
 * Shows a queued pop-up, one at a time, for each achievement unlock. It subscribes to the static
 * AchievementManager.OnAchievementUnlocked event, turns each achievement into a small data record
 * and adds it to a FIFO queue. A single coroutine drains the queue; the isDisplaying flag stops a
 * second one from starting. Each entry plays a sound, fills the panel, slides and fades it in,
 * waits, then slides it out. All timing uses unscaled or realtime clocks, so notifications still
 * play while the time scale is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the localized strings and icon for one notification, so that queued entries do not need
/// the achievement definition.
/// </summary>
[System.Serializable]
public class AchievementNotificationData
{
    public string achievementName;
    public string unlockRewardName;
    public Sprite achievementIcon;
}

public class AchievementNotificationUI : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject notificationPanel;
    [SerializeField] private Image achievementIcon;
    [SerializeField] private TextMeshProUGUI achievementNameText;
    [SerializeField] private TextMeshProUGUI unlockRewardText;
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Animation Settings")]
    [SerializeField] private float displayDuration = 6f;
    [SerializeField] private float slideInDuration = 0.5f;
    [SerializeField] private float slideOutDuration = 0.3f;
    [SerializeField] private Vector2 hiddenPosition = new Vector2(-400f, 0f);
    [SerializeField] private Vector2 visiblePosition = new Vector2(20f, 20f);

    [Header("Styling")]
    [SerializeField] private Color backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0.9f);
    [SerializeField] private Color textColor = Color.white;
    [SerializeField] private Color rewardTextColor = new Color(1f, 0.8f, 0.2f);

    private Queue<AchievementNotificationData> notificationQueue = new Queue<AchievementNotificationData>();
    /// <summary>
    /// True while ProcessNotificationQueue is running; QueueNotification reads it to decide whether
    /// to start the coroutine.
    /// </summary>
    private bool isDisplaying = false;
    private Coroutine currentDisplayCoroutine = null;
    private RectTransform panelRectTransform;

    /// <summary>
    /// Caches the panel's RectTransform before SetupInitialState, which uses it to place the panel
    /// at the hidden position.
    /// </summary>
    private void Awake()
    {
        if (notificationPanel != null)
        {
            panelRectTransform = notificationPanel.GetComponent<RectTransform>();
        }
        
        SetupInitialState();
    }

    /// <summary>
    /// The event is static, so the handler has to be removed in OnDestroy or a destroyed instance
    /// would still receive it.
    /// </summary>
    private void Start()
    {
        // Subscribe to achievement manager events
        AchievementManager.OnAchievementUnlocked += HandleAchievementUnlocked;
    }

    private void OnDestroy()
    {
        AchievementManager.OnAchievementUnlocked -= HandleAchievementUnlocked;
    }

    private void SetupInitialState()
    {
        if (notificationPanel == null)
        {
            Debug.LogError("AchievementNotificationUI: Notification panel not assigned!");
            return;
        }

        // Initially hide the panel
        notificationPanel.SetActive(false);
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        if (panelRectTransform != null)
        {
            panelRectTransform.anchoredPosition = hiddenPosition;
        }
    }

    private void HandleAchievementUnlocked(AchievementDefinition achievement)
    {
        // Convert achievement to notification data
        var notificationData = new AchievementNotificationData
        {
            achievementName = achievement.GetLocalizedName(),
            unlockRewardName = achievement.GetLocalizedUnlockName(),
            achievementIcon = achievement.achievementIcon
        };

        QueueNotification(notificationData);
    }

    /// <summary>
    /// Entries added while a notification is showing are picked up by the running loop's next check
    /// of the queue.
    /// </summary>
    public void QueueNotification(AchievementNotificationData data)
    {
        notificationQueue.Enqueue(data);

        if (!isDisplaying)
        {
            StartCoroutine(ProcessNotificationQueue());
        }
    }

    /// <summary>
    /// Runs each notification to completion before dequeuing the next. With the default settings
    /// each one takes about 0.5 + 6 + 0.3 = 6.8 seconds.
    /// </summary>
    private IEnumerator ProcessNotificationQueue()
    {
        isDisplaying = true;

        while (notificationQueue.Count > 0)
        {
            var data = notificationQueue.Dequeue();
            // Waiting on the nested coroutine keeps notifications from overlapping.
            yield return StartCoroutine(DisplayNotification(data));
        }

        isDisplaying = false;
    }

    private IEnumerator DisplayNotification(AchievementNotificationData data)
    {
        // Play unlock sound
        Mole.AudioManagement.SoundManager.PlaySound(Mole.AudioManagement.SoundType.AchievementUnlocked, 1f);

        // Setup notification content
        SetupNotificationContent(data);

        // Show the notification
        notificationPanel.SetActive(true);

        // Slide in animation
        yield return StartCoroutine(AnimateSlideIn());

        // Wait for display duration
        yield return new WaitForSecondsRealtime(displayDuration);

        // Slide out animation
        yield return StartCoroutine(AnimateSlideOut());

        // Hide the notification
        notificationPanel.SetActive(false);
    }

    private void SetupNotificationContent(AchievementNotificationData data)
    {
        if (achievementNameText != null)
        {
            achievementNameText.text = data.achievementName;
            achievementNameText.color = textColor;
        }

        if (unlockRewardText != null)
        {
            // Always prefixes the reward with "Unlocked:", since these pop-ups are only shown for
            // unlocked achievements.
            unlockRewardText.text = $"Unlocked: {data.unlockRewardName}";
            unlockRewardText.color = rewardTextColor;
        }

        // Hides the icon object when the data has no sprite, so an old icon is not left showing.
        if (achievementIcon != null && data.achievementIcon != null)
        {
            achievementIcon.sprite = data.achievementIcon;
            achievementIcon.gameObject.SetActive(true);
        }
        else if (achievementIcon != null)
        {
            achievementIcon.gameObject.SetActive(false);
        }
    }

    private IEnumerator AnimateSlideIn()
    {
        // If the RectTransform or CanvasGroup is missing, the animation is skipped and the
        // coroutine ends at once.
        if (panelRectTransform == null || canvasGroup == null) yield break;

        float elapsedTime = 0f;
        Vector2 startPos = hiddenPosition;
        Vector2 targetPos = visiblePosition;

        while (elapsedTime < slideInDuration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            float progress = elapsedTime / slideInDuration;

            // Smooth easing curve
            float easeProgress = Mathf.SmoothStep(0f, 1f, progress);

            // Animate position
            panelRectTransform.anchoredPosition = Vector2.Lerp(startPos, targetPos, easeProgress);

            // Animate alpha
            canvasGroup.alpha = easeProgress;

            yield return null;
        }

        // Ensure final state
        panelRectTransform.anchoredPosition = targetPos;
        canvasGroup.alpha = 1f;
    }

    private IEnumerator AnimateSlideOut()
    {
        if (panelRectTransform == null || canvasGroup == null) yield break;

        float elapsedTime = 0f;
        Vector2 startPos = visiblePosition;
        Vector2 targetPos = hiddenPosition;

        // Mirrors AnimateSlideIn but runs from the visible to the hidden position, with alpha
        // going from 1 down to 0.
        while (elapsedTime < slideOutDuration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            float progress = elapsedTime / slideOutDuration;

            // Smooth easing curve
            float easeProgress = Mathf.SmoothStep(0f, 1f, progress);

            // Animate position
            panelRectTransform.anchoredPosition = Vector2.Lerp(startPos, targetPos, easeProgress);

            // Animate alpha
            canvasGroup.alpha = 1f - easeProgress;

            yield return null;
        }

        // Ensure final state
        panelRectTransform.anchoredPosition = targetPos;
        canvasGroup.alpha = 0f;
    }

    // Editor utility for testing
    [ContextMenu("Test Notification")]
    public void TestNotification()
    {
        var testData = new AchievementNotificationData
        {
            achievementName = "Test Achievement",
            unlockRewardName = "Test Reward",
            achievementIcon = null
        };

        QueueNotification(testData);
    }

    [ContextMenu("Test Multiple Notifications")]
    public void TestMultipleNotifications()
    {
        for (int i = 1; i <= 3; i++)
        {
            var testData = new AchievementNotificationData
            {
                achievementName = $"Achievement {i}",
                unlockRewardName = $"Reward {i}",
                achievementIcon = null
            };

            QueueNotification(testData);
        }
    }
}
