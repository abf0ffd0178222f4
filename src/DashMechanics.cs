/*
 * Runs the player's dash: an impulse along the facing direction, pushes on nearby and hit bodies,
 * a short burst that is then clamped to dash speed, and a cooldown. TriggerDash checks the flags,
 * sets up the flame trail and visuals for a full charge, then starts DashCoroutine, which owns
 * _isDashing and _canDash until the dash and cooldown finish. A fully charged dash released soon
 * after reaching full charge counts as well timed: it gets double impulse, double clamp delay and
 * triple duration. OnCollisionEnter2D pushes bodies it hits while dashing, and otherwise bounces
 * the player using the velocity recorded in FixedUpdate.
 */
using Mole.AudioManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DashMechanics : MonoBehaviour
{
    #region Variables

    private PlayerMovement _playerMovement;

    private bool _isDashing = false;
    public bool IsDashing => _isDashing;

    private bool _isFullyChargedDash = false;
    public bool IsFullyChargedDash => _isFullyChargedDash;

    /// <summary>
    /// Charge multiplier from the latest TriggerDash. It scales the dash speed, the collision
    /// pushes and the bullet-time clamp, and it is 0 before any dash and after a round reset.
    /// </summary>
    private float _mostRecentDashHeldTimeMultiplier = 0f;

    private bool _canDash = true;
    public bool CanDash => _canDash;

    [SerializeField] private float _baseDashSpeed = 15.0f;
    [SerializeField] private float _dashDuration = 0.2f;
    /// <summary>
    /// Seconds after the impulse before speed is clamped down to dash speed; doubled for a
    /// well-timed dash.
    /// </summary>
    private static readonly float _dashStartedClampTime = 0.05f;

    private Vector2 _mostRecentDashLinearVelocity = Vector2.zero;

    /// <summary>
    /// Largest time in seconds held past full charge that still counts as a well-timed release.
    /// </summary>
    private static readonly float _timeHeldPostFullyChargedForWellTimedDashBonus = 0.135f;

    /// <summary>
    /// Product of base speed, tile multiplier, speed-boost modifier floored at 0.7, and bullet-time
    /// multiplier. Example: 15 × 1 × max(0.7, 0.5) × 1 = 10.5.
    /// </summary>
    private float TotalDashSpeed => _baseDashSpeed * _playerMovement.TileEffectHandler.DashSpeedMultiplier * Mathf.Max(0.7f, _playerMovement.PowerUpHandler.SpeedBoostModifier) * _playerMovement.PowerUpHandler.BulletTimeBaseMultiplier;
    private float TotalDashSpeedIncludingMostRecentDashHeldTimeMultiplier => TotalDashSpeed * _mostRecentDashHeldTimeMultiplier;

    /// <summary>
    /// With the default 0.2 s, a well-timed dash lasts 0.6 s.
    /// </summary>
    private float DashDurationToUse(bool dashIsWellTimed) => _dashDuration * (dashIsWellTimed ? 3f : 1f);

    #endregion

    #region Events

    public static Action<PlayerMovement, PowerUpType> DashUsedPowerUpTrigger;

    #endregion

    #region Core

    private void Start()
    {
        // The event is static, so the handler filters by player number. It is removed in OnDestroy
        // so a destroyed instance is not called.
        Health.OnHealthSourceDefeatedViaPlayerDash += ResetVeloictyBasedOnMostRecentDash;
    }

    private void OnDestroy()
    {
        Health.OnHealthSourceDefeatedViaPlayerDash -= ResetVeloictyBasedOnMostRecentDash;
    }

    private void FixedUpdate()
    {
        // Stored every physics step so a bounce can reflect the velocity from before the contact
        // rather than the resolved one.
        _previousVelocity = _playerMovement.Rigidbody.linearVelocity;
    }

    #endregion

    #region Initialize / Reset

    public void Initialize(PlayerMovement playerMovement)
    {
        _playerMovement = playerMovement;
    }

    /// <summary>
    /// StopAllCoroutines can end DashCoroutine before it resets its flags, so they are reset here
    /// by hand. Otherwise _canDash would stay false.
    /// </summary>
    public void ResetDashStateBetweenRounds()
    {
        StopAllCoroutines();
        _isDashing = false;
        _isFullyChargedDash = false;
        _canDash = true;
        _mostRecentDashHeldTimeMultiplier = 0f;
    }

    #endregion

    #region Input Trigger

    public void TriggerDash(Vector2 movementInput, Quaternion rotation, float mostRecentDashHeldTimeMultiplier, float timeHeldPostFullyCharged)
    {
        // Input is ignored during a dash and during its cooldown, because DashCoroutine clears
        // _canDash for the whole of both.
        if (_isDashing || !_canDash)
        {
            return;
        }

        _mostRecentDashHeldTimeMultiplier = mostRecentDashHeldTimeMultiplier;
        // A multiplier of 1 or more marks a full charge. Only a fully charged dash can spawn a
        // flame trail, get the charged visuals, or be well timed.
        _isFullyChargedDash = mostRecentDashHeldTimeMultiplier >= 1f;
        FlameTrailPUPInstance flameTrail = null;

        if (_isFullyChargedDash)
        {
            if(_playerMovement.PowerUpHandler.HowManyInstanceOfGivenPowerUpDoesPlayerHaveEquipped(PowerUpType.FlameTrail) > 0)
            {
                DashUsedPowerUpTrigger?.Invoke(_playerMovement, PowerUpType.FlameTrail);
                flameTrail = Instantiate(GameManager.Instance.PowerUpManager.FlameTrailPrefab, transform.position, transform.rotation * Quaternion.Euler(0, 0, -90));
                flameTrail.Initialize(transform, _playerMovement.ShapeColor, _playerMovement);
                _playerMovement.PowerUpRelatedInvincibility();
            }

            _playerMovement.PlayerVisualsHandler.FullyChargedDashStarted();
        }
        else
        {
            _playerMovement.PlayerVisualsHandler.DashEndResetVisuals();
            timeHeldPostFullyCharged = -1;
        }

        // Well timed means fully charged and released at most 0.135 s past full charge. For
        // example, 0.1 s qualifies and 0.2 s gives a normal full dash.
        StartCoroutine(DashCoroutine(movementInput, rotation, TotalDashSpeedIncludingMostRecentDashHeldTimeMultiplier, flameTrail, _isFullyChargedDash && timeHeldPostFullyCharged <= _timeHeldPostFullyChargedForWellTimedDashBonus));
    }

    #endregion

    #region Logic

    private IEnumerator DashCoroutine(Vector2 movementInput, Quaternion rotation, float totalDashSpeed, FlameTrailPUPInstance flameTrailInstance, bool dashIsWellTimed)
    {
        _isDashing = true;
        _canDash = false;
       
        // The direction comes from the rotation alone.
        Vector2 dashDir = GetDashDirection(movementInput, rotation);
        // Stored so a dash kill can restore it. Example: speed 10, well timed, facing up gives (0,
        // 20).
        _mostRecentDashLinearVelocity = (dashIsWellTimed ? 2 : 1) * totalDashSpeed * dashDir;
        // Impulse equals mass times velocity change, so the player gains exactly
        // _mostRecentDashLinearVelocity whatever its mass.
        _playerMovement.Rigidbody.AddForce(_playerMovement.Rigidbody.mass * _mostRecentDashLinearVelocity, ForceMode2D.Impulse);

        if (dashIsWellTimed)
        {
            _playerMovement.PlayerVisualsHandler.ToggleWellTimedFullyChargedDashStatus(true);
        }

        SoundManager.PlaySound(dashIsWellTimed ? SoundType.WellTimedDash : SoundType.Dash, 1f);

        List<Rigidbody2D> impactedRigidbodies = new List<Rigidbody2D>();
        // Bodies within 0.5 units of the player at dash start are collected for a push. In versus
        // team mode, an opponent among them also triggers the dash-into-opponent invincibility
        // attempt.
        Collider2D[] impactedColliders = Physics2D.OverlapCircleAll(_playerMovement.Rigidbody.transform.position, 0.5f);

        foreach (var collider in impactedColliders)
        {
            if (collider.attachedRigidbody != null && collider.attachedRigidbody != _playerMovement.Rigidbody)
            {
                impactedRigidbodies.Add(collider.attachedRigidbody);

                if(PlayerManager.Instance.IsPlayingVersusTeamMode && collider.attachedRigidbody.gameObject.TryGetComponent(out PlayerMovement otherPlayerMovement))
                {
                    _playerMovement.AttemptToggleInvincibilityForDashingIntoOpponent(otherPlayerMovement);
                }
            }
        }

        // Waits one physics step, so the pushes use positions after the player's impulse has been
        // simulated.
        yield return new WaitForFixedUpdate();

        foreach (var rb in impactedRigidbodies)
        {
            Vector2 direction = rb.position - _playerMovement.Rigidbody.position;
            direction.Normalize();

            // The push uses the player's mass and dash speed, not the target's mass. A body at the
            // exact same position normalizes to a zero direction and gets no push.
            rb.AddForce(_playerMovement.Rigidbody.mass * (dashIsWellTimed ? 2 : 1) * totalDashSpeed * direction, ForceMode2D.Impulse);
        }

        float dashStartClampTimeToUse = _dashStartedClampTime;

        if (dashIsWellTimed)
        {
            dashStartClampTimeToUse *= 2;
        }

        // With bullet time, the waits use unscaled real time, so the dash timings do not depend on
        // Time.timeScale.
        if (!_playerMovement.HasBulletTimePowerUp)
        {
            yield return new WaitForSeconds(dashStartClampTimeToUse);
        }
        else
        {
            yield return new WaitForSecondsRealtime(dashStartClampTimeToUse);
        }

        // The cap is the dash speed without the well-timed doubling, so the doubled burst lasts
        // only until this clamp: 0.05 s, or 0.1 s when well timed.
        _playerMovement.Rigidbody.linearVelocity = Vector2.ClampMagnitude(_playerMovement.Rigidbody.linearVelocity, Mathf.Abs(totalDashSpeed));

        if (!_playerMovement.HasBulletTimePowerUp)
        {
            // Remaining dash time: 0.2 − 0.05 = 0.15 s normally, and 0.6 − 0.1 = 0.5 s when well
            // timed.
            yield return new WaitForSeconds(DashDurationToUse(dashIsWellTimed) - dashStartClampTimeToUse);
        }
        else
        {
            yield return new WaitForSecondsRealtime(DashDurationToUse(dashIsWellTimed) - dashStartClampTimeToUse);
        }

        _isDashing = false;

        if (_isFullyChargedDash)
        {
            _isFullyChargedDash = false;
            _playerMovement.PlayerVisualsHandler.DashEndResetVisuals();
        }

        if (dashIsWellTimed)
        {
            _playerMovement.PlayerVisualsHandler.ToggleWellTimedFullyChargedDashStatus(false);
        }

        _mostRecentDashLinearVelocity = Vector2.zero;

        if (flameTrailInstance != null)
        {
            flameTrailInstance.StopExpanding();
        }

        if (!_playerMovement.HasBulletTimePowerUp)
        {
            // Cooldown starts only after the dash ends, and _canDash turns true again only after
            // it.
            yield return new WaitForSeconds(_playerMovement.DashCooldownToUse);
        }
        else
        {
            yield return new WaitForSecondsRealtime(_playerMovement.DashCooldownToUse);
        }
        _canDash = true;
    }

    public Vector2 GetDashDirection(Vector2 movementInput, Quaternion rotation)
    {
        // Adds 90° so a z rotation of 0 faces +y. Angle 90° gives (cos, sin) = (0, 1).
        float angle = (rotation.eulerAngles.z + 90) * Mathf.Deg2Rad;
        Vector2 facingDirection = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));

        return facingDirection.normalized;
    }

    private void ResetVeloictyBasedOnMostRecentDash(int playerNumber)
    {
        // Acts only on this player's fully charged dash. It sets velocity back to the stored dash
        // velocity, including any well-timed doubling.
        if (playerNumber != _playerMovement.PlayerNumber || !IsFullyChargedDash)
            return;

        _playerMovement.Rigidbody.linearVelocity = _mostRecentDashLinearVelocity;
    }

    public void ClampDashBulletTimeEnded()
    {
        // Uses the latest multiplier, so the cap is zero before any dash and after a round reset.
        _playerMovement.Rigidbody.linearVelocity = Vector2.ClampMagnitude(_playerMovement.Rigidbody.linearVelocity, Mathf.Abs(TotalDashSpeedIncludingMostRecentDashHeldTimeMultiplier));
    }

    #endregion

    #region Collision Response

    private Vector2 _previousVelocity = Vector2.zero;

    void OnCollisionEnter2D(Collision2D collision)
    {
        // While dashing, any non-static body hit is pushed along the centre-to-centre line with
        // 30% of the charged dash impulse. An opponent in versus team mode triggers the
        // invincibility attempt only on a fully charged dash.
        if(IsDashing && collision.rigidbody != null && collision.rigidbody.bodyType != RigidbodyType2D.Static)
        {
            Vector2 pushDirection = collision.transform.position - transform.position;
            pushDirection.Normalize();

            collision.rigidbody.AddForce((TotalDashSpeedIncludingMostRecentDashHeldTimeMultiplier * _playerMovement.Rigidbody.mass * 0.3f) * pushDirection, ForceMode2D.Impulse);

            if(PlayerManager.Instance.IsPlayingVersusTeamMode && IsFullyChargedDash && collision.rigidbody.gameObject.TryGetComponent(out PlayerMovement otherPlayerMovement))
            {
                _playerMovement.AttemptToggleInvincibilityForDashingIntoOpponent(otherPlayerMovement);
            }
        }
        else if(collision.contactCount > 0 && collision.gameObject.GetComponent<PlayerMovement>() == null)
        {
            // This branch runs when not dashing, or when dashing into a static or bodiless object,
            // and only for non-players. Example: previous velocity (4, 0) on a contact normal (−1,
            // 0) reflects to (−4, 0), then damps to (−3.2, 0).
            ContactPoint2D contact = collision.GetContact(0);
            Vector2 reflectVector = Vector2.Reflect(_previousVelocity, contact.normal);
            _playerMovement.Rigidbody.linearVelocity = reflectVector * 0.8f; // Dampen the reflect vector a bit.
        }
    }

    #endregion
}
