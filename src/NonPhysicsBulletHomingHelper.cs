/*
 * Gives a non-physics bullet its homing behaviour. While enabled, a repeating Task coroutine
 * searches every 0.4 seconds for the nearest player collider within 5 units that no wall blocks,
 * and Update pulls the bullet toward that target each frame. When the target changes, it plays a
 * lock-on sound and tints the bullet with the player's shape color, or white when the target is
 * lost. Disabling stops the task and clears the target, which lifts the bullet's filter on other
 * attraction sources.
 */
using System.Collections;
using UnityEngine;
using Mole.AudioManagement;

public class NonPhysicsBulletHomingHelper : MonoBehaviour
{
    [SerializeField] private NonPhysicsBullet _bullet;

    private Task _trackingCoroutine;
    private Transform _currentHomingTarget;
    
    /// <summary>
    /// A single static instance is shared by all helpers, so the loop does not allocate a new wait
    /// object each cycle.
    /// </summary>
    private static readonly WaitForSeconds WaitTime = new WaitForSeconds(0.4f);
    private static readonly float _detectionRadius = 5f;

    public Transform CurrentHomingTarget => _currentHomingTarget;

    private LayerMask _playerLayer;
    private LayerMask _wallLayer;

    private void Awake()
    {
        _playerLayer = LayerMask.GetMask("Player");
        _wallLayer = LayerMask.GetMask("Wall");
    }

    private void OnEnable()
    {
        // This check avoids starting a second tracking loop while one is still running.
        if (!_trackingCoroutine.IsTaskRunning())
        {
            _trackingCoroutine = new Task(TrackTargetRoutine());
        }
    }

    private void OnDisable()
    {
        _trackingCoroutine.StopTask();
        _currentHomingTarget = null;
    }

    private void Update()
    {
        if (_currentHomingTarget != null)
        {
            // This call passes the current homing target, so NonPhysicsBullet's filter accepts
            // this pull while discarding pulls from any other source.
            _bullet.ApplyAttractionRepulsion(_currentHomingTarget, AttractRepulsor.DefaultAttractRepelStrength, true);
        }
    }

    private IEnumerator TrackTargetRoutine()
    {
        while (true)
        {
            UpdateTarget();
            yield return WaitTime;
        }
    }

    private void UpdateTarget()
    {
        var players = Physics2D.OverlapCircleAll(transform.position, _detectionRadius, _playerLayer);
        Transform closestPlayer = null;
        // Starting the best distance at the radius means only players strictly closer than 5 units
        // are accepted.
        var closestDistance = _detectionRadius;

        // Find nearest unobstructed player
        foreach (var playerCol in players)
        {
             // Skip triggers (like repulsor colliders)
            if (playerCol.isTrigger)
            {
                continue;
            }

            var distance = Vector2.Distance(transform.position, playerCol.transform.position);
            // The distance check runs first, so the raycast is skipped for players no closer than
            // the current best.
            if (distance < closestDistance && !IsBlockedByWall(playerCol.transform))
            {
                closestDistance = distance;
                closestPlayer = playerCol.transform;
            }
        }

        // Only update if target changed
        if (closestPlayer == _currentHomingTarget)
        {
            // Sound and recoloring happen only on a change of target, including a change to or
            // from no target.
            return;
        }

        _currentHomingTarget = closestPlayer;
        
        var spriteColor = Color.white;
        
        if (_currentHomingTarget != null)
        {
            SoundManager.PlaySound(SoundType.HomingLockOn);
            // A target without PlayerMovement leaves the tint at white.
            _currentHomingTarget.TryGetComponent<PlayerMovement>(out var playerMovement);
            if (playerMovement != null)
            {
                spriteColor = playerMovement.ShapeColor;
            }
        }
        _bullet.UpdateSpriteColor(spriteColor);
    }

    private bool IsBlockedByWall(Transform player)
    {
        var directionToPlayer = ((Vector2)(player.position - transform.position));
        // The ray length equals the distance to the player, so walls behind the player do not
        // count as blocking.
        var hitInfo = Physics2D.Raycast(transform.position, directionToPlayer, directionToPlayer.magnitude, _wallLayer);
        return hitInfo.collider != null;
    }
}
