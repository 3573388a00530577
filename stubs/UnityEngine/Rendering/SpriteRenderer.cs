// Stand-in for UnityEngine.SpriteRenderer: keeps its sprite, colour, size and flips.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        [SerializeField] bool m_FlipY;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }

        /// <summary>Drawn size for sliced and tiled modes; follows the sprite's own size otherwise.</summary>
        public Vector2 size { get => m_Size; set => m_Size = value; }

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }

        public override Bounds localBounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
                if (m_DrawMode == SpriteDrawMode.Simple) return m_Sprite.bounds;
                // Sliced and tiled sprites stretch to size around the same pivot.
                Vector2 pivot = m_Sprite.pivot / m_Sprite.rect.size;
                Vector3 center = new Vector3((0.5f - pivot.x) * m_Size.x, (0.5f - pivot.y) * m_Size.y, 0f);
                return new Bounds(center, new Vector3(m_Size.x, m_Size.y, 0.2f));
            }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
    }
}
