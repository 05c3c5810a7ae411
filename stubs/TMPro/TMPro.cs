// Stand-in for TextMesh Pro (TMPro): plain text holders. Nothing is laid out or rendered.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        int m_Value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public int value
        {
            get => m_Value;
            set => m_Value = System.Math.Max(0, System.Math.Min(value, options.Count - 1));
        }

        public void Hide()
        {
        }
    }
}
