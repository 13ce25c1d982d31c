// Scene "DropdownSample": TextMesh Pro's dropdown example, two dropdowns (one with a placeholder) and a button that shows the choice.
using TMPro;
using UnityEngine;

namespace Host.Scenes
{
    public static class DropdownSample
    {
        public const string Name = "DropdownSample";

        public static void Build()
        {
            var canvas = Kit.Canvas().transform;
            var sample = Kit.Add<global::DropdownSample>("DropdownSample", canvas);
            var text = Kit.Add<TextMeshProUGUI>("Text", canvas);
            ((RectTransform)text.transform).anchoredPosition = new Vector2(0, -200);
            Kit.Set(sample, "text", text);
            // the second one's placeholder (value -1) stands until an option is picked
            foreach (var (field, x, value) in new[] { ("dropdownWithoutPlaceholder", -300f, 0), ("dropdownWithPlaceholder", 300f, -1) })
            {
                var dropdown = Kit.Add<TMP_Dropdown>(field, canvas);
                ((RectTransform)dropdown.transform).anchoredPosition = new Vector2(x, 200);
                foreach (var option in new[] { "Option A", "Option B", "Option C" }) dropdown.options.Add(new TMP_Dropdown.OptionData(option));
                dropdown.value = value;
                Kit.Set(sample, field, dropdown);
            }
            Kit.Button("Button", canvas, "Submit").onClick.AddListener(sample.OnButtonClick);
        }
    }
}
