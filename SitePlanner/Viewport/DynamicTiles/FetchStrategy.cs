/*
 * Takes the tiles that a schema yields for an extent and zoom level, and orders them nearest-first
 * by their distance from the camera center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BruTile;

namespace SitePlanner.Viewport.DynamicTiles
{
    class FetchStrategy : IFetchStrategy
    {
        public IList<TileInfo> GetTilesWanted(ITileSchema schema, Extent extent, int level, Point cameraCenterMercator)
        {
            var tiles = schema.GetTileInfos(extent, level);
            return SortByPriority(tiles, cameraCenterMercator.X, cameraCenterMercator.Y).ToList();
        }

        private static IEnumerable<TileInfo> SortByPriority(IEnumerable<TileInfo> tiles, double centerX, double centerY)
        {
            // The distance is measured from the camera center to each tile's extent center, and
            // OrderBy keeps ties in schema order. For example, with the center at (0,0), a tile
            // centered at (3,4) has distance 5 and comes before one at (6,8), which has distance
            // 10.
            return tiles.OrderBy(t => Distance(centerX, centerY, t.Extent.CenterX, t.Extent.CenterY));
        }

        public static double Distance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }
    }
}
