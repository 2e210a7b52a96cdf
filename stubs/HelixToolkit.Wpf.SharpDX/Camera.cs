// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: cameras of a viewport (view and projection
// matrices computed from position, look direction and lens).
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// A camera: gives the view and projection matrices of a viewport (right-handed, row vectors).
    /// </summary>
    public abstract class Camera : DependencyObject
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
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(Point3D),
            typeof(ProjectionCamera), new PropertyMetadata(new Point3D(0, 0, 5)));
        public static readonly DependencyProperty LookDirectionProperty = DependencyProperty.Register(nameof(LookDirection), typeof(Vector3D),
            typeof(ProjectionCamera), new PropertyMetadata(new Vector3D(0, 0, -5)));
        public static readonly DependencyProperty UpDirectionProperty = DependencyProperty.Register(nameof(UpDirection), typeof(Vector3D),
            typeof(ProjectionCamera), new PropertyMetadata(new Vector3D(0, 1, 0)));
        public static readonly DependencyProperty NearPlaneDistanceProperty = DependencyProperty.Register(nameof(NearPlaneDistance), typeof(double),
            typeof(ProjectionCamera), new PropertyMetadata(0.001));
        public static readonly DependencyProperty FarPlaneDistanceProperty = DependencyProperty.Register(nameof(FarPlaneDistance), typeof(double),
            typeof(ProjectionCamera), new PropertyMetadata(1e5));

        public Point3D Position { get { return (Point3D)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }
        public Vector3D LookDirection { get { return (Vector3D)GetValue(LookDirectionProperty); } set { SetValue(LookDirectionProperty, value); } }
        public Vector3D UpDirection { get { return (Vector3D)GetValue(UpDirectionProperty); } set { SetValue(UpDirectionProperty, value); } }
        public double NearPlaneDistance { get { return (double)GetValue(NearPlaneDistanceProperty); } set { SetValue(NearPlaneDistanceProperty, value); } }
        public double FarPlaneDistance { get { return (double)GetValue(FarPlaneDistanceProperty); } set { SetValue(FarPlaneDistanceProperty, value); } }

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
        public static readonly DependencyProperty FieldOfViewProperty = DependencyProperty.Register(nameof(FieldOfView), typeof(double),
            typeof(PerspectiveCamera), new PropertyMetadata(45.0));

        public double FieldOfView { get { return (double)GetValue(FieldOfViewProperty); } set { SetValue(FieldOfViewProperty, value); } }

        public override Matrix CreateProjectionMatrix(float aspectRatio)
        {
            double horizontal = FieldOfView * Math.PI / 180.0;
            float vertical = (float)(2 * Math.Atan(Math.Tan(horizontal / 2) / aspectRatio));
            return Matrix.PerspectiveFovRH(vertical, aspectRatio, (float)NearPlaneDistance, (float)FarPlaneDistance);
        }
    }
}
