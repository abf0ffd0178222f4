/// <summary>
/// The value cast to int indexes MusicLoopingManager's music references. None is 0, the value a
/// player starts with, so the first song requested always plays.
/// </summary>
public enum MusicName
{
    None = 0,
    mainMenu,
    P0_Space,
    P1_Tundra,
    P2_Factory,
    P3_Lava,
    P4_Spider,
    P5_Bouncy,
    drumRoll,
    victory,
}
