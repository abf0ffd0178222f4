/*
 * Gives a bullet randomized speed and lifetime multipliers that apply only while the game
 * difficulty is above 1. Update rerolls on a timer when an interval is set and then overwrites the
 * caller's speed and lifetime from the stored originals, so multipliers never compound. With no
 * interval, rerolls come only from the constructor and TriggerManualReroll.
 */
using UnityEngine;

public class DifficultyStatBooster
{
    private readonly bool _scaleSpeed;
    private readonly float _minSpeedMultiplier;
    private readonly float _maxSpeedMultiplier;

    private readonly bool _scaleLifetime;
    private readonly float _minLifetimeMultiplier;
    private readonly float _maxLifetimeMultiplier;

    /// <summary>
    /// Zero or less turns off timed rerolls and enables TriggerManualReroll.
    /// </summary>
    private readonly float _rerollIntervalSeconds;
    private readonly float _originalBulletSpeed;
    private readonly float _originalBulletLifetime;

    private float _timeSinceLastReroll;
    private float _currentSpeedMultiplier = 1f;
    private float _currentLifetimeMultiplier = 1f;

    public DifficultyStatBooster(
        bool scaleSpeed,
        float minSpeedMultiplier,
        float maxSpeedMultiplier,
        bool scaleLifetime,
        float minLifetimeMultiplier,
        float maxLifetimeMultiplier,
        float rerollIntervalSeconds,
        float originalBulletSpeed,
        float originalBulletLifetime)
    {
        _scaleSpeed = scaleSpeed;
        _minSpeedMultiplier = minSpeedMultiplier;
        _maxSpeedMultiplier = maxSpeedMultiplier;

        _scaleLifetime = scaleLifetime;
        _minLifetimeMultiplier = minLifetimeMultiplier;
        _maxLifetimeMultiplier = maxLifetimeMultiplier;

        _rerollIntervalSeconds = rerollIntervalSeconds;

        _originalBulletSpeed = originalBulletSpeed;
        _originalBulletLifetime = originalBulletLifetime;

        RerollMultipliers();
    }

    public void Update(float deltaTime, ref float currentSpeed, ref float currentLifetime)
    {
        if (_rerollIntervalSeconds > 0)
        {
            _timeSinceLastReroll += deltaTime;
            if (_timeSinceLastReroll >= _rerollIntervalSeconds)
            {
                RerollMultipliers();
                // Resets to zero rather than subtracting, so any overshoot past the interval is
                // dropped.
                _timeSinceLastReroll = 0f;
            }
        }

        ApplyScaling(ref currentSpeed, ref currentLifetime);
    }

    private void RerollMultipliers()
    {
        float difficulty = DifficultyScaler.GameDifficultyMultiplier;

        // At difficulty 1 or below, both multipliers fall back to 1, so scaled values equal the
        // originals.
        if (difficulty > 1f)
        {
            _currentSpeedMultiplier = _scaleSpeed
                ? Random.Range(_minSpeedMultiplier, _maxSpeedMultiplier)
                : 1f;

            _currentLifetimeMultiplier = _scaleLifetime
                ? Random.Range(_minLifetimeMultiplier, _maxLifetimeMultiplier)
                : 1f;
        }
        else
        {
            _currentSpeedMultiplier = 1f;
            _currentLifetimeMultiplier = 1f;
        }
    }

    /// <summary>
    /// Recomputes from the originals each call: original speed 10 and a rolled 1.2 give 12 every
    /// frame, whatever the speed held before. A nonpositive original leaves that value untouched.
    /// </summary>
    private void ApplyScaling(ref float currentSpeed, ref float currentLifetime)
    {
        // The check below the if statements for a %-based scaling
        // for it not being 0 (not initialized) doesn't really matter
        // if something would initialized with a speed/lifetime of 0

        if (_scaleSpeed && _originalBulletSpeed > 0)
            currentSpeed = _originalBulletSpeed * _currentSpeedMultiplier;

        if (_scaleLifetime && _originalBulletLifetime > 0)
            currentLifetime = _originalBulletLifetime * _currentLifetimeMultiplier;
    }

    public void TriggerManualReroll()
    {
        // Only manual mode rerolls here; with a timer running this call does nothing.
        if (_rerollIntervalSeconds <= 0)
        {
            RerollMultipliers();
        }
    }
}
