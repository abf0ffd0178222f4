/*
 * Holds one spawn's settings for a pooled non-player object. NonPlayerObject.Configure calls
 * ApplyCustomData, which hands this same instance to the object's health, damage source and
 * movement components, and each of them reads the getters it needs. Configure also reads UseLight
 * itself.
 */
using Mole.AudioManagement;
using UnityEngine;

[System.Serializable]
public class NonPlayerObjectSpawningCustomData
{
    [Header("Sprite Rend Values (TODO, NOT USED)")]
    [SerializeField] private Color _spriteRendColor = Color.white;
    [SerializeField] private bool _useCustomSpriteColor;
    /// <summary>
    /// NonPlayerObject.Configure reads this value and turns the object's light on or off to match
    /// it.
    /// </summary>
    [SerializeField] private bool _useLight;

    public Color SpriteRendColor => _spriteRendColor;
    public bool UseLight => _useLight;

    [Header("NonPlayerHealth Values")]
    [SerializeField] private int _maxHealth = 3;
    public int MaxHealth { get => _maxHealth; }

    [SerializeField] private int _playerPointsScoredForDefeatingThisHealth = 0;  // 0 means default rules of scoring (score points scored when hit = damage amount)
    [SerializeField] private bool _playerEarnPointsForAnyDamageDealt;

    public int PlayerPointsScoredForDefeatingThisHealth { get => _playerPointsScoredForDefeatingThisHealth; }
    public bool PlayerEarnPointsForAnyDamageDealt { get => _playerEarnPointsForAnyDamageDealt; }

    [SerializeField] private HealthDefeatZoneInteraction _myHealthDefeatZoneInteraction = HealthDefeatZoneInteraction.OneOptionForBeingDefeated;
    public HealthDefeatZoneInteraction MyHealthDefeatZoneInteraction => _myHealthDefeatZoneInteraction;

    [SerializeField] private bool _isExplosive = false;
    public bool IsExplosive => _isExplosive;

    [Header("Delayed Defeat Values")]
    [SerializeField] private bool _useDelayedDefeat = false;
    public bool UseDelayedDefeat => _useDelayedDefeat;

    [SerializeField] private float _delayedDefeatTime = 3f;
    [SerializeField] private float _delayedDefeatSoundInterval = 0.5f;
    public float DelayedDefeatTime => _delayedDefeatTime;
    public float DelayedDefeatSoundInterval => _delayedDefeatSoundInterval;

    [SerializeField] private SoundType _delayedDefeatWarningSound = SoundType.ItemDebuff;
    public SoundType DelayedDefeatWarningSound => _delayedDefeatWarningSound;

    [Header("DamageSource Values")]
    [SerializeField] private int _damageAmount = 1;
    public int DamageAmount => _damageAmount;

    [SerializeField] private bool _canApplyKnockback = true;
    public bool CanApplyKnockback => _canApplyKnockback;

    [SerializeField] private DamageSourceKnockbackDirection _knockbackDirection;
    public DamageSourceKnockbackDirection KnockbackDirection => _knockbackDirection;

    [SerializeField] private float _knockbackForce = -1f;
    public float KnockbackForce => _knockbackForce;

    [Header("NonPlayerObjectMovement Values")]
    [SerializeField, Range(0f, 360f)] private float _startingDirectionAngle = 0f;
    /// <summary>
    /// Defaults to true, so a spawn picks a random angle from 0 to 360 unless this is cleared.
    /// </summary>
    [SerializeField] private bool _randomizeStartingDirectionAngle = true;
    /// <summary>
    /// Used both as the launch impulse and as the constant speed the movement keeps.
    /// </summary>
    [SerializeField] private float _forceMultiplier = 10f;
    /// <summary>
    /// These have no serialization and no setters, so every instance gives a mass of 2.5 and a
    /// linear damping of 2.
    /// </summary>
    private float _massRigidbody = 2.5f;
    private float _linearDampingRigidbody = 2f;
    public float StartingDirectionAngle => _startingDirectionAngle;
    public bool RandomizeStartingDirectionAngle => _randomizeStartingDirectionAngle;
    public float ForceMultiplier => _forceMultiplier;
    public float MassRigidbody => _massRigidbody;
    public float LinearDampingRigidbody => _linearDampingRigidbody;

    /// <summary>
    /// Each target component is optional and is skipped when the object lacks it.
    /// </summary>
    public void ApplyCustomData(NonPlayerObject nonPlayerObject)
    {
        // apply the custom data to the non player object
        if (nonPlayerObject.Health != null)
        {
            nonPlayerObject.Health.ApplyNonPlayerObjectCustomData(this);
        }

        if (nonPlayerObject.DamageSource != null)
        {
            nonPlayerObject.DamageSource.ApplyNonPlayerObjectCustomData(this);
        }

        if (nonPlayerObject.NonPlayerMovement != null)
        {
            // Movement goes last: it stops any pending launch and queues a new one with these
            // values, so the object is relaunched after Configure.
            nonPlayerObject.NonPlayerMovement.ApplyNonPlayerObjectCustomData(this);
        }
    }
}
