/*
 * Reacts to collisions for Fragile and Sticky physics bullets, but only once an eighth of a second
 * has passed since each enable. Fragile bullets return to the pool on any hit. Sticky bullets
 * stick to non-player objects through StickyBulletHalted. On hitting a player, a Sticky bullet
 * returns to the pool unless that player is in a fully charged dash and the bullet is still
 * moving.
 */
using System.Collections;
using UnityEngine;

public class PhysicsBulletCollisionEvents : MonoBehaviour
{
    [SerializeField] private PhysicsBullet _bullet;
    
    private bool _currentlyDelayingCollisionEvents = true;

    private void OnEnable()
    {
        _currentlyDelayingCollisionEvents = true;
        StartCoroutine(DelayCollisionEvents());
    }

    private void OnDisable()
    {
        // Resetting the flag on disable keeps a pooled bullet from reacting to collisions before
        // its next delay begins.
        _currentlyDelayingCollisionEvents = true;
    }

    private IEnumerator DelayCollisionEvents()
    {
        yield return Globals.OneEighthSecWait;
        _currentlyDelayingCollisionEvents = false;
    }  

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Just immediately get off the ship
        if (_currentlyDelayingCollisionEvents)
        {
            return;
        }

        // Destroy the bullet on impact with anything
        if (_bullet.MyBulletType == BulletType.Fragile)
        {
            _bullet.ReturnToPool();
        }

        // Sticky bullets stick on impact with anything
        if (_bullet.MyBulletType == BulletType.Sticky)
        {
            if (collision.gameObject.TryGetComponent(out PlayerMovement playerMovement))
            {
                // When a fully charged dash meets a moving sticky bullet, nothing happens: the
                // bullet neither sticks to the player nor returns to the pool.
                if (!playerMovement.IsFullyChargedDash || _bullet.DisableMovement)
                {
                    _bullet.ReturnToPool();
                    return;
                }
            }
            else if (!_bullet.DisableMovement)
            {
                // Only a moving bullet sticks, so a stuck bullet touched by something else keeps
                // its first host.
                _bullet.StickyBulletHalted(this, collision.transform, collision.collider);
            }
        }
    }
}
