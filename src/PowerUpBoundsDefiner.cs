using UnityEngine;

/// <summary>
/// Defines boundary limits for power-up movement and handles bounds detection/reflection
/// </summary>
[DefaultExecutionOrder(-100)]
public class PowerUpBoundsDefiner : MonoBehaviour
{
    [Header("Bounds Configuration")]
    [SerializeField] private Vector2 boundsMin = DEFAULT_BOUNDS_MIN;
    [SerializeField] private Vector2 boundsMax = DEFAULT_BOUNDS_MAX;
    [SerializeField] private bool showBoundsInEditor = true;

    [Header("Debug")]
    [SerializeField] private Color boundsColor = Color.yellow;
    [SerializeField] private Color defaultBoundsColor = Color.green;

    /// <summary>
    /// Set in Awake by the first instance and null again once that instance is destroyed.
    /// </summary>
    public static PowerUpBoundsDefiner Instance { get; private set; }

    public Vector2 BoundsMin => boundsMin;
    public Vector2 BoundsMax => boundsMax;

    // Default bounds values
    private static readonly Vector2 DEFAULT_BOUNDS_MIN = new Vector2(-16f, -8f);
    private static readonly Vector2 DEFAULT_BOUNDS_MAX = new Vector2(16f, 8f);

    public enum BoundsEdge
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple PowerUpBoundsDefiner instances found. Destroying duplicate on " + gameObject.name);
            // This destroys the whole GameObject with all its components, not just this script.
            // Its OnDestroy leaves Instance alone because Instance is not this.
            Destroy(gameObject);
            return;
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static, so a destroyed duplicate cannot null out
        // the live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Check if a position is outside the bounds and determine which edge(s) it's exceeding
    /// </summary>
    /// <param name="position">World position to check</param>
    /// <param name="edge">The edge that was crossed (output parameter)</param>
    /// <returns>True if position is outside bounds</returns>
    public bool IsOutOfBounds(Vector2 position, out BoundsEdge edge)
    {
        edge = BoundsEdge.None;
        bool isOutOfBounds = false;

        // Check individual axis boundaries
        bool exceedsLeft = position.x < boundsMin.x;
        // Comparisons are strict, so a point exactly on an edge counts as inside, which matches
        // the inclusive test in IsWithinBounds.
        bool exceedsRight = position.x > boundsMax.x;
        bool exceedsBottom = position.y < boundsMin.y;
        bool exceedsTop = position.y > boundsMax.y;

        // Corner cases are tested before single sides so that a point past both axes reports a
        // corner, e.g. (-17, 9) with the default bounds gives TopLeft, not Left.
        if (exceedsLeft || exceedsRight || exceedsBottom || exceedsTop)
        {
            isOutOfBounds = true;

            // Determine which edge(s) were crossed
            if (exceedsLeft && exceedsBottom)
                edge = BoundsEdge.BottomLeft;
            else if (exceedsLeft && exceedsTop)
                edge = BoundsEdge.TopLeft;
            else if (exceedsRight && exceedsBottom)
                edge = BoundsEdge.BottomRight;
            else if (exceedsRight && exceedsTop)
                edge = BoundsEdge.TopRight;
            else if (exceedsLeft)
                edge = BoundsEdge.Left;
            else if (exceedsRight)
                edge = BoundsEdge.Right;
            else if (exceedsBottom)
                edge = BoundsEdge.Bottom;
            else if (exceedsTop)
                edge = BoundsEdge.Top;
        }

        return isOutOfBounds;
    }

    /// <summary>
    /// Calculate new direction after boundary reflection
    /// </summary>
    /// <param name="currentDirection">Current movement direction</param>
    /// <param name="edge">Edge that was crossed</param>
    /// <returns>Reflected direction</returns>
    public Vector2 CalculateReflection(Vector2 currentDirection, BoundsEdge edge)
    {
        // The result is always normalized, so callers must reapply speed. A zero input stays zero,
        // and None only normalizes.
        Vector2 reflectedDirection = currentDirection;

        switch (edge)
        {
            case BoundsEdge.Left:
            case BoundsEdge.Right:
                reflectedDirection.x = -reflectedDirection.x;
                break;

            case BoundsEdge.Top:
            case BoundsEdge.Bottom:
                reflectedDirection.y = -reflectedDirection.y;
                break;

            // Both axes flip on a corner, e.g. (1, -1) at BottomRight becomes (-1, 1).
            case BoundsEdge.TopLeft:
            case BoundsEdge.TopRight:
            case BoundsEdge.BottomLeft:
            case BoundsEdge.BottomRight:
                // For corners, reverse both components for a true bounce
                reflectedDirection.x = -reflectedDirection.x;
                reflectedDirection.y = -reflectedDirection.y;
                break;

            case BoundsEdge.None:
                // No reflection needed
                break;
        }

        // Normalize to ensure consistent speed
        return reflectedDirection.normalized;
    }

    /// <summary>
    /// Get the closest point within bounds to a given position
    /// </summary>
    /// <param name="position">Position to clamp</param>
    /// <returns>Clamped position within bounds</returns>
    public Vector2 ClampToBounds(Vector2 position)
    {
        // The result always passes IsWithinBounds, provided min does not exceed max on each axis.
        return new Vector2(
            Mathf.Clamp(position.x, boundsMin.x, boundsMax.x),
            Mathf.Clamp(position.y, boundsMin.y, boundsMax.y)
        );
    }

    /// <summary>
    /// Get a random position within the playable bounds
    /// </summary>
    /// <returns>Random position within bounds</returns>
    public Vector2 GetRandomPositionInBounds()
    {
        // The float overload of Random.Range can return either end, so a spawn may land exactly on
        // an edge. That still counts as within bounds.
        return new Vector2(
            Random.Range(boundsMin.x, boundsMax.x),
            Random.Range(boundsMin.y, boundsMax.y)
        );
    }

    /// <summary>
    /// Check if a position is within bounds
    /// </summary>
    public bool IsWithinBounds(Vector2 position)
    {
        return position.x >= boundsMin.x && position.x <= boundsMax.x &&
               position.y >= boundsMin.y && position.y <= boundsMax.y;
    }

    /// <summary>
    /// Reset bounds to default values
    /// </summary>
    [ContextMenu("Reset to Default Bounds")]
    public void ResetToDefaultBounds()
    {
        // Exact copies of the defaults let OnDrawGizmos detect default mode by equality and draw
        // in defaultBoundsColor.
        boundsMin = DEFAULT_BOUNDS_MIN;
        boundsMax = DEFAULT_BOUNDS_MAX;
    }

    /// <summary>
    /// Set new bounds
    /// </summary>
    public void SetBounds(Vector2 center, Vector2 size)
    {
        // For example, center (0, 0) and size (32, 16) reproduce the defaults (-16, -8) to (16,
        // 8). OnValidate does not run on this call.
        boundsMin = center - size * 0.5f;
        boundsMax = center + size * 0.5f;
    }

    // Editor visualization
    private void OnDrawGizmos()
    {
        if (!showBoundsInEditor) return;

        // Check if we're in default bounds mode
        bool isDefaultBounds = (boundsMin == DEFAULT_BOUNDS_MIN && boundsMax == DEFAULT_BOUNDS_MAX);

        // Draw bounds rectangle
        Gizmos.color = isDefaultBounds ? defaultBoundsColor : boundsColor;

        // The rectangle is drawn on the z = 0 plane with zero depth.
        Vector3 center = new Vector3(
            (boundsMin.x + boundsMax.x) * 0.5f,
            (boundsMin.y + boundsMax.y) * 0.5f,
            0f
        );

        Vector3 size = new Vector3(
            boundsMax.x - boundsMin.x,
            boundsMax.y - boundsMin.y,
            0f
        );

        // Draw wireframe rectangle
        Gizmos.DrawWireCube(center, size);

        // Draw corner markers
        Gizmos.color = isDefaultBounds ? defaultBoundsColor : boundsColor;
        float cornerSize = 0.2f;

        Gizmos.DrawSphere(new Vector3(boundsMin.x, boundsMin.y, 0), cornerSize);
        Gizmos.DrawSphere(new Vector3(boundsMax.x, boundsMin.y, 0), cornerSize);
        Gizmos.DrawSphere(new Vector3(boundsMin.x, boundsMax.y, 0), cornerSize);
        Gizmos.DrawSphere(new Vector3(boundsMax.x, boundsMax.y, 0), cornerSize);
    }

    private void OnDrawGizmosSelected()
    {
        // Draw additional center point when selected
        OnDrawGizmos();

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(new Vector3(
            (boundsMin.x + boundsMax.x) * 0.5f,
            (boundsMin.y + boundsMax.y) * 0.5f,
            0
        ), 0.1f);
    }

    // Validate bounds in editor
    private void OnValidate()
    {
        // Ensure min is less than max
        if (boundsMin.x >= boundsMax.x)
            boundsMin.x = boundsMax.x - 1f;

        // Min is moved down while max stays put, e.g. min.y 8 and max.y 8 give min.y 7.
        if (boundsMin.y >= boundsMax.y)
            boundsMin.y = boundsMax.y - 1f;

        // Ensure reasonable bounds size
        float minSize = 1f;
        // This only fires for widths between 0 and 1, since the min fix above already leaves a gap
        // of exactly 1. For example, min.x 0 and max.x 0.5 give max.x 1.
        if (boundsMax.x - boundsMin.x < minSize)
            boundsMax.x = boundsMin.x + minSize;

        if (boundsMax.y - boundsMin.y < minSize)
            boundsMax.y = boundsMin.y + minSize;
    }
}
