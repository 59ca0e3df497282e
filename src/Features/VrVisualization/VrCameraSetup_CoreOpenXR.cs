using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering.Universal;
using UnityVRMod.Core;
using UnityVRMod.Features.Util;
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

        ulong _instance, _session, _space;
        bool _running, _frameOpen;
        XrControllerInput _input;
        XrFrameState _fs;
        readonly ulong[] _eyeSc = new ulong[2];
        readonly List<IntPtr>[] _eyeImages = { new List<IntPtr>(), new List<IntPtr>() };
        int _w, _h;
        // The runtime fills in all but type, so type is set once.
        readonly XrView[] _views = { new XrView { type = XrStructureType.XR_TYPE_VIEW }, new XrView { type = XrStructureType.XR_TYPE_VIEW } };
        bool _viewsValid;
        IntPtr _eventBuf, _projection, _projViews, _layerList;
        const int MaxLayers = 16;
        int _frames;

        Transform _rig;
        Camera _gameCam;
        readonly Camera[] _eyes = new Camera[2];
        // _eyeRt is what the camera renders into, _eyeOut the flipped copy the swapchain gets.
        readonly RenderTexture[] _eyeRt = new RenderTexture[2], _eyeOut = new RenderTexture[2];
        Vector3 _recenterHead = new Vector3(0f, 1.6f, 0f);
        bool _recenterPending = true;
        int _recW, _recH;
        // One quad layer per overlay, by name, made on first use.
        readonly Dictionary<string, XrQuadLayer> _quads = new Dictionary<string, XrQuadLayer>();
        uint _layerCount;

        // --- Start ---------------------------------------------------------------

        /// <summary>Everything up to the first frame; a failure is logged and undone, and VR stays off.</summary>
        public bool Start(Camera gameCam)
        {
            try
            {
                if (Open(gameCam)) return true;
            }
            catch (Exception ex) { VRModCore.LogError("[MimesisVR] VR start failed:", ex); }
            Shutdown();
            return false;
        }

        bool Open(Camera gameCam)
        {
            if (!OpenXRNativeLoader.Load() || !CreateInstance()) return false;
            OpenXRAPI.Load(_instance);
            var gi = new XrSystemGetInfo { type = XrStructureType.XR_TYPE_SYSTEM_GET_INFO, formFactor = XrConst.FORM_FACTOR_HEAD_MOUNTED_DISPLAY };
            if (!Ok(OpenXRAPI.xrGetSystem(_instance, in gi, out ulong system), "xrGetSystem (is the headset on?)")) return false;
            // The runtime refuses a session unless its requirements were asked for first.
            var req = new XrGraphicsRequirementsD3D11KHR { type = XrStructureType.XR_TYPE_GRAPHICS_REQUIREMENTS_D3D11_KHR };
            if (!Ok(OpenXRAPI.xrGetD3D11GraphicsRequirementsKHR(_instance, system, ref req), "xrGetD3D11GraphicsRequirementsKHR")) return false;
            IntPtr device = NativeBridge.GetD3D11Device_Internal();
            if (device == IntPtr.Zero) { VRModCore.LogError("[MimesisVR] No D3D11 device from UnityGraphicsHelper; VR off."); return false; }
            if (!CreateSession(system, device) || !CreateEyeSwapchains(system)) return false;
            _input = new XrControllerInput(_instance, _session, _space);
            MimesisInput.Controllers = _input;
            RtSubmit.Init(device, _instance);
            // RtSubmit logs the runtime itself, unless its helper was missing.
            if (RtSubmit.RuntimeName == "") LogRuntime();
            // Layer memory lives for the session: RtSubmit's render thread reads the layers
            // after Submit returns, until the next WaitPrevious.
            _projection = Marshal.AllocHGlobal(Marshal.SizeOf<XrCompositionLayerProjection>());
            _projViews = Marshal.AllocHGlobal(2 * Marshal.SizeOf<XrCompositionLayerProjectionView>());
            _layerList = Marshal.AllocHGlobal(MaxLayers * IntPtr.Size);
            _eventBuf = Marshal.AllocHGlobal(4016);
            BuildRig(gameCam);
            MimesisInput.VrActive = true;
            VRModCore.Log($"[MimesisVR] OpenXR session created: {_w}x{_h} per eye, {(RtSubmit.NativeActive ? "render-thread" : "main-thread")} submit.");
            return true;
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
            if (OpenXRAPI.xrGetInstanceProperties(_instance, ref p) < 0) return;
            ulong v = p.runtimeVersion;
            VRModCore.Log($"[MimesisVR] OpenXR runtime: {p.runtimeName} {(v >> 48) & 0xffff}.{(v >> 32) & 0xffff}.{v & 0xffffffff}");
        }

        bool CreateSession(ulong system, IntPtr device)
        {
            var binding = Marshal.AllocHGlobal(Marshal.SizeOf<XrGraphicsBindingD3D11KHR>());
            try
            {
                Marshal.StructureToPtr(new XrGraphicsBindingD3D11KHR { type = XrStructureType.XR_TYPE_GRAPHICS_BINDING_D3D11_KHR, device = device }, binding, false);
                var ci = new XrSessionCreateInfo { type = XrStructureType.XR_TYPE_SESSION_CREATE_INFO, next = binding, systemId = system };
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

        bool CreateEyeSwapchains(ulong system)
        {
            var vc = new XrViewConfigurationView[2];
            for (int i = 0; i < 2; i++) vc[i].type = XrStructureType.XR_TYPE_VIEW_CONFIGURATION_VIEW;
            if (!Ok(OpenXRAPI.xrEnumerateViewConfigurationViews(_instance, system, XrConst.VIEW_CONFIGURATION_TYPE_PRIMARY_STEREO, 2, out _, vc), "xrEnumerateViewConfigurationViews")) return false;
            _recW = (int)vc[0].recommendedImageRectWidth;
            _recH = (int)vc[0].recommendedImageRectHeight;
            EyeSize(out _w, out _h);
            return MakeEyeSwapchains();
        }

        /// <summary>The recommended size times the render scale setting (which the settings keep in 0.4..1).</summary>
        void EyeSize(out int w, out int h)
        {
            w = Mathf.RoundToInt(_recW * MimesisImage.RenderScale);
            h = Mathf.RoundToInt(_recH * MimesisImage.RenderScale);
        }

        bool MakeEyeSwapchains()
        {
            for (int e = 0; e < 2; e++)
            {
                var ci = new XrSwapchainCreateInfo
                {
                    type = XrStructureType.XR_TYPE_SWAPCHAIN_CREATE_INFO,
                    usageFlags = XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_COLOR_ATTACHMENT_BIT | XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_TRANSFER_DST_BIT,
                    format = EyeFormat, sampleCount = 1, width = (uint)_w, height = (uint)_h, faceCount = 1, arraySize = 1, mipCount = 1
                };
                if (!Ok(OpenXRAPI.xrCreateSwapchain(_session, in ci, out _eyeSc[e]), "eye xrCreateSwapchain")) return false;
                XrQuadLayer.EnumerateImages(_eyeSc[e], _eyeImages[e]);
            }
            return true;
        }

        void DestroyEyeSwapchains()
        {
            for (int i = 0; i < 2; i++)
            {
                if (_eyeSc[i] != 0) OpenXRAPI.xrDestroySwapchain(_eyeSc[i]);
                _eyeSc[i] = 0; _eyeImages[i].Clear();
            }
        }

        /// <summary>
        /// A changed render scale takes effect between frames: no image is acquired then, and on
        /// the native path the render thread finished its job in WaitPrevious.
        /// </summary>
        void ApplyRenderScale()
        {
            EyeSize(out int w, out int h);
            if (w == _w && h == _h) return;
            DestroyEyeSwapchains();
            _w = w; _h = h;
            if (MakeEyeSwapchains()) VRModCore.Log($"[MimesisVR] Eye resolution {_w}x{_h} (render scale {MimesisImage.RenderScale:F2}).");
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
                e.transform.localPosition = MimesisInput.HeadLocalPos;
                _eyes[i] = e.AddComponent<Camera>();
                // Rendered by hand with Render(), once per frame, never by the engine.
                _eyes[i].enabled = false;
            }
            AttachGameCamera(gameCam);
            Follow();
            // Hands, panel and laser hang off the rig; Setup tears down any earlier set first.
            MimesisVrExtras.Setup(_rig);
            // Start runs once per game, so the cameras are dumped once.
            MimesisDiagnostics.DumpCameras(gameCam);
        }

        /// <summary>The game camera stops drawing the VR-only layer (hands, pointer, panel mesh) that the eyes add.</summary>
        void AttachGameCamera(Camera cam)
        {
            _gameCam = cam;
            cam.cullingMask &= ~MimesisVrExtras.VrOnlyLayerMask;
            MimesisInput.GameCamera = cam.transform;
        }

        // --- Frame -----------------------------------------------------------------

        /// <summary>Early in the frame, before the game reads its input.</summary>
        public void Update()
        {
            if (UniverseLib.Input.InputManager.GetKeyDown(KeyCode.F10)) RequestRecenter();
            PollEvents();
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
            MimesisPerf.PeriodMs = _fs.predictedDisplayPeriod / 1e6f;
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
            var r = OpenXRAPI.xrLocateViews(_session, in li, ref vs, 2, out uint n, _views);
            const ulong need = XrConst.ORIENTATION_VALID | XrConst.POSITION_VALID;
            _viewsValid = r == XrResult.XR_SUCCESS && n == 2 && (vs.viewStateFlags & need) == need;
            MimesisInput.HeadValid = _viewsValid;
            if (!_viewsValid) return;
            // The head is midway between the eyes, turned as the eyes are.
            var leftPos = XrControllerInput.ToUnity(_views[0].pose.position);
            var rightPos = XrControllerInput.ToUnity(_views[1].pose.position);
            MimesisInput.HeadLocalPos = (leftPos + rightPos) * 0.5f;
            MimesisInput.HeadLocalRot = XrControllerInput.ToUnity(_views[0].pose.orientation);
            // The game turns the body to this in its RotateByInput postfix, before LateUpdate.
            MimesisInput.HeadWorldRot = Quaternion.Euler(0f, MimesisInput.RigYaw, 0f) * MimesisInput.HeadLocalRot;
            for (int i = 0; i < 2; i++)
                _eyes[i].transform.SetLocalPositionAndRotation(i == 0 ? leftPos : rightPos, XrControllerInput.ToUnity(_views[i].pose.orientation));
        }

        /// <summary>
        /// Session state drives the frame: frames run only between READY (begin) and STOPPING
        /// (end), as OpenXR requires.
        /// </summary>
        void PollEvents()
        {
            while (true)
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

        /// <summary>Moves the rig after the game placed its camera (LateUpdate); also run on demand before poses are read.</summary>
        public void RefollowNow() => Follow();

        public void RequestRecenter() { _recenterPending = true; MimesisVrExtras.RequestPanelReplace(); }

        void Follow()
        {
            if (_rig == null) return;
            if (_gameCam == null)
            {
                // Scene changes replace the game camera; the rig waits for the new one.
                var m = Camera.main;
                if (m == null) return;
                AttachGameCamera(m);
            }
            var cam = _gameCam.transform;
            // The rig keeps only the turning (snap/smooth) as yaw: the body follows the head, so
            // taking the camera's yaw as well would turn the view twice.
            if (!MimesisInput.RigYawInitialized) { MimesisInput.RigYaw = cam.eulerAngles.y; MimesisInput.RigYawInitialized = true; }
            var rot = Quaternion.Euler(0f, MimesisInput.RigYaw, 0f);
            var head = MimesisInput.HeadLocalPos;
            bool recentered = _recenterPending && MimesisInput.HeadValid;
            if (recentered)
            {
                _recenterPending = false;
                // The head's place in the room now maps onto the game camera.
                _recenterHead = head;
            }
            // Room-scale folds what the body walked into the recentre point and asks the body to
            // follow the head; the rig keeps the recentre point on the camera.
            MimesisRoomScale.Step(cam, rot, _rig.lossyScale.x, ref _recenterHead, head);
            var anchor = cam.position + Vector3.up * MimesisSettings.HeightOffset + MimesisHands.EmoteCamOffset;
            _rig.SetPositionAndRotation(anchor - rot * _recenterHead, rot);
            MimesisInput.HeadWorldRot = rot * MimesisInput.HeadLocalRot;
            if (recentered)
                VRModCore.Log($"[MimesisVR] Recentered on the head at {head.ToString("F3")} in the room; eyes at {_eyes[0].transform.localPosition.ToString("F3")} / {_eyes[1].transform.localPosition.ToString("F3")}; " +
                              $"head now at {_rig.TransformPoint(head).ToString("F2")}, game camera at {anchor.ToString("F2")}.");
        }

        /// <summary>End of the frame: eyes rendered, copied and submitted with their layers.</summary>
        public void EndOfFrame()
        {
            if (!_frameOpen) return;
            _frameOpen = false;
            _layerCount = 0;
            bool rendered = false;
            try
            {
                Follow();
                MimesisVrExtras.BeforeEyeRender(this);
                if (_fs.shouldRender != 0 && _viewsValid && _gameCam != null)
                {
                    ApplyRenderScale();
                    MimesisVrExtras.PreEyes(_eyes[0], _eyes[1]);
                    try { RenderEyes(); } finally { MimesisVrExtras.PostEyes(); }
                    rendered = true;
                    if (CopyEyes()) AddLayer(WriteProjection());
                    SubmitQuads();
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
                environmentBlendMode = XrConst.ENVIRONMENT_BLEND_MODE_OPAQUE, layerCount = _layerCount, layers = _layerList
            };
            RtSubmit.Submit(_session, end);
            if (++_frames == 1) VRModCore.Log($"[MimesisVR] First VR frame submitted ({_layerCount} layers).");
            if (rendered)
            {
                // The image as Unity sees it (not the flipped copy), from the eye the setting picks.
                int m = MimesisVrExtras.MirrorRightEye ? 1 : 0;
                MimesisVrExtras.MirrorToScreen(MimesisVrExtras.LegacyFlip ? _eyeOut[m] : _eyeRt[m], _eyes[m], _rig);
            }
        }

        void AddLayer(IntPtr layer)
        {
            if (_layerCount < MaxLayers) Marshal.WriteIntPtr(_layerList, (int)_layerCount++ * IntPtr.Size, layer);
        }

        /// <summary>
        /// One quad layer per overlay the Mimesis files fill, in drawing order (later on top), and
        /// the same quads for the monitor's world view. Poses are rig-local, i.e. in the layer space.
        /// </summary>
        void SubmitQuads()
        {
            const ulong alpha = XrQuadLayer.FLAG_BLEND_SOURCE_ALPHA;
            MimesisStream.BeginFrame();
            Quad("Menu panel", MimesisVrExtras.PanelLayerActive, MimesisVrExtras.PanelOutput, MimesisVrExtras.PanelLocalPos, MimesisVrExtras.PanelLocalRot, MimesisVrExtras.PanelSize, MimesisVrExtras.PanelLayerFlags);
            Quad("HUD", MimesisHud.Active && MimesisHud.OutputReady, MimesisHud.Output, MimesisHud.LocalPos, MimesisHud.LocalRot, MimesisHud.Size, alpha);
            foreach (var s in MimesisHudSegments.All)
            {
                // DrawTex, when set, replaces the cut piece (the own wrist panel); either way only
                // the used corner of the texture is shown.
                bool own = s.DrawTex != null;
                Quad("HUD " + s.Name, s.Active, own ? s.DrawTex : s.Tex, s.LocalPos, s.LocalRot, s.Size, alpha, own ? s.DrawW : s.W, own ? s.DrawH : s.H);
            }
            Quad("Watch screen", MimesisWatches.ScreenActive, MimesisWatches.ScreenTex, MimesisWatches.ScreenPos, MimesisWatches.ScreenRot, MimesisWatches.ScreenSize, alpha);
            Quad("FPS counter", MimesisFps.Active, MimesisFps.Tex, MimesisFps.LocalPos, MimesisFps.LocalRot, MimesisFps.Size, alpha);
            Quad("Settings gear", MimesisSettingsUI.GearActive, MimesisSettingsUI.GearTex, MimesisSettingsUI.GearPos, MimesisSettingsUI.GearRot, MimesisSettingsUI.GearSize, alpha);
            Quad("Settings panel", MimesisSettingsUI.PanelActive, MimesisSettingsUI.RawTex, MimesisSettingsUI.PanelPos, MimesisSettingsUI.PanelRot, MimesisSettingsUI.PanelSize, alpha);
            Quad("Laser", MimesisVrExtras.LaserLayerActive, MimesisVrExtras.LaserTex, MimesisVrExtras.LaserLocalPos, MimesisVrExtras.LaserLocalRot, MimesisVrExtras.LaserSize, alpha);
        }

        void Quad(string name, bool active, RenderTexture tex, Vector3 pos, Quaternion rot, Vector2 size, ulong flags, int w = 0, int h = 0)
        {
            if (!active || tex == null) return;
            MimesisStream.Add(tex, pos, rot, size, w, h);
            if (!_quads.TryGetValue(name, out var q)) _quads[name] = q = new XrQuadLayer(name);
            if (q.Submit(_session, _space, Dxgi(tex.graphicsFormat), tex, pos, rot, size, flags, w, h)) AddLayer(q.LayerPtr);
        }

        /// <summary>The swapchain format that matches a texture's, so the copy is a plain CopyResource.</summary>
        static long Dxgi(GraphicsFormat f)
        {
            switch (f)
            {
                case GraphicsFormat.R8G8B8A8_UNorm: return 28;
                case GraphicsFormat.R8G8B8A8_SRGB: return 29;
                case GraphicsFormat.B8G8R8A8_UNorm: return 87;
                default: return EyeFormat;   // B8G8R8A8_SRGB, what the mod's own textures use
            }
        }
        int _renderFails;

        void RenderEyes()
        {
            var game = _gameCam;
            for (int i = 0; i < 2; i++)
            {
                EnsureEyeTextures(i);
                var cam = _eyes[i];
                cam.clearFlags = game.clearFlags;
                cam.backgroundColor = game.backgroundColor;
                // The eyes add the VR-only layer the game camera leaves out.
                cam.cullingMask = game.cullingMask | MimesisVrExtras.VrOnlyLayerMask;
                cam.nearClipPlane = game.nearClipPlane;
                cam.farClipPlane = MimesisImage.DrawDistance > 0f ? MimesisImage.DrawDistance : game.farClipPlane;
                cam.GetUniversalAdditionalCameraData().renderPostProcessing = MimesisImage.EyePost;
                var f = _views[i].fov;
                float n = cam.nearClipPlane;
                // The eye's own asymmetric frustum from the runtime's tangents.
                var proj = Matrix4x4.Frustum(Mathf.Tan(f.angleLeft) * n, Mathf.Tan(f.angleRight) * n,
                                             Mathf.Tan(f.angleDown) * n, Mathf.Tan(f.angleUp) * n, n, cam.farClipPlane);
                // Unity stores render textures bottom row first on D3D, the compositor reads top
                // row first, so the image is flipped on the way: by a flipped projection (legacy,
                // culling inverted to match) or by a flipped blit after the render.
                if (MimesisVrExtras.LegacyFlip)
                {
                    cam.projectionMatrix = Matrix4x4.Scale(new Vector3(1f, -1f, 1f)) * proj;
                    cam.targetTexture = _eyeOut[i];
                    GL.invertCulling = true;
                    try { cam.Render(); } finally { GL.invertCulling = false; }
                    Composite(_eyeOut[i], f);
                }
                else
                {
                    cam.projectionMatrix = proj;
                    cam.targetTexture = _eyeRt[i];
                    cam.Render();
                    // Composited before the flip: both draw with Unity's top-left pixel origin.
                    Composite(_eyeRt[i], f);
                    Graphics.Blit(_eyeRt[i], _eyeOut[i], new Vector2(1f, -1f), new Vector2(0f, 1f));
                }
            }
        }

        /// <summary>Screen effects and the damage vignette go into each eye image.</summary>
        static void Composite(RenderTexture eye, XrFovf f)
        {
            MimesisHud.CompositeFx(eye, f.angleLeft, f.angleRight, f.angleUp, f.angleDown);
            MimesisWatches.CompositeDamage(eye);
        }

        void EnsureEyeTextures(int i)
        {
            int msaa = MimesisVrExtras.MsaaSamples;
            if (_eyeRt[i] != null && _eyeRt[i].width == _w && _eyeRt[i].height == _h && _eyeRt[i].antiAliasing == msaa) return;
            FreeEyeTextures(i);
            _eyeRt[i] = new RenderTexture(_w, _h, 24, GraphicsFormat.B8G8R8A8_SRGB) { antiAliasing = msaa, name = "MimesisVR_Eye" + i };
            _eyeRt[i].Create();
            _eyeOut[i] = new RenderTexture(_w, _h, 24, GraphicsFormat.B8G8R8A8_SRGB) { name = "MimesisVR_EyeOut" + i };
            _eyeOut[i].Create();
        }

        void FreeEyeTextures(int i)
        {
            if (_eyeRt[i] != null) { _eyeRt[i].Release(); UnityEngine.Object.Destroy(_eyeRt[i]); _eyeRt[i] = null; }
            if (_eyeOut[i] != null) { _eyeOut[i].Release(); UnityEngine.Object.Destroy(_eyeOut[i]); _eyeOut[i] = null; }
        }

        /// <summary>Copies each eye into its swapchain; false if an image could not be had.</summary>
        bool CopyEyes()
        {
            for (int i = 0; i < 2; i++)
                if (!XrQuadLayer.CopyInto(_eyeSc[i], _eyeImages[i], _eyeOut[i].GetNativeTexturePtr())) return false;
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
                MimesisInput.VrActive = false;
                MimesisInput.Controllers = null;
                MimesisVrExtras.Teardown();
                foreach (var q in _quads.Values) q.Dispose();
                _quads.Clear();
                _input?.Dispose(); _input = null;
                DestroyEyeSwapchains();
                for (int i = 0; i < 2; i++) FreeEyeTextures(i);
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
