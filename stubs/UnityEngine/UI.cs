// Stand-in for the Unity engine (UnityEngine.UI, Canvas, CanvasGroup): UI components that keep their values and raise their events as Unity's do; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> s_Canvases = new List<Canvas>();
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas
        {
            get { for (var t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; }
        }

        // Unity drives the RectTransform of a root overlay canvas: centred on the screen, the size of the screen.
        internal static void UpdateOverlayCanvases()
        {
            s_Canvases.RemoveAll(c => c.m_Destroyed);
            foreach (var c in s_Canvases)
            {
                if (c.renderMode != RenderMode.ScreenSpaceOverlay || !c.enabled || !(c.transform is RectTransform rt) || !c.isRootCanvas) continue;
                float s = c.scaleFactor > 0f ? c.scaleFactor : 1f;
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                var ps = rt.m_Parent != null ? rt.m_Parent.lossyScale : Vector3.one;
                rt.m_LocalScale = new Vector3(s / ps.x, s / ps.y, s / ps.z);
                rt.m_AnchorMin = rt.m_AnchorMax = Vector2.zero;
                rt.m_SizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [NonSerialized] TextGenerator m_Generator;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }
        public TextGenerator cachedTextGenerator => m_Generator ??= new TextGenerator();
        string[] Lines => m_Text.Replace("\r\n", "\n").Split('\n');
        /// <summary>
        /// Unity measures the glyphs of the font. Here each character counts as half the font size
        /// and each line as 1.2 times it, so "Hello" at size 14 gives a preferred width of 35 and a
        /// height of 16.8.
        /// </summary>
        public virtual float preferredWidth => Lines.Max(l => l.Length) * m_FontSize * 0.5f;
        public virtual float preferredHeight => Lines.Length * m_FontSize * 1.2f;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public virtual void SetNativeSize()
        {
            // The sprite's pixel size becomes sizeDelta unchanged. Unity divides it by the
            // sprite's pixels per unit over the canvas's reference pixels per unit, and also sets
            // anchorMax to anchorMin.
            if (m_Sprite != null && rectTransform != null) rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255), disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f, fadeDuration = 0.1f
        };
        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        public override bool Equals(object o) => o is ColorBlock b && Equals(b);
        public override int GetHashCode() => normalColor.GetHashCode();
        public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
        public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
                if (g != null && g.ignoreParentGroups) break;
            }
            return true;
        }
        internal bool Clickable(PointerEventData e) => e.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (Clickable(eventData)) m_OnClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] Graphic m_Graphic;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        public Graphic graphic { get => m_Graphic; set => m_Graphic = value; }
        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.m_Toggles.Remove(this);
                m_Group = value;
                if (value != null && IsActive())
                {
                    if (!value.m_Toggles.Contains(this)) value.m_Toggles.Add(this);
                    if (m_IsOn) value.NotifyToggleOn(this);
                }
            }
        }
        void OnEnable() { if (m_Group != null && !m_Group.m_Toggles.Contains(this)) m_Group.m_Toggles.Add(this); }
        void OnDisable() { m_Group?.m_Toggles.Remove(this); }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (Clickable(eventData)) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] internal readonly List<Toggle> m_Toggles = new List<Toggle>();
        [SerializeField] bool m_AllowSwitchOff;
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Any toggle is accepted here; Unity throws an ArgumentException when the toggle is
            // null or not registered with the group.
            foreach (var t in m_Toggles.ToArray())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] float m_Value, m_Size = 0.2f;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public float value
        {
            get => m_Value;
            set { float v = Mathf.Clamp01(value); if (m_Value == v) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] Text m_CaptionText;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value { get => m_Value; set => Set(value, true); }
        void Set(int v, bool sendCallback)
        {
            if (v == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            OptionData d = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = d?.text ?? "";
        }
        public void AddOptions(List<OptionData> opts) { m_Options.AddRange(opts); RefreshShownValue(); }
        public void AddOptions(List<string> opts) { m_Options.AddRange(opts.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> opts) { m_Options.AddRange(opts.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] Text m_TextComponent;
        [SerializeField] ContentType m_ContentType;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (v == m_Text) return;
                m_Text = v;
                // The value is stored as given for every content type. Unity filters the
                // characters for types such as IntegerNumber and strips line breaks from
                // single-line fields before storing the text.
                if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', v.Length) : v;
                m_OnValueChanged.Invoke(v);
            }
        }
        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        /// <summary>
        /// Nothing in this stub invokes onEndEdit, as there is no editing; Unity raises it when the
        /// user stops editing the field.
        /// </summary>
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] float m_VerticalNormalizedPosition = 1f, m_HorizontalNormalizedPosition;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        /// <summary>
        /// Setting a normalized position only stores the clamped value and does not move the
        /// content, and the getter does not read the content back; in Unity both are tied to where
        /// the content sits.
        /// </summary>
        public float verticalNormalizedPosition { get => m_VerticalNormalizedPosition; set => m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
        public float horizontalNormalizedPosition { get => m_HorizontalNormalizedPosition; set => m_HorizontalNormalizedPosition = Mathf.Clamp01(value); }

        float Range(int axis)
        {
            var view = transform as RectTransform;
            if (m_Content == null || view == null) return 0f;
            return m_Content.rect.size[axis] - view.rect.size[axis];
        }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            Vector2 d = data.scrollDelta;
            d.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Math.Abs(d.x) > Math.Abs(d.y)) d.y = d.x; d.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Math.Abs(d.y) > Math.Abs(d.x)) d.x = d.y; d.y = 0f; }
            d *= m_ScrollSensitivity;
            if (m_Content == null) return;
            float rx = Range(0), ry = Range(1);
            // Each axis is clamped so the content never scrolls past its range, like Unity's
            // Clamped movement type rather than its default Elastic one. With 200 spare units and
            // the position at 1, one wheel step down of 1 moves the position to 0.995 and the
            // content by 1.
            if (rx > 0f && d.x != 0f) { float old = m_HorizontalNormalizedPosition; horizontalNormalizedPosition = old - d.x / rx; d.x = (old - m_HorizontalNormalizedPosition) * rx; }
            if (ry > 0f && d.y != 0f) { float old = m_VerticalNormalizedPosition; verticalNormalizedPosition = old - d.y / ry; d.y = (old - m_VerticalNormalizedPosition) * ry; }
            if (rx <= 0f) d.x = 0f;
            if (ry <= 0f) d.y = 0f;
            m_Content.anchoredPosition += d;
        }
    }

    public class GraphicRaycaster : BaseRaycaster { }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
