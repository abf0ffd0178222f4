/// <summary>
/// The value cast to int is the team index into Globals.PlayerTeamColors and the team score arrays.
/// </summary>
public enum PlayerTeam
{
    TeamA,
    TeamB,
    TeamC,
}
