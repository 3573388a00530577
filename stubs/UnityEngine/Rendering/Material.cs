// Stand-in for UnityEngine.Material: a shader with property values, keywords and settings, kept as set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        readonly Dictionary<string, bool> m_passes = new Dictionary<string, bool>();
        readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();

        public Shader shader { get; set; }
        /// <summary>
        /// This stub starts every material at 2000 whatever its shader, whereas Unity returns the
        /// shader's own queue until the material sets one.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public bool doubleSidedGI { get; set; }
        public bool enableInstancing { get; set; }

        public Material(Shader _shader) { shader = _shader; }

        // A material asset read from its file.
        Material() { }

        /// <summary>A copy of the other material's shader, values and settings.</summary>
        public Material(Material _source)
        {
            shader = _source.shader;
            name = _source.name;
            m_values = new Dictionary<int, object>(_source.m_values);
            m_keywords = new HashSet<string>(_source.m_keywords);
            m_passes = new Dictionary<string, bool>(_source.m_passes);
            m_tags = new Dictionary<string, string>(_source.m_tags);
            renderQueue = _source.renderQueue;
            globalIlluminationFlags = _source.globalIlluminationFlags;
            doubleSidedGI = _source.doubleSidedGI;
            enableInstancing = _source.enableInstancing;
        }

        T Get<T>(int _id, T _default) => m_values.TryGetValue(_id, out object v) ? (T)v : _default;

        public void SetFloat(string _name, float _value) => m_values[Shader.PropertyToID(_name)] = _value;
        public void SetInt(string _name, int _value) => SetFloat(_name, _value);
        public void SetColor(string _name, Color _value) => m_values[Shader.PropertyToID(_name)] = _value;
        public void SetVector(string _name, Vector4 _value) => m_values[Shader.PropertyToID(_name)] = _value;
        /// <summary>
        /// This stub stores each new array at its own length, while Unity fixes a property's array
        /// length at its first set and ignores extra items later.
        /// </summary>
        public void SetVectorArray(string _name, Vector4[] _values) => m_values[Shader.PropertyToID(_name)] = (Vector4[])_values.Clone();
        public void SetFloatArray(string _name, float[] _values) => m_values[Shader.PropertyToID(_name)] = (float[])_values.Clone();
        public void SetTexture(int _nameID, Texture _value) => m_values[_nameID] = _value;

        // Tiling and offset of a texture property are kept as its "_ST" value, as shaders read them.
        public void SetTextureScale(int _nameID, Vector2 _value) => SetST(_nameID, _value, GetTextureOffset(_nameID));
        public void SetTextureOffset(int _nameID, Vector2 _value) => SetST(_nameID, GetTextureScale(_nameID), _value);
        void SetST(int _nameID, Vector2 _scale, Vector2 _offset) => m_values[STID(_nameID)] = new Vector4(_scale.x, _scale.y, _offset.x, _offset.y);
        static int STID(int _nameID) => -1 - _nameID;
        Vector2 GetTextureScale(int _nameID) { Vector4 st = Get(STID(_nameID), new Vector4(1, 1, 0, 0)); return new Vector2(st.x, st.y); }
        Vector2 GetTextureOffset(int _nameID) { Vector4 st = Get(STID(_nameID), new Vector4(1, 1, 0, 0)); return new Vector2(st.z, st.w); }

        // URP shaders mark _BaseMap as the main texture; older ones use _MainTex.
        int MainTextureID => m_values.ContainsKey(Shader.PropertyToID("_BaseMap")) ? Shader.PropertyToID("_BaseMap") : Shader.PropertyToID("_MainTex");
        /// <summary>
        /// This stub takes _BaseMap only when this material already holds a value for it, while
        /// Unity goes by the shader's marked main texture property.
        /// </summary>
        public Texture mainTexture => Get<Texture>(MainTextureID, null);
        public Vector2 mainTextureScale => GetTextureScale(MainTextureID);
        public Vector2 mainTextureOffset => GetTextureOffset(MainTextureID);

        public void EnableKeyword(string _keyword) => m_keywords.Add(_keyword);
        public void DisableKeyword(string _keyword) => m_keywords.Remove(_keyword);
        public void SetShaderPassEnabled(string _passName, bool _enabled) => m_passes[_passName.ToUpperInvariant()] = _enabled;
        public void SetOverrideTag(string _tag, string _value) => m_tags[_tag] = _value;
    }

    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        EmissiveIsBlack = 4,
    }
}
