/*
 * Drives a player's particle and shared-material effects when its owner calls in: movement flames,
 * flame lifetime per speed-boost status, an energy-stored flame trail, smoke puffs with sounds,
 * dash-charge glow and hue shift, warp distortion, a hit effect and the sharp sprite. The
 * constructor takes three particle systems from child indices 3, 4 and 5 of the player's
 * transform, so that child order must hold. Material effects go through calls on the base class's
 * SharedMaterial, and ResetAllVisuals stops the two running tasks and restores default flame
 * settings.
 */
using UnityEngine;
using Mole.AudioManagement;

public class PlayerVisualsHandler : ObjectVisualsHandler
{
  private readonly PlayerMovement _playerMovement;
  private readonly ParticleSystem _smokePuffParticles;

  private readonly ParticleSystem _playerMovingFlameParticles;
  /// <summary>
  /// A MainModule is a handle; setting its properties writes straight to the particle system, so
  /// caching it is enough to change lifetime and size later.
  /// </summary>
  private ParticleSystem.MainModule _mainModulePlayerMovingFlameParticles;
  private SpeedBoostStatus _currentSpeedBoostStatus;
  private static readonly float _slowPlayerMovingFlameLifetime = 0.05f;
  private static readonly float _normalPlayerMovingFlameLifetime = 0.1f;
  private static readonly float _fastPlayerMovingFlameLifetime = 0.2f;
  private static readonly Vector2 _normalStartSizePlayerMovingFlameParticles = new(0.75f, 1.25f);
  private static readonly Vector2 _wellTimedDashStartSizePlayerMovingFlameParticles = new(2f, 2.5f);

  private readonly ParticleSystem _flameTrailEnergyStoredParticles;

  private static readonly float _dashChargingGlowMultiplier = 7.5f;
  private Task _dashFullyChargedHueShiftTask;
  private static readonly float _dashFullyChargedHueShiftTime = 0.25f;
  /// <summary>
  /// Makes the fully-charged hue shift, glow boost and sound fire once per charge;
  /// DashEndResetVisuals and ResetAllVisuals clear it.
  /// </summary>
  private bool _dashFullyChargedAlreadyTriggered;

  private Task _spawnInWarpDistortionTask;

  public PlayerVisualsHandler(PlayerMovement playerMovement, Transform movableTransform, SpriteRenderer spriteRenderer, Material sharedMaterial) : base(movableTransform, spriteRenderer, sharedMaterial)
  {
    _playerMovement = playerMovement;
    _smokePuffParticles = playerMovement.transform.GetChild(3).GetComponent<ParticleSystem>();

    _playerMovingFlameParticles = playerMovement.transform.GetChild(4).GetComponent<ParticleSystem>();
    _mainModulePlayerMovingFlameParticles = _playerMovingFlameParticles.main;
    _mainModulePlayerMovingFlameParticles.startLifetime = _normalPlayerMovingFlameLifetime;

    _flameTrailEnergyStoredParticles = playerMovement.transform.GetChild(5).GetComponent<ParticleSystem>();

    ParticleSystem.MainModule mainModuleFlameTrailEnergyStoredParticles = _flameTrailEnergyStoredParticles.main;
    // The trail is tinted with the player's shape color once, at construction.
    mainModuleFlameTrailEnergyStoredParticles.startColor = playerMovement.ShapeColor;

    // Starts with glow and warp distortion switched off on the shared material.
    DisableAllOfTheAllInOneSpriteShaderSetting();
  }

  public override void ResetAllVisuals()
  {
    _dashFullyChargedHueShiftTask.StopTask();
    _dashFullyChargedAlreadyTriggered = false;
    ToggleWellTimedFullyChargedDashStatus(false);

    // Passing false stops only this system, not its child systems.
    _flameTrailEnergyStoredParticles.Stop(false);

    _spawnInWarpDistortionTask.StopTask();

    base.ResetAllVisuals();
  }

  public void UpdateMovementParticles(bool isInputtingForMovement)
  {
    if (isInputtingForMovement)
    {
      // Flames start only while the player can move, but stopping doesn't check that; StopEmitting
      // lets existing particles finish their lifetime.
      if (!_playerMovingFlameParticles.isPlaying && _playerMovement.CanMove)
        _playerMovingFlameParticles.Play(false);
    }
    else
    {
      if (_playerMovingFlameParticles.isPlaying)
        _playerMovingFlameParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
    }
  }

  public void SpeedBoostStatusChanged(SpeedBoostStatus speedBoostStatus)
  {
    // Unchanged status returns early, so repeated calls don't rewrite the lifetime.
    if (_currentSpeedBoostStatus == speedBoostStatus)
      return;

    _currentSpeedBoostStatus = speedBoostStatus;

    // Slow gives 0.05 s, Fast 0.2 s, and any other status 0.1 s.
    _mainModulePlayerMovingFlameParticles.startLifetime = speedBoostStatus switch
    {
      SpeedBoostStatus.Slow => _slowPlayerMovingFlameLifetime,
      SpeedBoostStatus.Fast => _fastPlayerMovingFlameLifetime,
      _ => _normalPlayerMovingFlameLifetime
    };
  }

  public void FlameTrailStatusChanged(bool enabled)
  {
    if (enabled)
      _flameTrailEnergyStoredParticles.Play(false);
    else
      _flameTrailEnergyStoredParticles.Stop(false);
  }

  public void SmokePuffEffect(bool useCustomSound, SoundType soundToPlay, bool playSound = true)
  {
    if (playSound)
      SoundManager.PlaySound(useCustomSound ? soundToPlay : SoundType.Swap, 1f);

    _smokePuffParticles.Play(false);
  }

  public override void DisableAllOfTheAllInOneSpriteShaderSetting()
  {
    base.DisableAllOfTheAllInOneSpriteShaderSetting();

    SharedMaterial.ToggleGlowEffect(false, Color.white, 0f, 1f);
    SharedMaterial.ToggleWarpDistortionEffect(false, 0f, 0f, 0.05f);
  }

  public void TriggerPreRoundStartVisualEffect()
  {
    // In case of quick restart
    _spawnInWarpDistortionTask.StopTask();

    // Setup receives the task by reference so the running task can be stopped on the next call or
    // in ResetAllVisuals.
    SharedMaterial.SetupTaskToLerpWarpDistortionStrengthToPoint(ref _spawnInWarpDistortionTask, 0.02f, 0f, 8.6f, 2.1f, 0.4f);
  }

  public void DashChargingUpdate(float currentDashHeldTimeMultiplier)
  {
    // Below full charge the glow scales linearly, e.g. 0.4 gives 0.4 × 7.5 = 3; at 1 or more the
    // hue shift, full 7.5 glow and sound start once.
    if (currentDashHeldTimeMultiplier >= 1)
    {
      if (!_dashFullyChargedAlreadyTriggered)
      {
        _dashFullyChargedAlreadyTriggered = true;

        SharedMaterial.SetupTaskToLerpHueShift(ref _dashFullyChargedHueShiftTask, 1f, 1f, 0f, 359f, _dashFullyChargedHueShiftTime, 0f, 0f);
        SharedMaterial.UpdateGlowEffectIntensity(_dashChargingGlowMultiplier);

        SoundManager.PlaySound(SoundType.DashFullyCharged_S, 1);
      }
    }
    else
      SharedMaterial.UpdateGlowEffectIntensity(currentDashHeldTimeMultiplier * _dashChargingGlowMultiplier);
  }

  public void DashEndResetVisuals()
  {
    SharedMaterial.ToggleGlowEffect(false, Color.white, 0f, 1f);
    // Clearing the flag lets the next charge trigger the fully charged effects again.
    _dashFullyChargedAlreadyTriggered = false;
    SharedMaterial.ToggleWarpDistortionEffect(false, 0f, 0f, 0.05f);
  }

  public void ToggleWellTimedFullyChargedDashStatus(bool enable)
  {
    // Enabled gives a random start size between 2 and 2.5, otherwise between 0.75 and 1.25.
    Vector2 particleSystemValues = enable ? _wellTimedDashStartSizePlayerMovingFlameParticles : _normalStartSizePlayerMovingFlameParticles;
    _mainModulePlayerMovingFlameParticles.startSize = new ParticleSystem.MinMaxCurve(particleSystemValues.x, particleSystemValues.y);
  }
  public void FullyChargedDashStarted()
  {
    SharedMaterial.ToggleWarpDistortionEffect(true, 0.015f, 19.1f, 1.4f);
  }

  public void HealthChangeOverTimeUpdate(float currentPercentageOfWayToHealthChange)
  {
    // The fraction is scaled to a percentage and capped: 0.5 gives 50 and 1.3 gives 100, while
    // zero or less turns the effect off.
    if (currentPercentageOfWayToHealthChange <= 0)
      SharedMaterial.ToggleHitEffect(false, 1f, 0.008f);
    else
    SharedMaterial.ToggleHitEffect(true, Mathf.Min(100f, currentPercentageOfWayToHealthChange * 100), 0.008f);
  }

  public void SharpPowerUpUpdated(bool enabled)
  {
    // Shows or hides the extra sprite on the player, then puffs with a pickup or switch-off sound.
    _playerMovement.SharpSpriteRenderer.enabled = enabled;
    SmokePuffEffect(true, enabled ? SoundType.KeyPickup : SoundType.SwitchOff);
  }

  public void ScoreChangeOverTimePointsEarned(int playerNumber, int pointsToAward, NonPlayerHealth nonPlayerHealth)
  {
    // Only this player's points trigger the puff, which plays without sound.
    if (playerNumber != _playerMovement.PlayerNumber)
      return;

    SmokePuffEffect(false, SoundType.BellDing, false);
  }
}
