/*
 * Routes mouse and keyboard input on a 3D site viewport to the view model's move, rotate,
 * selection and panning actions, and draws building name labels over the scene. When the data
 * context changes, the control hands itself to the view model, listens to its property changes,
 * and subscribes to the depth mesh communicator, which reports a sampled depth point as normalized
 * device coordinates. During a move or a pan, mouse moves ask for a depth sample on the next
 * frame. The returned point is turned back into world space and then either drives the move
 * operation or becomes the camera target. Panning measures the cursor in DPI-scaled screen
 * coordinates and wraps the cursor to the opposite viewport edge when it leaves.
 */
using GeometryViewer.Model;
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using HelixToolkit.Wpf.SharpDX.Utilities;
using SIMULTAN.Util.Win32Interop;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Threading;

namespace SitePlanner
{
    /// <summary>
    /// Interaction logic for SitePlannerViewportWidget.xaml
    /// </summary>
    public partial class SitePlannerViewportWidget : UserControl
    {
        #region PAN

        /// <summary>
        /// Last cursor position in viewport coordinates, updated on every preview mouse move. The
        /// move operation reads it later, when the requested depth sample arrives.
        /// </summary>
        private Point mousePoint = new Point();
        /// <summary>
        /// Cursor position from the previous pan step, in DPI-scaled screen coordinates. The pan
        /// delta is measured against it.
        /// </summary>
        private Point previousPoint = new Point();

        /// <summary>
        /// Set on every right button press and cleared on its release, whether or not panning
        /// starts.
        /// </summary>
        public bool IsRightMouseDown { get; private set; }

        #endregion

        /// <summary>
        /// Dispatcher of the thread that built the control. Entity synchronization is run through
        /// its Invoke.
        /// </summary>
        private Dispatcher dispatcher;

        private SitePlanner.Viewport.SitePlannerViewportWidgetVM VM
        {
            get
            {
                // A direct cast, so any other non-null data context type throws here.
                return (SitePlanner.Viewport.SitePlannerViewportWidgetVM)DataContext;
            }
        }

        public SitePlannerViewportWidget()
        {
            InitializeComponent();
            DataContextChanged += SitePlannerViewportWidget_DataContextChanged;
            // Loaded and Unloaded both rebuild the label overlay, because UpdateBuildingNames
            // decides from IsLoaded whether to attach the per-frame handler.
            Loaded += (s, e) => UpdateBuildingNames();
            Unloaded += (s, e) => UpdateBuildingNames();
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void SitePlannerViewportWidget_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches the previous view model so its property changes no longer reach this
            // control.
            if (e.OldValue is Viewport.SitePlannerViewportWidgetVM oldVM)
                oldVM.PropertyChanged -= VM_PropertyChanged;
            if (DataContext is Viewport.SitePlannerViewportWidgetVM)
            {
                // Gives the view model a reference to this control.
                VM.ViewportControl = this;
                VM.PropertyChanged += VM_PropertyChanged;

                VM.UpdateTileManager();
            }

            UpdateBuildingNames();

            // Depth samples requested in ViewportControl_PreviewMouseMove come back through this
            // event.
            this.DepthMeshGeometry.Communicator.ReturnNDCPoint += Communicator_ReturnNDCPoint;
        }

        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The overlay is rebuilt only when DisplayBuildingNames changes.
            if (e.PropertyName == nameof(Viewport.SitePlannerViewportWidgetVM.DisplayBuildingNames))
                UpdateBuildingNames();
        }

        /// <summary>
        /// Shows the building names (placed anew each frame) while the view is loaded and the view model displays them,
        /// otherwise removes them
        /// </summary>
        private void UpdateBuildingNames()
        {
            // Detaching first keeps the handler attached at most once, whatever the earlier state.
            // Clearing the canvas removes old labels; they are recreated on the next frame.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            BuildingNamesCanvas.Children.Clear();
            if (IsLoaded && DataContext is Viewport.SitePlannerViewportWidgetVM && VM.DisplayBuildingNames)
                CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Materialized once because both the count and index access are used below.
            var names = VM.BuildingNamePositions().ToList();
            // Reuses the existing TextBlocks, removing surplus ones from the end and adding
            // missing ones. For example, 5 labels and 3 names removes indices 4 and 3.
            while (BuildingNamesCanvas.Children.Count > names.Count)
                BuildingNamesCanvas.Children.RemoveAt(BuildingNamesCanvas.Children.Count - 1);
            while (BuildingNamesCanvas.Children.Count < names.Count)
                BuildingNamesCanvas.Children.Add(new TextBlock { Foreground = Brushes.White, Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)) });

            var camera = (HelixToolkit.Wpf.SharpDX.ProjectionCamera)ViewportControl.Camera;
            for (int i = 0; i < names.Count; i++)
            {
                var label = (TextBlock)BuildingNamesCanvas.Children[i];
                // Maps the world position to viewport pixels. The label's top-left corner is
                // placed there.
                var screen = ViewportControl.Project(names[i].Position);
                label.Text = names[i].Name;
                // Names of buildings behind the camera are not shown
                label.Visibility = Vector3D.DotProduct(names[i].Position - camera.Position, camera.LookDirection) > 0 ? Visibility.Visible : Visibility.Collapsed;
                Canvas.SetLeft(label, screen.X);
                Canvas.SetTop(label, screen.Y);
            }
        }

        private void Communicator_ReturnNDCPoint(object sender, Point4D ndcPoint)
        {
            // Only samples with depth below 1, in front of the far plane, are used.
            if (ndcPoint.Z < 1)
            {
                // The inverted view-projection matrix maps the NDC point back to homogeneous world
                // coordinates. Dividing by W gives the Cartesian point, so (2, 4, 6, 2) becomes
                // (1, 2, 3).
                Point4D worldPos = this.ViewportControl.GetViewProjectionMatrix().Inverted().ToMatrix3D().Transform(ndcPoint);
                Vector3D worldPos2 = new Vector3D(worldPos.X / worldPos.W, worldPos.Y / worldPos.W, worldPos.Z / worldPos.W);
                if (this.VM.MoveOperation.IsStarted)
                {

                    // The hit point is converted with FromWSToWGS before it reaches the move
                    // operation.
                    this.VM.MoveOperation.Transform(mousePoint, this.ViewportControl, (Vector3D)VM.FromWSToWGS((Point3D)worldPos2));
                    // Invoke runs synchronously, so the entities are updated before this handler
                    // returns.
                    this.dispatcher.Invoke(() =>
                    {
                        VM.SynchronizeEntities();
                    });
                }
                else if (this.VM.IsPanning)
                {
                    // While panning, the depth sample is taken at the viewport centre, so the
                    // point under the centre becomes the camera target.
                    this.VM.SetCameraTarget((Point3D)worldPos2);
                }
            }
        }

        private void SitePlannerViewportWidget_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Viewport3DX source = e.Source as Viewport3DX;

            // The move operation and then the rotate operation may each mark the press handled.
            // Only an unhandled press selects. A miss clears the selection, and a hit that is not
            // a MeshGeometryModel3D passes null.
            if (!e.Handled) VM.MoveOperation.MouseDown(e);
            if (!e.Handled) VM.RotateOperation.MouseDown(e);
            if (!e.Handled)
            {
                if (source.FindNearest(e.GetPosition(source), out var hit, out var normal, out var element3d, out var node))
                {
                    var hitMeshModel = (element3d as FrameworkContentElement).DataContext as MeshGeometryModel3D;
                    VM.SetSelectedObject(hitMeshModel);
                }
                else
                {
                    VM.SetSelectedObject(null);
                }
            }
        }

        public void ZoomTo(Rect3D bounds, double animationTime = 0)
        {
            // Shrinks the box to half its size around the same centre before fitting. For example,
            // X=0 with SizeX=10 becomes X=2.5 with SizeX=5, and the centre stays at 5.
            double margin = 0.5;
            bounds.X += bounds.SizeX * (1 - margin) / 2;
            bounds.Y += bounds.SizeY * (1 - margin) / 2;
            bounds.Z += bounds.SizeZ * (1 - margin) / 2;
            bounds.SizeX *= margin;
            bounds.SizeY *= margin;
            bounds.SizeZ *= margin;

            this.ViewportControl.ZoomExtents(bounds, animationTime);
        }

        private void ViewportControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Read before any gesture starts an operation. The key that starts an operation
            // therefore does not synchronize, while keys during an operation, such as Enter or
            // Escape, do.
            bool wasTransforming = VM.MoveOperation.IsStarted || VM.RotateOperation.IsStarted;
            // The move gesture is checked first, so one key starts at most one operation.
            if (UserSettings.MoveGesture.Matches(this, e))
            {
                VM.MoveOperation.Start(ViewportControl);
                e.Handled = true;
            }
            else if (UserSettings.RotateGesture.Matches(this, e))
            {
                VM.RotateOperation.Start(ViewportControl);
                e.Handled = true;
            }

            // A key that matched a gesture is already handled and is not forwarded.
            if (!e.Handled) VM.MoveOperation.KeyDown(e);
            if (!e.Handled) VM.RotateOperation.KeyDown(e);
            // Typed values, Enter and Escape change the geo references without a mouse move
            if (wasTransforming)
                VM.SynchronizeEntities();
        }

        private void ViewportControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases reach both operations, whether or not they are handled.
            VM.MoveOperation.KeyUp(e);
            VM.RotateOperation.KeyUp(e);
        }

        private void ViewportControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled) VM.MoveOperation.MouseUp(e, ViewportControl);
            if (!e.Handled) VM.RotateOperation.MouseUp(e, ViewportControl);
        }

        private void ViewportControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(ViewportControl);
            this.mousePoint = mousePos;

            // A move is not applied here. Instead, it requests a depth sample at the cursor pixel
            // and forces a render, and Communicator_ReturnNDCPoint applies the move once the
            // sample arrives.
            if (this.VM.MoveOperation.IsStarted)
            {
                this.DepthMeshGeometry.Communicator.MouseClickPoint = mousePos;
                this.DepthMeshGeometry.Communicator.SamplePointNextFrame = true;
                this.ViewportControl.InvalidateRender();
            }
            else if (this.VM.RotateOperation.IsStarted)
            {
                // Rotation works from the cursor alone and needs no depth sample.
                VM.RotateOperation.Transform(mousePos, ViewportControl, new Vector3D());
                this.ViewportControl.InvalidateRender();

                this.dispatcher.Invoke(() =>
                {
                    VM.SynchronizeEntities();
                });
            }

            if (this.VM.IsPanning)
            {
                Point mouseDpiScreenPos = ToDpiScreenPos(mousePos);
                // The delta uses the unwrapped cursor position, so a wrap jump never shows up as
                // camera movement.
                var mouseDif = mouseDpiScreenPos - previousPoint;

                var screenTopLeft = ToDpiScreenPos(new Point(0, 0));
                var screenBottomRight = ToDpiScreenPos(new Point(this.ViewportControl.ActualWidth, this.ViewportControl.ActualHeight));


                bool setPrevAndMousePos = false;
                // Wraps the cursor across the viewport. If the viewport spans screen X 100 to 900,
                // a cursor at 95 is moved to 900.
                if (mouseDpiScreenPos.X < screenTopLeft.X)
                {
                    mouseDpiScreenPos.X = screenBottomRight.X;
                    setPrevAndMousePos = true;
                }
                else if (mouseDpiScreenPos.X > screenBottomRight.X)
                {
                    mouseDpiScreenPos.X = screenTopLeft.X;
                    setPrevAndMousePos = true;

                }
                if (mouseDpiScreenPos.Y < screenTopLeft.Y)
                {
                    mouseDpiScreenPos.Y = screenBottomRight.Y;
                    setPrevAndMousePos = true;
                }
                else if (mouseDpiScreenPos.Y > screenBottomRight.Y)
                {
                    mouseDpiScreenPos.Y = screenTopLeft.Y;
                    setPrevAndMousePos = true;

                }
                if (setPrevAndMousePos)
                {
                    // The next delta is measured from the position where the cursor was placed.
                    previousPoint = new Point((int)mouseDpiScreenPos.X, (int)mouseDpiScreenPos.Y);
                    // SetCursorPos takes integer device pixel screen coordinates, so the wrapped
                    // position is scaled back to device pixels and truncated.
                    PresentationSource source = PresentationSource.FromVisual(ViewportControl);
                    User32.SetCursorPos((int)(mouseDpiScreenPos.X * source.CompositionTarget.TransformToDevice.M11),
                                        (int)(mouseDpiScreenPos.Y * source.CompositionTarget.TransformToDevice.M22));
                }
                else
                {
                    previousPoint = mouseDpiScreenPos;
                }

                this.VM.PanCamera(mouseDif);

                // Each pan step samples depth at the viewport centre; Communicator_ReturnNDCPoint
                // uses the result as the camera target.
                this.DepthMeshGeometry.Communicator.MouseClickPoint = new Point(this.ViewportControl.ActualWidth / 2, this.ViewportControl.ActualHeight / 2);
                this.DepthMeshGeometry.Communicator.SamplePointNextFrame = true;
                this.ViewportControl.InvalidateRender();
            }
        }

        private void ViewportControl_RenderExceptionOccurred(object sender, RelayExceptionEventArgs e)
        {
            // Render exceptions are only written to the console.
            Console.WriteLine(e);
        }

        private void ViewportControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Viewport3DX source = e.Source as Viewport3DX;

            // Unlike a single click, a miss or a non-mesh hit does nothing.
            if (source.FindNearest(e.GetPosition(source), out var hit, out var normal, out var element3d, out var node))
            {
                var hitMeshModel = (element3d as FrameworkContentElement).DataContext as MeshGeometryModel3D;
                if (hitMeshModel != null)
                {
                    VM.ModelDoubleClicked(hitMeshModel);
                }
            }
        }

        private void ViewportControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                this.IsRightMouseDown = true;
            }

            // The middle button always starts panning, and the right button does so only in Pan
            // camera mode. Capturing the mouse keeps move events arriving outside the viewport,
            // and marking the event handled hides the press from later handlers.
            if (e.ChangedButton == MouseButton.Middle || (VM.CurrentCameraMode == SitePlanner.Viewport.SitePlannerViewportWidgetVM.CameraMode.Pan && e.ChangedButton == MouseButton.Right))
            {
                ViewportControl.CaptureMouse();
                Point mouseDpiScreenPos = ToDpiScreenPos(e.GetPosition(ViewportControl));
                VM.StartPanning(mouseDpiScreenPos);
                previousPoint = mouseDpiScreenPos;
                Mouse.OverrideCursor = Cursors.ScrollAll;
                e.Handled = true;
                return;
            }
        }

        private void ViewportControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                this.IsRightMouseDown = false;
            }

            // Releasing either button ends an active pan, whatever the camera mode.
            if (e.ChangedButton == MouseButton.Middle || e.ChangedButton == MouseButton.Right)
            {
                if (VM.IsPanning)
                {
                    VM.StopPanning();
                    ViewportControl.ReleaseMouseCapture();
                    Mouse.OverrideCursor = null;
                    e.Handled = true;
                }
            }
        }

        private Point ToDpiScreenPos(Point point)
        {
            // PointToScreen returns device pixels. TransformFromDevice scales them to
            // device-independent units, so at 150% scaling, with M11 = 1/1.5, a screen X of 300
            // becomes 200.
            Point screenPos = ViewportControl.PointToScreen(point);
            PresentationSource source = PresentationSource.FromVisual(ViewportControl);
            return new Point(screenPos.X * source.CompositionTarget.TransformFromDevice.M11,
                             screenPos.Y * source.CompositionTarget.TransformFromDevice.M22);
        }
    }
}
