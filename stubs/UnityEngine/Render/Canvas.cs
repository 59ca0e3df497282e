// Plain stand-in for Unity's Canvas, CanvasRenderer and Sprite: plain state; a Canvas object gets a RectTransform.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1 }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect textureRect => texture != null ? new Rect(0f, 0f, texture.width, texture.height) : default(Rect);
    }

    public sealed partial class Canvas : Behaviour
    {
        public Canvas() { gameObject?.UseRectTransform(); }

        RenderMode _mode = RenderMode.ScreenSpaceOverlay;
        Camera _cam;
        float _plane = 100f;

        public RenderMode renderMode { get => _mode; set { _mode = value; Place(); } }
        public Camera worldCamera { get => _cam; set { _cam = value; Place(); } }
        public float planeDistance { get => _plane; set { _plane = value; Place(); } }

        // As Unity keeps a Screen Space - Camera canvas: planeDistance ahead of its camera, facing
        // it, one unit a pixel, scaled to fill the camera's view there.
        void Place()
        {
            if (_mode != RenderMode.ScreenSpaceCamera || _cam == null || !(transform is RectTransform rt)) return;
            float h = Mathf.Max(1, _cam.pixelHeight), s = 2f * _plane * Mathf.Tan(_cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
            rt.SetPositionAndRotation(_cam.transform.position + _cam.transform.forward * _plane, _cam.transform.rotation);
            rt.sizeDelta = new Vector2(_cam.pixelWidth, h);
            rt.localScale = new Vector3(s, s, s);
        }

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
