/// <summary>
/// The string tables LocalizationExtensions looks keys up in.
/// </summary>
public enum LocalizedTable
{
    GameplayTips,
    RoundWinMessages,
    WinConditionText,
}
