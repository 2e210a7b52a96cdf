using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms on the WGS84 ellipsoid. Positions on the earth are stored as points with X = longitude and Y = latitude (in
    /// degrees) and Z = height (in meters).
    /// </summary>
    public static class GeoReferenceAlgorithms
    {
        /// <summary>
        /// WGS84 semi-major axis in meters
        /// </summary>
        private const double A = 6378137.0;
        /// <summary>
        /// WGS84 flattening
        /// </summary>
        private const double F = 1.0 / 298.257223563;
        /// <summary>
        /// WGS84 semi-minor axis in meters
        /// </summary>
        private const double B = A * (1 - F);

        private const double DegToRad = Math.PI / 180.0;
        private const double RadToDeg = 180.0 / Math.PI;

        /// <summary>
        /// A position in the UTM system
        /// </summary>
        public struct UTMCoord
        {
            /// <summary>
            /// The zone (1 to 60)
            /// </summary>
            public int Zone { get; set; }
            /// <summary>
            /// True north of the equator
            /// </summary>
            public bool NorthernHemisphere { get; set; }
            /// <summary>
            /// Easting in meters
            /// </summary>
            public double Easting { get; set; }
            /// <summary>
            /// Northing in meters
            /// </summary>
            public double Northing { get; set; }
        }

        /// <summary>
        /// A vertex position in the model paired with its position on the earth
        /// </summary>
        public class GeoRefPoint
        {
            /// <summary>
            /// The position in the model (object space)
            /// </summary>
            public Point3D OS { get; }
            /// <summary>
            /// The position on the earth: longitude, latitude, height (world space)
            /// </summary>
            public Point3D WS { get; }

            /// <summary>
            /// Creates a new instance
            /// </summary>
            /// <param name="os">The position in the model</param>
            /// <param name="ws">Longitude, latitude and height</param>
            public GeoRefPoint(Point3D os, Point3D ws)
            {
                this.OS = os;
                this.WS = ws;
            }
        }

        /// <summary>
        /// Checks whether geo references fit each other: the distance between every two vertices in the model has to match the
        /// distance of their positions on the earth (geodesic distance combined with the height difference) within 1 cm or 0.1%.
        /// </summary>
        /// <returns>True when no two references contradict each other</returns>
        public static bool ValidateGeoReferences(List<GeoRefPoint> references)
        {
            for (int i = 0; i < references.Count; i++)
            {
                for (int j = i + 1; j < references.Count; j++)
                {
                    var a = references[i];
                    var b = references[j];

                    double modelDistance = (a.OS - b.OS).Length;
                    var (ground, _) = VincentyIndirect(a.WS, b.WS);
                    double dh = b.WS.Z - a.WS.Z;
                    double worldDistance = Math.Sqrt(ground * ground + dh * dh);

                    double tolerance = Math.Max(0.01, 0.001 * Math.Max(modelDistance, worldDistance));
                    if (Math.Abs(modelDistance - worldDistance) > tolerance)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts longitude, latitude and height into earth-centered cartesian coordinates (x towards longitude 0, z towards the
        /// north pole)
        /// </summary>
        /// <param name="lonLatHeight">Longitude and latitude in degrees, height in meters</param>
        public static Point3D WGS84ToCart(Point3D lonLatHeight)
        {
            var cart = WGS84ToCart((lonLatHeight.X, lonLatHeight.Y, lonLatHeight.Z));
            return new Point3D(cart.X, cart.Y, cart.Z);
        }

        /// <inheritdoc cref="WGS84ToCart(Point3D)"/>
        public static (double X, double Y, double Z) WGS84ToCart((double Lon, double Lat, double Height) lonLatHeight)
        {
            double lon = lonLatHeight.Lon * DegToRad;
            double lat = lonLatHeight.Lat * DegToRad;
            double h = lonLatHeight.Height;
            double e2 = F * (2 - F);
            double n = A / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));

            return ((n + h) * Math.Cos(lat) * Math.Cos(lon),
                (n + h) * Math.Cos(lat) * Math.Sin(lon),
                (n * (1 - e2) + h) * Math.Sin(lat));
        }

        /// <summary>
        /// Converts earth-centered cartesian coordinates to a WGS84 position (inverse of <see cref="WGS84ToCart(Point3D)"/>)
        /// </summary>
        /// <returns>Longitude (degrees), latitude (degrees), height (meters)</returns>
        public static (double Lon, double Lat, double Height) CartToWGS84((double X, double Y, double Z) cart)
        {
            double e2 = F * (2 - F);
            double p = Math.Sqrt(cart.X * cart.X + cart.Y * cart.Y);
            double lon = Math.Atan2(cart.Y, cart.X);

            // Bowring's start value, refined by fixed-point iteration on the latitude
            double lat = Math.Atan2(cart.Z, p * (1 - e2));
            double height = 0;
            for (int i = 0; i < 10; i++)
            {
                double sinLat = Math.Sin(lat);
                double n = A / Math.Sqrt(1 - e2 * sinLat * sinLat);
                if (p > 1e-9)
                    height = p / Math.Cos(lat) - n;
                else
                    height = Math.Abs(cart.Z) - B;
                double newLat = Math.Atan2(cart.Z, p * (1 - e2 * n / (n + height)));
                bool converged = Math.Abs(newLat - lat) < 1e-14;
                lat = newLat;
                if (converged)
                    break;
            }

            return (lon / DegToRad, lat / DegToRad, height);
        }

        /// <summary>
        /// Converts a UTM position into longitude and latitude
        /// </summary>
        /// <param name="utm">The UTM position</param>
        /// <returns>Longitude (X) and latitude (Y) in degrees, height 0</returns>
        public static Point3D ConvertUTMToWGS84(UTMCoord utm)
        {
            const double k0 = 0.9996;
            double e2 = F * (2 - F);
            double ep2 = e2 / (1 - e2);

            double x = utm.Easting - 500000.0;
            double y = utm.NorthernHemisphere ? utm.Northing : utm.Northing - 10000000.0;
            double lon0 = ((utm.Zone - 1) * 6 - 180 + 3) * DegToRad;

            double m = y / k0;
            double mu = m / (A * (1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256));
            double e1 = (1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2));

            double phi1 = mu
                + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            double sin1 = Math.Sin(phi1), cos1 = Math.Cos(phi1), tan1 = Math.Tan(phi1);
            double n1 = A / Math.Sqrt(1 - e2 * sin1 * sin1);
            double t1 = tan1 * tan1;
            double c1 = ep2 * cos1 * cos1;
            double r1 = A * (1 - e2) / Math.Pow(1 - e2 * sin1 * sin1, 1.5);
            double d = x / (n1 * k0);

            double lat = phi1 - (n1 * tan1 / r1) * (d * d / 2
                - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * ep2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lon = lon0 + (d
                - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos1;

            return new Point3D(lon * RadToDeg, lat * RadToDeg, 0);
        }

        /// <summary>
        /// Solves the inverse geodesic problem on the WGS84 ellipsoid (Vincenty): distance and initial bearing from one position
        /// to another. Heights are ignored.
        /// </summary>
        /// <param name="from">Longitude and latitude of the start in degrees</param>
        /// <param name="to">Longitude and latitude of the end in degrees</param>
        /// <param name="tolerance">Convergence limit of the iteration in radians</param>
        /// <returns>The distance in meters and the bearing at the start in degrees clockwise from north (0 to 360)</returns>
        public static (double distance, double bearing) VincentyIndirect(Point3D from, Point3D to, double tolerance = 1e-12)
        {
            double l = (to.X - from.X) * DegToRad;
            double u1 = Math.Atan((1 - F) * Math.Tan(from.Y * DegToRad));
            double u2 = Math.Atan((1 - F) * Math.Tan(to.Y * DegToRad));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1);
            double sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);

            double lambda = l, lambdaPrev;
            double sinSigma = 0, cosSigma = 0, sigma = 0, cosSqAlpha = 0, cos2SigmaM = 0;
            int iterations = 0;
            do
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                sinSigma = Math.Sqrt(Math.Pow(cosU2 * sinLambda, 2) + Math.Pow(cosU1 * sinU2 - sinU1 * cosU2 * cosLambda, 2));
                if (sinSigma == 0)
                    return (0, 0); // same position
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0; // on the equator
                double c = F / 16 * cosSqAlpha * (4 + F * (4 - 3 * cosSqAlpha));
                lambdaPrev = lambda;
                lambda = l + (1 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            } while (Math.Abs(lambda - lambdaPrev) > tolerance && ++iterations < 200);

            double uSq = cosSqAlpha * (A * A - B * B) / (B * B);
            double bigA = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double bigB = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            double deltaSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            double distance = B * bigA * (sigma - deltaSigma);

            double sinL = Math.Sin(lambda), cosL = Math.Cos(lambda);
            double bearing = Math.Atan2(cosU2 * sinL, cosU1 * sinU2 - sinU1 * cosU2 * cosL) * RadToDeg;
            bearing = (bearing + 360.0) % 360.0;
            return (distance, bearing);
        }

        /// <summary>
        /// Solves the direct geodesic problem on the WGS84 ellipsoid (Vincenty): the position reached from a start position along a
        /// bearing after a distance. The height of the start is kept.
        /// </summary>
        /// <param name="from">Longitude, latitude (degrees) and height of the start</param>
        /// <param name="bearing">The bearing at the start in degrees clockwise from north</param>
        /// <param name="distance">The distance in meters</param>
        /// <param name="tolerance">Convergence limit of the iteration in radians</param>
        /// <returns>The end position (longitude, latitude, height of the start) and the bearing at the end in degrees</returns>
        public static (Point3D position, double finalBearing) VincentyDirect(Point3D from, double bearing, double distance, double tolerance = 1e-12)
        {
            double alpha1 = bearing * DegToRad;
            double sinAlpha1 = Math.Sin(alpha1), cosAlpha1 = Math.Cos(alpha1);

            double tanU1 = (1 - F) * Math.Tan(from.Y * DegToRad);
            double cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1), sinU1 = tanU1 * cosU1;
            double sigma1 = Math.Atan2(tanU1, cosAlpha1);
            double sinAlpha = cosU1 * sinAlpha1;
            double cosSqAlpha = 1 - sinAlpha * sinAlpha;
            double uSq = cosSqAlpha * (A * A - B * B) / (B * B);
            double bigA = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double bigB = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));

            double sigma = distance / (B * bigA), sigmaPrev;
            double cos2SigmaM, sinSigma, cosSigma;
            int iterations = 0;
            do
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                double deltaSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                    - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
                sigmaPrev = sigma;
                sigma = distance / (B * bigA) + deltaSigma;
            } while (Math.Abs(sigma - sigmaPrev) > tolerance && ++iterations < 200);

            cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
            sinSigma = Math.Sin(sigma);
            cosSigma = Math.Cos(sigma);

            double tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            double lat2 = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1, (1 - F) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));
            double lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            double c = F / 16 * cosSqAlpha * (4 + F * (4 - 3 * cosSqAlpha));
            double l = lambda - (1 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            double lon2 = from.X * DegToRad + l;
            lon2 = (lon2 + 3 * Math.PI) % (2 * Math.PI) - Math.PI; // normalize to -180..180

            double alpha2 = Math.Atan2(sinAlpha, -tmp) * RadToDeg;
            alpha2 = (alpha2 + 360.0) % 360.0;

            return (new Point3D(lon2 * RadToDeg, lat2 * RadToDeg, from.Z), alpha2);
        }
    }
}
