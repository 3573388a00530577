// Stand-in for UnityEngine.ImageConversion: decodes image files into a Texture2D (StbImageSharp does the decoding).
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Replaces the texture with the decoded image; false when the data is no image.</summary>
        public static bool LoadImage(this Texture2D _tex, byte[] _data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(_data, ColorComponents.RedGreenBlueAlpha); }
            catch (System.Exception) { return false; }
            _tex.Reinitialize(image.Width, image.Height);
            Color[] pixels = _tex.Pixels;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    // Files store the top row first; textures the bottom row first.
                    int s = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixels[y * image.Width + x] = new Color(image.Data[s] / 255f, image.Data[s + 1] / 255f, image.Data[s + 2] / 255f, image.Data[s + 3] / 255f);
                }
            return true;
        }
    }
}
