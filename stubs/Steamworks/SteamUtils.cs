// Stand-in for Steamworks.SteamUtils (Steamworks.NET): a fixed app id and an overlay whose gamepad text input takes the text the host types.
using UnityEngine;

namespace Steamworks
{
    public static class SteamUtils
    {
        static bool _textInputOpen;
        static uint _textInputCharMax;
        /// <summary>The text submitted from the last text input; null until one is.</summary>
        static string _enteredText;

        static SteamUtils() { Engine.ResetHooks += () => { _textInputOpen = false; _enteredText = null; }; }

        /// <summary>The stand-in Steam's own app id; its callbacks carry it.</summary>
        public static AppId_t GetAppID() => new AppId_t(1);

        public static bool IsOverlayEnabled() => true;

        /// <summary>Opens the overlay's text input; false while one is already open.</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText)
        {
            if (_textInputOpen) return false;
            _textInputOpen = true;
            _textInputCharMax = unCharMax;
            _enteredText = null;
            return true;
        }

        public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
        {
            pchText = _enteredText ?? "";
            return _enteredText != null;
        }

        /// <summary>Stand-in only (the host's `type` line): the open text input takes that text, at most its character limit, and is
        /// submitted, which posts GamepadTextInputDismissed_t. False when no text input is open.</summary>
        public static bool TypeGamepadText(string text)
        {
            if (!_textInputOpen) return false;
            _textInputOpen = false;
            _enteredText = text.Length > _textInputCharMax ? text.Substring(0, (int)_textInputCharMax) : text;
            SteamCallbackQueue.Post(new GamepadTextInputDismissed_t { m_bSubmitted = true });
            return true;
        }
    }
}
