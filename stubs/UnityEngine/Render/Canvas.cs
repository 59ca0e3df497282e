// Plain stand-in for Unity's Canvas, CanvasRenderer and Sprite: plain state; a Canvas object gets a RectTransform.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect textureRect => texture != null ? new Rect(0f, 0f, texture.width, texture.height) : default(Rect);
    }

    public sealed partial class Canvas : Behaviour
    {
        public Canvas() { gameObject?.UseRectTransform(); }

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }

        // Root when no parent object carries a Canvas.
        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }
    }

    public sealed partial class CanvasRenderer : Component
    {
        float _alpha = 1f;

        public float GetAlpha() => _alpha;
        public void SetAlpha(float alpha) => _alpha = alpha;
        // Unity multiplies in CanvasGroup alphas; the stand-in has none.
        public float GetInheritedAlpha() => _alpha;
    }
}
