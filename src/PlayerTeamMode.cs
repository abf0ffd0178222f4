/// <summary>
/// NoTeamsCompete is free-for-all versus; TeamsCompete is set once players pick different teams.
/// </summary>
public enum PlayerTeamMode
{
    NoTeamsCompete,
    TeamsCompete,
    FullCoop,
    Endless,
}
