/// <summary>
/// Tracked totals: rounds played and won, power-up-free wins, enemies, points, and levels completed
/// on four planets.
/// </summary>
public enum StatisticType
{
    TotalRoundsPlayed,
    TotalRoundsWon,
    RoundsWonWithoutPowerUps,
    TotalEnemiesDefeated,
    TotalPointsEarned,
    SpaceLevelsCompleted,
    TundraLevelsCompleted,
    FactoryLevelsCompleted,
    LavaLevelsCompleted,
}
