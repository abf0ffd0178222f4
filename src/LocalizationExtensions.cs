using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks keys up in the game's string tables and fills in their {0}-style arguments. The tables
/// are plain data held here, English only.
/// </summary>
public static class LocalizationExtensions
{
    private static readonly Dictionary<LocalizedTable, Dictionary<string, string>> Tables = new Dictionary<LocalizedTable, Dictionary<string, string>>
    {
        {
            LocalizedTable.GameplayTips, new Dictionary<string, string>
            {
                { "Tip_Move_Title", "Moving" },
                { "Tip_Move_Text", "Steer with the left stick. You keep sliding a little, so plan your turns." },
                { "Tip_Dash_Title", "Dashing" },
                { "Tip_Dash_Text", "Hold Dash to charge and release it to launch. A fully charged dash damages whatever you hit." },
                { "Tip_WellTimedDash_Title", "Well-Timed Dash" },
                { "Tip_WellTimedDash_Text", "Release the dash right as it finishes charging for an extra burst of speed." },
                { "Tip_PowerUps_Title", "Power-Ups" },
                { "Tip_PowerUps_Text", "Grab power-ups to help yourself or hinder your opponents. Some last only a few seconds." },
                { "Tip_WinConditions_Title", "Winning a Round" },
                { "Tip_WinConditions_Text", "Each level has its own goal, shown at the start of the round: survive, score points or destroy targets." },
            }
        },
        {
            LocalizedTable.RoundWinMessages, new Dictionary<string, string>
            {
                { "Draw", "Draw!" },
                { "FirstTo", "First to {0} wins!" },
                { "WonBut", "P{0} wins the round!" },

                // Survive
                { "NoTeamsWin_100", "P{0} wins!" },
                { "NoTeamsWin_101", "P{0} is the last one standing!" },
                { "NoTeamsWin_102", "P{0} survived!" },
                { "NoTeamsWin_103", "P{0} outlasted everyone!" },

                // ReachPointTotal
                { "NoTeamsWin_200", "P{0} reached the target first!" },
                { "NoTeamsWin_201", "P{0} hit the point goal!" },
                { "NoTeamsWin_202", "P{0} scored their way to victory!" },
                { "NoTeamsWin_203", "P{0} got there first!" },

                // EarnMostPointsTimed
                { "NoTeamsWin_300", "P{0} earned the most points!" },
                { "NoTeamsWin_301", "P{0} tops the scoreboard!" },
                { "NoTeamsWin_302", "P{0} wins on points!" },
                { "NoTeamsWin_303", "P{0} outscored everyone!" },

                // DefeatNonPlayerHealths
                { "NoTeamsWin_400", "P{0} cleared the arena!" },
                { "NoTeamsWin_401", "P{0} wrecked the targets!" },
                { "NoTeamsWin_402", "P{0} smashed through!" },
                { "NoTeamsWin_403", "P{0} knocked them all down!" },

                // Close to winning; each keeps the exact text P{0}, which callers replace.
                { "NoTeamsWin_500", "P{0} is close to winning!" },
                { "NoTeamsWin_501", "Watch out! P{0} is close to winning!" },
                { "NoTeamsWin_502", "P{0} is one win away from glory!" },
                { "NoTeamsWin_503", "Careful, P{0} is almost there!" },
            }
        },
        {
            LocalizedTable.WinConditionText, new Dictionary<string, string>
            {
                { "Survive", "Survive!" },
                { "ReachPointTotal", "First to {0} points wins!" },
                { "EarnMostPointsTimed_Coop", "Earn {0} points before time runs out!" },
                { "EarnMostPointsTimed_Versus", "Earn the most points before time runs out!" },
                { "DefeatNonPlayerHealths", "Destroy all the targets!" },
            }
        },
    };

    /// <summary>
    /// The table's text for the key, with any arguments put in its {0}, {1}... places. A key the
    /// table lacks comes back as the key itself.
    /// </summary>
    public static string Localize(this string key, LocalizedTable table, params object[] args)
    {
        if (!Tables[table].TryGetValue(key, out string text))
        {
            Debug.LogWarning($"LocalizationExtensions: no entry '{key}' in table {table}");
            return key;
        }

        return args != null && args.Length > 0 ? string.Format(text, args) : text;
    }

    /// <summary>
    /// Localizes one of a numbered run of keys picked at random: with prefix "Win_", count 4 and
    /// first number 100, one of Win_100 to Win_103.
    /// </summary>
    public static string LocalizeRandomNumbered(string keyPrefix, LocalizedTable table, int count, object argument, int firstNumber)
    {
        int number = firstNumber + Random.Range(0, count);
        return $"{keyPrefix}{number}".Localize(table, argument);
    }
}
