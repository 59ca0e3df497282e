// Plain stand-in for URP (UnityEngine.Rendering.Universal): pipeline asset with its private fields, renderer data/features, camera data.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0 }
    public enum CameraOverrideOption { Off = 0, UsePipelineSettings = 2 }
    public enum CameraRenderType { Base = 0 }
    public enum RenderingMode { Forward = 0 }

    public abstract partial class ScriptableRendererFeature : ScriptableObject
    {
        bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }

    public abstract partial class ScriptableRendererData : ScriptableObject
    {
        readonly List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();
        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
    }

    public partial class UniversalRendererData : ScriptableRendererData
    {
        public RenderingMode renderingMode { get; set; } = RenderingMode.Forward;
    }

    public partial class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        // Private by these names on purpose: the mod reaches them by reflection.
#pragma warning disable CS0169, CS0414, CS0649
        ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[1];
        bool m_AdditionalLightShadowsSupported;
        int m_AdditionalLightsPerObjectLimit = 4;
#pragma warning restore CS0169, CS0414, CS0649

        public int additionalLightsShadowmapResolution { get; set; } = 2048;
        public int mainLightShadowmapResolution { get; set; } = 2048;
        public float shadowDistance { get; set; } = 50f;

        public static UniversalRenderPipelineAsset Create(ScriptableRendererData rendererData = null)
        {
            // With no renderer data this stub stores null in the list, where URP's Create makes a
            // new UniversalRendererData instead.
            var asset = new UniversalRenderPipelineAsset();
            asset.m_RendererDataList[0] = rendererData;
            return asset;
        }
    }

    public partial class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public CameraRenderType renderType { get; set; }
        public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
        public LayerMask volumeLayerMask { get; set; } = 1;
    }

    public static partial class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null) data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }
}
