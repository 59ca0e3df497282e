using System;
using System.Runtime.InteropServices;

namespace UnityVRMod.Features.VRVisualization.OpenXR
{
    /// <summary>
    /// UnityGraphicsHelper, the native plugin that hands out Unity's ID3D11Device (the session's
    /// graphics binding needs it) and copies a texture with an immediate CopyResource (RtSubmit's
    /// main-thread path, which is why that path needs -force-gfx-direct).
    /// </summary>
    internal static class NativeBridge
    {
        [DllImport("UnityGraphicsHelper")]
        public static extern IntPtr GetD3D11Device_Internal();

        [DllImport("UnityGraphicsHelper")]
        public static extern void DirectCopyResource_Internal(IntPtr dst, IntPtr src);
    }
}
