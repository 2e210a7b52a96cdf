// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: cameras of a viewport (view and projection
// matrices computed from position, look direction and lens).
using System;
using System.Windows.Media.Media3D;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// A camera: gives the view and projection matrices of a viewport (right-handed, row vectors).
    /// </summary>
    public abstract class Camera
    {
        public abstract Matrix CreateViewMatrix();

        /// <param name="aspectRatio">Viewport width / height.</param>
        public abstract Matrix CreateProjectionMatrix(float aspectRatio);

        public Matrix3D GetViewMatrix3D()
        {
            return CreateViewMatrix().ToMatrix3D();
        }
    }

    /// <summary>
    /// A camera placed at Position, looking along LookDirection (its length is the distance to the target).
    /// </summary>
    public abstract class ProjectionCamera : Camera
    {
        public Point3D Position { get; set; } = new Point3D(0, 0, 5);
        public Vector3D LookDirection { get; set; } = new Vector3D(0, 0, -5);
        public Vector3D UpDirection { get; set; } = new Vector3D(0, 1, 0);
        public double NearPlaneDistance { get; set; } = 0.001;
        public double FarPlaneDistance { get; set; } = 1e5;

        public override Matrix CreateViewMatrix()
        {
            var position = Position.ToVector3();
            return Matrix.LookAtRH(position, position + LookDirection.ToVector3(), UpDirection.ToVector3());
        }
    }

    /// <summary>
    /// A camera with perspective; FieldOfView is the horizontal opening angle in degrees.
    /// </summary>
    public class PerspectiveCamera : ProjectionCamera
    {
        public double FieldOfView { get; set; } = 45.0;

        public override Matrix CreateProjectionMatrix(float aspectRatio)
        {
            double horizontal = FieldOfView * Math.PI / 180.0;
            float vertical = (float)(2 * Math.Atan(Math.Tan(horizontal / 2) / aspectRatio));
            return Matrix.PerspectiveFovRH(vertical, aspectRatio, (float)NearPlaneDistance, (float)FarPlaneDistance);
        }
    }
}
