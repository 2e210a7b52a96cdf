using System;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Basic algorithms on lines and points
    /// </summary>
    public static class GeometryAlgorithms
    {
        /// <summary>
        /// The closest points of two infinite lines p + s * d and q + t * e
        /// </summary>
        /// <param name="p">A point on the first line</param>
        /// <param name="d">The direction of the first line</param>
        /// <param name="q">A point on the second line</param>
        /// <param name="e">The direction of the second line</param>
        /// <returns>The closest point on the first line, its parameter s, the closest point on the second line and its parameter t.
        /// For parallel lines s is 0.</returns>
        public static (Point3D pointOnFirst, double paramFirst, Point3D pointOnSecond, double paramSecond) LineLineClosestPoint(
            Point3D p, Vector3D d, Point3D q, Vector3D e)
        {
            var w = p - q;
            double a = Vector3D.DotProduct(d, d);
            double b = Vector3D.DotProduct(d, e);
            double c = Vector3D.DotProduct(e, e);
            double dd = Vector3D.DotProduct(d, w);
            double ee = Vector3D.DotProduct(e, w);
            double denominator = a * c - b * b;

            double s, t;
            if (Math.Abs(denominator) < 1e-12 * Math.Max(1.0, a * c))
            {
                // Parallel: keep p and project it onto the second line
                s = 0;
                t = c > 0 ? ee / c : 0;
            }
            else
            {
                s = (b * ee - c * dd) / denominator;
                t = (a * ee - b * dd) / denominator;
            }

            return (p + s * d, s, q + t * e, t);
        }

        /// <summary>
        /// The closest points of a line segment and an infinite line
        /// </summary>
        /// <param name="segmentStart">Start of the segment</param>
        /// <param name="segmentEnd">End of the segment</param>
        /// <param name="linePoint">A point on the line</param>
        /// <param name="lineDirection">The direction of the line</param>
        /// <returns>The closest point on the segment and the closest point on the line</returns>
        public static (Point3D pointOnSegment, Point3D pointOnLine) LineSegmentClosesPoint(Point3D segmentStart, Point3D segmentEnd,
            Point3D linePoint, Vector3D lineDirection)
        {
            var segmentDirection = segmentEnd - segmentStart;
            var (_, s, _, _) = LineLineClosestPoint(segmentStart, segmentDirection, linePoint, lineDirection);
            s = Math.Max(0.0, Math.Min(1.0, s));
            var onSegment = segmentStart + s * segmentDirection;

            double c = Vector3D.DotProduct(lineDirection, lineDirection);
            double t = c > 0 ? Vector3D.DotProduct(onSegment - linePoint, lineDirection) / c : 0;
            return (onSegment, linePoint + t * lineDirection);
        }
    }
}
