using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ScriptableObject that stores a list of spawner prefabs and their configuration data.
/// Used by level config scriptable objects to relay available spawners.
/// </summary>
[CreateAssetMenu(fileName = "SpawnerRelayPool", menuName = "Game/SpawnerRelayPool")]
public class SpawnerRelayPoolSO : ScriptableObject
{
    [SerializeField] [Tooltip("List of spawner prefabs and their configurations")]
    private SpawnerPrefabData[] _spawnerPrefabs;

    public SpawnerPrefabData[] SpawnerPrefabs => _spawnerPrefabs;

    /// <summary>
    /// Gets spawners that match the specified location type.
    /// </summary>
    public SpawnerPrefabData[] GetSpawnersForLocationType(SpawnLocationType locationType)
    {
        // Returns an empty array when nothing matches. Array.FindAll throws if _spawnerPrefabs was
        // never assigned.
        return System.Array.FindAll(_spawnerPrefabs, data => data.SpawnLocationType == locationType);
    }

    /// <summary>
    /// Gets spawners that match any of the specified location types.
    /// </summary>
    public SpawnerPrefabData[] GetSpawnersForLocationTypes(SpawnLocationType[] locationTypes)
    {
        // A spawner is kept if its type appears anywhere in locationTypes. Duplicate entries in
        // locationTypes do not duplicate results, and a null locationTypes throws.
        return System.Array.FindAll(_spawnerPrefabs, data => System.Array.IndexOf(locationTypes, data.SpawnLocationType) >= 0);
    }
}
