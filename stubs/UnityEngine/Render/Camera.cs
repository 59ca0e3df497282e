// Plain stand-in for Unity's Camera: plain state, real GL-style projection and view matrices, Render() firing the URP camera events.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed partial class Camera : Behaviour
    {
        // Every camera made, in creation order (Camera.main searches it).
        static readonly List<Camera> s_all = new List<Camera>();

        Matrix4x4? _projection;
        float? _aspect;

        public Camera() { s_all.Add(this); }

        public static Camera main
        {
            get
            {
                s_all.RemoveAll(c => c == null);
                foreach (var c in s_all)
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => _aspect = value;
        }

        // Unity's GL-style perspective from fov/aspect/near/far, unless one was set.
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_projection.HasValue) return _projection.Value;
                float n = nearClipPlane, f = farClipPlane;
                float cot = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                var m = new Matrix4x4();
                m.m00 = cot / aspect;
                m.m11 = cot;
                m.m22 = -(f + n) / (f - n);
                m.m23 = -2f * f * n / (f - n);
                m.m32 = -1f;
                return m;
            }
            set => _projection = value;
        }

        // View space looks down -Z: scale(1,1,-1) * inverse(position, rotation); the transform's scale is ignored.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 p = transform.position, x = r * new Vector3(1f, 0f, 0f), y = r * new Vector3(0f, 1f, 0f), z = r * new Vector3(0f, 0f, 1f);
                var m = new Matrix4x4();
                m.m00 = x.x; m.m01 = x.y; m.m02 = x.z; m.m03 = -Vector3.Dot(x, p);
                m.m10 = y.x; m.m11 = y.y; m.m12 = y.z; m.m13 = -Vector3.Dot(y, p);
                m.m20 = -z.x; m.m21 = -z.y; m.m22 = -z.z; m.m23 = Vector3.Dot(z, p);
                m.m33 = 1f;
                return m;
            }
        }

        // Pixels from the bottom-left of the camera's target; z = distance in front of the camera in world units.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Matrix4x4 v = worldToCameraMatrix, pm = projectionMatrix;
            float vx = v.m00 * position.x + v.m01 * position.y + v.m02 * position.z + v.m03;
            float vy = v.m10 * position.x + v.m11 * position.y + v.m12 * position.z + v.m13;
            float vz = v.m20 * position.x + v.m21 * position.y + v.m22 * position.z + v.m23;
            float cx = pm.m00 * vx + pm.m01 * vy + pm.m02 * vz + pm.m03;
            float cy = pm.m10 * vx + pm.m11 * vy + pm.m12 * vz + pm.m13;
            float cw = pm.m30 * vx + pm.m31 * vy + pm.m32 * vz + pm.m33;
            if (cw == 0f) cw = 1e-7f;
            int fullW = targetTexture != null ? targetTexture.width : Screen.width;
            int fullH = targetTexture != null ? targetTexture.height : Screen.height;
            return new Vector3(rect.x * fullW + (cx / cw + 1f) * 0.5f * pixelWidth, rect.y * fullH + (cy / cw + 1f) * 0.5f * pixelHeight, -vz);
        }

        /// <summary>
        /// In this stub only the pipeline's begin and end camera events are raised and nothing is
        /// drawn into targetTexture or the screen, whereas Unity renders the camera's view.
        /// </summary>
        public void Render()
        {
            RenderPipelineManager.BeginCamera(this);
            RenderPipelineManager.EndCamera(this);
        }
    }
}
