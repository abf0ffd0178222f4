using System.Collections;
using UnityEngine;

/// <summary>
/// Largely meant to hold the visuals-related methods of the ObjectVisualsHandler class.
/// Mainly pertains to methods that deal with rendering of objects in the scene.
/// </summary>
public class ObjectVisualsHandler
{
    private static readonly float _takeDamageNegativeEffectTime = 0.125f;
    private static readonly float _percentHealthThresholdForLowHealthHitEffect = 0.25f;

    protected readonly Transform _movableTransform;
    private readonly SpriteRenderer _spriteRenderer;
    private readonly SpriteRenderer[] _childSpriteRenderers;
    
    private Task _takeDamageNegativeEffectTask;
    private Task _defeatFadeEffectTask;
    private Task _healthLowHitEffectLerpTask;
    
    protected Material SharedMaterial { get; private set; }
    
    public bool DefeatFadeEffectTaskIsRunning => _defeatFadeEffectTask.IsTaskRunning();
    
    public ObjectVisualsHandler(Transform movableTransform, SpriteRenderer spriteRenderer, Material sharedMaterial)
    {
        _movableTransform = movableTransform;
        _spriteRenderer = spriteRenderer;
        // Inactive children are included so they flip too once they are shown.
        _childSpriteRenderers = _spriteRenderer.GetComponentsInChildren<SpriteRenderer>(true);
        // The main renderer is removed so flipping the children does not touch it a second time.
        _childSpriteRenderers = System.Array.FindAll(_childSpriteRenderers, sr => sr != _spriteRenderer);
        SharedMaterial = sharedMaterial;
    }
    
    public virtual void ResetAllVisuals()
    {
        // The low health glow is stopped inside DisableAllOfTheAllInOneSpriteShaderSetting.
        _takeDamageNegativeEffectTask.StopTask();
        _defeatFadeEffectTask.StopTask();
        DisableAllOfTheAllInOneSpriteShaderSetting();
    }

    /// <summary>
    /// Mirrors sprite depending on the direction of the shooter, will see if shooter is facing right or left, and flip the
    /// sprite accordingly.
    /// </summary>
    public void CheckForMirroringSprite()
    {
        float shooterAngle = _movableTransform.eulerAngles.z;
        
        // Normalize angle to be within -180 and 180 degrees
        if (shooterAngle > 180f)
        {
            // Example: a z rotation of 270 becomes -90, which counts as facing left and flips the
            // sprites.
            shooterAngle -= 360f;
        }

        if (shooterAngle < 0)
        {
            _spriteRenderer.flipX = true;
            foreach (var child in _childSpriteRenderers)
            {
                child.flipX = true;
            }
        }
        else
        {
            _spriteRenderer.flipX = false;
            foreach (var child in _childSpriteRenderers)
            {
                child.flipX = false;
            }
        }
    }
    
    /// <summary>
    /// Disables some, but not all, of the all in one shader entirely, which is good for resetting
    /// effect states between rounds. Do note, that this does not fully turn off all the shader types,
    /// which is essential in order for some effects from bullet hell to work.
    /// </summary>
    public virtual void DisableAllOfTheAllInOneSpriteShaderSetting()
    {
        SharedMaterial.ToggleHueShiftEffect(false, 0f, 1f, 1f);
        SharedMaterial.EndTaskLerpingHitEffectGlowAndResetValues(ref _healthLowHitEffectLerpTask);
        SharedMaterial.ToggleFadeEffect(false, 0f, 0f, 0f, 0f);
        SharedMaterial.ToggleNegativeEffect(false, 0f);
        SharedMaterial.ToggleFlickerEffect(false, 0.5f, 0.5f, 0.5f);
        SharedMaterial.ToggleHologramEffect(false, 0f, 0f, 0f, 0f, 0f, 0f);
    }
    
    #region Effect Trigger Methods

    /// <summary>
    /// This method is extracted so that the shooter that is in single player mode can play take damaged like effects.
    /// </summary>
    public void TriggerTakeDamageEffects(bool useFlicker = true, bool useHologramEffect = false)
    {
        // Outside a round, hits show no flash and give no invincibility visuals.
        if (!LevelManager.Instance.RoundInProgress)
        {
            return;
        }
        
        // Hits during an ongoing flash neither restart it nor retrigger the flicker.
        if (!_takeDamageNegativeEffectTask.IsTaskRunning())
        {
            SharedMaterial.SetupTaskToLerpNegativeEffectAmount(ref _takeDamageNegativeEffectTask, 0f, 1f, _takeDamageNegativeEffectTime, _takeDamageNegativeEffectTime, 0f);
        
            TriggerInvincibilityEffects(useFlicker, useHologramEffect);
        }
    }
    
    public void TriggerAboutToDisappearEndlessFlicker()
    {
        TriggerInvincibilityEffects();
    }

    /// <summary>
    /// Method for triggering the visual flicker and hologram effects that occur when an player/units becomes invincible.
    /// Note: This does not cover take damage effects!
    /// </summary>
    /// <param name="useFlicker">Whether to flicker sprite rapidly</param>
    /// <param name="useHologramEffect">Whether to use the dotted hologram effect during invincibility</param>
    public void TriggerInvincibilityEffects(bool useFlicker = true, bool useHologramEffect = false)
    {
        SharedMaterial.ToggleFlickerEffect(useFlicker, 0.5f, 0.8f, 0.4f);
        SharedMaterial.ToggleHologramEffect(useHologramEffect, 0.219f, 0f, 13.4f, 0.1f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Reserved for if the player has been defeated outright and must go through another round before being reset.
    /// </summary>
    public void TriggerDefeatedFadeEffect()
    {
        if (!_defeatFadeEffectTask.IsTaskRunning())
        {
            SharedMaterial.UnitDefeatedSetupTaskToLerpFadeAmount(ref _defeatFadeEffectTask);
            TriggerInvincibilityEnded();
        }
    }

    public void TriggerInvincibilityEnded()
    {
        // Once the invincibility ends, the flicker and other effects should end too.
        SharedMaterial.ToggleFlickerEffect(false, 0.5f, 0.5f, 0.5f);
        SharedMaterial.ToggleHologramEffect(false, 0f, 0f, 0f, 0f, 0f, 0f);
    }
    
    /// <summary>
    /// Triggers the brightness shifting on and off. Assumes the brightness value provided is between 0f and 1f.
    /// </summary>
    public IEnumerator TriggerBrightnessChangeOnOffEffect(MonoBehaviour caller, bool turnOn, float brightenssForDisabledToUse)
    {
        // A value of 1 or more skips both steps and the coroutine ends at once.
        if (brightenssForDisabledToUse < 1f)
        {
            Task lerpTask = null;
            var startBrightness = turnOn ? brightenssForDisabledToUse : 2f;
            var endBrightness = turnOn ? 1f : brightenssForDisabledToUse;
            var lerpTime = turnOn ? 0.1f : 0.2f;
            SharedMaterial.SetupTaskToLerpBrightnessToPointHueShift(ref lerpTask, 1f, startBrightness, endBrightness, lerpTime);
        
            // The task is only set up this frame, so one frame passes before its end is awaited.
            yield return null;
            yield return caller.StartCoroutine(lerpTask.WaitForTaskToEnd());

            if (turnOn)
            {
                // Turning on ends with a second lerp of the brightness from 2 back to 1; 2 is
                // also where turning off starts.
                SharedMaterial.SetupTaskToLerpBrightnessToPointHueShift(ref lerpTask, 1f, 2f, 1f, 0.1f);
        
                yield return null;
                yield return caller.StartCoroutine(lerpTask.WaitForTaskToEnd());
            }
        }
    }
    
    #endregion Effect Trigger Methods

    #region Low Health Triggering

    public void CheckIfLowHealthHitEffectShouldTrigger(int currentHealth, int maxHealth, bool tookDamage)
    {
        // If we just took damage and the task is alrady running, we don't need to update it.
        // Or if we didn't take damage and the task is not running, we don't need to update it.
        if ((tookDamage && _healthLowHitEffectLerpTask.IsTaskRunning()) ||
            (!tookDamage && !_healthLowHitEffectLerpTask.IsTaskRunning()))
        {
            return;
        }
        
        // Trigger if the hp was just lowered and the threshold is met.
        if (tookDamage &&
            !_healthLowHitEffectLerpTask.IsTaskRunning() &&
            (float)currentHealth / maxHealth <= _percentHealthThresholdForLowHealthHitEffect)
        {
            SharedMaterial.SetupTaskToEndlessLerpHitEffectGlowAmount(ref _healthLowHitEffectLerpTask, 10f, 85f, 1f, 0.35f, 0.008f);
            return;
        }
        
        // The glow only ends once health rises back above a quarter, so damage never clears it.
        if (!tookDamage &&
            _healthLowHitEffectLerpTask.IsTaskRunning() &&
            (float)currentHealth / maxHealth > _percentHealthThresholdForLowHealthHitEffect)
        {
            SharedMaterial.EndTaskLerpingHitEffectGlowAndResetValues(ref _healthLowHitEffectLerpTask);
        }
    }

    #endregion Low Health Triggering
}
