using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;
using UnityVRMod.Mimesis;

namespace UnityVRMod.Features.VrVisualization
{
    /// <summary>
    /// The OpenXR core: instance, session, eye swapchains, the rig that follows the game camera
    /// with one camera per eye, and the frame. VRModBehaviour drives it: Update (before the game
    /// reads input) waits for and begins the frame, syncs the controllers and locates the views;
    /// LateUpdate moves the rig after the game moved its camera; the end of the frame renders the
    /// eyes and submits them.
    /// </summary>
    internal sealed class VrCameraSetup_CoreOpenXR
    {
        /// <summary>DXGI_FORMAT_B8G8R8A8_UNORM_SRGB, the eye textures' format; a copy needs the same one.</summary>
        const long EyeFormat = 91;

        ulong _instance, _system, _session, _space;
        IntPtr _device;
        bool _running, _frameOpen;
        XrControllerInput _input;
        XrFrameState _fs;
        readonly ulong[] _eyeSc = new ulong[2];
        readonly List<IntPtr>[] _eyeImages = { new List<IntPtr>(), new List<IntPtr>() };
        int _w, _h;
        readonly XrView[] _views = new XrView[2];
        bool _viewsValid;
        IntPtr _eventBuf, _projection, _projViews, _layerList;
        const int MaxLayers = 16;
        int _frames;

        Transform _rig, _gameCam;
        readonly Camera[] _eyes = new Camera[2];
        // _eyeRt is what the camera renders into, _eyeOut the flipped copy the swapchain gets.
        readonly RenderTexture[] _eyeRt = new RenderTexture[2], _eyeOut = new RenderTexture[2];
        Vector3 _recenterHead = new Vector3(0f, 1.6f, 0f);
        bool _recenterPending = true;

        public Vector3 HeadLocalPos = new Vector3(0f, 1.6f, 0f);
        public Quaternion HeadLocalRot = Quaternion.identity;
        public bool HeadValid;
        float _rigYaw;
        bool _rigYawInit;

        public XrControllerInput Controllers => _input;
        public Transform Rig => _rig;

        // --- Start ---------------------------------------------------------------

        /// <summary>Everything up to the first frame; a failure is logged and undone, and VR stays off.</summary>
        public bool Start(Camera gameCam)
        {
            try
            {
                if (!OpenXRNativeLoader.Load()) return false;
                OpenXRAPI.Load(0);
                if (!CreateInstance()) { Shutdown(); return false; }
                OpenXRAPI.Load(_instance);
                var gi = new XrSystemGetInfo { type = XrStructureType.XR_TYPE_SYSTEM_GET_INFO, formFactor = XrConst.FORM_FACTOR_HEAD_MOUNTED_DISPLAY };
                if (!Ok(OpenXRAPI.xrGetSystem(_instance, in gi, out _system), "xrGetSystem (is the headset on?)")) { Shutdown(); return false; }
                // The runtime refuses a session unless its requirements were asked for first.
                var req = new XrGraphicsRequirementsD3D11KHR { type = XrStructureType.XR_TYPE_GRAPHICS_REQUIREMENTS_D3D11_KHR };
                if (!Ok(OpenXRAPI.xrGetD3D11GraphicsRequirementsKHR(_instance, _system, ref req), "xrGetD3D11GraphicsRequirementsKHR")) { Shutdown(); return false; }
                _device = NativeBridge.GetD3D11Device_Internal();
                if (_device == IntPtr.Zero) { VRModCore.LogError("[MimesisVR] No D3D11 device from UnityGraphicsHelper; VR off."); Shutdown(); return false; }
                if (!CreateSession()) { Shutdown(); return false; }
                if (!CreateEyeSwapchains()) { Shutdown(); return false; }
                _input = new XrControllerInput(_instance, _session, _space);
                RtSubmit.Init(_device, _instance);
                if (RtSubmit.RuntimeName == "") LogRuntime();
                // Layer memory lives for the session: RtSubmit's render thread reads the layers
                // after Submit returns, until the next WaitPrevious.
                _projection = Marshal.AllocHGlobal(Marshal.SizeOf<XrCompositionLayerProjection>());
                _projViews = Marshal.AllocHGlobal(2 * Marshal.SizeOf<XrCompositionLayerProjectionView>());
                _layerList = Marshal.AllocHGlobal(MaxLayers * IntPtr.Size);
                _eventBuf = Marshal.AllocHGlobal(4016);
                BuildRig(gameCam);
                VRModCore.Log($"[MimesisVR] OpenXR session created: {_w}x{_h} per eye, {(RtSubmit.NativeActive ? "render-thread" : "main-thread")} submit.");
                return true;
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] VR start failed:", ex);
                Shutdown();
                return false;
            }
        }

        static bool Ok(XrResult r, string what)
        {
            if (r >= 0) return true;
            VRModCore.LogError($"[MimesisVR] {what} -> {r}");
            return false;
        }

        bool CreateInstance()
        {
            var ext = Marshal.StringToHGlobalAnsi("XR_KHR_D3D11_enable");
            var list = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                Marshal.WriteIntPtr(list, ext);
                var ci = new XrInstanceCreateInfo
                {
                    type = XrStructureType.XR_TYPE_INSTANCE_CREATE_INFO,
                    applicationInfo = new XrApplicationInfo
                    {
                        applicationName = "MimesisVR", applicationVersion = 1,
                        engineName = "Unity", engineVersion = 0, apiVersion = XrConst.CURRENT_API_VERSION
                    },
                    enabledExtensionCount = 1, enabledExtensionNames = list
                };
                return Ok(OpenXRAPI.xrCreateInstance(in ci, out _instance), "xrCreateInstance (no OpenXR runtime, or no D3D11 support)");
            }
            finally { Marshal.FreeHGlobal(list); Marshal.FreeHGlobal(ext); }
        }

        void LogRuntime()
        {
            var p = new XrInstanceProperties { type = XrStructureType.XR_TYPE_INSTANCE_PROPERTIES };
            if (OpenXRAPI.xrGetInstanceProperties == null || OpenXRAPI.xrGetInstanceProperties(_instance, ref p) < 0) return;
            RtSubmit.RuntimeName = p.runtimeName ?? "";
            ulong v = p.runtimeVersion;
            VRModCore.Log($"[MimesisVR] OpenXR runtime: {p.runtimeName} {(v >> 48) & 0xffff}.{(v >> 32) & 0xffff}.{v & 0xffffffff}");
        }

        bool CreateSession()
        {
            var binding = Marshal.AllocHGlobal(Marshal.SizeOf<XrGraphicsBindingD3D11KHR>());
            try
            {
                Marshal.StructureToPtr(new XrGraphicsBindingD3D11KHR { type = XrStructureType.XR_TYPE_GRAPHICS_BINDING_D3D11_KHR, device = _device }, binding, false);
                var ci = new XrSessionCreateInfo { type = XrStructureType.XR_TYPE_SESSION_CREATE_INFO, next = binding, systemId = _system };
                if (!Ok(OpenXRAPI.xrCreateSession(_instance, in ci, out _session), "xrCreateSession")) return false;
            }
            finally { Marshal.FreeHGlobal(binding); }
            // LOCAL: seated/standing origin where the headset started; recentering moves the rig,
            // not this space.
            var si = new XrReferenceSpaceCreateInfo
            {
                type = XrStructureType.XR_TYPE_REFERENCE_SPACE_CREATE_INFO, referenceSpaceType = XrConst.REFERENCE_SPACE_TYPE_LOCAL,
                poseInReferenceSpace = new XrPosef { orientation = new XrQuaternionf { w = 1f } }
            };
            return Ok(OpenXRAPI.xrCreateReferenceSpace(_session, in si, out _space), "xrCreateReferenceSpace");
        }

        bool CreateEyeSwapchains()
        {
            var vc = new XrViewConfigurationView[2];
            for (int i = 0; i < 2; i++) vc[i].type = XrStructureType.XR_TYPE_VIEW_CONFIGURATION_VIEW;
            if (!Ok(OpenXRAPI.xrEnumerateViewConfigurationViews(_instance, _system, XrConst.VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO, 2, out uint n, vc), "xrEnumerateViewConfigurationViews")) return false;
            float scale = EyeScale();
            _w = Mathf.Max(64, Mathf.RoundToInt(vc[0].recommendedImageRectWidth * scale));
            _h = Mathf.Max(64, Mathf.RoundToInt(vc[0].recommendedImageRectHeight * scale));
            for (int e = 0; e < 2; e++)
            {
                var ci = new XrSwapchainCreateInfo
                {
                    type = XrStructureType.XR_TYPE_SWAPCHAIN_CREATE_INFO,
                    usageFlags = XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_COLOR_ATTACHMENT_BIT | XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_TRANSFER_DST_BIT,
                    format = EyeFormat, sampleCount = 1, width = (uint)_w, height = (uint)_h, faceCount = 1, arraySize = 1, mipCount = 1
                };
                if (!Ok(OpenXRAPI.xrCreateSwapchain(_session, in ci, out _eyeSc[e]), "eye xrCreateSwapchain")) return false;
                OpenXRAPI.xrEnumerateSwapchainImages(_eyeSc[e], 0, out uint count, IntPtr.Zero);
                int ss = Marshal.SizeOf<XrSwapchainImageD3D11KHR>();
                IntPtr arr = Marshal.AllocHGlobal((int)count * ss);
                try
                {
                    for (int i = 0; i < count; i++)
                        Marshal.StructureToPtr(new XrSwapchainImageD3D11KHR { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_D3D11_KHR }, arr + i * ss, false);
                    OpenXRAPI.xrEnumerateSwapchainImages(_eyeSc[e], count, out count, arr);
                    for (int i = 0; i < count; i++)
                        _eyeImages[e].Add(Marshal.PtrToStructure<XrSwapchainImageD3D11KHR>(arr + i * ss).texture);
                }
                finally { Marshal.FreeHGlobal(arr); }
            }
            return true;
        }

        void BuildRig(Camera gameCam)
        {
            var go = new GameObject("XrVrRig");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _rig = go.transform;
            for (int i = 0; i < 2; i++)
            {
                // MimesisVrExtras finds the left eye by this name, and the diagnostics skip both.
                var e = new GameObject(i == 0 ? "XrVrCamera_Left" : "XrVrCamera_Right");
                e.transform.SetParent(_rig, false);
                e.transform.localPosition = HeadLocalPos;
                _eyes[i] = e.AddComponent<Camera>();
                // Rendered by hand with Render(), once per frame, never by the engine.
                _eyes[i].enabled = false;
            }
            _gameCam = gameCam.transform;
            Follow();
        }

        // --- Frame -----------------------------------------------------------------

        /// <summary>Early in the frame, before the game reads its input.</summary>
        public void Update()
        {
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F10)) RequestRecenter();
            PollEvents();
            _frameOpen = false;
            if (!_running) return;
            if (RtSubmit.NativeActive)
            {
                // The render thread ended the last frame and began this one; until it is done,
                // nothing here may touch the job.
                RtSubmit.WaitPrevious();
                if (!RtSubmit.ReadyForNextFrame) return;
                if (!RtSubmit.FrameBegun)
                {
                    if (!RtSubmit.Pending) RtSubmit.SubmitBootstrap(_session);
                    return;
                }
                _fs = RtSubmit.LastFrameState;
            }
            else
            {
                var wi = new XrFrameWaitInfo { type = XrStructureType.XR_TYPE_FRAME_WAIT_INFO };
                _fs = new XrFrameState { type = XrStructureType.XR_TYPE_FRAME_STATE };
                if (!OkFrame(OpenXRAPI.xrWaitFrame(_session, in wi, ref _fs), "xrWaitFrame")) return;
                var bi = new XrFrameBeginInfo { type = XrStructureType.XR_TYPE_FRAME_BEGIN_INFO };
                if (!OkFrame(OpenXRAPI.xrBeginFrame(_session, in bi), "xrBeginFrame")) return;
            }
            _frameOpen = true;
            _input?.Sync(_fs.predictedDisplayTime);
            LocateViews();
        }

        int _frameFails;
        bool OkFrame(XrResult r, string what)
        {
            if (r >= 0) return true;
            if (_frameFails++ % 90 == 0) VRModCore.LogWarning($"[MimesisVR] {what} -> {r}");
            return false;
        }

        void LocateViews()
        {
            var li = new XrViewLocateInfo
            {
                type = XrStructureType.XR_TYPE_VIEW_LOCATE_INFO, viewConfigurationType = XrConst.VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO,
                displayTime = _fs.predictedDisplayTime, space = _space
            };
            var vs = new XrViewState { type = XrStructureType.XR_TYPE_VIEW_STATE };
            for (int i = 0; i < 2; i++) _views[i].type = XrStructureType.XR_TYPE_VIEW;
            var r = OpenXRAPI.xrLocateViews(_session, in li, ref vs, 2, out uint n, _views);
            const ulong need = XrConst.ORIENTATION_VALID | XrConst.POSITION_VALID;
            _viewsValid = r == XrResult.XR_SUCCESS && n == 2 && (vs.viewStateFlags & need) == need;
            HeadValid = _viewsValid;
            if (!_viewsValid) return;
            // The head is midway between the eyes, turned as the eyes are.
            var l = XrControllerInput.ToUnity(_views[0].pose.position);
            var rr = XrControllerInput.ToUnity(_views[1].pose.position);
            HeadLocalPos = (l + rr) * 0.5f;
            HeadLocalRot = XrControllerInput.ToUnity(_views[0].pose.orientation);
            for (int i = 0; i < 2; i++)
                _eyes[i].transform.SetLocalPositionAndRotation(i == 0 ? l : rr, XrControllerInput.ToUnity(_views[i].pose.orientation));
        }

        /// <summary>
        /// Session state drives the frame: frames run only between READY (begin) and STOPPING
        /// (end), as OpenXR requires.
        /// </summary>
        void PollEvents()
        {
            for (int guard = 0; guard < 32; guard++)
            {
                Marshal.WriteInt32(_eventBuf, 0, (int)XrStructureType.XR_TYPE_EVENT_DATA_BUFFER);
                Marshal.WriteIntPtr(_eventBuf, 8, IntPtr.Zero);
                if (OpenXRAPI.xrPollEvent(_instance, _eventBuf) != XrResult.XR_SUCCESS) return;
                var type = (XrStructureType)Marshal.ReadInt32(_eventBuf, 0);
                if (type == XrStructureType.XR_TYPE_EVENT_DATA_INSTANCE_LOSS_PENDING)
                {
                    VRModCore.LogWarning("[MimesisVR] OpenXR instance is going away; VR stops.");
                    EndSession();
                    continue;
                }
                if (type != XrStructureType.XR_TYPE_EVENT_DATA_SESSION_STATE_CHANGED) continue;
                // XrEventDataSessionStateChanged: session at 16, state at 24.
                var state = (XrSessionState)Marshal.ReadInt32(_eventBuf, 24);
                VRModCore.Log("[MimesisVR] Session state: " + state.ToString().Substring("XR_SESSION_STATE_".Length));
                if (state == XrSessionState.XR_SESSION_STATE_READY && !_running)
                {
                    var bi = new XrSessionBeginInfo { type = XrStructureType.XR_TYPE_SESSION_BEGIN_INFO, primaryViewConfigurationType = XrConst.VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO };
                    _running = Ok(OpenXRAPI.xrBeginSession(_session, in bi), "xrBeginSession");
                    if (_running) VRModCore.Log("[MimesisVR] Session running.");
                }
                else if (state == XrSessionState.XR_SESSION_STATE_STOPPING || state == XrSessionState.XR_SESSION_STATE_LOSS_PENDING
                         || state == XrSessionState.XR_SESSION_STATE_EXITING)
                    EndSession();
            }
        }

        void EndSession()
        {
            if (!_running) return;
            _running = false;
            _frameOpen = false;
            if (_input != null) _input.Ready = false;
            // A render-thread job may still reference this session's frame.
            RtSubmit.WaitPrevious();
            RtSubmit.ResetFrame();
            OpenXRAPI.xrEndSession(_session);
            VRModCore.Log($"[MimesisVR] Session ended after {_frames} frames.");
        }

        /// <summary>Moves the rig after the game placed its camera; also run on demand before poses are read.</summary>
        public void RefollowNow() => Follow();

        public void RequestRecenter() { _recenterPending = true; }

        public void LateUpdate() => Follow();

        void Follow()
        {
            if (_rig == null) return;
            if (_gameCam == null)
            {
                // Scene changes replace the game camera; the rig waits for the new one.
                var m = Camera.main;
                if (m == null) return;
                _gameCam = m.transform;
            }
            if (!_rigYawInit) { _rigYaw = _gameCam.eulerAngles.y; _rigYawInit = true; }
            var rot = Quaternion.Euler(0f, _rigYaw, 0f);
            bool recentered = _recenterPending && HeadValid;
            if (recentered)
            {
                _recenterPending = false;
                // The head's place in the room now maps onto the game camera.
                _recenterHead = HeadLocalPos;
            }
            var anchor = _gameCam.position;
            _rig.SetPositionAndRotation(anchor - rot * _recenterHead, rot);
            if (recentered)
                VRModCore.Log($"[MimesisVR] Recentered on the head at {HeadLocalPos.ToString("F3")} in the room; eyes at {_eyes[0].transform.localPosition.ToString("F3")} / {_eyes[1].transform.localPosition.ToString("F3")}; " +
                              $"head now at {_rig.TransformPoint(HeadLocalPos).ToString("F2")}, game camera at {anchor.ToString("F2")}.");
        }

        /// <summary>End of the frame: eyes rendered, copied and submitted with their layers.</summary>
        public void EndOfFrame()
        {
            if (!_frameOpen) return;
            _frameOpen = false;
            uint count = 0;
            try
            {
                Follow();
                if (_fs.shouldRender != 0 && _viewsValid && _gameCam != null)
                {
                    RenderEyes();
                    if (CopyEyes()) Marshal.WriteIntPtr(_layerList, (int)count++ * IntPtr.Size, WriteProjection());
                }
            }
            catch (Exception ex)
            {
                if (_renderFails++ % 90 == 0) VRModCore.LogError("[MimesisVR] Eye render failed:", ex);
            }
            // The frame is ended even with no layers: every begun frame must be.
            var end = new XrFrameEndInfo
            {
                type = XrStructureType.XR_TYPE_FRAME_END_INFO, displayTime = _fs.predictedDisplayTime,
                environmentBlendMode = XrConst.ENVIRONMENT_BLEND_MODE_OPAQUE, layerCount = count, layers = _layerList
            };
            RtSubmit.Submit(_session, end);
            if (++_frames == 1) VRModCore.Log($"[MimesisVR] First VR frame submitted ({count} layers).");
        }
        int _renderFails;

        void RenderEyes()
        {
            var game = _gameCam.GetComponent<Camera>();
            for (int i = 0; i < 2; i++)
            {
                EnsureEyeTextures(i);
                var cam = _eyes[i];
                if (game != null)
                {
                    cam.clearFlags = game.clearFlags;
                    cam.backgroundColor = game.backgroundColor;
                    cam.cullingMask = game.cullingMask;
                    cam.nearClipPlane = game.nearClipPlane;
                    cam.farClipPlane = game.farClipPlane;
                }
                var f = _views[i].fov;
                float n = cam.nearClipPlane;
                // The eye's own asymmetric frustum from the runtime's tangents.
                var proj = Matrix4x4.Frustum(Mathf.Tan(f.angleLeft) * n, Mathf.Tan(f.angleRight) * n,
                                             Mathf.Tan(f.angleDown) * n, Mathf.Tan(f.angleUp) * n, n, cam.farClipPlane);
                // Unity stores render textures bottom row first on D3D, the compositor reads top
                // row first, so the image is flipped on the way: by a flipped projection (legacy,
                // culling inverted to match) or by a flipped blit after the render.
                if (LegacyFlip)
                {
                    cam.projectionMatrix = Matrix4x4.Scale(new Vector3(1f, -1f, 1f)) * proj;
                    cam.targetTexture = _eyeOut[i];
                    GL.invertCulling = true;
                    try { cam.Render(); } finally { GL.invertCulling = false; }
                }
                else
                {
                    cam.projectionMatrix = proj;
                    cam.targetTexture = _eyeRt[i];
                    cam.Render();
                    Graphics.Blit(_eyeRt[i], _eyeOut[i], new Vector2(1f, -1f), new Vector2(0f, 1f));
                }
            }
        }

        void EnsureEyeTextures(int i)
        {
            int msaa = Msaa;
            if (_eyeRt[i] != null && _eyeRt[i].width == _w && _eyeRt[i].height == _h && _eyeRt[i].antiAliasing == msaa) return;
            if (_eyeRt[i] != null) { _eyeRt[i].Release(); UnityEngine.Object.Destroy(_eyeRt[i]); }
            if (_eyeOut[i] != null) { _eyeOut[i].Release(); UnityEngine.Object.Destroy(_eyeOut[i]); }
            _eyeRt[i] = new RenderTexture(_w, _h, 24, GraphicsFormat.B8G8R8A8_SRGB) { antiAliasing = msaa, name = "MimesisVR_Eye" + i };
            _eyeRt[i].Create();
            _eyeOut[i] = new RenderTexture(_w, _h, 24, GraphicsFormat.B8G8R8A8_SRGB) { name = "MimesisVR_EyeOut" + i };
            _eyeOut[i].Create();
        }

        /// <summary>Copies each eye into its swapchain; false if an image could not be had.</summary>
        bool CopyEyes()
        {
            for (int i = 0; i < 2; i++)
            {
                var src = _eyeOut[i].GetNativeTexturePtr();
                if (RtSubmit.NativeActive) { RtSubmit.AddSwapchainCopy(_eyeSc[i], _eyeImages[i], src); continue; }
                var acq = new XrSwapchainImageAcquireInfo { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_ACQUIRE_INFO };
                if (OpenXRAPI.xrAcquireSwapchainImage(_eyeSc[i], in acq, out uint idx) != XrResult.XR_SUCCESS) return false;
                var wi = new XrSwapchainImageWaitInfo { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_WAIT_INFO, timeout = long.MaxValue };
                OpenXRAPI.xrWaitSwapchainImage(_eyeSc[i], in wi);
                RtSubmit.AddCopy(_eyeImages[i][(int)idx], src);
                // Released by RtSubmit after its copy, and so always before xrEndFrame.
                RtSubmit.AddRelease(_eyeSc[i]);
            }
            return true;
        }

        /// <summary>The projection layer with the poses and fovs the eyes were rendered with.</summary>
        IntPtr WriteProjection()
        {
            int vs = Marshal.SizeOf<XrCompositionLayerProjectionView>();
            for (int i = 0; i < 2; i++)
                Marshal.StructureToPtr(new XrCompositionLayerProjectionView
                {
                    type = XrStructureType.XR_TYPE_COMPOSITION_LAYER_PROJECTION_VIEW, pose = _views[i].pose, fov = _views[i].fov,
                    subImage = new XrSwapchainSubImage { swapchain = _eyeSc[i], imageRect = new XrRect2Di { extent = new XrExtent2Di { width = _w, height = _h } } }
                }, _projViews + i * vs, false);
            Marshal.StructureToPtr(new XrCompositionLayerProjection
            {
                type = XrStructureType.XR_TYPE_COMPOSITION_LAYER_PROJECTION, space = _space, viewCount = 2, views = _projViews
            }, _projection, false);
            return _projection;
        }

        // --- Settings read by the core (phase 1: fixed) ------------------------------

        static float EyeScale() => 1f;
        static int Msaa => 1;
        static bool LegacyFlip => false;

        // --- Shutdown ----------------------------------------------------------------

        /// <summary>
        /// Ends the session the way OpenXR asks (request exit, wait for STOPPING, end), then frees
        /// everything in reverse order. Safe after a partial start.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (_running)
                {
                    OpenXRAPI.xrRequestExitSession(_session);
                    PollEvents();
                    EndSession();
                }
                RtSubmit.ResetFrame();
                _input?.Dispose(); _input = null;
                for (int i = 0; i < 2; i++)
                {
                    if (_eyeSc[i] != 0) OpenXRAPI.xrDestroySwapchain(_eyeSc[i]);
                    _eyeSc[i] = 0; _eyeImages[i].Clear();
                    if (_eyeRt[i] != null) { _eyeRt[i].Release(); UnityEngine.Object.Destroy(_eyeRt[i]); _eyeRt[i] = null; }
                    if (_eyeOut[i] != null) { _eyeOut[i].Release(); UnityEngine.Object.Destroy(_eyeOut[i]); _eyeOut[i] = null; }
                }
                if (_space != 0) OpenXRAPI.xrDestroySpace(_space);
                if (_session != 0) OpenXRAPI.xrDestroySession(_session);
                if (_instance != 0) OpenXRAPI.xrDestroyInstance(_instance);
                _space = _session = _instance = 0;
                if (_rig != null) UnityEngine.Object.Destroy(_rig.gameObject);
                _rig = null;
            }
            catch (Exception ex) { VRModCore.LogError("[MimesisVR] VR shutdown error:", ex); }
            foreach (var p in new[] { _projection, _projViews, _layerList, _eventBuf })
                if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            _projection = _projViews = _layerList = _eventBuf = IntPtr.Zero;
        }
    }
}
