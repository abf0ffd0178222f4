// Stand-in for UnityEngine.GUI (immediate-mode GUI): nothing is drawn; the last label is kept.
namespace UnityEngine
{
    public static class GUI
    {
        public static string LastLabel { get; private set; }
        public static void Label(Rect position, string text) => LastLabel = text;
    }
}
