using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// The mod's own settings panel in the headset. A gear on the wrist opens it (pressed with the
    /// other hand), the right hand's aim ray and trigger work it, the right stick steps options and
    /// scrolls, B closes it. The panel and the gear are quad layers: the VR core submits
    /// PanelActive/RawTex/PanelPos/PanelRot/PanelSize and GearActive/GearTex/GearPos/GearRot/GearSize
    /// (rig-local, premultiplied alpha).
    /// </summary>
    public static partial class MimesisSettingsUI
    {
        // Panel image: 1024 x 768 px on 0.8 x 0.6 m, so a 22 px text line is about 17 mm.
        private const int TexW = 1024, TexH = 768, GearPx = 128;
        private const int VisibleRows = 11;

        public static bool Open { get; private set; }
        /// <summary>The game underneath gets only the voice bind while the settings are open.</summary>
        public static bool BlockGame => Open;
        public static RenderTexture RawTex { get; private set; }
        /// <summary>Distance along the right aim ray to the panel, in rig units; 0 = no hit.</summary>
        public static float UiRayHit { get; private set; }
        /// <summary>Set by the "Show the layout" action: the panel shows both controllers instead of the list.</summary>
        public static bool ShowLayout;

        public static bool PanelActive => Open;
        public static Vector3 PanelPos;
        public static Quaternion PanelRot = Quaternion.identity;
        public static readonly Vector2 PanelSize = new Vector2(0.8f, 0.6f);
        public static bool GearActive;
        public static RenderTexture GearTex;
        public static Vector3 GearPos;
        public static Quaternion GearRot = Quaternion.identity;
        public static Vector2 GearSize;

        private enum Kind { Title, Tab, Row, Action, Desc, Text, Back, Hint }

        /// <summary>One laid-out piece of the panel: drawn by the painter and hit by the ray or the mouse.</summary>
        private struct Item
        {
            public Kind Kind;
            public Rect R;
            public string Text, Value;
            public int Index;
            public bool Selected;
        }

        private static readonly List<Item> _items = new List<Item>();
        private static readonly List<MimesisSettings.TabDef> _tabs = new List<MimesisSettings.TabDef>();
        private static readonly List<MimesisSettings.Def> _rows = new List<MimesisSettings.Def>();
        // _hover is the pointed item as kind * 1000 + index, so it survives rebuilds.
        private static int _tab, _sel, _scroll, _hover = -1;
        private static bool _dirty = true, _paint, _gearPaint = true;
        private static float _nextBuild, _nextErr, _gearFade, _gearDrawn = -1f;
        private static string _logged = "";
        private static bool _gearNear, _gearLeft, _gearArmed = true, _bWas, _trigWas;
        private static float _nextX, _nextY;
        private static Material _fill;

        /// <summary>Rebuilds the panel, e.g. after a language change or when Debug tools show or hide rows.</summary>
        public static void Invalidate() { _dirty = true; }

        public static void Update(Transform rig)
        {
            try
            {
                var c = MimesisInput.Controllers;
                bool ready = rig != null && MimesisInput.VrActive && c != null && c.Ready;
                UpdateGear(c, ready);
                MimesisFps.Update(GearActive, GearPos, GearRot, GearSize.x);
                UiRayHit = 0f;
                // Edges are tracked while closed too, so a B held when the panel opens does not close it.
                bool bDown = false, trigDown = false;
                if (ready)
                {
                    bool b = c.Buttons[(int)XrControllerInput.B.B];
                    bDown = b && !_bWas;
                    _bWas = b;
                    // The same hysteresis as the game binds: down above 0.6, up below 0.35.
                    float tv = c.Axes[(int)XrControllerInput.F.RTrigger];
                    bool trig = _trigWas ? tv > 0.35f : tv > 0.6f;
                    trigDown = trig && !_trigWas;
                    _trigWas = trig;
                }
                if (!Open) return;
                if (ready) Handle(c, bDown, trigDown);
                // Live texts (conflicts, item in hand, frame warning) are refreshed twice a second.
                if (_dirty || Time.unscaledTime >= _nextBuild) Build();
            }
            catch (Exception e)
            {
                if (Time.unscaledTime >= _nextErr)
                {
                    _nextErr = Time.unscaledTime + 10f;
                    VRModCore.LogError("[MimesisVR] Settings panel failed:", e);
                }
            }
        }

        // ---------------------------------------------------------------- gear

        private static bool GearPose(XrControllerInput c, out Vector3 pos, out Quaternion rot, out float size, out bool byLook)
        {
            _gearLeft = MimesisWatches.GearLeft;
            if (MimesisWatches.GearPlace != 0 && MimesisWatches.GearPose(out pos, out rot, out size, out byLook)) return true;
            _gearLeft = true;
            // "Left, next to the panel": the gear point LeftPanelPose keeps beside the wrist
            // inventory, turned to the head. A place with nothing to sit on falls back to it, so the
            // settings can always be opened.
            pos = default(Vector3); rot = Quaternion.identity; size = MimesisWatches.GearWatchSize; byLook = false;
            if (!c.LeftPoseValid) return false;
            MimesisHudSegments.LeftPanelPose(c, MimesisHudSegments.Wrist.Size.y, out _, out _, out pos);
            Vector3 away = pos - MimesisInput.HeadLocalPos;
            if (away.sqrMagnitude > 1e-6f) rot = Quaternion.LookRotation(away.normalized, Vector3.up);
            return true;
        }

        private static void UpdateGear(XrControllerInput c, bool ready)
        {
            bool has = false, byLook = false; float size = 0f;
            if (ready && GearPose(c, out var pos, out var rot, out size, out byLook))
            {
                has = true; GearPos = pos; GearRot = rot; GearSize = new Vector2(size, size);
            }
            // Gears that show only when looked at fade in and out like the watch screen (6 per second).
            _gearFade = !has ? 0f : Mathf.MoveTowards(_gearFade, byLook ? MimesisWatches.Facing(GearPos, GearRot) : 1f, Time.unscaledDeltaTime * 6f);
            GearActive = _gearFade > 0.02f;
            if (!GearActive) { _gearNear = false; _gearArmed = true; return; }

            // Pressed with the other hand: a left gear with the right hand's tip, a right one with the left's.
            bool right = _gearLeft;
            bool valid = right ? c.RightPoseValid : c.LeftPoseValid;
            Vector3 tip = right ? c.RightAimPos : c.LeftAimPos;
            float d = Vector3.Distance(tip, GearPos);
            float reach = size * 0.5f + 0.03f;
            bool near = valid && d < reach;
            // One press per touch: the hand must leave (2 cm past the reach) before the next one.
            if (near && _gearArmed && _gearFade > 0.5f)
            {
                _gearArmed = false;
                try { c.Vibrate(right, 0.04f, 0.5f); } catch { }
                if (Open) Close(); else OpenPanel();
            }
            else if (!valid || d > reach + 0.02f) _gearArmed = true;
            if (near != _gearNear) { _gearNear = near; _gearPaint = true; }
            if (_gearPaint || Mathf.Abs(_gearFade - _gearDrawn) > 0.01f) DrawGear();
        }

        private static void DrawGear()
        {
            if (GearTex == null) GearTex = NewTarget(GearPx, GearPx);
            if (!EnsureFill()) return;
            _gearPaint = false; _gearDrawn = _gearFade;
            // Premultiplied: gold while open, brighter while the pressing hand is on it.
            Color col = Open ? new Color(0.95f, 0.78f, 0.35f, 1f) : _gearNear ? new Color(1f, 1f, 0.9f, 1f) : new Color(0.78f, 0.76f, 0.7f, 1f);
            var prev = BeginDraw(GearTex, new Color(0f, 0f, 0f, 0f));
            GL.Begin(GL.TRIANGLES);
            // Eight teeth: 16 fans of three wedges, at the tooth radius and at the rim radius in turn.
            const float c = GearPx * 0.5f;
            for (int i = 0; i < 16; i++)
                MimesisWatches.Fan(c, c, i % 2 == 0 ? c * 0.94f : c * 0.72f, i * Mathf.PI / 8f, (i + 1) * Mathf.PI / 8f, col, 3);
            MimesisWatches.Fan(c, c, c * 0.3f, 0f, Mathf.PI * 2f, new Color(0.08f, 0.08f, 0.09f, 1f), 24);
            GL.End();
            EndDraw(prev);
            if (_gearFade < 0.999f) MimesisWatches.Fade(GearTex, _gearFade);
        }

        /// <summary>Premultiplied drawing for both panels: blends One / OneMinusSrcAlpha like the watch screen.</summary>
        private static bool EnsureFill()
        {
            if (_fill != null) return true;
            var sh = Shader.Find("Hidden/Internal-Colored");
            if (sh == null) return false;
            _fill = new Material(sh);
            _fill.SetInt("_SrcBlend", (int)BlendMode.One);
            _fill.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            _fill.SetInt("_ZTest", (int)CompareFunction.Always);
            _fill.SetInt("_ZWrite", 0);
            _fill.SetInt("_Cull", (int)CullMode.Off);
            return true;
        }

        private static RenderTexture NewTarget(int w, int h)
        {
            var rt = new RenderTexture(w, h, 0, GraphicsFormat.B8G8R8A8_SRGB) { filterMode = FilterMode.Bilinear };
            rt.Create();
            return rt;
        }

        /// <summary>Cleared, in pixels from the top-left corner, with the fill material set; EndDraw gives back the previous target.</summary>
        private static RenderTexture BeginDraw(RenderTexture rt, Color clear)
        {
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            GL.Clear(true, true, clear);
            GL.PushMatrix();
            GL.LoadPixelMatrix(0f, rt.width, rt.height, 0f);
            _fill.SetPass(0);
            return prev;
        }

        private static void EndDraw(RenderTexture prev)
        {
            GL.PopMatrix();
            RenderTexture.active = prev;
        }

        /// <summary>
        /// Where a ray meets a quad facing along +z: t along the ray, and the point in fractions of
        /// the quad's size from its middle (within ±0.5 on it). False when it runs along the quad or
        /// meets it behind the origin.
        /// </summary>
        private static bool RayOnQuad(Vector3 o, Vector3 d, Vector3 pos, Quaternion rot, Vector2 size, out float t, out Vector2 at)
        {
            at = default(Vector2);
            Vector3 n = rot * Vector3.forward;
            float den = Vector3.Dot(n, d);
            t = Mathf.Abs(den) > 1e-4f ? Vector3.Dot(pos - o, n) / den : 0f;
            if (t <= 0f) return false;
            Vector3 local = Quaternion.Inverse(rot) * (o + d * t - pos);
            at = new Vector2(local.x / size.x, local.y / size.y);
            return true;
        }

        // ---------------------------------------------------------------- open / close

        private static void OpenPanel()
        {
            if (RawTex == null) RawTex = NewTarget(TexW, TexH);
            // The text is drawn in OnGUI, the only place GUI works, by a painter on the mod's own object.
            if (VRModBehaviour.Instance != null && VRModBehaviour.Instance.GetComponent<MimesisSettingsPainter>() == null)
                VRModBehaviour.Instance.gameObject.AddComponent<MimesisSettingsPainter>();
            // Upright, 60 cm ahead along the horizontal gaze and 12 cm below the eyes; it stays
            // there while open.
            Vector3 look = MimesisInput.HeadLocalRot * Vector3.forward;
            look.y = 0f;
            look = look.sqrMagnitude > 1e-4f ? look.normalized : Vector3.forward;
            PanelPos = MimesisInput.HeadLocalPos + look * 0.6f + new Vector3(0f, -0.12f, 0f);
            PanelRot = Quaternion.LookRotation(look, Vector3.up);
            Open = true;
            _hover = -1; _logged = ""; _gearPaint = true;
            Invalidate();
            VRModCore.Log("[MimesisVR] Settings opened");
        }

        private static void Close()
        {
            Open = false; ShowLayout = false; UiRayHit = 0f; _gearPaint = true;
            // Written at once rather than within the next second.
            MimesisSettings.SyncNow();
            VRModCore.Log("[MimesisVR] Settings closed");
        }

        // ---------------------------------------------------------------- input

        private static void Handle(XrControllerInput c, bool bDown, bool trigDown)
        {
            if (bDown) { Close(); return; }
            int hit = -1;
            if (c.RightPoseValid)
            {
                Vector3 o = c.RightAimPos;
                Vector3 d = (c.RightAimRot * Vector3.forward).normalized;
                bool on = RayOnQuad(o, d, PanelPos, PanelRot, PanelSize, out float t, out Vector2 at) && Mathf.Abs(at.x) <= 0.5f && Mathf.Abs(at.y) <= 0.5f;
                if (on)
                {
                    UiRayHit = t;
                    // Panel pixels, top-left origin.
                    hit = HitItem(new Vector2((at.x + 0.5f) * TexW, (0.5f - at.y) * TexH));
                }
                // Off the panel the beam is drawn 1 m long, so the hand still sees where it points.
                MimesisVrExtras.ShowLaser(o, d, on ? t : 1f);
            }
            // Pointing at a new row selects it, so its description shows and the stick works on it.
            int key = hit < 0 ? -1 : (int)_items[hit].Kind * 1000 + _items[hit].Index;
            if (key != _hover)
            {
                _hover = key;
                if (hit >= 0 && (_items[hit].Kind == Kind.Row || _items[hit].Kind == Kind.Action) && _sel != _items[hit].Index)
                { _sel = _items[hit].Index; _dirty = true; }
            }
            if (trigDown && hit >= 0) Press(_items[hit]);

            // The stick acts along its larger axis: one step per push, repeating after 0.4 s.
            Vector2 s = MimesisInput.TurnStick;
            bool horiz = Mathf.Abs(s.x) >= Mathf.Abs(s.y);
            int sx = Step(horiz ? s.x : 0f, ref _nextX);
            int sy = Step(horiz ? 0f : s.y, ref _nextY);
            if (!ShowLayout && sx != 0 && _sel < _rows.Count && _rows[_sel].Kind == MimesisSettings.Kind.Choice)
            {
                var d = _rows[_sel];
                MimesisSettings.Change(d, MimesisSettings.Current(d) + sx);
                _dirty = true;
            }
            if (sy != 0) Scroll(-sy);
        }

        private static int Step(float v, ref float next)
        {
            if (Mathf.Abs(v) < 0.35f) { next = 0f; return 0; }
            if (Mathf.Abs(v) < 0.7f) return 0;
            float now = Time.unscaledTime;
            if (next > 0f && now < next) return 0;
            next = now + (next > 0f ? 0.08f : 0.4f);
            return v > 0f ? 1 : -1;
        }

        private static void Scroll(int dir)
        {
            if (ShowLayout || _rows.Count == 0) return;
            _sel = Mathf.Clamp(_sel + dir, 0, _rows.Count - 1);
            _dirty = true;
        }

        /// <summary>Trigger or mouse click on a laid-out item.</summary>
        private static void Press(Item it)
        {
            _dirty = true;
            switch (it.Kind)
            {
                case Kind.Tab:
                    if (_tab != it.Index) { _tab = it.Index; _sel = 0; _scroll = 0; }
                    break;
                case Kind.Back:
                    ShowLayout = false;
                    break;
                case Kind.Row:
                    _sel = it.Index;
                    MimesisSettings.Change(_rows[it.Index], MimesisSettings.Current(_rows[it.Index]) + 1);
                    break;
                case Kind.Action:
                    _sel = it.Index;
                    var d = _rows[it.Index];
                    VRModCore.Log("[MimesisVR] Setting " + d.Id + " run");
                    try { d.Run?.Invoke(); }
                    catch (Exception e) { VRModCore.LogError("[MimesisVR] Setting " + d.Id + " failed:", e); }
                    break;
            }
        }

        private static int HitItem(Vector2 px)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                var k = _items[i].Kind;
                if ((k == Kind.Tab || k == Kind.Row || k == Kind.Action || k == Kind.Back) && _items[i].R.Contains(px)) return i;
            }
            return -1;
        }

        // ---------------------------------------------------------------- layout

        private static void Add(Kind k, float x, float y, float w, float h, string text, string value = null, int index = -1, bool selected = false)
        {
            _items.Add(new Item { Kind = k, R = new Rect(x, y, w, h), Text = text, Value = value, Index = index, Selected = selected });
        }

        private static void Build()
        {
            _dirty = false;
            _nextBuild = Time.unscaledTime + 0.5f;
            _items.Clear();
            string title = MimesisLoc.Tr("Settings", "Настройки");
            if (MimesisSettings.GameVersionDiffers)
                title += "   " + MimesisLoc.TrF("(game {0}, tested with {1})", "(игра {0}, проверено на {1})", Application.version, MimesisSettings.TestedGameVersion);
            Add(Kind.Title, 16, 8, TexW - 32, 48, title);
            string summary = ShowLayout ? BuildLayout() : BuildList();
            Add(Kind.Hint, 16, 712, TexW - 32, 24, MimesisLoc.Tr("Trigger - select     Stick left/right - change, up/down - scroll     B - close",
                "Курок - выбрать     Стик влево/вправо - изменить, вверх/вниз - листать     B - закрыть"));
            if (MimesisVrExtras.Mirror && MimesisStream.Mode != 2)
                Add(Kind.Hint, 16, 738, TexW - 32, 24, MimesisLoc.Tr("Click - select or change     Wheel - scroll     Right click - close",
                    "Клик - выбрать или изменить     Колесо - листать     Правый клик - закрыть"));
            _paint = true;
            // The drawn content goes to the log whenever it changes, so a run shows what the panel shows.
            if (summary != _logged) { _logged = summary; VRModCore.Log("[MimesisVR] Settings panel: " + summary); }
        }

        private static string BuildList()
        {
            _tabs.Clear();
            foreach (var t in MimesisSettings.Tabs) if (MimesisSettings.Visible(t)) _tabs.Add(t);
            _rows.Clear();
            if (_tabs.Count == 0) return "";
            _tab = Mathf.Clamp(_tab, 0, _tabs.Count - 1);
            for (int i = 0; i < _tabs.Count; i++)
                Add(Kind.Tab, 8, 64 + i * 48, 240, 44, MimesisLoc.Tr(_tabs[i].Label), null, i, i == _tab);
            var tab = _tabs[_tab];
            foreach (var d in MimesisSettings.All) if (d.Tab == tab.Id && MimesisSettings.Visible(d)) _rows.Add(d);
            // Rows may have appeared or gone (Debug tools): the selection stays in range and in view.
            _sel = Mathf.Clamp(_sel, 0, Math.Max(0, _rows.Count - 1));
            if (_sel < _scroll) _scroll = _sel;
            if (_sel >= _scroll + VisibleRows) _scroll = _sel - VisibleRows + 1;
            _scroll = Mathf.Clamp(_scroll, 0, Math.Max(0, _rows.Count - VisibleRows));
            var sb = new StringBuilder(MimesisLoc.Tr(tab.Label)).Append(':');
            for (int k = _scroll; k < Math.Min(_rows.Count, _scroll + VisibleRows); k++)
            {
                var d = _rows[k];
                string label = MimesisLoc.Tr(d.Label);
                string value = d.Kind == MimesisSettings.Kind.Choice ? Option(d, MimesisSettings.Current(d)) : null;
                Add(d.Kind == MimesisSettings.Kind.Action ? Kind.Action : Kind.Row, 256, 64 + (k - _scroll) * 44, TexW - 264, 40, label, value, k, k == _sel);
                sb.Append(k > _scroll ? "; " : " ").Append(label);
                if (value != null) sb.Append(" = ").Append(value);
            }
            if (_rows.Count > 0)
            {
                var s = _rows[_sel];
                // Rows whose effect depends on the moment add a live line to their description.
                string desc = MimesisLoc.Tr(s.Desc);
                if (s.Id.StartsWith("ItemGrip")) desc += MimesisItemGrips.Label(MimesisSettings.Lang);
                if (s.Id == "FrameLimit") desc += MimesisImage.FrameWarning;
                string shared = s.Tab == "binds" ? Shared() : "";
                if (shared.Length > 0) desc += "\n" + shared;
                Add(Kind.Desc, 256, 560, TexW - 264, 144, desc);
            }
            return sb.ToString();
        }

        /// <summary>Both controllers with what each button does now.</summary>
        private static string BuildLayout()
        {
            string summary = Controller(true, 16) + " | " + Controller(false, 520);
            string shared = Shared();
            if (shared.Length > 0)
            {
                Add(Kind.Desc, 16, 472, TexW - 32, 160, shared);
                summary += " | " + shared;
            }
            Add(Kind.Back, 16, 648, 360, 52, MimesisLoc.Tr("< Back to the list", "< Назад к списку"));
            return summary;
        }

        /// <summary>One controller's column at x; its lines joined for the log.</summary>
        private static string Controller(bool left, float x)
        {
            MimesisBinds.Btn upper = left ? MimesisBinds.Btn.Y : MimesisBinds.Btn.B, lower = left ? MimesisBinds.Btn.X : MimesisBinds.Btn.A;
            var lines = new List<string>
            {
                left ? MimesisLoc.Tr("Left controller", "Левый контроллер") : MimesisLoc.Tr("Right controller", "Правый контроллер"),
                MimesisLoc.Tr("Trigger", "Курок") + " - " + Acts(left ? MimesisBinds.Btn.LTrigger : MimesisBinds.Btn.RTrigger),
                MimesisLoc.Tr("Grip", "Захват") + " - " + Acts(left ? MimesisBinds.Btn.LGrip : MimesisBinds.Btn.RGrip),
                BtnName(lower) + " - " + Acts(lower),
                BtnName(upper) + " - " + Acts(upper),
                // The left stick moves and the right one turns, unless they are swapped.
                MimesisLoc.Tr("Stick", "Стик") + " - " + (left == MimesisBinds.SwapSticks
                    ? MimesisLoc.Tr("turn; up/down - slots", "поворот; вверх/вниз - слоты") : MimesisLoc.Tr("move", "ходьба")),
                MimesisLoc.Tr("Stick click", "Нажатие стика") + " - " + Acts(left ? MimesisBinds.Btn.LStick : MimesisBinds.Btn.RStick),
            };
            if (left) lines.Add(MimesisLoc.Tr("Menu", "Меню") + " - " + MimesisLoc.Tr("game menu", "меню игры"));
            for (int i = 0; i < lines.Count; i++) Add(i == 0 ? Kind.Title : Kind.Text, x, 72 + i * 48, 488, 44, lines[i]);
            return string.Join("; ", lines);
        }

        /// <summary>"Shared: " and the buttons that drive more than one action; "" when none do.</summary>
        private static string Shared()
        {
            string shared = MimesisBinds.Conflicts(MimesisSettings.Lang);
            return shared.Length == 0 ? "" : MimesisLoc.Tr("Shared: ", "Общие: ") + shared;
        }

        private static string BtnName(MimesisBinds.Btn b) { return MimesisLoc.Tr(MimesisBinds.BtnEn[(int)b], MimesisBinds.BtnRu[(int)b]); }

        private static string Acts(MimesisBinds.Btn b)
        {
            var on = MimesisBinds.Slots.Where(s => s.Cur == b).Select(s => MimesisLoc.Tr(s.En, s.Ru)).ToArray();
            return on.Length == 0 ? "-" : string.Join(" + ", on);
        }

        /// <summary>
        /// Option text in the panel language. Number lists have only en/ru and stay out of the translation
        /// template, but a word among them ("As in game") is taken from a loaded language's file.
        /// </summary>
        private static string Option(MimesisSettings.Def d, int i)
        {
            if (d.Values == null) return MimesisLoc.Tr(d.Options[0][i], d.Options[1][i]);
            string tr = null;
            if (MimesisLoc.Langs.Count > MimesisLoc.Cur) MimesisLoc.Langs[MimesisLoc.Cur].Map.TryGetValue(d.Options[0][i], out tr);
            return tr ?? d.Options[MimesisSettings.Lang == 1 ? 1 : 0][i];
        }

        // ---------------------------------------------------------------- drawing (from OnGUI)

        private static GUIStyle _title, _text, _small;

        /// <summary>Draws the laid-out items into RawTex: boxes with GL, texts with GUI.</summary>
        internal static void Paint()
        {
            if (!_paint || !Open || !EnsureFill()) return;
            _paint = false;
            if (_title == null)
            {
                _title = new GUIStyle(GUI.skin.label) { fontSize = 28, alignment = TextAnchor.UpperLeft, normal = { textColor = new Color(0.95f, 0.85f, 0.55f) } };
                _text = new GUIStyle(GUI.skin.label) { fontSize = 22, alignment = TextAnchor.UpperLeft, normal = { textColor = new Color(0.92f, 0.92f, 0.9f) } };
                _small = new GUIStyle(GUI.skin.label) { fontSize = 18, alignment = TextAnchor.UpperLeft, wordWrap = true, normal = { textColor = new Color(0.7f, 0.7f, 0.68f) } };
            }
            var prev = BeginDraw(RawTex, new Color(0.06f, 0.06f, 0.07f, 1f));
            // Boxes with the watch screen's shapes: actions are buttons, the selection is gold.
            GL.Begin(GL.TRIANGLES);
            foreach (var it in _items)
            {
                Color c = it.Kind == Kind.Action || it.Kind == Kind.Back ? new Color(0.2f, 0.26f, 0.32f, 1f)
                    : it.Kind == Kind.Tab || it.Kind == Kind.Row ? new Color(0.13f, 0.13f, 0.14f, 1f) : new Color(0f, 0f, 0f, 0f);
                if (c.a > 0f) MimesisWatches.RoundRect(it.R.x, it.R.y, it.R.width, it.R.height, 8f, c);
                if (it.Selected) MimesisWatches.RoundFrame(it.R.x, it.R.y, it.R.width, it.R.height, 8f, 3f, new Color(0.95f, 0.78f, 0.35f, 1f));
            }
            GL.End();
            GL.PopMatrix();
            // GUI draws into the active target too, so it is given back only after the texts.
            foreach (var it in _items)
            {
                var st = it.Kind == Kind.Title ? _title : it.Kind == Kind.Desc || it.Kind == Kind.Hint ? _small : _text;
                if (it.Value == null) { GUI.Label(new Rect(it.R.x + 10f, it.R.y + 6f, it.R.width - 20f, it.R.height - 6f), it.Text, st); continue; }
                // Label on the left, the current option on the right third.
                GUI.Label(new Rect(it.R.x + 10f, it.R.y + 6f, it.R.width * 0.62f, it.R.height - 6f), it.Text, st);
                GUI.Label(new Rect(it.R.x + it.R.width * 0.64f, it.R.y + 6f, it.R.width * 0.36f - 10f, it.R.height - 6f), it.Value, st);
            }
            RenderTexture.active = prev;
        }

        /// <summary>
        /// With the headset view on the monitor the mouse works the panel drawn there (centred, 60 %
        /// of the window width, as MirrorToScreen draws it).
        /// </summary>
        internal static void OnMouse(Event e)
        {
            if (!Open || !MimesisVrExtras.Mirror || MimesisStream.Mode == 2) return;
            if (e.type == EventType.MouseDown && e.button == 1) { Close(); return; }
            if (e.type == EventType.ScrollWheel) { Scroll(e.delta.y > 0f ? 1 : -1); return; }
            if (e.type != EventType.MouseDown || e.button != 0) return;
            float pw = Screen.width * 0.6f, ph = pw * TexH / TexW;
            float u = (e.mousePosition.x - (Screen.width - pw) * 0.5f) / pw, v = (e.mousePosition.y - (Screen.height - ph) * 0.5f) / ph;
            int hit = u >= 0f && u <= 1f && v >= 0f && v <= 1f ? HitItem(new Vector2(u * TexW, v * TexH)) : -1;
            if (hit >= 0) Press(_items[hit]);
        }
    }

    /// <summary>Runs the settings panel's OnGUI work on the mod's own object: painting and the mouse.</summary>
    internal class MimesisSettingsPainter : MonoBehaviour
    {
        private void OnGUI()
        {
            var e = Event.current;
            if (e.type == EventType.Repaint) MimesisSettingsUI.Paint();
            else MimesisSettingsUI.OnMouse(e);
        }
    }
}
