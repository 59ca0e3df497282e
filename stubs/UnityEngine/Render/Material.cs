// Plain stand-in for Unity's Shader, Material and MaterialPropertyBlock: names and properties kept in dictionaries, no GPU.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();

        Shader() { }

        // Any name is "found"; the same Shader object comes back for the same name.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_byName.TryGetValue(name, out var s) || s == null) s_byName[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        // Properties every built-in shader the mod uses is taken to have.
        static readonly string[] s_common = { "_Color", "_MainTex", "_BaseColor", "_BaseMap" };

        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> _keywords = new HashSet<string>();
        int _renderQueue = -1;

        public Material(Shader shader)
        {
            this.shader = shader;
            // In this stub a new material starts with white _Color and _BaseColor and nothing else
            // set, whereas Unity gives every property the default declared by the shader.
            _colors["_Color"] = _colors["_BaseColor"] = new Color(1f, 1f, 1f, 1f);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _renderQueue = source._renderQueue;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
            foreach (var kv in source._offsets) _offsets[kv.Key] = kv.Value;
            foreach (var kv in source._scales) _scales[kv.Key] = kv.Value;
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set { SetColor("_Color", value); SetColor("_BaseColor", value); }
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set { SetTexture("_MainTex", value); SetTexture("_BaseMap", value); }
        }

        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => _offsets["_MainTex"] = value; }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => _scales["_MainTex"] = value; }

        // -1 means "the shader's queue" (Geometry, 2000), as in Unity.
        public int renderQueue { get => _renderQueue >= 0 ? _renderQueue : 2000; set => _renderQueue = value; }

        public bool HasProperty(string name)
            => s_common.Contains(name) || _colors.ContainsKey(name) || _floats.ContainsKey(name) || _textures.ContainsKey(name);

        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => _floats[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out var v) ? v : new Vector2(0f, 0f);
        public Vector2 GetTextureScale(string name) => _scales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f);
        public string[] GetTexturePropertyNames() => new[] { "_MainTex", "_BaseMap" }.Union(_textures.Keys).ToArray();

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);

        /// <summary>
        /// In this stub no pass is activated and the result is true for any pass index, whereas
        /// Unity activates the pass for the GL drawing that follows and returns false when it
        /// cannot be used.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public sealed partial class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => _colors[name] = value;
    }
}
