// Stand-in for TextMeshPro: the text, its gradient switch and preset, the input field's text; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text;
        public bool enableVertexGradient;
        public TMP_ColorGradient colorGradientPreset;
    }

    public class TMP_InputField : Component
    {
        public string text = "";
    }

    public class TMP_ColorGradient : Object { }
}
