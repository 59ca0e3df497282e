using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mimic.Actors;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    public static partial class MimesisSettingsUI
    {
        /// <summary>
        /// The mod's own inventory panel on the left hand ("Own wrist panel"). It is drawn from the
        /// game's inventory UI, so the pictures and numbers are the ones the game shows, and it is
        /// shown through the Wrist segment's quad in place of the piece cut out of the game screen.
        /// </summary>
        internal static class WristHud
        {
            public static bool On = true;
            public static bool LookToShow = true;
            public static float IdleAlpha = 0.25f;
            public static bool OnForearm;

            /// <summary>One drawn slot. Px is in panel pixels, from the top-left corner.</summary>
            private sealed class Cell
            {
                public int Slot;
                public string Number;
                /// <summary>The picture's name; "" for an empty slot.</summary>
                public string Item;
                public bool Bag;
                public Rect Px;
                public Sprite Pic;
            }

            /// <summary>
            /// What the panel drew last, in drawing order. The log reads it too, since a plain engine
            /// draws nothing. Current and Hover index into Cells, -1 for none.
            /// </summary>
            private static readonly List<Cell> Cells = new List<Cell>();
            private static int Current = -1, Hover = -1;
            /// <summary>The settings gear's own cell (GearPlace 4) or corner (5); empty otherwise.</summary>
            private static Rect GearPx;
            private static int TexW, TexH;
            private static float Alpha;

            // Panel pixels.
            private const float CellPx = 88f, GapPx = 8f, PadPx = 10f;

            private static FieldInfo _slotsField;
            private static UIPrefab_Inventory _ui;
            private static float _nextFind, _nextErr;
            private static int _shown = -10;
            private static Vector3 _pos;
            private static Quaternion _rot = Quaternion.identity;
            private static Vector2 _size;
            private static float _scale = 1f;
            private static bool _onWatch;
            private static RenderTexture _draw, _out;
            private static Material _pic;
            private static bool _linear;
            private static int _mode = -1, _logged, _hoverLogged = -1, _lookLogged = -1;

            /// <summary>The own panel was shown this frame or the last, instead of the cut-out piece.</summary>
            public static bool Active => On && _shown >= Time.frameCount - 1;

            /// <summary>Size in metres at scale 1: the panel's pixels at the "Wrist inventory size" scale.</summary>
            public static Vector2 NaturalSize
            {
                get
                {
                    // Before the first layout: four slots in one row.
                    if (TexW <= 0) return new Vector2(4f * (CellPx + GapPx) - GapPx + 2f * PadPx, CellPx + 2f * PadPx) * Mpp;
                    return new Vector2(TexW, TexH) * Mpp;
                }
            }

            /// <summary>Metres per panel pixel at scale 1, the same span the cut-out piece uses.</summary>
            private static float Mpp => MimesisHudSegments.WristWidth / MimesisHudSegments.PiecePxPerWristWidth;

            public static void Install(Harmony harmony)
            {
                // Nothing here may throw: MimesisInput.Install would skip every patch after this one.
                try
                {
                    _slotsField = AccessTools.Field(typeof(UIPrefab_Inventory), "inventorySlots");
                    if (_slotsField == null) VRModCore.LogWarning("[MimesisVR] Wrist panel: UIPrefab_Inventory.inventorySlots not found, the panel stays off.");
                    // The inventory UI the game refreshes is the one the panel copies; without the
                    // patch it is searched for once a second.
                    MethodInfo refresh = AccessTools.Method(typeof(UIPrefab_Inventory), "Refresh");
                    if (refresh != null)
                        harmony.Patch(refresh, postfix: new HarmonyMethod(typeof(WristHud), nameof(Refresh_Postfix)));
                    else VRModCore.LogWarning("[MimesisVR] Wrist panel: UIPrefab_Inventory.Refresh not found, the inventory is searched for.");
                }
                catch (Exception e)
                {
                    VRModCore.LogError("[MimesisVR] Wrist panel patch failed:", e);
                }
            }

            private static void Refresh_Postfix(UIPrefab_Inventory __instance) { _ui = __instance; }

            public static void Place(XrControllerInput input, Transform rig)
            {
                LogMode();
                var wrist = MimesisHudSegments.Wrist;
                if (!On)
                {
                    // The cut-out piece is shown; the slot under the right hand's ray is marked on it.
                    wrist.HoverSlot = wrist.Active ? Point(input, wrist.LocalPos, wrist.LocalRot, wrist.Size, MimesisHudSegments.SlotAtUv) : -1;
                    return;
                }
                // Health, contamination and stamina are on the right watch while the own panel is on.
                MimesisHudSegments.Status.Active = false;
                try
                {
                    // Without the game's slots the cut-out piece, if any, stays as it is.
                    if (input == null || !input.Ready || !Read() || !Pose(input, rig)) return;
                    wrist.Active = false;
                    _shown = Time.frameCount;
                    Hover = Point(input, _pos, _rot, _size, SlotAtUv);
                    wrist.HoverSlot = Hover;
                    // The same fade speed as the right watch: about 0.17 s from hidden to shown.
                    float want = LookToShow ? Mathf.Lerp(IdleAlpha, 1f, Looked()) : 1f;
                    Alpha = Mathf.MoveTowards(Alpha, want, Time.unscaledDeltaTime * 6f);
                    LogContent();
                    if (Alpha <= 0.01f && !MimesisStream.WantCorners) return;
                    Draw();
                    // The monitor's corner gets the panel at full opacity, as with the watch.
                    MimesisStream.CopyWrist(_out, TexW, TexH);
                    if (Alpha <= 0.01f) return;
                    if (Alpha < 0.999f) MimesisWatches.Fade(_out, Alpha);
                    Show(wrist);
                }
                catch (Exception e)
                {
                    // At most one error every 10 s; the panel stays hidden for the failed frame.
                    if (Time.unscaledTime >= _nextErr)
                    {
                        _nextErr = Time.unscaledTime + 10f;
                        VRModCore.LogError("[MimesisVR] Wrist panel failed:", e);
                    }
                }
            }

            /// <summary>
            /// Under a full-screen game menu the HUD is hidden, so the panel keeps its last picture
            /// and fade and only follows the hand.
            /// </summary>
            public static void PlaceFrozen(Transform rig)
            {
                LogMode();
                var input = MimesisInput.Controllers;
                if (!Active || _out == null || input == null || !input.Ready || !Pose(input, rig)) return;
                _shown = Time.frameCount;
                Hover = -1;
                if (Alpha > 0.01f) Show(MimesisHudSegments.Wrist);
            }

            /// <summary>u from the left, v from the bottom, as for the cut-out piece. An index into Cells, -1 for none.</summary>
            public static int SlotAtUv(float u, float v)
            {
                var p = new Vector2(u * TexW, (1f - v) * TexH);
                for (int i = 0; i < Cells.Count; i++)
                    if (Cells[i].Px.Contains(p)) return i;
                return -1;
            }

            /// <summary>The gear in its own cell at the start of the panel (GearPlace 4) or in its corner (5).</summary>
            public static bool GearCell(out Vector3 pos, out Quaternion rot, out float size, out bool byLook)
            {
                pos = _pos;
                rot = _rot;
                size = 0f;
                // The gear fades with the panel when the panel shows by looking.
                byLook = LookToShow;
                // GearPx is empty unless GearPlace is 4 or 5, the places MimesisWatches asks for this with.
                if (!Active || GearPx.width <= 0f) return false;
                float k = _size.x / TexW;
                // 80 % of its own cell, so the cell's frame stays visible round it.
                size = GearPx.width * k * (MimesisWatches.GearPlace == 4 ? 0.8f : 1f);
                // 1 mm in front of the panel, which faces away from the eyes along +z.
                pos = _pos + _rot * new Vector3((GearPx.x + GearPx.width * 0.5f - TexW * 0.5f) * k, (TexH * 0.5f - GearPx.y - GearPx.height * 0.5f) * k, -0.001f);
                return true;
            }

            /// <summary>Reads the visible slots from the game's inventory UI into Cells, then lays them out.</summary>
            private static bool Read()
            {
                ProtoActor me = MimesisInput.LocalActor;
                if (me == null || _slotsField == null) return false;
                if (_ui == null && Time.unscaledTime >= _nextFind)
                {
                    _nextFind = Time.unscaledTime + 1f;
                    _ui = UnityEngine.Object.FindObjectOfType<UIPrefab_Inventory>(true);
                }
                // The game hiding its inventory hides the panel too.
                if (_ui == null || !_ui.gameObject.activeInHierarchy) return false;
                var slots = _slotsField.GetValue(_ui) as List<UIPrefab_Inventory.Slot>;
                List<int> order;
                try { order = me.GetVisibleInventorySlotIndices(); } catch { return false; }
                if (slots == null || order == null) return false;
                int n = 0;
                Current = -1;
                foreach (int idx in order)
                {
                    if (idx < 0 || idx >= slots.Count) continue;
                    UIPrefab_Inventory.Slot s = slots[idx];
                    if (s == null || s.root == null || !s.root.activeInHierarchy) continue;
                    Cell c;
                    if (n < Cells.Count) c = Cells[n];
                    else Cells.Add(c = new Cell());
                    // An icon the game switched off means an empty slot, whatever sprite it keeps.
                    bool shown = s.icon != null && s.icon.enabled && s.icon.gameObject.activeInHierarchy;
                    c.Pic = shown ? s.icon.sprite : null;
                    c.Item = !shown ? "" : c.Pic != null ? c.Pic.name : "?";
                    c.Number = s.number != null && s.number.gameObject.activeInHierarchy ? s.number.text ?? "" : "";
                    c.Slot = idx;
                    c.Bag = me.IsBagSlot(idx);
                    if (idx == me.CurrentSlot) Current = n;
                    n++;
                }
                Cells.RemoveRange(n, Cells.Count - n);
                if (n == 0) return false;
                Layout();
                return true;
            }

            private static void Layout()
            {
                int main = 0, bag = 0;
                foreach (Cell c in Cells) { if (c.Bag) bag++; else main++; }
                bool bagRow = bag > 0 && MimesisWatches.BagRow;
                float step = CellPx + GapPx, top = PadPx, x0 = PadPx;
                GearPx = default(Rect);
                if (MimesisWatches.GearPlace == 5)
                {
                    // A small corner above the first slot, so the gear covers no number.
                    GearPx = new Rect(PadPx, PadPx, CellPx * 0.45f, CellPx * 0.45f);
                    top += GearPx.height + GapPx * 0.5f;
                }
                else if (MimesisWatches.GearPlace == 4)
                {
                    GearPx = new Rect(PadPx, top, CellPx, CellPx);
                    x0 += step;
                    // Room for the frame counter, which MimesisFps puts 6 mm right of the gear, at
                    // the scale the panel was last shown at.
                    if (MimesisFps.Enabled)
                        x0 += (0.006f + MimesisFps.Size.x) / (Mpp * _scale);
                }
                // In one row the bag slots go left of the main ones on the forearm and after them
                // above the controller; with BagRow they get a second row.
                bool bagFirst = OnForearm && !bagRow;
                float xm = x0 + (bagFirst ? bag * step : 0f);
                float xb = bagRow || bagFirst ? x0 : x0 + main * step;
                float yb = bagRow ? top + step : top;
                int im = 0, ib = 0;
                float right = GearPx.xMax, bottom = Mathf.Max(GearPx.yMax, top + CellPx);
                foreach (Cell c in Cells)
                {
                    c.Px = c.Bag ? new Rect(xb + ib++ * step, yb, CellPx, CellPx) : new Rect(xm + im++ * step, top, CellPx, CellPx);
                    right = Mathf.Max(right, c.Px.xMax);
                    bottom = Mathf.Max(bottom, c.Px.yMax);
                }
                TexW = Mathf.CeilToInt(right + PadPx);
                TexH = Mathf.CeilToInt(bottom + PadPx);
            }

            /// <summary>On the left watch (forearm mount, when a forearm is posed) or above the left controller.</summary>
            private static bool Pose(XrControllerInput input, Transform rig)
            {
                Vector2 natural = NaturalSize;
                _onWatch = OnForearm && rig != null && MimesisWatches.LeftScreen(rig, out _pos, out _rot);
                if (_onWatch) _scale = MimesisWatches.ScreenScale(MimesisWatches.L);
                else
                {
                    if (!input.LeftPoseValid) return false;
                    _scale = 1f;
                    MimesisHudSegments.LeftPanelPose(input, natural.y, out _pos, out _rot, out _);
                }
                _size = natural * _scale;
                return true;
            }

            /// <summary>0..1: the panel near the middle of the view and, on the watch, turned to the eyes.</summary>
            private static float Looked()
            {
                Vector3 to = _pos - MimesisInput.HeadLocalPos;
                if (to.sqrMagnitude < 1e-6f) return 1f;
                // Full within about 20 degrees of the view's centre, none past about 35.
                float dot = Vector3.Dot(to.normalized, MimesisInput.HeadLocalRot * Vector3.forward);
                return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.82f, 0.94f, dot)) * MimesisWatches.Facing(_pos, _rot);
            }

            /// <summary>The slot under the right hand's aim ray on a panel; -1 while the settings own the ray.</summary>
            private static int Point(XrControllerInput input, Vector3 pos, Quaternion rot, Vector2 size, Func<float, float, int> slotAt)
            {
                if (input == null || !input.Ready || !input.RightPoseValid || Open) return -1;
                // Behind the hand or further than a room away does not count.
                if (!RayOnQuad(input.RightAimPos, input.RightAimRot * Vector3.forward, pos, rot, size, out float t, out Vector2 at) || t > 3f) return -1;
                return slotAt(at.x + 0.5f, at.y + 0.5f);
            }

            private static void Show(MimesisHudSegments.Segment wrist)
            {
                wrist.DrawTex = _out;
                wrist.DrawW = TexW;
                wrist.DrawH = TexH;
                wrist.LocalPos = _pos;
                wrist.LocalRot = _rot;
                wrist.Size = _size;
                wrist.Active = true;
            }

            private static void EnsureTargets()
            {
                // Made again when the layout changes size (a bag, the gear's cell).
                if (_out != null && _out.IsCreated() && _out.width == TexW && _out.height == TexH && _draw != null && _draw.IsCreated()) return;
                if (_out != null) { _out.Release(); UnityEngine.Object.Destroy(_out); }
                if (_draw != null) { _draw.Release(); UnityEngine.Object.Destroy(_draw); }
                _draw = new RenderTexture(new RenderTextureDescriptor(TexW, TexH, GraphicsFormat.B8G8R8A8_SRGB, 0) { msaaSamples = 4 });
                _draw.Create();
                _out = NewTarget(TexW, TexH);
                _linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
                if (_pic == null) _pic = new Material(Shader.Find("UI/Default")) { name = "MimesisVR_WristPicture" };
            }

            /// <summary>Premultiplied colour, linear when the project renders linear (as the watch's).</summary>
            private static Color P(Color c, float a)
            {
                a = Mathf.Clamp01(a * c.a);
                Color lin = _linear ? c.linear : c;
                return new Color(lin.r * a, lin.g * a, lin.b * a, a);
            }

            private static void Draw()
            {
                EnsureTargets();
                if (!EnsureFill()) return;
                Color gold = new Color(0.8f, 0.66f, 0.42f);
                Color hl = MimesisHudSegments.Wrist.HighlightColor;
                // y = 0 at the top; the blit at the end flips it, as for the watch.
                RenderTexture prev = BeginDraw(_draw, new Color(0f, 0f, 0f, 0f));
                GL.Begin(GL.TRIANGLES);
                MimesisWatches.RoundRect(1f, 1f, TexW - 2f, TexH - 2f, 14f, P(new Color(0.035f, 0.04f, 0.045f), Mathf.Max(0.3f, MimesisWatches.L.BgAlpha)));
                MimesisWatches.RoundFrame(1f, 1f, TexW - 2f, TexH - 2f, 14f, 2f, P(gold, 0.6f));
                if (MimesisWatches.GearPlace == 4 && GearPx.width > 0f)
                    MimesisWatches.RoundFrame(GearPx.x, GearPx.y, GearPx.width, GearPx.height, 8f, 1.5f, P(gold, 0.35f));
                for (int i = 0; i < Cells.Count; i++)
                {
                    Rect r = Cells[i].Px;
                    MimesisWatches.RoundRect(r.x, r.y, r.width, r.height, 8f, P(Color.white, 0.08f));
                    // The hovered slot in the game's own slot colour, the current one with a bright frame.
                    if (i == Hover) MimesisWatches.RoundRect(r.x, r.y, r.width, r.height, 8f, P(new Color(hl.r / 0.55f, hl.g / 0.55f, hl.b / 0.55f), 0.45f));
                    MimesisWatches.RoundFrame(r.x, r.y, r.width, r.height, 8f, i == Current ? 4f : 1.5f, P(gold, i == Current ? 1f : 0.35f));
                }
                GL.End();
                foreach (Cell c in Cells)
                    if (c.Pic != null) Picture(c.Pic, c.Px);
                _fill.SetPass(0);
                GL.Begin(GL.TRIANGLES);
                foreach (Cell c in Cells) Number(c.Number, c.Px.x + 7f, c.Px.y + 6f, 4f, P(Color.white, 0.9f));
                GL.End();
                GL.PopMatrix();
                Graphics.Blit(_draw, _out, new Vector2(1f, -1f), new Vector2(0f, 1f));
                RenderTexture.active = prev;
            }

            /// <summary>The item picture fitted into the cell less 14 %, keeping its aspect.</summary>
            private static void Picture(Sprite s, Rect cell)
            {
                Texture2D tex = s.texture;
                if (tex == null || tex.width <= 0 || tex.height <= 0) return;
                Rect tr = s.textureRect;
                if (tr.width <= 0f || tr.height <= 0f) return;
                float k = Mathf.Min(cell.width / tr.width, cell.height / tr.height) * 0.86f;
                float w = tr.width * k, h = tr.height * k;
                float x = cell.x + (cell.width - w) * 0.5f, y = cell.y + (cell.height - h) * 0.5f;
                float u0 = tr.xMin / tex.width, u1 = tr.xMax / tex.width, v0 = tr.yMin / tex.height, v1 = tr.yMax / tex.height;
                _pic.mainTexture = tex;
                _pic.SetPass(0);
                GL.Begin(GL.QUADS);
                GL.Color(Color.white);
                // Texture rows run upward, pixel rows downward: the top edge takes v1.
                GL.TexCoord2(u0, v1); GL.Vertex3(x, y, 0f);
                GL.TexCoord2(u1, v1); GL.Vertex3(x + w, y, 0f);
                GL.TexCoord2(u1, v0); GL.Vertex3(x + w, y + h, 0f);
                GL.TexCoord2(u0, v0); GL.Vertex3(x, y + h, 0f);
                GL.End();
            }

            /// <summary>The slot's number in MimesisFps's 3 x 5 digits; other characters leave a gap.</summary>
            private static void Number(string s, float x, float y, float px, Color c)
            {
                foreach (char ch in s)
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        int[] rows = MimesisFps.Font[ch - '0'];
                        for (int r = 0; r < 5; r++)
                            for (int k = 0; k < 3; k++)
                                if ((rows[r] & (4 >> k)) != 0) MimesisWatches.Rect(x + k * px, y + r * px, px, px, c);
                    }
                    x += px * 4f;
                }
            }

            private static void LogMode()
            {
                int mode = !On ? 0 : OnForearm ? 2 : 1;
                if (mode == _mode) return;
                _mode = mode;
                // The next shown panel is logged again, with its new place.
                _logged = 0;
                VRModCore.Log("[MimesisVR] Wrist panel: " + (mode == 0 ? "off, the inventory cut out of the game screen is shown."
                    : mode == 1 ? "on, above the left controller." : "on, on the left watch (forearm)."));
            }

            private static void LogContent()
            {
                int h = _onWatch ? 17 : 3;
                unchecked
                {
                    h = h * 31 + Current;
                    h = h * 31 + TexW * 7 + TexH;
                    foreach (Cell c in Cells) h = ((h * 31 + c.Slot) * 31 + c.Number.GetHashCode()) * 31 + c.Item.GetHashCode() + (c.Bag ? 1 : 0);
                }
                if (h != _logged)
                {
                    _logged = h;
                    var sb = new System.Text.StringBuilder("[MimesisVR] Wrist panel shown ");
                    sb.Append(_onWatch ? "on the left watch" : "above the left controller");
                    sb.AppendFormat(", {0} slots, {1}x{2} px, {3:F3} x {4:F3} m at ({5:F2}, {6:F2}, {7:F2}):", Cells.Count, TexW, TexH, _size.x, _size.y, _pos.x, _pos.y, _pos.z);
                    for (int i = 0; i < Cells.Count; i++)
                    {
                        Cell c = Cells[i];
                        sb.AppendFormat(" [{0}{1} {2}{3} @{4:0},{5:0}]", c.Bag ? "bag " : "", c.Number, c.Item == "" ? "-" : c.Item, i == Current ? " *" : "", c.Px.x, c.Px.y);
                    }
                    if (GearPx.width > 0f) sb.AppendFormat(" gear @{0:0},{1:0} {2:0} px", GearPx.x, GearPx.y, GearPx.width);
                    VRModCore.Log(sb.ToString());
                }
                if (Hover != _hoverLogged)
                {
                    _hoverLogged = Hover;
                    VRModCore.Log(Hover < 0 ? "[MimesisVR] Wrist panel: pointing at no slot."
                        : "[MimesisVR] Wrist panel: pointing at slot " + Cells[Hover].Number + " (cell " + Hover + ").");
                }
                // The fade is logged when it settles: looked at, or back at the idle visibility.
                int look = Alpha >= 0.999f ? 1 : Mathf.Abs(Alpha - IdleAlpha) < 0.001f ? 0 : _lookLogged;
                if (look != _lookLogged)
                {
                    _lookLogged = look;
                    VRModCore.Log(look == 1 ? "[MimesisVR] Wrist panel: looked at, fully shown."
                        : "[MimesisVR] Wrist panel: not looked at, " + Mathf.RoundToInt(IdleAlpha * 100f) + "% visible.");
                }
            }
        }
    }
}
