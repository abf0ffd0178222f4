/// <summary>
/// The playable planets. The value cast to int indexes LevelManager's region list, the
/// single-player record slots and the bullet sprite lists, so Space..Bouncy run 0..5 without gaps.
/// Random is only a menu choice for the starting planet and comes after every real planet.
/// </summary>
public enum PlanetRegionName
{
    Space = 0,
    Tundra = 1,
    Factory = 2,
    Lava = 3,
    Spider = 4,
    Bouncy = 5,
    Random = 6,
}
