// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro package): a UI text; keeps its string.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
