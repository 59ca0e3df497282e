// Plain stand-in for Unity's Mesh, MeshFilter and the Renderers: mesh data and bounds kept for real, drawing flags as plain state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Vector3[] _normals = new Vector3[0];
        Color[] _colors = new Color[0];
        List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = (Color[])(value ?? new Color[0]).Clone(); }
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public bool isReadable { get; set; } = true;
        public int vertexCount => _vertices.Length;
        public int subMeshCount => _subMeshes.Count;

        // Setting triangles makes a single sub-mesh, as in Unity.
        public int[] triangles
        {
            get => _subMeshes.SelectMany(t => t).ToArray();
            set { _subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; RecalculateBounds(); }
        }

        public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        /// <summary>
        /// The submesh list grows to fit any index, and indices are stored without checking them
        /// against the vertex count; Unity instead rejects a submesh index at or past subMeshCount
        /// and indices that point past the vertices, with an error.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            while (_subMeshes.Count <= submesh) _subMeshes.Add(new int[0]);
            _subMeshes[submesh] = triangles.ToArray();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], new Vector3(0f, 0f, 0f));
            for (int i = 1; i < _vertices.Length; i++) b.Encapsulate(_vertices[i]);
            bounds = b;
        }

        // Stand-in helper for GameObject.CreatePrimitive: a unit cube (a sphere is approximated by it), a unit quad in XY.
        public static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Quad)
            {
                m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                m.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                m.normals = new[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, -1f) };
                m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
                return m;
            }
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            m.vertices = v;
            m.uv = v.Select(p => new Vector2(p.x + 0.5f, p.y + 0.5f)).ToArray();
            m.normals = v.Select(p => p.normalized).ToArray();
            // Eight shared corners whose normals point out along the diagonals, unlike Unity's
            // cube, which has 24 vertices with one normal and one uv set per face.
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return m;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }

        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])(value ?? new Material[0]).Clone(); }

        public Bounds bounds => ComputeBounds();
        protected virtual Bounds ComputeBounds() => WorldBounds(GetComponent<MeshFilter>()?.sharedMesh, transform);

        /// <summary>
        /// The block is ignored, unlike Unity, which applies its values as per-renderer overrides
        /// of the material properties when drawing.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }

        // World AABB of a mesh's local bounds under a transform; zero size at the position without a mesh.
        protected static Bounds WorldBounds(Mesh mesh, Transform t)
        {
            if (mesh == null) return new Bounds(t.position, new Vector3(0f, 0f, 0f));
            Bounds lb = mesh.bounds, wb = default;
            for (int i = 0; i < 8; i++)
            {
                var c = lb.center;
                var e = lb.extents;
                var p = t.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z)));
                if (i == 0) wb = new Bounds(p, new Vector3(0f, 0f, 0f)); else wb.Encapsulate(p);
            }
            return wb;
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }

        /// <summary>
        /// updateWhenOffscreen is ignored: these are always the unskinned mesh bounds placed under
        /// the root bone, while Unity, with that flag set, follows the skinned pose.
        /// </summary>
        protected override Bounds ComputeBounds() => WorldBounds(sharedMesh, rootBone != null ? rootBone : transform);
    }
}
