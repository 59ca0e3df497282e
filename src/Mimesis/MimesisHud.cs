/*
 * Moves the game's root overlay canvases onto a hidden camera so the UI can be shown in VR as a
 * panel fixed to the head. Update drives everything. Twice a second it converts new canvases and
 * sorts their graphics into screen-effect, rain and noise lists. Around each camera render it
 * zeroes chosen graphics' alphas and then restores them, and it flips the result into Output. In
 * Eyes mode a second render isolates the effect graphics into _fxRaw, which CompositeFx maps into
 * each eye image. Pose and size are published through static fields. RestoreAll returns the
 * canvases to overlay mode and undoes dim caps when the HUD is turned off, fails or is shut down.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// The 2D interface shown in VR as a panel a little in front of the player. The game's overlay canvases
    /// are switched to Screen Space - Camera, drawn by a camera that draws only those layers; the result goes to a
    /// render texture shown by a layer. Turning it off (Home) puts the canvases back as they were.
    /// </summary>
    internal static class MimesisHud
    {
        /// <summary>
        /// Flipped by Home when debug tools are on; Update sets it false after catching an
        /// exception, and at that point the canvases are also restored.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>Where the panel sits relative to the head.</summary>
        public static Vector3 LocalPos;
        /// <summary>
        /// Copied from the head's local rotation whenever Update reaches placement; LocalPos is the
        /// head position plus Distance metres along that rotation.
        /// </summary>
        public static Quaternion LocalRot = Quaternion.identity;
        /// <summary>
        /// Width and height in metres; the height follows Output's aspect, e.g. a 1920x1080 output
        /// with Width 1.4 gives 0.7875.
        /// </summary>
        public static Vector2 Size;
        /// <summary>Metres. 1.1 keeps text legible without filling the whole view.</summary>
        public static float Distance = 1.1f;
        /// <summary>
        /// Multiplier on the panel width only.
        /// </summary>
        public static float Scale = 1f;
        /// <summary>
        /// Width grows in proportion to Distance so the panel keeps the same apparent size:
        /// Distance 1.1 and Scale 1 give 1.4 m, Distance 2.2 gives 2.8 m.
        /// </summary>
        public static float Width => 1.4f * Scale * Distance / 1.1f;
        /// <summary>
        /// Alpha of the camera's clear colour while a full-screen menu is visible; gameplay clears
        /// to fully transparent.
        /// </summary>
        public static float MenuBackdropAlpha = 0.72f;
        /// <summary>
        /// Screen-sized, vertically flipped copy of _raw; OutputReady turns true once it holds a
        /// finished frame and is cleared when the HUD is off or no canvas has been converted.
        /// </summary>
        public static RenderTexture Output;
        public static bool OutputReady;
        /// <summary>
        /// True only when the panel should be drawn this frame; false while a full-screen menu is
        /// up, since the output then carries the menu and cursor instead.
        /// </summary>
        public static bool Active;

        /// <summary>How the screen effects are drawn in VR:
        /// Eyes = composited into each eye image at their screen positions; Off = nowhere;
        /// Hud = on the panel in front of the player.</summary>
        public static FxMode Fx = FxMode.Eyes;
        public enum FxMode { Eyes, Off, Hud }
        /// <summary>
        /// _fxGraphics holds graphics under screen-effect objects; _uiGraphics holds every graphic
        /// under the converted canvases, effects included. ScanFx rebuilds both.
        /// </summary>
        static readonly List<Graphic> _fxGraphics = new List<Graphic>(), _uiGraphics = new List<Graphic>();
        /// <summary>
        /// Scratch list reused by GetComponentsInChildren so scans do not allocate new lists.
        /// </summary>
        static readonly List<Graphic> _tmpG = new List<Graphic>();
        /// <summary>
        /// Renderer alphas recorded before temporary zeroing; only the first value per renderer is
        /// kept, so a second zeroing pass in the same frame cannot record 0 as the original.
        /// </summary>
        static readonly Dictionary<CanvasRenderer, float> _savedAlpha = new Dictionary<CanvasRenderer, float>();
        /// <summary>
        /// Effect object names already logged, so each name is logged once.
        /// </summary>
        static readonly HashSet<string> _fxLogged = new HashSet<string>();
        /// <summary>
        /// Rain graphics are a subset of _fxGraphics taken from effects whose name contains "Rain";
        /// noise graphics are found by shader and exclude effect graphics.
        /// </summary>
        static readonly List<Graphic> _rainGraphics = new List<Graphic>(), _noiseGraphics = new List<Graphic>();
        public static bool LensRain, UiNoise;
        /// <summary>
        /// Render target of _uiCam, with a 24-bit depth buffer and the same size as Output.
        /// </summary>
        static RenderTexture _raw;
        static Camera _uiCam;
        /// <summary>
        /// Instance IDs of canvases already written out by DumpCanvas.
        /// </summary>
        static readonly HashSet<int> _dumped = new HashSet<int>();
        /// <summary>
        /// Root canvases switched to camera mode; RestoreAll switches them back and empties the
        /// list.
        /// </summary>
        static readonly List<Canvas> _converted = new List<Canvas>();
        /// <summary>
        /// Unscaled time of the next canvas and effect scan; 0 forces a scan on the next Update.
        /// </summary>
        static float _nextScan;
        /// <summary>
        /// Culling mask built from the layers of the converted canvases.
        /// </summary>
        static int _uiMask;
        /// <summary>texture for the eyes-mode fx composite (fx graphics rendered on their own)</summary>
        static RenderTexture _fxRaw;
        /// <summary>
        /// Built lazily from UI/Default on the first composite.
        /// </summary>
        static Material _fxMat;
        /// <summary>
        /// Set only after _fxRaw received a fresh effects-only render this frame; CompositeFx does
        /// nothing while it is false.
        /// </summary>
        public static bool FxReady;
        /// <summary>
        /// Harmony postfix target: resetting the timer makes the next Update run both scans.
        /// </summary>
        public static void FxSpawned() { _nextScan = 0f; }
        /// <summary>Re-scan the moment the game creates a screen effect, instead of waiting for the periodic scan - otherwise the first
        /// frames of an effect are spent thinking there is nothing to show.</summary>
        public static void InstallFx(Harmony h)
        {
            // A failure here only warns; effects are still picked up by the periodic scan.
            try
            {
                var m = new HarmonyMethod(typeof(MimesisHud), "FxSpawned");
                foreach (var name in new[] { "PlayScreenEffect", "PlayLoopingScreenEffect" })
                {
                    // Each missing method is reported on its own, and the other one is still
                    // patched.
                    var method = AccessTools.Method(typeof(UIManager), name);
                    if (method != null) h.Patch(method, postfix: m);
                    else VRModCore.LogWarning("[MimesisVR] UIManager." + name + " not found - screen effects are found by the periodic scan only.");
                }
            }
            catch (System.Exception e) { VRModCore.LogWarning("[MimesisVR] Screen effect hook failed: " + e.Message); }
        }
        /// <summary>
        /// Order matters: CollectFx fills FxGraphics before the noise search, so a graphic under an
        /// effect that also uses the noise shader counts as an effect, not as noise.
        /// </summary>
        static void ScanFx()
        {
            _fxGraphics.Clear(); _uiGraphics.Clear(); _rainGraphics.Clear(); _noiseGraphics.Clear();
            MimesisHudSegments.FxGraphics.Clear();
            foreach (var c in _converted)
            {
                if (c == null) continue;
                // Inactive children are included, so graphics the game enables later are already
                // in the lists.
                c.GetComponentsInChildren(true, _tmpG);
                _uiGraphics.AddRange(_tmpG);
                CollectFx(c.transform);
            }
            // UINoiseOverlay is the full-screen noise veil - found by its shader.
            foreach (var g in _uiGraphics)
            {
                if (g == null) continue;
                var m = g.material;
                var sh = m != null ? m.shader : null;
                // Case-insensitive substring match on the shader name.
                if (sh != null && sh.name.IndexOf("UINoiseOverlay", System.StringComparison.OrdinalIgnoreCase) >= 0 && !MimesisHudSegments.FxGraphics.Contains(g))
                    _noiseGraphics.Add(g);
            }
        }
        /// <summary>
        /// Depth-first search for effect roots, matched by name prefix or by a UIScreenEffectBase
        /// component; recursion stops at a match, so an effect nested inside another is collected
        /// once, as part of the outer one.
        /// </summary>
        static void CollectFx(Transform t)
        {
            if (t.name.StartsWith("UIScreenEffect_") || t.GetComponent<UIScreenEffectBase>() != null)
            {
                t.GetComponentsInChildren(true, _tmpG);
                bool rain = t.name.IndexOf("Rain", System.StringComparison.OrdinalIgnoreCase) >= 0;
                foreach (var g in _tmpG) { _fxGraphics.Add(g); MimesisHudSegments.FxGraphics.Add(g); if (rain) _rainGraphics.Add(g); }
                // log each effect's materials once
                if (_fxLogged.Add(t.name))
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var g in _tmpG)
                    {
                        var m = g != null ? g.material : null;
                        if (m == null) continue;
                        sb.Append(g.name).Append('=').Append(m.name).Append('/')
                          .Append(m.shader != null ? m.shader.name : "-");
                        // Blend factors are logged when present; a missing _DstBlend is shown as
                        // -1.
                        if (m.HasProperty("_SrcBlend")) sb.Append(" blend ").Append(m.GetFloat("_SrcBlend")).Append('/')
                            .Append(m.HasProperty("_DstBlend") ? m.GetFloat("_DstBlend") : -1f);
                        sb.Append("; ");
                    }
                    // The reported mode is the one in force at first sight; later changes to Fx or
                    // LensRain are not logged again.
                    VRModCore.Log(string.Format("[MimesisVR] Screen effect '{0}' ({1} graphics) - shown {2} in VR. Materials: {3}",
                        t.name, _tmpG.Count, rain && !LensRain ? "nowhere (lens rain off)" : Fx.ToString(), sb.ToString()));
                }
                return;
            }
            foreach (Transform child in t) CollectFx(child);
        }
        /// <summary>
        /// Sets the renderer alpha of each graphic in the list, skipping destroyed graphics and
        /// graphics without a renderer, and keeps each renderer's first original alpha until
        /// RestoreAlpha.
        /// </summary>
        static void SaveAndSetAlpha(List<Graphic> list, float a)
        {
            foreach (var g in list)
            {
                if (g == null) continue;
                var cr = g.canvasRenderer;
                if (cr == null) continue;
                if (!_savedAlpha.ContainsKey(cr)) _savedAlpha[cr] = cr.GetAlpha();
                cr.SetAlpha(a);
            }
        }
        /// <summary>
        /// Puts back every recorded alpha, skipping destroyed renderers, then forgets them so the
        /// next frame records fresh values.
        /// </summary>
        static void RestoreAlpha()
        {
            foreach (var kv in _savedAlpha) if (kv.Key != null) kv.Key.SetAlpha(kv.Value);
            _savedAlpha.Clear();
        }
        /// <summary>whether any non-suppressed fx graphic is actually visible right now (effects are pooled, most frames none is)</summary>
        static bool AnyFxVisible()
        {
            foreach (var g in _fxGraphics)
            {
                if (!LensRain && _rainGraphics.Contains(g)) continue; // hidden either way
                // An effect counts as visible only if it is active and both its colour alpha and
                // inherited alpha exceed 0.01; this skips the second render on frames where the
                // pooled effects are idle.
                if (g != null && g.isActiveAndEnabled && g.color.a > 0.01f && g.canvasRenderer.GetInheritedAlpha() > 0.01f) return true;
            }
            return false;
        }
        /// <summary>composite the isolated screen-effect RT into the eye image, mapped through the eye's field of view
        /// so the effects sit where the game drew them</summary>
        public static void CompositeFx(RenderTexture eye, float fovLeft, float fovRight, float fovUp, float fovDown)
        {
            if (!FxReady || _fxRaw == null || eye == null) return;
            try
            {
                if (_fxMat == null) _fxMat = new Material(Shader.Find("UI/Default"));
                var gcam = MimesisInput.GameCamera != null ? MimesisInput.GameCamera.GetComponent<Camera>() : null;
                float t = Mathf.Tan((gcam != null ? gcam.fieldOfView : 60f) * 0.5f * Mathf.Deg2Rad);
                float s = t * _fxRaw.width / Mathf.Max(1, _fxRaw.height); // effects camera: same vertical fov, square-pixel aspect
                // The x formula maps tangent tl to pixel 0 and tr to W, and y maps tu to 0 and td
                // to H, so the angles are in radians and the left and down angles carry their
                // sign.
                float tl = Mathf.Tan(fovLeft), tr = Mathf.Tan(fovRight), tu = Mathf.Tan(fovUp), td = Mathf.Tan(fovDown);
                float W = eye.width, H = eye.height;
                // Example: a symmetric eye with tl = -1, tr = 1 and W = 2000, with s = 1.026,
                // gives x0 = -26 and x1 = 2026, a little wider than the eye image.
                float x0 = (-s - tl) / (tr - tl) * W, x1 = (s - tl) / (tr - tl) * W;
                // Same eye with tu = 1, td = -1, H = 2000 and t = 0.577 gives y0 = 423 and y1 =
                // 1577.
                float y0 = (tu - t) / (tu - td) * H, y1 = (tu + t) / (tu - td) * H;
                var prev = RenderTexture.active;
                RenderTexture.active = eye;
                GL.PushMatrix();
                // Pixel matrix with the origin at the top left, matching the y values above.
                GL.LoadPixelMatrix(0, W, H, 0);
                Graphics.DrawTexture(new Rect(x0, y0, x1 - x0, y1 - y0), _fxRaw, _fxMat);
                GL.PopMatrix();
                // The previous active target is put back so the caller's later rendering is
                // unaffected.
                RenderTexture.active = prev;
            }
            catch (System.Exception e)
            {
                // Switching to Hud stops effects from being hidden on the panel, so they remain
                // visible there from then on.
                VRModCore.LogError("[MimesisVR] Screen effect composite failed, showing them in the HUD:", e);
                Fx = FxMode.Hud; FxReady = false;
            }
        }
        /// <summary>the UI render (transparent background)</summary>
        public static RenderTexture Raw { get { return _raw; } }
        /// <summary>
        /// Per-frame driver. The order is needed: the camera before the output, because
        /// EnsureOutput retargets it; scans before rendering; alpha changes only around the
        /// renders; the blit before segments and cursor, which read or draw on Output.
        /// </summary>
        public static void Update(Transform rig)
        {
            if (MimesisSettings.DebugTools && UniverseLib.Input.InputManager.GetKeyDown(KeyCode.Home)) { Enabled = !Enabled; VRModCore.Log("[MimesisVR] HUD layer: " + Enabled); }
            if (MimesisSettings.DebugTools && UniverseLib.Input.InputManager.GetKeyDown(KeyCode.Insert))
            {
                MimesisHudSegments.Enabled = !MimesisHudSegments.Enabled;
                VRModCore.Log("[MimesisVR] HUD on hands: " + MimesisHudSegments.Enabled);
            }
            // Turning off restores canvases, the wrist segments and stamina; clearing Active and
            // OutputReady keeps stale frames from showing.
            if (!Enabled || rig == null || !MimesisInput.VrActive)
            {
                MimesisHudSegments.SetHudHidden(false);
                MimesisHudSegments.HideStamina(false);
                foreach (var seg in MimesisHudSegments.All) seg.Active = false;
                RestoreAll(); Active = false; OutputReady = false; return;
            }
            try
            {
                EnsureCamera();
                EnsureOutput();
                // Scans use unscaled time, so they keep running while the game is paused with
                // timeScale 0.
                if (Time.unscaledTime >= _nextScan) { ScanAndConvert(); ScanFx(); _nextScan = Time.unscaledTime + 0.5f; }
                // Without converted canvases there is nothing to draw.
                if (_converted.Count == 0) { Active = false; OutputReady = false; return; }
                // Logs the UI tree only when a menu opens or closes; DumpActiveTree caps how
                // often.
                if (MimesisInput.PanelVisible != _lastPanel) { _lastPanel = MimesisInput.PanelVisible; DumpActiveTree(_lastPanel ? "menu open" : "gameplay"); }
                // Reapplied every frame because a scan may have added layers.
                _uiCam.cullingMask = _uiMask;
                _uiCam.backgroundColor = MimesisInput.PanelVisible ? new Color(0f, 0f, 0f, MenuBackdropAlpha) : new Color(0, 0, 0, 0);
                // Frame skipping: with UpdateEvery 3, only frames with frameCount % 3 == 0 render
                // and the rest reuse Output and refresh the pose. A menu, or the lack of a first
                // output, forces a render.
                if (!MimesisInput.PanelVisible && UpdateEvery > 1 && OutputReady && (Time.frameCount % UpdateEvery) != 0)
                {
                    MimesisHudSegments.Place(rig, Width / Output.width / Distance);
                    var rotC = MimesisInput.HeadLocalRot;
                    LocalRot = rotC;
                    LocalPos = MimesisInput.HeadLocalPos + rotC * new Vector3(0f, 0f, Distance);
                    Size = new Vector2(Width, Width * Output.height / Output.width);
                    Active = true;
                    return;
                }
                // Dimmers are searched every 0.25 s, but the cap is applied on every rendered
                // frame.
                if (Time.unscaledTime >= _nextDimScan) { ScanDimOverlays(); _nextDimScan = Time.unscaledTime + 0.25f; }
                ApplyDimCap();
                // Cleared first so CompositeFx will not draw an old _fxRaw when no effects-only
                // render happens this frame.
                FxReady = false;
                // In Eyes and Off modes the effects are removed from the panel; only Eyes then
                // composites them, and only when one is visible.
                bool wantFx = Fx != FxMode.Hud && _fxGraphics.Count > 0;
                bool doComposite = wantFx && Fx == FxMode.Eyes && AnyFxVisible();
                if (wantFx) SaveAndSetAlpha(_fxGraphics, 0f);
                bool hideNoise = !UiNoise && _noiseGraphics.Count > 0;
                if (hideNoise) SaveAndSetAlpha(_noiseGraphics, 0f);
                // Lens rain off keeps rain off the panel in every mode, Hud included.
                bool hideRain = !LensRain && _rainGraphics.Count > 0;
                if (hideRain) SaveAndSetAlpha(_rainGraphics, 0f);
                // Stamina leaves the panel when the wrist HUD is on and status is shown on the
                // watch.
                MimesisHudSegments.HideStamina(MimesisSettingsUI.WristHud.On && MimesisWatches.StatusOnWatch);
                _uiCam.Render();
                // Restored right after the render, so the game's own alpha values are intact
                // outside this camera's draw.
                if (wantFx || hideNoise || hideRain) RestoreAlpha();
                if (doComposite)
                {
                    // _fxRaw is recreated when missing or when its size no longer matches _raw,
                    // for instance after a screen resize.
                    if (_fxRaw == null || _fxRaw.width != _raw.width || _fxRaw.height != _raw.height)
                    {
                        if (_fxRaw != null) { _fxRaw.Release(); Object.Destroy(_fxRaw); }
                        _fxRaw = new RenderTexture(_raw.width, _raw.height, 24, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB);
                        _fxRaw.Create();
                    }
                    foreach (var g in _uiGraphics)
                    {
                        if (g == null) continue;
                        // Everything except effect graphics is hidden; rain effect graphics are
                        // hidden as well unless LensRain is on.
                        if (MimesisHudSegments.FxGraphics.Contains(g) && (LensRain || !_rainGraphics.Contains(g))) continue;
                        var cr = g.canvasRenderer;
                        if (cr == null) continue;
                        if (!_savedAlpha.ContainsKey(cr)) _savedAlpha[cr] = cr.GetAlpha();
                        cr.SetAlpha(0f);
                    }
                    // A transparent clear keeps the menu backdrop out of the image composited into
                    // the eyes.
                    var savedBg = _uiCam.backgroundColor;
                    _uiCam.backgroundColor = new Color(0, 0, 0, 0);
                    _uiCam.targetTexture = _fxRaw;
                    _uiCam.Render();
                    // Back to _raw, the target EnsureOutput assigned.
                    _uiCam.targetTexture = _raw;
                    _uiCam.backgroundColor = savedBg;
                    RestoreAlpha();
                    FxReady = true;
                }
                // copied to the output flipped vertically
                Graphics.Blit(_raw, Output, new Vector2(1f, -1f), new Vector2(0f, 1f));
                OutputReady = true;
                // Segments are scanned after Output holds the new frame, since Process reads from
                // Output.
                MimesisHudSegments.Scan(_converted);
                if (MimesisInput.PanelVisible)
                {
                    // A full-screen menu is up: no HUD segments on the wrists
                    MimesisHudSegments.SetHudHidden(true);
                    foreach (var seg in MimesisHudSegments.All) seg.Active = false;
                    MimesisSettingsUI.WristHud.PlaceFrozen(rig);
                }
                else
                {
                    MimesisHudSegments.SetHudHidden(false);
                    MimesisHudSegments.Process(Output, _uiCam);
                    // The factor is panel metres per output pixel divided by Distance: 1.4 m over
                    // 1920 px at 1.1 m gives about 0.00066.
                    MimesisHudSegments.Place(rig, Width / Output.width / Distance);
                }
                // While a full-screen menu is up this panel is not shown; the laser cursor is drawn into the output
                if (MimesisInput.PanelVisible)
                {
                    // The cursor is drawn after the blit so the copy does not overwrite it, and
                    // only while the laser points at the panel.
                    if (MimesisInput.LaserOnPanel) MimesisVrExtras.DrawCursor(Output, MimesisInput.LaserScreenPos);
                    Active = false;
                    return;
                }
                var rot = MimesisInput.HeadLocalRot;
                LocalRot = rot;
                LocalPos = MimesisInput.HeadLocalPos + rot * new Vector3(0f, 0f, Distance);
                Size = new Vector2(Width, Width * Output.height / Output.width);
                Active = true;
            }
            catch (System.Exception e)
            {
                // Any exception turns the layer off and restores the canvases; under debug tools
                // Home turns it back on.
                VRModCore.LogError("[MimesisVR] HUD error, disabling HUD layer:", e);
                Enabled = false; RestoreAll(); Active = false;
            }
        }

        /// <summary>
        /// Created once, kept across scene loads, and disabled so it renders only when Update calls
        /// Render.
        /// </summary>
        static void EnsureCamera()
        {
            if (_uiCam != null) return;
            var go = new GameObject("MimesisVR_UICamera");
            Object.DontDestroyOnLoad(go);
            go.transform.position = new Vector3(0, -10000f, 0); // keep it away from the scene
            _uiCam = go.AddComponent<Camera>();
            _uiCam.enabled = false;
            _uiCam.clearFlags = CameraClearFlags.SolidColor;
            _uiCam.backgroundColor = new Color(0, 0, 0, 0);
            // Converted canvases sit at plane distance 1, inside the 0.05 to 20 clip range.
            _uiCam.fieldOfView = 60f;
            _uiCam.nearClipPlane = 0.05f;
            _uiCam.farClipPlane = 20f;
            _uiCam.allowHDR = false;
            _uiCam.allowMSAA = false;
            // This camera only draws the UI with alpha - no post processing, AA, shadows or extra textures.
            var ucd = _uiCam.GetUniversalAdditionalCameraData();
            // Without URP camera data the camera keeps its defaults.
            if (ucd != null)
            {
                ucd.renderPostProcessing = false;
                ucd.antialiasing = AntialiasingMode.None;
                ucd.renderShadows = false;
                ucd.requiresColorOption = CameraOverrideOption.Off;
                ucd.requiresDepthOption = CameraOverrideOption.Off;
            }
        }
        /// <summary>
        /// Recreates both targets when the screen size changes, at least 64 px per side. Only _raw
        /// gets depth, since Output is only blitted into. It must run after EnsureCamera, because
        /// it sets _uiCam's target.
        /// </summary>
        static void EnsureOutput()
        {
            int w = Mathf.Max(64, Screen.width), h = Mathf.Max(64, Screen.height);
            if (Output != null && Output.width == w && Output.height == h) return;
            if (Output != null) { Output.Release(); Object.Destroy(Output); }
            if (_raw != null) { _raw.Release(); Object.Destroy(_raw); }
            _raw = new RenderTexture(w, h, 24, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB);
            _raw.Create();
            Output = new RenderTexture(w, h, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB);
            Output.Create();
            // The camera is retargeted because the old _raw was destroyed above.
            _uiCam.targetTexture = _raw;
        }
        /// <summary>The gameplay HUD prefabs; any other active UIPrefab while dead means a death or menu screen is up.</summary>
        static readonly string[] HudPrefabs = { "UIPrefab_InGame(", "UIPrefab_Crosshair", "UIPrefab_Inventory", "UIPrefab_GameTips", "UIPrefab_GameHint", "UIPrefab_PlayerEnterInfo", "UIPrefab_GamepadCursor" };
        /// <summary>
        /// DeadNoMenu caches its answer for 0.2 s; the lookup for the in-game prefab is retried at
        /// most every 2 s while it is missing.
        /// </summary>
        static float _nextDeadCheck;
        static bool _deadNoMenu;
        static UIPrefab_InGame _inGame;
        static float _nextInGameLook;

        /// <summary>
        /// True only when the in-game prefab reports isDead and each active UIPrefab_ grandchild of
        /// the converted canvases matches a HUD prefix. Other grandchildren are ignored.
        /// </summary>
        public static bool DeadNoMenu()
        {
            if (Time.unscaledTime < _nextDeadCheck) return _deadNoMenu;
            _nextDeadCheck = Time.unscaledTime + 0.2f;
            _deadNoMenu = false;
            try
            {
                // The search includes inactive objects.
                if (_inGame == null && Time.unscaledTime >= _nextInGameLook) { _nextInGameLook = Time.unscaledTime + 2f; _inGame = Object.FindObjectOfType<UIPrefab_InGame>(true); }
                // Returning here leaves false cached until the next check.
                if (_inGame == null || !_inGame.isDead) return false;
                foreach (var c in _converted)
                {
                    if (c == null) continue;
                    foreach (Transform ch in c.transform)
                    {
                        foreach (Transform p in ch)
                        {
                            if (!p.gameObject.activeInHierarchy) continue;
                            if (!p.name.StartsWith("UIPrefab_")) continue;
                            bool isHud = false;
                            // Prefix match against the gameplay HUD names.
                            foreach (var m in HudPrefabs) if (p.name.StartsWith(m)) { isHud = true; break; }
                            if (!isHud) return false; // a full-screen prefab other than the gameplay HUD is up
                        }
                    }
                }
                _deadNoMenu = true;
            }
            catch { }
            return _deadNoMenu;
        }
        /// <summary>Opacity cap for full-screen dark panels.</summary>
        public static float DimCap = 0f;
        static readonly List<Graphic> _dimmers = new List<Graphic>();
        /// <summary>
        /// Original renderer alphas of capped dimmers, given back only by RestoreAll, not after
        /// each render.
        /// </summary>
        static readonly Dictionary<CanvasRenderer, float> _dimSaved = new Dictionary<CanvasRenderer, float>();
        /// <summary>
        /// Instance IDs of dimmers already logged.
        /// </summary>
        static readonly HashSet<int> _dimLogged = new HashSet<int>();
        static float _nextDimScan;
        /// <summary>
        /// Looks for an active Image, or a RawImage without a texture, whose brightest colour
        /// channel is at most 0.12 and that covers at least 90% of its canvas on both axes; a
        /// 1920x1080 canvas needs 1728x972.
        /// </summary>
        static void ScanDimOverlays()
        {
            _dimmers.Clear();
            foreach (var c in _converted)
            {
                if (c == null || !c.isActiveAndEnabled) continue;
                var rt = c.transform as RectTransform;
                if (rt == null) continue;
                Vector2 size = rt.rect.size;
                if (size.x <= 1f || size.y <= 1f) continue; // not a canvas-sized thing
                foreach (var g in c.GetComponentsInChildren<Graphic>(false))
                {
                    if (g == null || !g.isActiveAndEnabled) continue;
                    if (!(g is Image || g is RawImage)) continue;
                    var col = g.color;
                    if (Mathf.Max(col.r, Mathf.Max(col.g, col.b)) > 0.12f) continue; // dark only
                    if ((g as RawImage) != null && (g as RawImage).texture != null) continue;
                    // Local rect size times world scale, divided by the canvas's x scale, gives
                    // the graphic's size in canvas units.
                    var gs = g.rectTransform.rect.size * (Vector2)g.rectTransform.lossyScale / Mathf.Max(1e-5f, rt.lossyScale.x);
                    if (gs.x < size.x * 0.9f || gs.y < size.y * 0.9f) continue; // not covering the canvas
                    _dimmers.Add(g);
                    if (_dimLogged.Add(g.GetInstanceID()))
                        VRModCore.Log(string.Format("[MimesisVR] Dark full-screen UI '{0}' (parent '{1}') - opacity capped to {2:F2} in VR.", g.name, g.transform.parent != null ? g.transform.parent.name : null, DimCap));
                }
            }
        }
        /// <summary>During gameplay the HUD layer is re-rendered only every n-th frame; in between the previous HUD frame
        /// is re-shown.</summary>
        public static int UpdateEvery = 1;
        static void ApplyDimCap()
        {
            // Only lowers alpha. After a cap the product equals DimCap, so later frames neither
            // re-save nor change it unless the game raises the alpha again.
            foreach (var g in _dimmers)
            {
                if (g == null) continue;
                var cr = g.canvasRenderer;
                if (cr == null) continue;
                float a = g.color.a, rendererAlpha = cr.GetAlpha();
                // Scales the renderer alpha so colour alpha times renderer alpha equals DimCap.
                // With a = 0.8 and DimCap 0.3, SetAlpha(0.375) gives 0.3; with DimCap 0 the
                // overlay disappears.
                // The game's own alpha is kept for RestoreAll.
                if (a * rendererAlpha > DimCap) { if (!_dimSaved.ContainsKey(cr)) _dimSaved[cr] = rendererAlpha; cr.SetAlpha(DimCap / Mathf.Max(0.01f, a)); }
            }
        }
        /// <summary>
        /// Counts tree dumps; once past the limit nothing more is logged until ForceDump resets it.
        /// </summary>
        static int _treeDumps;
        static bool _lastPanel;
        /// <summary>Logs what the HUD camera is asked to draw right now, by canvas and the top-level objects on it.</summary>
        public static void ForceDump() { _treeDumps = 0; DumpActiveTree("requested from settings"); }
        static void DumpActiveTree(string when)
        {
            // Post-increment lets counts 0 through 12 through, so at most 13 dumps.
            if (_treeDumps++ > 12) return;
            try
            {
                var sb = new StringBuilder("[MimesisVR] UI tree (" + when + "):\n");
                foreach (var c in _converted)
                {
                    if (c == null || !c.isActiveAndEnabled) continue;
                    sb.Append("  ").Append(c.name).Append('\n');
                    foreach (Transform ch in c.transform)
                    {
                        if (!ch.gameObject.activeInHierarchy) continue;
                        sb.Append("    ").Append(ch.name).Append(": ");
                        int n = 0;
                        foreach (Transform g in ch)
                        {
                            if (!g.gameObject.activeInHierarchy) continue;
                            sb.Append(g.name).Append(", ");
                            // At most 30 names per child, so large menus stay readable.
                            if (++n >= 30) { sb.Append("..."); break; }
                        }
                        sb.Append('\n');
                    }
                }
                VRModCore.Log(sb.ToString());
            }
            catch { }
        }
        /// <summary>
        /// Converts each active root canvas still in overlay mode; nested canvases follow their
        /// root. Canvases already in the list are skipped, so each is converted once. Destroyed
        /// entries are dropped first, so the mask is built only from live canvases.
        /// </summary>
        static void ScanAndConvert()
        {
            _converted.RemoveAll(c => c == null);
            var all = Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            int moved = 0;
            foreach (var c in all)
            {
                if (c == null || !c.isRootCanvas || c.renderMode != RenderMode.ScreenSpaceOverlay) continue;
                if (_converted.Contains(c)) continue;
                c.renderMode = RenderMode.ScreenSpaceCamera;
                c.worldCamera = _uiCam;
                c.planeDistance = 1f;
                _converted.Add(c);
                DumpCanvas(c);
                moved++;
            }
            _uiMask = 0;
            // One bit per layer, e.g. layer 5 adds 32.
            foreach (var c in _converted) if (c != null) _uiMask |= 1 << c.gameObject.layer;
            if (moved > 0) VRModCore.Log(string.Format("[MimesisVR] HUD: moved {0} canvas(es) to the VR UI camera (total {1}).", moved, _converted.Count));
        }

        static void DumpCanvas(Canvas c)
        {
            try
            {
                // Each canvas is written out only once.
                if (!_dumped.Add(c.GetInstanceID())) return;
                var sb = new System.Text.StringBuilder();
                sb.Append(string.Format("[MimesisVR] Canvas '{0}' order={1} layer={2} scene={3} children: ", c.name, c.sortingOrder, LayerMask.LayerToName(c.gameObject.layer), c.gameObject.scene.name));
                int n = 0;
                foreach (Transform ch in c.transform)
                {
                    sb.Append(ch.name).Append(ch.gameObject.activeSelf ? "" : "(off)").Append(", ");
                    // At most 40 child names are listed.
                    if (++n >= 40) { sb.Append("..."); break; }
                }
                VRModCore.Log(sb.ToString());
            }
            catch { }
        }
        /// <summary>
        /// Dim caps are undone before the early return, so they are restored even when no canvas is
        /// converted.
        /// </summary>
        static void RestoreAll()
        {
            // Capped dark overlays get their alpha back for the flat screen.
            foreach (var kv in _dimSaved) if (kv.Key != null) kv.Key.SetAlpha(kv.Value);
            _dimSaved.Clear();
            if (_converted.Count == 0) return;
            foreach (var c in _converted)
            {
                if (c == null) continue;
                // Each canvas has its own try, so one failure does not stop the others from being
                // restored.
                try { c.renderMode = RenderMode.ScreenSpaceOverlay; } catch { }
            }
            _converted.Clear();
        }
        /// <summary>
        /// Gives back canvases and dim-capped alphas and hides the panel.
        /// </summary>
        public static void Shutdown()
        {
            RestoreAll();
            Active = false;
        }
    }
}
