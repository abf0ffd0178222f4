// Stand-in for UnityEngine.Tilemaps.TileBase and Tile (Unity 2D tilemaps): tile assets with a sprite and colour.
namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
