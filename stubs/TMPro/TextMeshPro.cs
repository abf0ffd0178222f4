// Stand-in for TMPro.TextMeshPro (TextMeshPro package): a world-space text; keeps its string.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
