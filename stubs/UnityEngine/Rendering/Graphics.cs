// Stand-in for UnityEngine.Graphics: copies between textures.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Copies the source into the destination, stretched to its size.</summary>
        public static void Blit(Texture _source, RenderTexture _dest)
        {
            for (int y = 0; y < _dest.height; y++)
                for (int x = 0; x < _dest.width; x++)
                    _dest.Pixels[y * _dest.width + x] = _source.Pixel(x * _source.width / _dest.width, y * _source.height / _dest.height);
        }
    }
}
