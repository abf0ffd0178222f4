using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration ScriptableObject that defines which content should be unlocked by default.
/// Uses indices to reference planet regions, shapes, colors, and face sets.
/// </summary>
[CreateAssetMenu(fileName = "DefaultUnlocksConfig", menuName = "ScriptableObjects/Misc/Default Unlocks Config")]
public class DefaultUnlocksConfigSO : ScriptableObject
{
    /// <summary>
    /// Planet region entries are matched against each region's PlanetRegion enum value, not its
    /// array position. The other lists are plain array indices.
    /// </summary>
    [Header("Default Unlocked Planet Regions")]
    [Tooltip("Indices of planet regions that should be unlocked by default (matches PlanetRegionNameDataSO indices)")]
    [SerializeField] private List<int> defaultPlanetRegions = new List<int>();

    [Header("Default Unlocked Player Shapes")]
    [Tooltip("Indices of player shapes that should be unlocked by default (matches PlayerShapeDataSO indices)")]
    [SerializeField] private List<int> defaultShapes = new List<int>();

    [Header("Default Unlocked Player Colors")]
    [Tooltip("Indices of player colors that should be unlocked by default (matches PlayerColorDataSO indices)")]
    [SerializeField] private List<int> defaultColors = new List<int>();

    [Header("Default Unlocked Face Sets")]
    [Tooltip("Indices of face sets that should be unlocked by default (matches FaceSetDataSO indices)")]
    [SerializeField] private List<int> defaultFaceSets = new List<int>();

    [Header("Default Unlocked Eyes")]
    [Tooltip("Indices of eyes that should be unlocked by default (matches PlayerEyesDataSO indices)")]
    [SerializeField] private List<int> defaultEyes = new List<int>();

    [Header("Default Unlocked Hats")]
    [Tooltip("Indices of hats that should be unlocked by default (matches PlayerHatDataSO indices)")]
    [SerializeField] private List<int> defaultHats = new List<int>();

    /// <summary>
    /// These return the live lists, not copies, so changing them at runtime edits the asset.
    /// </summary>
    public List<int> DefaultPlanetRegions => defaultPlanetRegions;
    public List<int> DefaultShapes => defaultShapes;
    public List<int> DefaultColors => defaultColors;
    public List<int> DefaultFaceSets => defaultFaceSets;
    public List<int> DefaultEyes => defaultEyes;
    public List<int> DefaultHats => defaultHats;
}
