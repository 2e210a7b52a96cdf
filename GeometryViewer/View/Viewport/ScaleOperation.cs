using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using SIMULTAN.UI.Controls.MouseFollowWindow;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Scales the selected vertices and the sizes of their proxies around the reference point. The factor follows the
    /// distance of the mouse from the reference point (relative to the distance where the mouse was when the operation
    /// started), or is typed into the input window: one factor for the world axes (<see cref="ScaleModeEnum.Uniform"/>),
    /// one for the two axes of the view plane (<see cref="ScaleModeEnum.Uniform2D"/>) or one per world axis
    /// (<see cref="ScaleModeEnum.NonUniform"/>).
    /// Also holds the computations of a scale transformation: positions are scaled around a reference point in a local
    /// coordinate system, proxy sizes are scaled per axis.
    /// </summary>
    public class ScaleOperation : GeometryTransformOperation
    {
        private MouseFollowWindowHandle<ScaleInputWindow> scaleInputWindow;
        private ScaleInputWindowVM scaleInputWindowVM;

        /// <summary>
        /// The factors along the axes of the local coordinate system
        /// </summary>
        private Vector3D scalingFactor;

        /// <summary>
        /// The axes of the local coordinate system the factors apply to
        /// </summary>
        private Vector3D localX, localY, localZ;

        /// <summary>
        /// The distance (in viewport coordinates) of the mouse from the reference point that stands for the factor 1.
        /// Zero until the mouse position is known.
        /// </summary>
        private double startDistance;

        /// <summary>
        /// Per vertex, the proxy sizes at start, in the same order as its ProxyGeometries
        /// </summary>
        private Dictionary<Vertex, IList<Vector3D>> originalProxySizes;

        /// <summary>
        /// True, if the current click starts at the end of an operation
        /// </summary>
        private bool isEndingClick;

        /// <summary>
        /// The command to start this operation from the UI.<para/>
        /// Parameter ... Not used
        /// </summary>
        public ICommand ScaleCommand { get; private set; }

        /// <summary>
        /// Creates a new ScaleOperation instance
        /// </summary>
        /// <param name="parentVM">The parent ViewModel</param>
        public ScaleOperation(CustomViewportVM parentVM) : base(parentVM)
        {
            ScaleCommand = new LCommand(x =>
            {
                this.Start(parentVM.ViewportControl);
            });
            InteractionModeChanged += ScaleOperation_InteractionModeChanged;

            scalingFactor = new Vector3D(1, 1, 1);
            localX = new Vector3D(1, 0, 0);
            localY = new Vector3D(0, 1, 0);
            localZ = new Vector3D(0, 0, 1);
        }

        #region Start Transformation

        /// <summary>
        /// Starts with the selected geometry. Only starts from None, so a second command during a running scale is ignored.
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        public void Start(Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.None)
            {
                var (geometry, referencePoint) = GetTransformVertices();
                Start(viewport, geometry, referencePoint);
            }
        }

        /// <summary>
        /// Starts this operation with the supplied geometry
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        /// <param name="geometry">The geometry to transform</param>
        /// <param name="referencePoint">The fixed point of the scaling</param>
        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> geometry, Point3D referencePoint)
        {
            Start(viewport, geometry, referencePoint, new List<ScaleModeEnum>() { ScaleModeEnum.Uniform, ScaleModeEnum.Uniform2D, ScaleModeEnum.NonUniform });
        }

        /// <summary>
        /// Starts this operation with the supplied geometry
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        /// <param name="geometry">The geometry to transform</param>
        /// <param name="referencePoint">The fixed point of the scaling</param>
        /// <param name="availableModes">List of available <see cref="ScaleModeEnum"/> modes</param>
        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> geometry, Point3D referencePoint, List<ScaleModeEnum> availableModes)
        {
            this.StartOperation();

            // Scaling changes the shape, so the model has to allow deforming and moving
            var allowedGeometries = geometry.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Deform | GeometryOperationPermissions.Move));

            //clear transformation lists
            this.tfGeometries.Clear();
            this.tfVertices.Clear();
            this.vertexInitialPositions.Clear();
            this.parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
            if (allowedGeometries != null && allowedGeometries.Count() > 0)
            {
                this.referencePoint = referencePoint;
                this.parentVM.OverlayVM.TransformReferencePoint = this.referencePoint;
                this.scalingFactor = new Vector3D(1, 1, 1);
                this.startDistance = 0;

                // Made fresh on each start, so sizes from an earlier operation never leak into this one's undo entry
                originalProxySizes = new Dictionary<Vertex, IList<Vector3D>>();

                foreach (var g in allowedGeometries)
                {
                    tfGeometries.Add(g);
                    parentVM.OverlayVM.SnapIgnoreGeometry.Add(g);

                    if (g is Vertex v)
                    {
                        tfVertices.Add(v);
                        vertexInitialPositions[v] = v.Position;

                        if (v.ProxyGeometries.Count > 0)
                            originalProxySizes[v] = v.ProxyGeometries.Select(x => x.Size).ToList();
                    }
                }

                //Get the affected geometry models
                this.tfModels = tfVertices.Select(x => x.ModelGeometry).Distinct().ToList();

                //Get the start position for the transform window
                var scaleInputWindowStartPosition = viewport.PointToScreen(Mouse.GetPosition(viewport));
                if (!viewport.IsMouseOver)
                    scaleInputWindowStartPosition = viewport.PointToScreen(viewport.Project(referencePoint));

                PresentationSource source = PresentationSource.FromVisual(viewport);
                Point scaleInputWindowStartPositionDevice = new Point(scaleInputWindowStartPosition.X * source.CompositionTarget.TransformFromDevice.M11,
                    scaleInputWindowStartPosition.Y * source.CompositionTarget.TransformFromDevice.M22);

                if (this.scaleInputWindow != null)
                    CloseScaleInputWindow();

                this.scaleInputWindowVM = new ScaleInputWindowVM(viewport, availableModes);
                this.scaleInputWindowVM.Dimensions.TransformationChanged += ScaleInputWindowVM_TransformChanged;
                scaleInputWindow = MouseFollowWindowBase.StartInNewThread<ScaleInputWindow>(viewport, scaleInputWindowVM, scaleInputWindowStartPositionDevice);

                // Only the model of the first vertex gets this offset algorithm; EndOperation resets the same model
                tfVertices.First().ModelGeometry.OffsetModel.Generator.Algorithm = Algorithms.Generation.OffsetAlgorithm.Interpolate;
                this.Mode = TransformInteractionModeEnum.Transform;

                NotifyTransformStarted(new GeometryTransformStartedEventArgs(GeometryModelAlgorithms.GetAllAffectedGeometries(tfVertices).ToList()));

                if (viewport.IsMouseOver)
                    Transform(Mouse.GetPosition(viewport), viewport);
            }
        }

        #endregion

        #region Mouse Handling

        /// <summary>
        /// Transforms the geometry
        /// </summary>
        /// <param name="p">The cursor position in control space</param>
        public override void Transform(Point p, Viewport3DX viewport)
        {
            if (!this.isStarted) return;

            var screenPoint = viewport.PointToScreen(p);
            PresentationSource source = PresentationSource.FromVisual(viewport);
            Point screenPointDevice = new Point(screenPoint.X * source.CompositionTarget.TransformFromDevice.M11, screenPoint.Y * source.CompositionTarget.TransformFromDevice.M22);

            if (Mode == TransformInteractionModeEnum.Transform)
            {
                // The factor is the distance of the mouse from the reference point, relative to the first distance known
                double distance = (p - parentVM.OverlayVM.TransformReferencePoint2D).Length;
                if (startDistance == 0)
                    startDistance = distance;

                parentVM.OverlayVM.ScaleGizmoRadius = distance;
                // Feeding the factor to the window raises its change event, which moves the vertices
                scaleInputWindowVM.Transform(startDistance == 0 ? 1.0 : distance / startDistance);
            }
            else if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                var ray = viewport.UnProject(new Vector2((float)p.X, (float)p.Y));
                this.parentVM.OverlayVM.HandleSnap(ray, p, viewport, SnapModeEnum.All);
            }

            if (Mode != TransformInteractionModeEnum.None)
                scaleInputWindow.Move(screenPointDevice);
        }

        /// <summary>
        /// Commits this operation and registers its undo step
        /// </summary>
        public override void Commit()
        {
            var lastSnap = this.parentVM.OverlayVM.SnapGeometry;
            isEndingClick = false;
            this.CloseScaleInputWindow();
            var endParams = this.EndOperation(true, lastSnap);
            if (endParams.RegisterUndo)
            {
                // The positions dictionary is copied because vertexInitialPositions is cleared on the next start
                var undoItem = new ScaleUndoItem(new Dictionary<Vertex, Point3D>(vertexInitialPositions), GeometryTransformOperation.TransformRange,
                    originalProxySizes, referencePoint, scalingFactor, localX, localY, localZ);
                this.parentVM.ParentVM.UndoManager.Register(undoItem);
            }

            if (endParams.InvokeOperationFinished)
                this.tfGeometries.First().ModelGeometry.OnOperationFinished(tfGeometries);
        }

        /// <summary>
        /// Aborts this operation; the vertices and proxies get their start positions and sizes back
        /// </summary>
        public override void Abort()
        {
            isEndingClick = false;
            this.CloseScaleInputWindow();
            var endParams = this.EndOperation(false, null);
            if (endParams.UndoTransform)
            {
                var undoItem = new ScaleUndoItem(new Dictionary<Vertex, Point3D>(vertexInitialPositions), GeometryTransformOperation.TransformRange,
                    originalProxySizes, referencePoint, scalingFactor, localX, localY, localZ);
                undoItem.Undo();
            }
        }

        /// <summary>
        /// Calls when a key was pressed
        /// </summary>
        public override void KeyDown(KeyEventArgs args)
        {
            if (Mode != TransformInteractionModeEnum.None)
            {
                if (UserSettings.CancelGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                        this.Abort();

                    args.Handled = true;
                }
                else if (UserSettings.AcceptGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                        this.Commit();

                    args.Handled = true;
                }
                else if (UserSettings.SetReferencePointGesture.Matches(this, args))
                {
                    SwitchToReferencePointMode();

                    // Puts the vertices back to their start positions while the reference point is picked
                    scaleInputWindowVM.Transform(this.scalingFactor.X);
                    args.Handled = true;
                }
                else
                {
                    //Forward to transformation window
                    scaleInputWindowVM.KeyDown(args);
                }
            }
        }

        /// <summary>
        /// Calls when a key was released
        /// </summary>
        public override void KeyUp(KeyEventArgs args)
        {
            if (!isStarted) return;

            if (UserSettings.SetReferencePointGesture.Matches(this, args))
            {
                this.SwitchToTransformMode(Mouse.GetPosition(this.parentVM.ViewportControl), this.parentVM.ViewportControl);
                this.parentVM.OverlayVM.CancelSnap();
            }
        }

        /// <summary>
        /// Calls when the mouse was pressed down
        /// </summary>
        public override void MouseDown(MouseButtonEventArgs args)
        {
            if (Mode == TransformInteractionModeEnum.Transform)
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    this.Commit();
                    // Set after Commit so the matching MouseUp, now in None, is still consumed
                    isEndingClick = true;
                    args.Handled = true;
                }
            }
            else if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Calls when the mouse was raised
        /// </summary>
        public override void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                SetReferencePoint(args.GetPosition(viewport), viewport);
                args.Handled = true;
            }
            else if (Mode != TransformInteractionModeEnum.None)
            {
                args.Handled = true;
            }
            else if (isEndingClick)
            {
                args.Handled = true;
                isEndingClick = false;
            }
        }

        private void ScaleInputWindowVM_TransformChanged(object sender, EventArgs e)
        {
            //Read out the info from the window
            this.scalingFactor = scaleInputWindowVM.GetScalingFactor();

            if (scaleInputWindowVM.Mode == ScaleModeEnum.Uniform2D)
            {
                // The view plane (right and up of the camera) and the view direction
                localZ = parentVM.Camera.LookDirection;
                localZ.Normalize();
                localX = Vector3D.CrossProduct(localZ, parentVM.Camera.UpDirection);
                localX.Normalize();
                localY = Vector3D.CrossProduct(localX, localZ);
            }
            else
            {
                localX = new Vector3D(1, 0, 0);
                localY = new Vector3D(0, 1, 0);
                localZ = new Vector3D(0, 0, 1);
            }

            //Transform control points
            if (tfVertices.Count > 0)
            {
                tfModels.ForEach(x => x.StartBatchOperation());

                foreach (var v in tfVertices)
                {
                    // While picking a reference point, vertices stay at their start positions
                    if (Mode == TransformInteractionModeEnum.SetReferencePoint)
                        v.Position = vertexInitialPositions[v];
                    else
                        v.Position = ScaleInCoordSystem(vertexInitialPositions[v], scalingFactor, referencePoint, localX, localY, localZ);
                }
                tfModels.ForEach(x => x.EndBatchOperation());
            }

            //Transform linked proxy geometries (sizes)
            if (GeometryTransformOperation.TransformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var entry in originalProxySizes)
                {
                    for (int i = 0; i < entry.Key.ProxyGeometries.Count; i++)
                    {
                        entry.Key.ProxyGeometries[i].Size = Mode == TransformInteractionModeEnum.SetReferencePoint
                            ? entry.Value[i] : ScaledProxySize(entry.Value[i], scalingFactor);
                    }
                }
            }
        }

        private void ScaleOperation_InteractionModeChanged(object sender, EventArgs e)
        {
            this.parentVM.OverlayVM.IsScaleGizmoEnabled = this.Mode == TransformInteractionModeEnum.Transform;
            this.parentVM.OverlayVM.IsTransformReferencePointGizmoEnabled = this.Mode == TransformInteractionModeEnum.Transform;
        }

        #endregion

        #region ReferencePoint

        /// <summary>
        /// Removes the event handler and closes the input window
        /// </summary>
        private void CloseScaleInputWindow()
        {
            this.scaleInputWindowVM.Dimensions.TransformationChanged -= ScaleInputWindowVM_TransformChanged;

            this.scaleInputWindow.Close();
            this.scaleInputWindow = null;
        }

        /// <summary>
        /// Sets the reference point from the specified point
        /// </summary>
        protected void SetReferencePoint(Point point, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                if (parentVM.OverlayVM.Mode == SnapModeEnum.Point)
                {
                    referencePoint = parentVM.OverlayVM.Position3D;
                }
                else
                {
                    var mouseVectorFromCamera = viewport.UnProject(new Vector2((float)point.X, (float)point.Y));
                    // The plane goes through the current reference point facing the camera
                    Plane p = new Plane(this.referencePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                    if (p.Intersects(ref mouseVectorFromCamera, out Vector3 pointOnPlane))
                        referencePoint = pointOnPlane.ToPoint3D();
                }
                parentVM.OverlayVM.TransformReferencePoint = referencePoint;
                // The next mouse position around the new reference point stands for the factor 1
                startDistance = 0;
            }
        }

        #endregion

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
        public static Vector3D ScaledProxySize(Vector3D size, Vector3D scalingFactor)
        {
            return new Vector3D(size.X * scalingFactor.X, size.Y * scalingFactor.Y, size.Z * scalingFactor.Z);
        }
    }
}
