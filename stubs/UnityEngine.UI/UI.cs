// Stand-in for the Unity engine's UnityEngine.UI: graphics, controls, layout and effect components.
// Nothing is drawn; each component keeps what is set on it and fires its events as the engine does.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultGraphicMaterial;
        Material m_Material;

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // With no material of its own a graphic uses the UI default material, shared by all graphics.
        public virtual Material material
        {
            get => m_Material ?? (defaultGraphicMaterial ??= new Material(Shader.Find("UI/Default")));
            set => m_Material = value;
        }

        public virtual void SetNativeSize() { }

        // Fades the alpha of the graphic's CanvasRenderer; the stand-in sets it at once.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var cr = GetComponent<CanvasRenderer>();
            if (cr != null) cr.alpha = alpha;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        // Sprite pixels per unit over the canvas' reference pixels per unit (100).
        public float pixelsPerUnit => sprite != null ? sprite.pixelsPerUnit / 100f : 1f;

        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            var ppu = pixelsPerUnit;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width / ppu, sprite.rect.height / ppu);
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public bool supportRichText { get; set; } = true;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn = true;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        float m_Value;

        public virtual float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [System.Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        Vector2 m_Normalized;

        public float horizontalNormalizedPosition
        {
            get => m_Normalized.x;
            set => SetNormalized(new Vector2(value, m_Normalized.y));
        }

        public float verticalNormalizedPosition
        {
            get => m_Normalized.y;
            set => SetNormalized(new Vector2(m_Normalized.x, value));
        }

        /// <summary>
        /// Only stores the pair and fires onValueChanged, with no clamping and no content to move;
        /// in Unity the normalized position is derived from the content's bounds, and setting it
        /// moves the content.
        /// </summary>
        void SetNormalized(Vector2 p)
        {
            if (p == m_Normalized) return;
            m_Normalized = p;
            onValueChanged.Invoke(p);
        }
    }

    public class InputField : Selectable
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        string m_Text = "";
        Graphic m_Placeholder;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        // No keyboard focus exists here.
        public bool isFocused => false;

        // The hint shown while empty; a child "Placeholder" Text is made when the scene gave none.
        public Graphic placeholder
        {
            // Unity returns null when no placeholder is assigned; this getter instead creates a
            // child Text on first read and keeps it.
            get => m_Placeholder ??= UIChild.Make<Text>(this, "Placeholder");
            set => m_Placeholder = value;
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [System.Serializable] public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        Text m_CaptionText;
        int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }

        // Shows the chosen option's text; a child "Label" Text is made when the scene gave none.
        public Text captionText
        {
            // As with the placeholder, Unity gives null when nothing was assigned; this getter
            // creates the Label child on first read, so RefreshShownValue never meets a null
            // caption.
            get => m_CaptionText ??= UIChild.Make<Text>(this, "Label");
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }

    static class UIChild
    {
        public static T Make<T>(Component owner, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go.AddComponent<T>();
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : BaseRaycaster { }
}

namespace UnityEngine
{
    // Padding of a layout group.
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
