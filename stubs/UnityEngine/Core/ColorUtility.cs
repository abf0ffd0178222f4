// Stand-in for UnityEngine.ColorUtility (Unity engine core): colours as HTML hex strings.
namespace UnityEngine
{
    public static class ColorUtility
    {
        static int Byte(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
    }
}
