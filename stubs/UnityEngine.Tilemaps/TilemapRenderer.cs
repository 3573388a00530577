// Stand-in for UnityEngine.Tilemaps.TilemapRenderer: draws a Tilemap (drawing is not rebuilt).
namespace UnityEngine.Tilemaps
{
    public class TilemapRenderer : Renderer { }
}
