/*
 * A bullet that moves by translating its transform each frame rather than through physics. It
 * rotates to face _direction and bends that direction when attracted or repelled. Homing bullets
 * switch on a NonPhysicsBulletHomingHelper when configured, and the helper is switched off again
 * whenever the bullet is disabled.
 */
using UnityEngine;

public class NonPhysicsBullet : Bullet
{
    [SerializeField] private NonPhysicsBulletHomingHelper _homingHelper;
    
    private void OnDisable()
    {
        _homingHelper.enabled = false;
    }

    protected override void ExtraConfigureLogic()
    {
        if (MyBulletType == BulletType.Homing)
        {
            _homingHelper.enabled = true;
        }
    }
    
    protected override void UpdateBehavior()
    {
        // Regular non-physics movement
        transform.Translate(Vector3.right * _speed * Time.deltaTime);

        // Rotate to face direction
        if (_direction != Vector2.zero)
        {
            // Translate moves along local right, so the travel path follows the rotation set here.
            // A zero direction keeps the last rotation.
            float angle = Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public override void ApplyAttractionRepulsion(Transform target, float strength, bool isAttracting)
    {
        if (target == null)
        {
            return;
        }

        // While homing onto a target, ignore every other attraction source
        if (_homingHelper.CurrentHomingTarget != null && target != _homingHelper.CurrentHomingTarget)
        {
            return;
        }

        var targetDirection = ((Vector2)(target.position - transform.position)).normalized;
        // The direction is lerped by strength times deltaTime, then renormalized. For example,
        // strength 5 at 60 fps turns the bullet about a twelfth of the way toward the target each
        // frame.
        _direction = Vector2.Lerp(_direction, isAttracting ? targetDirection : -targetDirection, strength * Time.deltaTime).normalized;
    }
}
