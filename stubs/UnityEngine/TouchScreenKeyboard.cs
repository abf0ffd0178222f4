// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): no on-screen keyboard on this desktop stand-in, so isSupported is false.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible, Done, Canceled }

        public static bool isSupported => false;

        public string text { get; set; }
        public Status status { get; private set; }

        TouchScreenKeyboard(string text) { this.text = text; status = Status.Visible; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder) =>
            new TouchScreenKeyboard(text);
    }
}
