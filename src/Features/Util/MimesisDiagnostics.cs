/*
 * Builds one multi-line report covering the scene's named layers, the main camera, every camera
 * with its culling mask, URP settings and components, the volumes, and the fog and ambient
 * settings. The report is written to the mod log. Two helpers format a transform's hierarchy path
 * and the set bits of a layer mask for the report lines. Any exception raised while gathering the
 * data is caught and logged as an error instead of reaching the caller.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityVRMod.Core;

namespace UnityVRMod.Features.Util
{
    /// <summary>
    /// One-shot dumps of the scene's camera/volume/layer composition, used to diagnose
    /// performance and post-processing issues.
    /// </summary>
    internal static class MimesisDiagnostics
    {
        /// <summary>
        /// Walks up the parent chain and prepends each name, so a camera under Root/Head yields
        /// "Root/Head/Camera".
        /// </summary>
        private static string Path(Transform t)
        {
            StringBuilder sb = new StringBuilder(t.name);
            Transform p = t.parent;
            while (p != null) { sb.Insert(0, p.name + "/"); p = p.parent; }
            return sb.ToString();
        }

        /// <summary>
        /// Tests each of the 32 bits. A mask of 5 yields entries for layers 0 and 2, and set bits
        /// on unnamed layers still appear, with an empty name after the colon.
        /// </summary>
        private static string Layers(int mask)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 32; i++)
                if ((mask & (1 << i)) != 0) sb.Append(i).Append(':').Append(LayerMask.LayerToName(i)).Append(' ');
            return sb.ToString();
        }

        internal static void DumpCameras(Camera main)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("[MimesisVR] ===== CAMERA DUMP =====");
                sb.Append("Layers: ");
                // Only named layers are listed here, unlike Layers(), which prints every set bit.
                for (int i = 0; i < 32; i++) { string n = LayerMask.LayerToName(i); if (!string.IsNullOrEmpty(n)) sb.Append(i).Append('=').Append(n).Append(", "); }
                sb.AppendLine();

                if (main != null)
                    sb.AppendLine($"Main: {Path(main.transform)} pos={main.transform.position} euler={main.transform.eulerAngles} fov={main.fieldOfView} near={main.nearClipPlane}");

                // Inactive cameras are included so that disabled ones still show up, with
                // active=false.
                var cams = Object.FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (var c in cams)
                {
                    if (c == null) continue;
                    if (c.name.StartsWith("XrVrCamera")) continue; // our own
                    sb.AppendLine($"-- Camera '{Path(c.transform)}' active={c.gameObject.activeInHierarchy} enabled={c.enabled} depth={c.depth} clear={c.clearFlags} rt={(c.targetTexture != null ? c.targetTexture.name : "-")} fov={c.fieldOfView} near={c.nearClipPlane}");
                    sb.AppendLine("   mask: " + Layers(c.cullingMask));
                    var urp = c.GetComponent<UniversalAdditionalCameraData>();
                    if (urp != null)
                    {
                        sb.Append($"   urp: type={urp.renderType} post={urp.renderPostProcessing} volMask={Layers(urp.volumeLayerMask.value)}");
                        // The stack is printed only when it has entries, and null slots are
                        // written as "null".
                        if (urp.cameraStack != null && urp.cameraStack.Count > 0)
                        {
                            sb.Append(" stack=[");
                            foreach (var s in urp.cameraStack) sb.Append(s != null ? s.name : "null").Append(", ");
                            sb.Append(']');
                        }
                        sb.AppendLine();
                    }
                    sb.Append("   comps: ");
                    var comps = c.GetComponents<Component>();
                    foreach (var comp in comps) if (comp != null) sb.Append(comp.GetType().FullName).Append(", ");
                    sb.AppendLine();
                }

                // Unlike the camera search, this excludes inactive objects, so volumes on inactive
                // game objects are neither counted nor listed.
                var volumes = Object.FindObjectsByType<UnityEngine.Rendering.Volume>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                sb.AppendLine($"Volumes: {volumes.Length}");
                foreach (var v in volumes)
                {
                    sb.AppendLine($"   vol '{Path(v.transform)}' global={v.isGlobal} layer={LayerMask.LayerToName(v.gameObject.layer)} weight={v.weight} profile={(v.sharedProfile != null ? v.sharedProfile.name : "-")}");
                }

                sb.AppendLine($"RenderSettings.fog={RenderSettings.fog} mode={RenderSettings.fogMode} density={RenderSettings.fogDensity} ambient={RenderSettings.ambientMode}");
                sb.AppendLine("[MimesisVR] ===== END DUMP =====");
                // The whole report goes out as a single log entry so its lines stay together.
                VRModCore.Log(sb.ToString());
            }
            catch (System.Exception e) { VRModCore.LogError("[MimesisVR] DumpCameras failed:", e); }
        }
    }
}
