using System;
using System.Runtime.InteropServices;
using UnityVRMod.Core;

namespace UnityVRMod.Features.VRVisualization.OpenXR
{
    /// <summary>XRAPI_CALL is stdcall on Windows; the name is an ANSI C string.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate XrResult PFN_xrGetInstanceProcAddr(ulong instance, [MarshalAs(UnmanagedType.LPStr)] string name, out IntPtr function);

    /// <summary>
    /// The OpenXR loader's one entry point. Everything else, including xrCreateInstance, is
    /// fetched through it, so only this symbol has to be exported by the loader.
    /// </summary>
    internal static class OpenXRNativeLoader
    {
        [DllImport("openxr_loader", EntryPoint = "xrGetInstanceProcAddr", CallingConvention = CallingConvention.StdCall)]
        private static extern XrResult GetInstanceProcAddr(ulong instance, [MarshalAs(UnmanagedType.LPStr)] string name, out IntPtr function);

        public static PFN_xrGetInstanceProcAddr xrGetInstanceProcAddr_ptr_delegate;

        /// <summary>True once the loader answered; a missing loader is logged and leaves VR off.</summary>
        public static bool Load()
        {
            if (xrGetInstanceProcAddr_ptr_delegate != null) return true;
            try
            {
                // Asking for xrCreateInstance with no instance is the cheapest call that proves
                // the library and its export are there.
                GetInstanceProcAddr(0, "xrCreateInstance", out IntPtr fn);
                if (fn == IntPtr.Zero) { VRModCore.LogError("[MimesisVR] OpenXR loader has no xrCreateInstance."); return false; }
                xrGetInstanceProcAddr_ptr_delegate = GetInstanceProcAddr;
                return true;
            }
            catch (Exception ex)
            {
                VRModCore.LogError("[MimesisVR] OpenXR loader (openxr_loader) not available:", ex);
                return false;
            }
        }
    }
}
