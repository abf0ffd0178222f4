using UnityEngine;
using Steamworks;

/// <summary>
/// Diagnostic script to verify Steam keyboard setup.
/// Attach to a GameObject in your scene to see what's wrong.
/// </summary>
public class SteamKeyboardDiagnostics : MonoBehaviour
{
    [Header("Run diagnostics on start?")]
    [SerializeField] private bool runOnStart = true;
    [SerializeField] private float updateInterval = 5f;
    [Header("Show periodic updates?")]
    [SerializeField] private bool showPeriodicUpdates = true;

    private float nextUpdateTime;

    void Start()
    {
        if (runOnStart)
        {
            RunDiagnostics();
        }

        nextUpdateTime = Time.time + updateInterval;
    }

    void Update()
    {
        if (showPeriodicUpdates && Time.time >= nextUpdateTime)
        {
            RunDiagnostics();
            nextUpdateTime = Time.time + updateInterval;
        }
    }

    [ContextMenu("Run Diagnostics")]
    public void RunDiagnostics()
    {
        Debug.Log("=== STEAM KEYBOARD DIAGNOSTICS ===");

        // Check if STEAMWORKS_NET is defined
        #if STEAMWORKS_NET
        Debug.Log("✅ STEAMWORKS_NET is defined (compiled with Steam support)");
        #else
        Debug.LogError("❌ STEAMWORKS_NET is NOT defined!");
        Debug.LogError("   Go to: Edit → Project Settings → Player → Other Settings");
        Debug.LogError("   Add 'STEAMWORKS_NET' to Scripting Define Symbols, then restart Unity");
        return; // Can't continue without this
        #endif

        // Check if Steam is initialized
        if (SteamManager.Initialized)
        {
            Debug.Log("✅ SteamManager is initialized");

            // Check if overlay is enabled
            if (SteamUtils.IsOverlayEnabled())
            {
                Debug.Log("✅ Steam Overlay is ENABLED");
            }
            else
            {
                Debug.LogWarning("❌ Steam Overlay is DISABLED! Keyboard will not work.");
                Debug.LogWarning("   Fix: Enable overlay in Steam Settings → In-Game → 'Enable Steam Overlay'");
            }

            // Check Steam Input (won't work in editor, but check logs)
            Debug.Log("ℹ️  To check Steam Input:");
            Debug.Log("   1. Open Steam Library");
            Debug.Log("   2. Right-click your game → Properties → Controller");
            Debug.Log("   3. Set to 'Use default settings' or configure as needed");
            Debug.Log("   4. Make sure 'Steam Input Per-Game Setting' is NOT set to 'Forced Off'");

            // Check which App ID is in use
            AppId_t appId = SteamUtils.GetAppID();
            Debug.Log($"ℹ️  Running with Steam App ID: {appId.m_AppId}");

            if (appId.m_AppId == 480)
            {
                Debug.LogWarning("⚠️  Using test App ID (480 - Spacewar)");
                Debug.LogWarning("   This is fine for testing, but your build should use your real App ID");
            }

            Debug.Log("ℹ️  Testing keyboard open capability...");
        }
        else
        {
            Debug.LogError("❌ SteamManager is NOT initialized!");
            Debug.LogError("   - Make sure Steam is running");
            Debug.LogError("   - Check that steam_appid.txt exists (for standalone builds)");
            Debug.LogError("   - For builds uploaded to Steam, launch via Steam");
        }

        Debug.Log("=== END DIAGNOSTICS ===");
    }
}
