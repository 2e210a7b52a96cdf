/*
 * Tests site-plan view helpers. The value mapping tool follows the active document through an
 * IAnchorablesService that it finds in a ServicesProvider. TileTracker reports a finished tile
 * together with its 3x3 neighbourhood, taken from a BruTile memory cache. LocalGeoFrame converts
 * WGS84 longitude, latitude and height into local metres around an origin, and back.
 */
using System.Runtime.CompilerServices;
using BruTile;
using BruTile.Cache;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SitePlanner.Algorithms;
using SitePlanner.ValueMapping;
using SitePlanner.Viewport.DynamicTiles;
using Xunit;

namespace Tests.SitePlanner
{
    public class ValueMappingToolTests
    {
        /// <summary>
        /// Test double whose Activate raises ActiveDocumentChanged directly, so the test decides
        /// which document becomes active; it returns no anchorables.
        /// </summary>
        private class Anchorables : IAnchorablesService
        {
            public event ActiveDocumentChangedEventHandler ActiveDocumentChanged;
            public List<T> GetAnchorablesByType<T>() where T : BaseDockWidgetVM => new List<T>();
            public void Activate(BaseDockWidgetVM document) => ActiveDocumentChanged?.Invoke(this, document);
        }

        [Fact]
        public void Loaded_FollowsTheActiveDocument_UntilDisposed()
        {
            var anchorables = new Anchorables();
            var services = new ServicesProvider();
            services.AddService<IAnchorablesService>(anchorables);

            var tool = new ValueMappingToolVM(services);
            // Loaded is called before any activation, because the test relies on it to start
            // following the active document.
            tool.Loaded();

            // Another document than a site plan: an empty, disabled widget
            var before = tool.ValueMappingWidgetVM;
            // Activating another ValueMappingToolVM, which is no site plan document, replaces the
            // widget with one that has no value map and is disabled.
            anchorables.Activate(new ValueMappingToolVM(services));
            Assert.NotSame(before, tool.ValueMappingWidgetVM);
            Assert.Null(tool.ValueMappingWidgetVM.ValueMap);
            Assert.False(tool.IsActiveSitePlannerDocument);
            Assert.False(tool.ValueMappingWidgetVM.IsEnabled);

            tool.Dispose();
            var afterDispose = tool.ValueMappingWidgetVM;
            anchorables.Activate(new ValueMappingToolVM(services));
            // After Dispose the tool no longer reacts, so an activation leaves the widget instance
            // unchanged.
            Assert.Same(afterDispose, tool.ValueMappingWidgetVM);
        }
    }

    public class TileTests
    {
        // Tile holds WPF and System.Drawing types that do not load here; the tracker only needs distinct instances
        private static Tile NewTile() => (Tile)RuntimeHelpers.GetUninitializedObject(typeof(Tile));

        [Fact]
        public void TileFinished_ReportsEveryCachedTileAroundTheIndex_WithItsNeighbours()
        {
            var cache = new MemoryCache<Tile>();
            var center = NewTile();
            var east = NewTile();
            var farAway = NewTile();
            // Tile indices are (column, row, level); the tracker only looks at tiles on the level
            // of the finished index.
            cache.Add(new TileIndex(5, 5, 3), center);
            cache.Add(new TileIndex(6, 5, 3), east);
            cache.Add(new TileIndex(8, 5, 3), farAway);
            cache.Add(new TileIndex(5, 5, 4), NewTile()); // other level

            var tracker = new TileTracker(cache);
            var events = new List<TileTracker.TileEventArgs>();
            tracker.TileUpdated += (s, e) => events.Add(e);

            // Finishing (5,5,3) reports the index itself and every cached tile next to it on level
            // 3: (6,5,3) is adjacent, (8,5,3) is three columns away and (5,5,4) lies on another
            // level, so exactly two events arrive.
            tracker.TileFinished(new TileIndex(5, 5, 3));

            Assert.Equal(new[] { new TileIndex(5, 5, 3), new TileIndex(6, 5, 3) }, events.Select(e => e.Index).OrderBy(i => i.Col));

            var centerEvent = events.Single(e => e.Index.Col == 5);
            // SurroundingTiles is indexed [column offset + 1, row offset + 1], so [1,1] is the
            // tile itself and [2,1] its eastern neighbour; positions with no cached tile stay
            // null.
            Assert.Same(center, centerEvent.SurroundingTiles[1, 1]);
            Assert.Same(east, centerEvent.SurroundingTiles[2, 1]);
            Assert.Null(centerEvent.SurroundingTiles[0, 1]);

            // Seen from the east tile, the center is its western neighbour and the far tile is out of reach
            var eastEvent = events.Single(e => e.Index.Col == 6);
            Assert.Same(east, eastEvent.SurroundingTiles[1, 1]);
            Assert.Same(center, eastEvent.SurroundingTiles[0, 1]);
            Assert.Null(eastEvent.SurroundingTiles[2, 1]);
        }

        [Fact]
        public void LocalFrame_IsEastUpSouth_AroundItsOrigin_AndConvertsBack()
        {
            // The origin is given as (longitude, latitude, height), in degrees and metres.
            var frame = new LocalGeoFrame((16.37, 48.21, 180));

            var origin = frame.ToLocal((16.37, 48.21, 180));
            Assert.Equal(0, origin.X, 6);
            Assert.Equal(0, origin.Y, 6);
            Assert.Equal(0, origin.Z, 6);

            // One thousandth of a degree north is about 111 m
            var north = frame.ToLocal((16.37, 48.211, 180));
            // Local axes are X east, Y up and Z south, so a point to the north has negative Z;
            // 0.001 degrees of latitude is about 111 m.
            Assert.InRange(north.Z, -112, -110);
            Assert.Equal(0, north.X, 3);

            var east = frame.ToLocal((16.371, 48.21, 180));
            // A thousandth of a degree of longitude shrinks with the cosine of the latitude: about
            // 111 m times cos 48.21 degrees, roughly 74 m.
            Assert.InRange(east.X, 73, 75);
            Assert.Equal(0, east.Z, 2);

            var up = frame.ToLocal((16.37, 48.21, 200));
            Assert.Equal(20, up.Y, 6);

            var point = (16.3712, 48.2087, 195.5);
            // A round trip through local coordinates must give back the input to nine decimals in
            // degrees and four in metres of height.
            var back = frame.ToWGS84(frame.ToLocal(point));
            Assert.Equal(point.Item1, back.Lon, 9);
            Assert.Equal(point.Item2, back.Lat, 9);
            Assert.Equal(point.Item3, back.Height, 4);
        }
    }
}
