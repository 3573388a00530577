// Stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        /// <summary>_pivot is normalized (0..1 across the rect).</summary>
        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot, float _pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                m_Texture = _texture,
                m_Rect = _rect,
                m_Pivot = new Vector2(_pivot.x * _rect.width, _pivot.y * _rect.height),
                m_PixelsPerUnit = _pixelsPerUnit,
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        /// <summary>Not packed into an atlas here, so the same as rect.</summary>
        public Rect textureRect => m_Rect;
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        /// <summary>The box in world units around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
