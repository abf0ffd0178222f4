using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration ScriptableObject defining which unlockables are available by default
/// This serves as the single source of truth for default unlock states
/// </summary>
[CreateAssetMenu(fileName = "DefaultUnlocks", menuName = "Achievements/Default Unlocks Config")]
public class DefaultUnlocksConfigSO : ScriptableObject
{
    /// <summary>
    /// Planet region entries are matched against each region's PlanetRegion enum value, not its
    /// array position. The other lists are plain array indices.
    /// </summary>
    [Header("Planet Regions")]
    [Tooltip("Planet region indexes unlocked by default")]
    [SerializeField] private List<int> defaultPlanetRegions = new List<int> { -1, 0, 1 };
    
    [Header("Player Shapes")]
    [Tooltip("Player shape indexes unlocked by default")]
    [SerializeField] private List<int> defaultShapes = new List<int> { 1, 2, 4, 5 };
    
    [Header("Player Colors")]
    [Tooltip("Player color indexes unlocked by default")]
    [SerializeField] private List<int> defaultColors = new List<int> { 1, 2, 3, 4 };
    
    [Header("Player Face Sets")]
    [Tooltip("Player face set indexes unlocked by default")]
    [SerializeField] private List<int> defaultFaceSets = new List<int>(); // No default face sets
    
    [Header("Eyes (applies to ALL shapes)")]
    [Tooltip("Eye indexes unlocked by default for all shapes")]
    [SerializeField] private List<int> defaultEyes = new List<int> { 1, 2 };
    
    [Header("Hats (applies to ALL shapes)")]
    [Tooltip("Hat indexes unlocked by default for all shapes")]
    [SerializeField] private List<int> defaultHats = new List<int> { 0, 1, 5 };
    
    /// <summary>
    /// Gets the default unlocked planet region indexes (read-only)
    /// </summary>
    public IReadOnlyList<int> DefaultPlanetRegions => defaultPlanetRegions;
    
    /// <summary>
    /// Gets the default unlocked shape indexes (read-only) - applies to ALL shapes
    /// </summary>
    public IReadOnlyList<int> DefaultShapes => defaultShapes;
    
    /// <summary>
    /// Gets the default unlocked color indexes (read-only) - applies to ALL colors
    /// </summary>
    public IReadOnlyList<int> DefaultColors => defaultColors;
    
    /// <summary>
    /// Gets the default unlocked face set indexes (read-only) - applies to ALL face sets
    /// </summary>
    public IReadOnlyList<int> DefaultFaceSets => defaultFaceSets;
    
    /// <summary>
    /// Gets the default unlocked eye indexes (read-only) - applies to ALL shapes, ALL face sets
    /// </summary>
    public IReadOnlyList<int> DefaultEyes => defaultEyes;
    
    /// <summary>
    /// Gets the default unlocked hat indexes (read-only) - applies to ALL shapes, ALL face sets
    /// </summary>
    public IReadOnlyList<int> DefaultHats => defaultHats;
    
    /// <summary>
    /// Checks if a specific unlockable should be unlocked by default
    /// </summary>
    /// <param name="type">Type of unlockable to check</param>
    /// <param name="index">Index of the unlockable</param>
    /// <returns>True if should be unlocked by default</returns>
    public bool IsDefaultUnlock(UnlockableType type, int index)
    {
        // Lookups are linear scans. Duplicate entries are harmless, and an index not in the list
        // counts as locked.
        switch (type)
        {
            case UnlockableType.PlanetRegion:
                return defaultPlanetRegions.Contains(index);
            case UnlockableType.PlayerShape:
                return defaultShapes.Contains(index);
            case UnlockableType.PlayerColor:
                return defaultColors.Contains(index);
            case UnlockableType.PlayerFaceSet:
                return defaultFaceSets.Contains(index);
            case UnlockableType.PlayerEyes:
                return defaultEyes.Contains(index);
            case UnlockableType.PlayerHat:
                return defaultHats.Contains(index);
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Validates the configuration to ensure it has at least some defaults
    /// </summary>
    public void ValidateDefaults()
    {
        // Only regions, shapes and colors are checked, and problems are only logged; nothing here
        // blocks an empty config.
        var warnings = new List<string>();
        
        if (defaultPlanetRegions.Count == 0)
            warnings.Add("No default planet regions defined - players won't be able to play!");
            
        if (defaultShapes.Count == 0)
            warnings.Add("No default shapes defined - players won't be able to customize!");
            
        if (defaultColors.Count == 0)
            warnings.Add("No default colors defined - players won't be able to customize!");
            
        if (warnings.Count > 0)
        {
            Debug.LogWarning($"DefaultUnlocksConfigSO has potential issues:\n{string.Join("\n", warnings)}");
        }
        else
        {
            Debug.Log("DefaultUnlocksConfigSO validation passed!");
        }
    }
}
