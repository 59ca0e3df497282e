/*
 * Blanks the game camera's output to the desktop window while VR runs with monitor rendering
 * switched off, and shows a text notice there instead. Ensure subscribes once to URP's per-camera
 * begin and end rendering events and attaches a MimesisScreenStub to the mod's behaviour object.
 * OnBegin saves the game camera's culling mask, clear flags and background colour, then swaps in
 * an empty mask and a black clear. OnEnd puts them back for that same camera, paired through
 * _active and _cam. The stub's OnGUI draws the notice only while Off holds and
 * MimesisVrExtras.Mirror is false.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Monitor view off while in VR (performance): the game camera renders nothing to the window
    /// (culling mask 0, black solid clear) and a placeholder text is drawn on the monitor instead.
    /// The camera settings are restored after the camera has rendered.
    /// </summary>
    internal static class MimesisMonitor
    {
        public static bool RenderMonitor = true;
        /// <summary>
        /// True only when the user has disabled monitor rendering and VR is running. The begin hook
        /// and the placeholder both test it on every call, so flipping RenderMonitor takes effect
        /// on the next render.
        /// </summary>
        public static bool Off => !RenderMonitor && MimesisInput.VrActive;

        private static bool _hooked, _active;
        private static Camera _cam;
        private static int _mask, _rendererIndex = -1;
        private static CameraClearFlags _clear;
        private static Color _bg;
        private static bool _post, _shadows;
        private static System.Reflection.FieldInfo _rendererField;
        private static bool _logged;

        public static void Ensure()
        {
            // _hooked makes repeat calls harmless; without it each call would add another pair of
            // event subscriptions.
            if (_hooked) return;
            _hooked = true;
            RenderPipelineManager.beginCameraRendering += OnBegin;
            RenderPipelineManager.endCameraRendering += OnEnd;
            try
            {
                // A second stub is not added if one is present. A failure here only logs a warning
                // and leaves the render hooks in place.
                if (VRModBehaviour.Instance != null && VRModBehaviour.Instance.GetComponent<MimesisScreenStub>() == null)
                    VRModBehaviour.Instance.gameObject.AddComponent<MimesisScreenStub>();
            }
            catch (Exception ex) { VRModCore.LogWarning("[MimesisVR] Monitor placeholder unavailable: " + ex.Message); }
        }

        private static Camera GameCam()
        {
            var t = MimesisInput.GameCamera;
            return t != null ? t.GetComponent<Camera>() : null;
        }

        private static void OnBegin(ScriptableRenderContext ctx, Camera cam)
        {
            // The event fires for every camera URP renders, so only the camera found through
            // MimesisInput.GameCamera is blanked.
            if (!Off || cam == null || cam != GameCam()) return;
            try
            {
                _cam = cam;
                // The saved values hold one camera's state at a time and are written back in
                // OnEnd.
                _mask = cam.cullingMask; _clear = cam.clearFlags; _bg = cam.backgroundColor;
                cam.cullingMask = 0;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = Color.black;
                // _active tells OnEnd there is state to restore. If anything above throws, the
                // catch sets RenderMonitor to true, so Off turns false and later frames render
                // normally.
                _active = true;
                if (!_logged) { _logged = true; VRModCore.Log("[MimesisVR] Monitor view off: the game camera renders nothing while in VR."); }
            }
            catch (Exception ex) { VRModCore.LogError("[MimesisVR] Monitor-off failed, rendering the monitor again:", ex); RenderMonitor = true; }
        }

        private static void OnEnd(ScriptableRenderContext ctx, Camera cam)
        {
            // Restores only for the exact camera OnBegin changed, then clears _active so a second
            // end event does nothing.
            if (!_active || cam != _cam) return;
            _active = false;
            try { cam.cullingMask = _mask; cam.clearFlags = _clear; cam.backgroundColor = _bg; } catch (Exception ex) { VRModCore.LogError("[MimesisVR] Monitor-off restore failed:", ex); }
        }

        private static int _lightIdx = -2;
        /// <summary>Index of the first URP renderer data whose name contains "debug", or -1.</summary>
        private static int LightRendererIndex()
        {
            // -2 means not yet searched and -1 means searched with no match, so the reflection
            // lookup runs at most once.
            if (_lightIdx != -2) return _lightIdx;
            _lightIdx = -1;
            try
            {
                var asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
                // m_RendererDataList is a non-public field read by reflection. Any failure, or a
                // pipeline that is not URP, leaves the cached result at -1.
                var f = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (asset != null)
                {
                    var list = f?.GetValue(asset) as ScriptableRendererData[];
                    if (list != null)
                        for (int i = 0; i < list.Length; i++)
                            if (list[i] != null && list[i].name.IndexOf("debug", StringComparison.OrdinalIgnoreCase) >= 0) { _lightIdx = i; break; }
                }
            }
            catch { }
            return _lightIdx;
        }
    }

    public class MimesisScreenStub : MonoBehaviour
    {
        private GUIStyle _style, _small;
        private void OnGUI()
        {
            if (!MimesisMonitor.Off || MimesisVrExtras.Mirror) return;
            // OnGUI is called for several event types per frame; drawing only on Repaint keeps the
            // labels from being processed more than once.
            if (Event.current.type != EventType.Repaint) return;
            // Styles are built lazily because GUI.skin is only usable inside OnGUI. Font size
            // follows screen height, e.g. 1080 / 22 = 49 px, never below 18.
            if (_style == null) _style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Max(18, Screen.height / 22), normal = { textColor = new Color(0.93f, 0.90f, 0.80f) } };
            if (_small == null) _small = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Max(12, Screen.height / 50), normal = { textColor = new Color(0.6f, 0.6f, 0.58f) } };
            float w = Screen.width, h = Screen.height;
            // The headline fills 40–50% of the height and the hint 50–58%. MimesisLoc.Tr is given
            // an English and a Russian version of each line.
            GUI.Label(new Rect(0, h * 0.40f, w, h * 0.10f), MimesisLoc.Tr("MIMESIS VR - picture is in the headset", "MIMESIS VR - изображение в шлеме"), _style);
            GUI.Label(new Rect(0, h * 0.50f, w, h * 0.08f), MimesisLoc.Tr("Monitor view is off for speed. Turn on: wrist mod settings -> Performance, or F1 (headset view).", "Вывод на монитор отключен для скорости. Включить: настройки мода на запястье -> Производительность, или F1 (картинка шлема)."), _small);
        }
    }
}
