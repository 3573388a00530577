// Stand-in for UnityEngine.Texture: a size, a filter mode and the pixels (bottom row first; an asset may list them).
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] int m_Width;
        [SerializeField] int m_Height;
        [SerializeField] Color[] m_pixels;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public virtual int width => m_Width;
        public virtual int height => m_Height;

        internal void Resize(int _width, int _height)
        {
            m_Width = _width;
            m_Height = _height;
            m_pixels = new Color[_width * _height];
        }

        internal Color[] Pixels => m_pixels ??= new Color[m_Width * m_Height];

        // Coordinates repeat outside the texture, as with the default wrap mode.
        internal Color Pixel(int _x, int _y)
        {
            int x = ((_x % m_Width) + m_Width) % m_Width, y = ((_y % m_Height) + m_Height) % m_Height;
            return Pixels[y * m_Width + x];
        }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }
}
