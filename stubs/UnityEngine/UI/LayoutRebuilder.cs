// Stand-in for UnityEngine.UI.LayoutRebuilder (Unity UI package): no layout pass runs here, so a rebuild does nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
