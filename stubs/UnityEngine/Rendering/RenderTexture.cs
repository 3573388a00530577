// Stand-in for UnityEngine.RenderTexture: a texture that Graphics.Blit writes into.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int _width, int _height, int _depth) { Resize(_width, _height); }

        /// <summary>Frees the pixels; the size stays.</summary>
        public void Release() => Resize(width, height);
    }
}
