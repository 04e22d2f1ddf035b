// Stand-in for TMPro.TextMeshProUGUI.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
