using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for vertices and points
    /// </summary>
    public static class VertexAlgorithms
    {
        /// <summary>
        /// Converts a point from the mathematical coordinate system (z up, y north) to the coordinate system of the model (y up,
        /// z south): (x, y, z) becomes (x, z, -y)
        /// </summary>
        /// <param name="point">The point in the mathematical coordinate system</param>
        public static Point3D FromMathematicalCoordinateSystem(Point3D point)
        {
            return new Point3D(point.X, point.Z, -point.Y);
        }
    }
}
