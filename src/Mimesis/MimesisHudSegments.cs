/*
 * Cuts chosen HUD pieces out of the flat UI render texture each frame and shows them as separate
 * panels placed in the VR rig. Scan, throttled to twice a second, finds panels under the given
 * canvases by name prefix and binds each Segment to a panel and its graphics. Process then
 * measures each eligible segment's on-screen rectangle from those graphics, copies the region into
 * the segment's own texture and clears it to transparent in the output. Place turns the cut pixel
 * sizes into meters and poses near the controllers, head or pointer. Within a frame Process must
 * run before Place, because Place reads the Active, W, H and ScreenRect values that Process sets.
 */
using System.Collections.Generic;
using System.Reflection;
using Mimic.Actors;
using UnityEngine;
using UnityEngine.UI;
namespace UnityVRMod.Mimesis
{
    internal static class MimesisHudSegments
    {
        /// <summary>
        /// One HUD piece: how to find it, its measured cut, its texture, and the pose and size it
        /// gets in the rig.
        /// </summary>
        public sealed class Segment
        {
            public string Name;
            /// <summary>
            /// Prefix that a grandchild of a canvas must have for this segment to bind to it; for
            /// each segment, the first match during a scan wins.
            /// </summary>
            public string Match;
            /// <summary>
            /// Name of a descendant to cut instead of the whole matched panel; FindDeep looks it up
            /// anywhere below the match.
            /// </summary>
            public string Child;
            /// <summary>
            /// Descendant names whose nearby groups form the piece; when set, Graphics is filled
            /// lazily by BuildRootGraphics rather than by Scan.
            /// </summary>
            public string[] Roots;
            /// <summary>
            /// Set once BuildRootGraphics has run for the current scan; Scan clears it so the
            /// groups are rebuilt against fresh transforms.
            /// </summary>
            internal bool Built;
            /// <summary>
            /// When true, the measured rect is used as is and not grown by neighbouring graphics in
            /// ExpandWithOverlaps.
            /// </summary>
            public bool NoExpand;
            /// <summary>
            /// Holds the cut pixels; its size is rounded up to multiples of 64, so only the
            /// lower-left W by H region is meaningful.
            /// </summary>
            public RenderTexture Tex;
            public RenderTexture DrawTex;
            public int DrawW;
            public int DrawH;
            public bool Active;
            /// <summary>
            /// Width and height in output pixels of the last cut; Place multiplies them by meters
            /// per pixel to get Size.
            /// </summary>
            public int W;
            public int H;
            /// <summary>
            /// Pose and size in rig-local space, written by Place and PlaceStatus.
            /// </summary>
            public Vector3 LocalPos;
            public Quaternion LocalRot = Quaternion.identity;
            public Vector2 Size;
            internal Transform Panel;
            internal readonly List<Transform> RootTs = new();
            /// <summary>
            /// Last cut rectangle in output pixels with a bottom-left origin, as WorldToScreenPoint
            /// returns it.
            /// </summary>
            public RectInt ScreenRect;
            /// <summary>
            /// Unscaled time of the last successful cut; stays -1 until the first one.
            /// </summary>
            public float CutTime = -1f;
            internal readonly List<Graphic> Graphics = new();
            public readonly List<Rect> SlotRects = new();
            /// <summary>
            /// Index into SlotRects, not a game slot index; -1 means no highlight.
            /// </summary>
            public int HoverSlot = -1;
            /// <summary>
            /// Parallel to SlotRects: entry i holds the game slot index for slot rect i.
            /// </summary>
            public readonly List<int> SlotGameIndex = new();
            /// <summary>
            /// Default tint; UpdateSlotRects replaces it with a darkened copy of the first slot
            /// frame's colour it finds.
            /// </summary>
            public Color HighlightColor = new Color(0.55f, 0.5f, 0.35f, 0.4f);
        }
        public static readonly Segment Wrist = new Segment { Name = "Wrist", Match = "UIPrefab_Inventory" };
        public static readonly Segment Pointer = new Segment { Name = "Pointer", Match = "UIPrefab_Crosshair" };
        /// <summary>
        /// Status has no single child: it is the union of the groups around its Roots, so it is
        /// kept out of the expansion pass as well.
        /// </summary>
        public static readonly Segment Status = new Segment { Name = "Status", Match = "UIPrefab_InGame(", Roots = new[] { "HPGraph", "OxyGauge" }, NoExpand = true };
        /// <summary>
        /// These three share a panel prefix and differ only in which child they cut, so one tips
        /// panel can feed all three.
        /// </summary>
        public static readonly Segment Tips = new Segment { Name = "Tips", Match = "UIPrefab_GameTips(", Child = "RT", NoExpand = true };
        public static readonly Segment TipsRB = new Segment { Name = "TipsRB", Match = "UIPrefab_GameTips(", Child = "RB", NoExpand = true };
        public static readonly Segment TipsTram = new Segment { Name = "TipsTram", Match = "UIPrefab_GameTips(", Child = "UI_GameTip_PublicTram", NoExpand = true };
        /// <summary>
        /// The order matters: Wrist is processed first so that Status can test Wrist.Active in the
        /// same Process pass.
        /// </summary>
        private static readonly Segment[] _segments = { Wrist, Status, Tips, TipsRB, TipsTram, Pointer };
        public static bool Enabled = true;
        /// <summary>
        /// Target physical width in meters that a wrist piece of PiecePxPerWristWidth pixels gets.
        /// </summary>
        public static float WristWidth = 0.26f;
        public static float PointerScale = 1f;
        public static bool WristAbove = true;
        /// <summary>
        /// Offsets in meters and a tilt in degrees applied to the wrist panel pose.
        /// </summary>
        public static float InvX, InvY, InvZ, InvTilt;
        /// <summary>
        /// Output width seen by the last Process call; it sets the pixel-to-meter scale and stays
        /// 1920 until Process runs.
        /// </summary>
        private static int _outW = 1920;
        /// <summary>
        /// 0 places Status above the wrist slots, 1 below them, 2 stops it from being cut at all.
        /// </summary>
        public static int StatusPlace = 0;
        public static float StatusX = 0f, StatusY = 0f, StatusScale = 1f;
        /// <summary>
        /// 1 stops Tips from being cut, so it stays in the flat UI; 2 still cuts it but Place hides
        /// it.
        /// </summary>
        public static int TipsPlace = 0;
        public static float TipsX = 0f, TipsY = 0f, TipsZ = 0f, TipsTilt = 0f, TipsScale = 1f;
        /// <summary>
        /// 1 keeps TipsRB and TipsTram uncut; otherwise they are cut and then turned off in Place,
        /// so they appear nowhere.
        /// </summary>
        public static int TipsRBPlace = 0;
        /// <summary>
        /// Prefixes of panels that SetHudHidden dims and DumpRects lists; matched against the same
        /// grandchildren as the segments.
        /// </summary>
        private static readonly string[] HudPanelNames =
        {
            "UIPrefab_InGame(", "UIPrefab_Crosshair", "UIPrefab_Inventory", "UIPrefab_GameTips",
            "UIPrefab_GameHint", "UIPrefab_PlayerEnterInfo", "UIScreenEffect_Rain"
        };
        private static readonly List<Transform> _hudPanels = new List<Transform>();
        /// <summary>
        /// Original alpha per renderer at the moment it was hidden, so it can be restored exactly.
        /// </summary>
        private static readonly Dictionary<CanvasRenderer, float> _hiddenAlpha = new Dictionary<CanvasRenderer, float>();
        /// <summary>
        /// Graphics in this set are left out of every rect measurement and growth step and are
        /// tagged "fx" in the log.
        /// </summary>
        public static readonly HashSet<Graphic> FxGraphics = new HashSet<Graphic>();
        /// <summary>
        /// Every active graphic under the scanned canvases, gathered by Scan; used to find
        /// neighbours to grow into and to log.
        /// </summary>
        private static readonly List<Graphic> _allGraphics = new List<Graphic>();
        private static readonly List<Graphic> _tmpGraphics = new List<Graphic>();
        /// <summary>
        /// Scratch buffer for GetWorldCorners shared by several methods; each fills it before
        /// reading it.
        /// </summary>
        private static readonly Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Computes the wrist panel pose in rig-local space, plus a gear point the caller may
        /// ignore; height is the panel height in meters.
        /// </summary>
        public static void LeftPanelPose(Features.VRVisualization.OpenXR.XrControllerInput c,
            float height, out Vector3 pos, out Quaternion rot, out Vector3 gearPos)
        {
            // Above mode: the panel floats over the left controller and turns toward the head,
            // ignoring controller roll.
            if (WristAbove)
            {
                // Horizontal direction from head to hand, so right and forward stay level; falls
                // back to world forward when the hand is directly under or over the head.
                Vector3 fwd = c.LeftPos - MimesisInput.HeadLocalPos;
                fwd.y = 0f;
                fwd = fwd.sqrMagnitude > 1e-6f ? fwd.normalized : Vector3.forward;
                Vector3 right = Vector3.Cross(Vector3.up, fwd);
                Vector3 gearC = c.LeftPos + Vector3.up * (0.06f + InvY) + right * InvX + fwd * InvZ;
                // The panel's bottom edge sits 3 cm above the gear point: center at half its
                // height plus 0.03 m.
                pos = gearC + Vector3.up * (height * 0.5f + 0.03f);
                Vector3 toHead = pos - MimesisInput.HeadLocalPos;
                // The panel's forward axis points from the head toward the panel, with world up
                // kept upright.
                rot = toHead.sqrMagnitude > 1e-6f
                    ? Quaternion.LookRotation(toHead.normalized, Vector3.up) : Quaternion.identity;
                // Tilt is applied in the panel's own frame, about its local X axis.
                if (InvTilt != 0f) rot *= Quaternion.Euler(InvTilt, 0f, 0f);
                gearPos = gearC;
                return;
            }
            // Attached mode: offsets in the controller's local frame, 4 cm up and 7 cm back before
            // user offsets.
            Vector3 local = new Vector3(InvX, 0.040f + InvY, -0.070f + InvZ);
            // Lays the panel along the controller: its forward points to controller down and its
            // up to controller forward.
            rot = c.LeftRot * Quaternion.LookRotation(Vector3.down, Vector3.forward);
            if (InvTilt != 0f) rot *= Quaternion.Euler(InvTilt, 0f, 0f);
            pos = c.LeftPos + c.LeftRot * local;
            // The gear point sits past the panel's edge along local -Z by half the height plus 3.5
            // cm.
            gearPos = c.LeftPos + c.LeftRot * (local + new Vector3(0f, 0f, -(height * 0.5f + 0.035f)));
        }

        /// <summary>
        /// Rebinds every segment to the current UI hierarchy; repeated calls within half a second
        /// of unscaled time do nothing.
        /// </summary>
        public static void Scan(IEnumerable<Canvas> canvases)
        {
            if (Time.unscaledTime < _nextScan) return;
            _nextScan = Time.unscaledTime + 0.5f;
            _hudPanels.Clear();
            // All bindings are dropped first so destroyed or replaced panels never stay referenced
            // between scans.
            foreach (var s in _segments) { s.Panel = null; s.Graphics.Clear(); s.RootTs.Clear(); s.Built = false; }
            _stamina = null;
            _uiInventory = null;
            _allGraphics.Clear();
            foreach (var canvas in canvases)
            {
                if (canvas == null) continue;
                // Collects only active graphics; they feed the overlap and logging passes.
                canvas.GetComponentsInChildren(false, _tmpGraphics);
                _allGraphics.AddRange(_tmpGraphics);
                // Only grandchildren of each canvas are matched: canvas, then panel, then the
                // prefab instance.
                foreach (Transform panel in canvas.transform)
                {
                    foreach (Transform child in panel)
                    {
                        string n = child.name;
                        // The first in-game panel found supplies the stamina gauge used by
                        // HideStamina, MeasureWrist and BuildRootGraphics.
                        if (_stamina == null && n.StartsWith("UIPrefab_InGame("))
                            _stamina = FindDeep(child, "StaminaGauge");
                        foreach (var hp in HudPanelNames)
                            if (n.StartsWith(hp)) { _hudPanels.Add(child); break; }
                        foreach (var s in _segments)
                        {
                            // A segment already bound keeps its first match, so later duplicates
                            // of the same prefab are ignored.
                            if (s.Panel != null || !n.StartsWith(s.Match)) continue;
                            if (s.Roots != null)
                            {
                                foreach (var rn in s.Roots)
                                {
                                    Transform rt = FindDeep(child, rn);
                                    if (rt != null) s.RootTs.Add(rt);
                                }
                                // The panel binds only when at least one root was found; otherwise
                                // a later matching panel can still bind.
                                if (s.RootTs.Count > 0) s.Panel = child;
                            }
                            else
                            {
                                Transform t = s.Child != null ? FindDeep(child, s.Child) : child;
                                if (t == null) continue;
                                s.Panel = t;
                                // Inactive graphics are included here; TryGetScreenRect filters by
                                // visibility each frame.
                                t.GetComponentsInChildren(true, s.Graphics);
                            }
                        }
                    }
                }
            }
            if (Wrist.Panel != null)
                _uiInventory = Wrist.Panel.GetComponent<UIPrefab_Inventory>() ?? Wrist.Panel.GetComponentInChildren<UIPrefab_Inventory>(true);
            // The panel dump is written once per run, on the first scan that finds the wrist
            // panel.
            if (!_dumped && Wrist.Panel != null) { _dumped = true; DumpRects(); }
        }

        /// <summary>
        /// Depth-first search that checks the node itself first and returns the first transform
        /// whose name matches, or null.
        /// </summary>
        private static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Hides by zeroing renderer alpha rather than disabling objects, so the game keeps
        /// updating the HUD and layout is unchanged.
        /// </summary>
        public static void SetHudHidden(bool hide)
        {
            if (hide)
            {
                foreach (Transform p in _hudPanels)
                {
                    if (p == null) continue;
                    foreach (Graphic g in p.GetComponentsInChildren<Graphic>(false))
                    {
                        CanvasRenderer cr = g.canvasRenderer;
                        // Renderers already hidden are skipped, so repeated hide calls keep the
                        // original alpha instead of saving 0.
                        if (cr == null || _hiddenAlpha.ContainsKey(cr)) continue;
                        _hiddenAlpha[cr] = cr.GetAlpha();
                        cr.SetAlpha(0f);
                    }
                }
            }
            else if (_hiddenAlpha.Count > 0)
            {
                foreach (var kv in _hiddenAlpha)
                    if (kv.Key != null) kv.Key.SetAlpha(kv.Value);
                _hiddenAlpha.Clear();
            }
        }

        /// <summary>
        /// Cuts every eligible segment out of output for this frame; uiCam must be the camera that
        /// rendered the UI into it.
        /// </summary>
        public static void Process(RenderTexture output, Camera uiCam)
        {
            // Every segment starts inactive, so a segment skipped below is not placed this frame
            // and its pixels stay in the flat UI.
            foreach (var s in _segments) s.Active = false;
            if (!Enabled || output == null || uiCam == null) return;
            int W = output.width, H = output.height;
            _outW = W;
            var input = MimesisInput.Controllers;
            foreach (var s in _segments)
            {
                if (s.Panel == null || !s.Panel.gameObject.activeInHierarchy) continue;
                // Without a valid aim the crosshair is still cut only while hand interaction is
                // on, the controllers are ready, the right pose is lost and neither the settings
                // UI nor the panel is open.
                if (s == Pointer && !MimesisInput.AimValid)
                {
                    if (!(MimesisInput.InteractByHand && input != null && input.Ready
                        && !input.RightPoseValid && !MimesisSettingsUI.Open
                        && !MimesisInput.PanelVisible)) continue;
                }
                if (s == Wrist && (input == null || !input.Ready)) continue;
                bool standin = MimesisSettingsUI.WristHud.On && input != null && input.Ready;
                // Relies on Wrist having been handled earlier in this loop, since Wrist.Active is
                // set at its end.
                if (s == Status && (StatusPlace == 2 || !(Wrist.Active || standin))) continue;
                if (s == Tips && (TipsPlace == 1 || input == null || !input.Ready)) continue;
                if ((s == TipsRB || s == TipsTram) && TipsRBPlace == 1) continue;
                // Root-based segments build their graphic list once per scan, on the first frame
                // they are eligible.
                if (s.Roots != null && !s.Built) BuildRootGraphics(s, uiCam, W, H);
                RectInt r;
                if (s == Status && MimesisSettingsUI.WristHud.On)
                {
                    if (!StableRect(s, uiCam, W, H, out r)
                        && !TryGetScreenRect(s, uiCam, W, H, out r)) continue;
                }
                else if (!TryGetScreenRect(s, uiCam, W, H, out r)) continue;
                if (!s.NoExpand) r = ExpandWithOverlaps(s, r, uiCam, W, H);
                s.ScreenRect = r;
                LogPiece(s, r, uiCam, W, H);
                // Converts the bottom-origin rect to the row offset used for the copy and the
                // clear; for H 1080, r.y 100 and height 200, y is 780.
                int x = r.x, y = H - (r.y + r.height), w = r.width, h = r.height;
                EnsureTex(s, w, h, output);
                // Copies into the texture's corner at 0,0; the texture may be larger than w by h.
                Graphics.CopyTexture(output, 0, 0, x, y, w, h, s.Tex, 0, 0, 0, 0);
                s.W = w;
                s.H = h;
                // Clearing after the copy removes the piece from the flat UI so it is not seen
                // twice.
                ClearRect(output, x, y, w, h);
                if (s == Wrist)
                {
                    // Slot rects are refreshed first so the highlight and the measurements use
                    // this frame's layout; the highlight is drawn into the cut piece only.
                    UpdateSlotRects(uiCam, W, H);
                    DrawSlotHighlight(r);
                    MeasureWrist(uiCam, W, H);
                    // The monitor's corner view shows the cut piece as it shows the own panel.
                    MimesisStream.CopyWrist(s.Tex, w, h);
                }
                s.Active = true;
                s.CutTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Stamina gauge transform found by Scan; null when the in-game panel has none.
        /// </summary>
        private static Transform _stamina;

        public static Transform StaminaRoot => _stamina;

        /// <summary>
        /// The transform whose graphics are cached in _stamGraphics; a mismatch with _stamina
        /// triggers a refresh.
        /// </summary>
        private static Transform _stamFor;
        private static readonly List<Graphic> _stamGraphics = new List<Graphic>();
        private static bool _stamHidden;

        /// <summary>
        /// Hides or shows the stamina gauge by alpha; safe to call every frame.
        /// </summary>
        public static void HideStamina(bool hide)
        {
            // Scan may have replaced or removed the gauge, so the cached graphics are rebuilt,
            // including inactive ones.
            if (_stamina != _stamFor)
            {
                _stamFor = _stamina;
                _stamGraphics.Clear();
                if (_stamina != null)
                    _stamina.GetComponentsInChildren(true, _stamGraphics);
            }
            if (hide)
            {
                // Alpha is forced to 0 on each hide call so graphics that the game re-enables stay
                // hidden.
                foreach (Graphic g in _stamGraphics)
                    if (g != null && g.canvasRenderer != null) g.canvasRenderer.SetAlpha(0f);
                _stamHidden = true;
            }
            else if (_stamHidden)
            {
                foreach (Graphic g in _stamGraphics)
                    if (g != null && g.canvasRenderer != null) g.canvasRenderer.SetAlpha(1f);
                _stamHidden = false;
            }
        }

        /// <summary>
        /// Like TryGetScreenRect but ignores active state and alpha, so fading elements still count
        /// and the rect stays put while they fade.
        /// </summary>
        private static bool StableRect(Segment s, Camera cam, int W, int H, out RectInt rect)
        {
            rect = default;
            // Scales camera pixels to output pixels; a 960-pixel camera with a 1920 output gives
            // 2.
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            Rect u = default;
            bool any = false;
            foreach (Graphic g in s.Graphics)
            {
                if (g == null || FxGraphics.Contains(g)) continue;
                if (g.GetType().Name.IndexOf("Particle", System.StringComparison.OrdinalIgnoreCase) >= 0) continue;
                if (g.name.IndexOf("Noise", System.StringComparison.OrdinalIgnoreCase) >= 0) continue;
                if (!GraphicRect(g, cam, kx, ky, out Rect r)) continue;
                // Graphics larger than a quarter of the output in either dimension are skipped, so
                // full-screen layers do not swallow the piece.
                if (r.width > W * 0.25f || r.height > H * 0.25f) continue;
                u = any ? Rect.MinMaxRect(Mathf.Min(u.xMin, r.xMin), Mathf.Min(u.yMin, r.yMin),
                    Mathf.Max(u.xMax, r.xMax), Mathf.Max(u.yMax, r.yMax)) : r;
                any = true;
            }
            if (!any) return false;
            // The union gets an 8-pixel margin and is clamped to the output.
            int x = Mathf.Clamp(Mathf.FloorToInt(u.xMin) - 8, 0, W - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(u.yMin) - 8, 0, H - 1);
            int x2 = Mathf.Clamp(Mathf.CeilToInt(u.xMax) + 8, 1, W);
            int y2 = Mathf.Clamp(Mathf.CeilToInt(u.yMax) + 8, 1, H);
            // Rejects rects under 8 pixels or over 30% of the output in either dimension.
            if (x2 - x < 8 || y2 - y < 8 || x2 - x > W * 0.30f || y2 - y > H * 0.30f)
                return false;
            rect = new RectInt(x, y, x2 - x, y2 - y);
            return true;
        }

        /// <summary>
        /// Pixel width that maps to WristWidth meters; at 1920 wide it is 595.2, and below about
        /// 206 pixels it bottoms out at 64.
        /// </summary>
        public static float PiecePxPerWristWidth => Mathf.Max(64f, 0.31f * _outW);

        /// <summary>
        /// Screen-space bounds of a graphic in output pixels; false when the result is half a pixel
        /// or less in either dimension.
        /// </summary>
        private static bool GraphicRect(Graphic g, Camera cam, float kx, float ky, out Rect rect)
        {
            rect = default;
            float xmin = float.MaxValue, ymin = float.MaxValue, xmax = float.MinValue, ymax = float.MinValue;
            void Acc(Vector3 world)
            {
                Vector3 p = cam.WorldToScreenPoint(world);
                xmin = Mathf.Min(xmin, p.x);
                ymin = Mathf.Min(ymin, p.y);
                xmax = Mathf.Max(xmax, p.x);
                ymax = Mathf.Max(ymax, p.y);
            }
            g.rectTransform.GetWorldCorners(_corners);
            for (int i = 0; i < 4; i++) Acc(_corners[i]);
            // Text may overflow its rect, so the text bounds are added to the rect corners.
            if (g is TMPro.TMP_Text tmp)
            {
                Bounds tb = tmp.textBounds;
                if (tb.size.x > 0f && tb.size.y > 0f)
                {
                    RectTransform rtt = tmp.rectTransform;
                    Acc(rtt.TransformPoint(new Vector3(tb.min.x, tb.min.y, 0f)));
                    Acc(rtt.TransformPoint(new Vector3(tb.max.x, tb.max.y, 0f)));
                    Acc(rtt.TransformPoint(new Vector3(tb.min.x, tb.max.y, 0f)));
                    Acc(rtt.TransformPoint(new Vector3(tb.max.x, tb.min.y, 0f)));
                }
            }
            // WorldToScreenPoint gives camera pixels; kx and ky bring them to output pixels.
            rect = Rect.MinMaxRect(xmin * kx, ymin * ky, xmax * kx, ymax * ky);
            return rect.width > 0.5f && rect.height > 0.5f;
        }

        /// <summary>
        /// Grows r to take in neighbouring graphics that touch it, so parts drawn by siblings are
        /// not left behind in the flat UI.
        /// </summary>
        private static RectInt ExpandWithOverlaps(Segment s, RectInt r, Camera cam, int W, int H)
        {
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            // Graphics of this piece and of every other piece are excluded so pieces never grow
            // into each other.
            var own = new HashSet<Graphic>(s.Graphics);
            var otherPieces = new HashSet<Graphic>();
            foreach (var p in _segments)
                if (p != s) otherPieces.UnionWith(p.Graphics);
            var cur = new Rect(r.x, r.y, r.width, r.height);
            // At most three passes; a pass that adds nothing ends the loop early.
            for (int pass = 0; pass < 3; pass++)
            {
                bool grew = false;
                foreach (Graphic g in _allGraphics)
                {
                    if (g == null || !g.isActiveAndEnabled || own.Contains(g)) continue;
                    if (FxGraphics.Contains(g) || otherPieces.Contains(g)) continue;
                    if (!GraphicRect(g, cam, kx, ky, out Rect o)) continue;
                    // Graphics over 35% of the output in either dimension are ignored as
                    // backgrounds.
                    if (o.width > W * 0.35f || o.height > H * 0.35f) continue;
                    // An 8-pixel halo lets graphics just outside the edge count as touching.
                    Rect halo = Rect.MinMaxRect(o.xMin - 8, o.yMin - 8, o.xMax + 8, o.yMax + 8);
                    if (!halo.Overlaps(cur)) continue;
                    // Graphics already inside with at least 6 pixels of room add nothing and are
                    // skipped.
                    bool enclosed = cur.xMin <= o.xMin - 6f && cur.yMin <= o.yMin - 6f
                                 && cur.xMax >= o.xMax + 6f && cur.yMax >= o.yMax + 6f;
                    if (enclosed) continue;
                    // The rect grows to the neighbour plus a 10-pixel pad; for cur xMax 300 and
                    // o.xMax 320, xMax becomes 330.
                    cur = Rect.MinMaxRect(Mathf.Min(cur.xMin, o.xMin - 10), Mathf.Min(cur.yMin, o.yMin - 10),
                        Mathf.Max(cur.xMax, o.xMax + 10), Mathf.Max(cur.yMax, o.yMax + 10));
                    grew = true;
                }
                if (!grew) break;
            }
            int x = Mathf.Clamp(Mathf.FloorToInt(cur.xMin), 0, W - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(cur.yMin), 0, H - 1);
            int x2 = Mathf.Clamp(Mathf.CeilToInt(cur.xMax), x + 1, W);
            int y2 = Mathf.Clamp(Mathf.CeilToInt(cur.yMax), y + 1, H);
            // If growth passed 60% of the output in either dimension, the unexpanded rect is
            // returned instead.
            if (x2 - x > W * 0.6f || y2 - y > H * 0.6f) return r;
            return new RectInt(x, y, x2 - x, y2 - y);
        }

        /// <summary>
        /// Union of the screen rects of every graphic under t, inactive ones included; false when
        /// none measured.
        /// </summary>
        private static bool SubtreeRect(Transform t, Camera cam, float kx, float ky, out Rect rect)
        {
            rect = default;
            bool any = false;
            foreach (Graphic g in t.GetComponentsInChildren<Graphic>(true))
            {
                if (g == null || FxGraphics.Contains(g)) continue;
                if (g.name.IndexOf("Noise", System.StringComparison.OrdinalIgnoreCase) >= 0) continue;
                if (!GraphicRect(g, cam, kx, ky, out Rect r)) continue;
                rect = any ? Rect.MinMaxRect(Mathf.Min(rect.xMin, r.xMin), Mathf.Min(rect.yMin, r.yMin),
                    Mathf.Max(rect.xMax, r.xMax), Mathf.Max(rect.yMax, r.yMax)) : r;
                any = true;
            }
            return any;
        }

        /// <summary>
        /// For each root, climbs toward the panel and keeps the largest ancestor still small
        /// enough, then takes all its graphics as part of the piece.
        /// </summary>
        private static void BuildRootGraphics(Segment s, Camera cam, int W, int H)
        {
            // Marked built before measuring, so a bad measurement is not retried until the next
            // scan.
            s.Built = true;
            s.Graphics.Clear();
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            var sb = new System.Text.StringBuilder("[MimesisVR] HUD piece '" + s.Name + "' groups:");
            foreach (Transform root in s.RootTs)
            {
                if (root == null) continue;
                Transform group = root;
                for (Transform p = root.parent; p != null && p != s.Panel; p = p.parent)
                {
                    // Ancestors with nothing measurable are passed over without becoming the
                    // group; the climb continues above them.
                    if (!SubtreeRect(p, cam, kx, ky, out Rect pr)) continue;
                    // The climb stops at the first ancestor wider than 20% or taller than 15% of
                    // the output.
                    if (pr.width > W * 0.20f || pr.height > H * 0.15f) break;
                    group = p;
                }
                foreach (Graphic g in group.GetComponentsInChildren<Graphic>(true))
                {
                    if (g == null || g.name.IndexOf("Noise", System.StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    if (s.Graphics.Contains(g)) continue;
                    // The stamina gauge is left out so it can be placed with the wrist
                    // measurements instead.
                    if (_stamina != null && g.transform.IsChildOf(_stamina)) continue;
                    s.Graphics.Add(g);
                }
                sb.Append(" " + root.name + " -> " + group.name);
            }
            // Only the first three builds are logged.
            if (_statusLogged++ < 3) Core.VRModCore.Log(sb.ToString());
        }

        private static float _slotsTop, _slotsBottom, _staminaTop;
        private static bool _slotsValid;
        private static float _nextScan;
        private static int _statusLogged;

        /// <summary>
        /// Stores the vertical extent of the wrist slots and the stamina top in output pixels for
        /// PlaceStatus.
        /// </summary>
        private static void MeasureWrist(Camera cam, int W, int H)
        {
            // With no slot rects the previous top and bottom are kept but marked invalid, and
            // PlaceStatus falls back to the wrist rect.
            _slotsValid = Wrist.SlotRects.Count > 0;
            if (_slotsValid)
            {
                _slotsTop = float.MinValue;
                _slotsBottom = float.MaxValue;
                foreach (var r in Wrist.SlotRects)
                {
                    _slotsTop = Mathf.Max(_slotsTop, r.yMax);
                    _slotsBottom = Mathf.Min(_slotsBottom, r.yMin);
                }
            }
            // Stays at float.MinValue when there is no gauge, so the Max in PlaceStatus then picks
            // the slot top.
            _staminaTop = float.MinValue;
            if (_stamina is RectTransform rt)
            {
                float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
                rt.GetWorldCorners(_corners);
                for (int i = 0; i < 4; i++)
                    _staminaTop = Mathf.Max(_staminaTop, cam.WorldToScreenPoint(_corners[i]).y * ky);
            }
        }

        private static UIPrefab_Inventory _uiInventory;
        private static FieldInfo _uiSlotsField;
        private static Material _hlMat;

        /// <summary>
        /// Rebuilds SlotRects and SlotGameIndex in the game's visible order; both stay empty when
        /// any prerequisite is missing.
        /// </summary>
        private static void UpdateSlotRects(Camera cam, int W, int H)
        {
            Wrist.SlotRects.Clear();
            Wrist.SlotGameIndex.Clear();
            var me = MimesisInput.LocalActor;
            if (_uiInventory == null || me == null) return;
            // The slot list is a non-public field read through reflection; the field handle is
            // looked up once and reused.
            if (_uiSlotsField == null)
                _uiSlotsField = typeof(UIPrefab_Inventory).GetField("inventorySlots",
                    BindingFlags.Instance | BindingFlags.NonPublic);
            var slots = _uiSlotsField?.GetValue(_uiInventory) as List<UIPrefab_Inventory.Slot>;
            if (slots == null) return;
            List<int> order;
            // Any exception from the actor leaves the lists empty for this frame.
            try { order = me.GetVisibleInventorySlotIndices(); } catch { return; }
            if (order == null) return;
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            bool colored = false;
            foreach (int idx in order)
            {
                if (idx < 0 || idx >= slots.Count || slots[idx] == null || slots[idx].root == null) continue;
                RectTransform slotRt = slots[idx].root.transform as RectTransform;
                if (slotRt == null || !slotRt.gameObject.activeInHierarchy) continue;
                // The highlight tint is taken from the first slot that has a frame graphic: its
                // colour at 55% with alpha 0.45.
                if (!colored && slots[idx].frame != null)
                {
                    UnityEngine.UI.Graphic fg = slots[idx].frame.GetComponent<UnityEngine.UI.Graphic>()
                        ?? slots[idx].frame.GetComponentInChildren<UnityEngine.UI.Graphic>(true);
                    if (fg != null)
                    {
                        Color fc = fg.color;
                        Wrist.HighlightColor = new Color(fc.r * 0.55f, fc.g * 0.55f, fc.b * 0.55f, 0.45f);
                        colored = true;
                    }
                }
                slotRt.GetWorldCorners(_corners);
                float xmin = float.MaxValue, ymin = float.MaxValue, xmax = float.MinValue, ymax = float.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = cam.WorldToScreenPoint(_corners[i]);
                    xmin = Mathf.Min(xmin, p.x);
                    ymin = Mathf.Min(ymin, p.y);
                    xmax = Mathf.Max(xmax, p.x);
                    ymax = Mathf.Max(ymax, p.y);
                }
                // Slots under 4 camera pixels in either dimension are skipped and get no entry in
                // either list.
                if (xmax - xmin < 4f || ymax - ymin < 4f) continue;
                Wrist.SlotRects.Add(Rect.MinMaxRect(xmin * kx, ymin * ky, xmax * kx, ymax * ky));
                Wrist.SlotGameIndex.Add(idx);
            }
        }

        /// <summary>
        /// Maps a point in the wrist piece, u and v from 0 to 1 from the bottom-left, to an index
        /// into SlotRects, or -1.
        /// </summary>
        public static int SlotAtUv(float u, float v)
        {
            if (MimesisSettingsUI.WristHud.Active) return MimesisSettingsUI.WristHud.SlotAtUv(u, v);
            RectInt sr = Wrist.ScreenRect;
            // For a ScreenRect of 100,50 size 400 by 200, u 0.5 and v 0.25 give 300,100 in output
            // pixels.
            float px = sr.x + u * sr.width;
            float py = sr.y + v * sr.height;
            for (int i = 0; i < Wrist.SlotRects.Count; i++)
                if (Wrist.SlotRects[i].Contains(new Vector2(px, py))) return i;
            return -1;
        }

        /// <summary>
        /// Paints a translucent quad over the hovered slot inside the wrist piece's texture.
        /// </summary>
        private static void DrawSlotHighlight(RectInt r)
        {
            int hv = Wrist.HoverSlot;
            if (hv < 0 || hv >= Wrist.SlotRects.Count || Wrist.Tex == null) return;
            if (_hlMat == null)
            {
                Shader sh = Shader.Find("Hidden/Internal-Colored");
                if (sh == null) return;
                _hlMat = new Material(sh);
                // Alpha blending over the copied pixels, depth ignored.
                _hlMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _hlMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                _hlMat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
                _hlMat.SetInt("_ZWrite", 0);
                _hlMat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            }
            Rect sr = Wrist.SlotRects[hv];
            // Slot coordinates are shifted into the piece and flipped vertically to match the
            // copied rows.
            float x0 = sr.xMin - r.x, x1 = sr.xMax - r.x;
            float y0 = (r.y + r.height) - sr.yMax, y1 = (r.y + r.height) - sr.yMin;
            // The active render texture is saved and restored so other rendering is not
            // redirected.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = Wrist.Tex;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, Wrist.Tex.width, 0, Wrist.Tex.height);
            _hlMat.SetPass(0);
            GL.Begin(GL.QUADS);
            GL.Color(Wrist.HighlightColor);
            GL.Vertex3(x0, y0, 0);
            GL.Vertex3(x0, y1, 0);
            GL.Vertex3(x1, y1, 0);
            GL.Vertex3(x1, y0, 0);
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = prev;
        }

        /// <summary>
        /// Bounds of the segment's visible graphics in output pixels with a 12-pixel margin; false
        /// when nothing usable is visible.
        /// </summary>
        private static bool TryGetScreenRect(Segment s, Camera cam, int W, int H, out RectInt rect)
        {
            rect = default;
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            Rect u = default;
            bool any = false;
            foreach (Graphic g in s.Graphics)
            {
                if (g == null || !g.isActiveAndEnabled) continue;
                // Graphics with their own or inherited alpha under 0.01 are treated as invisible.
                if (g.color.a < 0.01f || g.canvasRenderer.GetInheritedAlpha() < 0.01f) continue;
                if (FxGraphics.Contains(g)) continue;
                if (!GraphicRect(g, cam, kx, ky, out Rect r)) continue;
                u = any ? Rect.MinMaxRect(
                    Mathf.Min(u.xMin, r.xMin), Mathf.Min(u.yMin, r.yMin),
                    Mathf.Max(u.xMax, r.xMax), Mathf.Max(u.yMax, r.yMax)) : r;
                any = true;
            }
            if (!any) return false;
            int margin = 12;
            int x = Mathf.Clamp(Mathf.FloorToInt(u.xMin) - margin, 0, W - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(u.yMin) - margin, 0, H - 1);
            int x2 = Mathf.Clamp(Mathf.CeilToInt(u.xMax) + margin, 1, W);
            int y2 = Mathf.Clamp(Mathf.CeilToInt(u.yMax) + margin, 1, H);
            // Rects under 8 pixels in either dimension are rejected.
            if (x2 - x < 8 || y2 - y < 8) return false;
            // A rect covering over 95% of the output in both dimensions is rejected as a
            // full-screen layer.
            if (x2 - x > W * 0.95f && y2 - y > H * 0.95f) return false;
            rect = new RectInt(x, y, x2 - x, y2 - y);
            return true;
        }

        static readonly HashSet<string> _segLogged = new HashSet<string>();

        /// <summary>
        /// Logs the graphics near a cut, once per piece and size bucket.
        /// </summary>
        static void LogPiece(Segment s, RectInt r, Camera cam, int W, int H)
        {
            // Sizes are bucketed by 16 pixels, so a 130 by 40 cut and a 140 by 45 cut share the
            // key "8x2".
            string key = s.Name + ((r.width) / 16) + "x" + (r.height / 16);
            // Logging stops once more than 40 keys are stored.
            if (_segLogged.Count > 40 || !_segLogged.Add(key)) return;
            float kx = (float)W / Mathf.Max(1, cam.pixelWidth);
            float ky = (float)H / Mathf.Max(1, cam.pixelHeight);
            // Looks 30 pixels around the cut so graphics just outside it appear, marked OUT.
            Rect cropR = new Rect(r.x - 30, r.y - 30, r.width + 60, r.height + 60);
            var sb = new System.Text.StringBuilder(string.Format(
                "[MimesisVR] HUD piece '{0}' cut {1},{2} {3}x{4}; elements touching it:\n", s.Name,
                r.x, r.y, r.width, r.height));
            int cnt = 0;
            foreach (Graphic g in _allGraphics)
            {
                if (g == null || !g.isActiveAndEnabled) continue;
                if (!GraphicRect(g, cam, kx, ky, out Rect gr)) continue;
                if (!gr.Overlaps(cropR)) continue;
                float a = g.color.a * g.canvasRenderer.GetInheritedAlpha();
                bool inside = gr.xMin >= r.x && gr.yMin >= r.y
                    && gr.xMax <= r.x + r.width && gr.yMax <= r.y + r.height;
                sb.AppendFormat("  {0} {1}/{2} [{3}] {4:0},{5:0}-{6:0},{7:0} a={8:F2}{9}\n",
                    inside ? "in " : "OUT", g.transform.parent?.name, g.name,
                    g.GetType().Name, gr.xMin, gr.yMin, gr.xMax, gr.yMax, a,
                    FxGraphics.Contains(g) ? " fx" : "");
                // At most 61 graphics are listed per entry.
                if (++cnt > 60) break;
            }
            Core.VRModCore.Log(sb.ToString());
        }

        private static Material _clearMat;

        /// <summary>
        /// Makes sure s.Tex can hold w by h, reusing it when it fits and is not over twice the
        /// rounded target.
        /// </summary>
        private static void EnsureTex(Segment s, int w, int h, RenderTexture like)
        {
            // Rounds up to a multiple of 64 with a minimum of 64; w 130 gives 192.
            int targetW = Mathf.Max(64, Mathf.CeilToInt(w / 64f) * 64);
            int targetH = Mathf.Max(64, Mathf.CeilToInt(h / 64f) * 64);
            if (s.Tex != null && s.Tex.width >= w && s.Tex.height >= h
                && s.Tex.width <= targetW * 2 && s.Tex.height <= targetH * 2)
            {
                return;
            }
            if (s.Tex != null)
            {
                // The old texture is released and destroyed before being replaced.
                s.Tex.Release();
                UnityEngine.Object.Destroy(s.Tex);
            }
            s.Tex = new RenderTexture(targetW, targetH, 0, like.graphicsFormat);
            s.Tex.Create();
            Core.VRModCore.Log($"[MimesisVR] HUD segment '{s.Name}' texture {targetW}x{targetH}");
        }

        /// <summary>
        /// Overwrites a rectangle of rt with transparent black; skipped when the shader is
        /// unavailable.
        /// </summary>
        private static void ClearRect(RenderTexture rt, int x, int y, int w, int h)
        {
            if (_clearMat == null)
            {
                Shader sh = Shader.Find("Hidden/Internal-Colored");
                if (sh == null) return;
                _clearMat = new Material(sh);
                // One and Zero blending replaces the pixels instead of blending, which a
                // zero-alpha colour needs to erase anything.
                _clearMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                _clearMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                _clearMat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
                _clearMat.SetInt("_ZWrite", 0);
                _clearMat.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            }
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, rt.width, 0, rt.height);
            _clearMat.SetPass(0);
            GL.Begin(GL.QUADS);
            GL.Color(new Color(0f, 0f, 0f, 0f));
            GL.Vertex3(x, y, 0);
            GL.Vertex3(x, y + h, 0);
            GL.Vertex3(x + w, y + h, 0);
            GL.Vertex3(x + w, y, 0);
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = prev;
        }

        /// <summary>
        /// Gives each active segment its rig-local pose and size in meters, turning it off when its
        /// anchor is unavailable; metersPerPixelAt1m sizes the pointer.
        /// </summary>
        public static void Place(Transform rig, float metersPerPixelAt1m)
        {
            var input = MimesisInput.Controllers;
            foreach (var s in _segments) s.DrawTex = null;
            if (Wrist.Active)
            {
                if (input != null && input.Ready && input.LeftPoseValid)
                {
                    float mpp = WristMpp;
                    float wm = Wrist.W * mpp;
                    float hm = Wrist.H * mpp;
                    // The wrist pose needs the panel height in meters so the panel's bottom edge
                    // lands above the gear point.
                    LeftPanelPose(input, hm, out Wrist.LocalPos, out Wrist.LocalRot, out _);
                    Wrist.Size = new Vector2(wm, hm);
                }
                else Wrist.Active = false;
            }
            // Runs after the wrist pose is set, because Status is placed in the wrist's frame.
            PlaceStatus();
            MimesisSettingsUI.WristHud.Place(input, rig);
            // These two pieces are cut out of the flat UI but never placed.
            if (TipsRB.Active) TipsRB.Active = false;
            if (TipsTram.Active) TipsTram.Active = false;
            if (Tips.Active)
            {
                // Tips needs a valid right pose and is hidden when TipsPlace is 2.
                if (TipsPlace == 2 || input == null || !input.RightPoseValid) { Tips.Active = false; }
                else
                {
                    // Tips uses the wrist scale times TipsScale, floored at 0.1.
                    float mpp = WristMpp * Mathf.Max(0.1f, TipsScale);
                    Tips.Size = new Vector2(Tips.W * mpp, Tips.H * mpp);
                    Vector3 fwd = input.RightPos - MimesisInput.HeadLocalPos;
                    fwd.y = 0f;
                    fwd = fwd.sqrMagnitude > 1e-6f ? fwd.normalized : Vector3.forward;
                    Vector3 rightDir = Vector3.Cross(Vector3.up, fwd);
                    // Tips floats 9 cm plus user offsets above the right controller, its bottom
                    // edge at that height, turned to face away from the head like the wrist panel.
                    Vector3 pos = input.RightPos
                        + Vector3.up * (0.09f + TipsY + Tips.Size.y * 0.5f)
                        + rightDir * TipsX + fwd * TipsZ;
                    Vector3 toHead = pos - MimesisInput.HeadLocalPos;
                    Quaternion rot = toHead.sqrMagnitude > 1e-6f
                        ? Quaternion.LookRotation(toHead.normalized, Vector3.up)
                        : Quaternion.identity;
                    if (TipsTilt != 0f) rot *= Quaternion.Euler(TipsTilt, 0f, 0f);
                    Tips.LocalPos = pos;
                    Tips.LocalRot = rot;
                }
            }
            if (Pointer.Active)
            {
                if (MimesisInput.AimValid && rig != null)
                {
                    Vector3 head = MimesisInput.HeadLocalPos;
                    Vector3 end = rig.InverseTransformPoint(MimesisVrExtras.PointerEndWorld);
                    Vector3 d = end - head;
                    // The crosshair sits 3 cm in front of the pointer end but never closer than
                    // 0.27 m to the head.
                    float dist = Mathf.Max(0.30f, d.magnitude);
                    Vector3 pos = head + d.normalized * (dist - 0.03f);
                    Pointer.LocalPos = pos;
                    Pointer.LocalRot = Quaternion.LookRotation(d.normalized, Vector3.up);
                    // Scaling by distance keeps the crosshair's angular size constant; at 2 m with
                    // 0.001 m per pixel at 1 m, a 32-pixel piece is 0.064 m.
                    float mpp = metersPerPixelAt1m * dist * PointerScale;
                    Pointer.Size = new Vector2(Pointer.W * mpp, Pointer.H * mpp);
                }
                else Pointer.Active = false;
            }
        }

        /// <summary>
        /// Meters per output pixel for the wrist; 0.26 m over 595.2 pixels at 1920 wide gives about
        /// 0.00044.
        /// </summary>
        static float WristMpp => WristWidth / Mathf.Max(64f, 0.31f * _outW);

        /// <summary>
        /// Places Status just above or below the wrist slots in the wrist panel's own frame.
        /// </summary>
        static void PlaceStatus()
        {
            if (!Status.Active) return;
            // Without a placed wrist there is no frame to attach to, so Status is hidden.
            if (!Wrist.Active || Wrist.W <= 0) { Status.Active = false; return; }
            float mpp = WristMpp;
            float scale = Mathf.Max(0.1f, StatusScale);
            float w = Status.W * mpp * scale, hh = Status.H * mpp * scale;
            Status.Size = new Vector2(w, hh);
            RectInt wr = Wrist.ScreenRect;
            float wristMid = wr.y + wr.height * 0.5f;
            // The top edge is the higher of slots and stamina; without slot rects the wrist rect
            // edges are used.
            float wristTop = _slotsValid ? Mathf.Max(_slotsTop, _staminaTop) : wr.y + wr.height;
            float wristBottom = _slotsValid ? _slotsBottom : wr.y;
            // Offsets are in output pixels from the wrist center, converted with the unscaled
            // wrist mpp, plus an 8 mm gap and half the Status height; with mid 200 and top 260
            // that is 60 pixels.
            float localY = StatusPlace == 1
                ? (wristBottom - wristMid) * mpp - 0.008f - hh * 0.5f
                : (wristTop - wristMid) * mpp + 0.008f + hh * 0.5f;
            // The small negative z keeps Status from sharing a plane with the wrist panel.
            Vector3 gearLocal = new Vector3(StatusX, localY + StatusY, -0.002f);
            Status.LocalPos = Wrist.LocalPos + Wrist.LocalRot * gearLocal;
            Status.LocalRot = Wrist.LocalRot;
        }

        public static IEnumerable<Segment> All => _segments;

        static bool _dumped;
        /// <summary>
        /// Logs each HUD panel's direct children with their active state; errors while building the
        /// text are swallowed.
        /// </summary>
        static void DumpRects()
        {
            try
            {
                var sb = new System.Text.StringBuilder("[MimesisVR] HUD panels (children with active graphics):\n");
                foreach (Transform p in _hudPanels)
                {
                    if (p == null) continue;
                    sb.Append("  ").Append(p.name).Append(p.gameObject.activeInHierarchy ? "" : " (inactive)").Append(": ");
                    int c = 0;
                    foreach (Transform ch in p)
                    {
                        sb.Append(ch.name).Append(ch.gameObject.activeInHierarchy ? "" : "(off)").Append(", ");
                        // At most 41 children are listed per panel before the list is cut off.
                        if (++c > 40) { sb.Append("..."); break; }
                    }
                    sb.Append('\n');
                }
                Core.VRModCore.Log(sb.ToString());
            }
            catch { }
        }
    }
}
