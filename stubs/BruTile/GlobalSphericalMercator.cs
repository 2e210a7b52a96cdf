// Stand-in for the outside library BruTile: the web-map tiling in spherical Mercator.
using System;
using System.Collections.Generic;

namespace BruTile
{
    /// <summary>
    /// The tiling used by web maps: the whole world in spherical Mercator metres (EPSG:3857), one 256 px tile at
    /// level 0, each level doubling the tiles per axis. Rows count from the top (north) edge, columns from the
    /// west edge.
    /// </summary>
    public class GlobalSphericalMercator : ITileSchema
    {
        /// <summary>Half the width of the world in spherical Mercator metres.</summary>
        public const double HalfWorld = 20037508.342789244;

        private const int MaxLevel = 19;

        /// <summary>
        /// The tiles of the level whose area overlaps the extent, row by row from the top. Parts of the extent
        /// outside the world give no tiles; a level outside 0..19 throws.
        /// </summary>
        public IEnumerable<TileInfo> GetTileInfos(Extent extent, int level)
        {
            if (level < 0 || level > MaxLevel)
                throw new ArgumentOutOfRangeException(nameof(level));

            double span = TileSpan(level);
            int last = (1 << level) - 1;
            int firstCol = Clamp((int)Math.Floor((extent.MinX + HalfWorld) / span), last);
            int lastCol = Clamp((int)Math.Ceiling((extent.MaxX + HalfWorld) / span) - 1, last);
            int firstRow = Clamp((int)Math.Floor((HalfWorld - extent.MaxY) / span), last);
            int lastRow = Clamp((int)Math.Ceiling((HalfWorld - extent.MinY) / span) - 1, last);

            var tiles = new List<TileInfo>();
            if (!extent.Intersects(new Extent(-HalfWorld, -HalfWorld, HalfWorld, HalfWorld)))
                return tiles;
            for (int row = firstRow; row <= lastRow; row++)
                for (int col = firstCol; col <= lastCol; col++)
                    tiles.Add(new TileInfo { Index = new TileIndex(col, row, level), Extent = TileExtent(col, row, level) });
            return tiles;
        }

        /// <summary>The area covered by one tile.</summary>
        private static Extent TileExtent(int col, int row, int level)
        {
            double span = TileSpan(level);
            double minX = -HalfWorld + col * span;
            double maxY = HalfWorld - row * span;
            return new Extent(minX, maxY - span, minX + span, maxY);
        }

        private static double TileSpan(int level)
        {
            return 2 * HalfWorld / (1 << level);
        }

        private static int Clamp(int value, int last)
        {
            return Math.Max(0, Math.Min(last, value));
        }
    }
}
