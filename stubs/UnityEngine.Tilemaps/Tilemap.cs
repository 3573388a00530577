// Stand-in for UnityEngine.Tilemaps.Tilemap: keeps the tile of each cell.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : Behaviour
    {
        private Dictionary<Vector3Int, TileBase> m_TileDict;

        private Dictionary<Vector3Int, TileBase> m_Tiles => m_TileDict ??= new Dictionary<Vector3Int, TileBase>();

        // The bounds of the cells that hold a tile; max is exclusive.
        public BoundsInt cellBounds
        {
            get
            {
                if (m_Tiles.Count == 0) return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                Vector3Int min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
                Vector3Int max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
                foreach (var position in m_Tiles.Keys)
                {
                    min = new Vector3Int(System.Math.Min(min.x, position.x), System.Math.Min(min.y, position.y), System.Math.Min(min.z, position.z));
                    max = new Vector3Int(System.Math.Max(max.x, position.x), System.Math.Max(max.y, position.y), System.Math.Max(max.z, position.z));
                }
                return new BoundsInt(min, new Vector3Int(max.x - min.x + 1, max.y - min.y + 1, max.z - min.z + 1));
            }
        }

        // A null tile empties the cell.
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) m_Tiles.Remove(position);
            else m_Tiles[position] = tile;
        }

        public void SetTiles(Vector3Int[] positionArray, TileBase[] tileArray)
        {
            for (int i = 0; i < positionArray.Length; i++) SetTile(positionArray[i], tileArray[i]);
        }

        public TileBase GetTile(Vector3Int position) { return m_Tiles.TryGetValue(position, out var tile) ? tile : null; }

        public void ClearAllTiles() { m_Tiles.Clear(); }

        // Tiles are not drawn here, so refreshing only keeps what is set.
        public void RefreshAllTiles() { }
    }
}
