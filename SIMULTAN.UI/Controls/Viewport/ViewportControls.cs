using HelixToolkit.Wpf.SharpDX;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace SIMULTAN.UI.Controls.Viewport
{
    /// <summary>
    /// The 3D viewport of the application. A <see cref="ViewCube"/> beside it turns its camera.
    /// </summary>
    public class Viewport3DXExt : Viewport3DX
    {
    }

    /// <summary>
    /// Turns the camera of a viewport to one of the main directions: the buttons look from the top, from the four
    /// compass directions (Y is up, north is -Z, east is +X) or from the front-right corner, and keep the distance of the camera
    /// to the point it looks at. The viewport is the first <see cref="Viewport3DX"/> next to the cube (in the same parent panel).
    /// </summary>
    public class ViewCube : Control
    {
        static ViewCube()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewCube), new FrameworkPropertyMetadata(typeof(ViewCube)));
        }

        /// <summary>
        /// Looks from the given side ("Top", "North", "East", "South", "West" or "Corner"); the command parameter of the buttons
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand LookFromCommand = new System.Windows.Input.RoutedCommand(nameof(LookFromCommand), typeof(ViewCube));

        public ViewCube()
        {
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(LookFromCommand, (s, e) => this.LookFrom(e.Parameter as string)));
        }

        /// <summary>
        /// Returns the look direction for a side, or null for an unknown side
        /// </summary>
        /// <returns>The direction the camera looks in</returns>
        public static Vector3D? LookDirectionOf(string side)
        {
            switch (side)
            {
                case "Top": return new Vector3D(0, -1, 0);
                case "North": return new Vector3D(0, 0, 1);
                case "South": return new Vector3D(0, 0, -1);
                case "East": return new Vector3D(-1, 0, 0);
                case "West": return new Vector3D(1, 0, 0);
                case "Corner": return new Vector3D(-1, -1, -1);
                default: return null;
            }
        }

        /// <summary>
        /// Turns the camera of the viewport to look from a side
        /// </summary>
        /// <param name="side">The side (see <see cref="LookFromCommand"/>)</param>
        public void LookFrom(string side)
        {
            var viewport = FindViewport();
            var direction = LookDirectionOf(side);
            if (!(viewport?.Camera is HelixToolkit.Wpf.SharpDX.ProjectionCamera camera) || direction == null)
                return;

            double distance = camera.LookDirection.Length;
            var target = camera.Position + camera.LookDirection;
            var look = direction.Value;
            look.Normalize();
            look *= distance;

            camera.LookDirection = look;
            camera.Position = target - look;
            camera.UpDirection = side == "Top" ? new Vector3D(0, 0, -1) : new Vector3D(0, 1, 0);
            viewport.InvalidateRender();
        }

        private Viewport3DX FindViewport()
        {
            if (this.Parent is Panel panel)
            {
                foreach (var child in panel.Children)
                    if (child is Viewport3DX vp)
                        return vp;
            }
            return null;
        }
    }
}
