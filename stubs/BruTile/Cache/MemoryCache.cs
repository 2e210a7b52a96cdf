// Stand-in for the outside library BruTile: an in-memory tile store.
using System.Collections.Generic;

namespace BruTile.Cache
{
    /// <summary>
    /// Keeps tiles in memory by index; adding to a used index replaces the tile.
    /// </summary>
    public class MemoryCache<T> : ITileCache<T>
    {
        private readonly Dictionary<TileIndex, T> tiles = new Dictionary<TileIndex, T>();
        private readonly object sync = new object();

        public void Add(TileIndex index, T tile)
        {
            lock (sync) tiles[index] = tile;
        }

        public T Find(TileIndex index)
        {
            lock (sync) return tiles.TryGetValue(index, out var tile) ? tile : default(T);
        }

        public void Clear()
        {
            lock (sync) tiles.Clear();
        }
    }
}
