/*
 * A damaging fire trail that stretches its box trigger from its own position toward a follow
 * target, then lingers, shrinks and destroys itself. Initialize must be called after Awake with a
 * non-null target; it colours and starts the particles and launches the expansion coroutine.
 * Expansion ends when the target moves back closer, when the maximum length is reached, or when
 * the target disappears. StopExpanding then starts a two-second wait, which chains into the
 * shrink, collider shutdown, emission stop and destruction. Any NonPlayerHealth entering the
 * trigger takes DamageAmount, credited to PlayerOwner.
 */
using System.Collections;
using UnityEngine;

public class FlameTrailPUPInstance : DamageSource
{
    /// <summary>
    /// Upper bound, in world units, on the collider width while it expands.
    /// </summary>
    private readonly float _maxLength = 10f;
    private readonly float _maxWaitTimeBeforeDisappear = 2f;
    /// <summary>
    /// Width lost per second while shrinking.
    /// </summary>
    private readonly float _shrinkSpeed = 2f;

    private Transform _followTarget;
    private bool _isExpanding = false;
    private BoxCollider2D _fireCollider;
    private ParticleSystem _fireParticles;
    
    public PlayerMovement PlayerOwner { get; private set; }

    private void Awake()
    {
        _fireCollider = GetComponent<BoxCollider2D>();
        if (_fireCollider == null)
        {
            Debug.LogError($"No BoxCollider2D found on FlameTrailPUPInstance: {this}");
        }

        _fireParticles = GetComponent<ParticleSystem>();
        if (_fireParticles == null)
        {
            Debug.LogError($"No ParticleSystem found on FlameTrailPUPInstance: {this}");
        }
    }

    public void Initialize(Transform target, Color color, PlayerMovement playerMovement = null)
    {
        _followTarget = target;
        if (_followTarget == null)
        {
            Debug.LogError($"No follow target provided for flame trail: {this}");
            // Returns before the owner, colour, sound and coroutine are set, so nothing starts.
            return;
        }
        
        // Optional; when it is null, damage is dealt with a null owner.
        PlayerOwner = playerMovement;
        
        var main = _fireParticles.main;
        main.startColor = color;
        
        Mole.AudioManagement.SoundManager.PlaySound(Mole.AudioManagement.SoundType.Fiery);
        
        _fireParticles.Play();
        StartCoroutine(UpdateColliderSize());
    }

    private IEnumerator UpdateColliderSize()
    {
        _isExpanding = true;
        float previousDistance = 0;
        
        while (_isExpanding && _followTarget != null)
        {
            float distance = Vector2.Distance(transform.position, _followTarget.position);

            // The 0.1 margin absorbs small jitter. Only a drop of more than 0.1, for example from
            // 5.0 to 4.8, counts as the target turning back and ends expansion.
            if (Mathf.Abs(distance) < Mathf.Abs(previousDistance) - 0.1f)
            {
                StopExpanding();
                yield break;
            }
            
            previousDistance = distance;
            
            // A negative offset of half the width keeps the box's right edge at the object's
            // origin so it extends left. For example, width 4 gives offset -2, which covers local
            // x from -4 to 0.
            float newWidth = Mathf.Min(distance, _maxLength);
            
            _fireCollider.size = new Vector2(newWidth, _fireCollider.size.y); 
            _fireCollider.offset = new Vector2(-newWidth / 2, 0); 
            
            // At 10 units growth stops; the width is already clamped to 10.
            if (distance >= _maxLength) 
            {
                StopExpanding();
                yield break;
            }
            
            // The distance is measured again once per frame.
            yield return null; 
        }

        // A follow target destroyed mid-expansion ends the loop above; the trail still lingers,
        // shrinks and goes.
        StopExpanding();
    }

    public void StopExpanding()
    {
        // This guard makes repeated calls start only one linger-and-shrink sequence.
        if (_isExpanding)
        {
            _isExpanding = false;
            StartCoroutine(WaitBeforeShrinking());
        }
    }

    private IEnumerator WaitBeforeShrinking()
    {
        // Counts down with scaled delta time, so a slower timescale lengthens the linger.
        float timer = _maxWaitTimeBeforeDisappear;

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        StartCoroutine(ShrinkAndDestroyTrail());
    }

    private IEnumerator ShrinkAndDestroyTrail()
    {
        float currentWidth = _fireCollider.size.x;

        while (currentWidth > 0)
        {
            // MoveTowards never goes past zero, so the loop ends at exactly 0.
            currentWidth = Mathf.MoveTowards(currentWidth, 0, _shrinkSpeed * Time.deltaTime);
            float widthDiff = currentWidth - _fireCollider.size.x;
            
            _fireCollider.size = new Vector2(currentWidth, _fireCollider.size.y);
            // widthDiff is negative, and adding half of it keeps the far left edge fixed while the
            // near edge moves toward it. For example, width 4 to 3.9 moves the offset from -2 to
            // -2.05, covering -4 to -0.1.
            _fireCollider.offset = new Vector2(_fireCollider.offset.x + widthDiff / 2, 0);
            yield return null;
        }

        // The collider goes off first so nothing more is damaged while the particles fade.
        _fireCollider.enabled = false;
        _fireParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        yield return Globals.OneSecWait; // allow particles to die down, while not having length anymore

        Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Only objects with NonPlayerHealth are damaged by this trigger.
        if (collider.TryGetComponent(out NonPlayerHealth nonPlayerHealth))
        {
            nonPlayerHealth.TakeDamage(DamageAmount, PlayerOwner);
        }
    }
}
