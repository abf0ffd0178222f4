// Stand-in for UnityEngine.Tilemaps.TileBase and Tile (Unity 2D tilemaps): tile assets.
namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
    }
}
