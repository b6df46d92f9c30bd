// Stand-in for the Unity engine: the UnityEngine.UI widgets as holders of their values.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        public override void SetNativeSize()
        {
            if (sprite) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;

        public override void SetNativeSize()
        {
            if (texture) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, disabledColor = Color.gray };
        /// <summary>
        /// This is empty here; in Unity it makes this the selected object of the event system.
        /// </summary>
        public void Select() { }
    }

    public class Button : Selectable { }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// This is a plain field: turning it on neither switches off the group's other toggles nor
        /// fires an event, as Unity's isOn property does.
        /// </summary>
        public bool isOn;
        ToggleGroup toggleGroup;

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                toggleGroup?.toggles.Add(this);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public void SetAllTogglesOff() { foreach (var t in toggles) t.isOn = false; }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue;
        public float maxValue = 1f;
        public float value { get => Mathf.Clamp(current, minValue, maxValue); set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Scrollbar horizontalScrollbar;
    }

    public abstract class LayoutGroup : MonoBehaviour { }
    public class GridLayoutGroup : LayoutGroup { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
