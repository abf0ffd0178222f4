using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Manages all unlockable content in the game.
/// Handles unlocking planet regions, player shapes, colors, face sets, eyes and hats.
/// Integrates with the AchievementManager to unlock content based on achievements.
/// </summary>
public class UnlockManager : MonoBehaviour
{
    [Header("References to AssetData ScriptableObjects")]
    [SerializeField] private PlanetRegionNameDataSO planetRegionData;
    [SerializeField] private PlayerShapeDataSO playerShapeData;
    [SerializeField] private PlayerColorDataSO playerColorData;
    [SerializeField] private PlayerFaceSetDataSO playerFaceSetData;

    [Header("Eyes Data per Shape (one for each shape)")]
    [Tooltip("One PlayerShapeDataSO for eyes per shape in order: Circle, Triangle, Oval, Square, Rectangle, Pentagon, Crescent, Diamond")]
    [SerializeField] private List<PlayerShapeDataSO> eyesDataPerShape = new List<PlayerShapeDataSO>();
    
    [Header("Hats Data per Shape (one for each shape)")]
    [Tooltip("One PlayerShapeDataSO for hats per shape in order: Circle, Triangle, Oval, Square, Rectangle, Pentagon, Crescent, Diamond")]
    [SerializeField] private List<PlayerShapeDataSO> hatsDataPerShape = new List<PlayerShapeDataSO>();

    [Header("Configuration")]
    [SerializeField] private DefaultUnlocksConfigSO defaultUnlocksConfig;
    [SerializeField] private DefaultUnlocksConfigSO demoDefaultUnlocksConfig;

    /// <summary>
    /// Singleton instance of the UnlockManager.
    /// </summary>
    public static UnlockManager Instance { get; private set; }

    private void Awake()
    {
        // A second instance destroys its own GameObject and returns, so the first one created
        // stays the singleton. Instance is never cleared here, so it keeps pointing at a destroyed
        // object after the scene that owns it unloads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Initializes all unlocks - resets to locked state, then applies default unlocks based on config.
    /// If debug flag is enabled, unlocks EVERYTHING except specified items.
    /// If EnableAchievementsAndStatTracking is false, applies demo defaults.
    /// Then applies any saved unlock states.
    /// Should be called after the save data is loaded.
    /// </summary>
    public void InitializeUnlocks(UnlockSaveData saveData)
    {
        // Debug mode: unlock everything and ignore all save data/defaults
        if (DebugGlobals.UnlockAllUnlockables)
        {
            // Debug unlocks skip LockAllItems, the defaults and the save data entirely, so the
            // result depends only on UnlockAllItems and its fixed exceptions.
            UnlockAllItems();
            Debug.Log("UnlockManager: DEBUG MODE - All unlockables unlocked (ignoring save data and defaults)");
            return;
        }

        // First, lock all player content by setting everything to false
        LockAllItems();
        
        // If achievements/stat tracking are disabled, apply demo defaults instead
        if (DebugGlobals.EnableAchievementsAndStatTracking)
        {
            // Then explicitly apply default unlocks from config (standard gameplay)
            ApplyDefaultUnlocks();
            
            // Apply the unlocks of achievements already unlocked in the save data
            if (saveData != null && saveData.achievements != null)
            {
                // This branch runs only after LockAllItems and ApplyDefaultUnlocks, so saved
                // achievements can only add unlocks on top of the defaults and never lock
                // anything.
                foreach (var achievementSave in saveData.achievements)
                {
                    if (achievementSave.isUnlocked)
                    {
                        // GetAchievementDefinition can return null, for example for an ID that is
                        // no longer defined. Such an entry is skipped without a warning.
                        var definition = AchievementManager.Instance.GetAchievementDefinition(achievementSave.achievementID);
                        if (definition != null)
                        {
                            // When loading from save, always apply the unlock without announcement
                            UnlockItem(definition.unlockType, definition.unlockIndex);
                        }
                    }
                }
            }
        }
        else
        {
            // Apply demo defaults from the demo config
            ApplyDemoDefaults();
        }
        
        // In the demo branch the save data is never read, so demo unlocks come only from the demo
        // config on every load.
        Debug.Log("UnlockManager: All unlocks initialized");
    }

    /// <summary>
    /// Resets all unlockable content back to locked state.
    /// </summary>
    private void LockAllItems()
    {
        // Lock all planet regions
        if (planetRegionData != null)
        {
            // Every item is reset to locked first. IsUnlocked lives on shared data objects that
            // keep their state, so without this a previous initialize could leave items unlocked.
            foreach (var region in planetRegionData.Data)
            {
                region.IsUnlocked = false;
            }
        }

        // Lock all player shapes
        if (playerShapeData != null)
        {
            foreach (var shape in playerShapeData.Data)
            {
                shape.IsUnlocked = false;
            }
        }

        // Lock all player colors
        if (playerColorData != null)
        {
            foreach (var color in playerColorData.Data)
            {
                color.IsUnlocked = false;
            }
        }

        // Lock all player face sets
        if (playerFaceSetData != null)
        {
            foreach (var faceSet in playerFaceSetData.Data)
            {
                faceSet.IsUnlocked = false;
            }
        }

        // Lock all eyes
        foreach (var eyesData in eyesDataPerShape)
        {
            // Null entries in the per-shape lists are skipped. A list slot that isn't assigned in
            // the inspector is tolerated.
            if (eyesData != null)
            {
                foreach (var eye in eyesData.Data)
                {
                    eye.IsUnlocked = false;
                }
            }
        }

        // Lock all hats
        foreach (var hatData in hatsDataPerShape)
        {
            if (hatData != null)
            {
                foreach (var hat in hatData.Data)
                {
                    hat.IsUnlocked = false;
                }
            }
        }
    }

    /// <summary>
    /// Unlocks all unlockable items except specified exceptions.
    /// Used for debug mode.
    /// </summary>
    private void UnlockAllItems()
    {
        // Exceptions for planet regions (indices to keep locked)
        // Example: new int[] { 0, 3, 5 } to keep planet regions at indices 0, 3, and 5 locked
        int[] planetRegionExceptions = new int[] { 6 }; // Keep index 6 locked

        // Planet Regions - unlock all except the exceptions
        if (planetRegionData != null)
        {
            // Index 6 of the array stays locked here. This is the array position, while
            // UnlockPlanetRegion matches on the PlanetRegion enum value, so the two only line up
            // when the data is in enum order.
            for (int i = 0; i < planetRegionData.Data.Length; i++)
            {
                // Check if this index is in the exceptions array
                bool isException = false;
                foreach (int exceptionIndex in planetRegionExceptions)
                {
                    if (i == exceptionIndex)
                    {
                        isException = true;
                        break;
                    }
                }

                planetRegionData.Data[i].IsUnlocked = !isException;
            }
        }

        // Player Shapes - unlock all except Circle (index 0)
        if (playerShapeData != null)
        {
            for (int i = 0; i < playerShapeData.Data.Length; i++)
            {
                // Index 0 is left locked in debug mode for shapes, colours, face sets and eyes,
                // but every hat is unlocked.
                if (i == 0)
                {
                    playerShapeData.Data[i].IsUnlocked = false; // Circle stays locked
                }
                else
                {
                    playerShapeData.Data[i].IsUnlocked = true;
                }
            }
        }

        // Player Colors - unlock all except Yellow (index 0)
        if (playerColorData != null)
        {
            for (int i = 0; i < playerColorData.Data.Length; i++)
            {
                if (i == 0)
                {
                    playerColorData.Data[i].IsUnlocked = false; // Yellow stays locked
                }
                else
                {
                    playerColorData.Data[i].IsUnlocked = true;
                }
            }
        }

        // Face Sets - unlock all except Face Set 1 (index 0)
        if (playerFaceSetData != null)
        {
            for (int i = 0; i < playerFaceSetData.Data.Length; i++)
            {
                if (i == 0)
                {
                    playerFaceSetData.Data[i].IsUnlocked = false; // Face Set 1 stays locked
                }
                else
                {
                    playerFaceSetData.Data[i].IsUnlocked = true;
                }
            }
        }

        // Eyes - unlock all except Eyes (index 0)
        foreach (var eyesData in eyesDataPerShape)
        {
            if (eyesData != null)
            {
                for (int i = 0; i < eyesData.Data.Length; i++)
                {
                    if (i == 0)
                    {
                        eyesData.Data[i].IsUnlocked = false; // Eyes (index 0) stays locked
                    }
                    else
                    {
                        eyesData.Data[i].IsUnlocked = true;
                    }
                }
            }
        }

        // Hats - unlock all hats for all shapes
        foreach (var hatData in hatsDataPerShape)
        {
            if (hatData != null)
            {
                foreach (var hat in hatData.Data)
                {
                    hat.IsUnlocked = true;
                }
            }
        }
    }

    /// <summary>
    /// Applies the default unlocks defined in the DefaultUnlocksConfigSO.
    /// This is the standard gameplay default.
    /// </summary>
    private void ApplyDefaultUnlocks()
    {
        if (defaultUnlocksConfig == null)
        {
            Debug.LogWarning("UnlockManager: No default unlocks config assigned!");
            return;
        }

        // The region count and each index below are logged through print, which writes to the
        // Unity console.
        print("Unlocking default planet regions: " + defaultUnlocksConfig.DefaultPlanetRegions.Count);
        
        // Unlock default planet regions
        foreach (int regionIndex in defaultUnlocksConfig.DefaultPlanetRegions)
        {
            print("Unlocking default planet region: " + regionIndex);
            UnlockItem(UnlockableType.PlanetRegion, regionIndex);
        }

        // Unlock default player shapes
        foreach (int shapeIndex in defaultUnlocksConfig.DefaultShapes)
        {
            UnlockItem(UnlockableType.PlayerShape, shapeIndex);
        }

        // Unlock default player colors
        foreach (int colorIndex in defaultUnlocksConfig.DefaultColors)
        {
            UnlockItem(UnlockableType.PlayerColor, colorIndex);
        }

        // Unlock default player face sets
        foreach (int faceSetIndex in defaultUnlocksConfig.DefaultFaceSets)
        {
            UnlockItem(UnlockableType.PlayerFaceSet, faceSetIndex);
        }

        // Unlock default eyes
        foreach (int eyesIndex in defaultUnlocksConfig.DefaultEyes)
        {
            UnlockItem(UnlockableType.PlayerEyes, eyesIndex);
        }

        // Unlock default hats
        foreach (int hatIndex in defaultUnlocksConfig.DefaultHats)
        {
            UnlockItem(UnlockableType.PlayerHat, hatIndex);
        }

        Debug.Log("UnlockManager: Default unlocks applied");
    }

    /// <summary>
    /// Applies demo defaults - the unlocks defined in the demo DefaultUnlocksConfigSO.
    /// Used when EnableAchievementsAndStatTracking is false.
    /// Falls back to the standard defaults if no demo config is assigned.
    /// </summary>
    private void ApplyDemoDefaults()
    {
        if (demoDefaultUnlocksConfig == null)
        {
            // If no demo config is assigned, the demo build falls back to the full-game defaults
            // rather than leaving everything locked.
            Debug.LogWarning("UnlockManager: No demo default unlocks config assigned! Using standard defaults as fallback.");
            ApplyDefaultUnlocks();
            return;
        }

        // Unlock demo planet regions
        foreach (int regionIndex in demoDefaultUnlocksConfig.DefaultPlanetRegions)
        {
            UnlockItem(UnlockableType.PlanetRegion, regionIndex);
        }

        // Unlock demo player shapes
        foreach (int shapeIndex in demoDefaultUnlocksConfig.DefaultShapes)
        {
            UnlockItem(UnlockableType.PlayerShape, shapeIndex);
        }

        // Unlock demo player colors
        foreach (int colorIndex in demoDefaultUnlocksConfig.DefaultColors)
        {
            UnlockItem(UnlockableType.PlayerColor, colorIndex);
        }

        // Unlock demo player face sets
        foreach (int faceSetIndex in demoDefaultUnlocksConfig.DefaultFaceSets)
        {
            UnlockItem(UnlockableType.PlayerFaceSet, faceSetIndex);
        }

        // Unlock demo eyes
        foreach (int eyesIndex in demoDefaultUnlocksConfig.DefaultEyes)
        {
            UnlockItem(UnlockableType.PlayerEyes, eyesIndex);
        }

        // Unlock demo hats
        foreach (int hatIndex in demoDefaultUnlocksConfig.DefaultHats)
        {
            UnlockItem(UnlockableType.PlayerHat, hatIndex);
        }

        Debug.Log("UnlockManager: Demo default unlocks applied (applied every load to prevent save manipulation)");
    }

    /// <summary>
    /// Unlocks a specific item.
    /// </summary>
    public void UnlockItem(UnlockableType type, int index)
    {
        // Unlocking is idempotent. Calling this twice for the same item only logs twice.
        switch (type)
        {
            case UnlockableType.PlanetRegion:
                UnlockPlanetRegion(index);
                break;
            case UnlockableType.PlayerShape:
                UnlockPlayerShape(index);
                break;
            case UnlockableType.PlayerColor:
                UnlockPlayerColor(index);
                break;
            case UnlockableType.PlayerFaceSet:
                UnlockPlayerFaceSet(index);
                break;
            case UnlockableType.PlayerEyes:
                UnlockPlayerEyes(index);
                break;
            case UnlockableType.PlayerHat:
                UnlockPlayerHat(index);
                break;
            default:
                // An unknown type only logs a warning, so a new UnlockableType needs its own case
                // here and in IsItemUnlocked.
                Debug.LogWarning($"UnlockManager: Unknown unlock type: {type}");
                break;
        }
    }

    // =====================================================================
    // SPECIFIC UNLOCK METHODS
    // =====================================================================

    private void UnlockPlanetRegion(int enumValue)
    {
        if (planetRegionData == null)
        {
            Debug.LogWarning("UnlockManager: Planet region data not assigned!");
            return;
        }

        // Find the region with the matching enum value
        for (int i = 0; i < planetRegionData.Data.Length; i++)
        {
            // The match is on the cast enum value, not on the array position. The first match
            // wins, so duplicate enum values leave later entries untouched.
            if ((int)planetRegionData.Data[i].PlanetRegion == enumValue)
            {
                planetRegionData.Data[i].IsUnlocked = true;
                Debug.Log($"UnlockManager: Unlocked planet region '{planetRegionData.Data[i].Name}' (enum value: {enumValue}, array index: {i})");
                return;
            }
        }

        Debug.LogWarning($"UnlockManager: Planet region with enum value {enumValue} not found in data");
    }

    private void UnlockPlayerShape(int index)
    {
        if (playerShapeData == null)
        {
            Debug.LogWarning("UnlockManager: Player shape data not assigned!");
            return;
        }

        // An index outside 0 to Length-1 only logs a warning. Config and achievement indices are
        // not validated anywhere else.
        if (index >= 0 && index < playerShapeData.Data.Length)
        {
            playerShapeData.Data[index].IsUnlocked = true;
            Debug.Log($"UnlockManager: Unlocked player shape at index {index}");
        }
        else
        {
            Debug.LogWarning($"UnlockManager: Player shape index {index} out of range");
        }
    }

    private void UnlockPlayerColor(int index)
    {
        if (playerColorData == null)
        {
            Debug.LogWarning("UnlockManager: Player color data not assigned!");
            return;
        }

        if (index >= 0 && index < playerColorData.Data.Length)
        {
            playerColorData.Data[index].IsUnlocked = true;
            Debug.Log($"UnlockManager: Unlocked player color at index {index}");
        }
        else
        {
            Debug.LogWarning($"UnlockManager: Player color index {index} out of range");
        }
    }

    private void UnlockPlayerFaceSet(int index)
    {
        if (playerFaceSetData == null)
        {
            Debug.LogWarning("UnlockManager: Player face set data not assigned!");
            return;
        }

        if (index >= 0 && index < playerFaceSetData.Data.Length)
        {
            playerFaceSetData.Data[index].IsUnlocked = true;
            Debug.Log($"UnlockManager: Unlocked player face set at index {index}");
        }
        else
        {
            Debug.LogWarning($"UnlockManager: Player face set index {index} out of range");
        }
    }

    private void UnlockPlayerEyes(int index)
    {
        // Unlock eyes across all shape data SOs (since eyes work with any shape)
        int unlockedCount = 0;
        foreach (var eyesData in eyesDataPerShape)
        {
            // The same index is set in every shape's eyes list. A shorter list is skipped without
            // a warning, so lists of different lengths can leave shapes out of step.
            if (eyesData != null && index >= 0 && index < eyesData.Data.Length)
            {
                eyesData.Data[index].IsUnlocked = true;
                unlockedCount++;
            }
        }

        // The warning fires only when no list accepted the index, for example an index of 5 when
        // every list holds 5 or fewer items.
        if (unlockedCount > 0)
        {
            Debug.Log($"UnlockManager: Unlocked eyes at index {index} for {unlockedCount} shapes");
        }
        else
        {
            Debug.LogWarning($"UnlockManager: Failed to unlock eyes at index {index}");
        }
    }

    private void UnlockPlayerHat(int index)
    {
        // Unlock hats across all shape data SOs (since hats apply to all shapes)
        int unlockedCount = 0;
        foreach (var hatData in hatsDataPerShape)
        {
            if (hatData != null && index >= 0 && index < hatData.Data.Length)
            {
                hatData.Data[index].IsUnlocked = true;
                unlockedCount++;
            }
        }

        if (unlockedCount > 0)
        {
            Debug.Log($"UnlockManager: Unlocked hat at index {index} for {unlockedCount} shapes");
        }
        else
        {
            Debug.LogWarning($"UnlockManager: Failed to unlock hat at index {index}");
        }
    }

    /// <summary>
    /// Checks if an item is unlocked.
    /// </summary>
    public bool IsItemUnlocked(UnlockableType type, int enumValue)
    {
        switch (type)
        {
            case UnlockableType.PlanetRegion:
                if (planetRegionData != null)
                {
                    // Find the region with the matching enum value
                    for (int i = 0; i < planetRegionData.Data.Length; i++)
                    {
                        if ((int)planetRegionData.Data[i].PlanetRegion == enumValue)
                        {
                            // Returns false when the value matches no region, the same result as a
                            // region that is locked.
                            return planetRegionData.Data[i].IsUnlocked;
                        }
                    }
                }
                break;
            case UnlockableType.PlayerShape:
                if (playerShapeData != null && enumValue >= 0 && enumValue < playerShapeData.Data.Length)
                {
                    return playerShapeData.Data[enumValue].IsUnlocked;
                }
                break;
            case UnlockableType.PlayerColor:
                if (playerColorData != null && enumValue >= 0 && enumValue < playerColorData.Data.Length)
                {
                    return playerColorData.Data[enumValue].IsUnlocked;
                }
                break;
            case UnlockableType.PlayerFaceSet:
                if (playerFaceSetData != null && enumValue >= 0 && enumValue < playerFaceSetData.Data.Length)
                {
                    return playerFaceSetData.Data[enumValue].IsUnlocked;
                }
                break;
            case UnlockableType.PlayerEyes:
                // Check unlock state from first shape data (assumes all shapes have same unlock states)
                if (eyesDataPerShape.Count > 0 && eyesDataPerShape[0] != null && enumValue >= 0 && enumValue < eyesDataPerShape[0].Data.Length)
                {
                    return eyesDataPerShape[0].Data[enumValue].IsUnlocked;
                }
                break;
            case UnlockableType.PlayerHat:
                // Check unlock state from first shape data (assumes all shapes have same unlock states)
                if (hatsDataPerShape.Count > 0 && hatsDataPerShape[0] != null && enumValue >= 0 && enumValue < hatsDataPerShape[0].Data.Length)
                {
                    return hatsDataPerShape[0].Data[enumValue].IsUnlocked;
                }
                break;
        }
        return false;
    }
}
