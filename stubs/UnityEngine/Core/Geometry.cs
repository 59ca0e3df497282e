// Stand-in for Unity's Rect, RectInt and Bounds; plain value structs.
using System;
using System.Globalization;

namespace UnityEngine
{
    public partial struct Rect
    {
        /// <summary>
        /// Plain value rects and bounds.
        /// </summary>
        float m_x, m_y, m_w, m_h;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_w = width; m_h = height; }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x { get => m_x; set => m_x = value; }
        public float y { get => m_y; set => m_y = value; }
        public float width { get => m_w; set => m_w = value; }
        public float height { get => m_h; set => m_h = value; }
        public Vector2 size => new Vector2(m_w, m_h);
        /// <summary>
        /// Unlike Unity, where xMin is x and xMax is x + width, these take the smaller and larger
        /// edge. Rect(10, 0, -4, 1) has xMin 6 and xMax 10 here but 10 and 6 in Unity, so Contains
        /// and Overlaps accept negative sizes.
        /// </summary>
        public float xMin => Math.Min(m_x, m_x + m_w);
        public float xMax => Math.Max(m_x, m_x + m_w);
        public float yMin => Math.Min(m_y, m_y + m_h);
        public float yMax => Math.Max(m_y, m_y + m_h);

        // Min edges inclusive, max edges exclusive.
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

        // Strict: rects that only touch do not overlap.
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        public override string ToString()
        {
            var p = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + m_x.ToString("F2", p) + ", y:" + m_y.ToString("F2", p) + ", width:" + m_w.ToString("F2", p) + ", height:" + m_h.ToString("F2", p) + ")";
        }
    }

    public partial struct RectInt
    {
        public RectInt(int xMin, int yMin, int width, int height) { x = xMin; y = yMin; this.width = width; this.height = height; }

        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
    }

    public partial struct Bounds
    {
        Vector3 m_center, m_extents;

        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center { get => m_center; set => m_center = value; }
        public Vector3 extents { get => m_extents; set => m_extents = value; }
        public Vector3 size { get => m_extents * 2f; set => m_extents = value * 0.5f; }
        public Vector3 min => m_center - m_extents;
        public Vector3 max => m_center + m_extents;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_extents = (max - min) * 0.5f;
            m_center = min + m_extents;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Max(min, Vector3.Min(max, point));

        public override string ToString() => "Center: " + m_center + ", Extents: " + m_extents;
    }
}
