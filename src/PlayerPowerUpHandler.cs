/*
 * Tracks one player's active power-ups as stack counts per type and turns them into movement
 * modifiers, flags and events that other components listen to. ApplyPowerUpEffect first resolves
 * opposing pairs: taking one side of SpeedBoost/SlowDown, Grow/Shrink or
 * AttractBullets/RepelBullets while the other side is active only raises PlayerPowerUpCancelledOut
 * for the active one and applies nothing. Otherwise it adds a stack within MaxStacks and fires the
 * matching effect. RemovePowerUpEffect drops all stacks of a type at once and resets its effect.
 * Initialize supplies the player that HealthBoost and the cancellation event use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPowerUpHandler
{
    private float _speedBoostModifier = 1f;
    private float _massModifier = 1f;
    private PlayerMovement _playerMovement;
       
    private bool _sharpPowerUpActive = false;
    private bool _invincibilityPowerUpActive = false;
    private bool _chargedDashPowerUpActive = false;

    private bool _controlsAreInverted = false;

    /// <summary>
    /// Inverted controls are expressed as a negative speed multiplier; for example, a 1.25 boost
    /// becomes -1.25.
    /// </summary>
    public float SpeedBoostModifier => _speedBoostModifier * (_controlsAreInverted ? -1 : 1);

    public float MassModifier => _massModifier;
    
    public bool IsUsingBulletTime { get; private set; }

    public float BulletTimeSpeedMultiplier
    {
        get
        {
            if (!IsUsingBulletTime) return 1f;

            // Twice the compensation that BulletTimeBaseMultiplier gives; if BulletTimeTimescale
            // were 0.5, this would return 4.
            return 2f / TimeScaleManager.BulletTimeTimescale;
        }
    }
    
    public float BulletTimeBaseMultiplier
    {
        get
        {
            if (!IsUsingBulletTime) return 1f;
            
            // Undoes the bullet-time timescale; if it were 0.5, this would return 2.
            return 1f / TimeScaleManager.BulletTimeTimescale;
        }
    }

    /// <summary>
    /// Stack count per type. A type has a key only while it is applied, and the cancellation checks
    /// rely on that.
    /// </summary>
    private readonly Dictionary<PowerUpType, int> activeStacks = new();

    public event SpeedBoostStatusChanged OnSpeedBoostStatusChanged;
    public event WeightModifiedByPowerUp OnWeightModifiedByPowerUp;
    
    /// <summary>
    /// Static, so listeners hear bullet time from any player's handler without holding a reference
    /// to it.
    /// </summary>
    public static System.Action<PlayerPowerUpHandler, bool> BulletTimeStarted;
    public static System.Action<PlayerPowerUpHandler, float> BulletTimeRemoved;
    public event FlameTrailPowerUpUpdated OnFlameTrailPowerUpUpdated;
    public event AttractRepelPowerUpUpdated OnAttractRepelPowerUpUpdated;
    
    /// <summary>
    /// This property and the next two all read the same Sharp flag.
    /// </summary>
    public bool DashCanDamageOtherPlayers => _sharpPowerUpActive;
    public bool AnyCollisionCanDamageOtherPlayers => _sharpPowerUpActive;
    public bool SharpPowerUpActive => _sharpPowerUpActive;
    public event SharpPowerUpUpdated OnSharpPowerUpUpdated;

    public bool InvincibilityPowerUpActive => _invincibilityPowerUpActive;
    public event InvincibilityPowerUpUpdated OnInvincibilityPowerUpUpdated;

    public bool ChargedDashPowerUpActive => _chargedDashPowerUpActive;
    public event ChargedDashPowerUpUpdated OnChargedDashPowerUpUpdated;

    /// <summary>
    /// Each stack adds or subtracts 25 percent, with a floor of 0.1. Two SpeedBoost stacks give
    /// 1.5, two SlowDown stacks give 0.5, and zero stacks gives the neutral 1.
    /// </summary>
    private void SetSpeedBoostModifier(int stacks, bool isSpeedBoostElseSlowDown) =>
        _speedBoostModifier = Mathf.Max(0.1f, 1f + stacks * 0.25f * (isSpeedBoostElseSlowDown ? 1 : -1));

    /// <summary>
    /// Raised with the player and the already-active type that the new pickup cancels.
    /// </summary>
    public static Action<PlayerMovement, PowerUpType> PlayerPowerUpCancelledOut; 

    public void Initialize(PlayerMovement playerMovement)
    {
        // Only the first call takes effect; later calls keep the original player.
        if (_playerMovement == null)
        {
            _playerMovement = playerMovement;
        }
    }

    public int HowManyInstanceOfGivenPowerUpDoesPlayerHaveEquipped(PowerUpType powerUp)
    {
        if (!activeStacks.ContainsKey(powerUp)) return 0;

        return activeStacks[powerUp];
    }

    public void ApplyPowerUpEffect(PowerUpData powerUp)
    {
        // The when clauses are tested before default, so a type whose opposite is active never
        // reaches stacking or the effect switch.
        switch (powerUp.Type)
        {
            case PowerUpType.SpeedBoost when activeStacks.ContainsKey(PowerUpType.SlowDown):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.SlowDown);
                return;
            case PowerUpType.SlowDown when activeStacks.ContainsKey(PowerUpType.SpeedBoost):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.SpeedBoost);
                return;

            case PowerUpType.Grow when activeStacks.ContainsKey(PowerUpType.Shrink):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.Shrink);
                return;
            case PowerUpType.Shrink when activeStacks.ContainsKey(PowerUpType.Grow):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.Grow);
                return;
            
            case PowerUpType.AttractBullets when activeStacks.ContainsKey(PowerUpType.RepelBullets):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.RepelBullets);
                return;
            case PowerUpType.RepelBullets when activeStacks.ContainsKey(PowerUpType.AttractBullets):
                PlayerPowerUpCancelledOut?.Invoke(_playerMovement, PowerUpType.AttractBullets);
                return;

            
            default:
                // The first pickup sets one stack. Later pickups add a stack until MaxStacks is
                // reached, after which the pickup is ignored and no effect fires. For example, a
                // second Grow with maxStacks 1 only logs.
                if (!activeStacks.ContainsKey(powerUp.Type))
                {
                    activeStacks[powerUp.Type] = 1;
                }
                else
                {
                    if (activeStacks[powerUp.Type] >= powerUp.MaxStacks)
                    {
                        Debug.Log($"max stacking already reached with stack of {activeStacks[powerUp.Type]}, {powerUp.MaxStacks}");
                        return;
                    }
                    
                    activeStacks[powerUp.Type]++;
                }
                break;
        }

        // Runs for every accepted stack, so effect events fire again each time a stack is added.
        switch (powerUp.Type)
        {
            case PowerUpType.SpeedBoost:
                SetSpeedBoostModifier(activeStacks[PowerUpType.SpeedBoost], true);
                OnSpeedBoostStatusChanged?.Invoke(SpeedBoostStatus.Fast);
                break;
            case PowerUpType.SlowDown:
                SetSpeedBoostModifier(activeStacks[PowerUpType.SlowDown], false);
                OnSpeedBoostStatusChanged?.Invoke(SpeedBoostStatus.Slow);
                break;
            case PowerUpType.InvertControls:
                _controlsAreInverted = true;
                break;
            case PowerUpType.Grow:
                // Grow and Shrink set fixed values whatever the stack count. The event passes the
                // mass, a scale factor and whether the size increases.
                _massModifier = 3.5f;
                OnWeightModifiedByPowerUp?.Invoke(_massModifier, 1.5f, true);
                break;
            case PowerUpType.Shrink:
                _massModifier = 0.25f;
                OnWeightModifiedByPowerUp?.Invoke(_massModifier, 0.5f, false);
                break;
            case PowerUpType.BulletTime:
                IsUsingBulletTime = true;
                BulletTimeStarted?.Invoke(this, true);
                break;
            case PowerUpType.FlameTrail:
                OnFlameTrailPowerUpUpdated?.Invoke(true);
                break;
            case PowerUpType.AttractBullets:
                OnAttractRepelPowerUpUpdated?.Invoke(true, true);
                break;
            case PowerUpType.RepelBullets:
                OnAttractRepelPowerUpUpdated?.Invoke(true, false);
                break;
            case PowerUpType.Sharp:
                _sharpPowerUpActive = true;
                OnSharpPowerUpUpdated.Invoke(true);
                break;
            case PowerUpType.HealthBoost:
                var health = _playerMovement.GetComponent<PlayerHealth>();

                if (health != null)
                {
                    // Below 4 maximum health, it raises the maximum by one and heals one; at 4 or
                    // more, it heals one only if not already full. For example, max 3 and current
                    // 2 become max 4 and then a heal of 1.
                    if (health.MaxHealth < 4)
                    {
                        health.SetMaxHealth(health.MaxHealth + 1);
                        
                        health.Heal(1);
                    }
                    else if (health.CurrentHealth < health.MaxHealth)
                    {
                        health.Heal(1);
                    }
                }
                break;
            case PowerUpType.Invincibility:
                _invincibilityPowerUpActive = true;
                OnInvincibilityPowerUpUpdated?.Invoke(true);
                break;
            case PowerUpType.ChargedDash:
                _chargedDashPowerUpActive = true;
                OnChargedDashPowerUpUpdated?.Invoke(true);
                break;
        }
    }

    public void RemovePowerUpEffect(PowerUpType powerUpType)
    {
        // Removes every stack of the type at once, not just one.
        if (activeStacks.ContainsKey(powerUpType)) activeStacks.Remove(powerUpType);

        switch (powerUpType)
        {
            case PowerUpType.SpeedBoost:
            case PowerUpType.SlowDown:
                // Both speed types reset to the neutral modifier of 1.
                SetSpeedBoostModifier(0, true);
                OnSpeedBoostStatusChanged?.Invoke(SpeedBoostStatus.Normal);
                break;
            case PowerUpType.InvertControls:
                _controlsAreInverted = false;
                break;
            case PowerUpType.Grow:
            case PowerUpType.Shrink:
                _massModifier = 1f;
                // The last argument is true when Shrink ends, since the player returns to a larger
                // size.
                OnWeightModifiedByPowerUp?.Invoke(_massModifier, 1f, powerUpType == PowerUpType.Shrink);
                break;
            case PowerUpType.BulletTime:
                // Fired before IsUsingBulletTime is cleared, so listeners receive the active base
                // multiplier rather than 1.
                BulletTimeRemoved?.Invoke(this, BulletTimeBaseMultiplier);
                IsUsingBulletTime = false;
                break;
            case PowerUpType.FlameTrail:
                OnFlameTrailPowerUpUpdated?.Invoke(false);
                break;
            case PowerUpType.AttractBullets:
                OnAttractRepelPowerUpUpdated?.Invoke(false, true);
                break;
            case PowerUpType.RepelBullets:
                OnAttractRepelPowerUpUpdated?.Invoke(false, false);
                break;
            case PowerUpType.Sharp:
                _sharpPowerUpActive = false;
                OnSharpPowerUpUpdated.Invoke(false);
                break;
            case PowerUpType.Invincibility:
                _invincibilityPowerUpActive = false;
                OnInvincibilityPowerUpUpdated?.Invoke(false);
                break;
            case PowerUpType.ChargedDash:
                _chargedDashPowerUpActive = false;
                OnChargedDashPowerUpUpdated?.Invoke(false);
                break;
        }
    }
    
    public delegate void SpeedBoostStatusChanged(SpeedBoostStatus speedBoostStatus);
    public delegate void WeightModifiedByPowerUp(float massModifier, float scaleModifier, bool sizeIncrease);
    public delegate void FlameTrailPowerUpUpdated(bool enable);
    public delegate void AttractRepelPowerUpUpdated(bool enable, bool isAttracting);
    public delegate void SharpPowerUpUpdated(bool enable);
    public delegate void InvincibilityPowerUpUpdated(bool enable);
    public delegate void ChargedDashPowerUpUpdated(bool enable);
}
