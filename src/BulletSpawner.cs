using System;
using System.Collections;
using Mole.AudioManagement;
using UnityEngine;

/// <summary>
/// Base for enemy turrets that fire on their own timer, or whose aim and firing are driven by a
/// MultiSpawnerController once one is assigned.
/// </summary>
public abstract class BulletSpawner<ExternalFireParamsChildClass> : NonPlayerObject, IRotatableSpawner
{
    // Difficulty Properties section - "Damage", "Speed", "FireInterval", and corrosponding Cadence
    [Header("Bullets & Spawner Props")]
    [SerializeField] private bool _ignoreDifficulty; // we want to be ignoring difficulty for SOME shots for the spawner, such as homing, exploding, certain homing/exploding, etc.
    [Header("Bullet Props")] 
    [SerializeField] private BulletType _bulletType;
    /// <summary>
    /// Values of -1 are passed through to the bullet pool unchanged; zero or negative damage also
    /// skips difficulty scaling.
    /// </summary>
    [SerializeField] private int _bulletDamage = -1;
    [SerializeField, Min(-1f)] private float _bulletSpeed = -1f;
    [SerializeField, Min(0f)] private float _randomizeIndividualBulletSpeedPlusOrMinusThisValue;
    [SerializeField] private float _bulletKnockbackForce = -1f;
    [SerializeField] private float _timeSecondsBeforeSelfDestruct = -1f;
    [SerializeField] private bool _isExplosive;
    [SerializeField, Range(0f, 1f), Tooltip("Chance to convert standard/piercing bullets to homing at difficulty 0.5")] private float _homingConversionChanceAtMinDifficulty = 0.0f;
    /// <summary>
    /// Rewritten in Start, on every difficulty change and when a boss applies its fire params, and
    /// always used in place of _bulletDamage when firing.
    /// </summary>
    private int _bulletDamage_DifficultyScaled = -1;
    
    // Cadence Scaling Properties Section
    [Header("Cadence Scaling Settings")]
    [SerializeField, Tooltip("Enable bullet count scaling based on difficulty (supported spawners only)")] 
    private bool _enableCadenceScaling = false;
    
    // Mutation Properties Section
    [Header("Pattern Mutation Settings")]
    [SerializeField, Tooltip("If false, mutations will NEVER occur regardless of difficulty. Threshold is 0.7 difficulty.")] 
    private bool _allowMutations = true;
    
    [SerializeField, Range(0f, 1f), Tooltip("Chance to convert standard/piercing bullets to homing at difficulty 1.0")] 
    private float _homingConversionChanceAtMidDifficulty = 0.1f;
    
    [SerializeField, Range(0f, 1f), Tooltip("Chance to convert standard/piercing bullets to homing at difficulty 1.5")] 
    private float _homingConversionChanceAtMaxDifficulty = 0.3f;
    
    [SerializeField, Tooltip("Enable random angle jitter for individual bullets")] 
    private bool _enableAngleJitter = true;
    
    [SerializeField, Range(0f, 45f), Tooltip("Maximum degrees to randomly offset each bullet's angle (±this value)")] 
    private float _angleJitterMaxDegrees = 5f;
    
    [SerializeField, Tooltip("Enable random speed jitter for individual bullets")] 
    private bool _enableSpeedJitter = true;
    
    [SerializeField, Range(0f, 0.5f), Tooltip("Maximum percentage to randomly offset each bullet's speed (±this value)")] 
    private float _speedJitterMaxPercentage = 0.15f;
    
    [SerializeField, Range(1, 20), Tooltip("Re-roll mutations every N spawn cycles")] 
    private int _spawnCyclesBeforeReroll = 5;

    [SerializeField, Range(0.5f, 1f), Tooltip("Bullet count multiplier at difficulty 0.5 (minimum difficulty)")]
    private float _minCadenceMultiplier = 0.8f;
    
    [SerializeField, Range(1f, 2.5f), Tooltip("Bullet count multiplier at difficulty 1.5 (maximum difficulty)")]
    private float _maxCadenceMultiplier = 1.5f;
    
    // Difficulty Stat Boosts Section - "Speed" and "Lifetime"
    [Header("Difficulty Stat Boost Settings")]
    [SerializeField, Tooltip("Enable random speed scaling at high difficulty")] 
    private bool _scaleSpeed = false;
    [SerializeField, Range(0.8f, 1.5f), Tooltip("Minimum speed multiplier at high difficulty")]
    private float _minSpeedMultiplier = 0.8f;
    [SerializeField, Range(0.8f, 1.5f), Tooltip("Maximum speed multiplier at high difficulty")]
    private float _maxSpeedMultiplier = 1.3f;
    
    [SerializeField, Tooltip("Enable random lifetime scaling at high difficulty")] 
    private bool _scaleLifetime = false;
    [SerializeField, Range(0.8f, 1.5f), Tooltip("Minimum lifetime multiplier at high difficulty")]
    private float _minLifetimeMultiplier = 0.9f;
    [SerializeField, Range(0.8f, 1.5f), Tooltip("Maximum lifetime multiplier at high difficulty")]
    private float _maxLifetimeMultiplier = 1.2f;
    
    [SerializeField, Tooltip("How often to re-roll speed/lifetime multipliers (seconds). 0 = every spawn cycle")]
    private float _statBoostRerollIntervalSeconds = 5f;
    
    [SerializeField] private float _fireIntervalMs = 1000f;
    
    // Bullet Spawning Section - set positions, rotation, cooldown handling, etc.
    [SerializeField, Range(0f, 8f)] private float _offsetBulletStartPositionFromSpawnerCenter = 0.7f;
    
    [SerializeField] private bool _allowRotationForFireDirection = true;
    
    // Spawner Functionality Section
    [Header("Spawner Functionality Props")]
    private MultiSpawnerController _multiSpawnerBossControllingThisSpawner;
    private float _timeLastFireBulletSoundWasTriggered = -1;
    
    // Difficulty and Timers Section
    protected bool IgnoreDifficulty => _ignoreDifficulty;

    /// <summary>
    /// Set in Start and on difficulty change; without difficulty it equals _fireIntervalMs.
    /// </summary>
    private float _fireIntervalMs_DifficultyScaled;
    
    /// <summary>
    /// Counts down in milliseconds and is reset to the scaled interval after each shot, so the
    /// first shot waits one full interval.
    /// </summary>
    private float _timeBeforeNextFireMs = 0;
    /// <summary>
    /// Shared by all spawners, but each instance keeps its own last-trigger time, so this limits
    /// one spawner to one shot sound per 0.2 seconds.
    /// </summary>
    private static readonly float _fireBulletSoundCooldownMaxTime = 0.20f;

    private float _bulletSpawnedVisualDelayTimer = 0;
    /// <summary>
    /// Public so a boss controller can start the same post-fire delay on its own timer.
    /// </summary>
    public static readonly float BulletSpawnedVisualDelayMaxTime = 0.1f;
    
    // Mutation System
    private BulletPatternMutator _patternMutator;
    
    // Stat Booster System
    private DifficultyStatBooster _statBooster;
    
    // Cadence Scaler System Helper
    private SpawnerCadenceScaler _cadenceScaler;
    
    protected abstract void SpawnBullets();

    protected MultiSpawnerController MultiSpawnerBossControllingThisSpawner => _multiSpawnerBossControllingThisSpawner;
    
    /// <summary>
    /// Returns the angle the spawner will fire at, so the boss can aim before firing; returns 0 if
    /// another controller calls.
    /// </summary>
    public abstract float ExternalMultiSpawnerTriggeringPrepForFutureSpawn(MultiSpawnerController multiSpawnerController, ExternalFireParamsChildClass fireParams);
    public abstract IEnumerator ExternalMultiSpawnerTriggeringBulletSpawnLogic(MultiSpawnerController multiSpawnerController, ExternalFireParamsChildClass fireParams);

    /// <summary>
    /// When a boss controls this spawner, the boss decides whether rotation follows the fire
    /// direction.
    /// </summary>
    protected bool AllowRotationForFireDirection => _multiSpawnerBossControllingThisSpawner ? _multiSpawnerBossControllingThisSpawner.AllowRotationForFireDirection : _allowRotationForFireDirection;
    
    protected override void Start()
    {
        base.Start();
    
        // Fire angle is stored 90 degrees ahead of the transform rotation, so 90 is taken off
        // before rotating.
        if (AllowRotationForFireDirection)
            RotateSpawnerInstant(TargetFireAngle - 90f);
        
        // Uses the same formula as ReapplyDifficultyAdjustments; change both together.
        _fireIntervalMs_DifficultyScaled = _ignoreDifficulty ? _fireIntervalMs : DifficultyScaler.InvertedScaleWithDampen(_fireIntervalMs, 0.75f, 0.5f, 1.5f);
        _timeBeforeNextFireMs = _fireIntervalMs_DifficultyScaled;
        
        ApplyDifficultyScaledDamage();
        
        // The inspector clamps to 0 or more, but fire params or script code may still set a
        // negative offset.
        if (_offsetBulletStartPositionFromSpawnerCenter < 0f)
            _offsetBulletStartPositionFromSpawnerCenter = 0f;
        
        // Init stat booster system
        if (_scaleSpeed || _scaleLifetime)
        {
            _statBooster = new DifficultyStatBooster(
                _scaleSpeed,
                _minSpeedMultiplier,
                _maxSpeedMultiplier,
                _scaleLifetime,
                _minLifetimeMultiplier,
                _maxLifetimeMultiplier,
                _statBoostRerollIntervalSeconds,
                _bulletSpeed,
                _timeSecondsBeforeSelfDestruct
            );
        }
        
        // Init bullet count scaler system helper
        if (_enableCadenceScaling && SupportsCadenceScaling)
        {
            int baseCadenceValue = GetCadenceBaseValue();
            // A base of 0 or less means the subclass reports no bullet count, so no scaler is
            // built.
            if (baseCadenceValue > 0)
            {
                int minimumCadenceValue = GetCadenceMinimumValue();
                _cadenceScaler = new SpawnerCadenceScaler(
                    baseCadenceValue,
                    minimumCadenceValue,
                    _minCadenceMultiplier,
                    _maxCadenceMultiplier
                );
                // Applied once here because the difficulty event fires only when difficulty
                // changes, not at start.
                ApplyCadenceScaling();
            }
        }
        else if (_enableCadenceScaling && !SupportsCadenceScaling)
        {
            Debug.LogWarning(gameObject.name + " has cadence scaling enabled, but this spawner type does not support bullet count scaling.");
        }
        
        // Unsubscribed in OnDestroy; a destroyed spawner left subscribed would still be called on
        // difficulty changes.
        LevelTimer.OnDifficultyChangedViaTimeElapsed += ReapplyDifficultyAdjustments;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        LevelTimer.OnDifficultyChangedViaTimeElapsed -= ReapplyDifficultyAdjustments;
    }

    protected override void Update()
    {
        // A boss drives firing through coroutines, so the local timer and base update are skipped
        // entirely.
        if (_multiSpawnerBossControllingThisSpawner != null)
            return;
        
        base.Update();
        
        if (LevelManager.Instance.MovementIsFrozen || !CanFire)
            return;
        
        // Update stat booster (reroll merged stats if needed)
        _statBooster?.Update(Time.deltaTime, ref _bulletSpeed, ref _timeSecondsBeforeSelfDestruct);
        
        // Manage bullet spawned visual delay timer
        if (_bulletSpawnedVisualDelayTimer > 0)
            _bulletSpawnedVisualDelayTimer -= Time.deltaTime;
        
        // Fire logic
        _timeBeforeNextFireMs -= Time.deltaTime * 1000f;

        // After a long frame the timer is reset rather than carrying the overshoot forward, so at
        // most one volley fires per frame.
        if (_timeBeforeNextFireMs <= 0f)
        {
            // Reads the local field, not AllowRotationForFireDirection; this branch only runs
            // without a boss, where both match.
            if (_allowRotationForFireDirection)
            {
                RotateSpawnerInstantToTargetAngle(false); // fire angle - quickly rotate right away, no lerping to make it more accurate in case a lot of fountain fire happens, etc.
                VisualsHandler?.CheckForMirroringSprite();
            }
            
            SpawnBullets();
            
            // Holds off smooth rotation for 0.1 seconds so the sprite does not visibly swing
            // straight after the instant snap.
            _bulletSpawnedVisualDelayTimer = BulletSpawnedVisualDelayMaxTime;
            _timeBeforeNextFireMs = _fireIntervalMs_DifficultyScaled;
        }
        
        if (_allowRotationForFireDirection && _bulletSpawnedVisualDelayTimer <= 0f) // bug seems (visually) after firing bullets, we can use a delayed rotation lerp cooldown to reduce bug. We use cooldown vs. delaying the rotation here to keep rotation snappy. Now issue of instantly rotating to target angle on fire but lerping to target angle visually for cosmetic purposes/issue
        {
            SmoothlyRotateToTargetAngle(); // visual - smoothly rotate after firing to visually match the target fire angle
            VisualsHandler?.CheckForMirroringSprite();
        }
    }

    /// <summary>
    /// Called by LevelTimer whenever difficulty changes over time.
    /// </summary>
    private void ReapplyDifficultyAdjustments()
    {
        _fireIntervalMs_DifficultyScaled = _ignoreDifficulty ? _fireIntervalMs : DifficultyScaler.InvertedScaleWithDampen(_fireIntervalMs, 0.75f, 0.5f, 1.5f);
        ApplyDifficultyScaledDamage();
        // Cadence is worked out again from the scaler's stored base, not from the already scaled
        // count, so repeated changes do not build on each other.
        ApplyCadenceScaling(); // Recalculate cadence when difficulty changes
    }

    /// <summary>
    /// Damage is set in steps, not scaled smoothly: multiplier up to 1.1 gives 1, 1.5 or more gives
    /// 3, anything between gives 2, whatever the set damage.
    /// </summary>
    private void ApplyDifficultyScaledDamage()
    {
        if (_ignoreDifficulty)
        {
            _bulletDamage_DifficultyScaled = _bulletDamage;
            return;
        }

        if (_bulletDamage <= 0)
        {
            _bulletDamage_DifficultyScaled = _bulletDamage;
            return;
        }

        float difficultyMultiplier = DifficultyScaler.GameDifficultyMultiplier;

        if (difficultyMultiplier <= 1.1f)
            _bulletDamage_DifficultyScaled = 1;
        else if (difficultyMultiplier >= 1.5f)
            _bulletDamage_DifficultyScaled = 3;
        else
            _bulletDamage_DifficultyScaled = 2;
    }
    
    private bool CanFire => IsToggledOn();

    protected virtual float TargetFireAngle => _multiSpawnerBossControllingThisSpawner
        ? ( _multiSpawnerBossControllingThisSpawner.transform.eulerAngles.z + 90f)
        : ( transform.eulerAngles.z + 90f);

    /// <summary>
    /// Turns a fire angle back into a transform rotation: normally minus 90, and minus 180 when the
    /// burst sprite adjustment is requested.
    /// </summary>
    private float TargetFireAngleToUse(bool burstExternalTriggerAngleAdjust = false) => TargetFireAngle - (burstExternalTriggerAngleAdjust ? 180 : 90); // 180 is for burst external trigger sprite issue mitigation

    private float CurrentAngle => _multiSpawnerBossControllingThisSpawner
        ? _multiSpawnerBossControllingThisSpawner.transform.eulerAngles.z
        : transform.eulerAngles.z;

    protected void SmoothlyRotateToTargetAngle(bool faster = false, bool burstExternalTriggerAngleAdjust = false, bool overrideTargetFireAngle = false, float overrideForTargetFireAngle = 0f)
    {
        // Turns at 360 degrees per second, or 1080 when faster; at 60 fps that is 6 or 18 degrees
        // per frame.
        float angle = Mathf.MoveTowardsAngle(CurrentAngle, overrideTargetFireAngle ? overrideForTargetFireAngle : TargetFireAngleToUse(burstExternalTriggerAngleAdjust), 360 * Time.deltaTime * (faster ? 3 : 1));
        RotateSpawnerInstant(angle);
    }

    public void SmoothlyRotateToTargetMultiSpawnerAccess(MultiSpawnerController multiSpawnerController, float targetFireAngle)
    {
        // This method allows multi-spawner to smoothly rotate child spawners (burst direction, etc.) using a target angle provided by the multi-spawner
        
        if (multiSpawnerController != _multiSpawnerBossControllingThisSpawner)
            return;
        
        // The boss gives a fire angle, so 90 is taken off to get its rotation.
        SmoothlyRotateToTargetAngle(false, false, true, targetFireAngle - 90f); // custom angle from multi spawner, and skip 180 burst-angle adjust
    }
    
    protected void RotateSpawnerInstant(float angle)
    {
        // When a boss controls this spawner, the boss transform is rotated instead of this one.
        if (_multiSpawnerBossControllingThisSpawner)
        {
            _multiSpawnerBossControllingThisSpawner.transform.rotation = Quaternion.Euler(0, 0, angle);
        
            return;
        }
        
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    protected void RotateSpawnerInstantToTargetAngle(bool burstExternalTriggerAngleAdjust)
    {
        RotateSpawnerInstant(TargetFireAngleToUse(burstExternalTriggerAngleAdjust));
    }
    

    // Fire Bullets under mutation logic

    /// <summary>
    /// Call this at the start of each spawn cycle so mutations can re-roll if needed.
    /// </summary>
    protected void NotifySpawnCycleStart()
    {
        // Lazy initialization of mutation system (after Start() has set _bulletType etc.)
        if (_patternMutator == null)
        {
            _patternMutator = new BulletPatternMutator(
                _allowMutations,
                
                _homingConversionChanceAtMinDifficulty, _homingConversionChanceAtMidDifficulty, _homingConversionChanceAtMaxDifficulty,
                
                _enableAngleJitter, _angleJitterMaxDegrees,
                _enableSpeedJitter, _speedJitterMaxPercentage,
                
                _spawnCyclesBeforeReroll);
        }
        
        // Trigger manual reroll (if interval is 0 or less, when timed rerolls are off)
        if (_statBooster != null && _statBoostRerollIntervalSeconds <= 0f)
        {
            _statBooster.TriggerManualReroll();
        }
        
        _patternMutator.OnSpawnCycleStart();
    }

    /// <summary>
    /// Call this at the end of each spawn cycle to update mutation counters.
    /// </summary>
    protected void NotifySpawnCycleEnd()
    {
        _patternMutator?.OnSpawnCycleEnd();
    }

    /// <summary>
    /// Fires a single bullet with optional mutations applied.
    /// Subclasses should call this instead of directly calling BulletPoolManager.
    /// </summary>
    protected void FireBullet(Vector2 position, Vector2 direction)
    {
        BulletType finalType = _bulletType;
        float finalSpeed = _bulletSpeed;
        Vector2 finalDirection = direction;

        // Mutations work on copies, so one bullet's homing, jitter or speed change never alters
        // the spawner's own fields.
        _patternMutator?.ApplyMutations(ref finalType, ref finalDirection, ref finalSpeed);

        GameObject bullet = GameManager.Instance.BulletPoolManager.GetBullet(
            finalType,
            finalDirection,
            _bulletDamage_DifficultyScaled,
            finalSpeed,
            _randomizeIndividualBulletSpeedPlusOrMinusThisValue,
            _bulletKnockbackForce,
            _timeSecondsBeforeSelfDestruct,
            _isExplosive,
            _ignoreDifficulty
        );

        // The offset follows the mutated direction, so jittered bullets start along their own
        // path.
        bullet.transform.position = position + finalDirection.normalized * _offsetBulletStartPositionFromSpawnerCenter;
    }

    protected Vector2 GetFireDirectionBasedOnSpawnerRotation() => ExtensionMethods.ConvertAngleDegreeFloatToVector2Direction(_multiSpawnerBossControllingThisSpawner ? _multiSpawnerBossControllingThisSpawner.transform.rotation.eulerAngles.z + 90f : transform.rotation.eulerAngles.z + 90);

    protected void TriggerBulletsFiredSound()
    {
        // The starting value of -1 means the first shot after load plays its sound at once.
        if (Time.time - _timeLastFireBulletSoundWasTriggered >= _fireBulletSoundCooldownMaxTime)
        {
            _timeLastFireBulletSoundWasTriggered = Time.time;
            
            if (_bulletType == BulletType.Standard)
                SoundManager.PlaySound(SoundType.ShootLaser, 1.0f);
            else // (_bulletType == BulletType.Piercing)
                SoundManager.PlaySound(SoundType.ShootLaser, 1.0f);
        }
    }

    public void AssignExternalMultiSpawnerController(MultiSpawnerController multiSpawnerController)
    {
        _multiSpawnerBossControllingThisSpawner = multiSpawnerController;
        // Rotation is reset because a boss-controlled spawner rotates the boss transform, not its
        // own.
        transform.rotation = Quaternion.identity; // to avoid issues when adding the child spawner to the multi spawner
        StartCoroutine(DelayAssignExternalMultiSpawnerVisuals()); // start a coroutine so we can wait for the next frame to do visual assignment with the multi spawner
    }

    /// <summary>
    /// Meant for assigning visuals from multi spawner controller to the burst direction spawner... for a REASON, the burst direction spawner sprite rotates but other sprite colors don't match parent.
    /// </summary>
    private IEnumerator DelayAssignExternalMultiSpawnerVisuals()
    {
        // Waits one frame so the boss's visuals are ready before they are copied.
        yield return null;
        MatchOtherNonPlayerObjectSharedMaterialAndVisuals(_multiSpawnerBossControllingThisSpawner);
    }

    /// <summary>
    /// Replaces this spawner's inspector bullet values and scales the new damage at once.
    /// </summary>
    protected void ApplyHighLevelExternalFireParamsValues(ExternalFireParams fireParams)
    {
        if (fireParams == null)
            return;
        
        _ignoreDifficulty = fireParams.IgnoreDifficulty;
        _bulletType = fireParams.BulletType;
        _bulletDamage = fireParams.BulletDamage;
        _bulletSpeed = fireParams.BulletSpeed;
        _randomizeIndividualBulletSpeedPlusOrMinusThisValue = fireParams.RandomizeIndividualBulletSpeedPlusOrMinusThisValue;
        _bulletKnockbackForce = fireParams.BulletKnockbackForce;
        _timeSecondsBeforeSelfDestruct = fireParams.TimeSecondsBeforeSelfDestruct;
        _isExplosive = fireParams.IsExplosive;
        ApplyDifficultyScaledDamage();
    }
    
    // Cadence Scaling (reduce bullet count based on difficulty)
    
    /// <summary>
    /// Applies cadence scaling using the helper class to determine scaled value.
    /// </summary>
    private void ApplyCadenceScaling()
    {
        if (_cadenceScaler == null)
            return;
        
        // Passes the current global difficulty multiplier, so the count follows the same
        // difficulty as damage.
        int scaledValue = _cadenceScaler.CalculateScaledValue(DifficultyScaler.GameDifficultyMultiplier);
        ApplyCadenceScaledValueInternal(scaledValue);
    }
    
    /// <summary>
    /// Determines if this spawner type supports cadence scaling.
    /// Subclasses must override and return true if they have a bullet count cadence property.
    /// </summary>
    protected virtual bool SupportsCadenceScaling => false;
    
    /// <summary>
    /// Returns the base cadence value (e.g., bulletsPerBurst, bulletCount) for helper class initialization.
    /// </summary>
    protected virtual int GetCadenceBaseValue() => -1;
    
    /// <summary>
    /// Applies the scaled cadence value to the cadence property.
    /// </summary>
    protected virtual void ApplyCadenceScaledValueInternal(int scaledValue) { }
    
    /// <summary>
    /// Returns the minimum value for cadence scaling. Default is 1.
    /// </summary>
    protected virtual int GetCadenceMinimumValue() => 1;

    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + new Vector3(_offsetBulletStartPositionFromSpawnerCenter, _offsetBulletStartPositionFromSpawnerCenter));
    }
}
