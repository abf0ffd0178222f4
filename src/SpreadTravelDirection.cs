/// <summary>
/// Pingpong sweeps back and forth; the one-direction sweeps jump back to their start edge.
/// </summary>
public enum SpreadTravelDirection
{
    Pingpong,
    MinToMaxOnly,
    MaxToMinOnly,
}
