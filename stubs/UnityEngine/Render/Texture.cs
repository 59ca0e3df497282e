// Plain stand-in for Unity's textures (Texture, Texture2D, RenderTexture and their enums): sizes and flags kept, no GPU.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default = 0, sRGB = 2 }

    public partial class Texture : Object
    {
        static long s_nextPtr = 0x10000;
        IntPtr _ptr;

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public int anisoLevel { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // A fake, never dereferenced, unique per texture: the VR core hands it to the copy helper.
        public IntPtr GetNativeTexturePtr()
        {
            if (_ptr == IntPtr.Zero) _ptr = new IntPtr(Interlocked.Add(ref s_nextPtr, 0x100));
            return _ptr;
        }
    }

    public sealed partial class Texture2D : Texture
    {
        static Texture2D s_white;
        Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixels = new Color32[Math.Max(0, width * height)];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < s_white._pixels.Length; i++) s_white._pixels[i] = new Color32(255, 255, 255, 255);
                }
                return s_white;
            }
        }

        /// <summary>
        /// Does nothing; in Unity Apply uploads the changed pixels to the GPU, while here only the
        /// CPU array that GetPixels32 returns exists.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Leaves the pixels unchanged, unlike Unity, which copies the rectangle from the active
        /// render target into this texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here, while Unity clamps or repeats them
            // by the wrap mode.
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            _pixels[y * width + x] = new Color32(To8(color.r), To8(color.g), To8(color.b), To8(color.a));
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length) throw new ArgumentException("Array size must be width*height");
            Array.Copy(colors, _pixels, colors.Length);
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        static byte To8(float v) => (byte)Math.Round(Math.Min(1f, Math.Max(0f, v)) * 255f);
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits)
        {
            this.width = width; this.height = height; graphicsFormat = colorFormat;
            this.depthBufferBits = depthBufferBits; msaaSamples = 1;
        }

        public int width { get; set; }
        public int height { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
    }

    public partial class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        bool _created;

        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; graphicsFormat = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, FromFormat(format, RenderTextureReadWrite.Default)) { }

        public RenderTexture(RenderTextureDescriptor desc)
            : this(desc.width, desc.height, desc.depthBufferBits, desc.graphicsFormat) { }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        public bool Create() { _created = true; return true; }
        public bool IsCreated() => _created;
        public void Release() { _created = false; }
        public void GenerateMips() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var f = FromFormat(format, readWrite);
            // Reuse is matched on size, depth and format only, and a released texture stays in the
            // pool for good; Unity also matches settings such as anti-aliasing and destroys
            // temporaries left unused for a few frames.
            for (int i = 0; i < s_pool.Count; i++)
            {
                var rt = s_pool[i];
                if (rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.graphicsFormat == f)
                {
                    s_pool.RemoveAt(i);
                    return rt;
                }
            }
            var n = new RenderTexture(width, height, depthBuffer, f) { name = "TempBuffer" };
            n.Create();
            return n;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_pool.Contains(temp)) s_pool.Add(temp);
        }

        static GraphicsFormat FromFormat(RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => readWrite == RenderTextureReadWrite.sRGB ? GraphicsFormat.R8G8B8A8_SRGB : GraphicsFormat.R8G8B8A8_UNorm;
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB, R8G8B8A8_UNorm, B8G8R8A8_SRGB, B8G8R8A8_UNorm }
}
