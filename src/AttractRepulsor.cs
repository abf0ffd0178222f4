/*
 * Pushes or pulls bullets inside this object's 2D trigger on each physics step while the
 * attract/repel effect is on. When its parent has a PlayerMovement, it waits for that player's
 * power-up handler to be assigned and then listens to the handler's attract/repel event, which
 * switches the trigger collider and particles on or off. Without such a parent it turns itself on
 * at once, using the serialized mode. Bullets are collected on trigger enter and dropped on exit
 * or when the effect ends.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AttractRepulsor : MonoBehaviour
{
    /// <summary>
    /// Fallback that Awake uses when _strength is left at zero or below in the inspector.
    /// </summary>
    public static readonly float DefaultAttractRepelStrength = 20f;
    [SerializeField] private bool _isAttracting = true;
    private PlayerMovement _playerMovement;

    [SerializeField, Min(0)]
    private float _strength;
    
    [SerializeField] private ParticleSystem _absorbParticles;
    [SerializeField] private ParticleSystem _repelParticles;
    
    /// <summary>
    /// Bullets now overlapping the trigger; because it is a set, a repeated enter adds a bullet
    /// only once.
    /// </summary>
    private HashSet<Bullet> _trackedBullets = new();
    
    private Collider2D _collider;
    
    void Awake()
    {
        _collider = GetComponent<Collider2D>();
        // The collider starts off, so no bullets are tracked until AttractRepelStatusToggled(true,
        // ...) enables it.
        _collider.enabled = false;

        if (_strength <= 0)
        {
            _strength = DefaultAttractRepelStrength;
        }

        if (transform.parent != null)
        {
            _playerMovement = transform.parent.GetComponent<PlayerMovement>();

            if (_playerMovement != null)
            {
                // Subscribing to the handler's own event has to wait for this callback, because
                // PowerUpHandler may not exist yet during Awake.
                _playerMovement.TriggerPlayerPowerUpHandlerAssigned += SetupAttractRepelEvent;
            }
        }

        if (_playerMovement == null) // fake player
        {
            // With no player found, the effect starts enabled straight away in the serialized
            // attract or repel mode.
            AttractRepelStatusToggled(true, _isAttracting);
        }
    }

    private void OnDestroy()
    {
        if (_playerMovement != null)
        {
            _playerMovement.TriggerPlayerPowerUpHandlerAssigned -= SetupAttractRepelEvent;
            // The handler event is unsubscribed only if a handler was ever assigned.
            if (_playerMovement.PowerUpHandler != null)
                _playerMovement.PowerUpHandler.OnAttractRepelPowerUpUpdated -= AttractRepelStatusToggled;
        }
    }

    private void SetupAttractRepelEvent(PlayerPowerUpHandler playerPowerUpHandler)
    {
        _playerMovement.PowerUpHandler.OnAttractRepelPowerUpUpdated += AttractRepelStatusToggled;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var bullet = other.GetComponent<Bullet>();
        if (bullet != null)
        {
            _trackedBullets.Add(bullet);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        var bullet = other.GetComponent<Bullet>();
        if (bullet != null)
        {
            _trackedBullets.Remove(bullet);
        }
    }

    private void FixedUpdate()
    {
        foreach (var bullet in _trackedBullets)
        {
            if (bullet != null)
            {
                // Bullets destroyed while still in the set fail Unity's null check and are
                // skipped, not removed.
                bullet.ApplyAttractionRepulsion(transform, _strength, _isAttracting);
            }
        }
    }

    private void AttractRepelStatusToggled(bool enable, bool isAttracting)
    {
        _collider.enabled = enable;
            
        if (enable) // if enable -> update effect
        {
            _isAttracting = isAttracting;

            if (_isAttracting)
            {
                _absorbParticles.Play();
            }
            else
            {
                _repelParticles.Play();
            }
        }
        else
        {
            // Forgets every tracked bullet, so no force is applied after the effect ends.
            _trackedBullets.Clear();

            if (_isAttracting)
            {
                _absorbParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
            else
            {
                _repelParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                // Ending repel mode, but not attract mode, grants the player's power-up
                // invincibility. This method is private and is only called with false through the
                // handler event, which is subscribed only when _playerMovement was found.
                _playerMovement.PowerUpRelatedInvincibility();
            }
        }
    }
}
