/*
 * Keeps a text label floating one unit above its parent object, colored from the player and shown
 * or hidden according to round state, defeat, timed forced-display windows and how long the parent
 * has stood still. Start subscribes to static health and round events, and Update calls
 * ApplyVisibilityRules every frame. That method lazily re-resolves cached references, samples
 * movement, and then toggles the TextMeshPro and MeshRenderer together. During an active round the
 * tag shows only inside a forced window or after about a second without moving. Outside a round it
 * shows unless the player is defeated, and a game setting can hide it entirely.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerNameTag : MonoBehaviour
{
    private const float LevelStartDisplayDuration = 3f;
    private const float RespawnDisplayDuration = 3f;
    private const float InactivityDuration = 1f;
    /// <summary>
    /// Compared in squared form against squared displacement, so a move of 0.05 units or more since
    /// the last stored position counts as movement.
    /// </summary>
    private const float MovementThreshold = 0.05f;

    private Transform _playerMaster;
    private PlayerMovement _playerMovement;
    private int _playerNumber;
    private TextMeshPro _textMesh;
    private MeshRenderer _meshRenderer;
    private Material _textMaterial;

    private bool _isRoundActive;
    private bool _isPlayerDefeated;
    private float _inactivityTimer;
    /// <summary>
    /// Negative infinity means no forced window, because Time.time is never below it.
    /// </summary>
    private float _forceVisibleUntil = float.NegativeInfinity;
    private Vector3 _lastKnownPosition;
    private bool _hasPositionSample;
    /// <summary>
    /// Mirrors the last applied visibility so SetVisibility can skip redundant component toggles;
    /// Awake or CacheReferences overwrite it with the text component's real enabled flag.
    /// </summary>
    private bool _isRendererVisible = true;
    private bool _hasInitializedVisibilityState;
    private bool _hasAppliedPlayerColor;
    /// <summary>
    /// When set by Initialize, the stored color wins over PlayerMovement.ShapeColor.
    /// </summary>
    private bool _hasOverrideColor;
    private Color _overrideColor;

    private void Awake()
    {
        CacheReferences();
        if (_textMesh != null)
        {
            // Syncing with the component's actual state keeps the first SetVisibility call from
            // skipping a change that is really needed.
            _isRendererVisible = _textMesh.enabled;
            _hasInitializedVisibilityState = true;
        }
    }

    private void Start()
    {
        // Static events keep a reference to this handler until it is removed, which is why
        // OnDestroy unsubscribes the same three.
        PlayerMovement.TriggerPlayerHealthChanged += HandlePlayerHealthChanged;
        LevelManager.TriggerRoundStartScreenTransition += HandleRoundPreStart;
        LevelManager.TriggerRoundStart += HandleRoundStart;

        ResetInactivityTracking();
        ApplyVisibilityRules();
    }

    private void OnDestroy()
    {
        PlayerMovement.TriggerPlayerHealthChanged -= HandlePlayerHealthChanged;
        LevelManager.TriggerRoundStartScreenTransition -= HandleRoundPreStart;
        LevelManager.TriggerRoundStart -= HandleRoundStart;

        if (_textMaterial != null)
        {
            // This material was cloned by EnsureTextMaterialInstance, so this component owns it
            // and must destroy it.
            Destroy(_textMaterial);
            _textMaterial = null;
        }
    }

    private void Update()
    {
        ApplyVisibilityRules();
    }

    private void LateUpdate()
    {
        // Re-resolving here means a parent gained after Awake is still picked up before
        // positioning.
        CacheReferences();

        if (_playerMaster != null)
        {
            // World position and identity rotation are set each frame so the text stays upright
            // above the parent even when the parent rotates.
            transform.position = _playerMaster.position + new Vector3(0f, 1f, 0f);
            transform.rotation = Quaternion.identity;
        }
    }

    public void Initialize(string name, int playerIndex, Color playerColor)
    {
        CacheReferences();

        if (_textMesh != null)
        {
            _textMesh.text = name;
        }

        // Used as the player number in HandlePlayerHealthChanged only when no PlayerMovement is
        // found.
        _playerNumber = playerIndex;
        _overrideColor = playerColor;
        _hasOverrideColor = true;
        // Clearing the flag forces TryApplyPlayerColor to recolor even if a color was applied
        // earlier.
        _hasAppliedPlayerColor = false;
        TryApplyPlayerColor();
        ApplyVisibilityRules();
    }

    /// <summary>
    /// Each lookup runs only while its field is still null; finding the PlayerMovement or the
    /// TextMeshPro retries coloring, since either may have been the missing input.
    /// </summary>
    private void CacheReferences()
    {
        if (_playerMaster == null)
        {
            _playerMaster = transform.parent;
        }

        if (_playerMovement == null && _playerMaster != null)
        {
            _playerMovement = _playerMaster.GetComponent<PlayerMovement>();
            TryApplyPlayerColor();
        }

        if (_textMesh == null)
        {
            _textMesh = GetComponent<TextMeshPro>();
            // Visibility state is seeded from the component only once, so a later re-lookup
            // doesn't overwrite what SetVisibility has tracked.
            if (_textMesh != null && !_hasInitializedVisibilityState)
            {
                _isRendererVisible = _textMesh.enabled;
                _hasInitializedVisibilityState = true;
            }

            TryApplyPlayerColor();
        }
        else if (!_hasAppliedPlayerColor)
        {
            TryApplyPlayerColor();
        }

        if (_meshRenderer == null)
        {
            _meshRenderer = GetComponent<MeshRenderer>();
        }
    }

    /// <summary>
    /// Applies color once; if neither an override color nor a PlayerMovement is available it
    /// returns without setting the flag, so later calls retry.
    /// </summary>
    private void TryApplyPlayerColor()
    {
        EnsureTextMaterialInstance();

        if (_hasAppliedPlayerColor || _textMesh == null)
        {
            return;
        }

        Color resolvedColor;
        if (_hasOverrideColor)
        {
            resolvedColor = _overrideColor;
        }
        else if (_playerMovement != null)
        {
            resolvedColor = _playerMovement.ShapeColor;
        }
        else
        {
            return;
        }

        _textMesh.color = resolvedColor;

        if (_textMaterial != null)
        {
            _textMaterial.SetColor("_OutlineColor", resolvedColor.GetSmartOutlineColor());
        }

        _hasAppliedPlayerColor = true;
    }

    private void EnsureTextMaterialInstance()
    {
        if (_textMesh == null || _textMaterial != null)
        {
            return;
        }

        // Cloning keeps the outline color change off the shared font material used by other text.
        _textMaterial = new Material(_textMesh.fontMaterial);
        _textMesh.fontMaterial = _textMaterial;
    }

    private void ApplyVisibilityRules()
    {
        CacheReferences();

        if (_playerMaster == null)
        {
            SetVisibility(false);
            return;
        }

        // Seeding the first sample prevents the first movement check from measuring distance from
        // an unset zero position.
        if (!_hasPositionSample)
        {
            _lastKnownPosition = _playerMaster.position;
            _hasPositionSample = true;
        }

        if (!AreNameTagsEnabled())
        {
            SetVisibility(false);
            return;
        }

        // While defeated the timer stays at zero and the position is resampled, so idle time after
        // respawn counts from the respawn spot.
        if (_isPlayerDefeated)
        {
            ResetInactivityTimerWithCurrentPosition();
        }
        else
        {
            UpdateInactivityTimer();
        }

        // Example: round active, forced window over, the parent moved 0.1 units this frame, so the
        // timer is 0 and the tag hides; after standing still for one second the timer reaches 1
        // and it shows again.
        bool shouldBeVisible =
            !_isPlayerDefeated &&
            (!_isRoundActive ||
             Time.time < _forceVisibleUntil ||
             (_isRoundActive && _inactivityTimer >= InactivityDuration));

        SetVisibility(shouldBeVisible);
    }

    private void UpdateInactivityTimer()
    {
        if (!_isRoundActive)
        {
            ResetInactivityTimerWithCurrentPosition();
            return;
        }

        Vector3 currentPosition = _playerMaster.position;
        float distanceMovedSqr = (currentPosition - _lastKnownPosition).sqrMagnitude;
        float thresholdSqr = MovementThreshold * MovementThreshold;

        // The stored position only advances on a detected move, so slow drift adds up: 0.03 units
        // per frame stays under the threshold on the first frame, but reaches 0.06 on the second
        // and resets the timer.
        if (distanceMovedSqr >= thresholdSqr)
        {
            _inactivityTimer = 0f;
            _lastKnownPosition = currentPosition;
        }
        else
        {
            _inactivityTimer += Time.deltaTime;
        }
    }

    /// <summary>
    /// Unlike ResetInactivityTimerWithCurrentPosition, this also cancels any forced-display window.
    /// </summary>
    private void ResetInactivityTracking()
    {
        _inactivityTimer = 0f;
        _forceVisibleUntil = float.NegativeInfinity;

        if (_playerMaster != null)
        {
            _lastKnownPosition = _playerMaster.position;
            _hasPositionSample = true;
        }
        else
        {
            _hasPositionSample = false;
        }
    }

    private void ResetInactivityTimerWithCurrentPosition()
    {
        _inactivityTimer = 0f;

        if (_playerMaster != null)
        {
            _lastKnownPosition = _playerMaster.position;
            _hasPositionSample = true;
        }
        else
        {
            _hasPositionSample = false;
        }
    }

    private void HandlePlayerHealthChanged(int playerNumber, int currentHealth, int maxHealth, bool tookDamage)
    {
        // Health events are broadcast for all players, so each tag filters to its own number.
        int myPlayerNumber = _playerMovement != null ? _playerMovement.PlayerNumber : _playerNumber;
        if (playerNumber != myPlayerNumber)
        {
            return;
        }

        if (currentHealth <= 0)
        {
            _isPlayerDefeated = true;
            // Cancelling the forced window makes the tag hide at once on defeat.
            _forceVisibleUntil = float.NegativeInfinity;
            ApplyVisibilityRules();
            return;
        }

        bool wasDefeated = _isPlayerDefeated;
        _isPlayerDefeated = false;

        // Only a change from defeated to alive counts as a respawn; damage or healing while alive
        // leaves the timers alone.
        if (wasDefeated)
        {
            ResetInactivityTracking();
            SetForcedVisibilityForSeconds(RespawnDisplayDuration);
        }

        ApplyVisibilityRules();
    }

    private void HandleRoundPreStart()
    {
        // Clearing both flags shows every tag during the pre-start transition, including players
        // defeated in the previous round.
        _isRoundActive = false;
        _isPlayerDefeated = false;
        ResetInactivityTracking();
        ApplyVisibilityRules();
    }

    private void HandleRoundStart()
    {
        _isRoundActive = true;
        ResetInactivityTracking();
        SetForcedVisibilityForSeconds(LevelStartDisplayDuration);
        ApplyVisibilityRules();
    }

    /// <summary>
    /// Extends the window but never shortens it: a window ending at 10 s with a 3 s request at 8 s
    /// moves to 11 s, while the same request at 6 s leaves 10 s.
    /// </summary>
    private void SetForcedVisibilityForSeconds(float duration)
    {
        float targetTime = Time.time + duration;
        if (targetTime > _forceVisibleUntil)
        {
            _forceVisibleUntil = targetTime;
        }
    }

    private bool AreNameTagsEnabled()
    {
        // A missing manager, settings manager or settings object defaults to tags enabled.
        if (GameManager.Instance == null)
        {
            return true;
        }

        GameSettingsManager settingsManager = GameManager.Instance.GameSettingsManager;
        if (settingsManager == null || settingsManager.OverallGameSettings == null)
        {
            return true;
        }

        return settingsManager.OverallGameSettings.nameTagsEnabled;
    }

    private void SetVisibility(bool visible)
    {
        CacheReferences();

        // Skipping unchanged values means the per-frame calls only touch components on a real
        // change.
        if (_isRendererVisible == visible)
        {
            return;
        }

        _isRendererVisible = visible;

        if (_textMesh != null)
        {
            _textMesh.enabled = visible;
        }

        if (_meshRenderer != null)
        {
            _meshRenderer.enabled = visible;
        }
    }
}
