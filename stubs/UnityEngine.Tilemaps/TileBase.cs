// Stand-in for UnityEngine.Tilemaps.TileBase: an asset placed in Tilemap cells.
namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }
}
