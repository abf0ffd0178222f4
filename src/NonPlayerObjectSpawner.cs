/*
 * Spawns non-player objects from one pool and counts that pool's active objects as already
 * spawned.
 */
using UnityEngine;

public class NonPlayerObjectSpawner : GenericSpawner<NonPlayerObjectSpawningCustomData>
{
    [SerializeField] private ObjectPool _nonPlayerObjectPool;

    protected override int CountAlreadySpawnedObjects()
    {
        return _nonPlayerObjectPool.TotalActiveObjects;
    }

    protected override void HandleSpawningObject(NonPlayerObjectSpawningCustomData selectedObject, Vector2 spawnPosition, float spawnedObjectLifetime)
    {
        // These two arguments match the custom data and the float lifetime that
        // NonPlayerObject.Configure expects.
        GameObject spawnedObject = _nonPlayerObjectPool.GetObject(selectedObject, spawnedObjectLifetime);
        spawnedObject.transform.position = spawnPosition;
    }
}
