// Stand-in for Unity's 2D Tilemap package: a grid of tiles, cell (x, y) spanning x..x+1 and y..y+1.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object { }

    public class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public bool ContainsTile(TileBase tileAsset) => tiles.ContainsValue(tileAsset);
        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
        }

        internal IEnumerable<Vector3Int> Cells() => tiles.Keys;
    }
}
