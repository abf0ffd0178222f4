/*
 * An abstract serializable bundle of inspector-set bullet properties, plus a delay applied after
 * an external fire finishes. Only the delay is difficulty-scaled. ApplyDifficultyAdjustments must
 * run before DelayAfterFinishingSeconds is read; otherwise the getter returns the starting value
 * of 1 rather than the configured delay.
 */
using System;
using UnityEngine;

/// <summary>
/// This class bundles all the necessary parameters to allow a ship to externally fire a bullet. 
/// </summary>
[Serializable]
public abstract class ExternalFireParams
{
    [Header("External Fire Delay Once Done")]
    [SerializeField] private float _delayAfterFinishingSeconds = 1f;
    
    /// <summary>
    /// This holds the delay that is actually exposed, and only ApplyDifficultyAdjustments sets it.
    /// </summary>
    private float _delayAfterFinishingSeconds_DifficultyScaled = 1f;
    
    [Header("Bullet Props")]
    [SerializeField] private bool _ignoreDifficulty = false;
    [SerializeField] private BulletType _bulletType;
    /// <summary>
    /// Damage, speed, knockback and self-destruct time are passed through unchanged with -1 as
    /// their inspector default. The Min(-1) attribute keeps speed from going below that.
    /// </summary>
    [SerializeField] private int _bulletDamage = -1;
    [SerializeField, Min(-1)] float _bulletSpeed = -1;
    /// <summary>
    /// Min(0) keeps this speed spread non-negative in the inspector.
    /// </summary>
    [SerializeField, Min(0)] float _randomizeIndividualBulletSpeedPlusOrMinusThisValue = 0;
    [SerializeField] float _bulletKnockbackForce = -1;
    [SerializeField] float _timeSecondsBeforeSelfDestruct = -1f;
    [SerializeField] bool _isExplosive;

    public float DelayAfterFinishingSeconds => _delayAfterFinishingSeconds_DifficultyScaled;
    public bool IgnoreDifficulty => _ignoreDifficulty;
    public BulletType BulletType => _bulletType;
    public int BulletDamage => _bulletDamage;
    public float BulletSpeed => _bulletSpeed;
    public float RandomizeIndividualBulletSpeedPlusOrMinusThisValue => _randomizeIndividualBulletSpeedPlusOrMinusThisValue;

    public float BulletKnockbackForce => _bulletKnockbackForce;

    public float TimeSecondsBeforeSelfDestruct => _timeSecondsBeforeSelfDestruct;

    public bool IsExplosive => _isExplosive;
    
    /// <summary>
    /// The method is virtual so subclasses can scale their own fields. An override must still call
    /// the base for the delay to be scaled.
    /// </summary>
    public virtual void ApplyDifficultyAdjustments()
    {
        // With IgnoreDifficulty set, the raw delay is copied. Otherwise
        // DifficultyScaler.InvertedScaleWithDampen derives it from the configured value.
        _delayAfterFinishingSeconds_DifficultyScaled = IgnoreDifficulty ? _delayAfterFinishingSeconds : DifficultyScaler.InvertedScaleWithDampen(_delayAfterFinishingSeconds);
    }
}
