/*
 * A pooled pickup that stays on the field for a set lifetime, flickers during its last seconds,
 * and then returns to its pool, or is destroyed if it has none. It also leaves when it expires, is
 * picked up, or the level fades out. The pool calls Initialize, then Configure with the power-up
 * data and lifetime. Update starts the countdown coroutine on the first frame after configuration
 * and feeds the remaining time to PowerUpMovement. When a player who can move touches the trigger,
 * the static pickup event is raised with this data. When pooled, _isConfigured lets ReturnToPool
 * act only once per use.
 */
using System;
using System.Collections;
using UnityEngine;

public class PowerUpComponent : MonoBehaviour, IPoolable
{
    private PowerUpData _powerUpData;
    [SerializeField] private SpriteRenderer _spriteRend;
    private float _countdownPoolTimeRemaining;
    private bool _countdownPoolSpecialEffectActive;
    private bool _isConfigured = false; // Flag to check if the powerup is active
    private bool _isCountdownStarted;

    private ObjectPool _pool;
    private PowerUpMovement _powerUpMovement;
        
    /// <summary>
    /// Static, so one subscriber hears pickups from every instance.
    /// </summary>
    public static event Action<PlayerMovement, PowerUpData> TriggerPlayerPickedUpItem;

    private void Awake()
    {
        _powerUpMovement = GetComponent<PowerUpMovement>();
        
        if (_powerUpMovement == null)
        {
            Debug.LogWarning($"PowerUpComponent on {gameObject.name} is missing PowerUpMovement component!");
        }
    }
    
    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the subscription lasts across pool
        // reuse.
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad += ReturnToPoolRoundEnded;

        // If the current ruleset has power-ups disabled, the pickup is destroyed rather than
        // pooled.
        if (!GameManager.Instance.CurrentRuleset.PowerupsEnabled)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        LevelManager.TriggerFullyFadedOutPreNewSceneLoad -= ReturnToPoolRoundEnded;
    }

    // Implement the IPoolable interface
    public void Initialize(ObjectPool pool)
    {
        _pool = pool;
    }

    /// <summary>
    /// Expects PowerUpData and a float lifetime in seconds; an optional bool plus two floats at
    /// indexes 2 to 4 (move or not, speed, direction change interval) control its movement. Any other shape sends the object straight back.
    /// </summary>
    public void Configure(params object[] parameters)
    {
        // The pattern match needs exact types: an int lifetime fails the float test and sends the
        // object back.
        if (parameters.Length >= 2 && parameters[0] is PowerUpData powerUp &&
            parameters[1] is float timeLimit)
        {
            _powerUpData = powerUp;
            _spriteRend.sprite = powerUp.SpawnSprite;

            _countdownPoolTimeRemaining = timeLimit;
            _countdownPoolSpecialEffectActive = false;
            // Clears any flicker left over from an earlier countdown.
            _spriteRend.material.ToggleFlickerEffect(false, 0.5f, 0.5f, 0.5f);
             
            _spriteRend.material.ToggleOutlineEffect(true, GetColorForPowerUpOutline(powerUp));
            
            // Handle the movement toggle
            if (parameters.Length >= 5 && parameters[2] is bool enableMovement && 
                parameters[3] is float movementSpeed && parameters[4] is float directionChangeInterval)
            {
                if (enableMovement && _powerUpMovement != null)
                {
                    _powerUpMovement.Initialize(movementSpeed, directionChangeInterval);
                }
                else if (_powerUpMovement != null)
                {
                    _powerUpMovement.Disable();
                }
            }
            else
            {
                // Default behavior - disable movement if not specified
                if (_powerUpMovement != null)
                {
                    _powerUpMovement.Disable();
                }
            }
            
            _isConfigured = true;
            // The countdown itself starts on the next Update.
            _isCountdownStarted = false;
        }
        else
        {
            Debug.LogWarning($"Invalid parameters passed to PowerUpComponent.Configure.");
            ReturnToPool(false);
        }
    }

    private Color GetColorForPowerUpOutline(PowerUpData powerUp)
    {
        // The outline colour depends on the target: green for self, red for one or all opponents,
        // yellow for everyone.
        switch (powerUp.Target)
        {
            case PowerUpTarget.Self:
                return Color.green;
            case PowerUpTarget.AllOpponents:
                return Color.red;
            case PowerUpTarget.OneOpponent:
                return Color.red;
            case PowerUpTarget.Everyone:
                return Color.yellow;
            default:
                return Color.white;
        }
    }

    private void Update()
    {
        if (_isConfigured && !_isCountdownStarted)
        {
            _isCountdownStarted = true;
            StartCoroutine(PoolDespawnCountdown());
        }
        
        // Update movement remaining lifetime
        if (_powerUpMovement != null && _isConfigured)
        {
            _powerUpMovement.UpdateRemainingLifetime(_countdownPoolTimeRemaining);
        }
    }

    private IEnumerator PoolDespawnCountdown()
    {
        while (_countdownPoolTimeRemaining > 0)
        {
            // Counts in whole seconds of scaled time, so a lifetime of 10.5 takes 11 ticks and
            // ends at -0.5.
            yield return new WaitForSeconds(1);
            _countdownPoolTimeRemaining--;

            // The flicker turns on once the remaining time is 3 or less, and only once.
            if (_countdownPoolTimeRemaining <= 3 && !_countdownPoolSpecialEffectActive)
            {
                _countdownPoolSpecialEffectActive = true;
                _spriteRend.material.ToggleFlickerEffect(true, 0.5f, 0.8f, 0.4f);
            }
        }

        ReturnToPool(true);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        var player = collision.GetComponent<PlayerMovement>();
        // Players who cannot move are ignored, and the pickup stays.
        if (player != null && player.CanMove)
        {
            TriggerPlayerPickedUpItem?.Invoke(player, _powerUpData);

            Mole.AudioManagement.SoundManager.PlaySound(Mole.AudioManagement.SoundType.GrabItem, 1f);
            
            ReturnToPool(true);
        }
    }

    private void ReturnToPool(bool useParticleEffect)
    {
        // A pooled object that is already inactive returns here; an unpooled one skips this check
        // and is destroyed.
        if (!_isConfigured && _pool != null) return; // Prevent returning if not active

        // No burst effect plays while movement is frozen.
        if (useParticleEffect && !LevelManager.Instance.MovementIsFrozen)
        {
            BulletDestroyedEffectManager.Instance.PlayRegularEffect(transform.position);
        }
        
        if (_pool != null)
        {
            // Disable movement before returning to pool
            if (_powerUpMovement != null)
            {
                _powerUpMovement.Disable();
            }
            
            // The flags are reset before ReturnObject, so a reused object starts unconfigured.
            _isConfigured = false; // Mark as inactive
            _isCountdownStarted = false;
            _pool.ReturnObject(gameObject); // Return to the pool
        }
        else
        {
            Destroy(gameObject); // Or destroy if no pool is set
        }
    }

    /// <summary>
    /// When the level fades out, any active pickup is sent back without particles.
    /// </summary>
    private void ReturnToPoolRoundEnded()
    {
        ReturnToPool(false);
    }
}
