using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Unified movement controller for varied entities based on mood settings
/// Supports patrol within specific areas
/// Wandering mood moves freely around the map
/// Uses A* Pathfinding Project for intelligent movement
/// </summary>
public class RandomMovementController : MonoBehaviour, IPausable
{
    //Random movement types of mobs
    public enum MovementBehaviorType
    {
        Wandering,    // Original random floating
        Aggressive,   // Chase players
        Passive,      // Run from players
        Erratic,      // Fast, unpredictable movement
        Patrol,       // Patrol within specified area
        Floating,     // Stopped for a while, then moves again
        DirectMovement // Direct movement in random directions with a pause
    }

    // Public properties
    public bool IsPaused { get; private set; }

    [Header("Movement Settings")]
    [SerializeField] private MovementBehaviorType behaviorType;
    [SerializeField] private Vector2 speedRange = new Vector2(3f, 8f);

    [Header("A* Pathfinding Settings")]
    [SerializeField] private float repathInterval = 2f;
    [SerializeField] private float maxPathfindingDistance = 10f;
    [SerializeField] private float minPathLifetime = 2f; // Minimum time to keep a path before considering repath
    [SerializeField] private float stuckDetectionThreshold = 0.1f; // Movement threshold to detect if stuck
    [SerializeField] private float stuckTimeout = 2f; // Time before forcing a repath if stuck
    [SerializeField] private bool enablePathSmoothing = true; // Enable path smoothing for more natural movement
    [SerializeField] private float pathSmoothingDistance = 3f; // Distance threshold for path smoothing
    [SerializeField] private bool enableDynamicObstacleDetection = true; // Enable real-time obstacle detection
    [SerializeField] private float obstacleCheckInterval = 0.5f; // How often to check for obstacles along the path
    [SerializeField] private float obstacleDetectionRadius = 1f; // Radius to check for obstacles
    [SerializeField] private float selfAvoidanceRadius = 2f; // Radius to exclude self from obstacle detection

    [Header("Quadrant Exploration Settings")]
    [SerializeField] private bool enableQuadrantExploration = true;
    [SerializeField] private float quadrantTimeLimit = 15f; // Time before switching quadrants
    [SerializeField] private float quadrantCheckInterval = 5f; // How often to check quadrant time

    [Header("Rotation Settings")]
    [Tooltip("Use gradual rotation (smooth) or instant rotation")]
    [SerializeField] private bool gradualRotation = true;

    [Header("Behavior Settings")]
    [SerializeField] private float directionChangeInterval = 2f;
    [SerializeField] private float directionChangeVariance = 0.5f;
    [SerializeField] private float playerDetectionRadius = 5f;
    [SerializeField] private float playerMovementThreshold = 3f; // Distance the player must move from the last destination before repathing while chasing

    [Header("Random Stopping Settings")]
    [SerializeField] private bool enableRandomStopping = true; // Enable/disable random stopping
    [SerializeField] private float stopChance = 0.3f; // Chance to stop when reaching a destination (0-1)
    [SerializeField] private Vector2 stopDurationRange = new Vector2(1f, 4f); // Min/max time to stay stopped
    [SerializeField] private float decelerationRate = 5f; // Physics-based deceleration force
    [SerializeField] private float stoppedFrictionMultiplier = 2f; // Extra friction for stopped state

    [Header("Wandering Anti-Stuck Settings")]
    [SerializeField] private bool enableWallHuggingDetection = true; // Enable wall hugging detection for wandering mobs
    [SerializeField] private float wallHuggingThreshold = 2f; // Distance from walls to consider "near wall"
    [SerializeField] private float wallHuggingTimeout = 3f; // Time before forcing escape from walls
    [SerializeField] private float areaClusteringTimeout = 8f; // Time before forcing area change
    [SerializeField] private float clusteringDetectionRadius = 5f; // Radius to detect clustering in same area

    [Header("Map Bounds Settings")]
    [SerializeField] private bool useCustomMapBounds = false; // Use custom bounds instead of the default bounds
    [SerializeField] private Vector2 mapBoundsMin = new Vector2(-16f, -8f); // Custom map bounds (bottom-left)
    [SerializeField] private Vector2 mapBoundsMax = new Vector2(16f, 8f); // Custom map bounds (top-right)

    [Header("Patrol Settings")]
    [SerializeField] private Vector2 patrolCenter;
    [SerializeField] private Vector2 patrolSize = new Vector2(10f, 10f);
    [SerializeField] private bool showPatrolBounds = true;

    [Header("Animator Settings")]
    [Tooltip("Optional Animator component to control movement animations")]
    [SerializeField] private Animator animator;
    [Tooltip("Name of the bool parameter in the animator for movement state")]
    [SerializeField] private string isMovingParameterName = "isMoving";
    [Tooltip("Speed threshold below which the entity is considered stopped")]
    [SerializeField] private float stoppedSpeedThreshold = 0.1f;

    [Header("Debug Settings")]
    [SerializeField] private bool enableDebugLogging = false; // Enable debug logging for troubleshooting
    [SerializeField] private bool logPathfinding = true; // Log pathfinding decisions
    [SerializeField] private bool logPlayerDetection = true; // Log player detection events
    [SerializeField] private bool logMovementState = true; // Log movement state changes
    [SerializeField] private bool logDestinationChanges = true; // Log destination changes
    [SerializeField] private bool logStuckDetection = true; // Log stuck detection events
    private float _currentSpeed;
    private bool _usePathfinding;
    private NonPlayerHealth _nonPlayerHealth;
    private NonPlayerObject _nonPlayerObject;
    private Rigidbody2D _rigidbody;

    private Vector2 _currentMovementInput = Vector2.zero;
    private Vector2 _targetDirection = Vector2.zero;
    private const float PLAYER_CHASING_REPATH_MULTIPLIER = 1f; // Multiplier for repath interval when chasing (faster when chasing)
    private const float MIN_REPATH_INTERVAL_WHEN_CHASING = 0.5f; // Minimum repath interval when chasing players

    // A* Pathfinding components
    private Seeker _seeker;
    private List<Vector3> _currentPath = new List<Vector3>();
    private int _pathIndex = 0;
    private float _repathTimer = 0f;
    private bool _isPathfinding = false;
    private Vector2 _lastDestination = Vector2.positiveInfinity;
    private float _lastRepathTime = 0f; // Track when last repath occurred
    private Vector2 _lastWallHuggingPosition = Vector2.zero;
    private List<Vector2> _recentPositions = new List<Vector2>();
    private Vector2 _lastClusterCenter = Vector2.zero;

    // Anti-stuck variables
    private float _wallHuggingTimer = 0f;
    private bool _isWallHugging = false;
    private float _areaClusteringTimer = 0f;
    private float _obstacleCheckTimer = 0f;

    // Path stuck detection
    private Vector2 _lastPosition;
    private float _stuckTimer = 0f;
    private float _pathStartTime = 0f;
    private const float PATH_REACH_DISTANCE = 1.8f; // Increased from default for smoother movement

    // Stuck detection using recent positions
    private List<Vector2> _recentPositionsForStuckDetection = new List<Vector2>();
    private int _maxStuckDetectionPositions = 10;
    private float _minMovementForNotStuck = 0.5f; // Minimum total movement to not be considered stuck

    // Random stopping variables
    private bool _isStopped = false;
    private float _stopEndTime = 0f;
    private float _nextDirectionChangeTime;
    private bool _isDecelerating = false;

    // Quadrant exploration variables
    private Dictionary<int, float> _quadrantTimeSpent = new Dictionary<int, float>(); // 0=Top-Right, 1=Top-Left, 2=Bottom-Left, 3=Bottom-Right
    private int _currentQuadrant = 0;
    private float _quadrantTimer = 0f;
    private float _lastQuadrantCheckTime = 0f;
    private List<int> _accessibleQuadrants = new List<int>(); // Track which quadrants are accessible

    // Animator state tracking
    private bool _isCurrentlyMoving = true; // Default to moving

    private void Start()
    {
        // Determine if this behavior should use pathfinding
        _usePathfinding = ShouldUsePathfinding();
        InitializeComponents();
        InitializeMovementState();
        SetInitialDirection();
    }

    /// <summary>
    /// Determines if the current behavior type should use A* pathfinding
    /// </summary>
    private bool ShouldUsePathfinding()
    {
        // Mobs that benefit from pathfinding
        return behaviorType == MovementBehaviorType.Wandering ||
               behaviorType == MovementBehaviorType.Aggressive ||
               behaviorType == MovementBehaviorType.Passive ||
               behaviorType == MovementBehaviorType.Patrol;
    }

    // Debug logging helper methods
    private void DebugLog(string message, bool specificLogType = false)
    {
        if (enableDebugLogging)
        {
            Debug.Log($"[RandomMovementController - {gameObject.name}] {message}");
        }
    }

    private void DebugLogPathfinding(string message)
    {
        if (enableDebugLogging && logPathfinding)
        {
            Debug.Log($"[Pathfinding - {gameObject.name}] {message}");
        }
    }

    private void DebugLogPlayerDetection(string message)
    {
        if (enableDebugLogging && logPlayerDetection)
        {
            Debug.Log($"[PlayerDetection - {gameObject.name}] {message}");
        }
    }

    private void DebugLogMovementState(string message)
    {
        if (enableDebugLogging && logMovementState)
        {
            Debug.Log($"[MovementState - {gameObject.name}] {message}");
        }
    }

    private void DebugLogDestination(string message)
    {
        if (enableDebugLogging && logDestinationChanges)
        {
            Debug.Log($"[Destination - {gameObject.name}] {message}");
        }
    }

    private void DebugLogStuckDetection(string message)
    {
        if (enableDebugLogging && logStuckDetection)
        {
            Debug.Log($"[StuckDetection - {gameObject.name}] {message}");
        }
    }

    /// <summary>
    /// Handles movement processing
    /// </summary>
    void Update()
    {
        // Move anything below if you want their movement and logic to continue before the round starts
        if (!LevelManager.Instance.RoundInProgress)
        {
            return;
        }

        // Defeated entities stop moving entirely. The animator is also not updated, so it keeps
        // its last movement state.
        if (_nonPlayerHealth is not null &&
            _nonPlayerHealth.IsDefeated)
        {
            return;
        }

        if (IsPaused ||
            LevelManager.Instance.MovementIsFrozen)
        {
            return;
        }

        if (_nonPlayerObject is not null &&
            !_nonPlayerObject.IsToggledOn())
        {
            return;
        }

        // Debug current state (only if movement state logging is enabled)
        DebugLogMovementState($"Current behavior: {behaviorType}, Position: {transform.position}, Velocity: {(_rigidbody != null ? _rigidbody.linearVelocity : Vector2.zero)}");

        // Handle movement based on whether we're using pathfinding or direct movement
        HandleMovement();
        ApplyMovement();
        ApplyStoppedFriction();
        UpdateAnimatorMovementState();
    }

    /// <summary>
    /// Initializes component references
    /// </summary>
    private void InitializeComponents()
    {
        _rigidbody = GetComponent<Rigidbody2D>();
        _nonPlayerHealth = GetComponent<NonPlayerHealth>();
        _nonPlayerObject = GetComponent<NonPlayerObject>();

        // Only initialize pathfinding components if needed
        if (_usePathfinding)
        {
            _seeker = gameObject.GetComponent<Seeker>();
            if (_seeker == null)
            {
                _seeker = gameObject.AddComponent<Seeker>();
            }
        }

        // Warn if no Rigidbody2D is found - physics-based movement needs it
        if (_rigidbody == null)
        {
            Debug.LogWarning($"RandomMovementController on {gameObject.name} has no Rigidbody2D component. Movement will use fallback Transform-based methods.", this);
        }
    }

    /// <summary>
    /// Initializes movement state variables
    /// </summary>
    private void InitializeMovementState()
    {
        // The speed is picked once at start from speedRange and stays the same for the entity's
        // lifetime.
        _currentSpeed = UnityEngine.Random.Range(speedRange.x, speedRange.y);
        _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval();
        _lastPosition = transform.position;
        _pathStartTime = Time.time;
        _lastRepathTime = 0f; // Initialize last repath time

        // Initialize random stopping variables
        _isStopped = false;
        _stopEndTime = 0f;
        _isDecelerating = false;

        // Initialize anti-stuck variables
        _wallHuggingTimer = 0f;
        _isWallHugging = false;
        _areaClusteringTimer = 0f;
        _recentPositions.Clear();

        // Initialize stuck detection variables
        _obstacleCheckTimer = 0f;
        _recentPositionsForStuckDetection.Clear();

        // Initialize quadrant exploration variables
        _currentQuadrant = GetQuadrantFromPosition(transform.position);
        _quadrantTimer = 0f;
        _lastQuadrantCheckTime = Time.time;
        _quadrantTimeSpent.Clear();
        _accessibleQuadrants.Clear();

        // Initialize quadrant time tracking
        for (int i = 0; i < 4; i++)
        {
            _quadrantTimeSpent[i] = 0f;
        }

        // Initialize animator state
        InitializeAnimatorState();
    }

    /// <summary>
    /// Initializes the animator to the correct state based on current movement
    /// </summary>
    private void InitializeAnimatorState()
    {
        if (animator == null)
        {
            return;
        }

        // Check if the specified parameter exists in the animator
        if (!HasAnimatorParameter(isMovingParameterName))
        {
            return;
        }

        // Initialize based on current movement state
        bool initialMovementState = true;
        if (_rigidbody != null)
        {
            initialMovementState = _rigidbody.linearVelocity.magnitude > stoppedSpeedThreshold;
        }

        _isCurrentlyMoving = initialMovementState;
        animator.SetBool(isMovingParameterName, initialMovementState);
    }

    /// <summary>
    /// Sets initial movement direction
    /// </summary>
    private void SetInitialDirection()
    {
        _targetDirection = UnityEngine.Random.insideUnitCircle.normalized;
    }

    /// <summary>
    /// Handles deceleration when entity is stopped
    /// </summary>
    private void HandleDeceleration()
    {
        if (_rigidbody != null)
        {
            // If still moving, apply deceleration
            if (_rigidbody.linearVelocity.magnitude > 0.1f)
            {
                // Apply deceleration force opposite to current velocity direction
                Vector2 decelerationForce = -_rigidbody.linearVelocity.normalized * decelerationRate * _rigidbody.mass;
                // The force is scaled by mass so that decelerationRate acts as an acceleration. A
                // body of mass 2 with rate 5 receives 10 units of force.
                _rigidbody.AddForce(decelerationForce, ForceMode2D.Force);
            }
            else
            {
                // Completely stop the entity
                _rigidbody.linearVelocity = Vector2.zero;
                _isDecelerating = false;
            }
        }
    }

    /// <summary>
    /// Applies friction when entity is stopped (to prevent continued sliding)
    /// </summary>
    private void ApplyStoppedFriction()
    {
        // This runs every frame after ApplyMovement, so it keeps braking a stopped entity even if
        // HandleDeceleration has already cleared _isDecelerating.
        if (!_isStopped || _rigidbody == null)
            return;

        // Apply friction when stopped to prevent continued sliding
        if (_rigidbody.linearVelocity.magnitude > 0.1f)
        {
            // Brake opposite to the current velocity
            Vector2 frictionForce = -_rigidbody.linearVelocity.normalized * decelerationRate * _rigidbody.mass;
            _rigidbody.AddForce(frictionForce, ForceMode2D.Force);

            DebugLogMovementState($"Applying stopped friction - Velocity: {_rigidbody.linearVelocity.magnitude:F3}");
        }
        else
        {
            // Ensure complete stop
            _rigidbody.linearVelocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Determines movement input using pathfinding-based approach
    /// </summary>
    private void HandleMovement()
    {
        if (_usePathfinding)
        {
            DebugLogPathfinding($"Using pathfinding for {behaviorType}");
            HandlePathfindingMovement();
        }
        else
        {
            DebugLogMovementState($"Using direct movement for {behaviorType}");
            HandleDirectMovementBehavior();
        }
    }

    /// <summary>
    /// Handles pathfinding-based movement for all mood types
    /// </summary>
    private void HandlePathfindingMovement()
    {
        // Check if currently stopped
        if (enableRandomStopping && _isStopped)
        {
            // Check if stop time has ended
            if (Time.time >= _stopEndTime)
            {
                // Resume movement
                _isStopped = false;
                _isDecelerating = false;
                // On resume, input is cleared and the existing path is kept. The
                // waypoint-following code below then sets the input again in this same frame if a
                // path remains.
                _currentMovementInput = Vector2.zero;
                // Don't clear path - let the natural pathfinding logic determine when to repath
            }
            else
            {
                // Keep stopped - stop all movement
                _currentMovementInput = Vector2.zero;
                // Apply deceleration if needed
                if (_isDecelerating)
                {
                    HandleDeceleration();
                }
                // Returning here skips stuck, wall, clustering and repath logic while stopped.
                // Standing still on purpose therefore never adds to the stuck timer.
                return;
            }
        }

        // Check for stuck conditions
        Vector2 currentPosition = transform.position;
        float movementDistance = Vector2.Distance(currentPosition, _lastPosition);

        // Track recent positions for better stuck detection
        _recentPositionsForStuckDetection.Add(currentPosition);
        if (_recentPositionsForStuckDetection.Count > _maxStuckDetectionPositions)
        {
            _recentPositionsForStuckDetection.RemoveAt(0);
        }

        // Check if stuck using both simple distance check and recent position analysis
        bool isStuckBySimpleCheck = movementDistance < stuckDetectionThreshold;
        bool isStuckByRecentPositions = IsStuckByRecentPositions();

        // Consider stuck only if both checks indicate stuckness
        if (isStuckBySimpleCheck && isStuckByRecentPositions)
        {
            _stuckTimer += Time.deltaTime;
            DebugLogStuckDetection($"Stuck detected - Distance: {movementDistance:F3} < {stuckDetectionThreshold:F3}, Timer: {_stuckTimer:F2}s");
        }
        else
        {
            // Reset stuck timer if moving normally
            if (_stuckTimer > 0f)
            {
                DebugLogStuckDetection($"No longer stuck - Distance: {movementDistance:F3}, Recent positions movement OK");
            }
            _stuckTimer = 0f;
        }

        // Check for wall hugging behavior (Wandering mobs and non-chasing Aggressive mobs)
        if (enableWallHuggingDetection && (behaviorType == MovementBehaviorType.Wandering ||
            (behaviorType == MovementBehaviorType.Aggressive && !IsChasingPlayer())))
        {
            if (IsNearWall(currentPosition))
            {
                if (!_isWallHugging)
                {
                    _isWallHugging = true;
                    _wallHuggingTimer = 0f;
                    _lastWallHuggingPosition = currentPosition;
                }
                else
                {
                    _wallHuggingTimer += Time.deltaTime;

                    // Force movement away from walls if hugging too long
                    if (_wallHuggingTimer > wallHuggingTimeout)
                    {
                        ForceMovementAwayFromWall();
                        // The early return leaves the new escape input in place for this frame.
                        // Without it, the waypoint logic below would overwrite the input with the
                        // old path direction.
                        return; // Skip normal pathfinding this frame
                    }
                }
            }
            else
            {
                _isWallHugging = false;
                _wallHuggingTimer = 0f;
            }
        }

        // Check for clustering in the same area (Wandering mobs and non-chasing Aggressive mobs)
        if (enableWallHuggingDetection && (behaviorType == MovementBehaviorType.Wandering ||
            (behaviorType == MovementBehaviorType.Aggressive && !IsChasingPlayer())))
        {
            if (IsClusteringInSameArea(currentPosition))
            {
                _areaClusteringTimer += Time.deltaTime;

                // Force movement to new area if clustering too long
                if (_areaClusteringTimer > areaClusteringTimeout)
                {
                    ForceMovementToNewArea();
                    // The early return skips the waypoint code so that the new-area input set by
                    // ForceMovementToNewArea is not overwritten this frame.
                    return; // Skip normal pathfinding this frame
                }
            }
            else
            {
                _areaClusteringTimer = 0f;
            }
        }

        // Update last position for stuck detection
        _lastPosition = currentPosition;

        // Handle quadrant exploration for Wandering and Aggressive mobs
        if (enableQuadrantExploration && (behaviorType == MovementBehaviorType.Wandering ||
            (behaviorType == MovementBehaviorType.Aggressive && !IsChasingPlayer())))
        {
            HandleQuadrantExploration(currentPosition);
        }

        // Check for dynamic obstacles along current path
        if (enableDynamicObstacleDetection && _currentPath != null && _currentPath.Count > 0)
        {
            _obstacleCheckTimer += Time.deltaTime;

            if (_obstacleCheckTimer >= obstacleCheckInterval)
            {
                _obstacleCheckTimer = 0f;

                // Check if there are obstacles along the current path
                if (HasObstacleAlongCurrentPath())
                {
                    // Force a repath due to detected obstacle
                    Debug.Log($"Obstacle detected along path for {gameObject.name}, forcing repath");
                    ForceImmediateRepath();
                    // The early return skips waypoint following so the path just cleared is not
                    // read again. The new path arrives later through OnPathComplete.
                    return; // Skip normal pathfinding this frame
                }
            }
        }

        // Follow the current path if we have one
        if (_currentPath != null && _pathIndex < _currentPath.Count)
        {
            Vector2 targetPosition = _currentPath[_pathIndex];
            Vector2 direction = targetPosition - (Vector2)transform.position;
            float distanceToTarget = direction.magnitude;

            // Check if we've reached the current waypoint
            if (distanceToTarget < PATH_REACH_DISTANCE)
            {
                _pathIndex++;
            }
            else
            {
                // Additional check: if we're closer to the previous waypoint, advance
                // This helps with diagonal movement and corner cutting
                if (_pathIndex > 0)
                {
                    Vector3 prevWaypoint = _currentPath[_pathIndex - 1];
                    float distanceToPrev = Vector2.Distance((Vector2)transform.position, prevWaypoint);

                    // If we're closer to the previous waypoint than the current one, advance
                    if (distanceToPrev < distanceToTarget && distanceToPrev < PATH_REACH_DISTANCE * 1.5f)
                    {
                        _pathIndex++;
                    }
                    else
                    {
                        // Move towards current waypoint
                        _currentMovementInput = direction.normalized;
                    }
                }
                else
                {
                    // First waypoint, move towards it
                    _currentMovementInput = direction.normalized;
                }
            }
        }
        else
        {
            // Path is complete or doesn't exist, handle appropriately based on mood
            HandlePathCompleted();
        }

        // Check if we need to repath
        if (ShouldRepath())
        {
            TryRepath();
        }
    }

    /// <summary>
    /// Handles what to do when a path is completed
    /// </summary>
    private void HandlePathCompleted()
    {
        // Check if we should stop randomly when reaching destination (a stop clears the last
        // destination, so the empty path right after it is not a new arrival)
        if (enableRandomStopping && !float.IsInfinity(_lastDestination.x) && UnityEngine.Random.Range(0f, 1f) < stopChance)
        {
            _isStopped = true;
            _isDecelerating = true; // Start deceleration
            // Set random stop duration
            _stopEndTime = Time.time + UnityEngine.Random.Range(stopDurationRange.x, stopDurationRange.y);
            _currentMovementInput = Vector2.zero;
            // Clear current path so we don't repath immediately
            _currentPath.Clear();
            _pathIndex = 0;
            _lastDestination = Vector2.positiveInfinity;
            return;
        }

        // Get next destination based on mood
        Vector2 nextDestination = GetNextDestination();

        // Try to repath if we have a valid destination and pathfinding isn't busy
        if (nextDestination != Vector2.zero && _seeker != null && _seeker.IsDone())
        {
            // A request is only started when the seeker is idle. The reply arrives asynchronously
            // in OnPathComplete, and the entity uses direct movement until then.
            _seeker.StartPath(transform.position, (Vector3)nextDestination, OnPathComplete);
            _lastDestination = nextDestination;
            _repathTimer = 0f;
            _lastRepathTime = Time.time; // Update last repath time
        }
        else
        {
            // Fallback to direct movement behavior
            HandleDirectMovementBehavior();
        }
    }

    /// <summary>
    /// Determines if entity should repath based on current state and mood
    /// </summary>
    private bool ShouldRepath()
    {
        // Special handling for player-chasing mobs
        if (IsChasingPlayer())
        {
            // For chasing mobs, use faster repathing and be more aggressive
            bool chasingRepath = ShouldRepathForPlayerChasing();
            if (chasingRepath)
            {
                DebugLogPathfinding($"ShouldRepath - Player chasing requires repath");
            }
            return chasingRepath;
        }

        // Standard repathing logic for non-chasing mobs
        // Don't repath too soon after starting a new path
        if (Time.time - _pathStartTime < minPathLifetime)
        {
            DebugLogPathfinding($"ShouldRepath - Path too new ({Time.time - _pathStartTime:F2}s < {minPathLifetime:F2}s)");
            return false;
        }

        // Check if current path is still valid and we're making progress
        if (_currentPath != null && _pathIndex < _currentPath.Count)
        {
            // Calculate how much path we've completed
            int remainingWaypoints = _currentPath.Count - _pathIndex;
            int totalWaypoints = _currentPath.Count;
            // This is the fraction of waypoints still left, not the fraction done. With 8
            // waypoints at index 6, the value is 2/8 = 0.25, which is not above 0.25, so the
            // checks below run.
            float pathProgress = (float)remainingWaypoints / totalWaypoints;

            // If we're not too stuck and have more than 25% of the path left, continue
            if (_stuckTimer < 1f && pathProgress > 0.25f)
            {
                DebugLogPathfinding($"ShouldRepath - Path still valid (progress: {pathProgress:P0}, stuck: {_stuckTimer:F2}s)");
                return false;
            }
        }

        // Force repath if stuck for too long
        if (_stuckTimer > stuckTimeout)
        {
            DebugLogPathfinding($"ShouldRepath - Stuck too long ({_stuckTimer:F2}s > {stuckTimeout:F2}s)");
            return true;
        }

        // No valid path or path is complete
        if (_currentPath == null || _pathIndex >= _currentPath.Count)
        {
            DebugLogPathfinding($"ShouldRepath - No valid path");
            return true;
        }

        // Periodic repath for mood-based behaviors
        _repathTimer += Time.deltaTime;
        bool periodicRepath = _repathTimer >= repathInterval;
        if (periodicRepath)
        {
            DebugLogPathfinding($"ShouldRepath - Repath interval reached ({_repathTimer:F2}s >= {repathInterval:F2}s)");
        }
        return periodicRepath;
    }

    /// <summary>
    /// Checks if entity should be chasing the player based on mood
    /// </summary>
    private bool IsChasingPlayer()
    {
        // For Aggressive mood - chase players within detection radius
        if (behaviorType == MovementBehaviorType.Aggressive)
        {
            // The closest mover is searched for again each time this is called. On a path frame
            // that can happen several times, and each call may write a debug line.
            PlayerMovement player = GetClosestPlayer();
            bool isChasing = player != null &&
                            Vector2.Distance(transform.position, player.transform.position) <= playerDetectionRadius;

            if (player != null)
            {
                float distance = Vector2.Distance(transform.position, player.transform.position);
                DebugLogPlayerDetection($"Aggressive mood - Player at distance {distance:F2} (detection radius: {playerDetectionRadius}), Chasing: {isChasing}");
            }
            else
            {
                DebugLogPlayerDetection($"Aggressive mood - No players found");
            }

            return isChasing;
        }

        // For Passive mood - flee from players (not exactly chasing)
        if (behaviorType == MovementBehaviorType.Passive)
        {
            PlayerMovement player = GetClosestPlayer();
            bool isFleeing = player != null &&
                            Vector2.Distance(transform.position, player.transform.position) <= playerDetectionRadius;

            if (player != null)
            {
                float distance = Vector2.Distance(transform.position, player.transform.position);
                DebugLogPlayerDetection($"Passive mood - Player at distance {distance:F2} (detection radius: {playerDetectionRadius}), Fleeing: {isFleeing}");
            }
            else
            {
                DebugLogPlayerDetection($"Passive mood - No players found");
            }

            return isFleeing;
        }

        // For Patrol mood - only chase when player enters patrol area
        if (behaviorType == MovementBehaviorType.Patrol && IsPlayerInPatrolArea())
        {
            DebugLogPlayerDetection("Patrol mood - Player in patrol area, chasing");
            return true;
        }

        // Other moods - not chasing
        return false;
    }

    /// <summary>
    /// Smart repathing logic specifically for player-chasing mobs
    /// </summary>
    private bool ShouldRepathForPlayerChasing()
    {
        // Get current player position
        PlayerMovement player = GetClosestPlayer();
        if (player == null)
        {
            return false; // No player to chase
        }

        Vector2 playerPosition = player.transform.position;

        // No valid path or path is complete
        if (_currentPath == null || _pathIndex >= _currentPath.Count)
        {
            return true;
        }

        // Don't repath too frequently even during chase
        float timeSinceLastRepath = Time.time - _lastRepathTime;
        if (timeSinceLastRepath < MIN_REPATH_INTERVAL_WHEN_CHASING)
        {
            DebugLogPathfinding($"ShouldRepathForPlayerChasing - Too soon since last repath ({timeSinceLastRepath:F2}s < {MIN_REPATH_INTERVAL_WHEN_CHASING:F2}s)");
            return false;
        }

        // Check if we need to repath due to player movement
        float playerMovementDistance = Vector2.Distance(playerPosition, _lastDestination);
        if (playerMovementDistance > playerMovementThreshold)
        {
            DebugLogPathfinding($"ShouldRepathForPlayerChasing - Player moved significantly ({playerMovementDistance:F2} > {playerMovementThreshold:F2})");
            return true;
        }

        // Only repath if we're really stuck
        if (_stuckTimer > 2.0f) // More lenient stuck timeout for chasing
        {
            DebugLogPathfinding($"ShouldRepathForPlayerChasing - Stuck too long ({_stuckTimer:F2}s > 2.0s)");
            return true;
        }

        // Periodic repath
        _repathTimer += Time.deltaTime;
        // Use a more reasonable repath interval for chasing mobs (not too fast)
        float chasingRepathInterval = repathInterval * PLAYER_CHASING_REPATH_MULTIPLIER;
        bool periodicRepath = _repathTimer >= chasingRepathInterval;
        if (periodicRepath)
        {
            DebugLogPathfinding($"ShouldRepathForPlayerChasing - Repath interval reached ({_repathTimer:F2}s >= {chasingRepathInterval:F2}s)");
        }
        return periodicRepath;
    }

    /// <summary>
    /// Attempts to repath to a new destination
    /// </summary>
    private void TryRepath()
    {
        Vector2 nextDestination = GetNextDestination();
        // Zero means no destination, which GetNextDestination returns for modes without a
        // pathfinding target.
        if (nextDestination == Vector2.zero)
        {
            DebugLogPathfinding("TryRepath - Destination is zero, skipping repath");
            return; // No valid destination
        }

        // Different threshold for player-chasing vs general repathing
        float minDestinationChange = IsChasingPlayer() ? 0.2f : 0.5f; // Very small for chasing, moderate for general

        // Check if destination has changed significantly
        float destinationChange = Vector2.Distance(nextDestination, _lastDestination);
        if (destinationChange < minDestinationChange)
        {
            DebugLogPathfinding($"TryRepath - Destination change too small ({destinationChange:F2} < {minDestinationChange:F2}), skipping repath");
            return; // Destination hasn't changed much, don't repath
        }

        if (_seeker != null && _seeker.IsDone())
        {
            DebugLogPathfinding($"TryRepath - Starting new path to {nextDestination} (change: {destinationChange:F2})");
            _seeker.StartPath(transform.position, (Vector3)nextDestination, OnPathComplete);
            _lastDestination = nextDestination;
            _repathTimer = 0f;
            _lastRepathTime = Time.time; // Update last repath time
        }
        else
        {
            DebugLogPathfinding("TryRepath - Seeker is busy, cannot start new path");
        }
    }

    /// <summary>
    /// Callback when path calculation is complete
    /// </summary>
    private void OnPathComplete(Path p)
    {
        if (!p.error)
        {
            // Path successful
            _currentPath.Clear();

            // Apply path smoothing if enabled
            if (enablePathSmoothing && p.vectorPath.Count > 2)
            {
                // The field is replaced with the new list returned by SmoothPath. The list cleared
                // just above is discarded.
                _currentPath = SmoothPath(p.vectorPath);
                DebugLogPathfinding($"Path completed with smoothing: {_currentPath.Count} points (original: {p.vectorPath.Count})");
            }
            else
            {
                // Copy path without smoothing
                foreach (var point in p.vectorPath)
                {
                    _currentPath.Add(point);
                }
                DebugLogPathfinding($"Path completed: {_currentPath.Count} points");
            }

            _pathIndex = 0;
            _isPathfinding = true;
            _pathStartTime = Time.time;
            _stuckTimer = 0f;

            DebugLogPathfinding($"Starting to follow path from {transform.position} to {(_currentPath.Count > 0 ? _currentPath[_currentPath.Count - 1].ToString() : "unknown")}");
        }
        else
        {
            // Path failed
            _isPathfinding = false;
            // On failure the path is emptied, so the next frame takes the path-completed branch
            // and picks another destination.
            _currentPath.Clear();
        }
    }

    // Direct movement behaviors (non-pathfinding)
    private void HandleDirectMovementBehavior()
    {
        switch (behaviorType)
        {
            case MovementBehaviorType.Wandering:
                HandleWanderingMovement();
                break;
            case MovementBehaviorType.Floating:
                HandleFloatingMovement();
                break;
            case MovementBehaviorType.Erratic:
                HandleErraticMovement();
                break;
            case MovementBehaviorType.Passive:
                HandlePassiveMovement();
                break;
            case MovementBehaviorType.Aggressive:
                HandleAggressiveMovement();
                break;
            case MovementBehaviorType.Patrol:
                HandlePatrolMovement();
                break;
            case MovementBehaviorType.DirectMovement:
                HandleDirectMovement();
                break;
        }
    }

    /// <summary>
    /// Handles wandering movement - enhanced floating with stopping behavior
    /// </summary>
    private void HandleWanderingMovement()
    {
        // Check if currently stopped
        if (enableRandomStopping && _isStopped)
        {
            if (Time.time >= _stopEndTime)
            {
                // Resume movement
                _isStopped = false;
                _isDecelerating = false;
                _currentMovementInput = Vector2.zero;
            }
            else
            {
                // Stop all movement
                _currentMovementInput = Vector2.zero;
                // Apply deceleration if needed
                if (_isDecelerating)
                {
                    HandleDeceleration();
                }
                return;
            }
        }

        if (Time.time >= _nextDirectionChangeTime)
        {
            // Check if should stop for a while
            if (enableRandomStopping && UnityEngine.Random.Range(0f, 1f) < stopChance)
            {
                _isStopped = true;
                _isDecelerating = true; // Start deceleration
                _stopEndTime = Time.time + UnityEngine.Random.Range(stopDurationRange.x, stopDurationRange.y);
                _currentMovementInput = Vector2.zero;
                _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval();
                return;
            }

            _targetDirection = UnityEngine.Random.insideUnitCircle.normalized;
            _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval();
        }

        _currentMovementInput = _targetDirection;
    }

    /// <summary>
    /// Handles floating movement - moves with stopped state then moves again
    /// </summary>
    private void HandleFloatingMovement()
    {
        if (enableRandomStopping && _isStopped)
        {
            if (Time.time >= _stopEndTime)
            {
                _isStopped = false;
                _isDecelerating = false;
                _currentMovementInput = Vector2.zero;
            }
            else
            {
                _currentMovementInput = Vector2.zero;
                // Apply deceleration if needed
                if (_isDecelerating)
                {
                    HandleDeceleration();
                }
                return;
            }
        }

        if (Time.time >= _nextDirectionChangeTime)
        {
            // Longer chance to stop for floating movement
            if (enableRandomStopping && UnityEngine.Random.Range(0f, 1f) < stopChance * 1.5f) // 50% more likely to stop
            {
                _isStopped = true;
                _isDecelerating = true; // Start deceleration
                // The range runs from 1.5 × min to 2 × max. With the default 1–4 s, floating stops
                // last 1.5–8 s.
                _stopEndTime = Time.time + UnityEngine.Random.Range(stopDurationRange.x * 1.5f, stopDurationRange.y * 2f); // Longer stops
                _currentMovementInput = Vector2.zero;
                _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval() * 2f;
                return;
            }

            _targetDirection = UnityEngine.Random.insideUnitCircle.normalized;
            _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval() * 2f; // Longer intervals
        }

        _currentMovementInput = _targetDirection;
    }

    /// <summary>
    /// Handles erratic movement - fast and unpredictable
    /// </summary>
    private void HandleErraticMovement()
    {
        // Faster direction changes
        if (Time.time >= _nextDirectionChangeTime)
        {
            _targetDirection = UnityEngine.Random.insideUnitCircle.normalized;
            // Erratic movers change direction at 0.3 × the usual interval. With the defaults that
            // is 0.45–0.75 s, and they never use random stops.
            _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval() * 0.3f; // Very frequent changes
        }

        _currentMovementInput = _targetDirection;
    }

    /// <summary>
    /// Handles passive movement - moves away from players
    /// </summary>
    private void HandlePassiveMovement()
    {
        // Move away from players
        PlayerMovement player = GetClosestPlayer();
        // Passive uses a strict less-than, while Aggressive uses less-than-or-equal. An entity
        // exactly at the radius is chased but not fled from.
        if (player != null && Vector2.Distance(transform.position, player.transform.position) < playerDetectionRadius)
        {
            Vector2 directionAway = ((Vector2)transform.position - (Vector2)player.transform.position).normalized;
            _currentMovementInput = directionAway;
        }
        else
        {
            HandleWanderingMovement();
        }
    }

    /// <summary>
    /// Handles aggressive movement - moves toward players
    /// </summary>
    private void HandleAggressiveMovement()
    {
        // Move toward players
        PlayerMovement player = GetClosestPlayer();
        if (player != null && Vector2.Distance(transform.position, player.transform.position) <= playerDetectionRadius)
        {
            Vector2 directionToPlayer = ((Vector2)player.transform.position - (Vector2)transform.position).normalized;
            _currentMovementInput = directionToPlayer;
        }
        else
        {
            HandleWanderingMovement();
        }
    }

    /// <summary>
    /// Handles patrol movement - stays within patrol area
    /// </summary>
    private void HandlePatrolMovement()
    {
        // Any movable player inside the patrol box switches to chasing. The chase itself still
        // requires the closest player to be within playerDetectionRadius, and otherwise the entity
        // wanders.
        if (IsPlayerInPatrolArea())
        {
            HandleAggressiveMovement();
            return;
        }

        Vector2 currentPos = transform.position;
        if (!IsWithinPatrolBounds(currentPos))
        {
            // Outside the box the entity steers straight for the centre, with no pathfinding,
            // until it is back within bounds.
            Vector2 directionToCenter = (patrolCenter - currentPos).normalized;
            _currentMovementInput = directionToCenter;
        }
        else
        {
            HandleWanderingMovement();
        }
    }

    /// <summary>
    /// Handles direct movement with random direction changes
    /// </summary>
    private void HandleDirectMovement()
    {
        if (Time.time >= _nextDirectionChangeTime)
        {
            _targetDirection = UnityEngine.Random.insideUnitCircle.normalized;
            _nextDirectionChangeTime = Time.time + GetRandomDirectionChangeInterval();
        }

        _currentMovementInput = _targetDirection; // Move in the current direction
    }

    /// <summary>
    /// Applies calculated movement using physics forces and rotates to face movement direction
    /// </summary>
    private void ApplyMovement()
    {
        // Zero input applies no force and no rotation, so a stopped entity keeps its current
        // facing.
        if (_currentMovementInput == Vector2.zero)
        {
            return;
        }

        if (_rigidbody != null)
        {
            // Use extension methods for physics-based movement and rotation
            _rigidbody.ApplyMovementForce(_currentMovementInput, _currentSpeed);

            if (gradualRotation)
            {
                _rigidbody.RotateInDirectionOfInput(_currentMovementInput);
            }
            else
            {
                // The instant-rotation path faces the current velocity, not the input, and is
                // called with true.
                _rigidbody.RotateInDirectionOfMovementInstant(true);
            }
        }
        else
        {
            // Fallback for entities without rigidbody - direct transform movement
            Vector2 movement = _currentMovementInput * _currentSpeed * Time.deltaTime;
            transform.Translate(movement, Space.World);

            // Fallback rotation for non-physics entities
            if (gradualRotation)
            {
                // The -90° offset lines the sprite's up axis with the movement direction. Input
                // (1, 0) gives 0° - 90° = -90°.
                float targetAngle = Mathf.Atan2(_currentMovementInput.y, _currentMovementInput.x) * Mathf.Rad2Deg - 90f;
                // The factor of 10 × deltaTime closes about a sixth of the angle gap per frame at
                // 60 fps.
                float smoothAngle = Mathf.LerpAngle(transform.eulerAngles.z, targetAngle, 10f * Time.deltaTime);
                transform.rotation = Quaternion.Euler(0, 0, smoothAngle);
            }
            else
            {
                float targetAngle = Mathf.Atan2(_currentMovementInput.y, _currentMovementInput.x) * Mathf.Rad2Deg - 90f;
                transform.rotation = Quaternion.AngleAxis(targetAngle, Vector3.forward);
            }
        }
    }

    /// <summary>
    /// Gets random direction change interval with variance
    /// </summary>
    private float GetRandomDirectionChangeInterval()
    {
        // With the default 2 ± 0.5, this returns 1.5–2.5 s. If the variance is larger than the
        // interval, the result can be zero or negative, and the direction then changes every
        // frame.
        return directionChangeInterval + UnityEngine.Random.Range(-directionChangeVariance, directionChangeVariance);
    }

    /// <summary>
    /// Gets the closest player that can move
    /// </summary>
    private PlayerMovement GetClosestPlayer()
    {
        PlayerMovement closestPlayer = null;
        float closestDistance = float.MaxValue;

        // With no player manager or no active list, null is returned, and callers fall back to
        // wandering or random destinations.
        if (PlayerManager.Instance?.ActivePlayerMovements != null)
        {
            foreach (PlayerMovement player in PlayerManager.Instance.ActivePlayerMovements)
            {
                if (player == null) continue;

                // Only consider players that can move (not defeated/detained)
                if (!player.CanMove) continue;

                float distance = Vector2.Distance(transform.position, player.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPlayer = player;
                }
            }
        }

        return closestPlayer;
    }

    /// <summary>
    /// Checks if any active player is within patrol area
    /// </summary>
    private bool IsPlayerInPatrolArea()
    {
        if (PlayerManager.Instance?.ActivePlayerMovements == null) return false;

        foreach (PlayerMovement player in PlayerManager.Instance.ActivePlayerMovements)
        {
            if (player == null) continue;

            // Only consider players that can move (not defeated/detained)
            if (!player.CanMove) continue;

            if (IsWithinPatrolBounds(player.transform.position))
            {
                return true;
            }
        }

        return false;
    }



    /// <summary>
    /// Checks if a position is within patrol bounds
    /// </summary>
    private bool IsWithinPatrolBounds(Vector2 position)
    {
        // The bounds include their edges. A centre of (0, 0) with size (10, 10) covers x and y
        // from -5 to 5 inclusive.
        Vector2 min = patrolCenter - patrolSize / 2f;
        Vector2 max = patrolCenter + patrolSize / 2f;

        return position.x >= min.x && position.x <= max.x &&
               position.y >= min.y && position.y <= max.y;
    }

    /// <summary>
    /// Gets the next destination based on current mood behavior
    /// </summary>
    private Vector2 GetNextDestination()
    {
        switch (behaviorType)
        {
            case MovementBehaviorType.Wandering:
                // Check if currently near a wall and should avoid it
                if (enableWallHuggingDetection && IsNearWall(transform.position))
                {
                    Vector2 wallAvoidanceDestination = GetRandomDestinationAwayFromWalls();
                    DebugLogDestination($"Wandering - Using wall-avoiding destination: {wallAvoidanceDestination}");
                    return wallAvoidanceDestination;
                }
                else
                {
                    Vector2 randomDestination = GetRandomDestination();
                    DebugLogDestination($"Wandering - Using random destination: {randomDestination}");
                    return randomDestination;
                }

            case MovementBehaviorType.Aggressive:
                if (IsChasingPlayer())
                {
                    // Chase closest player
                    Vector2 playerDestination = GetTargetPlayerDestination();
                    DebugLogDestination($"Aggressive - Chasing player, destination: {playerDestination}");
                    return playerDestination;
                }
                else
                {
                    // Only use wall-avoiding logic if near a wall, otherwise use random destination
                    if (enableWallHuggingDetection && IsNearWall(transform.position))
                    {
                        Vector2 wallAvoidanceDestination = GetRandomDestinationAwayFromWalls();
                        DebugLogDestination($"Aggressive - No players in range, using wall-avoiding destination: {wallAvoidanceDestination}");
                        return wallAvoidanceDestination;
                    }
                    else
                    {
                        Vector2 randomDestination = GetRandomDestination();
                        DebugLogDestination($"Aggressive - No players in range, using random destination: {randomDestination}");
                        return randomDestination;
                    }
                }

            case MovementBehaviorType.Passive:
                PlayerMovement closestPlayer = GetClosestPlayer();
                if (closestPlayer != null && Vector2.Distance(transform.position, closestPlayer.transform.position) < playerDetectionRadius)
                {
                    Vector2 fleeDestination = GetSmartFleeingDestination(closestPlayer.transform.position);
                    DebugLogDestination($"Passive - Fleeing from player, destination: {fleeDestination}");
                    return fleeDestination;
                }
                else
                {
                    // Only use wall-avoiding logic if near a wall, otherwise use random destination
                    if (enableWallHuggingDetection && IsNearWall(transform.position))
                    {
                        Vector2 wallAvoidanceDestination = GetRandomDestinationAwayFromWalls();
                        DebugLogDestination($"Passive - No players in range, using wall-avoiding destination: {wallAvoidanceDestination}");
                        return wallAvoidanceDestination;
                    }
                    else
                    {
                        Vector2 randomDestination = GetRandomDestination();
                        DebugLogDestination($"Passive - No players in range, using random destination: {randomDestination}");
                        return randomDestination;
                    }
                }

            case MovementBehaviorType.Patrol:
                // Patrol mood always patrols within its defined area
                // Chase players only when they enter the patrol area (handled in GetPatrolDestination)
                Vector2 patrolDestination = GetPatrolDestination();
                DebugLogDestination($"Patrol - Destination: {patrolDestination}");
                return patrolDestination;

            // Floating, Erratic and DirectMovement have no destination. Callers read zero as "do
            // not request a path".
            default:
                DebugLogDestination($"Unknown behavior {behaviorType} - Returning zero destination");
                return Vector2.zero;
        }
    }

    /// <summary>
    /// Gets a random destination within pathfinding distance
    /// </summary>
    private Vector2 GetRandomDestination()
    {
        Vector2 randomDirection = UnityEngine.Random.insideUnitCircle.normalized;
        // Destinations fall 3 to maxPathfindingDistance units away in a uniform direction, with no
        // clamping to the map, so the point can lie outside the level.
        float distance = UnityEngine.Random.Range(3f, maxPathfindingDistance);
        return (Vector2)transform.position + randomDirection * distance;
    }

    private Vector2 GetRandomDestinationAwayFromWalls()
    {
        Vector2 currentPos = transform.position;

        // Define map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            // Use default map bounds
            mapMin = new Vector2(-16f, -8f); // Left, Bottom
            mapMax = new Vector2(16f, 8f);   // Right, Top
        }

        // Calculate which direction is most open (away from walls)
        Vector2 bestDirection = Vector2.zero;

        // Check distance to each wall and move away from the closest wall
        float distToLeft = currentPos.x - mapMin.x;
        float distToRight = mapMax.x - currentPos.x;
        float distToBottom = currentPos.y - mapMin.y;
        float distToTop = mapMax.y - currentPos.y;

        // Find the closest wall and move away from it
        float minDistToWall = Mathf.Min(distToLeft, distToRight, distToBottom, distToTop);

        // Ties go to the first match in the order left, right, bottom, top. At the exact middle of
        // a side, only one axis is chosen.
        if (minDistToWall == distToLeft)
        {
            // Closest to left wall, move right
            bestDirection = Vector2.right;
        }
        else if (minDistToWall == distToRight)
        {
            // Closest to right wall, move left
            bestDirection = Vector2.left;
        }
        else if (minDistToWall == distToBottom)
        {
            // Closest to bottom wall, move up
            bestDirection = Vector2.up;
        }
        else if (minDistToWall == distToTop)
        {
            // Closest to top wall, move down
            bestDirection = Vector2.down;
        }

        // Near the map center any direction is fine
        Vector2 mapCenter = (mapMin + mapMax) * 0.5f;
        // Within 5 units of the map centre the wall choice is replaced with a random direction,
        // since every wall is far away.
        if (Vector2.Distance(currentPos, mapCenter) < 5f)
        {
            bestDirection = UnityEngine.Random.insideUnitCircle.normalized;
        }

        // Add some randomness to avoid predictable movement
        Vector2 randomOffset = UnityEngine.Random.insideUnitCircle.normalized * 0.7f;
        Vector2 finalDirection = (bestDirection + randomOffset).normalized;

        // Calculate distance for movement
        float distance = UnityEngine.Random.Range(4f, maxPathfindingDistance);

        return currentPos + finalDirection * distance;
    }

    /// <summary>
    /// Gets a smart fleeing destination that prioritizes movement away from walls
    /// </summary>
    private Vector2 GetSmartFleeingDestination(Vector2 playerPosition)
    {
        Vector2 currentPos = transform.position;

        // Get map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f);
            mapMax = new Vector2(16f, 8f);
        }

        // Calculate direction away from player
        Vector2 directionFromPlayer = (currentPos - playerPosition).normalized;

        // Calculate distance for movement
        float movementDistance = UnityEngine.Random.Range(4f, maxPathfindingDistance);

        // Calculate distances to walls
        float distToLeft = currentPos.x - mapMin.x;
        float distToRight = mapMax.x - currentPos.x;
        float distToBottom = currentPos.y - mapMin.y;
        float distToTop = mapMax.y - currentPos.y;

        // Check if close to walls (within threshold)
        float wallProximityThreshold = 3f;
        bool nearLeftWall = distToLeft < wallProximityThreshold;
        bool nearRightWall = distToRight < wallProximityThreshold;
        bool nearBottomWall = distToBottom < wallProximityThreshold;
        bool nearTopWall = distToTop < wallProximityThreshold;

        // If near any walls, override player fleeing to escape walls
        if (nearLeftWall || nearRightWall || nearBottomWall || nearTopWall)
        {
            // Calculate escape direction that moves away from walls
            // Start with pure player fleeing direction
            List<Vector2> possibleDirections = new List<Vector2>();

            // Add pure player fleeing direction
            possibleDirections.Add(directionFromPlayer);

            // Add directions that escape walls while generally fleeing player
            Vector2 perpendicularLeft = new Vector2(-directionFromPlayer.y, directionFromPlayer.x);
            // The two perpendiculars and the two 45° blends give five candidates, so the choice is
            // deterministic for a given position and player.
            Vector2 perpendicularRight = new Vector2(directionFromPlayer.y, -directionFromPlayer.x);

            possibleDirections.Add(perpendicularLeft);
            possibleDirections.Add(perpendicularRight);

            // Add escape directions that balance player fleeing with wall avoidance
            Vector2 escapeLeft = (directionFromPlayer + perpendicularLeft).normalized;
            Vector2 escapeRight = (directionFromPlayer + perpendicularRight).normalized;

            possibleDirections.Add(escapeLeft);
            possibleDirections.Add(escapeRight);

            // Find the best direction that maximizes distance from both player and walls
            Vector2 bestDirection = directionFromPlayer; // Default to player fleeing
            float bestScore = float.MinValue;

            foreach (Vector2 direction in possibleDirections)
            {
                Vector2 testDestination = currentPos + direction * movementDistance;

                // Clamp to map bounds
                testDestination.x = Mathf.Clamp(testDestination.x, mapMin.x + 1f, mapMax.x - 1f);
                testDestination.y = Mathf.Clamp(testDestination.y, mapMin.y + 1f, mapMax.y - 1f);

                // Score based on distance from player and walls
                float distFromPlayer = Vector2.Distance(testDestination, playerPosition);
                float distToNearestWall = Mathf.Min(
                    testDestination.x - mapMin.x,
                    mapMax.x - testDestination.x,
                    testDestination.y - mapMin.y,
                    mapMax.y - testDestination.y
                );

                // Prefer directions that avoid walls, but allow some player fleeing
                float wallPenalty = 0f;
                // Any candidate with a component toward a nearby wall loses 100 points. That far
                // outweighs the distance terms on the default 32 × 16 map.
                if ((direction.x < 0 && nearLeftWall) ||
                    (direction.x > 0 && nearRightWall) ||
                    (direction.y < 0 && nearBottomWall) ||
                    (direction.y > 0 && nearTopWall))
                {
                    wallPenalty = -100f; // Heavy penalty for wall directions
                }

                // Bonus for escaping corners (near two walls)
                float cornerBonus = 0f;
                if ((nearLeftWall || nearRightWall) && (nearBottomWall || nearTopWall))
                {
                    // The corner bonus only applies to diagonal candidates, where both components
                    // exceed 0.3, and only when the entity is near one vertical and one horizontal
                    // wall.
                    if (Mathf.Abs(direction.x) > 0.3f && Mathf.Abs(direction.y) > 0.3f)
                    {
                        cornerBonus = 50f;
                    }
                }

                // Distance from the player counts 2× and wall clearance counts 1.5×. A candidate 8
                // units from the player and 4 from the nearest wall scores 16 + 6 = 22 before
                // penalties.
                float directionScore = distFromPlayer * 2f + distToNearestWall * 1.5f + wallPenalty + cornerBonus;

                if (directionScore > bestScore)
                {
                    bestScore = directionScore;
                    bestDirection = direction;
                }
            }

            Vector2 escapeDestination = currentPos + bestDirection * movementDistance;
            escapeDestination.x = Mathf.Clamp(escapeDestination.x, mapMin.x + 1f, mapMax.x - 1f);
            escapeDestination.y = Mathf.Clamp(escapeDestination.y, mapMin.y + 1f, mapMax.y - 1f);

            DebugLogDestination($"Smart fleeing: Near walls, using best escape direction (score: {bestScore:F2})");
            return escapeDestination;
        }
        else
        {
            // No walls nearby, use direct fleeing
            Vector2 fleeDestination = currentPos + directionFromPlayer * movementDistance;

            // Clamp to map bounds for safety
            fleeDestination.x = Mathf.Clamp(fleeDestination.x, mapMin.x + 1f, mapMax.x - 1f);
            fleeDestination.y = Mathf.Clamp(fleeDestination.y, mapMin.y + 1f, mapMax.y - 1f);

            return fleeDestination;
        }
    }

    /// <summary>
    /// Checks if the enemy is near any wall (within wallHuggingThreshold)
    /// </summary>
    private bool IsNearWall(Vector2 position)
    {
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f); // Left, Bottom
            mapMax = new Vector2(16f, 8f);   // Right, Top
        }

        // Check distance to each wall
        bool nearLeftWall = position.x <= mapMin.x + wallHuggingThreshold;
        bool nearRightWall = position.x >= mapMax.x - wallHuggingThreshold;
        bool nearBottomWall = position.y <= mapMin.y + wallHuggingThreshold;
        bool nearTopWall = position.y >= mapMax.y - wallHuggingThreshold;

        return nearLeftWall || nearRightWall || nearBottomWall || nearTopWall;
    }

    /// <summary>
    /// Checks if mobs are clustering in the same area for too long
    /// </summary>
    private bool IsClusteringInSameArea(Vector2 currentPosition)
    {
        // Add current position to recent positions
        _recentPositions.Add(currentPosition);

        // Keep only recent positions (last 15 seconds)
        if (_recentPositions.Count > 600) // Assuming ~40 frames per second
        {
            _recentPositions.RemoveAt(0);
        }

        // Calculate cluster center (average of recent positions)
        Vector2 clusterCenter = Vector2.zero;
        foreach (Vector2 pos in _recentPositions)
        {
            clusterCenter += pos;
        }
        // The list is never empty here because the current position was added just above, so the
        // division cannot be by zero. The centre averages up to 600 frames, so it lags behind the
        // entity and a slow drifter stays "clustered" for a long time.
        clusterCenter /= _recentPositions.Count;

        // Check if current position is close to cluster center
        float distanceToCluster = Vector2.Distance(currentPosition, clusterCenter);
        // Because the current position is part of the average, an entity that barely moves always
        // sits near the centre. Only a long straight run can push it beyond
        // clusteringDetectionRadius.
        return distanceToCluster < clusteringDetectionRadius;
    }

    /// <summary>
    /// Forces movement away from walls when hugging for too long
    /// </summary>
    private void ForceMovementAwayFromWall()
    {
        Vector2 currentPos = transform.position;

        // Define map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f);
            mapMax = new Vector2(16f, 8f);
        }

        // Find the closest wall and move away from it
        Vector2 awayFromWallDirection = Vector2.zero;

        float distToLeft = currentPos.x - mapMin.x;
        float distToRight = mapMax.x - currentPos.x;
        float distToBottom = currentPos.y - mapMin.y;
        float distToTop = mapMax.y - currentPos.y;

        // Find the closest wall and move away from it
        float minDistToWall = Mathf.Min(distToLeft, distToRight, distToBottom, distToTop);

        if (minDistToWall == distToLeft)
        {
            // Closest to left wall, move right
            awayFromWallDirection = Vector2.right;
        }
        else if (minDistToWall == distToRight)
        {
            // Closest to right wall, move left
            awayFromWallDirection = Vector2.left;
        }
        else if (minDistToWall == distToBottom)
        {
            // Closest to bottom wall, move up
            awayFromWallDirection = Vector2.up;
        }
        else if (minDistToWall == distToTop)
        {
            // Closest to top wall, move down
            awayFromWallDirection = Vector2.down;
        }

        // Add some randomness to the escape direction
        Vector2 randomOffset = UnityEngine.Random.insideUnitCircle.normalized * 0.7f;
        Vector2 escapeDirection = (awayFromWallDirection + randomOffset).normalized;

        // Clear current path and force new movement
        _currentPath.Clear();
        _pathIndex = 0;
        _lastDestination = Vector2.positiveInfinity;
        // The timer is reset but _isWallHugging stays set. If the entity is still near a wall,
        // another escape happens only after a further wallHuggingTimeout.
        _wallHuggingTimer = 0f;

        // Immediately set movement input
        _currentMovementInput = escapeDirection;

        // Force immediate repath away from wall
        Vector2 escapeDestination = currentPos + escapeDirection * UnityEngine.Random.Range(6f, maxPathfindingDistance);
        if (_seeker != null && _seeker.IsDone())
        {
            _seeker.StartPath(currentPos, escapeDestination, OnPathComplete);
            _lastDestination = escapeDestination;
            _repathTimer = 0f;
            _lastRepathTime = Time.time;
        }
    }

    /// <summary>
    /// Forces movement to a completely new area when clustering
    /// </summary>
    private void ForceMovementToNewArea()
    {
        Vector2 currentPos = transform.position;

        // Clear cluster history
        _recentPositions.Clear();
        _areaClusteringTimer = 0f;

        // Get a destination that's far from the current cluster
        Vector2 newDirection = UnityEngine.Random.insideUnitCircle.normalized;
        // Jumps land at 80–100 % of maxPathfindingDistance. With the default of 10, that is 8–10
        // units in a random direction.
        float distance = UnityEngine.Random.Range(maxPathfindingDistance * 0.8f, maxPathfindingDistance);

        Vector2 farDestination = currentPos + newDirection * distance;

        // Clear current path and force new movement
        _currentPath.Clear();
        _pathIndex = 0;
        _lastDestination = Vector2.positiveInfinity;

        // Immediately set movement input
        _currentMovementInput = newDirection;

        // Force immediate repath to new area
        if (_seeker != null && _seeker.IsDone())
        {
            _seeker.StartPath(currentPos, farDestination, OnPathComplete);
            _lastDestination = farDestination;
            _repathTimer = 0f;
            _lastRepathTime = Time.time;
        }
    }

    /// <summary>
    /// Gets destination towards the closest player
    /// </summary>
    private Vector2 GetTargetPlayerDestination()
    {
        PlayerMovement closestPlayer = GetClosestPlayer();
        if (closestPlayer != null && Vector2.Distance(transform.position, closestPlayer.transform.position) <= playerDetectionRadius)
        {
            return closestPlayer.transform.position;
        }

        return GetRandomDestination();
    }

    /// <summary>
    /// Gets patrol destination within patrol bounds
    /// </summary>
    private Vector2 GetPatrolDestination()
    {
        // Check if any player enters the patrol area - always chase if they do, however far from this entity
        if (IsPlayerInPatrolArea())
        {
            return GetClosestPlayer().transform.position;
        }

        // Normal patrol behavior
        Vector2 currentPos = transform.position;
        if (!IsWithinPatrolBounds(currentPos))
        {
            // Outside the box the target is always the exact centre, so a patrol centred on the
            // origin returns zero and no path is requested.
            return patrolCenter; // Return to patrol center
        }

        Vector2 randomPoint = new Vector2(
            UnityEngine.Random.Range(-patrolSize.x / 2f, patrolSize.x / 2f),
            UnityEngine.Random.Range(-patrolSize.y / 2f, patrolSize.y / 2f)
        );
        return patrolCenter + randomPoint;
    }



    /// <summary>
    /// Simplifies a path by removing unnecessary intermediate points
    /// </summary>
    private List<Vector3> SmoothPath(List<Vector3> originalPath)
    {
        if (originalPath.Count <= 2)
        {
            return new List<Vector3>(originalPath);
        }

        List<Vector3> smoothedPath = new List<Vector3>();
        smoothedPath.Add(originalPath[0]); // Always keep the start point

        // Each pass keeps the furthest point that is visible in an unbroken run from the current
        // point. It stops at the first blocked or too-distant look-ahead point, even if a later
        // point would be visible again.
        for (int i = 0; i < originalPath.Count - 1; i++)
        {
            int currentIndex = i;
            int nextIndex = i + 1;

            // Check if we can skip points between current and next
            for (int j = i + 2; j < originalPath.Count; j++)
            {
                Vector3 currentPoint = originalPath[currentIndex];
                Vector3 lookAheadPoint = originalPath[j];

                // Check if there's a clear line of sight between current point and look-ahead point
                if (HasDirectLineOfSight(currentPoint, lookAheadPoint))
                {
                    nextIndex = j; // We can skip to this point
                }
                else
                {
                    break; // Stop checking if line of sight is broken
                }
            }

            smoothedPath.Add(originalPath[nextIndex]);
            // This jumps the outer loop straight to the kept point. For a 6-point path where
            // points 2 and 3 are visible from point 0, the next pass starts at index 3.
            i = nextIndex - 1; // -1 because the loop will increment i
        }

        // Always ensure the end point is included
        if (smoothedPath.Count == 1 && originalPath.Count > 1)
        {
            smoothedPath.Add(originalPath[originalPath.Count - 1]);
        }

        return smoothedPath;
    }

    /// <summary>
    /// Checks if there's a direct line of sight between two points without obstructions
    /// </summary>
    private bool HasDirectLineOfSight(Vector3 from, Vector3 to)
    {
        Vector3 direction = (to - from).normalized;
        float distance = Vector3.Distance(from, to);

        // If the distance is too large, don't smooth (might go through obstacles)
        if (distance > pathSmoothingDistance)
        {
            return false;
        }

        // Cast a ray from the 'from' point to the 'to' point
        RaycastHit2D hit = Physics2D.Raycast((Vector2)from, (Vector2)direction, distance);

        // If there's no hit, there's a clear line of sight
        // If there is a hit, check if it's a trigger (we want to ignore triggers)
        return !hit || hit.collider.isTrigger;
    }

    /// <summary>
    /// Checks if there are obstacles along the current path
    /// </summary>
    private bool HasObstacleAlongCurrentPath()
    {
        if (_currentPath == null || _currentPath.Count <= _pathIndex)
        {
            return false;
        }

        // Check points ahead on the path
        int lookAheadCount = Mathf.Min(_pathIndex + 3, _currentPath.Count - 1);
        for (int i = _pathIndex; i < lookAheadCount; i++)
        {
            Vector3 pathPoint = _currentPath[i];

            // Don't check around our own position
            if (Vector3.Distance(transform.position, pathPoint) < selfAvoidanceRadius)
            {
                continue;
            }

            // Check for obstacles at this point
            Collider2D obstacle = Physics2D.OverlapCircle(pathPoint, obstacleDetectionRadius);
            // OverlapCircle returns only one collider. If that collider is a trigger or the entity
            // itself, a solid collider overlapping the same circle goes unseen.
            if (obstacle != null && !obstacle.isTrigger && obstacle.gameObject != gameObject)
            {
                return true;
            }
        }

        // Also check if our current direction would hit something
        if (_pathIndex < _currentPath.Count)
        {
            Vector3 nextPathPoint = _currentPath[_pathIndex];
            Vector3 directionToNextPoint = (nextPathPoint - transform.position).normalized;
            float distanceToNextPoint = Vector3.Distance(transform.position, nextPathPoint);

            // Cast a ray to check for obstacles directly ahead (but ignore very close distances)
            if (distanceToNextPoint > selfAvoidanceRadius)
            {
                RaycastHit2D hit = Physics2D.Raycast(transform.position, directionToNextPoint, distanceToNextPoint);
                if (hit && !hit.collider.isTrigger)
                {
                    // Check if the hit is not ourselves
                    if (hit.collider.gameObject != gameObject)
                    {
                        return true;
                    }
                    // If it is ourselves, don't consider it an obstacle
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Forces an immediate repath, ignoring normal repath conditions
    /// </summary>
    private void ForceImmediateRepath()
    {
        // Clear current path to force new calculation
        _currentPath.Clear();
        _pathIndex = 0;
        _lastDestination = Vector2.positiveInfinity;

        // Reset timers to force repath
        _repathTimer = 0f;
        // Setting this to zero removes the minPathLifetime guard. Without a new path, ShouldRepath
        // can trigger again on the next frame.
        _pathStartTime = 0f; // Reset path lifetime constraint

        // Get new destination and force repath
        Vector2 nextDestination = GetNextDestination();
        if (nextDestination != Vector2.zero && _seeker != null && _seeker.IsDone())
        {
            _seeker.StartPath(transform.position, (Vector3)nextDestination, OnPathComplete);
            _lastDestination = nextDestination;
            _lastRepathTime = Time.time;
        }
        else
        {
            // Fallback to direct movement
            HandleDirectMovementBehavior();
        }
    }

    /// <summary>
    /// Checks if entity is stuck based on recent positions rather than just immediate movement
    /// </summary>
    private bool IsStuckByRecentPositions()
    {
        // The check reports "not stuck" until the ring holds _maxStuckDetectionPositions samples.
        // It takes 10 frames after start or after a reset before a stuck timer can grow.
        if (_recentPositionsForStuckDetection.Count < _maxStuckDetectionPositions)
        {
            return false; // Not enough data yet
        }

        // Calculate total movement over recent positions
        float totalMovement = 0f;
        for (int i = 1; i < _recentPositionsForStuckDetection.Count; i++)
        {
            totalMovement += Vector2.Distance(_recentPositionsForStuckDetection[i], _recentPositionsForStuckDetection[i - 1]);
        }

        // If total movement over recent positions is very small, consider it stuck
        return totalMovement < _minMovementForNotStuck;
    }

    /// <summary>
    /// Handles quadrant-based exploration behavior for wandering mobs
    /// </summary>
    private void HandleQuadrantExploration(Vector2 currentPosition)
    {
        // Determine current quadrant
        int newQuadrant = GetQuadrantFromPosition(currentPosition);

        // Check if moved to a different quadrant
        if (newQuadrant != _currentQuadrant)
        {
            _currentQuadrant = newQuadrant;
            _quadrantTimer = 0f;
        }
        else
        {
            _quadrantTimer += Time.deltaTime;
        }

        // Track time spent in current quadrant
        _quadrantTimeSpent[_currentQuadrant] += Time.deltaTime;

        // Check if should switch quadrants
        if (Time.time - _lastQuadrantCheckTime >= quadrantCheckInterval)
        {
            _lastQuadrantCheckTime = Time.time;

            // If spent too much time in one quadrant, try to switch
            if (_quadrantTimer >= quadrantTimeLimit)
            {
                TryMoveToDifferentQuadrant();
            }
        }
    }

    /// <summary>
    /// Determines which quadrant a position is in (0=Top-Right, 1=Top-Left, 2=Bottom-Left, 3=Bottom-Right)
    /// </summary>
    private int GetQuadrantFromPosition(Vector2 position)
    {
        // Define map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f);
            mapMax = new Vector2(16f, 8f);
        }

        // Calculate map center
        Vector2 mapCenter = (mapMin + mapMax) * 0.5f;

        // Determine quadrant
        if (position.x >= mapCenter.x && position.y >= mapCenter.y)
        {
            return 0; // Top-Right
        }
        else if (position.x < mapCenter.x && position.y >= mapCenter.y)
        {
            return 1; // Top-Left
        }
        else if (position.x < mapCenter.x && position.y < mapCenter.y)
        {
            return 2; // Bottom-Left
        }
        else
        {
            return 3; // Bottom-Right
        }
    }

    /// <summary>
    /// Attempts to move to a different quadrant
    /// </summary>
    private void TryMoveToDifferentQuadrant()
    {
        // Update accessible quadrants first
        UpdateAccessibleQuadrants();

        // If no other quadrants are accessible, stay where we are
        if (_accessibleQuadrants.Count <= 1)
        {
            return;
        }

        // Find the accessible quadrant that has been explored least
        int targetQuadrant = GetLeastExploredQuadrant();

        // If we found a valid quadrant (different from current)
        if (targetQuadrant != _currentQuadrant)
        {
            // Generate a random position within the target quadrant
            Vector2 targetPosition = GetRandomPositionInQuadrant(targetQuadrant);

            // Force repath to new quadrant
            _currentPath.Clear();
            _pathIndex = 0;
            _lastDestination = Vector2.positiveInfinity;
            _repathTimer = 0f;

            // Immediately request new path
            if (_seeker != null && _seeker.IsDone())
            {
                _seeker.StartPath(transform.position, targetPosition, OnPathComplete);
                _lastDestination = targetPosition;
                _lastRepathTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Updates the list of accessible quadrants by testing a random point in each
    /// </summary>
    private void UpdateAccessibleQuadrants()
    {
        _accessibleQuadrants.Clear();

        // Test each quadrant for accessibility
        for (int q = 0; q < 4; q++)
        {
            // Accessibility is judged from one random point per quadrant. The result can differ on
            // each call even when the level does not change.
            Vector2 testPosition = GetRandomPositionInQuadrant(q);
            bool isAccessible = IsQuadrantAccessible(testPosition);

            if (isAccessible)
            {
                _accessibleQuadrants.Add(q);
            }
        }
    }

    /// <summary>
    /// Checks if a position is accessible (no immediate obstacles)
    /// </summary>
    private bool IsQuadrantAccessible(Vector2 targetPosition)
    {
        // Check if there's a clear path to the target position
        Vector2 directionToTarget = (targetPosition - (Vector2)transform.position).normalized;
        float distanceToTarget = Vector2.Distance(transform.position, targetPosition);

        // This is a straight ray from the entity, not a path query. A quadrant reachable only
        // around an obstacle counts as blocked, and the entity's own collider may be the first
        // hit.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, directionToTarget, distanceToTarget);

        // A quadrant is accessible if there's no immediate obstacle in the way
        // or if the obstacle is a trigger (we want to ignore triggers)
        return !hit || hit.collider.isTrigger;
    }

    /// <summary>
    /// Gets the quadrant that has been explored least
    /// </summary>
    private int GetLeastExploredQuadrant()
    {
        int leastExploredQuadrant = 0;
        float minTime = float.MaxValue;

        // Check each accessible quadrant
        foreach (int quadrant in _accessibleQuadrants)
        {
            if (_quadrantTimeSpent.ContainsKey(quadrant) && _quadrantTimeSpent[quadrant] < minTime)
            {
                minTime = _quadrantTimeSpent[quadrant];
                leastExploredQuadrant = quadrant;
            }
        }

        return leastExploredQuadrant;
    }

    /// <summary>
    /// Gets a random position within the specified quadrant
    /// </summary>
    private Vector2 GetRandomPositionInQuadrant(int quadrant)
    {
        // Define map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f);
            mapMax = new Vector2(16f, 8f);
        }

        Vector2 mapCenter = (mapMin + mapMax) * 0.5f;

        // Define quadrant bounds
        Vector2 quadrantMin, quadrantMax;

        switch (quadrant)
        {
            case 0: // Top-Right
                quadrantMin = mapCenter;
                quadrantMax = mapMax;
                break;
            case 1: // Top-Left
                quadrantMin = new Vector2(mapMin.x, mapCenter.y);
                quadrantMax = new Vector2(mapCenter.x, mapMax.y);
                break;
            case 2: // Bottom-Left
                quadrantMin = mapMin;
                quadrantMax = mapCenter;
                break;
            case 3: // Bottom-Right
                quadrantMin = new Vector2(mapCenter.x, mapMin.y);
                quadrantMax = new Vector2(mapMax.x, mapCenter.y);
                break;
            default:
                // The fallback is only reachable with indices outside 0–3.
                return mapCenter; // Fallback to center
        }

        // Generate random position within quadrant
        return new Vector2(
            UnityEngine.Random.Range(quadrantMin.x, quadrantMax.x),
            UnityEngine.Random.Range(quadrantMin.y, quadrantMax.y)
        );
    }

    /// <summary>
    /// Updates animator parameters based on movement state
    /// </summary>
    private void UpdateAnimatorMovementState()
    {
        if (animator == null)
        {
            return;
        }

        // Check if the specified parameter exists in the animator
        if (!HasAnimatorParameter(isMovingParameterName))
        {
            return;
        }

        // Determine if entity is currently moving
        bool shouldBeMoving = IsEntityMoving();

        // Update animator only if state has changed
        if (shouldBeMoving != _isCurrentlyMoving)
        {
            _isCurrentlyMoving = shouldBeMoving;
            animator.SetBool(isMovingParameterName, shouldBeMoving);

            // Log state changes for debugging
            if (enableDebugLogging)
            {
                Debug.Log($"[AnimatorState - {gameObject.name}] isMoving set to {shouldBeMoving}");
            }
        }
    }

    /// <summary>
    /// Determines if the entity is currently moving based on velocity
    /// </summary>
    private bool IsEntityMoving()
    {
        if (_rigidbody != null)
        {
            // Use actual physics velocity for most accurate movement detection
            return _rigidbody.linearVelocity.magnitude > stoppedSpeedThreshold;
        }
        else
        {
            // Fallback: use movement input
            return _currentMovementInput.magnitude > 0.01f;
        }
    }

    /// <summary>
    /// Checks if the animator has a parameter with the specified name and correct type
    /// </summary>
    private bool HasAnimatorParameter(string parameterName)
    {
        if (animator == null)
        {
            return false;
        }

        // This scans every parameter on each call, which happens every moving frame.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == parameterName && param.type == AnimatorControllerParameterType.Bool)
            {
                return true;
            }
        }

        if (enableDebugLogging)
        {
            Debug.LogWarning($"[AnimatorState - {gameObject.name}] Animator parameter '{parameterName}' not found or is not a bool type.");
        }

        return false;
    }



    // IPausable interface implementation
    public void Pause()
    {
        IsPaused = true;
        // Input is cleared so that nothing carries over after Resume. Velocity is not touched, so
        // a moving body can drift while paused.
        _currentMovementInput = Vector2.zero;
    }

    public void Resume()
    {
        IsPaused = false;
    }

    // Debug visualization
    void OnDrawGizmosSelected()
    {
        if (behaviorType == MovementBehaviorType.Patrol && showPatrolBounds)
        {
            // Draw patrol area
            Gizmos.color = Color.cyan;
            Vector3 center = new Vector3(patrolCenter.x, patrolCenter.y, 0);
            Vector3 size = new Vector3(patrolSize.x, patrolSize.y, 0);
            Gizmos.DrawWireCube(center, size);
        }

        // Draw player detection radius
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, playerDetectionRadius);

        // Draw current movement direction
        if (_currentMovementInput != Vector2.zero)
        {
            Gizmos.color = Color.blue;
            Vector3 moveDir = new Vector3(_currentMovementInput.x, _currentMovementInput.y, 0);
            Gizmos.DrawRay(transform.position, moveDir * 2f);
        }

        // Draw A* path
        if (_usePathfinding && _currentPath != null && _currentPath.Count > 1)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < _currentPath.Count - 1; i++)
            {
                Gizmos.DrawLine(_currentPath[i], _currentPath[i + 1]);
            }

            // Draw path points
            Gizmos.color = Color.green;
            foreach (var point in _currentPath)
            {
                Gizmos.DrawSphere(point, 0.08f);
            }

            // Draw destination
            if (!float.IsInfinity(_lastDestination.x))
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(new Vector3(_lastDestination.x, _lastDestination.y, 0f), 0.2f);
            }

            // Draw obstacle detection radius around current path points
            if (enableDynamicObstacleDetection && _currentPath != null && _currentPath.Count > 0)
            {
                Gizmos.color = Color.yellow;
                // This uses the same window as HasObstacleAlongCurrentPath, so the drawn circles
                // match the points actually checked.
                int lookAheadCount = Mathf.Min(_pathIndex + 3, _currentPath.Count - 1);
                for (int i = _pathIndex; i < lookAheadCount; i++)
                {
                    Gizmos.DrawWireSphere(_currentPath[i], obstacleDetectionRadius);
                }
            }
        }

        // Draw wall hugging detection area
        if (enableWallHuggingDetection && behaviorType == MovementBehaviorType.Wandering)
        {
            Vector2 mapMin, mapMax;
            if (useCustomMapBounds)
            {
                mapMin = mapBoundsMin;
                mapMax = mapBoundsMax;
            }
            else
            {
                mapMin = new Vector2(-16f, -8f);
                mapMax = new Vector2(16f, 8f);
            }

            // Draw wall detection boundaries
            Gizmos.color = Color.yellow;
            Vector3 boundsCenter = new Vector3((mapMin.x + mapMax.x) * 0.5f, (mapMin.y + mapMax.y) * 0.5f, 0);
            Vector3 boundsSize = new Vector3(mapMax.x - mapMin.x - wallHuggingThreshold * 2, mapMax.y - mapMin.y - wallHuggingThreshold * 2, 0);
            Gizmos.DrawWireCube(boundsCenter, boundsSize);

            // Draw clustering detection area
            if (_recentPositions.Count > 0)
            {
                // Calculate current cluster center
                Vector2 clusterCenter = Vector2.zero;
                foreach (Vector2 pos in _recentPositions)
                {
                    clusterCenter += pos;
                }
                clusterCenter /= _recentPositions.Count;

                // Draw clustering detection radius
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireSphere(new Vector3(clusterCenter.x, clusterCenter.y, 0), clusteringDetectionRadius);
            }
        }

        // Draw quadrant exploration
        if (enableQuadrantExploration && behaviorType == MovementBehaviorType.Wandering)
        {
            DrawQuadrantVisualization();
        }
    }

    /// <summary>
    /// Draws the quadrant visualization in the editor
    /// </summary>
    private void DrawQuadrantVisualization()
    {
        // Get map bounds
        Vector2 mapMin, mapMax;
        if (useCustomMapBounds)
        {
            mapMin = mapBoundsMin;
            mapMax = mapBoundsMax;
        }
        else
        {
            mapMin = new Vector2(-16f, -8f);
            mapMax = new Vector2(16f, 8f);
        }

        Vector2 mapCenter = (mapMin + mapMax) * 0.5f;

        // Draw quadrant dividers
        Gizmos.color = Color.white;
        Gizmos.DrawLine(new Vector3(mapCenter.x, mapMin.y, 0), new Vector3(mapCenter.x, mapMax.y, 0)); // Vertical divider
        Gizmos.DrawLine(new Vector3(mapMin.x, mapCenter.y, 0), new Vector3(mapMax.x, mapCenter.y, 0)); // Horizontal divider

        // Draw current quadrant highlight
        Gizmos.color = new Color[] { Color.red, Color.green, Color.blue, Color.yellow }[_currentQuadrant];

        // Define current quadrant bounds
        Vector2 quadrantMin, quadrantMax;

        switch (_currentQuadrant)
        {
            case 0: // Top-Right
                quadrantMin = mapCenter;
                quadrantMax = mapMax;
                break;
            case 1: // Top-Left
                quadrantMin = new Vector2(mapMin.x, mapCenter.y);
                quadrantMax = new Vector2(mapCenter.x, mapMax.y);
                break;
            case 2: // Bottom-Left
                quadrantMin = mapMin;
                quadrantMax = mapCenter;
                break;
            case 3: // Bottom-Right
                quadrantMin = new Vector2(mapCenter.x, mapMin.y);
                quadrantMax = new Vector2(mapMax.x, mapCenter.y);
                break;
            default:
                return;
        }

        // Draw current quadrant
        Vector3 quadrantCenter = new Vector3((quadrantMin.x + quadrantMax.x) * 0.5f, (quadrantMin.y + quadrantMax.y) * 0.5f, 0);
        Vector3 quadrantSize = new Vector3(quadrantMax.x - quadrantMin.x, quadrantMax.y - quadrantMin.y, 0);
        Gizmos.DrawWireCube(quadrantCenter, quadrantSize);

        // Draw accessible quadrants
        Gizmos.color = Color.cyan;
        for (int q = 0; q < 4; q++)
        {
            if (_accessibleQuadrants.Contains(q))
            {
                // Draw a marker at a random point in each accessible quadrant
                Vector2 center = GetRandomPositionInQuadrant(q);
                Gizmos.DrawWireSphere(new Vector3(center.x, center.y, 0), 0.5f);
            }
        }
    }
}
