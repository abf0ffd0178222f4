/// <summary>
/// Names why invincibility was granted: damage taken, reviving, dash hits or power-ups.
/// </summary>
public enum InvincibilityReason
{
    TookDamage,
    Reviving,
    ScoredPointWhileDashing,
    FullyChargedDashIntoOpponent,
    PowerUpRelated,
}
