/// <summary>
/// Standard achievements unlock at once; ProgressBased ones show progress toward a target value.
/// </summary>
public enum AchievementType
{
    Standard,
    ProgressBased,
}
