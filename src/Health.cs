using System;
using System.Collections;
using Mole.AudioManagement;
using UnityEngine;

/// <summary>
/// base class for every source of health in the game;
/// this intermediate abstract class will help us abstract some of our functionality
/// </summary>
public abstract class Health : MonoBehaviour
{
    /// <summary>
    /// tookDamage is false for heals and max-health changes, so listeners can tell a hit apart from
    /// any other health update.
    /// </summary>
    public delegate void HealthChanged(int currentHealth, int maxHealth, bool tookDamage);
    public delegate void InvincibilityEnded();
    /// <summary>
    /// this is a delegate for defeating nonplayer health sources
    /// we use it this way in order to trigger custom scoring rules that differ between bosses
    /// </summary>
    public delegate void NonPlayerHealthDamageDealtPointsEarned(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth, bool playerDirectlyCausedDamageViaDash);

    [SerializeField] protected int _maxHealth = 5;

    /// <summary>
    /// Set to _maxHealth in Awake, then kept between 0 and _maxHealth by the clamps in TakeDamage,
    /// Heal and SetMaxHealth.
    /// </summary>
    protected int _currentHealth;
    bool _isInvincible = false;
    float _invincibilityTimeRemaining = 0;
    /// <summary>
    /// While this task runs, further hits during invincibility stay silent, so the dud sound plays
    /// at most once per 0.85 seconds of real time.
    /// </summary>
    Task _hitDudSoundDelayReplayingTask;
    /// <summary>
    /// Shared by every instance; WaitForSecondsRealtime ignores time scale, so the dud sound
    /// cooldown holds during bullet time or a paused time scale.
    /// </summary>
    static readonly WaitForSecondsRealtime _hitDudWaitForSecondsBeforeReplaying =
        new WaitForSecondsRealtime(0.85f);

    public static Action<int> OnHealthSourceDefeatedViaPlayerDash;

    public int MaxHealth => _maxHealth;
    public int CurrentHealth => _currentHealth;
    public bool IsDefeated => _currentHealth <= 0;


    /// <summary>
    /// this invocation is a handy wrapper for raising OnHealthChanged
    /// </summary>
    protected void InvokeOnHealthChanged(int currentHealth, int maxHealth, bool tookDamage)
    {
        OnHealthChanged?.Invoke(currentHealth, maxHealth, tookDamage);
    }
    public event Health.HealthChanged OnHealthChanged;
    public event Health.InvincibilityEnded OnInvincibilityEnded;
    protected virtual HealthDefeatZoneInteraction MyHealthDefeatZoneInteraction
    {
        get
        {
            return HealthDefeatZoneInteraction.NoImpact;
        }
    }
    protected virtual float TookDamageInvincibilityDuration
    {
        get
        {
            return 0.25f;
        }
    }
    protected virtual float RevivingInvincibilityDuration
    {
        get
        {
            return 2.0f;
        }
    }
    protected virtual float ScoredPointWhileDashingInvincibilityDuration
    {
        get
        {
            return 1.0f;
        }
    }
    protected virtual float FullyChargedDashIntoOpponentInvincibilityDuration
    {
        get
        {
            return 1.0f;
        }
    }
    protected virtual float PowerUpRelatedInvincibilityDuration
    {
        get
        {
            return 1.0f;
        }
    }
    public bool IsInvincible => _isInvincible;
    protected virtual bool ExtraConditionToPreventTakeDamage // for example, players cannot take damage if they are not powered on
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// some sources should give points to the player for any damage done,
    /// and not just for defeating them entirely by inflicting max health amount of damage
    /// </summary>
    public virtual bool PlayerEarnPointsForAnyDamageDealt
    {
        get
        {
            return false;
        }
    }
    /// <summary>
    /// health sources that invoke OnHealthChanged in their OnDefeat methods should defer that invocation until
    /// the defeat animation completes, so that death animations play properly
    /// </summary>
    protected virtual bool ShouldDeferHealthChangedEventOnDefeat
    {
        get
        {
            return false;
        }
    }
    public static event NonPlayerHealthDamageDealtPointsEarned OnNonPlayerHealthDamageDealtPointsEarned;
    /// <summary>
    /// this is meant to help those children that don't meet NonPlayerHealth children invoke
    /// this event in a handy wrapper that follows the delegate to make sure we keep its usage consistent
    /// </summary>
    protected void TriggerOnNonPlayerHealthDamageDealtPointsEarnedEvent(int playerNumber, int pointsToAward, bool playerDirectlyCausedDamageViaDash)
    {
        OnNonPlayerHealthDamageDealtPointsEarned?.Invoke(playerNumber, pointsToAward, null, playerDirectlyCausedDamageViaDash);
    }
    protected virtual bool IsUsingBulletTime
    {
        get
        {
            return false;
        }
    }

    protected virtual void Awake()
    {
        _currentHealth = _maxHealth;
        _isInvincible = false;
    }

    protected virtual void Update()
    {
        // The countdown stops while movement is frozen, so freezes don't eat into invincibility.
        if (_isInvincible && !LevelManager.Instance.MovementIsFrozen)
        {
            // Bullet-time sources count down in real time, so a slowed time scale doesn't stretch
            // their invincibility.
            float deltaTime = IsUsingBulletTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _invincibilityTimeRemaining -= deltaTime;

            // Ending here raises OnInvincibilityEnded exactly once; ForceStopInvincibility raises
            // it only if still invincible, so the two never double-fire.
            if (_invincibilityTimeRemaining <= 0.0f)
            {
                _isInvincible = false;
                OnInvincibilityEnded?.Invoke();
            }
        }
    }

    public void ProcessEnteredHealthDefeatZone(int playerNumberAssociatedWithHealthDefeatZone)
    {
        if (MyHealthDefeatZoneInteraction == HealthDefeatZoneInteraction.NoImpact) // some health sources ignore death zones
                                                                                   // some sources like boss enemies handle their own defeat interactions,
                                                                                   // so probably best not to double up on damage, but there is the option
        {
            return;
        }
        // Skipping when health is already 0 stops a second zone entry from running HandleDeath
        // again.
        if (!LevelManager.Instance.RoundInProgress || ExtraConditionToPreventTakeDamage || _currentHealth <= 0)
        {
            return;
        }
        // Cleared before defeat so a source that is invincible when it enters the zone is still
        // defeated.
        ForceStopInvincibility();
        _currentHealth = 0;
        if (!ShouldDeferHealthChangedEventOnDefeat)
        {
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth, true);
        }
        SoundManager.PlaySound(SoundType.HitDamage);
        // A negative zone player number means nobody scores; the default of -1 gives a null
        // defeater.
        PlayerMovement playerWhoDefeatedThisHealth = playerNumberAssociatedWithHealthDefeatZone >= 0 ? PlayerManager.Instance.GetPlayerMovementAtIndex(playerNumberAssociatedWithHealthDefeatZone) : null;
        HandleDeath(playerWhoDefeatedThisHealth);
    }

    public void TakeDamage(int amount, PlayerMovement playerMovement = null, bool playerDirectlyCausedDamageViaDash = false) // only players should use the player movement argument
    {
        // Sources that can only be defeated by a zone ignore direct damage completely, including
        // the dud sound.
        if (MyHealthDefeatZoneInteraction == HealthDefeatZoneInteraction.OnlyOptionForBeingDefeated)
        {
            return;
        }
        if (ExtraConditionToPreventTakeDamage)
        {
            return;
        }
        if (!LevelManager.Instance.RoundInProgress) // without a round in progress, UI will be erratic and timers may not be fully shut off, so, just ignore
        {
            return;
        }
        // Hits while invincible change nothing; they only play the rate-limited dud sound.
        if (_isInvincible)
        {
            if (!_hitDudSoundDelayReplayingTask.IsTaskRunning())
            {
                SoundManager.PlaySound(SoundType.HitDud);
                _hitDudSoundDelayReplayingTask = new Task(HitDudDelayReplaying());
            }
            return;
        }

        int pointsToAwardOnDefeat = 0;
        if (PlayerEarnPointsForAnyDamageDealt)
        {
            // A finishing blow awards only the health that was left, not the full amount. For
            // example, 2 health hit for 5 earns 2 points, passed on to HandleDeath.
            if (_currentHealth <= amount)
            {
                pointsToAwardOnDefeat = _currentHealth;
            }
            else if (playerMovement != null && amount > 0)
            {
                OnNonPlayerHealthDamageDealtPointsEarned?.Invoke(playerMovement.PlayerNumber, amount, null, playerDirectlyCausedDamageViaDash);
            }
        }

        _currentHealth -= amount;
        // Overkill clamps to 0, so IsDefeated and isNowDefeated work off exactly 0.
        _currentHealth = Mathf.Max(_currentHealth, 0);

        bool isNowDefeated = _currentHealth == 0;
        // On a deferred defeat this is skipped and raised later from the defeat logic, so death
        // animations can finish first.
        if (!isNowDefeated || !ShouldDeferHealthChangedEventOnDefeat)
        {
            OnHealthChanged?.Invoke(_currentHealth, _maxHealth, true);
        }
        SoundManager.PlaySound(SoundType.HitDamage);

        if (isNowDefeated)
        {
            HandleDeath(playerMovement, pointsToAwardOnDefeat, playerDirectlyCausedDamageViaDash);
        }
        else
        {
            // Only surviving hits grant the short post-damage invincibility; a defeated source
            // gets none here.
            TriggerInvincibility(InvincibilityReason.TookDamage);
        }
    }
    IEnumerator HitDudDelayReplaying()
    {
        yield return _hitDudWaitForSecondsBeforeReplaying;
    }
    public void TriggerInvincibility(InvincibilityReason reason)
    {
        float duration;
        switch (reason)
        {
            case InvincibilityReason.TookDamage:
                duration = TookDamageInvincibilityDuration;
                break;
            case InvincibilityReason.Reviving:
                duration = RevivingInvincibilityDuration;
                break;
            case InvincibilityReason.ScoredPointWhileDashing:
                duration = ScoredPointWhileDashingInvincibilityDuration;
                break;
            case InvincibilityReason.FullyChargedDashIntoOpponent:
                duration = FullyChargedDashIntoOpponentInvincibilityDuration;
                break;
            case InvincibilityReason.PowerUpRelated:
                duration = PowerUpRelatedInvincibilityDuration;
                break;
            default:
                // should be unreachable
                duration = TookDamageInvincibilityDuration;
                break;
        }
        // Only lengthens invincibility and never shortens it. For example, a 0.25 second hit
        // during 2 seconds of revive invincibility leaves the 2 seconds.
        if (duration > _invincibilityTimeRemaining)
        {
            _invincibilityTimeRemaining = duration;
            _isInvincible = true;
        }
    }
    void ForceStopInvincibility()
    {
        _invincibilityTimeRemaining = 0;
        if (_isInvincible)
        {
            _isInvincible = false;
            OnInvincibilityEnded?.Invoke();
        }
    }

    public void Heal(int amount)
    {
        // Defeated sources are never healed back here; only revival or a full heal restores them.
        if (_currentHealth <= 0)
        {
            // no point in healing a player who's already defeated, at that point, they're revived by a player
            Debug.LogWarning("attmepting to heal player already defeated, will ignore...");
            return;
        }
        _currentHealth += amount;
        _currentHealth = Mathf.Min(_currentHealth, _maxHealth); // clamp to the _maxHealth
        OnHealthChanged?.Invoke(_currentHealth, _maxHealth, false);
    }

    public virtual void FullyHealBetweenRounds() // useful usually if someone beats a level, or a miniboss, or a boss, etc.
    {
        // Keeps the max health; PlayerHealth first puts a player's back to the rulesets' base of 1.
        _currentHealth = _maxHealth;
        ForceStopInvincibility(); // force stop invincibility if they've won
    }
    abstract protected void HandleDeath(PlayerMovement playerMovementWhoDefeatedThisHealth = null, int damagePointsToEarnForDamageDealtOnDefeat = 0, bool playerDirectlyCausedDamageViaDash = false);
    protected void TriggerOnHealthSourceDefeatedViaPlayerDash(PlayerMovement playerMovement)
    {
        if (playerMovement != null)
        {
            // Puts the dashing player's body to sleep, halting its motion, before the dash-defeat
            // event is raised.
            playerMovement.Rigidbody.Sleep();
            OnHealthSourceDefeatedViaPlayerDash?.Invoke(playerMovement.PlayerNumber);
        }
    }

    public void SetMaxHealth(int newMaxHealth)
    {
        _maxHealth = newMaxHealth;
        // Lowering the max also lowers current health to fit; raising it leaves current health as
        // it was.
        _currentHealth = Mathf.Min(_currentHealth, _maxHealth);
        OnHealthChanged?.Invoke(_currentHealth, _maxHealth, false);
    }
}
