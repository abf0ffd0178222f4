// Stand-in for UnityEngine.Tilemaps.Tilemap (Unity 2D tilemaps): tiles by cell, cells of the parent Grid's size (1 unit without a Grid); draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : Component
    {
        // Kept as lists so Instantiate copies them; the index is rebuilt on demand.
        List<Vector3Int> _cells = new List<Vector3Int>();
        List<TileBase> _tiles = new List<TileBase>();
        [NonSerialized] Dictionary<Vector3Int, int> _index;

        public Vector3 tileAnchor { get; set; } = new Vector3(0.5f, 0.5f, 0f);

        Vector3 CellSize
        {
            get
            {
                Grid grid = GetComponentInParent<Grid>(true);
                return grid != null ? grid.cellSize : Vector3.one;
            }
        }

        Dictionary<Vector3Int, int> Index
        {
            get
            {
                if (_index != null) return _index;
                _index = new Dictionary<Vector3Int, int>();
                for (int i = 0; i < _cells.Count; i++) _index[_cells[i]] = i;
                return _index;
            }
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (Index.TryGetValue(position, out int i))
            {
                if (tile != null) { _tiles[i] = tile; return; }
                int last = _cells.Count - 1;
                _cells[i] = _cells[last]; _tiles[i] = _tiles[last];
                _cells.RemoveAt(last); _tiles.RemoveAt(last);
                _index = null;
            }
            else if (tile != null)
            {
                _cells.Add(position); _tiles.Add(tile);
                Index[position] = _cells.Count - 1;
            }
        }

        public TileBase GetTile(Vector3Int position) => Index.TryGetValue(position, out int i) && _tiles[i] != null ? _tiles[i] : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            // Only the Grid's cellSize is used here. Unity also applies the Grid's cell gap and
            // layout.
            Vector3 local = transform.InverseTransformPoint(worldPosition), size = CellSize;
            return new Vector3Int(Mathf.FloorToInt(local.x / size.x), Mathf.FloorToInt(local.y / size.y), 0);
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            Vector3 size = CellSize;
            return transform.TransformPoint(new Vector3(cellPosition.x * size.x, cellPosition.y * size.y, cellPosition.z * size.z));
        }
    }
}
