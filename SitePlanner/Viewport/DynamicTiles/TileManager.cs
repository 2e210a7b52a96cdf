using BruTile;
using BruTile.Cache;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace SitePlanner.Viewport.DynamicTiles
{
    /// <summary>
    /// Loads the map tiles (web mercator, see <see cref="GlobalSphericalMercator"/>) around the camera from a tile
    /// server, keeps them in a cache and reports each finished tile through the <see cref="Tracker"/>. Tiles are only
    /// requested from <see cref="TileServerAddress"/>, which points at this machine unless the setting is changed.
    /// Results arrive on worker threads.
    /// </summary>
    public class TileManager : IDisposable
    {
        /// <summary>
        /// Address template of the tile server; {z}, {x} and {y} are replaced by level, column and row
        /// </summary>
        public static string TileServerAddress { get; set; } = "http://localhost:8088/tiles/{z}/{x}/{y}.png";

        /// <summary>
        /// The most tiles that one view change requests
        /// </summary>
        public const int MaxTilesPerView = 64;

        /// <summary>
        /// Half the circumference of the earth in web mercator meters
        /// </summary>
        private const double HalfWorld = GlobalSphericalMercator.HalfWorld;

        /// <summary>
        /// The tiles loaded so far
        /// </summary>
        public MemoryCache<Tile> Cache { get; }

        /// <summary>
        /// Reports finished tiles together with their loaded neighbours
        /// </summary>
        public TileTracker Tracker { get; }

        private readonly ITileSchema schema = new GlobalSphericalMercator();
        private readonly IFetchStrategy fetchStrategy = new FetchStrategy();
        private readonly HashSet<TileIndex> pending = new HashSet<TileIndex>();
        private readonly object sync = new object();
        private bool isDisposed = false;

        /// <summary>
        /// Creates a tile manager with an empty cache
        /// </summary>
        public TileManager()
        {
            this.Cache = new MemoryCache<Tile>();
            this.Tracker = new TileTracker(this.Cache);
        }

        /// <summary>
        /// Requests the tiles that cover an area at a level, nearest to the camera first. Tiles that are cached or
        /// already requested are not requested again.
        /// </summary>
        /// <param name="extent">The area in web mercator meters</param>
        /// <param name="level">The zoom level</param>
        /// <param name="cameraCenterMercator">The point below the camera in web mercator meters</param>
        public void ViewChanged(Extent extent, int level, Point cameraCenterMercator)
        {
            var wanted = fetchStrategy.GetTilesWanted(schema, extent, level, cameraCenterMercator).Take(MaxTilesPerView);

            foreach (var info in wanted)
            {
                lock (sync)
                {
                    if (isDisposed || pending.Contains(info.Index) || Cache.Find(info.Index) != null)
                        continue;
                    pending.Add(info.Index);
                }

                var tileInfo = info;
                Task.Run(() => Fetch(tileInfo));
            }
        }

        private void Fetch(TileInfo info)
        {
            Tile tile = null;
            try
            {
                byte[] data;
                using (var client = new WebClient())
                {
                    data = client.DownloadData(GetTileAddress(info.Index));
                }
                using (var stream = new MemoryStream(data))
                {
                    // Image.FromStream needs its stream while the image lives, so the image is copied
                    tile = new Tile(info, new System.Drawing.Bitmap(System.Drawing.Image.FromStream(stream)), null);
                }
            }
            catch (Exception)
            {
                // Tiles that cannot be loaded (no tile server at the address) stay missing
            }

            lock (sync)
            {
                pending.Remove(info.Index);
                if (isDisposed)
                    return;
                if (tile != null)
                    Cache.Add(info.Index, tile);
            }

            if (tile != null)
                Tracker.TileFinished(info.Index);
        }

        private static string GetTileAddress(TileIndex index)
        {
            return TileServerAddress
                .Replace("{z}", index.Level.ToString(CultureInfo.InvariantCulture))
                .Replace("{x}", index.Col.ToString(CultureInfo.InvariantCulture))
                .Replace("{y}", index.Row.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts longitude and latitude (degrees) to web mercator meters
        /// </summary>
        public static (double X, double Y) WGSToMercator(double longitude, double latitude)
        {
            // The projection is undefined at the poles; web maps end at about 85.05 degrees
            latitude = Math.Max(-85.05112878, Math.Min(85.05112878, latitude));
            double x = longitude / 180.0 * HalfWorld;
            double y = Math.Log(Math.Tan((90.0 + latitude) * Math.PI / 360.0)) / Math.PI * HalfWorld;
            return (x, y);
        }

        /// <summary>
        /// Converts web mercator meters to longitude and latitude (degrees)
        /// </summary>
        public static (double Longitude, double Latitude) MercatorToWGS(double x, double y)
        {
            double longitude = x / HalfWorld * 180.0;
            double latitude = Math.Atan(Math.Exp(y / HalfWorld * Math.PI)) * 360.0 / Math.PI - 90.0;
            return (longitude, latitude);
        }

        /// <summary>
        /// The coarsest zoom level whose tiles (256 pixels) have at most the given web mercator meters per pixel
        /// </summary>
        public static int GetLevel(double metersPerPixel, int maxLevel = 19)
        {
            if (double.IsNaN(metersPerPixel) || metersPerPixel <= 0)
                return maxLevel;
            double level0 = 2 * HalfWorld / 256.0;
            int level = (int)Math.Ceiling(Math.Log(level0 / metersPerPixel, 2));
            return Math.Max(0, Math.Min(maxLevel, level));
        }

        /// <summary>
        /// Stops reporting; requests that are still running are dropped when they end
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                isDisposed = true;
                Cache.Clear();
            }
        }
    }
}
