/*
 * Rigidbody2D helpers for steering toward a target velocity, turning a body to face its input or
 * its motion, applying an impulse knockback, and clamping or clearing velocity.
 */
using UnityEngine;

public static class RigidbodyExtensionMethods
{
    public static void ApplyMovementForce(this Rigidbody2D rigidbody, Vector2 inputDirection, float speed)
    {
        // The force is the velocity shortfall times mass. For example, with direction (1,0), speed
        // 5, velocity (2,0) and mass 2, the difference is (3,0) and the force is (6,0), so the
        // push shrinks as the body nears the target.
        Vector2 velocityDifference = (inputDirection * speed) - rigidbody.linearVelocity;
        rigidbody.AddForce(velocityDifference * rigidbody.mass, ForceMode2D.Force);
    }

    public static void RotateInDirectionOfInput(this Rigidbody2D rigidbody, Vector2 inputDirection)
    {
        if (inputDirection != Vector2.zero)
        {
            // Atan2 measures from the +x axis, and subtracting 90 makes the body's up axis face
            // the input: input (0,1) gives 90 minus 90, which is 0.
            float targetAngle = (Mathf.Atan2(inputDirection.y, inputDirection.x) * Mathf.Rad2Deg) - 90f;
            // With a fixed step of 0.02, the factor is 0.2, so each call covers a fifth of the
            // remaining angle.
            float smoothedAngle = Mathf.LerpAngle(rigidbody.rotation, targetAngle, Time.fixedDeltaTime * 10f);
            rigidbody.MoveRotation(smoothedAngle);
        }
    }

    public static void RotateInDirectionOfMovementInstant(this Rigidbody2D rigidbody, bool offsetBy90 = true)
    {
        if (rigidbody.linearVelocity.magnitude > 0)
        {
            float targetAngle = (Mathf.Atan2(rigidbody.linearVelocity.y, rigidbody.linearVelocity.x) * Mathf.Rad2Deg) - (offsetBy90 ? 90 : 0);
            rigidbody.rotation = targetAngle;
        }
    }

    public static void ApplyKnockbackHelper(this GameObject target, Transform attackerTransform, bool canApplyKnockback, bool isInvincible, DamageSourceKnockbackDirection knockbackDirectionEnum, float knockbackForce)
    {
        if (!canApplyKnockback || isInvincible)
        {
            return;
        }


        if (target.TryGetComponent<Rigidbody2D>(out Rigidbody2D rb))
        {
            // Only push if the target has a Rigidbody2D
            Vector2 knockbackDirection;
            // A Reverse knockback pushes against the target's own velocity, so a target at rest
            // receives a zero force.
            if (knockbackDirectionEnum == DamageSourceKnockbackDirection.Reverse)
            {
                knockbackDirection = -rb.linearVelocity.normalized;
            }
            else
            {
                knockbackDirection = (target.transform.position - attackerTransform.position).normalized;
            }
            rb.AddForce(knockbackDirection * knockbackForce, ForceMode2D.Impulse);
        }
    }

    public static void MaintainConstantSpeed(this Rigidbody2D rigidbody, float speed)
    {
        if (rigidbody.linearVelocity.magnitude > 0)
        {
            // Keeps the current direction but sets the speed to exactly the given speed; a body
            // at rest is left alone.
            rigidbody.linearVelocity = rigidbody.linearVelocity.normalized * speed;
        }
    }

    public static void HaltRigidbodyMovement(this Rigidbody2D rigidbody)
    {
        // Both velocities are zeroed between switching simulation off and back on, so the body
        // ends simulated and motionless.
        rigidbody.simulated = false;
        rigidbody.linearVelocity = Vector2.zero;
        rigidbody.angularVelocity = 0f;
        rigidbody.simulated = true;
    }
}
