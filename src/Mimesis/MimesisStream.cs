using System;
using System.Collections.Generic;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Shows the game's interface render textures (watch screen, wrist device) in VR.
    /// Corners mode: each interface texture is copied into a stable RenderTexture as it's rendered and
    /// drawn as a flat overlay near the bottom edge of the screen while the copy is fresh.
    /// World-space mode: interface quads added each frame (in rig-local space) are drawn into each eye.
    /// </summary>
    internal static class MimesisStream
    {
        /// <summary>0 — off, 1 — corners, 2 — world space.</summary>
        public static int Mode = 1;
        /// <summary>Corner widget height as a fraction of the screen height.</summary>
        public static float CornerSize = 0.2f;

        /// <summary>
        /// When this is false the Copy methods return early, so no copies are made while corners
        /// are not shown.
        /// </summary>
        public static bool WantCorners => Mode == 1 && MimesisVrExtras.Mirror && MimesisInput.VrActive;

        public static RenderTexture WatchCopy, WristCopy;
        public static int WristW, WristH;
        static Material _mat;
        static readonly List<Quad> _quads = new List<Quad>();
        /// <summary>
        /// Starting at 99 keeps anything from drawing before the first copy. A copy is drawn only
        /// while its age is under 0.5.
        /// </summary>
        public static float WatchAge = 99f, WristAge = 99f;

        private struct Quad
        {
            public RenderTexture Tex;
            public Vector3 Pos;
            public Quaternion Rot;
            public Vector2 Size;
            /// <summary>
            /// Used area of Tex in pixels, which can be smaller than the texture.
            /// </summary>
            public int W, H;
        }

        /// <summary>
        /// Must run each frame before Add, otherwise quads pile up across frames.
        /// </summary>
        public static void BeginFrame() { _quads.Clear(); }

        /// <summary>World space: an interface quad (in rig-local space) is drawn in both eyes.</summary>
        public static void Add(RenderTexture tex, Vector3 pos, Quaternion rot, Vector2 size, int w = 0, int h = 0)
        {
            if (Mode != 2 || tex == null) return;
            // A w or h of 0 means the full texture size.
            _quads.Add(new Quad { Tex = tex, Pos = pos, Rot = rot, Size = size, W = w > 0 ? w : tex.width, H = h > 0 ? h : tex.height });
        }

        public static void CopyWatch(RenderTexture src)
        {
            if (!WantCorners || src == null || !src.IsCreated()) return;
            // Graphics.CopyTexture needs matching size and format, so the copy is recreated
            // whenever either changes.
            WatchCopy = Same(WatchCopy, src);
            Graphics.CopyTexture(src, WatchCopy);
            WatchAge = 0f;
        }

        public static void CopyWrist(RenderTexture src, int w, int h)
        {
            if (!WantCorners || src == null || !src.IsCreated()) return;
            WristCopy = Same(WristCopy, src);
            Graphics.CopyTexture(src, WristCopy);
            // WristW and WristH are the used area of the source and may be smaller than the
            // texture.
            WristW = w; WristH = h; WristAge = 0f;
        }

        private static RenderTexture Same(RenderTexture rt, RenderTexture like)
        {
            if (rt != null && rt.width == like.width && rt.height == like.height && rt.graphicsFormat == like.graphicsFormat && rt.IsCreated()) return rt;
            // The old copy is released and destroyed before it is replaced, so it is not leaked.
            if (rt != null) { rt.Release(); UnityEngine.Object.Destroy(rt); }
            rt = new RenderTexture(like.width, like.height, 0, like.graphicsFormat) { filterMode = FilterMode.Bilinear };
            rt.Create();
            return rt;
        }

        private static Material Mat()
        {
            // One material is shared by all draws, and mainTexture is reassigned before each
            // SetPass.
            if (_mat == null) _mat = new Material(Shader.Find("UI/Default")) { name = "MimesisVR_Stream" };
            return _mat;
        }

        /// <summary>Called after the scene has been rendered for an eye; draws the interface overlay.</summary>
        public static void Draw(Camera eye, Transform rig, Vector2 blitScale)
        {
            if (Mode == 0) return;
            // The first exception turns the stream off (Mode = 0), so it is not retried on every
            // eye.
            try
            {
                RenderTexture.active = null; // clear depth so the overlay draws over the scene
                // Only depth is cleared and the colour is kept, so the scene stays visible under
                // the overlay.
                GL.Clear(true, false, Color.clear);
                if (Mode == 1) DrawCorners();
                else if (eye != null && rig != null) DrawWorld(eye, rig, blitScale);
            }
            catch (Exception e)
            { VRModCore.LogError("[MimesisVR] Stream interface failed, off:", e); Mode = 0; }
            // Ages grow on every Draw call. If Draw runs once per eye, each frame adds its delta
            // once per eye.
            WatchAge += Time.unscaledDeltaTime;
            WristAge += Time.unscaledDeltaTime;
        }

        private static void DrawCorners()
        {
            float H = Screen.height, W = Screen.width;
            float margin = H * 0.025f;
            GL.PushMatrix();
            // Top is y = 0, so "H - margin - h" puts the bottom edge one margin above the screen
            // bottom.
            GL.LoadPixelMatrix(0, W, H, 0);
            if (WatchCopy != null && WatchAge < 0.5f)
            {
                // On a 1080-pixel screen with CornerSize 0.2, the margin is 27 and the watch is
                // 216 pixels tall, in the left corner.
                float h = H * CornerSize;
                float w = h * WatchCopy.width / Mathf.Max(1f, WatchCopy.height); // keep the texture's aspect ratio
                Rect2D(WatchCopy, new Rect(margin, H - margin - h, w, h), 1f, 1f);
            }
            if (WristCopy != null && WristAge < 0.5f && WristW > 0 && WristH > 0)
            {
                // The wrist screen is 80% of the corner height and centred horizontally. Its width
                // is capped at 60% of the screen width, with the height cut to keep the aspect
                // ratio. For example, on a 1000x1000 screen a 5:1 image of 800x160 becomes
                // 600x120.
                float h = H * CornerSize * 0.8f;
                float w = h * WristW / WristH;
                if (w > W * 0.6f) { w = W * 0.6f; h = w * WristH / WristW; }
                // The texture coordinates stop at the used fraction, so only WristW x WristH of
                // the copy is sampled.
                Rect2D(WristCopy, new Rect((W - w) * 0.5f, H - margin - h, w, h), WristW / (float)WristCopy.width, WristH / (float)WristCopy.height);
            }
            GL.PopMatrix();
        }

        private static void Rect2D(Texture tex, Rect r, float u1, float v1)
        {
            var m = Mat();
            m.mainTexture = tex;
            m.SetPass(0);
            GL.Begin(GL.QUADS);
            GL.Color(Color.white);
            GL.TexCoord2(0, 0); GL.Vertex3(r.xMin, r.yMin, 0);
            GL.TexCoord2(u1, 0); GL.Vertex3(r.xMax, r.yMin, 0);
            GL.TexCoord2(u1, v1); GL.Vertex3(r.xMax, r.yMax, 0);
            GL.TexCoord2(0, v1); GL.Vertex3(r.xMin, r.yMax, 0);
            GL.End();
        }

        private static void DrawWorld(Camera eye, Transform rig, Vector2 blitScale)
        {
            if (_quads.Count == 0) return;
            // Undo the blit scale in the projection so the quads line up with the scaled eye image.
            var proj = Matrix4x4.Scale(new Vector3(1f / Mathf.Max(0.01f, blitScale.x), 1f / Mathf.Max(0.01f, blitScale.y), 1f)) * eye.projectionMatrix;
            GL.PushMatrix();
            GL.LoadProjectionMatrix(proj);
            // Quad positions are rig-local, so the modelview goes rig to world to eye.
            GL.modelview = eye.worldToCameraMatrix * rig.localToWorldMatrix;
            var m = Mat();
            foreach (var q in _quads)
            {
                if (q.Tex == null || !q.Tex.IsCreated()) continue;
                m.mainTexture = q.Tex;
                m.SetPass(0);
                // Samples only the used W x H area of the texture.
                float u = (float)q.W / q.Tex.width, v = (float)q.H / q.Tex.height;
                // Half extents along the quad's own axes; Size is the full width and height in rig
                // units.
                var x = q.Rot * new Vector3(q.Size.x * 0.5f, 0, 0);
                var y = q.Rot * new Vector3(0, q.Size.y * 0.5f, 0);
                GL.Begin(GL.QUADS);
                GL.Color(Color.white);
                GL.TexCoord2(0, 0); GL.Vertex(q.Pos - x + y);
                GL.TexCoord2(u, 0); GL.Vertex(q.Pos + x + y);
                GL.TexCoord2(u, v); GL.Vertex(q.Pos + x - y);
                GL.TexCoord2(0, v); GL.Vertex(q.Pos - x - y);
                GL.End();
            }
            GL.PopMatrix();
        }
    }
}
