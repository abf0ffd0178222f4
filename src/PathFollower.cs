using UnityEngine;

/// <summary>
/// Steps toward pathPoints[_currentIndex] in world space each frame, but only while a round is
/// running and the object is not defeated.
/// </summary>
public class PathFollower : MonoBehaviour, IPausable
{
    [Header("Path Settings")]
    public Vector2[] pathPoints; // Define the path as an array of points
    public float speed = 5f;    // Speed of movement
    public MovementType movementType = MovementType.PingPong; // Movement logic
    public float pauseAtPoints = 0f; // Time to pause at each point

    private int _currentIndex = 0;  // Tracks the current target point
    private bool _isReversing = false; // For Ping-Pong movement
    private bool _isPausedAtPoint = false;    // For pausing at points
    public bool IsPaused { get; private set; }

    private NonPlayerHealth _nonPlayerHealth;

    private void Start()
    {
        _nonPlayerHealth = GetComponent<NonPlayerHealth>();

        if (pathPoints.Length == 0)
        {
            Debug.LogError("PathFollower requires at least one path point!");
            enabled = false; // Disable the script if no points are defined
            return;
        }
    }

    private void Update()
    {
        if (!LevelManager.Instance.RoundInProgress) return;
        if (_nonPlayerHealth != null && _nonPlayerHealth.IsDefeated) return;
        // The external pause and the point pause are separate flags, so a Resume call does not cut
        // a point pause short.
        if (IsPaused || _isPausedAtPoint || pathPoints.Length == 0 || LevelManager.Instance.MovementIsFrozen) return;

        MoveAlongPath();
    }

    private void MoveAlongPath()
    {
        Vector2 targetPoint = pathPoints[_currentIndex];
        Vector2 currentPosition = transform.position;

        // Calculate direction and distance to the target point
        Vector2 direction = (targetPoint - currentPosition).normalized;
        float distance = Vector2.Distance(currentPosition, targetPoint);

        // Move the object toward the target point
        float step = speed * Time.deltaTime;

        // Snapping once the target is within one frame's step prevents overshoot; at speed 5 and a
        // 0.02s frame the step is 0.1.
        if (distance <= step)
        {
            // Reached the point
            transform.position = targetPoint;

            // Handle point pause and transition to the next point
            OnPointReached();
        }
        else
        {
            // Continue moving toward the target
            transform.Translate(direction * step, Space.World);
        }
    }

    private void OnPointReached()
    {
        // Optional pause
        if (pauseAtPoints > 0f)
        {
            _isPausedAtPoint = true;
            // The index still advances below, so the object heads to the next point once the pause
            // ends.
            Invoke(nameof(ResumePointPause), pauseAtPoints);
        }

        switch (movementType)
        {
            case MovementType.PingPong:
                // Flips direction at either end, so with 3 points the order is 0, 1, 2, 1, 0, 1.
                if (!_isReversing && _currentIndex == pathPoints.Length - 1)
                {
                    // Reverse direction at the end
                    _isReversing = true;
                }
                else if (_isReversing && _currentIndex == 0)
                {
                    // Resume forward direction at the start
                    _isReversing = false;
                }
                // Clamped, so a path of a single point keeps it as the target.
                _currentIndex = Mathf.Clamp(_currentIndex + (_isReversing ? -1 : 1), 0, pathPoints.Length - 1);
                break;

            case MovementType.Loop:
                // Wraps from the last point to the first; with 4 points index 3 goes to 0.
                _currentIndex = (_currentIndex + 1) % pathPoints.Length;
                break;

            case MovementType.Random:
                // Jump to a random point
                int newIndex;
                do
                {
                    newIndex = Random.Range(0, pathPoints.Length);
                } while (newIndex == _currentIndex && pathPoints.Length > 1);
                _currentIndex = newIndex;
                break;
        }
    }

    private void ResumePointPause()
    {
        _isPausedAtPoint = false;
    }

    public enum MovementType
    {
        PingPong,
        Loop,
        Random
    }

    // Draw the path in the Scene view for easier debugging and setup
    private void OnDrawGizmosSelected()
    {
        if (pathPoints != null && pathPoints.Length > 1)
        {
            Gizmos.color = Color.cyan;
            for (int i = 0; i < pathPoints.Length - 1; i++)
            {
                Gizmos.DrawLine(pathPoints[i], pathPoints[i + 1]);
            }
        }

        Gizmos.color = Color.yellow;
        if (pathPoints != null)
        {
            foreach (var point in pathPoints)
            {
                Gizmos.DrawSphere(point, 0.2f);
            }
        }
    }

    public void Pause()
    {
        IsPaused = true;
    }

    public void Resume()
    {
        IsPaused = false;
    }
}
