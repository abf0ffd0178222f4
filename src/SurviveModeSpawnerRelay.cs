/*
 * Injects extra bullet spawner prefabs into Survive levels as a round goes on. Update checks each
 * configured timing against time since the round started, using the single player or multiplayer
 * threshold, and against the global difficulty multiplier; on the first frame both pass, one
 * injection is attempted and the timing is marked done for the round whether or not anything
 * spawned. An injection narrows the pool to the timing's allowed location types, drops locations
 * at their cap, prefers pool entries not yet used this round, then instantiates the prefab
 * (center-stage ones after warning puffs) and overwrites bullet settings by reflection. Round
 * start resets the clock and timings; round end destroys what was spawned and clears counts and
 * used indices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mole.AudioManagement;
using UnityEngine;
using UnityEngine.Serialization;

public class SurviveModeSpawnerRelay : MonoBehaviour
{
  [Header("Spawner Pool")]
  [SerializeField]
  [Tooltip("The pool of spawner prefabs that can be randomly selected and spawned")]
  private SpawnerRelayPoolSO _spawnerPool;
  [Header("Spawner Limits")]
  [SerializeField]
  [Range(1, 10)]
  [Tooltip("Maximum number of offscreen spawners (1 per side = 4 max recommended)")]
  private int _maxOffscreenSpawners = 4;
  [SerializeField]
  [Range(0, 5)]
  [Tooltip("Maximum number of center-stage spawners")]
  private int _maxCenterSpawners = 2;

  [Header("Injection Timings")]
  [SerializeField]
  [Tooltip("Array of timing configurations. Spawners will be injected when BOTH time and difficulty conditions are met.")]
  private SpawnerInjectionTiming[] _injectionTimings;

  /// <summary>
  /// One injection rule read by Update: a time threshold for each player-count mode, a minimum
  /// difficulty and the location types it may draw from.
  /// </summary>
  [System.Serializable]
  private class SpawnerInjectionTiming
  {
    [SerializeField]
    [FormerlySerializedAs("_minTimeSeconds")]
    [Tooltip("Minimum time (in seconds) before this injection can occur in single player. <= 0 means disabled for single player.")]
    private float _minTimeSecondsSinglePlayer = 30f;

    [SerializeField]
    [Tooltip("Minimum time (in seconds) before this injection can occur in multiplayer (2+ players). <= 0 means disabled for multiplayer.")]
    private float _minTimeSecondsMultiplayer = 30f;

    [SerializeField]
    [Range(0.5f, 1.5f)]
    [Tooltip("Minimum difficulty required for this injection to occur")]
    private float _minDifficulty = 0.8f;

    [SerializeField]
    [Tooltip("Which spawn location types are allowed for this injection")]
    private SpawnLocationType[] _allowedLocationTypes = new SpawnLocationType[]
    {
      SpawnLocationType.OffscreenLeft,
      SpawnLocationType.OffscreenRight,
      SpawnLocationType.OffscreenTop,
      SpawnLocationType.OffscreenBottom
    };

    public float MinTimeSecondsSinglePlayer => _minTimeSecondsSinglePlayer;
    public float MinTimeSecondsMultiplayer => _minTimeSecondsMultiplayer;
    public float MinDifficulty => _minDifficulty;
    public SpawnLocationType[] AllowedLocationTypes => _allowedLocationTypes;
    
    /// <summary>
    /// Set once the rule has fired so Update skips it until OnRoundStart clears it.
    /// </summary>
    public bool HasBeenTriggered { get; set; } = false;
  }

  private float _levelStartTime;
  private bool _isActive;
  private List<GameObject> _spawnedSpawners = new();
  /// <summary>
  /// Values are indices into the array _spawnerPool.GetSpawnersForLocationType returns for that
  /// key, recorded when an instance is created.
  /// </summary>
  private Dictionary<SpawnLocationType, HashSet<int>> _usedSpawnerIndices = new(); // Track used indices per location type
  /// <summary>
  /// Incremented as soon as an injection is chosen, before a center-stage spawner actually appears,
  /// and zeroed at round end.
  /// </summary>
  private Dictionary<SpawnLocationType, int> _spawnCountsByLocation = new(); // Track how many of each location type we've spawned

  [Header("Center Spawn Warning Effects")]
  [SerializeField]
  [Range(0.05f, 1f)]
  [Tooltip("Delay between each pre-spawn warning puff for center-stage spawners")]
  private float _centerSpawnWarningInterval = 0.35f;
  [SerializeField]
  [Range(0, 5)]
  [Tooltip("Number of warning puffs before the spawner appears (final puff happens when it spawns)")]
  private int _centerSpawnWarningCount = 2;

  /// <summary>
  /// Every enum value gets an entry up front, so the indexer lookups in CanSpawnAtLocation,
  /// SelectUnusedSpawner and SpawnSpawner never hit a missing key.
  /// </summary>
  private void Awake()
  {
    // Initialize tracking dictionaries for all spawn location types
    foreach (SpawnLocationType locationType in System.Enum.GetValues(typeof(SpawnLocationType)))
    {
      _usedSpawnerIndices[locationType] = new HashSet<int>();
      _spawnCountsByLocation[locationType] = 0;
    }
  }

  private void Start()
  {
    // Only active in Survive mode
    if (LevelManager.Instance.CurrentLevelWinCondition == LevelWinCondition.Survive)
    {
      // _isActive records that the round events were subscribed, so OnDestroy only unsubscribes
      // what was added.
      _isActive = true;
      _levelStartTime = Time.time;
      LevelManager.TriggerRoundStart += OnRoundStart;
      LevelManager.TriggerFullyFadedOutPreNewSceneLoad += OnRoundEnd;
    }
    else
    {
      Debug.Log($"{nameof(SurviveModeSpawnerRelay)} on {gameObject.name} is inactive because this is not a Survive level.");
      // Disabling stops Update; no events were subscribed on this path.
      this.enabled = false;
    }
  }

  private void OnDestroy()
  {
    if (_isActive)
    {
      LevelManager.TriggerRoundStart -= OnRoundStart;
      LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= OnRoundEnd;
    }
  }

  /// <summary>
  /// Several timings can fire in the same frame. Example: with one player, a timing of 30 s single
  /// player and 0.8 difficulty fires on the first frame where elapsed time is at least 30 and the
  /// multiplier at least 0.8; with two players the multiplayer time is used instead.
  /// </summary>
  private void Update()
  {
    if (!_isActive || _spawnerPool == null)
      return;

    // We check inside Update what the player count is, as it may change between waves.
    int playerCount = Mathf.Max(1, PlayerManager.Instance != null ? PlayerManager.Instance.PlayerCount : 1);
    // Counts from level start or from the latest round start.
    float elapsedTime = Time.time - _levelStartTime;
    float currentDifficulty = DifficultyScaler.GameDifficultyMultiplier;

    // Check each timing configuration
    foreach (var timing in _injectionTimings)
    {
      // Skip if this timing has already triggered
      if (timing.HasBeenTriggered)
        continue;

      // Choose timing based on player count
      float requiredTime = playerCount <= 1 ? timing.MinTimeSecondsSinglePlayer : timing.MinTimeSecondsMultiplayer;

      // Skip if required time is <= 0 (disabled)
      if (requiredTime <= 0)
        continue;

      // Check if both conditions are met
      if (elapsedTime >= requiredTime && currentDifficulty >= timing.MinDifficulty)
      {
        TryInjectSpawner(timing, requiredTime);
        // Marked even when TryInjectSpawner spawned nothing, so a rule that finds no eligible or
        // free location is not retried this round.
        timing.HasBeenTriggered = true;
      }
    }
  }

  /// <summary>
  /// Tries to add one spawner for a rule; each failing step logs a warning and returns with nothing
  /// spawned.
  /// </summary>
  private void TryInjectSpawner(SpawnerInjectionTiming timing, float requiredTimeSeconds)
  {
    // Get eligible spawners for the allowed location types
    var eligibleSpawners = _spawnerPool.GetSpawnersForLocationTypes(timing.AllowedLocationTypes);
    
    if (eligibleSpawners.Length == 0)
    {
      Debug.LogWarning($"No eligible spawners found for injection timing (time requirement: {requiredTimeSeconds}s, difficulty: {timing.MinDifficulty})");
      return;
    }

    // Filter to only spawner types whose location type hasn't reached its max
    List<SpawnerPrefabData> availableSpawners = new List<SpawnerPrefabData>();
    foreach (var spawner in eligibleSpawners)
    {
      if (CanSpawnAtLocation(spawner.SpawnLocationType))
      {
        availableSpawners.Add(spawner);
      }
    }

    if (availableSpawners.Count == 0)
    {
      Debug.LogWarning($"All spawn locations at capacity for injection timing (time requirement: {requiredTimeSeconds}s, difficulty: {timing.MinDifficulty})");
      return;
    }

    // Select an unused spawner instance from the available spawner types and location types
    SpawnerPrefabData selectedSpawner = SelectUnusedSpawner(availableSpawners);
    
    if (selectedSpawner == null)
    {
      Debug.LogWarning("No unused spawners available - all have been used");
      return;
    }

    // Spawn the selected spawner
    SpawnSpawner(selectedSpawner);
  }

  /// <summary>
  /// Center stage is capped by _maxCenterSpawners alone; every other location type allows one
  /// spawner per type and also counts toward the shared offscreen cap. Example: with
  /// _maxOffscreenSpawners 2 and one spawner each at OffscreenLeft and OffscreenTop, OffscreenRight
  /// is refused even though its own count is 0.
  /// </summary>
  private bool CanSpawnAtLocation(SpawnLocationType locationType)
  {
    int currentCount = _spawnCountsByLocation[locationType];
    
    if (locationType == SpawnLocationType.CenterStage)
    {
      return currentCount < _maxCenterSpawners;
    }
    else
    {
      // For offscreen locations, limit to 1 per side
      if (currentCount >= 1)
        return false;
      
      // Also check total offscreen limit
      int totalOffscreenCount = 0;
      // Sums every non-center key, including the one being tested.
      foreach (var kvp in _spawnCountsByLocation)
      {
        if (kvp.Key != SpawnLocationType.CenterStage)
        {
          totalOffscreenCount += kvp.Value;
        }
      }
      
      return totalOffscreenCount < _maxOffscreenSpawners;
    }
  }

  /// <summary>
  /// Builds the candidate list by walking each location type's full pool array and keeping entries
  /// whose index is not marked used and which also came through TryInjectSpawner's filters, then
  /// picks one uniformly. When none remain, the used marks for just those location types are
  /// cleared and the pick falls back to any available entry, so a non-empty input always yields a
  /// pick.
  /// </summary>
  private SpawnerPrefabData SelectUnusedSpawner(List<SpawnerPrefabData> availableSpawners)
  {
    if (availableSpawners.Count == 0)
      return null;

    // Group by location type to ensure we pick from the correct category
    var spawnersByLocation = availableSpawners.GroupBy(s => s.SpawnLocationType)
      .ToDictionary(g => g.Key, g => g.ToList());

    // Find all unused spawners across all location types
    List<SpawnerPrefabData> unusedSpawners = new List<SpawnerPrefabData>();
    
    foreach (var kvp in spawnersByLocation)
    {
      SpawnLocationType locationType = kvp.Key;
      List<SpawnerPrefabData> spawnersForLocation = kvp.Value;
      SpawnerPrefabData[] allSpawnersForLocation = _spawnerPool.GetSpawnersForLocationType(locationType);
      
      // Check each spawner at this location type
      for (int i = 0; i < allSpawnersForLocation.Length; i++)
      {
        // Contains checks the full-pool entry against the filtered list for this location, so pool
        // entries outside the rule's eligible set are never chosen.
        if (!_usedSpawnerIndices[locationType].Contains(i) && spawnersForLocation.Contains(allSpawnersForLocation[i]))
        {
          unusedSpawners.Add(allSpawnersForLocation[i]);
        }
      }
    }

    // If we found unused spawners, pick a random one
    if (unusedSpawners.Count > 0)
    {
      // Unity's integer Random.Range excludes the upper bound, so this indexes 0 to Count - 1.
      int randomIndex = Random.Range(0, unusedSpawners.Count);
      return unusedSpawners[randomIndex];
    }

    // If all spawners have been used, reset tracking and start over
    foreach (var locationType in spawnersByLocation.Keys)
    {
      _usedSpawnerIndices[locationType].Clear();
    }
    
    // Now pick any random available spawner
    int finalRandomIndex = Random.Range(0, availableSpawners.Count);
    return availableSpawners[finalRandomIndex];
  }

  private void SpawnSpawner(SpawnerPrefabData spawnerData)
  {
    // A null prefab returns before counting, so it never uses up a location slot.
    if (spawnerData.SpawnerPrefab == null)
    {
      Debug.LogError("SpawnerPrefabData has null prefab!");
      return;
    }

    Vector2 spawnPosition = spawnerData.GetSpawnPosition();
    // Counted at once, so during a centre spawner's warning puffs CanSpawnAtLocation already sees
    // its slot as taken.
    _spawnCountsByLocation[spawnerData.SpawnLocationType]++;
    if (spawnerData.SpawnLocationType == SpawnLocationType.CenterStage)
    {
      // Used indices are updated only when the coroutine instantiates.
      StartCoroutine(SpawnCenterStageSpawnerWithWarning(spawnerData, spawnPosition));
      return;
    }

    GameObject spawnedSpawner = InstantiateAndConfigureSpawner(spawnerData, spawnPosition);
    if (spawnedSpawner == null)
      return;
    Debug.Log($"{nameof(SurviveModeSpawnerRelay)} spawned {spawnerData.SpawnerPrefab.name} at {spawnPosition} (location: {spawnerData.SpawnLocationType})");
  }

  /// <summary>
  /// Example with 2 warnings and a 0.35 s interval: puffs at 0 s and 0.35 s, then the spawner and a
  /// final puff at 0.70 s. The interval is clamped to at least 0.01 s and a negative count behaves
  /// as zero, giving an immediate spawn with one puff.
  /// </summary>
  private IEnumerator SpawnCenterStageSpawnerWithWarning(SpawnerPrefabData spawnerData, Vector2 spawnPosition)
  {
    Vector3 effectPosition = spawnPosition;

    int warningCount = Mathf.Max(0, _centerSpawnWarningCount);
    for (int i = 0; i < warningCount; i++)
    {
      TriggerSpawnWarningEffect(effectPosition);
      yield return new WaitForSeconds(Mathf.Max(0.01f, _centerSpawnWarningInterval));
    }

    GameObject spawnedSpawner = InstantiateAndConfigureSpawner(spawnerData, spawnPosition);
    if (spawnedSpawner == null)
      yield break;

    TriggerSpawnWarningEffect(spawnedSpawner.transform.position);
    Debug.Log($"{nameof(SurviveModeSpawnerRelay)} spawned {spawnerData.SpawnerPrefab.name} at {spawnPosition} (location: {spawnerData.SpawnLocationType})");
  }

  /// <summary>
  /// Shared by both spawn paths: instantiates unrotated, applies randomized settings, records the
  /// object for round-end cleanup and marks its pool index used. Array.IndexOf returns -1 when the
  /// entry is not in the location's array, and then no index is marked.
  /// </summary>
  private GameObject InstantiateAndConfigureSpawner(SpawnerPrefabData spawnerData, Vector2 spawnPosition)
  {
    if (spawnerData.SpawnerPrefab == null)
    {
      Debug.LogError("SpawnerPrefabData has null prefab!");
      return null;
    }

    GameObject spawnedSpawner = Instantiate(spawnerData.SpawnerPrefab, spawnPosition, Quaternion.identity);
    
    // Apply randomized parameters to the spawner
    ApplyRandomizedParameters(spawnedSpawner, spawnerData);
    
    // Track the spawned spawner
    _spawnedSpawners.Add(spawnedSpawner);
    
    // Mark this instance of the spawner type as used
    int spawnerIndex = System.Array.IndexOf(_spawnerPool.GetSpawnersForLocationType(spawnerData.SpawnLocationType), spawnerData);
    if (spawnerIndex >= 0)
    {
      _usedSpawnerIndices[spawnerData.SpawnLocationType].Add(spawnerIndex);
    }

    return spawnedSpawner;
  }

  private void TriggerSpawnWarningEffect(Vector3 position)
  {
    // The puff visual is skipped when no BulletDestroyedEffectManager instance exists, but the
    // sound still plays.
    if (BulletDestroyedEffectManager.Instance != null)
    {
      BulletDestroyedEffectManager.Instance.PlayRegularEffect(position);
    }

    SoundManager.PlaySound(SoundType.SmokePuff, 1f);
  }

  /// <summary>
  /// Checks the four spawner components in this fixed order and configures only the first one
  /// found; an object with none keeps its prefab settings.
  /// </summary>
  private void ApplyRandomizedParameters(GameObject spawnerInstance, SpawnerPrefabData data)
  {
    // Try to get the different spawner component types
    var burstSpawner = spawnerInstance.GetComponent<BurstDirectionSpawner>();
    if (burstSpawner != null)
    {
      ApplyParametersToSpawner(burstSpawner, data);
      return;
    }

    var circularSpawner = spawnerInstance.GetComponent<CircularSpawner>();
    if (circularSpawner != null)
    {
      ApplyParametersToSpawner(circularSpawner, data);
      return;
    }

    var spreadSpawner = spawnerInstance.GetComponent<SpreadSpawner>();
    if (spreadSpawner != null)
    {
      ApplyParametersToSpawner(spreadSpawner, data);
      return;
    }

    var targettingSpawner = spawnerInstance.GetComponent<TargettingSpawner>();
    if (targettingSpawner != null)
    {
      ApplyParametersToSpawner(targettingSpawner, data);
      return;
    }
  }

  /// <summary>
  /// Walks up the type hierarchy to the first type whose name contains BulletSpawner, because
  /// Type.GetField with NonPublic finds private fields only on the type that declares them, not
  /// through subclasses. A field name that is not found yields null and is skipped by the
  /// null-conditional call.
  /// </summary>
  private void ApplyParametersToSpawner(object spawner, SpawnerPrefabData data)
  {
    // Use reflection to set private fields since they're not all accessible
    var spawnerType = spawner.GetType();
    
    // Find the BulletSpawner base class
    var baseType = spawnerType;
    while (baseType != null && !baseType.Name.Contains("BulletSpawner"))
    {
      baseType = baseType.BaseType;
    }

    if (baseType == null) return;

    // Apply speed if randomized
    float randomizedSpeed = data.GetRandomizedSpeed();
    // A result of zero or less leaves the prefab's field unchanged.
    if (randomizedSpeed > 0)
    {
      var speedField = baseType.GetField("_bulletSpeed", BindingFlags.NonPublic | BindingFlags.Instance);
      speedField?.SetValue(spawner, randomizedSpeed);
    }

    // Apply fire interval if randomized
    float randomizedFireInterval = data.GetRandomizedFireIntervalMs();
    if (randomizedFireInterval > 0)
    {
      var fireIntervalField = baseType.GetField("_fireIntervalMs", BindingFlags.NonPublic | BindingFlags.Instance);
      fireIntervalField?.SetValue(spawner, randomizedFireInterval);
    }

    // Apply bullet type
    BulletType randomizedBulletType = data.GetRandomizedBulletType();
    // Unlike speed and interval, the bullet type is written unconditionally.
    var bulletTypeField = baseType.GetField("_bulletType", BindingFlags.NonPublic | BindingFlags.Instance);
    bulletTypeField?.SetValue(spawner, randomizedBulletType);

    // Apply movement speed if randomized
    if (data.RandomizeMovementSpeed)
    {
      // Find the GameObject's component (spawner is a Component)
      var monoBehaviour = spawner as MonoBehaviour;
      if (monoBehaviour != null)
      {
        // The PathFollower must sit on the same GameObject as the spawner component; a negative
        // speed is ignored, but zero is applied.
        var pathFollower = monoBehaviour.GetComponent<PathFollower>();
        if (pathFollower != null)
        {
          float randomizedMovementSpeed = data.GetRandomizedMovementSpeed();
          if (randomizedMovementSpeed >= 0)
          {
            pathFollower.speed = randomizedMovementSpeed;
          }
        }
      }
    }
  }

  private void OnRoundStart()
  {
    // Spawn counts and used indices are not touched here; OnRoundEnd clears them.
    _levelStartTime = Time.time;
    // Reset injection timing flags
    foreach (var timing in _injectionTimings)
    {
      timing.HasBeenTriggered = false;
    }
  }

  private void OnRoundEnd()
  {
    // Clean up all spawned spawners
    foreach (GameObject spawner in _spawnedSpawners)
    {
      // Destroyed Unity objects compare equal to null, so spawners already removed elsewhere are
      // skipped.
      if (spawner != null)
      {
        Destroy(spawner);
      }
    }
    _spawnedSpawners.Clear();
    
    ResetDictionary(_spawnCountsByLocation);
    ResetSetDictionary(_usedSpawnerIndices);
  }

  private static void ResetDictionary(Dictionary<SpawnLocationType, int> dictionary)
  {
    // Copies the keys first so the loop writes values without enumerating the dictionary it
    // modifies.
    var keys = dictionary.Keys.ToList();
    foreach (var key in keys)
    {
      dictionary[key] = 0;
    }
  }

  private static void ResetSetDictionary(Dictionary<SpawnLocationType, HashSet<int>> dictionary)
  {
    var keys = dictionary.Keys.ToList();
    foreach (var key in keys)
    {
      dictionary[key].Clear();
    }
  }
}
