/// <summary>
/// PositionCalculation pushes away from the attacker; Reverse pushes against the target's own
/// velocity.
/// </summary>
public enum DamageSourceKnockbackDirection
{
    PositionCalculation,
    Reverse,
}
