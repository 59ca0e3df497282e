// Plain stand-in for TextMeshPro (TMP_Text, TextMeshProUGUI): text and sizes kept, bounds estimated from the text length.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        static Material s_defaultMaterial;

        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }

        public override Material defaultMaterial => s_defaultMaterial ?? (s_defaultMaterial = new Material(Shader.Find("TextMeshPro/Mobile/Distance Field")) { name = "TMP Default Material" });

        // Local bounds around the pivot: each character ~ half the font size wide, each line one font size high.
        public Bounds textBounds
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
                var lines = text.Split('\n');
                int longest = 0;
                foreach (var l in lines) if (l.Length > longest) longest = l.Length;
                return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(longest * fontSize * 0.5f, lines.Length * fontSize, 0f));
            }
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
