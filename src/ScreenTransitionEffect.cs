/// <summary>
/// The value cast to int indexes the transition effect sprite list.
/// </summary>
public enum ScreenTransitionEffect
{
    CircleOutToIn,
}
