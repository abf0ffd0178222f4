// Stand-in for UnityEngine.Grid (Unity 2D tilemaps): the cell size of the tilemaps under it.
namespace UnityEngine
{
    public class Grid : Behaviour
    {
        public Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);
    }
}
