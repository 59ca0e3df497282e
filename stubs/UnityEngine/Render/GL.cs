// Plain stand-in for Unity's immediate drawing (GL, Graphics, ScreenCapture) and RenderSettings: no-ops that keep their state.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode { ExponentialSquared = 3 }

    public static partial class GL
    {
        public const int TRIANGLES = 4;
        public const int QUADS = 7;

        static readonly Stack<(Matrix4x4 modelview, Matrix4x4 projection)> s_stack = new Stack<(Matrix4x4, Matrix4x4)>();
        static Matrix4x4 s_projection = Matrix4x4.identity;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() => s_stack.Push((modelview, s_projection));

        public static void PopMatrix()
        {
            if (s_stack.Count > 0) (modelview, s_projection) = s_stack.Pop();
        }

        /// <summary>
        /// In this stub the arguments are ignored and the projection saved by PushMatrix stays as
        /// it was, whereas Unity loads a pixel-space orthographic projection built from left,
        /// right, bottom and top.
        /// </summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) => s_projection = mat;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        static bool s_window;

        // A null target is the game window (the monitor); the first picture put there is logged.
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (dest == null && !s_window) { s_window = true; System.Console.WriteLine($"[window] first picture: {source?.width}x{source?.height}"); }
        }
        public static void CopyTexture(Texture src, Texture dst) { }
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static partial class ScreenCapture
    {
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) { }
    }

    public static partial class RenderSettings
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static bool fog { get; set; }
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
    }
}
