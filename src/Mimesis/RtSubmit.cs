/*
 * Hands the end of each OpenXR frame to a native helper that runs on Unity's render thread. Init
 * checks the helper's job size, resolves OpenXR entry points and allocates an unmanaged job block
 * plus frame-end-info and frame-state buffers. If any step fails, _native stays false and Submit
 * copies, releases and calls xrEndFrame on the calling thread. With the helper, callers queue
 * swapchain copies, then Submit (or SubmitBootstrap) writes the job fields, clears the done flag
 * and issues a plugin event. WaitPrevious waits for done to turn nonzero, reads results, timings
 * and the new frame state, then clears the block, so only one job is in flight.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Mimesis VR: submit the OpenXR frame from MimesisVRNative.dll on the Unity RENDER THREAD
    /// (CommandBuffer.IssuePluginEventAndData), so the main thread and the VR submit
    /// overlap. Falls back to main-thread submit if the
    /// native dll is missing or its job size mismatches.
    /// </summary>
    internal static class RtSubmit
    {
        private const string Native = "MimesisVRNative";
        /// <summary>
        /// 12 copy records of CopySize bytes take 12 * 56 = 672 bytes, which is exactly where
        /// OffCopyCount begins.
        /// </summary>
        private const int MaxCopies = 12;
        private const int MaxImages = 4;
        // job field offsets
        private const int OffCopyCount   = 672;
        private const int OffStage       = 676;
        private const int OffSession     = 680;
        private const int OffEndInfo     = 688;
        private const int OffDoEnd       = 696;
        private const int OffDone        = 700;
        private const int OffResult      = 704;
        private const int OffSwErr       = 708;
        private const int OffDoWaitBegin = 712;
        private const int OffBeginResult = 716;
        private const int OffFrameState  = 720;
        private const int OffUsCopies    = 728;
        private const int OffUsEnd       = 732;
        private const int OffUsWait      = 736;
        private const int OffUsBegin     = 740;
        /// <summary>
        /// Each copy record holds the swapchain handle at +0, the source pointer at +8, the image
        /// count at +16 and up to four image pointers from +24: 24 + 4 * 8 = 56.
        /// </summary>
        private const int CopySize = 56;
        private const int JobSize = 744;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetInstancePropertiesFn(ulong instance, IntPtr props);

        [DllImport(Native)]
        private static extern int MVR_Init2(IntPtr d3d11Device, IntPtr pfnAcquire, IntPtr pfnWait, IntPtr pfnRelease, IntPtr pfnEndFrame);
        [DllImport(Native)]
        private static extern int MVR_JobSize2();
        [DllImport(Native)]
        private static extern int MVR_SetFrameFuncs(IntPtr pfnWaitFrame, IntPtr pfnBeginFrame);
        [DllImport(Native)]
        private static extern IntPtr MVR_GetRenderEventFunc();

        private static bool _native;
        public static string RuntimeName = "";
        /// <summary>
        /// One command buffer is reused for every submit and cleared before each plugin event is
        /// recorded.
        /// </summary>
        private static readonly CommandBuffer _cb = new CommandBuffer { name = "MimesisVR Submit" };
        private static IntPtr _eventFunc = IntPtr.Zero;
        private static IntPtr _job = IntPtr.Zero;
        private static IntPtr _endInfo = IntPtr.Zero;
        private static IntPtr _frameState = IntPtr.Zero;
        private static bool _frameBegun;
        private static bool _loggedFrameLoop;
        private static XrFrameState _lastFrameState;
        /// <summary>
        /// Counts failed wait/begin results so the warning is logged once per 60 failures.
        /// </summary>
        private static int _beginFails;

        public static nint Shared { get; private set; }
        /// <summary>
        /// Reports false whenever the helper is inactive, so the fallback path never sees a begun
        /// state.
        /// </summary>
        public static bool FrameBegun => _native && _frameBegun;
        public static XrFrameState LastFrameState => _lastFrameState;
        public static void ResetFrame() { _frameBegun = false; }

        [DllImport(Native)]
        private static extern IntPtr MVR_GetShared();
        [DllImport(Native, CharSet = CharSet.Unicode)]
        private static extern int MVR_StartWatchdog(string path);

        public static bool NativeActive => _native;
        public static bool Pending => _pending;

        /// <summary>Native job stage, or -1 when the native helper is not active.</summary>
        public static int NativeStage
        {
            // Reads the stage straight from the shared block without waiting, so the value may
            // change while the render thread works.
            get { return (_native && _job != IntPtr.Zero) ? Marshal.ReadInt32(_job, OffStage) : -1; }
        }

        public static void Init(IntPtr d3d11Device, ulong instance)
        {
            // Any early return or exception below leaves _native false, which selects main-thread
            // submit.
            _native = false;
            try
            {
                int sz = MVR_JobSize2();
                // A different size means the helper uses another job layout and the offsets above
                // would not line up with its fields.
                if (sz != JobSize)
                {
                    VRModCore.LogError("[MimesisVR] Native helper job size mismatch (" + sz + " != " + JobSize + "); using main-thread submit.");
                    return;
                }
                PFN_xrGetInstanceProcAddr gipa = OpenXRNativeLoader.xrGetInstanceProcAddr_ptr_delegate;
                IntPtr pAcquire, pWait, pRelease, pEnd, pWaitFrame, pBeginFrame;
                gipa(instance, "xrAcquireSwapchainImage", out pAcquire);
                gipa(instance, "xrWaitSwapchainImage", out pWait);
                gipa(instance, "xrReleaseSwapchainImage", out pRelease);
                gipa(instance, "xrEndFrame", out pEnd);
                gipa(instance, "xrWaitFrame", out pWaitFrame);
                gipa(instance, "xrBeginFrame", out pBeginFrame);
                LogRuntimeName(instance, gipa);
                if (MVR_Init2(d3d11Device, pAcquire, pWait, pRelease, pEnd) != 1)
                {
                    VRModCore.LogError("[MimesisVR] Native helper init failed; using main-thread submit.");
                    return;
                }
                if (MVR_SetFrameFuncs(pWaitFrame, pBeginFrame) != 1)
                {
                    VRModCore.LogError("[MimesisVR] Native helper: xrWaitFrame/xrBeginFrame not available; using main-thread submit.");
                    return;
                }
                _eventFunc = MVR_GetRenderEventFunc();
                // The buffers are allocated once and kept across repeated Init calls; only a zero
                // pointer triggers allocation.
                if (_job == IntPtr.Zero) _job = Marshal.AllocHGlobal(JobSize);
                if (_endInfo == IntPtr.Zero) _endInfo = Marshal.AllocHGlobal(Marshal.SizeOf<XrFrameEndInfo>());
                if (_frameState == IntPtr.Zero) _frameState = Marshal.AllocHGlobal(Marshal.SizeOf<XrFrameState>());
                // OpenXR requires the type field to be set before xrWaitFrame fills the frame
                // state.
                Marshal.StructureToPtr(new XrFrameState { type = XrStructureType.XR_TYPE_FRAME_STATE }, _frameState, false);
                _frameBegun = false;
                // Clear zeroes the whole block; done is then set to 1 so the block reads as idle
                // before the first submit.
                Clear();
                Marshal.WriteInt32(_job, OffDone, 1);
                // Set only after every required step succeeded. A watchdog failure below just logs
                // a warning and keeps the helper active.
                _native = true;
                VRModCore.Log("[MimesisVR] Render-thread submit via native helper is active (frame loop: wait/begin/end on the render thread).");
                try
                {
                    Shared = MVR_GetShared();
                    MVR_StartWatchdog(Path.Combine(MvrPaths.DataDir, "mimesisvr_watchdog.log"));
                }
                catch (Exception ex) { VRModCore.LogWarning("[MimesisVR] Native watchdog unavailable: " + ex.Message); }
            }
            catch (Exception ex)
            {
                VRModCore.LogWarning("[MimesisVR] Native helper not available (" + ex.GetType().Name + ": " + ex.Message + "); using main-thread submit (needs -force-gfx-direct).");
            }
        }

        private static void LogRuntimeName(ulong instance, PFN_xrGetInstanceProcAddr gipa)
        {
            IntPtr props = IntPtr.Zero;
            try
            {
                gipa(instance, "xrGetInstanceProperties", out IntPtr pfn);
                if (pfn == IntPtr.Zero) return;
                var get = Marshal.GetDelegateForFunctionPointer<GetInstancePropertiesFn>(pfn);
                props = Marshal.AllocHGlobal(256);
                // Zeroing all 256 bytes leaves the next pointer null and the name terminated if
                // the runtime writes fewer bytes.
                for (int i = 0; i < 256; i += 4) Marshal.WriteInt32(props, i, 0);
                Marshal.WriteInt32(props, 0, (int)XrStructureType.XR_TYPE_INSTANCE_PROPERTIES);
                if (get(instance, props) < 0) return;
                // In XrInstanceProperties the type and next pointer fill the first 16 bytes,
                // runtimeVersion is the 64-bit value at 16 and runtimeName starts at 24. The
                // version packs major, minor and patch as 16/16/32 bits, so 0x0001000200000003
                // logs as 1.2.3.
                long ver = Marshal.ReadInt64(props, 8 + 8);
                string name = Marshal.PtrToStringAnsi(props + 8 + 8 + 8);
                RuntimeName = name ?? "";
                VRModCore.Log($"[MimesisVR] OpenXR runtime: {name} {(ver >> 48) & 0xffff}.{(ver >> 32) & 0xffff}.{ver & 0xffffffff}");
            }
            catch (Exception ex) { VRModCore.LogWarning("[MimesisVR] Runtime name unavailable: " + ex.Message); }
            finally { if (props != IntPtr.Zero) Marshal.FreeHGlobal(props); }
        }

        private static void Clear()
        {
            // 744 is a multiple of 4, so the 186 writes cover the block exactly and reset copy
            // count, flags and timings.
            for (int i = 0; i < JobSize; i += 4) Marshal.WriteInt32(_job, i, 0);
            _copies = 0;
        }

        public static void AddSwapchainCopy(ulong swapchain, IList<IntPtr> images, IntPtr src)
        {
            // Dropped without notice when the helper is off, a handle is missing, or 12 records
            // are already queued for this frame.
            if (!_native || swapchain == 0 || src == IntPtr.Zero || images == null || _copies >= MaxCopies) return;
            int off = _copies * CopySize;
            Marshal.WriteInt64(_job, off, (long)swapchain);
            Marshal.WriteIntPtr(_job, off + 8, src);
            // Only the first four image pointers are stored; images beyond that are not visible to
            // the helper.
            int n = Math.Min(images.Count, MaxImages);
            Marshal.WriteInt32(_job, off + 16, n);
            for (int i = 0; i < n; i++) Marshal.WriteIntPtr(_job, off + 24 + i * 8, images[i]);
            _copies++;
        }

        private static readonly List<IntPtr> _fbDst = new List<IntPtr>();
        private static readonly List<IntPtr> _fbSrc = new List<IntPtr>();
        private static readonly List<ulong> _fbRel = new List<ulong>();

        public static void AddCopy(IntPtr dst, IntPtr src)
        {
            // AddCopy and AddRelease feed only the fallback lists and do nothing while the helper
            // is active.
            if (dst == IntPtr.Zero || src == IntPtr.Zero || _native) return;
            _fbDst.Add(dst); _fbSrc.Add(src);
        }

        public static void AddRelease(ulong swapchain)
        {
            if (swapchain == 0 || _native) return;
            _fbRel.Add(swapchain);
        }

        public static void Submit(ulong session, XrFrameEndInfo endInfo)
        {
            if (!_native)
            {
                // fallback: same job semantics on the main thread (blocks, but correct).
                for (int i = 0; i < _fbDst.Count; i++) NativeBridge.DirectCopyResource_Internal(_fbDst[i], _fbSrc[i]);
                var ri = new XrSwapchainImageReleaseInfo { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_RELEASE_INFO };
                // Images are released before xrEndFrame, since OpenXR needs submitted swapchain
                // images released before the frame ends.
                foreach (ulong rel in _fbRel) OpenXRAPI.xrReleaseSwapchainImage(rel, in ri);
                OpenXRAPI.xrEndFrame(session, in endInfo);
                _fbDst.Clear(); _fbSrc.Clear(); _fbRel.Clear();
                return;
            }
            // The end info is copied to unmanaged memory because the render thread reads it after
            // this method returns; only the struct is copied, not the data its layer pointers
            // refer to.
            Marshal.StructureToPtr(endInfo, _endInfo, false);
            Marshal.WriteInt32(_job, OffCopyCount, _copies);
            Marshal.WriteInt64(_job, OffSession, (long)session);
            Marshal.WriteIntPtr(_job, OffEndInfo, _endInfo);
            Marshal.WriteInt32(_job, OffDoEnd, 1);
            // One event both ends this frame and waits for and begins the next one.
            Marshal.WriteInt32(_job, OffDoWaitBegin, 1);
            Marshal.WriteIntPtr(_job, OffFrameState, _frameState);
            // Written last so WaitPrevious blocks until the render thread sets it again. Submit
            // does not check _pending; ReadyForNextFrame tells whether the previous job was
            // collected.
            Marshal.WriteInt32(_job, OffDone, 0);
            _pending = true;
            _cb.Clear();
            // Event id 1 and the job pointer go to the helper's render-event function;
            // ExecuteCommandBuffer queues it for the render thread without waiting.
            _cb.IssuePluginEventAndData(_eventFunc, 1, _job);
            Graphics.ExecuteCommandBuffer(_cb);
        }

        /// <summary>First frame: only xrWaitFrame/xrBeginFrame (no EndFrame, no copies).</summary>
        public static void SubmitBootstrap(ulong session)
        {
            if (!_native || _pending) return;
            // Clear leaves the copy count at 0 and, with DoEnd at 0, the job only waits for and
            // begins a frame.
            Clear();
            Marshal.WriteInt64(_job, OffSession, (long)session);
            Marshal.WriteInt32(_job, OffDoEnd, 0);
            Marshal.WriteInt32(_job, OffDoWaitBegin, 1);
            Marshal.WriteIntPtr(_job, OffFrameState, _frameState);
            Marshal.WriteInt32(_job, OffDone, 0);
            _pending = true;
            _cb.Clear();
            _cb.IssuePluginEventAndData(_eventFunc, 1, _job);
            Graphics.ExecuteCommandBuffer(_cb);
        }

        public static void WaitPrevious(int timeoutMs = 250)
        {
            if (!_native || !_pending) return;
            var sw = Stopwatch.StartNew();
            // Thread.Sleep(0) yields between reads. On timeout the job stays pending and its
            // results stay in place, so the next call waits on the same job.
            while (Marshal.ReadInt32(_job, OffDone) == 0 && sw.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(0);
            bool ok = Marshal.ReadInt32(_job, OffDone) != 0;
            LastWaitMs = (float)sw.Elapsed.TotalMilliseconds;
            if (ok)
            {
                RtCopiesMs  = Marshal.ReadInt32(_job, OffUsCopies) / 1000f;
                RtEndMs     = Marshal.ReadInt32(_job, OffUsEnd) / 1000f;
                RtWaitFrameMs = Marshal.ReadInt32(_job, OffUsWait) / 1000f;
                RtBeginMs   = Marshal.ReadInt32(_job, OffUsBegin) / 1000f;
            }
            if (!ok)
            {
                // Warns on the 1st, 61st, 121st timeout and so on, to keep the log short.
                if ((_timeouts++ % 60) == 0)
                    VRModCore.LogWarning($"[MimesisVR] Render thread did not submit the previous VR frame within {timeoutMs} ms.");
                return;
            }
            int r = Marshal.ReadInt32(_job, OffResult);
            if (r < 0) VRModCore.LogWarning($"[MimesisVR] xrEndFrame (render thread) -> {(XrResult)r}");
            int swErr = Marshal.ReadInt32(_job, OffSwErr);
            if (swErr < 0) VRModCore.LogWarning($"[MimesisVR] swapchain op (render thread) -> {(XrResult)swErr}");
            // The flag is still set because Clear has not run yet; both submit paths set it, so
            // every completed job refreshes the frame state.
            if (Marshal.ReadInt32(_job, OffDoWaitBegin) != 0)
            {
                int br = Marshal.ReadInt32(_job, OffBeginResult);
                // Negative XrResult values are failures, so only a zero or positive result marks
                // the frame as begun.
                _frameBegun = br >= 0;
                if (_frameBegun)
                {
                    _lastFrameState = Marshal.PtrToStructure<XrFrameState>(_frameState);
                    if (!_loggedFrameLoop)
                    {
                        _loggedFrameLoop = true;
                        VRModCore.Log($"[MimesisVR] Frame loop on render thread running (begin -> {(XrResult)br}).");
                    }
                }
                else if ((_beginFails++ % 60) == 0) VRModCore.LogWarning($"[MimesisVR] xrWaitFrame/xrBeginFrame (render thread) -> {(XrResult)br}");
            }
            // Clearing then setting done returns the block to the idle state Init leaves it in,
            // ready for the next submit.
            _pending = false;
            Clear();
            Marshal.WriteInt32(_job, OffDone, 1);
        }

        private static int _copies;
        private static bool _pending;
        private static int _timeouts;
        public static float LastWaitMs;
        public static float RtCopiesMs, RtEndMs, RtWaitFrameMs, RtBeginMs;

        /// <summary>
        /// Always true on the fallback path, which submits synchronously.
        /// </summary>
        public static bool ReadyForNextFrame => !_native || !_pending;
    }
}
