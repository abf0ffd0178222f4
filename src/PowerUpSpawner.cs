/*
 * Spawns power-up pickups by extending GenericSpawner with PowerUpData. On start it destroys its
 * own object when the current ruleset disables power-ups. While filtering options it switches
 * every region into or out of single-player mode depending on player count. For each spawn it
 * rolls whether the pickup moves, picks its speed and direction-change interval, and hands
 * everything to the pool manager, whose active count is reported as the number already spawned.
 */
using UnityEngine;

public class PowerUpSpawner : GenericSpawner<PowerUpData>
{
    [Header("Movement Settings")]
    [SerializeField]
    [Range(0f, 1f)]
    [Tooltip("Probability that spawned power-up will move (0 = never, 1 = always)")]
    private float movementProbability = 0f;
    
    [SerializeField]
    [Tooltip("Speed range for moving power-ups")]
    private Vector2 movementSpeedRange = new Vector2(2f, 5f);
    
    [SerializeField]
    [Tooltip("Enable random direction changes (if disabled, only changes on wall bounce)")]
    private bool enableRandomDirectionChanges = true;
    
    [SerializeField]
    [Tooltip("How often direction changes (in seconds) - only used if random direction changes enabled")]
    private Vector2 directionChangeIntervalRange = new Vector2(2f, 5f);
    
    [Header("Debug")]
    [SerializeField]
    private bool showMovementDebugInfo = false;

    protected override void Start()
    {
        // Checks the active ruleset so that levels with power-ups disabled lose this spawner.
        if (!GameManager.Instance.CurrentRuleset.PowerupsEnabled)
        {
            Destroy(gameObject);
        }

        base.Start();
    }

    protected override void FilterSpawnOptions()
    {
        base.FilterSpawnOptions();

        // Zero players also counts as single-player, since the test is at most one.
        bool isSinglePlayer = PlayerManager.Instance.PlayerCount <= 1;
        bool useSinglePlayerLists = false;
        int regionsWithoutSinglePlayerList = 0;

        foreach (var regionEntry in SpawnRegions)
        {
            // Called for every region in both modes with the current flag; the result says whether
            // the region has a single-player list and matters only in single-player mode.
            bool hasSinglePlayerList = regionEntry.TrySetSinglePlayerMode(isSinglePlayer);

            if (!isSinglePlayer)
            {
                continue;
            }

            if (hasSinglePlayerList)
            {
                useSinglePlayerLists = true;

                if (showMovementDebugInfo)
                {
                    string regionName = regionEntry.regionCollider != null ? regionEntry.regionCollider.name : "UnnamedRegion";
                    Debug.Log($"[PowerUpSpawner] Using single-player override list for region '{regionName}'.");
                }

                continue;
            }

            // Counts single-player regions that have no override list, for the summary log below.
            regionsWithoutSinglePlayerList++;

            if (showMovementDebugInfo)
            {
                string regionName = regionEntry.regionCollider != null ? regionEntry.regionCollider.name : "UnnamedRegion";
                Debug.Log($"[PowerUpSpawner] Single-player mode active, but region '{regionName}' has no single-player power-up list configured. This region will not spawn power-ups.");
            }
        }

        if (isSinglePlayer)
        {
            if (showMovementDebugInfo)
            {
                if (useSinglePlayerLists)
                {
                    Debug.Log("[PowerUpSpawner] Single-player mode detected. Using configured single-player override spawn lists where available.");
                }

                if (regionsWithoutSinglePlayerList > 0)
                {
                    // For example, 3 regions with 3 lacking lists logs that nothing is spawnable,
                    // while 1 of 3 lacking logs "1 region(s)".
                    string summary = regionsWithoutSinglePlayerList == SpawnRegions.Count
                        ? "[PowerUpSpawner] Single-player mode detected, but no spawnable power-ups were available."
                        : $"[PowerUpSpawner] {regionsWithoutSinglePlayerList} region(s) do not have single-player power-up lists and will remain inactive.";

                    Debug.Log(summary);
                }
            }
        }
        else if (showMovementDebugInfo)
        {
            Debug.Log("[PowerUpSpawner] Multi-player mode detected. Using default spawn lists.");
        }
    }
    
    protected override int CountAlreadySpawnedObjects()
    {
        // Counts live pooled pickups rather than tracking spawns in this class.
        return GameManager.Instance.PowerUpPoolManager.TotalActiveObjects;
    }

    protected override void HandleSpawningObject(PowerUpData selectedObject, Vector2 spawnPosition, float spawnedObjectLifetime)
    {
        // determine if this power-up should move
        bool shouldMove = UnityEngine.Random.Range(0f, 1f) <= movementProbability;
        float movementSpeed = 0f;
        float directionChangeInterval = 0f;
        
        // shouldMove comes from a roll in [0, 1]: with movementProbability 0.25, a roll of 0.2
        // moves and 0.6 does not. Non-moving pickups keep speed 0 and interval 0.
        if (shouldMove)
        {
            movementSpeed = UnityEngine.Random.Range(movementSpeedRange.x, movementSpeedRange.y);
            
            // only set direction change interval if random changes are enabled
            if (enableRandomDirectionChanges)
            {
                // Float Random.Range includes both ends, so with the default range the interval is
                // between 2 and 5 seconds.
                directionChangeInterval = UnityEngine.Random.Range(directionChangeIntervalRange.x, directionChangeIntervalRange.y);
            }
            else
            {
                // PowerUpMovement.Initialize treats any interval of zero or less as bounce-only,
                // setting the next change time to float.MaxValue.
                directionChangeInterval = -1f; // -1 means disabled direction changes
            }
            
            if (showMovementDebugInfo)
            {
                string modeInfo = enableRandomDirectionChanges ? $"interval={directionChangeInterval:F2}" : "bounce-only";
                Debug.Log($"[PowerUpSpawner] Spawning moving power-up: speed={movementSpeed:F2}, {modeInfo}");
            }
        }
        
        // The pool manager positions the pickup after taking it from the pool.
        GameManager.Instance.PowerUpPoolManager.GetPowerUp(spawnPosition, selectedObject, spawnedObjectLifetime, shouldMove, movementSpeed, directionChangeInterval);
    }
    
    [ContextMenu("Test Spawn Moving Power-Up")]
    private void DebugTestSpawnMovingPowerUp()
    {
        if (Application.isPlaying)
        {
            // The test pickup sits two units above the spawner, lives 10 seconds and always moves;
            // it passes no PowerUpData.
            Vector2 testPosition = transform.position + Vector3.up * 2f;
            float testLifetime = 10f;
            float speed = UnityEngine.Random.Range(movementSpeedRange.x, movementSpeedRange.y);
            
            // set direction change interval based on whether random changes are enabled
            float interval = enableRandomDirectionChanges ? 
                UnityEngine.Random.Range(directionChangeIntervalRange.x, directionChangeIntervalRange.y) : 
                -1f; // -1 = bounce-only mode
            
            GameManager.Instance.PowerUpPoolManager.GetPowerUp(testPosition, null, testLifetime, true, speed, interval);
            
            string modeText = enableRandomDirectionChanges ? "with random direction changes" : "bounce-only mode";
            Debug.Log($"[PowerUpSpawner] Test spawned moving power-up at {testPosition} ({modeText})");
        }
    }
}
