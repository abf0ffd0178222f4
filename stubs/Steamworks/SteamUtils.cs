// Stand-in for Steamworks.SteamUtils (Steamworks.NET): a fixed app id and no overlay, so the gamepad text keyboard never opens.
namespace Steamworks
{
    public static class SteamUtils
    {
        /// <summary>The stand-in Steam's own app id; its callbacks carry it.</summary>
        public static AppId_t GetAppID() => new AppId_t(1);

        public static bool IsOverlayEnabled() => false;

        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) => false;

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = "";
            return false;
        }
    }
}
