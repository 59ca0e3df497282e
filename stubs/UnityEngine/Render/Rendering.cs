// Plain stand-in for UnityEngine.Rendering (pipeline events, command buffers, volumes, render-state enums): state only, no GPU.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0 }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CompareFunction { Always = 8 }
    public enum CullMode { Off = 0 }
    public enum ShadowCastingMode { Off = 0, On = 1 }

    public struct ScriptableRenderContext { }

    public static partial class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        /// <summary>
        /// A default context is passed; in Unity the pipeline raises these events itself, with the
        /// live render context for each camera.
        /// </summary>
        internal static void BeginCamera(Camera camera) => beginCameraRendering?.Invoke(default, camera);
        internal static void EndCamera(Camera camera) => endCameraRendering?.Invoke(default, camera);
    }

    public abstract partial class RenderPipelineAsset : ScriptableObject { }

    public sealed partial class GraphicsSettings : Object
    {
        GraphicsSettings() { }

        // Set by the game stand-in; currentRenderPipeline follows it (no per-quality override here).
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;
    }

    public partial class CommandBuffer
    {
        // Plugin events recorded until Clear(); nothing executes them.
        readonly List<(IntPtr callback, int eventID, IntPtr data)> _events = new List<(IntPtr, int, IntPtr)>();

        public string name { get; set; } = "";

        public void Clear() => _events.Clear();
        public void IssuePluginEventAndData(IntPtr callback, int eventID, IntPtr data) => _events.Add((callback, eventID, data));
    }

    public partial class Volume : MonoBehaviour
    {
        VolumeProfile _profile;

        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float blendDistance;
        public float weight = 1f;
        public VolumeProfile sharedProfile;

        // Reading profile makes this volume's own copy of sharedProfile (same components), as Unity does.
        public VolumeProfile profile
        {
            get
            {
                if (_profile == null)
                {
                    _profile = new VolumeProfile { name = (sharedProfile != null ? sharedProfile.name : "Profile") + " (Instance)" };
                    if (sharedProfile != null) _profile.components.AddRange(sharedProfile.components);
                }
                return _profile;
            }
            set => _profile = value;
        }

        public bool HasInstantiatedProfile() => _profile != null;
    }

    public sealed partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
    }

    public partial class VolumeComponent : ScriptableObject
    {
        ReadOnlyCollection<VolumeParameter> _parameters;

        public bool active = true;

        // The component's VolumeParameter fields in declaration order, found once by reflection.
        public ReadOnlyCollection<VolumeParameter> parameters
        {
            get
            {
                if (_parameters == null)
                    _parameters = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
                        .OrderBy(f => f.MetadataToken)
                        .Select(f => (VolumeParameter)f.GetValue(this))
                        .Where(p => p != null)
                        .ToList().AsReadOnly();
                return _parameters;
            }
        }
    }

    public abstract partial class VolumeParameter
    {
        protected bool m_OverrideState;
        public virtual bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    public partial class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value = default, bool overrideState = false)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }
    }
}
