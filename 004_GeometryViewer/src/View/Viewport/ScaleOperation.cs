using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// The computations of a scale transformation: positions are scaled around a reference point in a local
    /// coordinate system, proxy sizes are scaled per axis
    /// </summary>
    public static class ScaleOperation
    {
        /// <summary>
        /// Scales a point around a reference point. The scaling factors apply along the axes of a local, orthonormal
        /// coordinate system
        /// </summary>
        /// <param name="position">The point to scale</param>
        /// <param name="scalingFactor">The factors along localX, localY and localZ</param>
        /// <param name="referencePoint">The fixed point of the scaling</param>
        /// <param name="localX">The first axis of the local coordinate system</param>
        /// <param name="localY">The second axis of the local coordinate system</param>
        /// <param name="localZ">The third axis of the local coordinate system</param>
        /// <returns>The scaled point</returns>
        public static Point3D ScaleInCoordSystem(Point3D position, Vector3D scalingFactor, Point3D referencePoint,
            Vector3D localX, Vector3D localY, Vector3D localZ)
        {
            var offset = position - referencePoint;

            //Coordinates in the local system
            double x = Vector3D.DotProduct(offset, localX);
            double y = Vector3D.DotProduct(offset, localY);
            double z = Vector3D.DotProduct(offset, localZ);

            return referencePoint + localX * (x * scalingFactor.X) + localY * (y * scalingFactor.Y) + localZ * (z * scalingFactor.Z);
        }

        /// <summary>
        /// Scales the size of a proxy geometry per axis
        /// </summary>
        /// <param name="size">The size before scaling</param>
        /// <param name="scalingFactor">The factors per axis</param>
        /// <returns>The scaled size</returns>
        public static Vector3D ScaledProxySize(Vector3D size, Vector3D scalingFactor)
        {
            return new Vector3D(size.X * scalingFactor.X, size.Y * scalingFactor.Y, size.Z * scalingFactor.Z);
        }
    }
}
