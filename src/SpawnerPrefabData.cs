using UnityEngine;

/// <summary>
/// Data structure for individual spawner prefabs in the SpawnerRelayPoolSO.
/// </summary>
[System.Serializable]
public class SpawnerPrefabData
{
    [Header("Prefab")]
    [SerializeField] [Tooltip("The spawner prefab to instantiate")]
    private GameObject _spawnerPrefab;

    [Header("Spawn Location")]
    [SerializeField] [Tooltip("If true, use a specific spawn position. If false, spawner will be placed at a random position within the location type's range.")]
    private bool _useSpecificPosition = true;

    [SerializeField] [Tooltip("Where this spawner can be placed")]
    private SpawnLocationType _spawnLocationType;

    [SerializeField] [Tooltip("Specific spawn position (if useSpecificPosition is true)")]
    private Vector2 _specificSpawnPosition = Vector2.zero;

    [SerializeField] [Tooltip("Position range for random spawning (if useSpecificPosition is false)")]
    private Vector2 _minPositionRange;

    [SerializeField] [Tooltip("Position range for random spawning (if useSpecificPosition is false)")]
    private Vector2 _maxPositionRange;

    [Header("Randomizable Parameters")]
    [SerializeField] [Tooltip("Allow randomizing bullet speed")]
    private bool _randomizeSpeed = true;

    /// <summary>
    /// x is the minimum and y the maximum; the same holds for every Vector2 range below.
    /// </summary>
    [SerializeField] [Tooltip("Min/Max speed range for bullets (if randomizeSpeed is true)")]
    private Vector2 _speedRange = new Vector2(4f, 7f);

    [SerializeField] [Tooltip("Allow randomizing spawn rate (fire interval)")]
    private bool _randomizeSpawnRate = true;

    [SerializeField] [Tooltip("Min/Max fire interval in milliseconds (if randomizeSpawnRate is true)")]
    private Vector2 _fireIntervalMsRange = new Vector2(800f, 1500f);

    [SerializeField] [Tooltip("Allow randomizing movement speed of the spawner itself (if it moves)")]
    private bool _randomizeMovementSpeed = false;

    [SerializeField] [Tooltip("Min/Max movement speed (if randomizeMovementSpeed is true)")]
    private Vector2 _movementSpeedRange = new Vector2(3f, 7f);

    [SerializeField] [Tooltip("Allow randomizing bullet type")]
    private bool _randomizeBulletType = true;

    [SerializeField] [Tooltip("Possible bullet types to randomly choose from (if randomizeBulletType is true)")]
    private BulletType[] _possibleBulletTypes = new BulletType[] { BulletType.Standard, BulletType.Piercing };

    // Public properties for accessing data
    public GameObject SpawnerPrefab => _spawnerPrefab;
    public SpawnLocationType SpawnLocationType => _spawnLocationType;
    public Vector2 SpecificSpawnPosition => _specificSpawnPosition;
    public Vector2 MinPositionRange => _minPositionRange;
    public Vector2 MaxPositionRange => _maxPositionRange;
    public Vector2 SpeedRange => _speedRange;
    public Vector2 FireIntervalMsRange => _fireIntervalMsRange;
    public bool RandomizeMovementSpeed => _randomizeMovementSpeed;
    public Vector2 MovementSpeedRange => _movementSpeedRange;
    public BulletType[] PossibleBulletTypes => _possibleBulletTypes;

    /// <summary>
    /// Gets a random spawn position based on the location type and settings.
    /// </summary>
    public Vector2 GetSpawnPosition()
    {
        if (_useSpecificPosition)
        {
            // Returned unchanged; the min/max range is ignored in this mode.
            return _specificSpawnPosition;
        }

        // The location type is not read here; only the flag and the two corners decide the point.
        // Each axis is drawn separately with float Random.Range, which can return either end, so
        // the result lies inside the min/max box including its edges.
        return new Vector2(Random.Range(_minPositionRange.x, _maxPositionRange.x), Random.Range(_minPositionRange.y, _maxPositionRange.y));
    }

    /// <summary>
    /// Gets a random speed from the range if randomization is enabled, otherwise returns -1 (use default).
    /// </summary>
    public float GetRandomizedSpeed()
    {
        if (_randomizeSpeed)
        {
            return Random.Range(_speedRange.x, _speedRange.y);
        }
        // -1 is a sentinel, not a speed; callers must test for it before use.
        return -1f; // Use spawner's default
    }

    /// <summary>
    /// Gets a random fire interval in milliseconds from the range if randomization is enabled, otherwise returns -1 (use default).
    /// </summary>
    public float GetRandomizedFireIntervalMs()
    {
        if (_randomizeSpawnRate)
        {
            // Milliseconds, not seconds. With the default range, 800 to 1500 ms is 0.8 to 1.5 s
            // between shots.
            return Random.Range(_fireIntervalMsRange.x, _fireIntervalMsRange.y);
        }
        return -1f; // Use spawner's default
    }

    /// <summary>
    /// Gets a random movement speed from the range if randomization is enabled.
    /// </summary>
    public float GetRandomizedMovementSpeed()
    {
        if (_randomizeMovementSpeed)
        {
            // Ensure that the movement speed cannot become zero or extremely low
            float randomValue = Random.Range(_movementSpeedRange.x, _movementSpeedRange.y);
            // Values under 1 are raised to 1. A range of 0.2 to 0.8 therefore always yields
            // exactly 1.
            return Mathf.Max(1f, randomValue);
        }
        // Like the other getters, -1 means the spawner keeps its own value.
        return -1f; // Use spawner's default
    }

    /// <summary>
    /// Gets a random bullet type from the possible types if randomization is enabled.
    /// </summary>
    public BulletType GetRandomizedBulletType()
    {
        if (_randomizeBulletType && _possibleBulletTypes != null && _possibleBulletTypes.Length > 0)
        {
            // The int overload excludes the upper bound, so the index runs from 0 to Length - 1.
            int randomIndex = Random.Range(0, _possibleBulletTypes.Length);
            return _possibleBulletTypes[randomIndex];
        }
        // Also returned when randomizing is on but the array is null or empty, so the call never
        // throws on an empty setup.
        return BulletType.Standard; // Default fallback
    }
}
