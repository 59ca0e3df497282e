// Stand-in for the Unity members the VR camera core calls that the other stand-in files do not have:
// plain state, and Matrix4x4.Frustum with real glFrustum math (the eye cameras' projection is read back).
namespace UnityEngine
{
    public partial struct Matrix4x4
    {
        public static Matrix4x4 Frustum(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            var m = new Matrix4x4();
            m.m00 = 2f * zNear / (right - left);
            m.m02 = (right + left) / (right - left);
            m.m11 = 2f * zNear / (top - bottom);
            m.m12 = (top + bottom) / (top - bottom);
            m.m22 = -(zFar + zNear) / (zFar - zNear);
            m.m23 = -2f * zFar * zNear / (zFar - zNear);
            m.m32 = -1f;
            return m;
        }
    }

    public static partial class GL
    {
        public static bool invertCulling { get; set; }
    }

    public partial class RenderTexture
    {
        public int antiAliasing { get; set; } = 1;
    }
}
