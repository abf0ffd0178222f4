using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Hands out pooled bullets, with one ObjectPool per bullet type. Lives on the GameManager object.
/// </summary>
public class BulletPoolManager : MonoBehaviour
{
    [System.Serializable]
    private class BulletTypePool
    {
        public BulletType bulletType;
        public ObjectPool pool;
    }

    [SerializeField] private List<BulletTypePool> _bulletPools = new List<BulletTypePool>();

    /// <summary>
    /// The bullets currently out of the pools. Pooled bullets are children of their pool, and only
    /// the active ones are collected.
    /// </summary>
    public List<Bullet> ActiveBullets
    {
        get
        {
            List<Bullet> activeBullets = new List<Bullet>();
            foreach (ObjectPool pool in DistinctPools)
            {
                activeBullets.AddRange(pool.GetComponentsInChildren<Bullet>());
            }
            return activeBullets;
        }
    }

    /// <summary>
    /// One pool may serve several bullet types, so each pool is visited once.
    /// </summary>
    private IEnumerable<ObjectPool> DistinctPools => _bulletPools.Select(bulletPool => bulletPool.pool).Distinct();

    private void Awake()
    {
        // Bullets still flying at the round's fade-out go back before the next level loads.
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ForceReturnAllBullets;
    }

    private void OnDestroy()
    {
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ForceReturnAllBullets;
    }

    /// <summary>
    /// Takes a bullet from the pool of its type and configures it; the caller places it. Zero or
    /// negative values ask the bullet for its defaults.
    /// </summary>
    public GameObject GetBullet(BulletType bulletType, Vector2 direction, int damageAmount, float speed, float speedRandomnessAmount,
                                float knockbackForce, float timeSecondsBeforeSelfDestruct, bool isExplosive, bool isIgnoringDifficulty)
    {
        ObjectPool pool = GetPool(bulletType);
        if (pool == null)
        {
            Debug.LogError($"BulletPoolManager: no pool for bullet type {bulletType}");
            return null;
        }

        // The order and types match what Bullet.Configure expects.
        return pool.GetObject(bulletType, direction, damageAmount, speed, speedRandomnessAmount,
                              knockbackForce, timeSecondsBeforeSelfDestruct, isExplosive, isIgnoringDifficulty);
    }

    public void ForceReturnAllBullets()
    {
        foreach (ObjectPool pool in DistinctPools)
        {
            pool.ForceReturnAllObjects();
        }
    }

    private ObjectPool GetPool(BulletType bulletType)
    {
        foreach (BulletTypePool bulletPool in _bulletPools)
        {
            if (bulletPool.bulletType == bulletType)
            {
                return bulletPool.pool;
            }
        }
        return null;
    }
}
