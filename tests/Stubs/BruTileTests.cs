using BruTile;
using BruTile.Cache;
using Xunit;

namespace Tests.Stubs
{
    /// <summary>
    /// Tile indices and extents that the site planner's tile fetching (schema tiles sorted by extent centre) and
    /// tile tracking (cache lookups by index) rest on.
    /// </summary>
    public class BruTileTests
    {
        private const double Half = GlobalSphericalMercator.HalfWorld;

        [Fact]
        public void GetTileInfos_GivesTheCoveringTilesWithTheirExtents()
        {
            var schema = new GlobalSphericalMercator();

            // Level 1 has 2x2 tiles; a small area just north-east of (0,0) lies in column 1, row 0.
            var single = schema.GetTileInfos(new Extent(10, 10, 20, 20), 1).Single();
            Assert.Equal(new TileIndex(1, 0, 1), single.Index);
            Assert.Equal(0, single.Extent.MinX);
            Assert.Equal(Half, single.Extent.MaxX);
            Assert.Equal(0, single.Extent.MinY, 6);
            Assert.Equal(Half, single.Extent.MaxY);
            Assert.Equal(Half / 2, single.Extent.CenterX);
            Assert.Equal(Half / 2, single.Extent.CenterY, 6);

            // An area larger than the world is clipped to its 4x4 tiles at level 2, row by row from the top.
            var all = schema.GetTileInfos(new Extent(-2 * Half, -2 * Half, 2 * Half, 2 * Half), 2).ToList();
            Assert.Equal(16, all.Count);
            Assert.Equal(new TileIndex(0, 0, 2), all[0].Index);
            Assert.Equal(new TileIndex(3, 3, 2), all[15].Index);
            Assert.Equal(-Half, all[15].Extent.MinY, 6);

            Assert.Empty(schema.GetTileInfos(new Extent(3 * Half, 0, 4 * Half, 1), 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => schema.GetTileInfos(new Extent(0, 0, 1, 1), 20).ToList());
        }

        [Fact]
        public void MemoryCache_FindsTilesByEqualIndex()
        {
            var cache = new MemoryCache<string>();
            cache.Add(new TileIndex(3, 4, 5), "tile");

            Assert.Equal("tile", cache.Find(new TileIndex(3, 4, 5)));
            Assert.Null(cache.Find(new TileIndex(4, 3, 5)));
        }
    }
}
