/*
 * A bullet driven by a Rigidbody2D. On enable it resets its state and, one frame later, clears its
 * velocity and applies an impulse of _direction times _speed. Each update it holds its speed,
 * faces its motion, and returns to the pool if it drops below 0.1 after a 0.1 second grace period.
 * Fragile and Sticky types enable PhysicsBulletCollisionEvents, which can call StickyBulletHalted.
 * The bullet then turns kinematic, follows the struck transform at a fixed offset in FixedUpdate,
 * hands an 8 second lifetime to the self-destruct timer, and returns to the pool once that
 * collider is gone, disabled or inactive.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// This is a bullet where movement is handled via rigidbody2D
/// </summary>
public class PhysicsBullet : Bullet
{
    [SerializeField] private Rigidbody2D _rigidbody;
    [SerializeField] private PhysicsBulletCollisionEvents _physicsCollisionEvents;

    private static readonly float _speedThreshold = 0.1f;
    private static readonly float _delayBeforeAllowingRemovalIfSlow = 0.1f;
    private static readonly float _stickySelfDestructTimeAfterGettingStuck = 8f;
    
    /// <summary>
    /// The offset is captured at the moment of sticking and kept for as long as the bullet stays
    /// attached.
    /// </summary>
    private Vector2 _offsetFromStuckToTransform = Vector2.zero;

    public bool DisableMovement => _disableMovement;
    
    private bool _disableMovement = false;
    private Transform _stuckToThisTransform = null;
    /// <summary>
    /// This field is only read while _disableMovement is true, and OnEnable clears that flag.
    /// </summary>
    private Collider2D _stuckToThisCollider = null;
    private bool _allowRemovalIfSlow = false;

    private void OnEnable()
    {
        _allowRemovalIfSlow = false;
        _disableMovement = false;
        _stuckToThisTransform = null;
        // This restores a dynamic body, since a sticky hit during a previous use from the pool may
        // have left it kinematic.
        _rigidbody.bodyType = RigidbodyType2D.Dynamic;
        StartCoroutine(ApplyInitialForce());
        StartCoroutine(DelayUpdateBehavior());
    }

    private void OnDisable()
    {
        _allowRemovalIfSlow = false;
        _physicsCollisionEvents.enabled = false;
        _stuckToThisTransform = null;
    }

    protected override void ExtraConfigureLogic()
    {
        if (MyBulletType == BulletType.Fragile || MyBulletType == BulletType.Sticky)
        {
            _physicsCollisionEvents.enabled = true;
        }
    }

    private IEnumerator ApplyInitialForce()
    {
        // The impulse is applied one frame after enable, so it uses whatever _direction and _speed
        // hold at that point.
        yield return null;
        
        if (_rigidbody != null)
        {
            // Reset any existing velocity first
            _rigidbody.linearVelocity = Vector2.zero;
            
            // Apply impulse force in the bullet's direction
            _rigidbody.AddForce(_direction * _speed, ForceMode2D.Impulse);
        }
    }

    private IEnumerator DelayUpdateBehavior()
    {
        // Until this flag is set, the low-velocity check is off, so a bullet whose impulse has not
        // landed yet is not pooled at zero speed.
        yield return new WaitForSeconds(_delayBeforeAllowingRemovalIfSlow);
        _allowRemovalIfSlow = true;
    }

    protected override void UpdateBehavior()
    {
        if (_rigidbody != null)
        {
            // Stuck bullets skip speed upkeep, rotation and the slow despawn; FixedUpdate
            // positions them instead.
            if (!_disableMovement)
            {
                // Maintain consistent speed
                _rigidbody.MaintainConstantSpeed(_speed);
            
                // Rotate to match movement direction (physics-based update)
                _rigidbody.RotateInDirectionOfMovementInstant();

                // Slow down despawn
                if (_allowRemovalIfSlow)
                {
                    // This catches a bullet that collisions have nearly stopped, such as one
                    // pinned against a wall at 0.05 units per second.
                    if (_rigidbody.linearVelocity.magnitude < _speedThreshold)
                    {
                        Debug.Log($"Return SLOW physics bullet to pool: {this}");
                        ReturnToPool();
                    }
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (_disableMovement)
        {
            // The bullet is discarded along with its host: a destroyed, disabled or inactive
            // collider returns it to the pool.
            if (_stuckToThisCollider == null || !_stuckToThisCollider.enabled || !_stuckToThisCollider.gameObject.activeInHierarchy)
            {
                ReturnToPool();
                return;
            }

            // Only the host's position is followed, so the offset does not rotate with the host.
            _rigidbody.MovePosition((Vector2)_stuckToThisTransform.position + _offsetFromStuckToTransform);
        }
    }
    
    // For attracting and repelling bullet functionality
    public override void ApplyAttractionRepulsion(Transform target, float strength, bool isAttracting)
    {
        // Zero speed is skipped because normalizing a zero velocity gives no direction. A stuck
        // bullet has zero velocity, so it is never pulled.
        if (_rigidbody == null || _rigidbody.linearVelocity.magnitude == 0)
        {
            return;
        }
        
        var targetDirection = ((Vector2)(target.position - transform.position)).normalized;
        var adjustedDirection = isAttracting ? targetDirection : -targetDirection;

        var forceDirection = _rigidbody.linearVelocity;
        forceDirection = Vector2.Lerp(forceDirection.normalized, adjustedDirection, strength * Time.deltaTime);

        var newNormalizedVelocity = forceDirection.normalized;
        // Only the direction changes and the speed is kept. For example, velocity (10,0) with the
        // target straight up and a factor of 0.1 lerps to (0.9,0.1), which normalizes to about
        // (0.994,0.110) and scales to about (9.94,1.10).
        _rigidbody.linearVelocity = newNormalizedVelocity * _rigidbody.linearVelocity.magnitude;
    }
    
    public void StickyBulletHalted(PhysicsBulletCollisionEvents physicsCollisionEvents, Transform transformToStickTo, Collider2D colliderToStickTo)
    {
        // Calls from any collision component other than this bullet's own are ignored.
        if (physicsCollisionEvents != _physicsCollisionEvents)
        {
            return;
        }
        
        _disableMovement = true;
        
        _rigidbody.linearVelocity = Vector2.zero;
        
        _stuckToThisTransform = transformToStickTo;
        _stuckToThisCollider = colliderToStickTo;
        // The offset is taken from the current world positions before the body turns kinematic.
        _offsetFromStuckToTransform = (Vector2)transform.position - (Vector2)_stuckToThisTransform.position;
        _rigidbody.bodyType = RigidbodyType2D.Kinematic;
        
        // This hands the 8 second sticky lifetime to the base class's self-destruct timer.
        UpdateSelfDestructTimer(_stickySelfDestructTimeAfterGettingStuck, true);
    }
}
