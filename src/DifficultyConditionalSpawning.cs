/*
 * Shows or hides its own spawn point GameObject according to the live difficulty and a threshold
 * chosen by player count. It evaluates on Awake, on OnEnable and whenever the level timer raises
 * its static difficulty-changed event, picking the single-player or multiplayer threshold from
 * PlayerManager's count. Because the event is static, the handler keeps running while the object
 * is inactive, which is how a hidden spawn point can come back.
 */
using UnityEngine;

// To be added to spawnpoints.
public class DifficultyConditionalSpawning : MonoBehaviour
{
    public enum ConditionType { None, OnlyIfAboveOrEqual, OnlyIfBelowOrEqual, OnlyIfWithinRange }

    private const float DifficultyRangeMin = 0.5f;
    private const float DifficultyRangeMax = 1.5f;

    [SerializeField] private ConditionType _conditionType = ConditionType.OnlyIfAboveOrEqual;

    [Header("Single Player Threshold (PlayerCount == 1)")]
    [SerializeField] private bool _useSinglePlayerThreshold = true;
    [SerializeField][Range(DifficultyRangeMin, DifficultyRangeMax)]
    private float _singlePlayerThreshold = 1f;

    [Header("Multiplayer Threshold (PlayerCount >= 2)")]
    [SerializeField] private bool _useMultiplayerThreshold = true;
    [SerializeField][Range(DifficultyRangeMin, DifficultyRangeMax)]
    private float _multiplayerThreshold = 1f;

    /// <summary>
    /// Guards the static event so Awake and OnEnable, which both run on first activation, add the
    /// handler only once.
    /// </summary>
    private bool _subscribedToDifficultyEvents;

    private void Awake()
    {
        SubscribeToDifficultyChanges();
        EvaluateAndApplyDifficultyCondition();
    }

    private void OnEnable()
    {
        SubscribeToDifficultyChanges();
        EvaluateAndApplyDifficultyCondition();
    }

    private void OnDisable()
    {
        UnsubscribeFromDifficultyChanges();
    }

    private void OnDestroy()
    {
        UnsubscribeFromDifficultyChanges();
    }

    private void SubscribeToDifficultyChanges()
    {
        if (_subscribedToDifficultyEvents)
            return;

        LevelTimer.OnDifficultyChangedViaTimeElapsed += HandleDifficultyChanged;
        _subscribedToDifficultyEvents = true;
    }

    private void UnsubscribeFromDifficultyChanges()
    {
        if (!_subscribedToDifficultyEvents)
            return;

        LevelTimer.OnDifficultyChangedViaTimeElapsed -= HandleDifficultyChanged;
        _subscribedToDifficultyEvents = false;
    }

    private void HandleDifficultyChanged()
    {
        EvaluateAndApplyDifficultyCondition();
    }

    private void EvaluateAndApplyDifficultyCondition()
    {
        // If either manager is missing the spawn point keeps its current state.
        if (GameManager.Instance == null || PlayerManager.Instance == null)
            return;

        // A count of 0 is treated as single player.
        int playerCount = Mathf.Max(1, PlayerManager.Instance.PlayerCount);

        // When the threshold for the current player count is switched off, the spawn point stays
        // active and the component disables itself and stops listening, so it is not reevaluated
        // unless re-enabled.
        if ((playerCount == 1 && !_useSinglePlayerThreshold) || (playerCount >= 2 && !_useMultiplayerThreshold))
        {
            SetTargetActiveState(true);
            StopMonitoring();
            return;
        }

        float threshold = playerCount == 1 ? _singlePlayerThreshold : _multiplayerThreshold;
        // Clamped so a threshold edited outside the Range attribute still falls in 0.5 to 1.5.
        threshold = Mathf.Clamp(threshold, DifficultyRangeMin, DifficultyRangeMax);

        bool shouldBeActive;

        switch (_conditionType)
        {
            case ConditionType.OnlyIfAboveOrEqual:
                shouldBeActive = DifficultyScaler.IsAboveOrEqualThreshold(threshold);
                break;

            case ConditionType.OnlyIfBelowOrEqual:
                shouldBeActive = DifficultyScaler.IsBelowOrEqualThreshold(threshold);
                break;

            case ConditionType.OnlyIfWithinRange:
                shouldBeActive = DifficultyScaler.IsInRange(DifficultyRangeMin, DifficultyRangeMax);
                break;

            default:
                // None, or any unlisted value, leaves the spawn point active.
                shouldBeActive = true;
                break;
        }

        SetTargetActiveState(shouldBeActive);
    }

    private void SetTargetActiveState(bool shouldBeActive)
    {
        if (gameObject.activeSelf == shouldBeActive)
            return;

        // Deactivating fires OnDisable, which unsubscribes, so the subscription is taken again:
        // a later difficulty change can bring the spawn point back.
        gameObject.SetActive(shouldBeActive);
        if (!shouldBeActive)
            SubscribeToDifficultyChanges();
    }

    private void StopMonitoring()
    {
        UnsubscribeFromDifficultyChanges();
        enabled = false;
    }
}
