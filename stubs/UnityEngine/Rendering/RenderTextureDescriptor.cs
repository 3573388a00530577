// Stand-in for UnityEngine.RenderTextureDescriptor: the size and depth of a render texture to make.
namespace UnityEngine
{
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
    }
}
