/// <summary>
/// The achievement menu sorts by this value cast to int, so the order is the grid order.
/// </summary>
public enum AchievementCategory
{
    Completion,
    Challenge,
    Competitive,
}
