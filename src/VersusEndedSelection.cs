/// <summary>
/// The choice after a versus match ends: play again or return to the main menu.
/// </summary>
public enum VersusEndedSelection
{
    playAgain,
    returnToMainMenu,
}
