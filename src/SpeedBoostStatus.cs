/// <summary>
/// A speed state: unchanged, sped up or slowed down.
/// </summary>
public enum SpeedBoostStatus
{
    Normal,
    Fast,
    Slow,
}
