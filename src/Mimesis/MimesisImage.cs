/*
 * Overrides a URP game's picture and performance settings from the static option fields, and puts
 * the game's own values back when an option returns to following the game. Update runs a pass at
 * most once a second. Each pass has three stages: it adjusts Beautify volume parameters through
 * reflection, then the pipeline asset's shadow, texture, level-of-detail, lamp and
 * renderer-feature settings, then VSync and the frame target. Each game value is recorded the
 * first time it is touched and serves as the base or ceiling for later passes. Shadow map size,
 * mip limit, lamp shadows, lamps per object and renderer features can therefore only be lowered.
 * Each stage runs in its own try block, so one failing stage still lets the others run.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>Game picture options: sharpening and lens dirt for Beautify, renderer features (fog, posterization,
    /// ambient occlusion, decals) on/off, shadow, texture, level-of-detail and lamp settings, and the VR frame limit.
    /// Everything is applied once a second so objects loaded later are still covered; ApplyNow forces the next pass.</summary>
    internal static class MimesisImage
    {
        // picture
        public static bool LensDirt = false;                 // lens dirt layer on smudged camera surfaces
        // weather and effects
        public static bool VolumetricFog = true;
        public static bool Posterize = true;
        public static bool Ssao = true;                      // ambient occlusion darkening
        // performance and experiments
        public static int FrameLimit = 1;                    // 0 off, 1 headset, 2 72, 3 60, 4 45
        public static float RenderScale = 1f;
        public static float ShadowScale = 1f;                // factor on the game's shadow distance; 0 means no shadows
        public static bool Decals = true;
        public static float LodScale = 1f;
        public static bool LampShadows = true;
        public static float DrawDistance = 0f;
        public static bool EyePost = true;
        public static int Sharpen = 0;                       // 0 follow the game, 1 soft, 2 off
        public static int ShadowRes = 0;                     // 0 follow the game, 1 low, 2 medium, 3 high
        public static int TextureLevel = 0;                  // lowest mip limit: 0 follows the game
        public static int LightsPerObject = 0;               // lamps per object: 0 follow, 1 many, 2 some, 3 one
        /// <summary>
        /// -1 marks "not recorded yet"; lamp shadows are stored as 1 or 0 so that -1 stays free as
        /// the marker.
        /// </summary>
        private static int _origAddShadows = -1, _origPerObject = -1;
        private static bool _lightsLogged;
        /// <summary>
        /// The -1 markers are replaced by the game's values on the first ApplyFeatures pass and
        /// never reset.
        /// </summary>
        private static int _origMainRes = -1, _origAddRes = -1, _origTex = -1;
        private static float _origLod = -1f, _origShadowDist = -1f;
        /// <summary>
        /// _warnHz of zero means no warning; both fields are set by ApplyFrameRate.
        /// </summary>
        static float _warnHz; static int _warnTarget;
        /// <summary>
        /// Holds the last English warning text written to the log, so a change is logged once and
        /// not every second.
        /// </summary>
        static string _frWarnLogged = "";
        /// <summary>The localized frame warning, empty when the headset rate matches.</summary>
        public static string FrameWarning => _warnHz > 0f
            ? MimesisLoc.TrF(" WARNING: the headset runs at {0} Hz, a {1} limit does not match it - choose Headset or set the headset to {1} Hz.",
                " ВНИМАНИЕ: шлем работает на {0} Гц, лимит {1} с ним не совпадает - выбери «По шлему» или поставь в шлеме {1} Гц.",
                _warnHz.ToString("F0"), _warnTarget)
            : "";
        /// <summary>The same warning in English, as written to the log.</summary>
        public static string FrameWarningEn => _warnHz > 0f
            ? $" WARNING: the headset runs at {_warnHz:F0} Hz, a {_warnTarget} limit does not match it - choose Headset or set the headset to {_warnTarget} Hz."
            : "";
        /// <summary>
        /// Keyed by parameter object. An entry is removed when its option goes back to following
        /// the game, so the next change records the value current at that time.
        /// </summary>
        private static readonly Dictionary<VolumeParameter, (object orig, bool wasActive)> _orig = new();
        /// <summary>
        /// Recorded once per feature and never removed; a feature's target is the option ANDed with
        /// this value.
        /// </summary>
        private static readonly Dictionary<ScriptableRendererFeature, bool> _featOrig = new();
        /// <summary>
        /// Unscaled time of the next pass; zero makes the next Update run a pass at once.
        /// </summary>
        static float _next;

        public static void Update()
        {
            // Unscaled time keeps the once-a-second pass running even when the game sets
            // Time.timeScale to zero.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 1f;
            try { ApplyVolumes(); } catch (System.Exception e) { VRModCore.LogWarning($"[MimesisVR] Picture options (volumes): {e.Message}"); }
            try { ApplyFeatures(); } catch (System.Exception e) { VRModCore.LogWarning($"[MimesisVR] Picture options (features): {e.Message}"); }
            try { ApplyFrameRate(); } catch (System.Exception e) { VRModCore.LogWarning($"[MimesisVR] Frame rate option: {e.Message}"); }
        }

        public static void ApplyNow() { _next = 0f; }

        /// <summary>The game's VSync and frame target, recorded before the VR limit and restored when it ends.</summary>
        static int _origVsync = -99, _origTarget = -99;
        /// <summary>
        /// True while the VR limit is in force, so the game's values are restored once, on the pass
        /// where it ends.
        /// </summary>
        static bool _frApplied;
        static void ApplyFrameRate()
        {
            bool on = FrameLimit != 0 && MimesisInput.VrActive;
            // Example: FrameLimit 3 gives 60, while 1 gives -1, which the log reports as
            // unlimited.
            int fps = FrameLimit == 2 ? 72 : FrameLimit == 3 ? 60 : FrameLimit == 4 ? 45 : -1;
            // a fixed limit that does not match the headset leaves reprojection to cover frames: warn the player
            float hz = MimesisPerf.PeriodMs > 1f ? 1000f / MimesisPerf.PeriodMs : 0f;
            // A tolerance of 1.5 Hz; half the headset rate is accepted. Example: 90 Hz with a 45
            // limit gives |90-90|=0 for the doubled value, so no warning; 90 Hz with 72 gives 18
            // and 54, so it warns.
            if (on && fps > 0 && hz > 1f && Mathf.Abs(hz - fps) > 1.5f && Mathf.Abs(hz - fps * 2) > 1.5f) { _warnHz = hz; _warnTarget = fps; }
            else { _warnHz = 0f; }
            if (FrameWarningEn != _frWarnLogged) { _frWarnLogged = FrameWarningEn; if (FrameWarningEn != "") VRModCore.LogWarning("[MimesisVR]" + FrameWarningEn); }
            if (on)
            {
                // Writes only when a value differs, so if the game changes VSync or the target
                // again, the next pass forces them back.
                if (QualitySettings.vSyncCount != 0 || Application.targetFrameRate != fps)
                {
                    // Only the first write of a session records originals; later corrective writes
                    // keep the game's first values.
                    if (!_frApplied) { _origVsync = QualitySettings.vSyncCount; _origTarget = Application.targetFrameRate; }
                    VRModCore.Log($"[MimesisVR] Game frame limit in VR: VSync {QualitySettings.vSyncCount} -> 0, target frame rate {Application.targetFrameRate} -> {(fps < 0 ? "unlimited (the headset paces frames)" : fps.ToString())}.");
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = fps;
                }
                _frApplied = true;
            }
            else if (_frApplied)
            {
                _frApplied = false;
                // If the game already matched on the first pass, nothing was recorded, and only
                // the log line runs.
                if (_origVsync != -99) { QualitySettings.vSyncCount = _origVsync; Application.targetFrameRate = _origTarget; }
                VRModCore.Log($"[MimesisVR] Game frame limit restored: VSync {_origVsync}, target frame rate {_origTarget}.");
                // Forgotten once restored, so a later session restores only what it recorded itself.
                _origVsync = _origTarget = -99;
            }
        }

        static void ApplyVolumes()
        {
            // Beautify is a volume component with its own fields, driven through reflection (no reference)
            foreach (var vol in Object.FindObjectsByType<Volume>(FindObjectsSortMode.None))
            {
                if (vol == null) continue;
                // Reading Volume.profile when no instance exists would create a per-volume copy;
                // the check uses the shared profile instead.
                var profile = vol.HasInstantiatedProfile() ? vol.profile : vol.sharedProfile;
                if (profile == null) continue;
                foreach (var comp in profile.components)
                {
                    // Matching by full type name lets the code work without a reference to the
                    // Beautify assembly.
                    if (comp == null || comp.GetType().FullName != "Beautify.Universal.Beautify") continue;
                    // Sharpen 0 passes null to restore the game value. 1 scales the game's own
                    // value by 0.3, e.g. 2.0 becomes 0.6. 2 writes an absolute zero.
                    SetFloat(comp, "sharpenIntensity", Sharpen == 0 ? null : Sharpen == 1 ? 0.3f : 0f, relative: Sharpen == 1);
                    // Lens dirt on restores the game's value; off writes zero.
                    SetFloat(comp, "lensDirtIntensity", LensDirt ? null : 0f, relative: false);
                }
            }
        }
        static void SetFloat(VolumeComponent comp, string field, float? value, bool relative)
        {
            // A missing field, a non-public one, or one that is not a VolumeParameter ends the
            // call silently.
            var param = comp.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance)?.GetValue(comp) as VolumeParameter;
            if (param == null) return;
            var p = param.GetType().GetProperty("value", BindingFlags.Public | BindingFlags.Instance);
            // Only parameters whose value property is a float are handled, since the stored
            // original is cast to float.
            if (p == null || p.PropertyType != typeof(float)) return;
            if (value == null)
            {
                // Nothing is recorded until a first override, so restoring an untouched parameter
                // does nothing.
                if (_orig.TryGetValue(param, out var saved)) { p.SetValue(param, saved.orig); param.overrideState = saved.wasActive; _orig.Remove(param); }
                return;
            }
            // The relative base always comes from the recorded original, so repeated passes do not
            // compound (0.3 times 0.3).
            if (!_orig.ContainsKey(param)) _orig[param] = (p.GetValue(param), param.overrideState);
            float basev = (float)_orig[param].orig;
            float target = relative ? basev * value.Value : value.Value;
            // Also rewrites when the override flag was cleared elsewhere, even if the value still
            // matches.
            if (!Mathf.Approximately((float)p.GetValue(param), target) || !param.overrideState)
            {
                p.SetValue(param, target);
                param.overrideState = true;      // overrideState false would silently ignore the stored value
            }
        }

        /// <summary>
        /// Option values 1 and 2 of LightsPerObject; option 3 is compared as a literal in
        /// ApplyLights.
        /// </summary>
        private const int LightsMany = 1, LightsSome = 2;

        static void ApplyFeatures()
        {
            var pipeline = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            // Without a URP asset, shadows, textures, level of detail, lamps and features are all
            // left alone.
            if (pipeline == null) return;
            if (_origShadowDist < 0f) _origShadowDist = pipeline.shadowDistance;
            // Example: a game distance of 50 with ShadowScale 0.5 gives 25; negative scales clamp
            // to zero.
            float sd = _origShadowDist * Mathf.Max(0f, ShadowScale);
            if (ShadowScale <= 0.001f) sd = 0f;    // far below the slider's minimum: shadows off entirely
            if (!Mathf.Approximately(pipeline.shadowDistance, sd))
            { pipeline.shadowDistance = sd; VRModCore.Log($"[MimesisVR] Shadow distance {sd:F0} (game {_origShadowDist:F0})"); }
            if (_origMainRes < 0) { _origMainRes = pipeline.mainLightShadowmapResolution; _origAddRes = pipeline.additionalLightsShadowmapResolution; }
            int res = ShadowRes == 1 ? 512 : ShadowRes == 2 ? 1024 : ShadowRes == 3 ? 2048 : -1;
            // Taking the minimum means the option never raises the size: with a game map of 1024,
            // choosing high (2048) stays at 1024.
            int mainTarget = res > 0 ? System.Math.Min(res, _origMainRes) : _origMainRes;
            int addTarget = res > 0 ? System.Math.Min(res, _origAddRes) : _origAddRes;
            if (pipeline.mainLightShadowmapResolution != mainTarget)
            { pipeline.mainLightShadowmapResolution = mainTarget; VRModCore.Log($"[MimesisVR] Shadow map {mainTarget} (game {_origMainRes})"); }
            if (pipeline.additionalLightsShadowmapResolution != addTarget) pipeline.additionalLightsShadowmapResolution = addTarget;
            // Both are recorded together on the first pass, guarded by the texture marker alone.
            if (_origTex < 0) { _origTex = QualitySettings.globalTextureMipmapLimit; _origLod = QualitySettings.lodBias; }
            // A higher mip limit skips top mip levels, so taking the maximum only ever lowers
            // texture detail: with the game at 1 and TextureLevel 0, it stays 1.
            int limit = System.Math.Max(_origTex, TextureLevel);
            if (QualitySettings.globalTextureMipmapLimit != limit)
            { QualitySettings.globalTextureMipmapLimit = limit; VRModCore.Log($"[MimesisVR] Texture mip limit {limit} (game {_origTex})"); }
            // Scales the game's recorded bias; LodScale 1 restores it exactly.
            float lodTarget = _origLod * LodScale;
            if (!Mathf.Approximately(QualitySettings.lodBias, lodTarget)) QualitySettings.lodBias = lodTarget;
            ApplyLights(pipeline);
            // The renderer data list is read from a private field because the asset does not
            // expose it publicly.
            var rdFi = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Instance);
            var rds = rdFi?.GetValue(pipeline) as ScriptableRendererData[];
            if (rds == null) return;
            foreach (var rd in rds)
            {
                if (rd == null) continue;
                foreach (var f in rd.rendererFeatures)
                {
                    if (f == null) continue;
                    string n = f.GetType().FullName ?? "";
                    // Features are matched by substring of the type name and tested in this order,
                    // the first match winning; unmatched features are never touched.
                    bool? want = n.Contains("Buto") ? VolumetricFog : n.Contains("Posterize") ? Posterize : n.Contains("ScreenSpaceAmbientOcclusion") ? Ssao :
                                 n.Contains("DecalRendererFeature") ? Decals : (bool?)null;
                    if (want == null) continue;
                    if (!_featOrig.ContainsKey(f)) _featOrig[f] = f.isActive;
                    // A feature the game had off stays off whatever the option says.
                    bool target = want.Value && _featOrig[f];
                    if (f.isActive != target)
                    {
                        f.SetActive(target);
                        VRModCore.Log($"[MimesisVR] Renderer feature {f.name}: {(target ? "on" : "off")}");
                    }
                }
            }
        }

        /// <summary>Lamp shadows and lamps per object: URP's own settings, written through their serialized fields.
        /// The game's values are recorded once and never exceeded.</summary>
        static void ApplyLights(UniversalRenderPipelineAsset asset)
        {
            var type = typeof(UniversalRenderPipelineAsset);
            var fShadows = type.GetField("m_AdditionalLightShadowsSupported", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            var fPerObject = type.GetField("m_AdditionalLightsPerObjectLimit", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            // A missing field leaves its marker at -1, which later blocks writes to that setting.
            if (_origAddShadows < 0 && fShadows != null) _origAddShadows = (bool)fShadows.GetValue(asset) ? 1 : 0;
            if (_origPerObject < 0 && fPerObject != null) _origPerObject = (int)fPerObject.GetValue(asset);
            // The game's lamp settings are logged once; any failure while reading the rendering
            // path is swallowed and leaves it as "?".
            if (!_lightsLogged)
            {
                _lightsLogged = true;
                string mode = "?";
                try
                {
                    var rds = type.GetField("m_RendererDataList", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.GetValue(asset) as ScriptableRendererData[];
                    // Only the first renderer data entry is inspected for the rendering path.
                    if (rds != null && rds.Length > 0 && rds[0] is UniversalRendererData urd) mode = urd.renderingMode.ToString();
                }
                catch { }
                VRModCore.Log($"[MimesisVR] Lights in game settings: lamp shadows {(_origAddShadows == 1 ? "on" : "off")}, lamps per object {_origPerObject}, rendering path {mode}" +
                    (fShadows == null || fPerObject == null ? " (some fields not found: lamp options may not work)" : "") + ".");
            }
            if (fShadows != null && _origAddShadows >= 0)
            {
                // Lamp shadows can be turned off but are only on when the game had them on.
                bool want = LampShadows && _origAddShadows == 1;
                if ((bool)fShadows.GetValue(asset) != want) { fShadows.SetValue(asset, want); VRModCore.Log($"[MimesisVR] Lamp shadows {(want ? "on" : "off")}"); }
            }
            if (fPerObject != null && _origPerObject >= 0)
            {
                // Example: option 2 gives 2, but a game limit of 1 makes the minimum 1; option 0
                // or any unlisted value keeps the game's limit.
                int target = LightsPerObject == LightsMany ? 4 : LightsPerObject == LightsSome ? 2 : LightsPerObject == 3 ? 1 : _origPerObject;
                target = System.Math.Min(target, _origPerObject);
                if ((int)fPerObject.GetValue(asset) != target)
                { fPerObject.SetValue(asset, target); VRModCore.Log($"[MimesisVR] Lamps per object {target} (game {_origPerObject})"); }
            }
        }
    }
}
