// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the 3D viewport control. It holds the scene elements
// (Items), the camera and the effects manager, and computes projection, picking rays, hit tests and zooming from
// the camera and its size. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using HelixToolkit.Wpf.SharpDX.Utilities;
using SharpDX;
using Point = System.Windows.Point;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// Shows the Element3D items with a camera.
    /// </summary>
    public class Viewport3DX : ItemsControl
    {
        public Viewport3DX()
        {
            RenderContext = new RenderContext(this);
            Camera = new PerspectiveCamera();
            // The items are scene elements, not visuals: the template shows only the background (which also takes
            // the mouse input), no item containers.
            var background = new FrameworkElementFactory(typeof(Border));
            background.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            SetCurrentValue(TemplateProperty, new ControlTemplate(typeof(Viewport3DX)) { VisualTree = background });
            SetCurrentValue(BackgroundProperty, System.Windows.Media.Brushes.Transparent);
        }

        public Camera Camera { get; set; }

        /// <summary>The techniques the items are drawn with.</summary>
        public IEffectsManager EffectsManager { get; set; }

        /// <summary>The current view, projection and screen matrices.</summary>
        public RenderContext RenderContext { get; }

        /// <summary>Raised when drawing fails (the stand-in draws nothing).</summary>
        public event EventHandler<RelayExceptionEventArgs> RenderExceptionOccurred;

        /// <summary>Requests a new frame; the stand-in only refreshes the WPF visual.</summary>
        public void InvalidateRender()
        {
            InvalidateVisual();
        }

        /// <summary>World to clip space (view * projection).</summary>
        public Matrix GetViewProjectionMatrix()
        {
            return RenderContext.ViewMatrix * RenderContext.ProjectionMatrix;
        }

        /// <summary>The point's position on the viewport, in pixels from the top left corner.</summary>
        public Vector2 Project(Vector3 point)
        {
            var screen = Vector3.TransformCoordinate(point, RenderContext.ScreenViewProjectionMatrix);
            return new Vector2(screen.X, screen.Y);
        }

        /// <summary>The point's position on the viewport, in pixels from the top left corner.</summary>
        public Point Project(Point3D point)
        {
            return Project(point.ToVector3()).ToPoint();
        }

        /// <summary>
        /// The ray through a viewport pixel, direction normalized: from the camera position for a perspective
        /// projection, from the pixel's place on the camera plane for a parallel one.
        /// </summary>
        public Ray UnProject(Vector2 point)
        {
            var projection = RenderContext.ProjectionMatrix;
            var inverseView = RenderContext.ViewMatrix.Inverted();
            float x = (2 * point.X / RenderContext.ActualWidth - 1) / projection.M11;
            float y = (1 - 2 * point.Y / RenderContext.ActualHeight) / projection.M22;
            bool perspective = projection.M44 == 0;
            var origin = perspective ? Vector3.Zero : new Vector3(x, y, 0);
            var direction = perspective ? new Vector3(x, y, -1) : new Vector3(0, 0, -1);
            return new Ray(Vector3.TransformCoordinate(origin, inverseView), Vector3.Normalize(Vector3.TransformNormal(direction, inverseView)));
        }

        /// <summary>
        /// All hits of the ray through the pixel with the items, nearest first.
        /// </summary>
        private IList<HitTestResult> FindHits(Point position)
        {
            var ray = UnProject(position.ToVector2());
            var hits = new List<HitTestResult>();
            foreach (var element in Items.OfType<Element3D>())
                element.HitTest(RenderContext, ray, ref hits);
            return hits.OrderBy(h => h.Distance).ToList();
        }

        /// <summary>
        /// The nearest item under the pixel: hit point, surface normal, element and its scene node.
        /// </summary>
        /// <returns>False when no item is under the pixel.</returns>
        public bool FindNearest(Point position, out Point3D point, out Vector3D normal, out Element3D model, out SceneNode node)
        {
            var hit = FindHits(position).FirstOrDefault();
            point = hit != null ? hit.PointHit.ToPoint3D() : new Point3D();
            normal = hit != null ? hit.NormalAtHit.ToVector3D() : new Vector3D();
            model = hit != null ? hit.ModelHit as Element3D : null;
            node = model != null ? model.SceneNode : null;
            return hit != null;
        }

        /// <summary>
        /// Moves the camera back along its look direction until the bounds fill the view (no animation in the
        /// stand-in; animationTime is not used).
        /// </summary>
        public void ZoomExtents(Rect3D bounds, double animationTime = 0)
        {
            var camera = Camera as ProjectionCamera;
            if (camera == null || bounds.IsEmpty)
                return;
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            if (radius <= 0)
                return;
            double distance = radius;
            if (camera is PerspectiveCamera perspective)
            {
                double aspect = RenderContext.ActualWidth / RenderContext.ActualHeight;
                double horizontal = perspective.FieldOfView * Math.PI / 180;
                double vertical = 2 * Math.Atan(Math.Tan(horizontal / 2) / aspect);
                distance = radius / Math.Sin(Math.Min(horizontal, vertical) / 2);
            }
            var direction = camera.LookDirection;
            if (direction.LengthSquared == 0)
                direction = new Vector3D(0, 0, -1);
            direction.Normalize();
            camera.LookDirection = direction * distance;
            camera.Position = center - camera.LookDirection;
        }
    }
}
