using System.Windows.Media.Media3D;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for 3D math
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// Creates the matrix that maps the standard basis onto the given axes and moves the origin to
        /// <paramref name="origin"/>. A point (a, b, c) is transformed to origin + a * xAxis + b * yAxis + c * zAxis.
        /// </summary>
        /// <param name="xAxis">Image of the x axis</param>
        /// <param name="yAxis">Image of the y axis</param>
        /// <param name="zAxis">Image of the z axis</param>
        /// <param name="origin">Image of the origin</param>
        public static Matrix3D MatrixFromAxes(Vector3D xAxis, Vector3D yAxis, Vector3D zAxis, Point3D origin)
        {
            // WPF multiplies row vectors from the left, so the axes are the rows of the matrix
            return new Matrix3D(
                xAxis.X, xAxis.Y, xAxis.Z, 0,
                yAxis.X, yAxis.Y, yAxis.Z, 0,
                zAxis.X, zAxis.Y, zAxis.Z, 0,
                origin.X, origin.Y, origin.Z, 1);
        }
    
        /// <summary>
        /// Returns whether two vectors point along the same line (in the same or in opposite directions). A zero vector is
        /// collinear with every vector.
        /// </summary>
        /// <param name="a">The first vector</param>
        /// <param name="b">The second vector</param>
        /// <param name="tolerance">The largest sine of the angle between the vectors that still counts as collinear</param>
        public static bool IsCollinear(this Vector3D a, Vector3D b, double tolerance)
        {
            double la = a.Length, lb = b.Length;
            if (la == 0 || lb == 0)
                return true;
            return Vector3D.CrossProduct(a / la, b / lb).Length <= tolerance;
        }
    }
}
