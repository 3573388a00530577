// Stand-in for UnityEngine.Texture2D: pixels kept in memory, read and written as the engine does.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        static Texture2D s_white;

        public Texture2D(int _width, int _height) { Resize(_width, _height); }

        public Texture2D(int _width, int _height, TextureFormat _textureFormat, bool _mipChain) : this(_width, _height) { }

        /// <summary>A 4x4 plain white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4) { name = "UnityWhite" };
                    System.Array.Fill(s_white.Pixels, Color.white);
                }
                return s_white;
            }
        }

        public Color GetPixel(int _x, int _y) => Pixel(_x, _y);

        public void SetPixel(int _x, int _y, Color _color)
        {
            if (_x >= 0 && _y >= 0 && _x < width && _y < height) Pixels[_y * width + _x] = _color;
        }

        public void SetPixels(Color[] _colors) => System.Array.Copy(_colors, Pixels, Pixels.Length);

        /// <summary>The block's pixels, row by row from its bottom row.</summary>
        public Color[] GetPixels(int _x, int _y, int _blockWidth, int _blockHeight)
        {
            var result = new Color[_blockWidth * _blockHeight];
            for (int j = 0; j < _blockHeight; j++)
                System.Array.Copy(Pixels, (_y + j) * width + _x, result, j * _blockWidth, _blockWidth);
            return result;
        }

        /// <summary>Bilinear sample at normalized coordinates (0..1 across the texture).</summary>
        public Color GetPixelBilinear(float _u, float _v)
        {
            float x = _u * width - 0.5f, y = _v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public bool Reinitialize(int _width, int _height)
        {
            Resize(_width, _height);
            return true;
        }

        /// <summary>Copies a block of RenderTexture.active into this texture at (_destX, _destY).</summary>
        public void ReadPixels(Rect _source, int _destX, int _destY)
        {
            RenderTexture src = RenderTexture.active;
            for (int j = 0; j < (int)_source.height; j++)
                for (int i = 0; i < (int)_source.width; i++)
                    SetPixel(_destX + i, _destY + j, src.Pixel((int)_source.x + i, (int)_source.y + j));
        }

        /// <summary>Uploads to the graphics card in the engine; the pixels here are already the texture.</summary>
        public void Apply() { }
    }
}
