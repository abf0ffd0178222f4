/*
 * Spawns objects of type T into box-collider regions on a repeating timer. Start launches a
 * coroutine that, every _timeBetweenSpawnsSeconds, calls TrySpawnObject. That method stops at the
 * subclass's count cap, then tries regions from least used upward. Each region makes a weighted
 * random pick from its active list, and the spawner looks for a point clear of colliders and
 * players. A successful pick goes to the subclass's HandleSpawningObject, either at once or after
 * a one-second warning. Each nested SpawnRegion keeps a main list, an optional single-player
 * override and a cached total weight, which filtering and mode switches recompute.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Generic base class for spawning various game objects into defined spawn regions.
/// </summary>
/// <typeparam name="T">The type of objects to spawn.</typeparam>
public abstract class GenericSpawner<T> : MonoBehaviour
{
    [SerializeField]
    private float _timeBetweenSpawnsSeconds = 2f;

    [SerializeField]
    private float _spawnedObjectLifetime = 15f;

    [SerializeField]
    private int _maxSpawnables = 1;

    [SerializeField]
    private bool _useSmokePuffOnSpawn = true;

    [SerializeField]
    private List<SpawnRegion<T>> _spawnRegions;

    [SerializeField]
    private bool _usePreSpawnWarning;

    /// <summary>
    /// Radius for the blocking-collider test; the player-distance test uses twice this, so players
    /// within 2 units block a point.
    /// </summary>
    private static readonly float _isPositionClearCheckRadius = 1f;

    protected List<SpawnRegion<T>> SpawnRegions => _spawnRegions;
    public int MaxSpawnables => _maxSpawnables;

    /// <summary>
    /// Compared against MaxSpawnables before every attempt; at or above the cap that tick does
    /// nothing.
    /// </summary>
    protected abstract int CountAlreadySpawnedObjects();

    /// <summary>
    /// Receives the lifetime from _spawnedObjectLifetime; what it does with it is up to the
    /// subclass.
    /// </summary>
    protected abstract void HandleSpawningObject(T selectedObject, Vector2 spawnPosition, float spawnedObjectLifetime);

    #region Unity Methods

    protected virtual void Start()
    {
        // The coroutine waits one full interval before its first attempt, so the region setup and
        // filtering below still finish before anything spawns.
        StartCoroutine(SpawnObjects());
        InitializeSpawnRegionsHelper();
        FilterSpawnOptions();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        foreach (SpawnRegion<T> region in _spawnRegions)
        {
            // Regions without an assigned collider are skipped rather than drawn.
            if (region.regionCollider)
            {
                Gizmos.DrawWireCube(region.regionCollider.bounds.center, region.regionCollider.bounds.size);
            }
        }
    }

    #endregion Unity Methods

    #region Helper Methods

    protected virtual void FilterSpawnOptions()
    {
        // The base class spawns from the full lists.
    }

    private void InitializeSpawnRegionsHelper()
    {
        // NameToLayer returns -1 for an unknown name; in that case no region is set up, not even
        // ones with valid colliders.
        int ignoreRaycastLayerIndex = LayerMask.NameToLayer("Ignore Raycast");
        if (ignoreRaycastLayerIndex == -1)
        {
            Debug.LogError("Layer 'Ignore Raycast' does not exist.");
            return;
        }

        foreach (SpawnRegion<T> region in _spawnRegions)
        {
            region.InitializeCollider(ignoreRaycastLayerIndex);
        }
    }

    private IEnumerator SpawnObjects()
    {
        while (true)
        {
            // The wait comes before the attempt, so the first spawn happens one interval after
            // Start, and the loop runs until the coroutine is stopped.
            yield return new WaitForSeconds(_timeBetweenSpawnsSeconds);
            TrySpawnObject();
        }
    }

    private void TrySpawnObject()
    {
        if (CountAlreadySpawnedObjects() >= MaxSpawnables)
        {
            return;
        }

        // With no regions configured the tick is silently skipped.
        if (_spawnRegions.Count > 0)
        {
            // Sorting by usage count tries the least used region first; ties keep no guaranteed
            // order because List.Sort is unstable.
            _spawnRegions.Sort((a, b) => a.usageCount.CompareTo(b.usageCount));
            
            // A region with nothing to select or no free point gives way to the next least used.
            foreach (SpawnRegion<T> selectedRegion in _spawnRegions)
            {
                // A region whose active list is empty, or whose roll misses, returns false and the
                // loop moves on to the next region.
                if (selectedRegion.TrySelectObjectFromPool(out T selectedObject))
                {
                    // Selection happens before the point search, so the chosen object is discarded
                    // if no point is found.
                    Vector2? spawnPoint = FindValidSpawnPoint(selectedRegion);
                    if (spawnPoint != null)
                    {
                        // Usage only grows when a point was found.
                        selectedRegion.usageCount++;
                        if (_usePreSpawnWarning)
                        {
                            StartCoroutine(SpawnWithWarning(selectedObject, spawnPoint.Value));
                        }
                        else
                        {
                            if (_useSmokePuffOnSpawn)
                            {
                                BulletDestroyedEffectManager.Instance.PlayRegularEffect(spawnPoint.Value);
                            }

                            HandleSpawningObject(selectedObject, spawnPoint.Value, _spawnedObjectLifetime);
                        }
                        
                        return;
                    }
                    else
                    {
                        // After this log the loop keeps going, so a later region can still spawn
                        // this tick.
                        Debug.Log("Object unable to spawn due to being blocked during every attempt that was made to spawn it...");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the warning effect twice half a second apart and spawns one second after selection.
    /// The final puff only plays when smoke puffs are enabled.
    /// </summary>
    private IEnumerator SpawnWithWarning(T selectedObject, Vector2 spawnPoint)
    {
        BulletDestroyedEffectManager.Instance.PlayRegularEffect(spawnPoint);
        yield return new WaitForSeconds(0.5f);
        BulletDestroyedEffectManager.Instance.PlayRegularEffect(spawnPoint);
        yield return new WaitForSeconds(0.5f);

        if (_useSmokePuffOnSpawn)
        {
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(spawnPoint);
        }
        
        HandleSpawningObject(selectedObject, spawnPoint, _spawnedObjectLifetime);
    }

    private Vector2? FindValidSpawnPoint(SpawnRegion<T> region)
    {
        // Ten random points are tried. A point must pass both checks, and null is returned when
        // every try fails.
        int attempts = 10;
        while (attempts-- > 0)
        {
            Vector2 point = region.regionCollider.RandomPositionInBoxCollider();
            if (IsPositionClear(point) && IsFarEnoughFromPlayers(point))
            {
                return point;
            }
        }

        return null; // No valid point found.
    }

    private bool IsPositionClear(Vector2 position)
    {
        // Any collider on Globals.GenericSpawnerLayerMask within radius 1 blocks the point.
        var collider = Physics2D.OverlapCircle(position, _isPositionClearCheckRadius, Globals.GenericSpawnerLayerMask);
        return collider == null; // Place is clear if no collider is found.
    }

    private bool IsFarEnoughFromPlayers(Vector2 position)
    {
        // Uses the "Player" layer and a radius of 2, keeping spawns away from players more widely
        // than from other colliders.
        var colliders = Physics2D.OverlapCircleAll(position, _isPositionClearCheckRadius * 2f, LayerMask.GetMask("Player"));
        return colliders.Length == 0;
    }

    #endregion Helper Methods

    [System.Serializable]
    public class WeightedSpawnable<T_ws>
    {
        public T_ws item;
        /// <summary>
        /// Weights are summed in list order; an item's chance is its weight divided by the total.
        /// </summary>
        [Min(0f)] public float weight = 1f;
    }
    
    [System.Serializable]
    public class SpawnRegion<T_sr>
    {
        [SerializeField]
        private WeightedSpawnable<T_sr>[] _spawnableObjects;
        
        [SerializeField]
        [Tooltip("Optional override list used when the game is running in single-player mode.")]
        private WeightedSpawnable<T_sr>[] _singlePlayerSpawnableObjects;

        /// <summary>
        /// Not serialized, so every region starts on the main list until TrySetSinglePlayerMode
        /// switches it.
        /// </summary>
        private bool _useSinglePlayerList;
        
        public BoxCollider2D regionCollider;
        
        /// <summary>
        /// Runtime-only count, starting at 0. It only grows when the spawner finds a point, which
        /// drives the least-used ordering.
        /// </summary>
        [System.NonSerialized]
        public int usageCount;

        /// <summary>
        /// -1 marks "not computed yet"; TrySelectObjectFromPool recomputes whenever the cache is
        /// zero or below.
        /// </summary>
        private float _cachedTotalWeight = -1f;

        public bool HasSinglePlayerOverrideConfigured =>
            _singlePlayerSpawnableObjects != null && _singlePlayerSpawnableObjects.Length > 0;

        /// <summary>
        /// True only when the mode is on and the override actually has entries.
        /// </summary>
        public bool IsUsingSinglePlayerOverride => _useSinglePlayerList && HasSinglePlayerOverrideConfigured;

        /// <summary>
        /// Makes the region's collider a trigger on the given layer; GenericSpawner looks the
        /// layer up once for all its regions.
        /// </summary>
        public void InitializeCollider(int ignoreRaycastLayerIndex)
        {
            if (regionCollider != null)
            {
                regionCollider.isTrigger = true;
                regionCollider.gameObject.layer = ignoreRaycastLayerIndex;
            }
            else
            {
                Debug.LogError("no region collider found for Spawn Region: " + this);
            }
        }
        
        public void RecalculateTotalWeight()
        {
            // Sums the non-null weights of whichever list is active; for example, weights 1 and 3
            // give 4.
            _cachedTotalWeight = 0;
            WeightedSpawnable<T_sr>[] activeArray = GetActiveSpawnableArray();

            if (activeArray != null)
            {
                foreach (var spawnObject in activeArray)
                {
                    if (spawnObject != null)
                    {
                        _cachedTotalWeight += spawnObject.weight;
                    }
                }
            }
        }
        
        public void FilterSpawnableObjects(System.Func<T_sr, bool> predicate)
        {
            WeightedSpawnable<T_sr>[] activeArray = GetActiveSpawnableArray();
            if (activeArray == null || activeArray.Length == 0)
            {
                return;
            }

            // Null entries and items rejected by the predicate are dropped. The result overwrites
            // only the active list, so the other list keeps its full contents.
            WeightedSpawnable<T_sr>[] filtered = activeArray
                .Where(obj => obj != null && predicate(obj.item))
                .ToArray();

            if (IsUsingSinglePlayerOverride)
            {
                _singlePlayerSpawnableObjects = filtered;
            }
            else
            {
                _spawnableObjects = filtered;
            }

            RecalculateTotalWeight();
        }
        
        public bool TrySelectObjectFromPool(out T_sr selected)
        {
            selected = default;
            WeightedSpawnable<T_sr>[] activeArray = GetActiveSpawnableArray();

            if (activeArray == null || activeArray.Length == 0) return false;

            // Covers the first call (-1) and a list whose weights sum to zero.
            if (_cachedTotalWeight <= 0f)
            {
                RecalculateTotalWeight();
            }

            // Worked example: weights 1 and 3 give a total of 4. A roll of 2.5 passes the first
            // running sum of 1 and lands within the second sum of 4, so the second item is chosen,
            // about three times in four.
            float randomPoint = Random.Range(0f, _cachedTotalWeight);
            float currentWeight = 0f;

            foreach (var spawnObject in activeArray)
            {
                currentWeight += spawnObject.weight;
                if (randomPoint <= currentWeight)
                {
                    selected = spawnObject.item;
                    return true;
                }
            }

            return false;
        }

        public bool TrySetSinglePlayerMode(bool enableSinglePlayerList)
        {
            // An unchanged mode skips the recompute. Either path reports whether the override is
            // really in effect, not just whether the mode is on.
            if (_useSinglePlayerList == enableSinglePlayerList)
            {
                return enableSinglePlayerList && HasSinglePlayerOverrideConfigured;
            }

            _useSinglePlayerList = enableSinglePlayerList;
            RecalculateTotalWeight();

            return enableSinglePlayerList && HasSinglePlayerOverrideConfigured;
        }

        private WeightedSpawnable<T_sr>[] GetActiveSpawnableArray()
        {
            if (_useSinglePlayerList)
            {
                // Single-player mode without an override yields an empty array, so the region
                // selects nothing instead of falling back to the main list.
                return HasSinglePlayerOverrideConfigured
                    ? _singlePlayerSpawnableObjects
                    : System.Array.Empty<WeightedSpawnable<T_sr>>();
            }

            return _spawnableObjects;
        }
    }
}
