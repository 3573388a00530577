// Stand-in for UnityEngine.Rendering.RenderTargetIdentifier: names a render target by property id or built-in type.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier : System.IEquatable<RenderTargetIdentifier>
    {
        readonly BuiltinRenderTextureType m_type;
        readonly int m_nameID;

        public RenderTargetIdentifier(BuiltinRenderTextureType _type) { m_type = _type; m_nameID = -1; }
        /// <summary>
        /// Unity tags an id-named target as BuiltinRenderTextureType.PropertyName, but this stub
        /// uses None, so id -1 equals the bare None target.
        /// </summary>
        public RenderTargetIdentifier(int _nameID) { m_type = BuiltinRenderTextureType.None; m_nameID = _nameID; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType _type) => new RenderTargetIdentifier(_type);
        public static implicit operator RenderTargetIdentifier(int _nameID) => new RenderTargetIdentifier(_nameID);

        public bool Equals(RenderTargetIdentifier _other) => m_type == _other.m_type && m_nameID == _other.m_nameID;
        public override bool Equals(object _obj) => _obj is RenderTargetIdentifier other && Equals(other);
        public override int GetHashCode() => ((int)m_type * 397) ^ m_nameID;
        public static bool operator ==(RenderTargetIdentifier _a, RenderTargetIdentifier _b) => _a.Equals(_b);
        public static bool operator !=(RenderTargetIdentifier _a, RenderTargetIdentifier _b) => !_a.Equals(_b);
    }
}
