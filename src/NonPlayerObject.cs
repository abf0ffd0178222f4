using Mole.AudioManagement;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// This script is the baseline for a NonPlayer object.
/// What makes an object a 'NonPlayer' object? The fact it follows a strict set of standards
/// where score and damage are counted towards the final totals as means of ending a round.
/// These object have a unique on and off management system that allows anything like a light, animator,
/// movements with a Rigidbody2D and more to be turned off and on with a high degree of control.
///
/// Optional Requirements
/// * _health - NonPlayerHealth component.
/// * _sharedMaterialManager - SharedMaterialManager component that controls the material and visuals.
/// </summary>
public class NonPlayerObject : MonoBehaviour, IToggleable, IPoolable
{
    #region Inspector Variables
    [Header("Optional Health Props")]
    [SerializeField] private NonPlayerHealth _health;

    [Header("Optional Visuals Props")]
    [SerializeField] private SharedMaterialManager _sharedMaterialManager;
    [SerializeField] private Animator _animator;
    /// <summary>
    /// Zero is treated as unset, so a zero from the inspector falls back to the 0.35 default
    /// brightness used while the object is turned off.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _brightnessForDisabled;

    [SerializeField] private bool _useLight;
    [SerializeField] private Light2D _light;

    [Header("Collider Settings")]
    [SerializeField, Tooltip("Keep the collider enabled even when the object is turned off. Defaults to false.")] private bool _forceColliderActiveWhenTurnedOff;

    [Header("On/Off Management")]
    [SerializeField] private float _startDelay = 0f;

    #endregion

    #region Local Variables

    private bool _startDelayEnded;

    /// <summary>
    /// Defaults to on so an object that is never toggled externally still turns on once its start
    /// delay ends.
    /// </summary>
    private bool _onOffSwitchSetThisToOn = true;
    private Task _turningOnOffTask;
    private bool _currentlyTurnedOn;

    /// <summary>
    /// allow access to the health component
    /// </summary>
    public NonPlayerHealth Health
    {
        get => _health;
    }

    /// <summary>
    /// An object in delayed defeat still counts as alive, so it stays turned on until the delay
    /// finishes. Objects without health are always alive.
    /// </summary>
    protected bool IsAlive => Health == null || (!Health.IsDefeated || Health.IsInDelayedDefeat);

    protected SharedMaterialManager SharedMaterialManager => _sharedMaterialManager;

    protected ObjectVisualsHandler VisualsHandler { get; private set; }

    #endregion

    #region On/Off Management

    /// <param name="enable">true to enable, false to disable</param>
    private void ToggleAnimator(bool enable)
    {
        if (_animator != null)
        {
            _animator.speed = enable ? 1f : 0f;
        }
    }
    /// <summary>
    /// Fallback brightness used whenever _brightnessForDisabled is zero.
    /// </summary>
    private static float _defaultBrightnessForDisabled = 0.35f;
    private float BrightenssForDisabledToUse
    {
        get
        {
            return _brightnessForDisabled > 0f ? _brightnessForDisabled : _defaultBrightnessForDisabled;
        }
    }

    /// <param name="enable">true to enable, false to disable</param>
    private void ToggleLight(bool enable)
    {
        if (_light == null)
        {
            return;
        }
        _light.enabled = enable;
    }

    /// <param name="enable">true to enable, false to disable</param>
    private void ToggleCollider(bool enable)
    {
        if (_collider == null)
        {
            return;
        }
        // The force flag only keeps the collider on. It never stops a turn-on from enabling it.
        _collider.enabled = enable || _forceColliderActiveWhenTurnedOff;
    }

    private void StopMovement()
    {
        if (_rigidbody != null)
        {
            _rigidbody.linearVelocity = Vector2.zero;
            _rigidbody.angularVelocity = 0f;
        }
    }
    #endregion

    #region Getters

    public DamageSource DamageSource => _damageSource;
    private DamageSource _damageSource;

    public NonPlayerObjectMovement NonPlayerMovement => _nonPlayerMovement;
    private NonPlayerObjectMovement _nonPlayerMovement;

    private Rigidbody2D _rigidbody;
    private Collider2D _collider;
    #endregion

    #region Delayed Defeat Effects

    private Task _delayedDefeatFlashTask;

    #endregion
    #region Events And Triggers

    /// <remarks>
    /// tells spawner to update that we decided to turn off, so another one can be enabled
    ///
    /// turned off means we are no longer actively in the game but could be turned back on
    /// </remarks>
    public delegate void TriggerTurnOffNonPlayer();
    public event TriggerTurnOffNonPlayer OnTriggerTurnOffNonPlayer;

    /// <remarks>
    /// tells spawner to update that we decided to turn on, so another one can be disabled
    ///
    /// turned on means we are back in the game again
    /// </remarks>
    public delegate void TriggerTurnOnNonPlayer();
    public event TriggerTurnOnNonPlayer OnTriggerTurnOnNonPlayer;

    /// <summary>
    /// if you are overriding this method, make sure to call the base method first
    /// </summary>
    protected virtual void Start()
    {
        StartAndPoolConfigSharedLogic();

        if (SharedMaterialManager != null)
        {
            VisualsHandler = new ObjectVisualsHandler(transform, SharedMaterialManager.ParentSpriteRend,
                SharedMaterialManager.SharedMaterial);
        }

        // Starts off so that the first AttemptToToggleOnOffStateOfSpawner call takes the turn-on
        // branch and runs the on transition and event.
        _currentlyTurnedOn = false;   // will turn on when the start delay timers is over
        if (_startDelay <= 0f)
        {
            _startDelayEnded = true;
            AttemptToToggleOnOffStateOfSpawner();
        }
        else
        {
            _startDelayEnded = false;
            // The collider is disabled during the delay so the object cannot be hit or deal damage
            // before it appears.
            ToggleCollider(false);

            StartCoroutine(DelayStart());
        }

        if (Health != null)
        {
            // Health is given the IsToggledOn check so it can ask whether this object is currently
            // active.
            Health.InitializeIsToggledChecker(IsToggledOn);
            Health.OnHealthChanged += HandleHealthChanged;

            if (VisualsHandler != null)
            {
                Health.OnInvincibilityEnded += VisualsHandler.TriggerInvincibilityEnded;
            }

            Health.OnRespawnAfterCooldown += RespawnAfterCooldown;

            Health.OnDelayedDefeatStarted += HandleDelayedDefeatStarted;
            Health.OnDelayedDefeatEnded += HandleDelayedDefeatEnded;
        }

        // Runs after the toggle logic, so with a start delay the light is switched on here even
        // though the object is still off until DelayStart finishes.
        ToggleLight(_useLight);
    }

    /// <summary>
    /// This shares the other object's handler instance rather than building a new one, so visual
    /// effects triggered on either object go through the same handler.
    /// </summary>
    protected void MatchOtherNonPlayerObjectSharedMaterialAndVisuals(NonPlayerObject otherNonPlayerObject)
    {
        _sharedMaterialManager = otherNonPlayerObject.SharedMaterialManager;
        VisualsHandler = otherNonPlayerObject.VisualsHandler;
    }

    /// <summary>
    /// Runs from both Start and Configure. Each lookup only fills a reference that is still null,
    /// so running it again for a pooled object keeps the references it already has.
    /// </summary>
    private void StartAndPoolConfigSharedLogic()
    {
        // The SharedMaterialManager is looked up only on the first child, and only when the
        // inspector left it empty.
        if (SharedMaterialManager == null && transform.childCount > 0)
        {
            // check the child
            Transform child = transform.GetChild(0);
            if (child != null && SharedMaterialManager == null)
            {
                _sharedMaterialManager = child.GetComponent<SharedMaterialManager>();
            }
        }

        if (Health == null)
        {
            _health = GetComponent<NonPlayerHealth>();
        }

        if (DamageSource == null)
        {
            _damageSource = GetComponent<DamageSource>();
        }

        if (_nonPlayerMovement == null)
        {
            _nonPlayerMovement = GetComponent<NonPlayerObjectMovement>();
        }

        if (_collider == null)
        {
            _collider = GetComponent<Collider2D>();
        }

        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        if (SharedMaterialManager != null)
        {
            // Resets the shared material's hue shift to the disabled brightness on each Start and
            // pool configure.
            SharedMaterialManager.SharedMaterial
                .ToggleHueShiftEffect(true, 0f, 1f, BrightenssForDisabledToUse);
        }
    }

    /// <summary>
    /// note. If you override this method you must call base.OnDestroy()
    /// </summary>
    protected virtual void OnDestroy()
    {
        // nullity checks are included
        if (Health != null)
        {
            Health.OnHealthChanged -= HandleHealthChanged;
            if (VisualsHandler != null)
            {
                Health.OnInvincibilityEnded -= VisualsHandler.TriggerInvincibilityEnded;
            }
            Health.OnRespawnAfterCooldown -= RespawnAfterCooldown;

            Health.OnDelayedDefeatStarted -= HandleDelayedDefeatStarted;
            Health.OnDelayedDefeatEnded -= HandleDelayedDefeatEnded;
        }
    }

    protected virtual void Update()
    {
        // The despawn countdown starts one Update after Configure instead of inside it, and only
        // for pooled objects. Configure must set _isConfigured for this to run.
        if (_isConfigured &&
            _isCountdownStarted == false)
        {
            _isCountdownStarted = true;
            if (_pool != null)
            {
                _poolDespawnCountdownCoroutine = StartCoroutine(PoolDespawnCountdown());
            }
        }
    }

    public void Initialize(ObjectPool pool)
    {
        _pool = pool;
    }

    #endregion

    #region Pooling Logic

    private bool _isConfigured;
    private bool _isCountdownStarted;
    private float _countdownPoolTimeRemaining;
    private bool _countdownPoolSpecialEffectActive;
    private Coroutine _poolDespawnCountdownCoroutine;

    /// <summary>
    /// used for pooled objects, this method is used to configure the object before it is spawned
    ///
    /// note: this is typically called before Start method and first time when object is created
    /// </summary>
    /// <param name="parameters">the parameters to configure the object
    /// - [0]: The custom data applied to this object before run (NonPlayerObjectSpawningCustomData)
    /// - [1]: timeTillDespawn time until the object is despawned automatically (float)
    /// </param>
    public void Configure(params object[] parameters)
    {
        // Both checks use pattern matching, so a wrong type in either slot, such as an int instead
        // of a float, takes the invalid branch.
        if (parameters.Length >= 2 && // at least two parameters are required to configure the object
           parameters[0] is NonPlayerObjectSpawningCustomData customDataToApply &&
           parameters[1] is float timeTillDespawn)
        {
            StartAndPoolConfigSharedLogic();

            customDataToApply.ApplyCustomData(this);

            // Setting this to true before the attempt lets an object that is toggled off take the
            // turn-off branch. One turned off for a reason Configure clears (a defeat or an
            // unfinished start delay) takes the turn-on branch. An object already in the on state
            // skips any transition.
            _currentlyTurnedOn = _currentlyTurnedOn || !_onOffSwitchSetThisToOn;
            _startDelayEnded = true;
            AttemptToToggleOnOffStateOfSpawner();

            // This runs after the toggle attempt, so the light is set from the custom data even if
            // the attempt just turned it off.
            _useLight = customDataToApply.UseLight;
            ToggleLight(_useLight);

            VisualsHandler?.ResetAllVisuals();

            _countdownPoolTimeRemaining = timeTillDespawn;
            _countdownPoolSpecialEffectActive = false;
            _poolDespawnCountdownCoroutine = null;

            _isConfigured = true;
            _isCountdownStarted = false;
        }
        else
        {
            Debug.LogWarning("Invalid parameters passed to PowerUpComponent.Configure.");
            ReturnToPool(false); // return the object to the pool immediately if invalid parameters are passed
        }
    }

    /// <summary>
    /// returns the object to the pool if it has not been returned yet.
    /// </summary>
    private void ReturnToPool(bool useParticleEffect)
    {
        // This guard makes repeat calls harmless for pooled objects: a second return while
        // unconfigured does nothing. Non-pooled objects skip the guard and are destroyed.
        if (_isConfigured == false &&
            _pool != null)
        {
            return;
        }

        if (useParticleEffect &&
            LevelManager.Instance.MovementIsFrozen == false) // no effects when the game is stopped (used Level Manager to make sure it accurately counts)
        {
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
        }

        // stop the despawn countdown
        if (_poolDespawnCountdownCoroutine != null)
        {
            StopCoroutine(_poolDespawnCountdownCoroutine);
            _poolDespawnCountdownCoroutine = null;
        }

        // if pool isn't null, return the object to the pool
        if (_pool != null)
        {
            _isConfigured = false;
            _isCountdownStarted = false; // reset the flag

            _pool.ReturnObject(gameObject);
        }
        else // otherwise, destroy the object
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Counts in whole seconds. For example, with 5.5 seconds the values go 4.5, 3.5, 2.5, and
    /// flickering starts at 2.5. It ends at -0.5, after six waits.
    /// </summary>
    private IEnumerator PoolDespawnCountdown()
    {
        // Zero or a negative lifetime means no automatic despawn.
        if (_countdownPoolTimeRemaining <= 0f)
        {
            yield break; // exit if no time is set
        }

        while (_countdownPoolTimeRemaining > 0f)
        {
            yield return new WaitForSeconds(1f); // wait for 1 second
            _countdownPoolTimeRemaining -= 1f;

            if (_countdownPoolTimeRemaining <= 3f &&
                _countdownPoolSpecialEffectActive == false)
            {
                _countdownPoolSpecialEffectActive = true;
                VisualsHandler?.TriggerAboutToDisappearEndlessFlicker();
            }
        }

        ReturnToPool(true); // return the object to the pool
    }
    #endregion

    #region Health Management

    private void HandleHealthChanged(int currentHealth, int maxHealth, bool tookDamage)
    {
        // if not fully defeated yet, trigger visual effect and check the health for low visual affects and see if this should trigger
        if (currentHealth > 0)
        {
            if (tookDamage)
            {
                VisualsHandler?.TriggerTakeDamageEffects(true, false);
            }

            VisualsHandler?.CheckIfLowHealthHitEffectShouldTrigger(currentHealth, maxHealth, tookDamage);
        }
        else // if defeated, trigger defeat effect and deactivate it after the effect is done (if the object will not respawn after defeat)
        {
            if (Health.RespawnAfterDefeat)
            {
                VisualsHandler?.TriggerTakeDamageEffects(false, false);
                // Health is zero, so IsAlive is false unless the object is in delayed defeat, and
                // the attempt turns the object off until RespawnAfterCooldown runs.
                AttemptToToggleOnOffStateOfSpawner(); // will toggle off the spawner
            }
            else
            {
                VisualsHandler?.TriggerDefeatedFadeEffect();

                ToggleLight(false);
                StartCoroutine(DestroyAfterFullyFaded());
            }
        }
    }

    private IEnumerator DestroyAfterFullyFaded()
    {
        // Waits one frame so the fade task has begun before its running flag is polled. Otherwise
        // WaitUntil could pass at once.
        yield return null; // delay so the full defeat effect triggers when done
        yield return new WaitUntil(() => VisualsHandler == null || VisualsHandler.DefeatFadeEffectTaskIsRunning == false);
        ReturnToPool(false);
    }
    private void RespawnAfterCooldown()
    {
        // turn back on after the health is reset
        AttemptToToggleOnOffStateOfSpawner();
    }

    #endregion

    #region Delayed Defeat

    private void HandleDelayedDefeatStarted()
    {
        // end the delayed despawn warning visuals if they exist and play the flash task
        if (_poolDespawnCountdownCoroutine != null)
        {
            // Stopping the countdown here means a delayed defeat is never cut short by the
            // automatic despawn.
            StopCoroutine(_poolDespawnCountdownCoroutine);
            _poolDespawnCountdownCoroutine = null;
            if (_countdownPoolSpecialEffectActive &&
                VisualsHandler != null)
            {
                _countdownPoolSpecialEffectActive = false;
                // This calls the invincibility-ended visuals to clear the despawn flicker.
                VisualsHandler.TriggerInvincibilityEnded();
            }
        }

        if (VisualsHandler != null &&
            SharedMaterialManager != null)
        {
            // Runs the endless glow flash for the delayed defeat. The task is kept by ref so
            // HandleDelayedDefeatEnded can stop it.
            SharedMaterialManager.SharedMaterial.SetupTaskToEndlessLerpHitEffectGlowAmount(
                ref _delayedDefeatFlashTask, 40f, 100f, 0.3f, 0.2f, 0.008f);
        }
    }

    private void HandleDelayedDefeatEnded()
    {
        // end the flash task in delayed defeat
        if (SharedMaterialManager != null)
        {
            SharedMaterialManager.SharedMaterial.EndTaskLerpingHitEffectGlowAndResetValues(ref _delayedDefeatFlashTask);
        }
    }

    #endregion

    #region ON OFF Methods

    public bool IsPartOfPool => _pool != null;
    private ObjectPool _pool;

    /// <summary>
    /// will toggle the spawner on if the start delay is over
    /// </summary>
    public void ToggleOn()
    {
        _onOffSwitchSetThisToOn = true;
        AttemptToToggleOnOffStateOfSpawner();
    }

    /// <summary>
    /// will toggle the spawner off if the start delay is over
    /// </summary>
    public void ToggleOff()
    {
        _onOffSwitchSetThisToOn = false;
        AttemptToToggleOnOffStateOfSpawner();
    }

    public bool IsToggledOn()
    {
        // Also stays false while an on or off brightness transition is still running, so movement
        // and health do not treat the object as active during a fade.
        return _onOffSwitchSetThisToOn && _startDelayEnded && IsAlive && _currentlyTurnedOn && _turningOnOffTask.IsTaskRunning() == false;
    }

    #endregion
    private IEnumerator DelayStart()
    {
        float timeRemaining = _startDelay;           // Store a reference to starting time
        bool firstWarningPlayed = false;
        bool secondWarningPlayed = false;
        while (timeRemaining > 0f) // Loop until time remaining reaches 0
        {
            // The countdown pauses while movement is frozen, and no warnings play then.
            if (LevelManager.Instance.MovementIsFrozen == false)
            {
                timeRemaining -= Time.deltaTime;  // Subtract time since the last frame from time remaining

                // Because of the else-if, both warnings cannot fire in the same frame. If one
                // frame drops the time from above 1 to 0.5 or less, only the first plays now and
                // the second plays next frame, unless the loop has ended.
                if (timeRemaining <= 1f && firstWarningPlayed == false)
                {
                    firstWarningPlayed = true;
                    BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
                    SoundManager.PlaySound(SoundType.ItemBuff);
                }
                else if (timeRemaining <= 0.5f && secondWarningPlayed == false)
                {
                    secondWarningPlayed = true;
                    BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
                    SoundManager.PlaySound(SoundType.ItemBuff);
                }
            }

            yield return null;                     // Yield for a frame
        }

        _startDelayEnded = true;
        AttemptToToggleOnOffStateOfSpawner();
    }

    /// <summary>
    /// This only acts on a change. Turn-off happens when the object is on and any condition fails.
    /// Turn-on happens when it is off and all conditions hold. Otherwise nothing happens, so repeat
    /// calls are harmless.
    /// </summary>
    private void AttemptToToggleOnOffStateOfSpawner()
    {
        if (_currentlyTurnedOn &&
            (_startDelayEnded == false ||
             _onOffSwitchSetThisToOn == false ||
             IsAlive == false))
        {
            _currentlyTurnedOn = false;

            ToggleLight(false);
            ToggleCollider(false);
            StopMovement();

            // The running transition is stopped first so an on and an off fade never run together.
            _turningOnOffTask.StopTask();
            _turningOnOffTask = new Task(TurnSpawnerOffTransition());
            ToggleAnimator(false);

            // Movement listens to this event to make its rigidbody kinematic and stop it.
            OnTriggerTurnOffNonPlayer?.Invoke();
        }
        else if (_currentlyTurnedOn == false &&
                 _startDelayEnded &&
                 _onOffSwitchSetThisToOn &&
                 IsAlive)
        {
            _currentlyTurnedOn = true;

            ToggleLight(_useLight);
            ToggleCollider(true);

            _turningOnOffTask.StopTask();
            _turningOnOffTask = new Task(TurnSpawnerOnTransition());
            ToggleAnimator(true);

            // Movement listens to this event and starts applying the initial force again.
            OnTriggerTurnOnNonPlayer?.Invoke();
        }
    }

    private IEnumerator TurnSpawnerOnTransition()
    {
        if (VisualsHandler != null)
        {
            yield return StartCoroutine(VisualsHandler.TriggerBrightnessChangeOnOffEffect(this, true, BrightenssForDisabledToUse));
        }
    }

    private IEnumerator TurnSpawnerOffTransition()
    {
        if (VisualsHandler != null)
        {
            yield return StartCoroutine(VisualsHandler.TriggerBrightnessChangeOnOffEffect(this, false, BrightenssForDisabledToUse));
        }
    }
}
