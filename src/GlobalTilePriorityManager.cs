using UnityEngine;

public class GlobalTilePriorityManager : MonoBehaviour
{
    private static GlobalTilePriorityManager _instance;
    /// <summary>
    /// Lookup order is cached instance, then first one found in the scene, then a newly created
    /// GameObject. AddComponent runs Awake, which registers the new instance.
    /// </summary>
    public static GlobalTilePriorityManager Instance => _instance != null ? _instance : (_instance = FindFirstObjectByType<GlobalTilePriorityManager>() ?? new GameObject { name = "GlobalTilePriorityManager_AutoCreated" }.AddComponent<GlobalTilePriorityManager>());

    [Header("Priority Rules Configuration")]
    [SerializeField] private int defaultEnemyTilePriority = 1; // Fallback for unknown tiles
    [SerializeField] private bool enablePriorityLogging = false;

    private void Awake()
    {
        // A duplicate destroys its own GameObject, so the first registered manager survives.
        // DontDestroyOnLoad keeps it across scene loads.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
        Debug.Log("GlobalTilePriorityManager initialized with TerrainTile-based priority system");
    }

    /// <summary>
    /// Check if a tile can replace another tile based on their placement priority
    /// </summary>
    public bool CanReplaceTile(TerrainTile existingTile, TerrainTile newTile = null)
    {
        // An empty cell can always be filled.
        if (existingTile == null) return true;

        int existingPriority = existingTile.placementPriority;
        // A null newTile falls back to defaultEnemyTilePriority, which is 1 unless changed.
        int newPriority = newTile != null ? newTile.placementPriority : defaultEnemyTilePriority;

        // The comparison is strict, so equal priorities never replace: 2 vs 2 is false, 3 vs 2 is
        // true.
        bool canReplace = newPriority > existingPriority; // Higher number = higher priority = can replace

        if (enablePriorityLogging)
        {
            string existingName = existingTile.name;
            string newName = newTile != null ? newTile.name : "Default Enemy Tile";
            Debug.Log($"Priority Check - Existing: {existingName} (Priority {existingPriority}) vs New: {newName} (Priority {newPriority}) = {(canReplace ? "CAN REPLACE" : "CANNOT REPLACE")}");
        }

        return canReplace;
    }

    /// <summary>
    /// Set the default priority for enemy tiles (fallback when TerrainTile doesn't specify priority)
    /// </summary>
    public void SetDefaultEnemyTilePriority(int priority)
    {
        defaultEnemyTilePriority = priority;
        if (enablePriorityLogging)
        {
            Debug.Log($"Default enemy tile priority set to: {priority}");
        }
    }

    /// <summary>
    /// Get the current default enemy tile priority
    /// </summary>
    public int GetDefaultEnemyTilePriority()
    {
        return defaultEnemyTilePriority;
    }

    /// <summary>
    /// Enable or disable priority logging for debugging
    /// </summary>
    public void SetPriorityLogging(bool enabled)
    {
        enablePriorityLogging = enabled;
        // Logs on every call, including when logging is being turned off.
        Debug.Log($"Priority logging {(enabled ? "enabled" : "disabled")}");
    }
}
