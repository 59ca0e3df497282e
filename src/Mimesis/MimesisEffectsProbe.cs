/*
 * Builds one diagnostic dump for each call to Mark. The dump covers loaded scenes, renderers
 * around the game camera, large or effect-like screen UI graphics, volumes that reach the camera
 * with their overridden parameters, and active URP renderer features. Each section appends to one
 * shared StringBuilder inside its own try block, so an exception replaces only that section with a
 * "failed" line and later sections still run. A static counter numbers each dump so its start and
 * end lines can be matched in the log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityVRMod.Core;
using Object = UnityEngine.Object;
using Type = System.Type;

namespace UnityVRMod.Mimesis
{
    // Diagnostics: logs every visual element near or over the camera, so it shows
    // which object covers the view.
    internal static class MimesisEffectsProbe
    {
        /// <summary>
        /// Read-only count of how many times Mark has run.
        /// </summary>
        public static int Marks => _marks;
        private static int _marks;

        public static void Mark(string what)
        {
            // Incremented before anything is written, so the first dump is numbered 1 and its
            // header and footer carry the same number.
            _marks++;
            var sb = new StringBuilder();
            sb.Append($"[MimesisVR] ===== EFFECT MARK #{_marks}: {what} (t={Time.time:F1}) =====\n");
            // The order of these calls sets the order of sections in the log.
            try { Scenes(sb); } catch (Exception e) { sb.Append("  scenes failed: ").Append(e.Message).Append('\n'); }
            try { CameraObjects(sb); } catch (Exception e) { sb.Append("  camera objects failed: ").Append(e.Message).Append('\n'); }
            try { ScreenUi(sb); } catch (Exception e) { sb.Append("  UI failed: ").Append(e.Message).Append('\n'); }
            try { Volumes(sb); } catch (Exception e) { sb.Append("  volumes failed: ").Append(e.Message).Append('\n'); }
            try { Features(sb); } catch (Exception e) { sb.Append("  features failed: ").Append(e.Message).Append('\n'); }
            sb.Append($"[MimesisVR] ===== END MARK #{_marks} =====");
            // The whole dump goes out in a single log call, so it appears as one block.
            VRModCore.Log(sb.ToString());
        }

        private static string PathOf(Transform t)
        {
            var parts = new List<string>();
            // Walks up at most eight ancestors, so a transform nested ten deep loses its top two
            // names. A null transform yields an empty string.
            for (var i = 0; t != null && i < 8; i++, t = t.parent) parts.Add(t.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        private static void Scenes(StringBuilder sb)
        {
            sb.Append("  scenes: ");
            // Every name, including the last, is followed by ", ".
            for (var i = 0; i < SceneManager.sceneCount; i++) sb.Append(SceneManager.GetSceneAt(i).name).Append(", ");
            sb.Append('\n');
        }

        private static string Mat(Renderer r)
        {
            // Only the first shared material is reported.
            var m = r.sharedMaterial;
            if (m == null) return "no material";
            var tex = "";
            // Any exception while reading the main texture is swallowed and leaves the texture
            // part empty.
            try { if (m.mainTexture != null) tex = " tex=" + m.mainTexture.name; } catch { }
            return $"mat={m.name} shader={(m.shader != null ? m.shader.name : "?")} queue={m.renderQueue}{tex}";
        }

        // Everything associated with the camera: children of the camera rig and
        // renderers right next to the camera.
        private static void CameraObjects(StringBuilder sb)
        {
            var cam = MimesisInput.GameCamera;
            // Without a game camera, neither renderer list is written.
            if (cam == null) { sb.Append("  game camera: none\n"); return; }
            sb.Append($"  game camera '{PathOf(cam)}' at {cam.position}\n");

            sb.Append("  renderers attached to the camera (or its parents up to 2 levels):\n");
            var seen = new HashSet<int>();
            var rig = cam;
            // Climbs at most two parents. A camera with one parent uses that parent, and a root
            // camera searches only its own children.
            for (var i = 0; i < 2 && rig.parent != null; i++) rig = rig.parent;
            var n = 0;
            foreach (var r in rig.GetComponentsInChildren<Renderer>())
            {
                // Disabled renderers, inactive objects and anything on MimesisVrExtras.VrOnlyLayer
                // are left out.
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (r.gameObject.layer == MimesisVrExtras.VrOnlyLayer) continue;
                // IDs recorded here make the second pass skip renderers that were already listed.
                if (!seen.Add(r.GetInstanceID())) continue;
                // Measured to the bounds center, so this list only reaches 3 m from the camera.
                var d = Vector3.Distance(cam.position, r.bounds.center);
                if (d > 3f) continue;
                sb.Append($"    {PathOf(r.transform)} [{r.GetType().Name}] dist={d:F2} layer={LayerMask.LayerToName(r.gameObject.layer)} {Mat(r)}\n");
                // Capped at 40 entries. The loop breaks instead of returning, so the second list
                // still runs.
                if (++n >= 40) { sb.Append("    ...\n"); break; }
            }

            sb.Append("  other renderers within 1.5 m of the camera:\n");
            n = 0;
            foreach (var r in Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (seen.Contains(r.GetInstanceID())) continue;
                if (r.gameObject.layer == MimesisVrExtras.VrOnlyLayer) continue;
                // Uses the closest point on the bounds, so a large renderer whose box contains the
                // camera reports 0 even when its center is far away.
                var d = Vector3.Distance(cam.position, r.bounds.ClosestPoint(cam.position));
                if (d > 1.5f) continue;
                sb.Append($"    {PathOf(r.transform)} [{r.GetType().Name}] dist={d:F2} size={r.bounds.size} {Mat(r)}\n");
                // The cap here returns because this is the last list in the method.
                if (++n >= 40) { sb.Append("    ...\n"); return; }
            }
        }

        // Root-canvas UI that covers (or partly covers) the screen.
        private static void ScreenUi(StringBuilder sb)
        {
            sb.Append("  full-screen / effect UI graphics:\n");
            var n = 0;
            foreach (var canvas in Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None))
            {
                // Only active root canvases are scanned; nested canvases are reached through their
                // root's children.
                if (canvas == null || !canvas.isRootCanvas || !canvas.isActiveAndEnabled) continue;
                // Canvases whose name starts with "MimesisVR" are skipped.
                if (canvas.name.StartsWith("MimesisVR")) continue;
                var cr = canvas.transform as RectTransform;
                if (cr == null) continue;
                var size = cr.rect.size;
                // Root canvases of 1 unit or less on either axis are skipped.
                if (size.x <= 1f || size.y <= 1f) continue;
                foreach (var g in canvas.GetComponentsInChildren<Graphic>(false))
                {
                    if (g == null || !g.isActiveAndEnabled) continue;
                    // Effective alpha is the color alpha times the alpha inherited from parent
                    // groups. For example, 0.5 × 0.03 = 0.015 falls below 0.02 and is skipped.
                    var alpha = g.color.a * (g.canvasRenderer != null ? g.canvasRenderer.GetInheritedAlpha() : 1f);
                    if (alpha < 0.02f) continue;
                    // Converts the graphic's rect into canvas units through world scale. For
                    // example, 1920×1080 at lossy scale 0.01 on a canvas scaled 0.01 stays
                    // 1920×1080. Max keeps a zero canvas scale from dividing by zero.
                    var s = g.rectTransform.rect.size * (Vector2)g.rectTransform.lossyScale / Mathf.Max(1e-5f, canvas.transform.lossyScale.x);
                    // Counts as big when it reaches half the canvas on both axes, so 960×540 on a
                    // 1920×1080 canvas qualifies.
                    var big = s.x >= size.x * 0.5f && s.y >= size.y * 0.5f;
                    var path = PathOf(g.transform);
                    // A case-insensitive match anywhere in the path, including ancestor names,
                    // also keeps a graphic.
                    var named = path.IndexOf("Effect", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                path.IndexOf("Screen", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                path.IndexOf("Dirt", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                path.IndexOf("Noise", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!big && !named) continue;
                    var tex = g is Image im && im.sprite != null ? "sprite=" + im.sprite.name
                          : (g is RawImage ri && ri.texture != null ? "texture=" + ri.texture.name : "");
                    var mat = g.material != null ? " mat=" + g.material.name + " shader=" + (g.material.shader != null ? g.material.shader.name : "?") : "";
                    sb.Append($"    [{canvas.name} order={canvas.sortingOrder} mode={canvas.renderMode}] {path} [{g.GetType().Name}] size={s.x:0}x{s.y:0} of {size.x:0}x{size.y:0} color={g.color} alpha={alpha:F2} {tex}{mat}\n");
                    // The 60-entry cap spans all canvases, so reaching it ends the whole section.
                    if (++n >= 60) { sb.Append("    ...\n"); return; }
                }
            }
        }

        private static readonly Dictionary<Type, Dictionary<VolumeParameter, string>> _names = new Dictionary<Type, Dictionary<VolumeParameter, string>>();

        private static string ParamValue(VolumeParameter p)
        {
            try
            {
                // Reads the public instance "value" property of the concrete parameter type by
                // reflection. Any failure yields "?".
                var prop = p.GetType().GetProperty("value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var v = prop?.GetValue(p);
                // Unity objects print as type and name. The Unity null check reports destroyed
                // objects as "null".
                if (v is Object o) return o != null ? "[" + o.GetType().Name + "] " + o.name : "null";
                return v?.ToString() ?? "null";
            }
            catch { return "?"; }
        }

        // Volumes that affect the camera, with their parameter names and current values.
        private static void Volumes(StringBuilder sb)
        {
            var cam = MimesisInput.GameCamera;
            sb.Append("  volumes:\n");
            foreach (var v in Object.FindObjectsByType<Volume>(FindObjectsSortMode.None))
            {
                // Volumes with zero weight cannot affect the view, so they are skipped.
                if (v == null || !v.isActiveAndEnabled || v.weight <= 0f) continue;
                // Reads profile only when an instance already exists; otherwise it uses
                // sharedProfile.
                var profile = v.HasInstantiatedProfile() ? v.profile : v.sharedProfile;
                if (profile == null) continue;
                var inside = v.isGlobal ? "global" : "local";
                if (!v.isGlobal && cam != null)
                {
                    // camera closer than blendDistance means the volume affects it
                    float dist = float.MaxValue;
                    // Takes the distance to the nearest enabled collider. A local volume with no
                    // colliders keeps MaxValue and is skipped.
                    foreach (var c in v.GetComponents<Collider>())
                        if (c != null && c.enabled) dist = Mathf.Min(dist, Vector3.Distance(c.ClosestPoint(cam.position), cam.position));
                    // With blendDistance 0, a camera inside the collider has distance 0 and
                    // passes; 0.01 is the tolerance.
                    if (dist > v.blendDistance + 0.01f) continue;
                    inside += $" (camera inside, d={dist:F2})";
                }
                sb.Append($"    Volume '{PathOf(v.transform)}' {inside} prio={v.priority} weight={v.weight:F2} layer={LayerMask.LayerToName(v.gameObject.layer)} profile={profile.name}\n");
                foreach (var comp in profile.components)
                {
                    if (comp == null || !comp.active) continue;
                    sb.Append("      " + comp.GetType().FullName + ":");
                    foreach (var p in comp.parameters)
                    {
                        // Only parameters with their override flag set are printed, which keeps
                        // each line to values the profile actually changes.
                        if (p == null || !p.overrideState) continue;
                        sb.Append(' ').Append(ParamName(comp, p)).Append('=').Append(ParamValue(p)).Append(';');
                    }
                    sb.Append('\n');
                }
            }
        }

        private static string ParamName(VolumeComponent comp, VolumeParameter p)
        {
            // Finds the public instance field holding this exact parameter object by reference.
            // Parameters kept elsewhere print as "?".
            foreach (var f in comp.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                try { if (ReferenceEquals(f.GetValue(comp), p)) return f.Name; } catch { }
            }
            return "?";
        }

        private static void Features(StringBuilder sb)
        {
            var asset = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
            // Nothing, not even the header, is written unless the current pipeline is a URP asset.
            if (asset == null) return;
            // The renderer data list is read from the asset's private field. If the field is
            // absent, the section is silently skipped.
            var list = typeof(UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset)
                .GetField("m_RendererDataList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.GetValue(asset) as UnityEngine.Rendering.Universal.ScriptableRendererData[];
            if (list == null) return;
            sb.Append("  active renderer features: ");
            foreach (var rd in list)
            {
                if (rd == null) continue;
                foreach (var f in rd.rendererFeatures)
                    if (f != null && f.isActive) sb.Append(rd.name).Append('/').Append(f.name).Append(", ");
            }
            sb.Append('\n');
        }
    }
}
