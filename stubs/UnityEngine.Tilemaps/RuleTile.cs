// Stand-in for RuleTile (2D Tilemap Extras, namespace UnityEngine): a tile with a default sprite.
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class RuleTile : TileBase
    {
        public Sprite m_DefaultSprite;
    }
}
