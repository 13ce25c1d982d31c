// Stand-in for the Unity engine (UnityEngine.UI): controls hold their values and raise their events; no layout, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public string sortingLayerName { get; set; } = "Default";
        public Canvas rootCanvas { get { Canvas c = this; foreach (var p in gameObject.GetComponentsInParent<Canvas>(true)) c = p; return c; } }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public static void ForceUpdateCanvases() { }
    }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent<RectTransform>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
        public virtual void SetNativeSize() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = targetColor;
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin360 { Bottom, Right, Top, Left }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get; set; } = 1f;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool preserveAspect { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public float alphaHitTestMinimumThreshold { get; set; }
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }
    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float preferredWidth => value.Length * fontSize * 0.6f;
        public float preferredHeight => fontSize * 1.2f * (value.Count(c => c == '\n') + 1);
    }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class Shadow : Behaviour { public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f); public Vector2 effectDistance { get; set; } = new Vector2(1, -1); }
    public class Outline : Shadow { }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f };
    }
    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : Behaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public bool IsInteractable() => interactable && (GetComponentInParent<CanvasGroup>()?.interactable ?? true);
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        bool IsActive() => isActiveAndEnabled;
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup toggleGroup;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        public ToggleGroup group { get => toggleGroup; set { toggleGroup?.toggles.Remove(this); toggleGroup = value; value?.toggles.Add(this); } }
        public bool isOn { get => on; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (on == value) return;
            on = value;
            if (graphic != null) graphic.enabled = value;
            if (value && toggleGroup != null) foreach (var t in toggleGroup.toggles.Where(t => t != this).ToList()) t.isOn = false;
            if (notify) onValueChanged.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && IsInteractable()) isOn = !isOn; }
    }
    public class ToggleGroup : Behaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public void SetAllTogglesOff() { foreach (var t in toggles) t.isOn = false; }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float v;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float value { get => v; set => Set(value, true); }
        public float normalizedValue { get => maxValue != minValue ? (v - minValue) / (maxValue - minValue) : 0f; set => value = Mathf.Lerp(minValue, maxValue, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            float n = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) n = Mathf.Round(n);
            if (v == n) return;
            v = n;
            if (notify) onValueChanged.Invoke(n);
        }
        public void OnDrag(PointerEventData eventData)
        {
            if (!IsInteractable()) return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, eventData.position, eventData.pressEventCamera, out var local);
            var r = ((RectTransform)transform).rect;
            normalizedValue = Mathf.Clamp01((local.x - r.xMin) / r.width);
        }
    }

    public class Scrollbar : Selectable { public float value { get; set; } public float size { get; set; } = 0.2f; }
    public class ScrollRect : Behaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; } }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public void StopMovement() { }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public string text
        {
            get => value;
            set
            {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (this.value == v) return;
                this.value = v;
                if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetTextWithoutNotify(string input) { value = input ?? ""; if (textComponent != null) textComponent.text = value; }
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(value); } }
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public class OptionData { public string text { get; set; } public Sprite image { get; set; } public OptionData() { } public OptionData(string text) { this.text = text; } }
        int v;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public int value { get => v; set { int n = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1)); if (n == v) return; v = n; RefreshShownValue(); onValueChanged.Invoke(n); } }
        public void AddOptions(List<string> list) => options.AddRange(list.Select(s => new OptionData(s)));
        public void ClearOptions() { options.Clear(); v = 0; }
        public void RefreshShownValue() { if (captionText != null && v < options.Count) captionText.text = options[v].text; }
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;
        /// <summary>The graphics under the pointer, topmost first: active raycast targets whose rect holds the point.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            var hits = Runtime.SelfAndDescendants(transform).Where(t => t.gameObject.activeInHierarchy)
                .Select((t, order) => (g: t.gameObject.GetComponent<Graphic>(), order))
                .Where(x => x.g != null && x.g.enabled && x.g.raycastTarget && !Blocked(x.g) && RectTransformUtility.RectangleContainsScreenPoint(x.g.rectTransform, eventData.position, cam))
                .OrderByDescending(x => x.order).ToList();
            int depth = hits.Count;
            foreach (var h in hits) resultAppendList.Add(new RaycastResult { gameObject = h.g.gameObject, module = this, depth = depth--, screenPosition = eventData.position });
        }
        static bool Blocked(Graphic g) => g.GetComponentsInParent<CanvasGroup>().Any(c => !c.blocksRaycasts);
    }

    public class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } public static void MarkLayoutForRebuild(RectTransform rect) { } }
}
