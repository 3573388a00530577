// Stand-in for UnityEngine.ComputeBuffer: a buffer of count elements of stride bytes.
namespace UnityEngine
{
    public class ComputeBuffer
    {
        byte[] m_data;

        public ComputeBuffer(int _count, int _stride) { m_data = new byte[_count * _stride]; }

        public void Release() => m_data = null;
    }
}
