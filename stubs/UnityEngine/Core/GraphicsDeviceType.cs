// Stand-in for UnityEngine.Rendering.GraphicsDeviceType (only the values the launcher can choose).
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Vulkan = 21 }
}
