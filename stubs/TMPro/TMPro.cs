// Stand-in for TextMesh Pro (TMPro package): text components and TMP_InputField holding their text.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string t = "";
        public string text { get => t; set => t = value ?? ""; }
    }
}
