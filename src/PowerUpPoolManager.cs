/*
 * Wraps an ObjectPool of power-up pickups: each GetPowerUp takes an object from the pool with the
 * given data and lifetime, then moves it to the spawn point, and TotalActiveObjects exposes the
 * pool's live count.
 */
using UnityEngine;

public class PowerUpPoolManager : MonoBehaviour
{
    public int TotalActiveObjects => _powerUpComponentInstancePool.TotalActiveObjects;

    [SerializeField]
    private ObjectPool _powerUpComponentInstancePool;

    public void GetPowerUp(Vector2 spawnPoint, PowerUpData powerUp, float powerUpLifetime)
    {
        var powerUpGameobject = _powerUpComponentInstancePool.GetObject(powerUp, powerUpLifetime);

        powerUpGameobject.transform.position = spawnPoint;
    }
    
    /// <summary>
    /// Same as the overload above, but also forwards the movement settings to the pool.
    /// </summary>
    public void GetPowerUp(Vector2 spawnPoint, PowerUpData powerUp, float powerUpLifetime, bool shouldMove, float movementSpeed, float directionChangeInterval)
    {
        var powerUpGameobject = _powerUpComponentInstancePool.GetObject(powerUp, powerUpLifetime, shouldMove, movementSpeed, directionChangeInterval);

        powerUpGameobject.transform.position = spawnPoint;
    }
    
    public void ForceReturnAllPowerUps()
    {
        _powerUpComponentInstancePool.ForceReturnAllObjects();
    }
}
