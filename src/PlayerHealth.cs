/*
 * Player version of Health. It sets invincibility durations, blocks damage during a fully charged
 * dash, and handles contact damage both to and from other players and damage sources. It also runs
 * a timed damage-or-heal effect while the player stands in a region. The region calls
 * StartHealthChangeOverTime and StopHealthChangeOverTime. Update fills a timer toward the
 * interval, applies the change whenever the timer is full, drains it at double speed after the
 * player leaves, and sends the fill ratio to the visuals. On death during a round, it decides
 * revival, removes points and raises a static death event.
 */
using Mole.AudioManagement;
using UnityEngine;

public class PlayerHealth : Health
{
    #region Variables

    public PlayerMovement PlayerMovement => _playerMovement;
    private PlayerMovement _playerMovement;

    private bool _isStandingInHealthChangeOverTimeRegion = false;
    private float _healthChangeOverTimeCurrentTimer = 0f;
    /// <summary>
    /// Stays at -1 until a region supplies an interval.
    /// </summary>
    private float _healthChangeOverTimeMaxTimer = -1f;
    private int _healthChangeOverTimeChangeAmount = 0;
    /// <summary>
    /// True once the visual has been zeroed and the player is outside any region. It lets Update
    /// skip all region work until the next entry.
    /// </summary>
    private bool _healthChangeOverTimeHitEffectAlreadyZero = true;

    #endregion

    #region Invincibility Helpers

    protected override float TookDamageInvincibilityDuration => 1.5f;
    protected override float RevivingInvincibilityDuration => 2f;
    protected override float ScoredPointWhileDashingInvincibilityDuration => 1.5f;
    protected override float FullyChargedDashIntoOpponentInvincibilityDuration => 1.5f;
    protected override float PowerUpRelatedInvincibilityDuration => 1.0f;
    /// <summary>
    /// True during a fully charged dash; Update also checks it before applying region damage.
    /// </summary>
    protected override bool ExtraConditionToPreventTakeDamage => _playerMovement.IsFullyChargedDash;
    protected override bool IsUsingBulletTime => _playerMovement.HasBulletTimePowerUp;

    #endregion

    #region Events

    public static event TriggerPlayerDeath OnTriggerPlayerDeath;
    public delegate void TriggerPlayerDeath(PlayerMovement playerInstance, bool willBeRevived);

    #endregion

    #region Core

    protected override void Awake()
    {
        base.Awake();
        _playerMovement = transform.GetComponent<PlayerMovement>();

        _isStandingInHealthChangeOverTimeRegion = false;
        _healthChangeOverTimeCurrentTimer = 0f;
        _healthChangeOverTimeHitEffectAlreadyZero = true;
    }

    protected override void Update()
    {
        base.Update();

        // Nothing ticks while the player cannot move, is defeated, or no round is running, so the
        // timer and visual freeze instead of draining.
        if(!_playerMovement.CanMove || IsDefeated || !LevelManager.Instance.RoundInProgress)
        {
            return;
        }

        if(_healthChangeOverTimeHitEffectAlreadyZero && !_isStandingInHealthChangeOverTimeRegion)
        {
            return;
        }

        if (_isStandingInHealthChangeOverTimeRegion)
        {
            // Invincibility pauses filling, but a timer that is already full can still heal.
            if(!IsInvincible)
            {
                _healthChangeOverTimeCurrentTimer = Mathf.Min(_healthChangeOverTimeMaxTimer, _healthChangeOverTimeCurrentTimer + Time.deltaTime);
            }

            if(_healthChangeOverTimeCurrentTimer >= _healthChangeOverTimeMaxTimer)
            {
                // Damage needs no invincibility and no fully charged dash, while a positive amount
                // heals regardless. The timer resets only when a change is applied, so blocked
                // damage fires as soon as the block ends. Example: interval 2 s, amount −1 gives 1
                // damage every 2 s spent in the region.
                if((!IsInvincible && !ExtraConditionToPreventTakeDamage) || _healthChangeOverTimeChangeAmount > 0)
                {
                    if(_healthChangeOverTimeChangeAmount < 0)
                    {
                        TakeDamage(Mathf.Abs(_healthChangeOverTimeChangeAmount));
                    }
                    else
                    {
                        Heal(_healthChangeOverTimeChangeAmount);
                    }

                    _healthChangeOverTimeCurrentTimer = 0f;
                }
            }
        }
        else
        {
            if(_healthChangeOverTimeCurrentTimer > 0f)
            {
                // Drains at twice the fill rate, so a timer at 1 s empties in 0.5 s.
                _healthChangeOverTimeCurrentTimer = Mathf.Max(0f, _healthChangeOverTimeCurrentTimer - Time.deltaTime * 2f);
            }
        }

        if(_healthChangeOverTimeCurrentTimer <= 0f && !_isStandingInHealthChangeOverTimeRegion)
        {
            // Zeroes the visual once. The flag then makes Update return early on later frames.
            if(!_healthChangeOverTimeHitEffectAlreadyZero)
            {
                _healthChangeOverTimeHitEffectAlreadyZero = true;
                _playerMovement.PlayerVisualsHandler.HealthChangeOverTimeUpdate(0f);
            }
        }
        else
        {
            // Fill ratio from 0 to 1 for the visuals, sent every frame while filling or draining.
            _playerMovement.PlayerVisualsHandler.HealthChangeOverTimeUpdate(_healthChangeOverTimeCurrentTimer / _healthChangeOverTimeMaxTimer);
        }
    }

    #endregion

    #region Health Change Over Time

    public void StartHealthChangeOverTime(float maxTimerBetweenHeals, int healthChangeAmount)
    {
        _healthChangeOverTimeMaxTimer = maxTimerBetweenHeals;
        _healthChangeOverTimeChangeAmount = healthChangeAmount;
        _isStandingInHealthChangeOverTimeRegion = true;
        // Clearing the flag lets Update run. The timer keeps its value, so re-entering during the
        // drain resumes from where it was.
        _healthChangeOverTimeHitEffectAlreadyZero = false;
    }

    public void StopHealthChangeOverTime()
    {
        // Only stops filling; Update then drains the timer.
        _isStandingInHealthChangeOverTimeRegion = false;
    }

    #endregion

    #region External Helpers

    public override void FullyHealBetweenRounds()
    {
        _maxHealth = 1; // the rulesets' base max health, which ends a health boost
        base.FullyHealBetweenRounds();
        // Region state is cleared so no timer or visual carries into the next round.
        _isStandingInHealthChangeOverTimeRegion = false;
        _healthChangeOverTimeCurrentTimer = 0f;
        _healthChangeOverTimeMaxTimer = -1f;
        _healthChangeOverTimeChangeAmount = 0;
        _healthChangeOverTimeHitEffectAlreadyZero = true;
        _playerMovement.PlayerVisualsHandler.HealthChangeOverTimeUpdate(0f);
    }

    #endregion

    #region Death

    protected override void HandleDeath(PlayerMovement playerMovementWhoDefeatedThisHealth = null, int damagePointsToEarnForDamageDealtOnDefeat = 0, bool playerDirectlyCausedDamageViaDash = false)
    {
        // Deaths outside a running round do nothing here.
        if(LevelManager.Instance.RoundInProgress)
        {
            bool willBeRevived = false;

            // Revival needs a win condition that allows it and a mode other than full coop. The
            // player then loses the level's revive penalty, sent as a negative points amount.
            if (LevelManager.Instance.CurrentLevelWinCondition.WinConditionAllowsPlayerReviving() && PlayerManager.Instance.PlayerTeamMode != PlayerTeamMode.FullCoop)
            {
                willBeRevived = true;
                TriggerOnNonPlayerHealthDamageDealtPointsEarnedEvent(_playerMovement.PlayerNumber, -1 * LevelManager.Instance.PointsLostIfDefeatedAndRevivedCurrentLevel, playerDirectlyCausedDamageViaDash);
            }

            OnTriggerPlayerDeath?.Invoke(_playerMovement, willBeRevived);
            // Passes the defeater to the dash-defeat event, which DashMechanics uses to restore a
            // fully charged dash's velocity.
            TriggerOnHealthSourceDefeatedViaPlayerDash(playerMovementWhoDefeatedThisHealth);
        }
    }

    #endregion

    #region Other Player Collision

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Enter and Stay share one helper. The flag separates them because any-collision damage
        // applies only on enter, while a fully charged dash hits on stay too.
        CollisionHelperLogic(collision.gameObject, true);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        CollisionHelperLogic(collider.gameObject, true);
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        CollisionHelperLogic(collision.gameObject, false);
    }

    void OnTriggerStay2D(Collider2D collider)
    {
        CollisionHelperLogic(collider.gameObject, false);
    }

    private void CollisionHelperLogic(GameObject other, bool onEnterElseOnStay)
    {
        if (!_playerMovement.CanMove)
        {
            return;
        }

        // Damage is dealt during a fully charged dash, or on enter only when a power-up lets any
        // collision damage.
        if (_playerMovement.IsFullyChargedDash || (_playerMovement.PowerUpHandler.AnyCollisionCanDamageOtherPlayers && onEnterElseOnStay))
        {
            if (!other.TryGetComponent(out Health otherHealth))
            {
                return;
            }

            if(otherHealth is PlayerHealth otherHealthAsPlayerHealth)
            {
                // Teammates are skipped unless friendly fire is on. A fully charged dash needs the
                // dash-damage power-up unless any-collision damage is also active. A non-dashing
                // attacker is skipped if the target also has any-collision damage.
                if(PlayerManager.Instance.ArePlayersOnSameTeam(_playerMovement, otherHealthAsPlayerHealth.PlayerMovement) && !GameManager.Instance.CurrentRuleset.FriendlyFireEnabled)
                {
                    return;
                }

                if(!_playerMovement.PowerUpHandler.AnyCollisionCanDamageOtherPlayers && _playerMovement.IsFullyChargedDash && !_playerMovement.PowerUpHandler.DashCanDamageOtherPlayers)
                {
                    return;
                }

                if(!_playerMovement.IsFullyChargedDash && otherHealthAsPlayerHealth.PlayerMovement.PowerUpHandler.AnyCollisionCanDamageOtherPlayers)
                {
                    return;
                }
            }

            if (_playerMovement.IsFullyChargedDash == false)
            {
                // Only non-dash hits apply knockback here, using the default no-dash force.
                otherHealth.gameObject.ApplyKnockbackHelper(transform, true, otherHealth.IsInvincible, DamageSourceKnockbackDirection.PositionCalculation, Globals.DefaultNoDashPlayerKnockbackForce);
            }

            // Dash hits use dash attack power and are flagged as dash-caused; other hits use the
            // sharp power-up power.
            otherHealth.TakeDamage(_playerMovement.IsFullyChargedDash ? _playerMovement.TotalDashAttackPower : _playerMovement.TotalSharpPowerUpNoDashAttackPower, _playerMovement, _playerMovement.IsFullyChargedDash);
        }

        // Damage sources reach this player only outside a fully charged dash. The owner and
        // teammate exclusions for flame trails run only when not invincible; otherwise the code
        // goes straight on to knockback and TakeDamage.
        if(_playerMovement.IsFullyChargedDash == false && other.TryGetComponent(out DamageSource damageSource))
        {
            if(IsInvincible == false)
            {
                if(damageSource is FlameTrailPUPInstance flameTrailPUPInstance)
                {
                    if(flameTrailPUPInstance.PlayerOwner == _playerMovement)
                    {
                        return;
                    }

                    if (PlayerManager.Instance.ArePlayersOnSameTeam(_playerMovement, flameTrailPUPInstance.PlayerOwner) && !GameManager.Instance.CurrentRuleset.FriendlyFireEnabled)
                    {
                        return;
                    }
                }
            }

            damageSource.ApplyKnockback(gameObject, IsInvincible);
            TakeDamage(damageSource.DamageAmount);
        }
    }

    #endregion
}
