using System;
using System.Globalization;
using System.Net;

namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// The elevation provider built into the program. It asks an elevation web service for the height at a point:
    /// GET <see cref="ServiceAddress"/>?lon=..&amp;lat=..&amp;zoom=.. answers with the height in meters as plain text.
    /// The service is not part of this program; <see cref="ServiceAddress"/> points at this machine unless it is changed.
    /// Nothing is requested until <see cref="GetElevationAtPoint"/> is called.
    /// </summary>
    public class GeolandElevationProvider : IElevationProvider
    {
        /// <summary>
        /// The single instance
        /// </summary>
        public static GeolandElevationProvider Instance { get; } = new GeolandElevationProvider();

        /// <summary>
        /// Address of the elevation service
        /// </summary>
        public string ServiceAddress { get; set; } = "http://localhost:8085/elevation";

        /// <summary>
        /// The finest level of detail the service offers
        /// </summary>
        public const int MaxZoomLevel = 18;

        // Web Mercator: meters per pixel at zoom level 0 on the equator for 256 pixel tiles
        private const double ResolutionAtZoom0 = 156543.03392804097;

        private GeolandElevationProvider() { }

        /// <inheritdoc/>
        public string GetDisplayName()
        {
            return "Geoland";
        }

        /// <inheritdoc/>
        public int GetZoomLevelForGridCellSize(double gridCellSize)
        {
            if (double.IsNaN(gridCellSize) || gridCellSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(gridCellSize), "The grid cell size has to be positive");

            // Each level halves the cell size; the first level whose cells are not larger than requested is taken
            int zoom = (int)Math.Ceiling(Math.Log(ResolutionAtZoom0 / gridCellSize, 2.0));
            return Math.Max(0, Math.Min(MaxZoomLevel, zoom));
        }

        /// <inheritdoc/>
        public double GetElevationAtPoint(double longitude, double latitude, int levelOfDetail)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}?lon={1:R}&lat={2:R}&zoom={3}",
                ServiceAddress, longitude, latitude, levelOfDetail);

            string answer;
            try
            {
                using (var client = new WebClient())
                {
                    answer = client.DownloadString(url);
                }
            }
            catch (WebException e)
            {
                throw new ElevationNotFoundException(string.Format("The elevation service at {0} could not be reached: {1}", ServiceAddress, e.Message), e);
            }

            if (!double.TryParse(answer.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double height))
                throw new ElevationNotFoundException(string.Format("The elevation service answered no height for {0}, {1}", longitude, latitude));
            return height;
        }
    }
}
