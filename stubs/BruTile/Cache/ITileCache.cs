// Stand-in for the outside library BruTile: a store of loaded tiles.
namespace BruTile.Cache
{
    /// <summary>
    /// Keeps loaded tiles by their index.
    /// </summary>
    public interface ITileCache<T>
    {
        /// <summary>The tile stored for the index, or default(T) when there is none.</summary>
        T Find(TileIndex index);
    }
}
