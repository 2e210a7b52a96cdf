using BruTile;
using System.Collections.Generic;
using System.Windows;

namespace SitePlanner.Viewport.DynamicTiles
{
    public interface IFetchStrategy
    {
        // Get the list of tiles that should be fetched
        IList<TileInfo> GetTilesWanted(ITileSchema schema, Extent extent, int level, Point cameraCenterMercator);
    }
}
