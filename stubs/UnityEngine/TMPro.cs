// Stand-in for TextMesh Pro (TMPro): texts hold their strings; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }
    public class TMP_FontAsset : Object { }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font { get; set; }
        /// <summary>
        /// The flag is only stored and no size fitting happens, whereas TextMesh Pro adjusts
        /// fontSize between its minimum and maximum to fit the text.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        public class OptionData { public string text { get; set; } public OptionData() { } public OptionData(string text) { this.text = text; } }
        public class DropdownEvent : UnityEvent<int> { }
        int v;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        /// <summary>The selected option's index; -1 where a placeholder stands and nothing is chosen yet.</summary>
        public int value { get => v; set { int n = Mathf.Clamp(value, -1, options.Count - 1); if (n == v) return; v = n; onValueChanged.Invoke(n); } }
    }
}
