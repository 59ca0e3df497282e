/*
 * Drives one OpenXR quad composition layer whose pixels come from a Unity RenderTexture. Each
 * Submit creates or reuses a swapchain matching the texture's size and format, then queues a copy
 * of the texture into the next swapchain image through RtSubmit. It then writes a filled quad
 * struct into unmanaged memory at LayerPtr. The swapchain handle, its image list and its recorded
 * size and format are rebuilt together. A creation failure or exception latches Failed, after
 * which Submit does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Reusable OpenXR composition quad layer, fed by copying a render texture
    /// into its own swapchain.
    /// </summary>
    internal sealed class XrQuadLayer
    {
        /// <summary>
        /// Can be passed in Submit's flags, which are copied unchanged into the quad's layerFlags.
        /// </summary>
        public const ulong FLAG_BLEND_SOURCE_ALPHA = 0x00000002;

        /// <summary>
        /// Allocated once in the constructor, overwritten on each successful Submit, and set to
        /// zero by Dispose.
        /// </summary>
        public IntPtr LayerPtr { get; private set; }
        /// <summary>
        /// Once true it is never cleared, so the layer stays off for the rest of its life.
        /// </summary>
        public bool Failed { get; private set; }

        readonly string _name;
        /// <summary>
        /// Zero means no swapchain exists; _w, _h and _format describe the live one, and _images is
        /// indexed by acquired image index.
        /// </summary>
        ulong _swapchain;
        int _w, _h;
        long _format;
        readonly List<IntPtr> _images = new List<IntPtr>();

        public XrQuadLayer(string name)
        {
            _name = name;
            // The contents stay undefined until the first successful Submit writes the quad.
            LayerPtr = Marshal.AllocHGlobal(Marshal.SizeOf<XrCompositionLayerQuad>());
        }

        bool Ensure(ulong session, long format, int w, int h)
        {
            // A change in any one value forces a rebuild, for example 1024x512 followed by
            // 1024x768.
            if (_swapchain != 0 && _w == w && _h == h && _format == format) return true;
            // Clears _images too, so EnumerateImages appends to an empty list and indices line up
            // with image indices.
            DestroySwapchain();
            var ci = new XrSwapchainCreateInfo
            {
                type = XrStructureType.XR_TYPE_SWAPCHAIN_CREATE_INFO,
                usageFlags = XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_COLOR_ATTACHMENT_BIT |
                             XrSwapchainUsageFlags.XR_SWAPCHAIN_USAGE_SAMPLED_BIT,
                format = format,
                sampleCount = 1u,
                width = (uint)w,
                height = (uint)h,
                faceCount = 1u,
                arraySize = 1u,
                mipCount = 1u
            };
            var r = OpenXRAPI.xrCreateSwapchain(session, in ci, out _swapchain);
            if (r != XrResult.XR_SUCCESS)
            {
                VRModCore.LogError($"[MimesisVR] {_name} swapchain failed: {r}");
                _swapchain = 0;
                return false;
            }
            // Size and format are recorded only after success, so a failed create leaves nothing
            // cached.
            EnumerateImages(_swapchain, _images);
            _w = w; _h = h; _format = format;
            VRModCore.Log($"[MimesisVR] {_name} swapchain {w}x{h}, {_images.Count} images.");
            return true;
        }

        /// <summary>Adds a new swapchain's D3D11 textures to images, in image index order (the eye swapchains use it too).</summary>
        internal static void EnumerateImages(ulong swapchain, List<IntPtr> images)
        {
            // The first call of the two-call pattern only asks for the image count.
            OpenXRAPI.xrEnumerateSwapchainImages(swapchain, 0, out uint n, IntPtr.Zero);
            int ss = Marshal.SizeOf<XrSwapchainImageD3D11KHR>();
            IntPtr arr = Marshal.AllocHGlobal((int)(n * ss));
            try
            {
                // Each element needs its type set before the runtime will fill it.
                for (int i = 0; i < n; i++)
                    Marshal.StructureToPtr(new XrSwapchainImageD3D11KHR
                    { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_D3D11_KHR }, arr + i * ss, false);
                // n is updated to the count actually written.
                OpenXRAPI.xrEnumerateSwapchainImages(swapchain, n, out n, arr);
                for (int i = 0; i < n; i++)
                    images.Add(Marshal.PtrToStructure<XrSwapchainImageD3D11KHR>(arr + i * ss).texture);
            }
            finally { Marshal.FreeHGlobal(arr); }
        }

        /// <summary>
        /// Queues the copy of src into the swapchain's next image (the eye swapchains use it too);
        /// false if no image could be acquired.
        /// </summary>
        internal static bool CopyInto(ulong swapchain, List<IntPtr> images, IntPtr src)
        {
            // In native mode the whole acquire, copy and release is handed to RtSubmit, and
            // success is reported without an acquire here.
            if (RtSubmit.NativeActive)
            {
                RtSubmit.AddSwapchainCopy(swapchain, images, src);
                return true;
            }
            var acq = new XrSwapchainImageAcquireInfo
            { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_ACQUIRE_INFO };
            if (OpenXRAPI.xrAcquireSwapchainImage(swapchain, in acq, out uint idx) != XrResult.XR_SUCCESS)
                return false;
            var wi = new XrSwapchainImageWaitInfo
            { type = XrStructureType.XR_TYPE_SWAPCHAIN_IMAGE_WAIT_INFO, timeout = long.MaxValue };
            // The infinite timeout blocks until the image is ready to be written.
            OpenXRAPI.xrWaitSwapchainImage(swapchain, in wi);
            RtSubmit.AddCopy(images[(int)idx], src);
            // The release is queued after the copy so the image is returned only once it holds the
            // new frame.
            RtSubmit.AddRelease(swapchain);
            return true;
        }

        /// <summary>
        /// Copy tex into the next swapchain image and patch the layer.
        /// rectW/rectH: show only the top-left (rectW x rectH) region of the image.
        /// </summary>
        public bool Submit(ulong session, ulong space, long format, RenderTexture tex,
                           Vector3 pos, Quaternion rot, Vector2 size, ulong flags,
                           int rectW = 0, int rectH = 0)
        {
            if (Failed || tex == null || !tex.IsCreated()) return false;
            try
            {
                // Only a swapchain creation failure latches Failed.
                if (!Ensure(session, format, tex.width, tex.height)) { Failed = true; return false; }

                // An acquire failure does not latch Failed, so the next frame retries while
                // LayerPtr keeps the previous quad.
                if (!CopyInto(_swapchain, _images, tex.GetNativeTexturePtr())) return false;

                var q = new XrCompositionLayerQuad();
                q.type = XrStructureType.XR_TYPE_COMPOSITION_LAYER_QUAD;
                q.layerFlags = flags;
                q.space = space;
                q.eyeVisibility = XrEyeVisibility.XR_EYE_VISIBILITY_BOTH;
                q.subImage = new XrSwapchainSubImage
                {
                    swapchain = _swapchain,
                    imageRect = new XrRect2Di
                    {
                        offset = new XrOffset2Di { x = 0, y = 0 },
                        extent = new XrExtent2Di
                        {
                            width = rectW > 0 ? Math.Min(rectW, tex.width) : tex.width,
                            height = rectH > 0 ? Math.Min(rectH, tex.height) : tex.height
                        }
                    },
                    imageArrayIndex = 0
                };
                // Negating z converts from Unity's left-handed space to OpenXR's right-handed one.
                // Negating both z and w of the rotation equals negating x and y, since q and -q
                // are the same rotation.
                q.pose = new XrPosef
                {
                    position = new XrVector3f { x = pos.x, y = pos.y, z = -pos.z },
                    orientation = new XrQuaternionf { x = rot.x, y = rot.y, z = -rot.z, w = -rot.w }
                };
                q.size = new XrExtent2Df { width = size.x, height = size.y };
                // No old contents are freed because the struct holds no owned references.
                Marshal.StructureToPtr(q, LayerPtr, false);
                return true;
            }
            catch (Exception ex) { VRModCore.LogError($"[MimesisVR] {_name} layer error:", ex); Failed = true; return false; }
        }

        void DestroySwapchain()
        {
            if (_swapchain != 0)
            {
                // Destroy errors are ignored so the handle is still reset.
                try { OpenXRAPI.xrDestroySwapchain(_swapchain); } catch { }
                _swapchain = 0;
            }
            _images.Clear();
        }

        public void Dispose()
        {
            DestroySwapchain();
            // The zero check makes a second Dispose harmless.
            if (LayerPtr != IntPtr.Zero) { Marshal.FreeHGlobal(LayerPtr); LayerPtr = IntPtr.Zero; }
        }
    }
}
