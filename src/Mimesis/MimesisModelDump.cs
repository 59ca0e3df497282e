/*
 * Collects a diagnostic dump of the item held in the right hand, plus a name-filtered inventory of
 * loaded assets. DumpHeld walks every renderer under the item, adds report lines for its mesh,
 * materials and texture slots, and hands readable meshes to WriteObj and each distinct texture to
 * SavePng. The keyword scan of all loaded Texture2D and Material objects runs whether or not an
 * item was found, and it writes loaded_assets.txt in the dump root. Any failure aborts the whole
 * dump with one error log, while a failing texture only logs a warning and is skipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Writes the geometry, textures and materials of the item in the right hand (each renderer's mesh
    /// separately) to the MimesisVR_dump folder under the data directory, in a subfolder named after the
    /// item key, along with a list of all loaded textures and materials whose names look relevant
    /// (watches, gadgets, screens…).
    /// </summary>
    internal static class MimesisModelDump
    {
        private static readonly string[] Keywords = { "watch", "compass", "device", "metal", "plastic", "rubber",
            "strap", "leather", "screen", "lcd", "radio", "walkie", "scanner", "detector", "gadget", "case", "band" };

        public static void DumpHeld()
        {
            try
            {
                var actor = MimesisInput.LocalActor;
                Transform item = null;
                // If the handheld lookup throws, item stays null, so the dump skips to the asset
                // inventory instead of failing.
                try { var h = actor?.GetHandheldItem(); if (h != null) item = h.Transform; } catch { }

                var root = System.IO.Path.Combine(MvrPaths.DataDir, "MimesisVR_dump");
                System.IO.Directory.CreateDirectory(root);

                var report = new StringBuilder();
                if (item != null)
                {
                    // The key becomes a folder name, so it is sanitised, and a null or empty key
                    // becomes "noname".
                    var key = Safe(MimesisItemGrips.KeyOf(item));
                    var dir = System.IO.Path.Combine(root, key);
                    System.IO.Directory.CreateDirectory(dir);
                    report.AppendLine("Item '" + item.name + "' (key " + key + ")");

                    var seenTex = new HashSet<Texture>();
                    int rIndex = 0;
                    // Inactive children are included, and rIndex prefixes each OBJ file name, so
                    // two renderers whose meshes share a name write separate files.
                    foreach (var r in item.GetComponentsInChildren<Renderer>(true))
                    {
                        var mf = r.GetComponent<MeshFilter>();
                        var skin = r as SkinnedMeshRenderer;
                        // A skinned renderer holds its mesh itself rather than in a MeshFilter,
                        // and other renderer types leave mesh null, so they get only the report
                        // line.
                        var mesh = skin != null ? skin.sharedMesh : (mf != null ? mf.sharedMesh : null);
                        report.AppendLine("Renderer #" + rIndex + " '" + PathOf(r.transform, item) + "' ["
                            + r.GetType().Name + "] enabled=" + r.enabled + " bounds size=" + r.bounds.size);
                        if (mesh != null)
                        {
                            report.AppendLine("  mesh '" + mesh.name + "' vertices " + mesh.vertexCount + " submeshes " + mesh.subMeshCount + " readable " + mesh.isReadable + " local bounds " + mesh.bounds.center + " / " + mesh.bounds.size);
                            // Non-readable meshes expose no CPU-side vertex data, so only their
                            // statistics are reported.
                            if (mesh.isReadable)
                            {
                                WriteObj(mesh, System.IO.Path.Combine(dir, "mesh" + rIndex + "_" + Safe(mesh.name) + ".obj"));
                                report.AppendLine("  -> OBJ written");
                            }
                        }
                        foreach (var m in r.sharedMaterials)
                        {
                            if (m == null) continue;
                            // _BaseColor is checked before _Color, and "-" is written when the
                            // shader has neither property.
                            report.AppendLine("  material '" + m.name + "' shader '" + m.shader?.name + "' color " + (m.HasProperty("_BaseColor") ? m.GetColor("_BaseColor").ToString() : (m.HasProperty("_Color") ? m.color.ToString() : "-")));
                            foreach (var prop in m.GetTexturePropertyNames())
                            {
                                var t = m.GetTexture(prop);
                                if (t == null) continue;
                                report.AppendLine("    " + prop + ": '" + t.name + "' " + t.width + "x" + t.height + " " + t.GetType().Name + " scale " + m.GetTextureScale(prop) + " offset " + m.GetTextureOffset(prop));
                                // HashSet.Add returns false for a texture already seen, so a
                                // texture shared by several materials or renderers is saved once.
                                if (seenTex.Add(t)) SavePng(t, System.IO.Path.Combine(dir, Safe(prop) + "_" + Safe(t.name) + ".png"));
                            }
                        }
                        rIndex++;
                    }
                    System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "report.txt"), report.ToString());
                    VRModCore.Log("[MimesisVR] Item model written to " + dir + ":\n" + report);
                }
                else VRModCore.Log("[MimesisVR] Item model: nothing in the right hand.");

                // All loaded textures/materials whose names match a keyword
                var list = new StringBuilder("Loaded textures / materials with useful names:\n");
                int n = 0;
                foreach (var t in Resources.FindObjectsOfTypeAll<Texture2D>())
                {
                    if (t == null || !Match(t.name)) continue;
                    list.AppendLine("  tex '" + t.name + "' " + t.width + "x" + t.height);
                    // The counter is checked after appending, so at most 301 entries are listed,
                    // and it is reset below for materials.
                    if (++n > 300) break;
                }
                n = 0;
                foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (m == null || !Match(m.name)) continue;
                    list.AppendLine("  mat '" + m.name + "' shader '" + m.shader?.name + "'");
                    if (++n > 300) break;
                }
                System.IO.File.WriteAllText(System.IO.Path.Combine(root, "loaded_assets.txt"), list.ToString());
                VRModCore.Log("[MimesisVR] Loaded asset names written to " + System.IO.Path.Combine(root, "loaded_assets.txt"));
            }
            catch (Exception e) { VRModCore.LogError("[MimesisVR] Item model dump failed:", e); }
        }

        /// <summary>
        /// Case-insensitive substring test, for example "WatchFace_LCD" becomes "watchface_lcd",
        /// which contains "watch", so it matches, and null or empty names never match.
        /// </summary>
        private static bool Match(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            var l = name.ToLowerInvariant();
            foreach (var k in Keywords) if (l.Contains(k)) return true;
            return false;
        }

        /// <summary>
        /// Prepends ancestor names up to and including root, for example child Mesh under Body
        /// under item Gun gives "Gun/Body/Mesh".
        /// </summary>
        private static string PathOf(Transform t, Transform root)
        {
            string p = t.name;
            for (var cur = t.parent; cur != null && cur != root.parent; cur = cur.parent) p = cur.name + "/" + p;
            return p;
        }

        /// <summary>
        /// Every invalid file-name character and every space becomes '_', so "My Tex:1" becomes
        /// "My_Tex_1" on systems where ':' is invalid.
        /// </summary>
        private static string Safe(string s)
        {
            if (string.IsNullOrEmpty(s)) return "noname";
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s.Replace(' ', '_');
        }

        // GPU → RT (respects atlases/compressed formats) → PNG. Reflection for ImageConversionModule,
        // in case it's not referenced — if EncodeToPNG is unavailable, only skip that texture.
        private static MethodInfo _encode;
        /// <summary>
        /// Each side is clamped to 2048 on its own, so a 4096x1024 texture is blitted, and so
        /// rescaled, into 2048x1024.
        /// </summary>
        private static void SavePng(Texture t, string file)
        {
            RenderTexture rt = null;
            Texture2D tex = null;
            var prev = RenderTexture.active;
            try
            {
                int w = Mathf.Min(t.width, 2048), h = Mathf.Min(t.height, 2048);
                rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(t, rt);
                // ReadPixels reads from the active render texture, so rt must be made active
                // first.
                RenderTexture.active = rt;
                tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
                tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                // Apply uploads the read pixels before encoding.
                tex.Apply();
                // The reflected method is cached once found, and a failed lookup is retried on the
                // next call.
                if (_encode == null)
                    _encode = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")
                        ?.GetMethod("EncodeToPNG", new[] { typeof(Texture2D) });
                // This exception is caught just below, so only this texture is skipped.
                if (_encode == null) throw new Exception("ImageConversion.EncodeToPNG not found");
                System.IO.File.WriteAllBytes(file, (byte[])_encode.Invoke(null, new object[] { tex }));
            }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Could not save texture '" + t.name + "': " + e.Message); }
            finally
            {
                // Restoring the previous active target and freeing both temporaries happens on
                // success and failure alike.
                RenderTexture.active = prev;
                if (rt != null) RenderTexture.ReleaseTemporary(rt);
                if (tex != null) UnityEngine.Object.Destroy(tex);
            }
        }

        /// <summary>
        /// OBJ indices are 1-based and X is negated, so a triangle with indices 0,1,2 is written as
        /// "f 1 3 2".
        /// </summary>
        private static void WriteObj(Mesh m, string file)
        {
            var sb = new StringBuilder();
            // Invariant culture keeps '.' as the decimal separator whatever the system locale.
            foreach (var v in m.vertices) sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "v {0:F5} {1:F5} {2:F5}", -v.x, v.y, v.z));
            var uvs = m.uv;
            foreach (var u in uvs) sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vt {0:F5} {1:F5}", u.x, u.y));
            foreach (var n in m.normals) sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "vn {0:F5} {1:F5} {2:F5}", -n.x, n.y, n.z));
            // Unity stores attributes per vertex, so one index is reused for v, vt and vn, and UVs
            // are referenced only when there is one per vertex.
            bool hasUv = uvs != null && uvs.Length == m.vertexCount;
            // Faces reference normals only when there is one per vertex too.
            bool hasN = m.normals.Length == m.vertexCount;
            for (int s = 0; s < m.subMeshCount; s++)
            {
                // One group per submesh keeps faces separated in submesh order, matching the
                // material order in the report.
                sb.AppendLine("g sub" + s);
                var idx = m.GetTriangles(s);
                // The i + 2 guard stops at the last complete triangle.
                for (int i = 0; i + 2 < idx.Length; i += 3)
                {
                    int a = idx[i] + 1, b = idx[i + 2] + 1, c = idx[i + 1] + 1; // X mirrored → winding flipped
                    // The face syntax depends on which attributes exist: v/vt, v/vt/vn, v//vn, or
                    // plain v.
                    sb.AppendLine(!hasN
                        ? string.Format(hasUv ? "f {0}/{0} {1}/{1} {2}/{2}" : "f {0} {1} {2}", a, b, c)
                        : hasUv
                        ? string.Format("f {0}/{1}/{2} {3}/{4}/{5} {6}/{7}/{8}", a, a, a, b, b, b, c, c, c)
                        : string.Format("f {0}//{1} {2}//{3} {4}//{5}", a, a, b, b, c, c));
                }
            }
            System.IO.File.WriteAllText(file, sb.ToString());
        }
    }
}
