// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: conversions between WPF 3D types and SharpDX types.
using System.Windows;
using System.Windows.Media.Media3D;
using SharpDX;
using Point = System.Windows.Point;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// Conversions between WPF (Media3D, double) and SharpDX (float) values.
    /// </summary>
    public static class Media3DExtension
    {
        public static Vector3 ToVector3(this Point3D point)
        {
            return new Vector3((float)point.X, (float)point.Y, (float)point.Z);
        }

        public static Vector3 ToVector3(this Vector3D vector)
        {
            return new Vector3((float)vector.X, (float)vector.Y, (float)vector.Z);
        }

        /// <summary>
        /// The homogeneous vector as a point: X, Y and Z divided by W (unchanged when W is 0).
        /// </summary>
        public static Vector3 ToVector3(this Vector4 vector)
        {
            if (vector.W == 0)
                return new Vector3(vector.X, vector.Y, vector.Z);
            return new Vector3(vector.X / vector.W, vector.Y / vector.W, vector.Z / vector.W);
        }

        public static Point3D ToPoint3D(this Vector3 vector)
        {
            return new Point3D(vector.X, vector.Y, vector.Z);
        }

        public static Vector3D ToVector3D(this Vector3 vector)
        {
            return new Vector3D(vector.X, vector.Y, vector.Z);
        }

        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2((float)point.X, (float)point.Y);
        }

        public static Point ToPoint(this Vector2 vector)
        {
            return new Point(vector.X, vector.Y);
        }

        public static Color4 ToColor4(this System.Windows.Media.Color color)
        {
            return new Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }

        /// <summary>Same layout (row vectors, translation in the fourth row) in both types.</summary>
        public static Matrix3D ToMatrix3D(this Matrix m)
        {
            return new Matrix3D(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        public static Matrix ToMatrix(this Matrix3D m)
        {
            return new Matrix((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                              (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                              (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                              (float)m.OffsetX, (float)m.OffsetY, (float)m.OffsetZ, (float)m.M44);
        }

        /// <summary>
        /// The inverse matrix, or Matrix.Zero when the matrix cannot be inverted.
        /// </summary>
        public static Matrix Inverted(this Matrix m)
        {
            if (m.Determinant() == 0)
                return Matrix.Zero;
            return Matrix.Invert(m);
        }

        /// <summary>
        /// The point's position on the viewport, in pixels from the top left corner.
        /// </summary>
        public static Point Project(this Point3D point, Viewport3DX viewport)
        {
            return viewport.Project(point);
        }
    }
}
