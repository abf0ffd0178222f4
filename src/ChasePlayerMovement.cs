/*
 * Steers a pathfinding agent toward the nearest player, or cycles through patrol points when no
 * player is found, and decides when to request a new path. Update chooses the target each frame.
 * It calls the base StartPath when the update interval has passed and the target has moved far
 * enough since the last request, or when this object has drifted from where the last path began.
 * PhysicsBasedMovement does the actual following in FixedUpdate.
 */
using UnityEngine;

public class ChasePlayerMovement : PhysicsBasedMovement
{
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private float detectionRadius = -1f; // Set to negative to chase regardless of distance, otherwise set to a positive value to give a detection radius for player detection
    [SerializeField] private Transform[] patrolPoints;

    [SerializeField] private float pathUpdateInterval = 0.5f;
    [SerializeField] private float repathThreshold = 1f;
    [SerializeField] private float positionCheckThreshold = 0.5f;

    private Transform _currentTarget;
    private float _nextPathTime;
    private Vector3 _lastTargetPosition;
    private Vector3 _pathStartPosition;
    private int _currentPatrolIndex;

    private void Update()
    {
        // A detected player always takes priority over patrolling.
        var playerTransform = DetectClosestPlayer();
        if (playerTransform != null)
        {
            _currentTarget = playerTransform;
        }
        else if (patrolPoints.Length > 0)
        {
            _currentTarget = patrolPoints[_currentPatrolIndex];
            // Once the agent is within the base waypoint distance, the patrol index moves on and
            // wraps after the last point; three points cycle 0, 1, 2, 0.
            if (Vector2.Distance(transform.position, _currentTarget.position) < NextWaypointDistance)
            {
                _currentPatrolIndex = (_currentPatrolIndex + 1) % patrolPoints.Length;
            }
        }
        else
        {
            _currentTarget = null;
        }

        if (_currentTarget != null)
        {
            // Both conditions must hold, so a target that stays put never causes a time-based
            // repath.
            bool needsRepath = Time.time >= _nextPathTime &&
                               Vector3.Distance(_currentTarget.position, _lastTargetPosition) > repathThreshold;

            // Drifting from the last path start forces a repath whatever the interval timer says.
            if (Vector3.Distance(transform.position, _pathStartPosition) > positionCheckThreshold)
            {
                needsRepath = true;
            }

            if (needsRepath)
            {
                StartPath(_currentTarget.position);
                _lastTargetPosition = _currentTarget.position;
                _pathStartPosition = transform.position;
                // The target position and path start are recorded even when the seeker was busy
                // and StartPath requested nothing.
                _nextPathTime = Time.time + pathUpdateInterval;
            }
        }
    }

    /// <summary>
    /// Left empty because Update requests new paths, so reaching the end leaves the agent waiting
    /// for the next request.
    /// </summary>
    protected override void OnPathComplete()
    {
    }

    private Transform DetectClosestPlayer()
    {
        // A radius of zero or less switches to a tag search over the whole scene.
        if (detectionRadius <= 0)
        {
            return FindClosestPlayer();
        }
        
        var players = Physics2D.OverlapCircleAll(transform.position, detectionRadius, playerLayer);
        float closestDistance = float.MaxValue;
        Transform closestPlayer = null;

        foreach (var player in players)
        {
            // Only colliders on the player layer that also carry the Player tag are considered.
            if (player.CompareTag("Player"))
            {
                float distance = Vector2.Distance(transform.position, player.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPlayer = player.transform;
                }
            }
        }

        return closestPlayer;
    }

    private Transform FindClosestPlayer()
    {
        var players = GameObject.FindGameObjectsWithTag("Player");
        float closestDistance = float.MaxValue;
        Transform closestPlayer = null;

        foreach (var player in players)
        {
            float distance = Vector2.Distance(transform.position, player.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPlayer = player.transform;
            }
        }

        return closestPlayer;
    }
    
    private void OnDrawGizmosSelected()
    {
        if (detectionRadius > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, detectionRadius);
        }
    }
}
