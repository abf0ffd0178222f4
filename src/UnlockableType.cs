/// <summary>
/// Kinds of unlockable content: planet regions and parts of a player's look.
/// </summary>
public enum UnlockableType
{
    PlanetRegion,
    PlayerShape,
    PlayerColor,
    PlayerFaceSet,
    PlayerEyes,
    PlayerHat,
}
