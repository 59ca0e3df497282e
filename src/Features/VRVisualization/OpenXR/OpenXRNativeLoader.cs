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

        /// <summary>
        /// True once the loader answered with xrCreateInstance (OpenXRAPI.Load(0) asks it); a
        /// missing loader is logged and leaves VR off.
        /// </summary>
        public static bool Load()
        {
            try
            {
                xrGetInstanceProcAddr_ptr_delegate = GetInstanceProcAddr;
                // The first call into the library is where a missing one throws.
                OpenXRAPI.Load(0);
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
