/*
 * Holds build-wide debug flags whose later values derive from IsDemo and
 * MasterAllowAnyDebugGlobals; static initializers run in declaration order, so those two must stay
 * declared first.
 */
using UnityEngine;

public static class DebugGlobals
{
    public static bool IsDemo { get; private set; } = true; // this is baked in, not changeable at runtime.
    public static bool MasterAllowAnyDebugGlobals { get; private set; } = true;
    #region Level Manager
    public static bool LevelManagerShouldUseDebugSettingsForStartingAndLooping = MasterAllowAnyDebugGlobals; 
    #endregion

    #region Achievements, Steamworks
    public static bool EnableAchievementsAndStatTracking { get; private set; } = !IsDemo; 
    #endregion

    public static bool UnlockAllUnlockables { get; private set; } = MasterAllowAnyDebugGlobals && !IsDemo;
}
