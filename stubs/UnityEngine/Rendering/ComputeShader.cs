// Stand-in for UnityEngine.ComputeShader: no GPU runs here; the inputs set are kept, dispatch computes nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void SetVector(string _name, Vector4 _value) => m_values[_name] = _value;
        public void SetTexture(int _kernelIndex, string _name, Texture _texture) => m_values[_name] = _texture;
        public void SetBuffer(int _kernelIndex, string _name, ComputeBuffer _buffer) => m_values[_name] = _buffer;
        public void Dispatch(int _kernelIndex, int _threadGroupsX, int _threadGroupsY, int _threadGroupsZ) { }
    }
}
