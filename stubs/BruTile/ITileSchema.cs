// Stand-in for the outside library BruTile: the tiling of a map.
using System.Collections.Generic;

namespace BruTile
{
    /// <summary>
    /// Describes how a map is cut into tiles at each zoom level.
    /// </summary>
    public interface ITileSchema
    {
        /// <summary>
        /// The tiles of the given level that cover (part of) the extent.
        /// </summary>
        IEnumerable<TileInfo> GetTileInfos(Extent extent, int level);
    }
}
