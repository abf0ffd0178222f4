using UnityEngine;

/// <summary>
/// Handles power-up movement including random direction changes and bounds collision.
/// Attached to moving power-up instances to provide dynamic movement behavior.
/// </summary>
public class PowerUpMovement : MonoBehaviour
{
    [Header("Movement Settings")]
    [SerializeField] private Vector2 _currentDirection = Vector2.zero;
    [SerializeField] private float _currentSpeed = 0f;
    [SerializeField] private float _directionChangeInterval = 3f;
    /// <summary>
    /// float.MaxValue here means no timed direction change; zero after Disable means the next
    /// enabled Update changes at once.
    /// </summary>
    [SerializeField] private float _nextDirectionChangeTime = 0f;
    
    [Header("Debug")]
    [SerializeField] private bool _isMovementEnabled = false;
    [SerializeField] private bool _showDebugInfo = false;
    
    // Private fields
    private float _originalSpeed = 0f;
    private PowerUpBoundsDefiner _boundsDefiner;
    private float _lastDirectionChangeTime = 0f;
    
    // Movement constraints
    private const float SLOWDOWN_DURATION = 3f;
    /// <summary>
    /// Floor of the slowdown lerp; also radius of the gizmo marker.
    /// </summary>
    private const float MIN_SPEED = 0.1f;
    
    /// <summary>
    /// Initializes movement with specified speed and direction change interval.
    /// </summary>
    /// <param name="speed">Movement speed in units per second</param>
    /// <param name="directionChangeInterval">Time between random direction changes (0 = bounce-only mode)</param>
    public void Initialize(float speed, float directionChangeInterval)
    {
        // try to get bounds definer if not already set
        if (_boundsDefiner == null)
        {
            TryFindBoundsDefiner();
        }
        
        _originalSpeed = speed;
        _currentSpeed = speed;
        _directionChangeInterval = directionChangeInterval;
        // Drawn before the timer is set, so it avoids the previous heading even when re-used from
        // a pool.
        _currentDirection = GetRandomDirection();
        
        // only set next direction change time if enabled
        if (directionChangeInterval > 0f)
        {
            _nextDirectionChangeTime = Time.time + directionChangeInterval;
        }
        else
        {
            // An interval of zero or below, such as -1 from the spawner, selects bounce-only
            // movement.
            _nextDirectionChangeTime = float.MaxValue; // never auto-change direction
        }
        
        _isMovementEnabled = true;
        _lastDirectionChangeTime = Time.time;
        
        if (_showDebugInfo)
        {
            string modeInfo = directionChangeInterval > 0f ? $"interval: {directionChangeInterval}" : "bounce-only mode";
            Debug.Log($"[PowerUpMovement] Initialized with speed: {speed}, {modeInfo}");
        }
        
        // Warn if no bounds definer found
        if (_boundsDefiner == null)
        {
            // Movement stays enabled here even though an Update without bounds will turn it off.
            Debug.LogError($"[PowerUpMovement] CRITICAL: No PowerUpBoundsDefiner found for {gameObject.name}! Power-up will not be constrained to bounds.");
        }
    }
    
    /// <summary>
    /// Disables movement (for frozen levels or defeat animations).
    /// </summary>
    public void Disable()
    {
        _isMovementEnabled = false;
        _currentSpeed = 0f;
        _currentDirection = Vector2.zero;
        // Zero makes Time.time >= this true, so any later enable change direction on its first
        // update.
        _nextDirectionChangeTime = 0f;
        
        if (_showDebugInfo)
        {
            Debug.Log($"[PowerUpMovement] Movement disabled");
        }
    }
    
    /// <summary>
    /// Updates movement based on remaining lifetime for slowdown effect.
    /// </summary>
    /// <param name="remainingTime">Time remaining before power-up expires</param>
    public void UpdateRemainingLifetime(float remainingTime)
    {
        if (!_isMovementEnabled) return;
        
        // calculate speed based on remaining lifetime
        if (remainingTime <= SLOWDOWN_DURATION && remainingTime > 0f)
        {
            // linear slowdown from current speed to minimum
            float lerpFactor = Mathf.Clamp01(remainingTime / SLOWDOWN_DURATION);
            // Example: with original speed 4 and 1.5 s left, factor 0.5 gives 0.1 + 0.5 × 3.9 =
            // 2.05 units per second.
            _currentSpeed = Mathf.Lerp(MIN_SPEED, _originalSpeed, lerpFactor);
            
            // disable movement when very slow
            if (_currentSpeed < MIN_SPEED)
            {
                _currentSpeed = 0f;
                _isMovementEnabled = false;
            }
        }
    }
    
    /// <summary>
    /// Forces an immediate direction change (for testing or special events).
    /// </summary>
    public void ForceDirectionChange()
    {
        // Unlike ChangeDirection, a bounce-only pickup keeps its float.MaxValue timer here.
        if (!_isMovementEnabled) return;
        
        _currentDirection = GetRandomDirection();
        if (_directionChangeInterval > 0f)
        {
            _nextDirectionChangeTime = Time.time + _directionChangeInterval;
        }
        _lastDirectionChangeTime = Time.time;
        
        if (_showDebugInfo)
        {
            Debug.Log($"[PowerUpMovement] Forced direction change to: {_currentDirection}");
        }
    }
    
    private void Awake()
    {
        // try to find bounds definer if not assigned
        if (PowerUpBoundsDefiner.Instance != null)
        {
            _boundsDefiner = PowerUpBoundsDefiner.Instance;
        }
    }
    
    private void Start()
    {
        // secondary bounds definer lookup if not found in Awake
        if (_boundsDefiner == null && PowerUpBoundsDefiner.Instance != null)
        {
            _boundsDefiner = PowerUpBoundsDefiner.Instance;
        }
    }
    
    private void Update()
    {
        if (!_isMovementEnabled) return;
        
        // ensure we have bounds definer reference
        if (_boundsDefiner == null)
        {
            // Turns movement off for good if no instance exists yet, so this is the last chance to
            // move.
            TryFindBoundsDefiner();
        }
        
        // check if we should be moving (not frozen)
        if (!ShouldMove()) return;
        
        // handle direction changes
        if (Time.time >= _nextDirectionChangeTime)
        {
            ChangeDirection();
        }
        
        // apply movement
        ApplyMovement();
        
        // handle bounds collision
        HandleBoundsCollision();
    }
    
    /// <summary>
    /// Double safety check in LateUpdate to catch any movement that escaped Update() enforcement
    /// </summary>
    private void LateUpdate()
    {
        // Catches positions changed after Update by other scripts or physics this frame.
        if (_isMovementEnabled && _boundsDefiner != null)
        {
            // Triple safety check: Verify we're still within bounds after all other updates
            Vector2 currentPos = transform.position;
            if (!_boundsDefiner.IsWithinBounds(currentPos))
            {
                Vector2 safePos = _boundsDefiner.ClampToBounds(currentPos);
                transform.position = safePos;
                
                if (_showDebugInfo)
                {
                    Debug.LogWarning($"[PowerUpMovement] Emergency bounds clamp in LateUpdate! Position was {currentPos}, clamped to {safePos}");
                }
            }
        }
    }
    
    /// <summary>
    /// Attempts to find the bounds definer for this power-up.
    /// </summary>
    private void TryFindBoundsDefiner()
    {
        // if there's a singleton instance, use that
        if (PowerUpBoundsDefiner.Instance != null)
        {
            _boundsDefiner = PowerUpBoundsDefiner.Instance;
            if (_showDebugInfo)
            {
                Debug.Log($"[PowerUpMovement] Successfully found PowerUpBoundsDefiner for {gameObject.name}");
            }
            return;
        }
        
        // if we can't find a bounds definer, restrict movement for safety
        if (_showDebugInfo)
        {
            Debug.LogError($"[PowerUpMovement] PowerUpBoundsDefiner.Instance is null for {gameObject.name}! Power-up will escape bounds.");
        }
        
        // disable movement if no bounds definer available for safety
        _isMovementEnabled = false;
    }
    
    /// <summary>
    /// Checks if power-up should be moving based on game state.
    /// </summary>
    private bool ShouldMove()
    {
        if (LevelManager.Instance != null)
        {
            return !LevelManager.Instance.MovementIsFrozen && LevelManager.Instance.RoundInProgress;
        }
        
        // Without a level manager the pickup always moves.
        return true;
    }
    
    /// <summary>
    /// Changes direction to a new random direction.
    /// </summary>
    private void ChangeDirection()
    {
        _currentDirection = GetRandomDirection();
        if (_directionChangeInterval > 0f)
        {
            _nextDirectionChangeTime = Time.time + _directionChangeInterval;
        }
        else
        {
            _nextDirectionChangeTime = float.MaxValue; // disable auto direction changes
        }
        _lastDirectionChangeTime = Time.time;
        
        if (_showDebugInfo)
        {
            Debug.Log($"[PowerUpMovement] Direction changed to: {_currentDirection}");
        }
    }
    
    /// <summary>
    /// Gets a random direction vector.
    /// </summary>
    private Vector2 GetRandomDirection()
    {
        Vector2 newDirection;
        int attempts = 0;
        
        do
        {
            newDirection = Random.insideUnitCircle.normalized;
            attempts++;
        }
        while (attempts < 10 && Vector2.Dot(_currentDirection, newDirection) > 0.7f);
        
        return newDirection;
    }
    
    /// <summary>
    /// Applies movement to the power-up.
    /// </summary>
    private void ApplyMovement()
    {
        if (_currentSpeed <= 0f) return;
        
        // Scaled time, so moving pickups slow down with bullet time unlike effect timers.
        Vector2 movement = _currentDirection * _currentSpeed * Time.deltaTime;
        transform.Translate(movement, Space.World);
    }
    
    /// <summary>
    /// Handles collision with level bounds and reflects movement.
    /// </summary>
    private void HandleBoundsCollision()
    {        
        if (_boundsDefiner == null)
        {
            TryFindBoundsDefiner();
            return;
        }
        
        Vector2 currentPosition = transform.position;
        
        if (_boundsDefiner.IsOutOfBounds(currentPosition, out PowerUpBoundsDefiner.BoundsEdge collidedEdge))
        {
            // forcefully move power-up back within bounds (prevent slipping outside)
            Vector2 clampedPosition = _boundsDefiner.ClampToBounds(currentPosition);
            // Clamps before reflecting so the next frame does not register the same edge again and
            // flip back.
            transform.position = clampedPosition;
            
            // calculate reflection off the collided edge
            _currentDirection = _boundsDefiner.CalculateReflection(_currentDirection, collidedEdge);
            
            // reset direction change timer to add variety after bounce (only if timer is enabled)
            if (_directionChangeInterval > 0f)
            {
                // Half interval after a bounce, e.g. 4 s interval gives a new heading 2 s later.
                _nextDirectionChangeTime = Time.time + (_directionChangeInterval * 0.5f);
            }
            
            if (_showDebugInfo)
            {
                Debug.Log($"[PowerUpMovement] Bounced off {collidedEdge} edge, new direction: {_currentDirection}");
            }
        }
    }
    
    /// <summary>
    /// Draws debug gizmos showing movement direction and bounds interaction.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!_isMovementEnabled || !_showDebugInfo) return;
        
        // draw movement direction
        Gizmos.color = _directionColor;
        Vector3 direction3D = new Vector3(_currentDirection.x, _currentDirection.y, 0f);
        Gizmos.DrawRay(transform.position, direction3D * 2f);
        
        // draw speed indicator
        float speedRatio = _currentSpeed / _originalSpeed;
        Gizmos.color = Color.Lerp(Color.red, Color.green, speedRatio);
        Gizmos.DrawWireSphere(transform.position, speedRatio * 0.5f);
    }
    
    /// <summary>
    /// Draws additional debug info when not selected.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!_isMovementEnabled || !_showDebugInfo) return;
        
        // draw small indicator for moving power-ups
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, MIN_SPEED);
    }
    
    /// <summary>
    /// Gets the current movement speed.
    /// </summary>
    public float CurrentSpeed => _currentSpeed;
    
    /// <summary>
    /// Gets the current movement direction.
    /// </summary>
    public Vector2 CurrentDirection => _currentDirection;
    
    /// <summary>
    /// Checks if movement is currently enabled.
    /// </summary>
    public bool IsMovementEnabled => _isMovementEnabled;
    
    /// <summary>
    /// Gets the original speed before slowdown.
    /// </summary>
    public float OriginalSpeed => _originalSpeed;
    
    /// <summary>
    /// Checks if power-up is in bounce-only mode (no random direction changes).
    /// </summary>
    public bool IsBounceOnlyMode => _directionChangeInterval <= 0f;
    
    [SerializeField]
    private Color _directionColor = Color.cyan;
    
    [ContextMenu("Force Direction Change")]
    private void DebugForceDirectionChange()
    {
        ForceDirectionChange();
    }
    
    [ContextMenu("Toggle Debug Info")]
    private void DebugToggleDebugInfo()
    {
        _showDebugInfo = !_showDebugInfo;
        Debug.Log($"[PowerUpMovement] Debug info: {(_showDebugInfo ? "ON" : "OFF")}");
    }
    
    [ContextMenu("Check Bounds Definer Status")]
    private void DebugCheckBoundsDefiner()
    {
        Debug.Log($"=== PowerUpMovement Bounds Definer Status ===");
        Debug.Log($"GameObject: {gameObject.name}");
        Debug.Log($"_boundsDefiner cached reference: {(_boundsDefiner != null ? "VALID" : "NULL")}");
        Debug.Log($"PowerUpBoundsDefiner.Instance: {(PowerUpBoundsDefiner.Instance != null ? "VALID" : "NULL")}");
        
        if (_boundsDefiner != null)
        {
            Debug.Log($"Bounds Min: {_boundsDefiner.BoundsMin}");
            Debug.Log($"Bounds Max: {_boundsDefiner.BoundsMax}");
            Debug.Log($"Current Position: {(Vector2)transform.position}");
            Debug.Log($"Is Within Bounds: {_boundsDefiner.IsWithinBounds(transform.position)}");
        }
        else
        {
            Debug.LogError("BOUNDS DEFINER IS NULL! Attempting to find...");
            TryFindBoundsDefiner();
            Debug.Log($"After search: {(_boundsDefiner != null ? "FOUND" : "STILL NULL")}");
        }
        
        Debug.Log($"Movement Enabled: {_isMovementEnabled}");
        Debug.Log($"Current Speed: {_currentSpeed}");
        Debug.Log($"==========================================");
    }
}
