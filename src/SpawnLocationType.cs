/// <summary>
/// Where something enters play: the stage centre or beyond one screen edge.
/// </summary>
public enum SpawnLocationType
{
    CenterStage,
    OffscreenLeft,
    OffscreenRight,
    OffscreenTop,
    OffscreenBottom,
}
