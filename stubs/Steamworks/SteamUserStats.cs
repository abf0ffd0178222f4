// Stand-in for Steamworks.SteamUserStats (Steamworks.NET): achievements kept in memory; requests and stores answer with callbacks on the next frame. Nothing is unlocked unless the game sets it.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        /// <summary>Achievement name -> achieved, as the stand-in Steam holds them (for tests to read).</summary>
        public static readonly Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
        static readonly List<string> _unstored = new List<string>();

        static SteamUserStats() { Engine.ResetHooks += () => { Achievements.Clear(); _unstored.Clear(); }; }

        public static bool RequestUserStats(CSteamID steamIDUser)
        {
            SteamCallbackQueue.Post(new UserStatsReceived_t { m_nGameID = SteamUtils.GetAppID().m_AppId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            Achievements.TryGetValue(pchName ?? "", out pbAchieved);
            // Any non-empty name counts as a known achievement here, and no earlier stats request
            // is needed. Real Steam returns false for a name that is not set up for the app, or
            // before the user's stats have arrived.
            return !string.IsNullOrEmpty(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            if (string.IsNullOrEmpty(pchName)) return false;
            Achievements[pchName] = true;
            if (!_unstored.Contains(pchName)) _unstored.Add(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (string.IsNullOrEmpty(pchName)) return false;
            Achievements[pchName] = false;
            _unstored.Remove(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            ulong game = SteamUtils.GetAppID().m_AppId;
            foreach (string name in _unstored)
                SteamCallbackQueue.Post(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = name });
            _unstored.Clear();
            SteamCallbackQueue.Post(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo) { Achievements.Clear(); _unstored.Clear(); }
            return true;
        }
    }
}
