using System;
using System.Collections;
using Mole.AudioManagement;
using UnityEngine;

/// <summary>
/// this class is for any source of health in the game THOUGH it still uses the term non-player,
/// that still means that some enemies will not use this class, for example "bullet" enemies with health
/// will instead subclass from this class's common ancestor: the Health class
/// instead, the "NonPlayerHealth" label is rather meant to describe the difference between the parent Health class and
/// this class and all of its siblings, which involve things that are not players
/// </summary>
public class NonPlayerHealth : Health
{
    public delegate void RespawnAfterCooldown(); // used for player lives chance respawn bullets to help our manager keep track of spawned enemies
    public delegate void DelayedDefeatStarted();
    public delegate void DelayedDefeatEnded();
    public delegate void NonPlayerHealthDefeated(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth, bool playerDirectlyCausedDamageViaDash);

    Collider2D _collider;
    Rigidbody2D _rigidbody;
    static readonly float _defaultRespawnCooldownTime = 10f;
    [HeaderAttribute("Non-Player Health Values")]
    [SerializeField] bool _disableCollisionsOnDefeat = true;
    [SerializeField] bool _isExplosive = false;
    [SerializeField] HealthDefeatZoneInteraction _myHealthDefeatZoneInteraction;
    [HeaderAttribute("Points Earnable")]
    [SerializeField]
    bool _playerEarnPointsForAnyDamageDealt = false;
    [field: SerializeField] public int PlayerPointsScoredForDefeatingThisHealth { get; private set; } = 0;
    [HeaderAttribute("Delayed Defeat Values")]
    [SerializeField] bool _useDelayedDefeat = false;
    [SerializeField] float _delayedDefeatTime = 3f; // how long the enemy waits before finally dying
    [SerializeField] float _delayedDefeatSoundInterval = 0.5f; // how often the warning sound plays
    [SerializeField] SoundType _delayedDefeatWarningSound = SoundType.ItemDebuff; // sound to play during countdown
    bool _isInDelayedDefeat = false;
    Task _delayedDefeatTask;

    public bool UseDelayedDefeat => _useDelayedDefeat;
    public bool IsInDelayedDefeat => _isInDelayedDefeat;

    [HeaderAttribute("Respawn after Defeat Values")]
    [SerializeField] bool _respawnAfterDefeat = true;
    [SerializeField] float _respawnCooldownTime = -1; // how long to wait before respawning, if respawning
    [SerializeField] SoundType _onDefeatSound = SoundType.ItemDebuff;
    [SerializeField] SoundType _onRespawnSound = SoundType.ItemBuff;
    public bool RespawnAfterDefeat => _respawnAfterDefeat;
    Task _respawnDelayTask;
    
    Func<bool> IsToggledOn;
    protected override HealthDefeatZoneInteraction MyHealthDefeatZoneInteraction
    {
        get
        {
            return _myHealthDefeatZoneInteraction;
        }
    }
    public override bool PlayerEarnPointsForAnyDamageDealt
    {
        get
        {
            return _playerEarnPointsForAnyDamageDealt;
        }
    }
    public event RespawnAfterCooldown OnRespawnAfterCooldown;
    public event DelayedDefeatStarted OnDelayedDefeatStarted;
    public event DelayedDefeatEnded OnDelayedDefeatEnded;
    public static event NonPlayerHealthDefeated OnNonPlayerHealthDefeated;
    public void InitializeIsToggledChecker(Func<bool> isToggledOn)
    {
        IsToggledOn = isToggledOn;
    }
    protected override bool ExtraConditionToPreventTakeDamage // for example, players cannot take damage if they are not powered on
    {
        get
        {
            // IsToggledOn must be set through InitializeIsToggledChecker before any damage or zone
            // check, or this call throws. Blocking damage during delayed defeat stops repeat
            // defeats and repeat scoring.
            return !IsToggledOn() || _isInDelayedDefeat; // powering off attacks while in delayed defeat!
        }
    }
    /// <summary>
    /// when we use delayed defeat, we need to trigger the event after the delay period has completed
    /// (since enemy defeat animations usually need to run while the object is still present)
    /// </summary>
    protected override bool ShouldDeferHealthChangedEventOnDefeat
    {
        get
        {
            return _useDelayedDefeat;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _collider = GetComponent<Collider2D>();
        if (_disableCollisionsOnDefeat)
        {
            // start with this enabled
            _collider.enabled = true;
        }
        _rigidbody = GetComponent<Rigidbody2D>();

        // A zero or negative cooldown in the inspector falls back to the 10 second default.
        if (_respawnCooldownTime <= 0 )
        {
            _respawnCooldownTime = _defaultRespawnCooldownTime;
        }

        // Runs after base.Awake, so the reduction applies to the serialized max and current health
        // is reset to match.
        ApplyLowPlayerCountHealthReduction();
    }

    protected override void HandleDeath(PlayerMovement playerMovementWhoDefeatedThisHealth = null, int damagePointsToEarnForDamageDealtOnDefeat = 0, bool playerDirectlyCausedDamageViaDash = false)
    {
        // The second pass, made once delayed defeat is already running, goes straight to the death
        // logic.
        if (_useDelayedDefeat && !_isInDelayedDefeat)
        {
            StartDelayedDefeat(playerMovementWhoDefeatedThisHealth, damagePointsToEarnForDamageDealtOnDefeat, playerDirectlyCausedDamageViaDash);
        }
        else
        {
            ExecuteDeathLogic(playerMovementWhoDefeatedThisHealth, damagePointsToEarnForDamageDealtOnDefeat, playerDirectlyCausedDamageViaDash);
        }
    }

    private void StartDelayedDefeat(PlayerMovement playerMovementWhoDefeatedThisHealth, int damagePointsToEarnForDamageDealtOnDefeat, bool playerDirectlyCausedDamageViaDash)
    {
        // mainly used for boss health start but not defeated, but for enemies or any use where the health defeat counter should account for damage done
        var pointsToAward = PlayerPointsScoredForDefeatingThisHealth + damagePointsToEarnForDamageDealtOnDefeat;
        // With delayed defeat, points are awarded at the start of the countdown, and
        // ExecuteDeathLogic skips its own award so nobody scores twice.
        if (playerMovementWhoDefeatedThisHealth != null && pointsToAward != 0)
        {
            OnNonPlayerHealthDefeated?.Invoke(playerMovementWhoDefeatedThisHealth.PlayerNumber, pointsToAward, this, playerDirectlyCausedDamageViaDash);
        }
        if (!_delayedDefeatTask.IsTaskRunning()) // don't try to start a new task if one is in progress...
        {
            _delayedDefeatTask = new Task(DelayedDefeatProcessor(playerMovementWhoDefeatedThisHealth, damagePointsToEarnForDamageDealtOnDefeat, playerDirectlyCausedDamageViaDash));
        }
    }
    private IEnumerator DelayedDefeatProcessor(PlayerMovement playerMovementWhoDefeatedThisHealth, int damagePointsToEarnForDamageDealtOnDefeat, bool playerDirectlyCausedDamageViaDash)
    {
        _isInDelayedDefeat = true;
        OnDelayedDefeatStarted?.Invoke();

        float timeRemaining = _delayedDefeatTime;
        float nextSoundTime = _delayedDefeatSoundInterval;

        // initial warning sound
        SoundManager.PlaySound(_delayedDefeatWarningSound);

        // Time counts down only while movement isn't frozen, and so does the warning interval. For
        // example, 3 seconds with a 0.5 second interval plays about 7 warnings in all.
        while (timeRemaining > 0f)
        {
            yield return null; // wait one frame (so we check back each frame efficiently)

            if (!LevelManager.Instance.MovementIsFrozen)
            {
                timeRemaining -= Time.deltaTime;
                nextSoundTime -= Time.deltaTime;

                // play warning sound at intervals
                if (nextSoundTime <= 0f)
                {
                    SoundManager.PlaySound(_delayedDefeatWarningSound);
                    nextSoundTime = _delayedDefeatSoundInterval;
                }
            }
        }

        _isInDelayedDefeat = false;
        OnDelayedDefeatEnded?.Invoke();

        ExecuteDeathLogic(playerMovementWhoDefeatedThisHealth, damagePointsToEarnForDamageDealtOnDefeat, playerDirectlyCausedDamageViaDash);
    }
    private void ExecuteDeathLogic(PlayerMovement playerMovementWhoDefeatedThisHealth, int damagePointsToEarnForDamageDealtOnDefeat, bool playerDirectlyCausedDamageViaDash)
    {
        // This is the deferred health-changed event held back during delayed defeat.
        if (_useDelayedDefeat)
        {
            InvokeOnHealthChanged(_currentHealth, _maxHealth, true);
        }

        if (_disableCollisionsOnDefeat)
        {
            // Collision stays off until respawn; the body goes kinematic so it doesn't drift while
            // hidden.
            _collider.enabled = false; // disable while they're invisible
            if (_rigidbody != null)
            {
                // reset physics and use kinematic before re-enabling
                _rigidbody.linearVelocity = Vector2.zero;
                _rigidbody.angularVelocity = 0f;
                _rigidbody.bodyType = RigidbodyType2D.Kinematic;
            }
            // Only raised when collisions are disabled on defeat.
            TriggerOnHealthSourceDefeatedViaPlayerDash(playerMovementWhoDefeatedThisHealth);
        }

        if (!_useDelayedDefeat)
        {
            // give score toward overall round score
            var pointsToAward = PlayerPointsScoredForDefeatingThisHealth + damagePointsToEarnForDamageDealtOnDefeat;
            if (playerMovementWhoDefeatedThisHealth != null && pointsToAward != 0)
            {
                OnNonPlayerHealthDefeated?.Invoke(playerMovementWhoDefeatedThisHealth.PlayerNumber, pointsToAward, this, playerDirectlyCausedDamageViaDash);
            }
        }

        SoundManager.PlaySound(_onDefeatSound);
        if (_isExplosive)
        {
            BulletDestroyedEffectManager.Instance.PlayExplosionEffect(transform.position, Globals.DefaultExplosionDamage, transform);
        }
        else
        {
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
        }

        if (_respawnAfterDefeat)
        {
            RespawnAfterCooldownHelper(); // wait before respawning
        }
    }
    public override void FullyHealBetweenRounds()
    {
        base.FullyHealBetweenRounds();
        _isInDelayedDefeat = false;
        // Stops a pending countdown, so a respawn or a round reset doesn't die later when the old
        // countdown finishes.
        _delayedDefeatTask.StopTask();
    }
    private void RespawnAfterCooldownHelper()
    {
        if (!_respawnDelayTask.IsTaskRunning()) // don't try to start a new task if one is in progress...
        {
            _respawnDelayTask = new Task(RespawnAfterCooldownProcessor());
        }
    }

    private IEnumerator RespawnAfterCooldownProcessor()
    {
        // With the default 10 seconds: an effect at 9 seconds, again at 9.5, then a full respawn
        // at 10. At 1 second or less it just waits the whole cooldown.
        float soundDelay = Mathf.Max(0, _respawnCooldownTime - 1); // play sound 1 second into respawn delay
        if (soundDelay > 0)
        {
            yield return new WaitForSeconds(soundDelay);
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
            SoundManager.PlaySound(_onRespawnSound);
            // iterate 2 more times as they regenerate...
            yield return new WaitForSeconds(0.5f);
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
            SoundManager.PlaySound(_onRespawnSound);
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            yield return new WaitForSeconds(_respawnCooldownTime);
        }
        // Respawns at its own max health through the base full heal.
        FullyHealBetweenRounds();
        OnRespawnAfterCooldown?.Invoke();
        BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position); // second effect
        SoundManager.PlaySound(_onRespawnSound);
        if (_disableCollisionsOnDefeat)
        {
            // apply explosion force to nearby objects before becoming interactable again
            Vector2 explosionPosition = (Vector2)transform.position;
            // The knockback radius comes from the collider's bounds, so larger objects push over a
            // wider area.
            float explosionRadius = _collider.bounds.extents.magnitude;
            Collider2D[] nearbyColliders = Physics2D.OverlapCircleAll(explosionPosition, explosionRadius);

            foreach (Collider2D nearbyCollider in nearbyColliders)
            {
                if (nearbyCollider != _collider && nearbyCollider.attachedRigidbody != null)
                {
                    Vector2 forceDirection = (nearbyCollider.transform.position - transform.position).normalized;
                    nearbyCollider.attachedRigidbody.AddForce(forceDirection * Globals.DefaultExplosionKnockbackForce, ForceMode2D.Impulse);
                }
            }

            // wait additional frame BEFORE initializing physics and enabling collider
            // and change to dynamic and enable a frame in advance, so that we can use physics overlap detection first
            yield return new WaitForFixedUpdate();
            _collider.enabled = true;
            if (_rigidbody != null)
            {
                _rigidbody.bodyType = RigidbodyType2D.Dynamic;
            }
        }
    }

    /// <summary>
    /// while pooling, we reuse non-player health sources, so
    /// this method handles any custom data needed based on (set at) spawn time
    /// </summary>
    public void ApplyNonPlayerObjectCustomData(NonPlayerObjectSpawningCustomData customData)
    {
        if (customData == null) { return; }

        _maxHealth = customData.MaxHealth;
        _currentHealth = _maxHealth;
        PlayerPointsScoredForDefeatingThisHealth = customData.PlayerPointsScoredForDefeatingThisHealth;
        _playerEarnPointsForAnyDamageDealt = customData.PlayerEarnPointsForAnyDamageDealt;
        _myHealthDefeatZoneInteraction = customData.MyHealthDefeatZoneInteraction;
        _isExplosive = customData.IsExplosive;

        _useDelayedDefeat = customData.UseDelayedDefeat;
        _delayedDefeatTime = customData.DelayedDefeatTime;
        _delayedDefeatSoundInterval = customData.DelayedDefeatSoundInterval;
        _delayedDefeatWarningSound = customData.DelayedDefeatWarningSound;

        _isInDelayedDefeat = false;
        // Pooled spawns never respawn on their own, whatever the serialized setting.
        _respawnAfterDefeat = false;
        _collider.enabled = true;
        if (_rigidbody != null)
        {
            _rigidbody.bodyType = RigidbodyType2D.Dynamic;
        }
        // Called after the custom max health is set, so pooled bosses also get the reduction.
        ApplyLowPlayerCountHealthReduction();
    }

    /// <summary>
    /// this method lowers our max health for low player counts to reduce boss fight time for
    /// smaller player counts
    /// </summary>
    private void ApplyLowPlayerCountHealthReduction()
    {
        if (PlayerManager.Instance == null)
        {
            return;
        }

        int playerCount = PlayerManager.Instance.PlayerCount;

        // only apply to major bosses (10+ health)
        if (_maxHealth >= 10 && playerCount <= 2)
        {
            _maxHealth = Mathf.RoundToInt(_maxHealth * 0.75f);
            _currentHealth = _maxHealth;
        }
    }
}
