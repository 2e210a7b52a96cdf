using GeometryViewer.Algorithms.Geometric;
using System;

namespace SitePlanner.Algorithms
{
    /// <summary>
    /// A local cartesian frame tangent to the earth at an origin: X points east, Y up and Z south (right-handed,
    /// Y up as in the viewport). Keeps the numbers of a site small, so they can be rendered in single precision.
    /// </summary>
    public class LocalGeoFrame
    {
        /// <summary>
        /// The origin in WGS84 (longitude, latitude, height)
        /// </summary>
        public (double Lon, double Lat, double Height) Origin { get; }

        private readonly (double X, double Y, double Z) originCart;
        private readonly double[] east, north, up;

        /// <summary>
        /// Creates a frame at an origin
        /// </summary>
        /// <param name="origin">Longitude (degrees), latitude (degrees), height (meters) of the origin</param>
        public LocalGeoFrame((double Lon, double Lat, double Height) origin)
        {
            this.Origin = origin;
            this.originCart = GeoReferenceAlgorithms.WGS84ToCart(origin);

            double lon = origin.Lon * Math.PI / 180.0, lat = origin.Lat * Math.PI / 180.0;
            east = new double[] { -Math.Sin(lon), Math.Cos(lon), 0 };
            north = new double[] { -Math.Sin(lat) * Math.Cos(lon), -Math.Sin(lat) * Math.Sin(lon), Math.Cos(lat) };
            up = new double[] { Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat) };
        }

        /// <summary>
        /// Converts a WGS84 position to frame coordinates
        /// </summary>
        public (double X, double Y, double Z) ToLocal((double Lon, double Lat, double Height) wgs)
        {
            var c = GeoReferenceAlgorithms.WGS84ToCart(wgs);
            double dx = c.X - originCart.X, dy = c.Y - originCart.Y, dz = c.Z - originCart.Z;

            double e = dx * east[0] + dy * east[1] + dz * east[2];
            double n = dx * north[0] + dy * north[1] + dz * north[2];
            double u = dx * up[0] + dy * up[1] + dz * up[2];
            return (e, u, -n);
        }

        /// <summary>
        /// Converts frame coordinates to a WGS84 position (inverse of <see cref="ToLocal"/>)
        /// </summary>
        public (double Lon, double Lat, double Height) ToWGS84((double X, double Y, double Z) local)
        {
            double e = local.X, u = local.Y, n = -local.Z;
            return GeoReferenceAlgorithms.CartToWGS84((
                originCart.X + e * east[0] + n * north[0] + u * up[0],
                originCart.Y + e * east[1] + n * north[1] + u * up[1],
                originCart.Z + e * east[2] + n * north[2] + u * up[2]));
        }
    }
}
