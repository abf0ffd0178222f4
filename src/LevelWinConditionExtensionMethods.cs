/*
 * Allows reviving in full co-op for any condition, otherwise for all but Survive.
 */
using UnityEngine;

public static class LevelWinConditionExtensionMethods
{
    public static bool WinConditionAllowsPlayerReviving(this LevelWinCondition winCondition) => PlayerManager.Instance.PlayerTeamMode == PlayerTeamMode.FullCoop || winCondition != LevelWinCondition.Survive;
}
