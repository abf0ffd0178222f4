using Mole.AudioManagement;
using UnityEngine;

/// <summary>
/// Places terrain tiles in rings around this object on a random timer, tracks which cells it set,
/// and can clear them after a lifetime or when destroyed.
/// </summary>
public class TerrainPlacementComponent : MonoBehaviour
{
    [Header("Tile Selection")]
    [SerializeField] private TerrainTile[] availableTiles;

    [Header("Timing Configuration")]
    [SerializeField] private float placementIntervalMin = 2f;
    [SerializeField] private float placementIntervalMax = 5f;
    /// <summary>
    /// When false, tiles cycle through availableTiles in order, wrapping back to the first.
    /// </summary>
    [SerializeField] private bool useRandomSelection = true;
    
    [Header("Placement Quantity")]
    [SerializeField] private int minTilesToPlace = 1;
    /// <summary>
    /// Inclusive upper bound; each cycle picks a count in [min, max], and min must be at least 1 or
    /// setup stops.
    /// </summary>
    [SerializeField] private int maxTilesToPlace = 4;

    [Header("Effects")]
    [SerializeField] private ParticleSystem placementParticleEffect;
    [SerializeField] private SoundType placementSound = SoundType.TilePlacement;

    [Header("Advanced (Optional)")]
    [SerializeField] private bool enableTimedRemoval = false;
    [SerializeField] private float tileLifetimeMinSeconds = 8f;
    [SerializeField] private float tileLifetimeMaxSeconds = 12f;
    [SerializeField] private bool removeTilesOnDeath = true;
    
    // Component references
    private NonPlayerObject _nonPlayerObject;
    /// <summary>
    /// Taken once at startup; a tilemap swapped in later is not picked up.
    /// </summary>
    private UnityEngine.Tilemaps.Tilemap _activeTilemap;
    
    // Placement logic
    private System.Collections.Generic.Dictionary<Vector3Int, TerrainTile> _placedTiles = new System.Collections.Generic.Dictionary<Vector3Int, TerrainTile>();
    /// <summary>
    /// Held so a restart can stop the running loop first and never leave two loops placing at once.
    /// </summary>
    private Coroutine _placementCoroutine;
    /// <summary>
    /// Only advanced in sequential mode; it stays in range because availableTiles is shrunk before
    /// the loop starts.
    /// </summary>
    private int _currentTileIndex = 0;
    
    // Visual effects
    private ParticleSystem _instantiatedParticleEffect;
    /// <summary>
    /// Nothing reads or writes this list.
    /// </summary>
    private System.Collections.Generic.List<Vector3Int> _tilesToRemove = new System.Collections.Generic.List<Vector3Int>();

    private void Start()
    {
        // Any failed validation returns before the loop starts, so a misconfigured component stays
        // idle and logs one error.
        InitializeComponent();
    }

    /// <summary>
    /// Initializes the terrain placement component.
    /// </summary>
    private void InitializeComponent()
    {
        _nonPlayerObject = GetComponent<NonPlayerObject>();
        
        // Get active tilemap from LevelManager
        _activeTilemap = LevelManager.Instance?.ActiveTilemap;
        if (_activeTilemap == null)
        {
            Debug.LogError($"TerrainPlacementComponent on {gameObject.name}: No active tilemap found!");
            return;
        }
        
        // Validate setup
        if (availableTiles == null || availableTiles.Length == 0)
        {
            Debug.LogError($"TerrainPlacementComponent on {gameObject.name}: No available tiles configured!");
            return;
        }
        
        // Validate quantity range
        if (minTilesToPlace < 1 || maxTilesToPlace < minTilesToPlace)
        {
            Debug.LogError($"TerrainPlacementComponent on {gameObject.name}: Invalid placement quantity range! Min: {minTilesToPlace}, Max: {maxTilesToPlace}");
            return;
        }
        
        // Validate available tiles array for null entries
        var validTiles = new System.Collections.Generic.List<TerrainTile>();
        foreach (var tile in availableTiles)
        {
            if (tile != null)
            {
                validTiles.Add(tile);
            }
        }
        
        if (validTiles.Count == 0)
        {
            Debug.LogError($"TerrainPlacementComponent on {gameObject.name}: No valid tiles found!");
            return;
        }
        
        // Update array to only contain valid tiles
        availableTiles = validTiles.ToArray();
        
        // Set up visual effects
        if (placementParticleEffect != null)
        {
            _instantiatedParticleEffect = Instantiate(placementParticleEffect);
            _instantiatedParticleEffect.gameObject.SetActive(true);
            
            // Set particle system to world space simulation for precise positioning
            var particleMain = _instantiatedParticleEffect.main;
            particleMain.simulationSpace = ParticleSystemSimulationSpace.World;
        }
        
        // Start placement coroutine
        StartPlacementCoroutine();
    }

    private void OnEnable()
    {
        // Deactivation stopped the removal timers with every other coroutine here; the tiles
        // still placed get theirs again.
        if (enableTimedRemoval)
        {
            foreach (var kvp in _placedTiles)
            {
                StartCoroutine(TimedTileRemoval(kvp.Key, kvp.Value));
            }
        }
    }

    private void OnDisable()
    {
        // Deactivation stops the placement loop; cleared so ResumePlacement can start it again.
        _placementCoroutine = null;
    }

    /// <summary>
    /// Starts the tile placement coroutine.
    /// </summary>
    private void StartPlacementCoroutine()
    {
        // Stopping first keeps repeated starts from running parallel loops.
        if (_placementCoroutine != null)
        {
            StopCoroutine(_placementCoroutine);
        }
        
        _placementCoroutine = StartCoroutine(PlacementLoop());
    }

    /// <summary>
    /// Stops the tile placement coroutine.
    /// </summary>
    private void StopPlacementCoroutine()
    {
        if (_placementCoroutine != null)
        {
            StopCoroutine(_placementCoroutine);
            // Cleared so ResumePlacement can tell the loop is stopped.
            _placementCoroutine = null;
        }
    }

    /// <summary>
    /// Coroutine that handles periodic tile placement.
    /// </summary>
    private System.Collections.IEnumerator PlacementLoop()
    {
        // The wait runs before each check, so the first placement comes one interval after start,
        // not at once.
        while (true)
        {
            // Wait for random interval
            float waitTime = Random.Range(placementIntervalMin, placementIntervalMax);
            yield return new WaitForSeconds(waitTime);
            
            // Check if we should operate
            if (!CanOperate())
            {
                // A blocked cycle is skipped, not retried early; the next attempt waits a full new
                // interval.
                continue;
            }
            
            // Attempt to place tile
            AttemptTilePlacement();
        }
    }

    /// <summary>
    /// Checks if the component should be able to place tiles.
    /// </summary>
    private bool CanOperate()
    {
        // Don't place if GameObject is inactive
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        
        // Don't place if movement is frozen (during pause, etc.)
        if (LevelManager.Instance != null && LevelManager.Instance.MovementIsFrozen)
        {
            return false;
        }
        
        // Don't place if NonPlayerObject is toggled off
        if (_nonPlayerObject != null && !_nonPlayerObject.IsToggledOn())
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Attempts to place multiple tiles using adjacency-based selection.
    /// </summary>
    private void AttemptTilePlacement()
    {
        if (_activeTilemap == null)
        {
            return;
        }
        
        // Determine how many tiles to place this cycle
        int tilesToPlace = Random.Range(minTilesToPlace, maxTilesToPlace + 1);
        
        // Get the closest available tile positions using adjacency logic
        var availablePositions = GetClosestAvailableTilePositions(tilesToPlace);
        
        if (availablePositions.Count == 0)
        {
            // Happens when every searched cell holds a tile that may not be replaced.
            return; // No available positions found
        }
        
        // Place tiles at all available positions
        bool isFirstTile = true;
        foreach (Vector3Int position in availablePositions)
        {
            PlaceTileAtPosition(position, isFirstTile);
            // One sound per batch, so placing four tiles does not stack four sounds.
            isFirstTile = false; // Subsequent tiles don't play sound
        }
    }

    /// <summary>
    /// Gets the closest available tile positions to the component's world position.
    /// Tries to maintain adjacency between tiles when possible.
    /// </summary>
    private System.Collections.Generic.List<Vector3Int> GetClosestAvailableTilePositions(int maxPositions)
    {
        // The search keeps the object's z, so all tiles land on its layer.
        Vector3Int centerCellPosition = _activeTilemap.WorldToCell(transform.position);
        var validPositions = new System.Collections.Generic.List<Vector3Int>();
        
        // Calculate search radius based on the maximum placement quantity
        int maxSearchRadius = Mathf.Max(maxTilesToPlace * 2, 5);
        
        // Search outward ring by ring for the closest available positions
        for (int searchRadius = 0; searchRadius <= maxSearchRadius && validPositions.Count < maxPositions; searchRadius++)
        {
            for (int x = centerCellPosition.x - searchRadius; x <= centerCellPosition.x + searchRadius; x++)
            {
                for (int y = centerCellPosition.y - searchRadius; y <= centerCellPosition.y + searchRadius; y++)
                {
                    Vector3Int testPosition = new Vector3Int(x, y, centerCellPosition.z);
                    
                    // Skip positions we've already checked in smaller radius
                    if (Mathf.Max(Mathf.Abs(x - centerCellPosition.x), Mathf.Abs(y - centerCellPosition.y)) != searchRadius)
                    {
                        continue;
                    }
                    
                    if (IsPositionAvailableForPlacement(testPosition, validPositions.Count))
                    {
                        validPositions.Add(testPosition);
                        
                        if (validPositions.Count >= maxPositions)
                        {
                            // Stops the inner y loop; the checks below break the x loop and end
                            // the radius loop.
                            break;
                        }
                    }
                }
                if (validPositions.Count >= maxPositions) break;
            }
        }
        
        return validPositions;
    }
    
    /// <summary>
    /// Checks if a position is available for placement considering tile priority.
    /// </summary>
    private bool IsPositionAvailableForPlacement(Vector3Int position, int positionsFoundBefore)
    {
        // First check tile priority - can't replace higher priority tiles
        var existingTile = _activeTilemap.GetTile<TerrainTile>(position);
        // In sequential mode the preview is the tile this position will get, read without
        // advancing the index; with no tiles GetNextTile previews none, as it always did.
        var newTile = useRandomSelection || availableTiles.Length == 0 ? GetNextTile() : availableTiles[(_currentTileIndex + positionsFoundBefore) % availableTiles.Length]; // Preview the tile we'd place
        
        // With no priority manager present, every cell counts as free, including ones already
        // holding tiles.
        if (GlobalTilePriorityManager.Instance != null && 
            !GlobalTilePriorityManager.Instance.CanReplaceTile(existingTile, newTile))
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Places a tile at the specified position with visual effects.
    /// </summary>
    private void PlaceTileAtPosition(Vector3Int tilePosition, bool playSound = true)
    {
        // Get the appropriate tile to place
        TerrainTile tileToPlace = GetNextTile();
        if (tileToPlace == null)
        {
            return;
        }
        
        // Place the tile on the tilemap
        _activeTilemap.SetTile(tilePosition, tileToPlace);
        // Overwrites any earlier record at this cell, so each cell is tracked once with its newest
        // tile.
        _placedTiles[tilePosition] = tileToPlace;
        
        // Trigger visual and audio effects at the target tile position
        TriggerPlacementEffects(tilePosition, playSound);
        
        // Handle timed removal if enabled
        if (enableTimedRemoval)
        {
            StartCoroutine(TimedTileRemoval(tilePosition, tileToPlace));
        }
    }

    /// <summary>
    /// Gets the next tile to place based on selection mode.
    /// </summary>
    private TerrainTile GetNextTile()
    {
        if (availableTiles.Length == 0)
        {
            return null;
        }
        
        if (useRandomSelection)
        {
            return availableTiles[Random.Range(0, availableTiles.Length)];
        }
        else
        {
            // Sequential selection
            TerrainTile selectedTile = availableTiles[_currentTileIndex];
            // Wraps to 0 after the last entry; three tiles give 0, 1, 2, 0.
            _currentTileIndex = (_currentTileIndex + 1) % availableTiles.Length;
            return selectedTile;
        }
    }

    /// <summary>
    /// Triggers visual and audio effects when a tile is placed.
    /// </summary>
    private void TriggerPlacementEffects(Vector3Int tilePosition, bool playSound = true)
    {
        // Position visual effect at the target tile
        Vector3 tileWorldPosition = _activeTilemap.CellToWorld(tilePosition) + _activeTilemap.tileAnchor;
        
        // Trigger particle effect at the target tile
        if (_instantiatedParticleEffect != null)
        {
            _instantiatedParticleEffect.transform.position = tileWorldPosition;
            // One shared particle system is moved and emitted once per tile; world-space
            // simulation keeps earlier particles where they spawned.
            _instantiatedParticleEffect.Emit(1);
        }
        
        // Play placement sound only if requested
        if (playSound)
        {
            SoundManager.PlaySound(placementSound, 1f);
        }
    }

    /// <summary>
    /// Handles timed removal of placed tiles.
    /// </summary>
    private System.Collections.IEnumerator TimedTileRemoval(Vector3Int tilePosition, TerrainTile placedTile)
    {
        // Wait for random lifetime duration
        float randomLifetime = Random.Range(tileLifetimeMinSeconds, tileLifetimeMaxSeconds);
        yield return new WaitForSeconds(randomLifetime);
        
        // Remove the tile only if this placement is still this component's newest at the cell and
        // nothing has overwritten it since
        if (_placedTiles.TryGetValue(tilePosition, out TerrainTile trackedTile) && trackedTile == placedTile && _activeTilemap != null
            && _activeTilemap.GetTile<TerrainTile>(tilePosition) == placedTile)
        {
            // Spawn despawn effects at the tile position
            TriggerDespawnEffects(tilePosition, true);
            
            // Remove the tile (set to null)
            _activeTilemap.SetTile(tilePosition, null);
            // Removing the entry keeps a second timer on the same cell from clearing it again.
            _placedTiles.Remove(tilePosition);
            
            Debug.Log($"Removed timed tile at {tilePosition} after {randomLifetime:F1} seconds");
        }
    }

    /// <summary>
    /// Triggers effects when a tile is about to despawn.
    /// </summary>
    private void TriggerDespawnEffects(Vector3Int tilePosition, bool playSound = true)
    {
        // Position visual effect at the target tile
        Vector3 tileWorldPosition = _activeTilemap.CellToWorld(tilePosition) + _activeTilemap.tileAnchor;
        
        // Trigger particle effect at the target tile (if available)
        if (_instantiatedParticleEffect != null)
        {
            _instantiatedParticleEffect.transform.position = tileWorldPosition;
            _instantiatedParticleEffect.Emit(1);
        }
        
        // Play placement sound only if requested
        if (playSound)
        {
            // Despawn reuses the placement sound.
            SoundManager.PlaySound(placementSound, 1f);
        }
    }

    /// <summary>
    /// Handles component destruction.
    /// </summary>
    private void OnDestroy()
    {
        if (removeTilesOnDeath)
        {
            // Runs before the particle object is destroyed because despawn effects still emit
            // through it.
            CleanupPlacedTiles();
        }
        
        StopPlacementCoroutine();
        
        // Clean up instantiated particle effect
        if (_instantiatedParticleEffect != null)
        {
            Destroy(_instantiatedParticleEffect.gameObject);
        }
    }

    /// <summary>
    /// Cleans up all tiles placed by this component.
    /// </summary>
    private void CleanupPlacedTiles()
    {
        if (_activeTilemap == null)
        {
            return;
        }
        
        // Remove all tiles that this component placed
        bool effectPlayed = false;
        foreach (var kvp in _placedTiles)
        {
            Vector3Int position = kvp.Key;
            TerrainTile expectedTile = kvp.Value;
            
            // Only remove if the tile is still the one this component placed
            TerrainTile currentTile = _activeTilemap.GetTile<TerrainTile>(position);
            // Tiles another source has since overwritten are left alone.
            if (currentTile == expectedTile)
            {
                // Spawn despawn effects at the tile position, sound only once
                TriggerDespawnEffects(position, !effectPlayed);
                // The sound plays once for the whole cleanup, while particles play per tile.
                effectPlayed = true;
                
                // Remove the tile from tilemap
                _activeTilemap.SetTile(position, null);
            }
        }
        
        // Clear our tracking dictionary
        _placedTiles.Clear();
    }

    // ========== PUBLIC API ========== //

    /// <summary>
    /// Forces immediate tile placement (useful for testing or special events).
    /// </summary>
    public void ForcePlacement()
    {
        if (CanOperate())
        {
            AttemptTilePlacement();
        }
    }

    /// <summary>
    /// Stops the placement coroutine temporarily.
    /// </summary>
    public void StopPlacement()
    {
        StopPlacementCoroutine();
    }

    /// <summary>
    /// Resumes the placement coroutine.
    /// </summary>
    public void ResumePlacement()
    {
        if (_placementCoroutine == null)
        {
            StartPlacementCoroutine();
        }
    }

    /// <summary>
    /// Gets the number of tiles currently placed by this component.
    /// </summary>
    public int GetPlacedTileCount()
    {
        return _placedTiles.Count;
    }

    /// <summary>
    /// Rolls how many tiles a placement lays, within the placement quantity range.
    /// </summary>
    public int GetRandomPlacementQuantity()
    {
        // Returns one random sample from the range, not the range bounds.
        return Random.Range(minTilesToPlace, maxTilesToPlace + 1);
    }

    // ========== DEBUG METHODS ========== //

    [ContextMenu("Force Place Tile")]
    private void DebugForcePlacement()
    {
        ForcePlacement();
    }

    [ContextMenu("Show Placed Tile Count")]
    private void DebugShowPlacedTileCount()
    {
        Debug.Log($"Placed tiles: {GetPlacedTileCount()}");
    }

    [ContextMenu("Test Placement Quantity")]
    private void DebugTestPlacementQuantity()
    {
        Debug.Log($"Placement quantity range: {minTilesToPlace}-{maxTilesToPlace}, Next would place: {GetRandomPlacementQuantity()}");
    }
}
