// Plain stand-in for uGUI (UnityEngine.UI graphics, Selectable/Slider, EventSystems.UIBehaviour): plain state on RectTransform objects.
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        static Material s_defaultMaterial;
        Material _material;

        // Unity requires a RectTransform and a CanvasRenderer on a Graphic's object.
        protected Graphic()
        {
            var go = gameObject;
            if (go == null) return;
            go.UseRectTransform();
            if (go.GetComponent<CanvasRenderer>() == null) go.AddComponent<CanvasRenderer>();
        }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => gameObject.GetComponent<CanvasRenderer>();

        public virtual Material defaultMaterial => s_defaultMaterial ?? (s_defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" });
        public virtual Material material { get => _material ?? defaultMaterial; set => _material = value; }
    }

    public abstract partial class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public partial class Selectable : UIBehaviour { }

    public partial class Slider : Selectable
    {
        float _value;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public RectTransform fillRect { get; set; }

        /// <summary>
        /// This only clamps, and a later change of minValue or maxValue leaves the stored value as
        /// it is; Unity's Slider also re-clamps then and raises onValueChanged.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
    }
}
