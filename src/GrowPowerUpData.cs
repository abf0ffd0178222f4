/*
 * Sets the Grow asset's type, a single stack and an eight-second duration whenever the asset is
 * validated.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewGrowPowerUp", menuName = "PowerUps/GrowPowerUp")]
public class GrowPowerUpData : PowerUpData
{
    protected override void ApplyDefaultSettings()
    {
        type = PowerUpType.Grow;
        maxStacks = 1;
        duration = 8f;
    }
    
}
