using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// FPS counter beside the wrist gear panel: frames are counted over a 0.5 s window
    /// (Time.unscaledTime), drawn as 3x5 pixel digits and coloured by the ratio to the headset
    /// refresh rate: green = at least 95%, amber = at least 70%, red = below.
    /// </summary>
    internal static class MimesisFps
    {
        public static bool Enabled = true;
        public static bool Active;
        public static RenderTexture Tex;
        public static Vector3 LocalPos;
        public static Quaternion LocalRot = Quaternion.identity;
        public static Vector2 Size = new Vector2(0.045f, 0.018f);
        private const int W = 40, H = 16;
        private static readonly Color32[] _px = new Color32[W * H];
        private static Texture2D _img;
        private static int _shown = -1, _frames;
        private static float _windowStart = -1f;
        // rows top->bottom, 3 px wide digits
        internal static readonly int[][] Font = new int[][]
        {
            new[]{7,5,5,5,7}, new[]{2,6,2,2,7}, new[]{7,1,7,4,7}, new[]{7,1,7,1,7}, new[]{5,5,7,1,1},
            new[]{7,4,7,1,7}, new[]{7,4,7,5,7}, new[]{7,1,2,2,2}, new[]{7,5,7,5,7}, new[]{7,5,7,1,7}
        };

        public static void Update(bool gearActive, Vector3 gearPos, Quaternion gearRot, float gearSize)
        {
            // Reset on every call so the counter hides whenever the gear is off or nothing has
            // been drawn yet. While hidden the window starts again, so no time unseen is counted.
            Active = false;
            if (!Enabled || !gearActive) { _windowStart = -1f; _frames = 0; return; }
            float now = Time.unscaledTime;
            if (_windowStart < 0f) _windowStart = now;
            _frames++;
            if (now - _windowStart >= 0.5f)
            {
                // For example, 45 frames over 0.5 s gives 90.
                int fps = Mathf.RoundToInt(_frames / (now - _windowStart));
                _frames = 0; _windowStart = now;
                if (fps != _shown || Tex == null) { _shown = fps; Draw(fps); }
            }
            // Tex exists only after the first window closes, so the counter stays hidden for the
            // first half second.
            if (Tex == null) return;
            LocalRot = gearRot;
            // Placed past the gear's right edge: half the gear plus half the counter plus 6 mm. A
            // 0.06 gear gives 0.0585 m.
            LocalPos = gearPos + gearRot * new Vector3(gearSize * 0.5f + Size.x * 0.5f + 0.006f, 0f, 0f);
            Active = true;
        }

        private static void Draw(int fps)
        {
            if (_img == null) { _img = new Texture2D(W, H, TextureFormat.RGBA32, false); _img.filterMode = FilterMode.Point; }
            if (Tex == null)
            {
                // Four times the bitmap size (160 x 64), with point filtering to keep the digits
                // blocky.
                Tex = new RenderTexture(W * 4, H * 4, 0, GraphicsFormat.B8G8R8A8_SRGB);
                Tex.filterMode = FilterMode.Point;
                Tex.Create();
            }
            // The refresh rate comes from the frame period, with 72 Hz used when it is unknown.
            // 11.1 ms gives 90 Hz, so 85 fps (94%) shows amber.
            float target = MimesisPerf.PeriodMs > 1f ? 1000f / MimesisPerf.PeriodMs : 72f;
            float ratio = fps / Mathf.Max(1f, target);
            Color32 lit = ratio >= 0.95f ? new Color32(110, 230, 120, 255) :
                          ratio >= 0.7f  ? new Color32(240, 210, 90, 255) :
                                           new Color32(240, 90, 80, 255);
            Color32 dark = new Color32(7, 7, 8, 170);
            for (int i = 0; i < _px.Length; i++) _px[i] = dark;
            // Clamping keeps at most three digits and no minus sign, so every character indexes
            // Font.
            string s = Mathf.Clamp(fps, 0, 999).ToString();
            // Each digit is 6 px wide with 2 px gaps, so three digits take 22 px and x0 = 9.
            int gw = s.Length * 6 + (s.Length - 1) * 2;
            int x0 = (W - gw) / 2;
            int y0 = 3; // digit rows occupy y0..y0+9, cell pixel = 2 bitmap rows
            for (int k = 0; k < s.Length; k++)
            {
                int[] rows = Font[s[k] - '0'];
                for (int r = 0; r < 5; r++)
                    for (int c = 0; c < 3; c++)
                        if ((rows[r] & (4 >> c)) != 0)
                            for (int i = 0; i < 2; i++)
                                for (int j = 0; j < 2; j++)
                                {
                                    int x = x0 + k * 8 + c * 2 + j;
                                    // Bitmap rows run top to bottom, while Texture2D row 0 is at
                                    // the bottom.
                                    int yy = (H - 1) - (y0 + r * 2 + i);
                                    if (x >= 0 && x < W && yy >= 0 && yy < H) _px[yy * W + x] = lit;
                                }
            }
            _img.SetPixels32(_px);
            _img.Apply(false);
            // The blit flips vertically again (scale -1, offset 1). The result depends on this
            // flip and the row flip above together.
            Graphics.Blit(_img, Tex, new Vector2(1f, -1f), new Vector2(0f, 1f));
        }
    }
}
