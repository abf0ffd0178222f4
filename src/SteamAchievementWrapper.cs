using UnityEngine;
using Steamworks;

/// <summary>
/// Wrapper for Steam achievement system that maps in-game achievement IDs to Steam achievement IDs
/// Handles communication with Steamworks API for Steam-based achievements on PC platform
/// </summary>
public class SteamAchievementWrapper : MonoBehaviour
{
    #region Instance Management

    private static SteamAchievementWrapper _instance;
    public static SteamAchievementWrapper Instance => _instance;

    #endregion

    #region Configuration

    [Header("Configuration")]
    [Tooltip("Enable debug logging for Steam achievement operations")]
    [SerializeField] private bool enableDebugLogs = true;
    
    [Tooltip("Prefix for Steam achievement IDs (e.g., 'ACH_' makes 'first_steps' -> 'ACH_FIRST_STEPS')")]
    [SerializeField] private string steamAchievementPrefix = "ACH_";
    
    #endregion

    #region Private State

    private bool _statsReceived = false;
    /// <summary>
    /// Callback handles are kept in fields so they stay referenced while the component lives.
    /// </summary>
    private Callback<UserStatsReceived_t> _userStatsReceivedCallback;
    private Callback<UserStatsStored_t> _userStatsStoredCallback;
    private Callback<UserAchievementStored_t> _userAchievementStoredCallback;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // Singleton pattern
        if (_instance != null && _instance != this)
        {
            // Returns before registering callbacks, so only the surviving instance listens.
            Destroy(gameObject);
            return;
        }
        
        _instance = this;
        DontDestroyOnLoad(gameObject);
        
        // Initialize Steam callbacks
        InitializeSteamCallbacks();
    }

    /// <summary>
    /// Runs after Awake, so the received handler is already registered before the stats request
    /// goes out.
    /// </summary>
    private void Start()
    {
        // Request current stats from Steam
        RequestStats();
    }

    private void OnDestroy()
    {
        // A destroyed duplicate must not null out the live instance.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    #endregion

    #region Steam Initialization

    private void InitializeSteamCallbacks()
    {
        // If Steam is not up during Awake, no callbacks are registered, so the stats flag can
        // never turn true and the component stays inert for its lifetime.
        if (!SteamManager.Initialized)
        {
            LogWarning("Steam is not initialized. Steam achievements will not be available.");
            return;
        }

        // Register Steam callbacks for user stats and achievements
        _userStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _userStatsStoredCallback = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        _userAchievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
        
        Log("Steam callbacks initialized successfully.");
    }

    private void RequestStats()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Request the current user's stats from Steam
        SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
        Log("Requested current stats from Steam.");
    }

    #endregion

    #region Steam Event Handlers

    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        // Check if this is for our application
        if (callback.m_nGameID == SteamUtils.GetAppID().m_AppId)
        {
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                // Only set here and never cleared; every public method except unlock's debug gate
                // relies on it, so nothing reaches the stats API until stats for this app arrive
                // with OK.
                _statsReceived = true;
                Log("Successfully received user stats from Steam.");
            }
            else
            {
                LogWarning($"Failed to receive user stats from Steam. Result: {callback.m_eResult}");
            }
        }
    }

    private void OnUserStatsStored(UserStatsStored_t callback)
    {
        // Check if this is for our application
        if (callback.m_nGameID == SteamUtils.GetAppID().m_AppId)
        {
            if (callback.m_eResult == EResult.k_EResultOK)
            {
                Log("Successfully stored user stats to Steam.");
            }
            else
            {
                LogWarning($"Failed to store user stats to Steam. Result: {callback.m_eResult}");
            }
        }
    }

    private void OnUserAchievementStored(UserAchievementStored_t callback)
    {
        // Check if this is for our application
        if (callback.m_nGameID == SteamUtils.GetAppID().m_AppId)
        {
            Log($"Steam achievement stored: {callback.m_rgchAchievementName}");
        }
    }

    #endregion

    #region Public Achievement Methods

    /// <summary>
    /// Unlock a Steam achievement using the in-game achievement ID
    /// Converts the in-game ID to Steam ID by adding the configured prefix
    /// Example: "first_steps" -> "ACH_FIRST_STEPS" (if prefix is "ACH_")
    /// </summary>
    /// <param name="achievementID">The in-game achievement ID (e.g., "first_steps")</param>
    public void UnlockSteamAchievement(string achievementID)
    {
        if (!DebugGlobals.EnableAchievementsAndStatTracking)
        {
            return;
        }

        if (string.IsNullOrEmpty(achievementID))
        {
            LogWarning("Cannot unlock Steam achievement: achievementID is null or empty.");
            return;
        }

        if (!SteamManager.Initialized)
        {
            LogWarning($"Cannot unlock Steam achievement '{achievementID}': Steam is not initialized.");
            return;
        }

        if (!_statsReceived)
        {
            LogWarning($"Cannot unlock Steam achievement '{achievementID}': Waiting for Steam stats to be received.");
            return;
        }

        // Convert in-game ID to Steam ID by adding configured prefix
        string steamAchievementID = ConvertToSteamID(achievementID);

        // Check if achievement is already unlocked
        bool isAchieved;
        // If the lookup fails, this falls through to SetAchievement, which then logs the failure.
        // An already unlocked achievement skips StoreStats.
        if (SteamUserStats.GetAchievement(steamAchievementID, out isAchieved))
        {
            if (isAchieved)
            {
                Log($"Steam achievement '{steamAchievementID}' is already unlocked.");
                return;
            }
        }

        // Unlock the achievement
        if (SteamUserStats.SetAchievement(steamAchievementID))
        {
            Log($"Successfully unlocked Steam achievement: {steamAchievementID}");
            
            // Store the changes to Steam
            if (!SteamUserStats.StoreStats())
            {
                LogWarning($"Failed to store stats after unlocking achievement: {steamAchievementID}");
            }
        }
        else
        {
            LogWarning($"Failed to unlock Steam achievement: {steamAchievementID}");
        }
    }

    /// <summary>
    /// Check if a Steam achievement is unlocked using the in-game achievement ID
    /// </summary>
    /// <param name="achievementID">The in-game achievement ID</param>
    /// <returns>True if the achievement is unlocked on Steam</returns>
    public bool IsSteamAchievementUnlocked(string achievementID)
    {
        if (!SteamManager.Initialized || !_statsReceived)
        {
            // False means locked or unavailable; use IsSteamAvailable to tell them apart.
            return false;
        }

        string steamAchievementID = ConvertToSteamID(achievementID);
        
        bool isAchieved;
        if (SteamUserStats.GetAchievement(steamAchievementID, out isAchieved))
        {
            return isAchieved;
        }

        return false;
    }

    /// <summary>
    /// Clear a Steam achievement (for testing purposes)
    /// </summary>
    /// <param name="achievementID">The in-game achievement ID</param>
    public void ClearSteamAchievement(string achievementID)
    {
        // Unlike unlock, this is not gated by DebugGlobals.EnableAchievementsAndStatTracking.
        if (!SteamManager.Initialized || !_statsReceived)
        {
            LogWarning($"Cannot clear Steam achievement '{achievementID}': Steam is not initialized.");
            return;
        }

        string steamAchievementID = ConvertToSteamID(achievementID);
        
        if (SteamUserStats.ClearAchievement(steamAchievementID))
        {
            Log($"Cleared Steam achievement: {steamAchievementID}");
            SteamUserStats.StoreStats();
        }
        else
        {
            LogWarning($"Failed to clear Steam achievement: {steamAchievementID}");
        }
    }

    /// <summary>
    /// Reset all Steam achievements (for testing purposes)
    /// </summary>
    public void ResetAllSteamAchievements()
    {
        if (!SteamManager.Initialized || !_statsReceived)
        {
            LogWarning("Cannot reset Steam achievements: Steam is not initialized.");
            return;
        }

        // The true argument resets achievements as well as stats.
        if (SteamUserStats.ResetAllStats(true))
        {
            Log("Reset all Steam achievements.");
            // Request fresh stats after reset
            SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
        }
        else
        {
            LogWarning("Failed to reset Steam achievements.");
        }
    }

    /// <summary>
    /// Check if Steam achievements are available
    /// </summary>
    /// <returns>True if Steam achievements can be used</returns>
    public bool IsSteamAvailable()
    {
        return SteamManager.Initialized && _statsReceived;
    }

    #endregion

    #region ID Conversion

    /// <summary>
    /// Convert in-game achievement ID to Steam achievement ID by adding the configured prefix
    /// Example: "first_steps" -> "ACH_FIRST_STEPS" (if prefix is "ACH_")
    /// Note: The in-game IDs are converted to uppercase to match Steam conventions
    /// </summary>
    private string ConvertToSteamID(string inGameID)
    {
        // Null or empty input yields an empty id without the prefix.
        if (string.IsNullOrEmpty(inGameID))
        {
            return string.Empty;
        }

        // Add the configured prefix and convert to uppercase to match Steam convention
        return steamAchievementPrefix + inGameID.ToUpper();
    }

    #endregion

    #region Logging

    private void Log(string message)
    {
        if (enableDebugLogs)
        {
            Debug.Log($"[SteamAchievementWrapper] {message}");
        }
    }

    /// <summary>
    /// Warnings are also silenced when debug logs are off.
    /// </summary>
    private void LogWarning(string message)
    {
        if (enableDebugLogs)
        {
            Debug.LogWarning($"[SteamAchievementWrapper] {message}");
        }
    }

    #endregion
}
