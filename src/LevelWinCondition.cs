/// <summary>
/// How a level is won. Survive is the default (0); unhandled conditions fall back to its messages.
/// </summary>
public enum LevelWinCondition
{
    Survive,
    ReachPointTotal,
    EarnMostPointsTimed,
    DefeatNonPlayerHealths,
    EliminateAllEnemies,
    NoConditions,
}
