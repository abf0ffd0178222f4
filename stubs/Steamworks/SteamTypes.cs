// Stand-in for the Steamworks.NET value types the game names: AppId_t, CSteamID, InputHandle_t, EResult, the gamepad text input enums.
namespace Steamworks
{
    public enum EResult { k_EResultOK = 1 }
    public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0 }
    public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0 }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() => m_SteamID.ToString();
    }

    public struct InputHandle_t
    {
    }
}
