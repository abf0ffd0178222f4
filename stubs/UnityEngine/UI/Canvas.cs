// Stand-in for UnityEngine.Canvas (Unity UI module): keeps the values set; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        public static void ForceUpdateCanvases() { }
    }
}
