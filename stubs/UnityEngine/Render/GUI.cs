// Plain stand-in for Unity's immediate-mode GUI (GUI, GUISkin, GUIStyle, GUIStyleState, Event): styles kept, nothing drawn.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
    public enum EventType { MouseDown = 0, ScrollWheel = 6, Repaint = 7 }

    public sealed partial class Event
    {
        static Event s_current = new Event { type = EventType.Repaint };

        // The stand-in's OnGUI pass is always a repaint.
        public static Event current { get => s_current; set => s_current = value; }
        public EventType type { get; set; }
        public int button { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 mousePosition { get; set; }
    }

    public sealed partial class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public sealed partial class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Copies four settings here; Unity's copy constructor copies every setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            alignment = other.alignment; fontSize = other.fontSize; wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public bool wordWrap { get; set; }
    }

    public sealed partial class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public partial class GUI
    {
        static GUISkin s_skin;

        public static GUISkin skin { get => s_skin ?? (s_skin = new GUISkin { name = "GameSkin" }); set => s_skin = value; }

        /// <summary>
        /// Box and Label draw nothing in this stub, unlike Unity, which draws them on a repaint.
        /// </summary>
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }
}
