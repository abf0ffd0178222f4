/*
 * A pooled projectile that Configure sets up from a positional parameter array; after that it
 * counts down a lifetime each frame and runs the subclass movement in UpdateBehavior until it
 * expires, leaves the screen or hits something. Configure works out damage, knockback, speed and
 * lifetime from its inputs, using defaults where needed and, unless told to ignore difficulty,
 * applying difficulty scaling. The _isConfigured flag gates both Update and ReturnToPool, so a
 * bullet moves only after Configure succeeds and goes back to its pool only once per
 * configuration. Initialize must run first so that the pool and the off-screen callback are in
 * place.
 */
using System.Collections;
using UnityEngine;

public abstract class Bullet : DamageSource, IPoolable, IPausable
{
    [Header("Bullet Specific Values")]
    [SerializeField] private SpriteRenderer _spriteRenderer;
    
    /// <summary>
    /// Seconds of lifetime left at which the flicker warning starts;
    /// _nearingSelfDestructEffectsTriggered limits it to once per configuration.
    /// </summary>
    private static readonly float _nearingSelfDestructTimeRemainingForEffectsToTrigger = 3.5f;

    private bool _nearingSelfDestructEffectsTriggered;
    
    private bool _isConfigured;
    
    private BulletType _type;
    protected float _speed;
    protected Vector2 _direction;
    private float _timeSecondsBeforeSelfDestruct;
    private bool _isExplosive;
    private ObjectPool _pool;
    private bool isPaused;
    
    public BulletType MyBulletType => _type;
    public Vector2 DirectionOfMovement => _direction;
    public bool IsPaused => isPaused;
    
    protected abstract void UpdateBehavior();
    public abstract void ApplyAttractionRepulsion(Transform target, float strength, bool isAttracting);

    /// <summary>
    /// Takes the owning pool and wires the child visibility notifier, so leaving the screen returns
    /// the bullet without playing on-screen effects.
    /// </summary>
    public void Initialize(ObjectPool pool)
    {
        _pool = pool;
        
        var visibilityNotifier = GetComponentInChildren<VisibilityNotifier>();
        if (visibilityNotifier != null)
        {
            visibilityNotifier.OnInvisible = ReturnToPoolOffScreenEventTriggered;
        }
    }

    /// <summary>
    /// Expects nine values in this order: type, direction, damage, speed, speed randomness,
    /// knockback, lifetime, explosive flag and ignore-difficulty flag. A short array or any value
    /// of the wrong type logs a warning and returns the bullet.
    /// </summary>
    public void Configure(params object[] parameters)
    {
        if (parameters.Length >= 9 &&
            parameters[0] is BulletType type &&
            parameters[1] is Vector2 direction &&
            parameters[2] is int damageAmount &&
            parameters[3] is float speed &&
            parameters[4] is float speedRandomnessAmount &&
            parameters[5] is float knockbackForce &&
            parameters[6] is float timeSecondsBeforeSelfDestruct &&
            parameters[7] is bool isExplosive &&
            parameters[8] is bool isIgnoringDifficulty)
        {
            _type = type;
            _direction = direction.normalized;

            _isExplosive = isIgnoringDifficulty 
                ? isExplosive
                : isExplosive.Scale(0.45f, 1.4f);

            if (speed <= 0)
            {
                speed = _type switch
                {
                    _ => 5f,
                };
            }

            _speed = speed;
            
            // Example: speed 5 with randomness 3 lands between 2 and 8, and any result under 3 is
            // raised to 3.
            if (speedRandomnessAmount > 0)
            {
                _speed += Random.Range(speedRandomnessAmount * -1, speedRandomnessAmount);
                if (_speed < 3f)
                {
                    _speed = 3f;
                }
            }

            if (damageAmount <= 0)
            {
                damageAmount = 1;
            }

            // Difficulty bonuses apply only to a base damage of 1: one extra at threshold 1.2 and
            // another at 1.45. That gives up to 3, or 4 once the explosive bonus below adds 1.
            if (damageAmount == 1 && !isIgnoringDifficulty)
            {
                damageAmount = 1 + (DifficultyScaler.IsAboveOrEqualThreshold(1.2f) ? 1 : 0) + (DifficultyScaler.IsAboveOrEqualThreshold(1.45f) ? 1 : 0);
            }

            UpdateDamageAmount(damageAmount + (_isExplosive ? 1 : 0));

            if (knockbackForce <= 0)
            {
                knockbackForce = _type == BulletType.Piercing ? 15f : 50f;
            }

            // Scaling happens before the explosive 1.25 multiplier. An explosive non-piercing
            // bullet with no force given therefore gets 50, scaled, then times 1.25.
            knockbackForce = isIgnoringDifficulty ? knockbackForce : knockbackForce.Scale();
            
            UpdateKnockbackForce(knockbackForce * (_isExplosive ? 1.25f : 1f));
            
            if (timeSecondsBeforeSelfDestruct <= 0)
            {
                timeSecondsBeforeSelfDestruct = _type switch
                {
                    BulletType.Homing => 8f,
                    BulletType.Bouncing => 12f,
                    _ => 16f
                };
            }

            _timeSecondsBeforeSelfDestruct = isIgnoringDifficulty ? timeSecondsBeforeSelfDestruct : timeSecondsBeforeSelfDestruct.Scale();

            _spriteRenderer.sprite = BulletTypeSpritesManager.Instance.GetBulletSprite(_type, LevelManager.Instance.CurrentRegion);
            _spriteRenderer.color = Color.white; // reset any color that may have been updated
            // Clears the flicker and hides the sprite until the next frame.
            ResetVisuals();
            
            ExtraConfigureLogic();
            _isConfigured = true;
        }
        else
        {
            Debug.LogWarning("Invalid parameters passed to Bullet.Configure.");
            ReturnToPool(false);
        }
    }
    
    private void ResetVisuals()
    {
        _nearingSelfDestructEffectsTriggered = false;
        _spriteRenderer.material.ToggleFlickerEffect(false, 0.5f, 0.5f, 0.5f);
        _spriteRenderer.enabled = false;
        new Task(DelayEnableSprite());
    }
    
    // this is needed to stop the flicker shader being toggled off visually as the flipbook animation is active until next frame
    private IEnumerator DelayEnableSprite()
    {
        yield return null;
        _spriteRenderer.enabled = true;
    }
    
    protected virtual void ExtraConfigureLogic()
    {
        
    }

    private void Update()
    {
        // Bullets that are paused, frozen or not yet configured neither age nor move.
        if (isPaused || LevelManager.Instance.MovementIsFrozen || !_isConfigured)
        {
            return;
        }
        
        _timeSecondsBeforeSelfDestruct -= Time.deltaTime;
        
        // The flag makes the flicker toggle run once, not on every frame of the final 3.5 seconds.
        if (_timeSecondsBeforeSelfDestruct <= _nearingSelfDestructTimeRemainingForEffectsToTrigger && !_nearingSelfDestructEffectsTriggered)
        {
            _nearingSelfDestructEffectsTriggered = true;
            _spriteRenderer.material.ToggleFlickerEffect(true, 0.5f, 0.85f, 0.5f);
        }
        
        if (_timeSecondsBeforeSelfDestruct <= 0)
        {
            // The return comes before UpdateBehavior, so an expired bullet does not move for one
            // more frame.
            ReturnToPool(true);
            return;
        }

        UpdateBehavior();
    }
    
    public void Pause()
    {
        isPaused = true;
    }

    public void Resume()
    {
        isPaused = false;
    }
    
    private void ReturnToPoolOffScreenEventTriggered() => ReturnToPool(false);
    
    public void ReturnToPool(bool isOnScreen = true)
    {
        // Stops a second return, for example when the off-screen callback fires after the timer
        // has already returned the bullet.
        if (!_isConfigured)
        {
            return;
        }
        
        isPaused = false;
        // Effects play only for on-screen returns while movement is not frozen. An explosive
        // bullet passes its damage along so the explosion can hurt nearby players.
        if (isOnScreen && !LevelManager.Instance.MovementIsFrozen)
        {
            if (_isExplosive)
            {
                BulletDestroyedEffectManager.Instance.PlayExplosionEffect(transform.position, DamageAmount, transform);
            }
            else
            {
                BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
            }
        }

        if (_pool != null)
        {
            // Cleared before the hand-back, so the pooled object needs a new Configure before it
            // runs again.
            _isConfigured = false;
            _pool.ReturnObject(gameObject);
        }
        else
        {
            Debug.LogError("Destroying bullet as no pool is assigned.");
            Destroy(gameObject);
        }
    }
    
    public override void ApplyKnockback(GameObject target, bool isInvincible)
    {
        base.ApplyKnockback(target, isInvincible);
        
        // Piercing bullets keep flying after a hit. Every other type is returned and plays its
        // impact or explosion effect.
        if (MyBulletType != BulletType.Piercing)
        {
            ReturnToPool(true);
        }
    }

    protected void UpdateSelfDestructTimer(float newValue, bool preventIncreasing)
    {
        // With preventIncreasing the timer can only shrink: with 4 seconds left, a request of 10
        // is ignored and a request of 2 is applied.
        if (preventIncreasing && newValue > _timeSecondsBeforeSelfDestruct)
        {
            return;
        }
        
        _timeSecondsBeforeSelfDestruct = newValue;
    }
    
    public void UpdateSpriteColor(Color newColor)
    {
        _spriteRenderer.color = newColor;
    }
}
