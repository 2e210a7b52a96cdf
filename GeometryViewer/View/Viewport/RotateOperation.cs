/*
 * Runs an interactive rotation of the selected vertices around a reference point, driven by mouse,
 * keyboard and a floating input window that follows the cursor. Start snapshots each vertex's
 * position and its proxies' rotations, opens the window and enters Transform mode. Mouse moves in
 * Transform derive an angle and axis and pass them to the window's view model; its
 * TransformationChanged event then rotates every vertex and proxy from the snapshots, never from
 * current values. Commit registers an undo item and Abort applies one immediately to restore the
 * snapshot. Holding the reference-point gesture switches to SetReferencePoint mode until the key
 * is released.
 */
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
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using RotateTransform3D = System.Windows.Media.Media3D.RotateTransform3D;

namespace GeometryViewer.View.Viewport
{
    public class RotateOperation : GeometryTransformOperation
    {
        private MouseFollowWindowHandle<RotateInputWindow> rotateInputWindow;
        private RotateInputWindowVM rotateInputWindowVM;

        /// <summary>
        /// The calculated angle between the start vertex, center point and the mouse position
        /// </summary>
        private double angleInDeg;

        /// <summary>
        /// The axis we are rotating around
        /// </summary>
        private Vector3D rotationAxis;

        /// <summary>
        /// The start point of the rotateFromTo action
        /// </summary>
        private Point3D fromPoint;

        /// <summary>
        /// The end Point of the rotateFromTo action
        /// </summary>
        private Point3D toPoint;

        private bool isFromSelected;
        private bool isToSelected;

        /// <summary>
        /// True, if the current click starts at the end of an operation
        /// </summary>
        private bool isEndingClick;

        /// <summary>
        /// The command to start this operation from the UI.<para/>
        /// Parameter ... Not used
        /// </summary>
        public ICommand RotateCommand { get; private set; }

        /// <summary>
        /// Per vertex, proxy rotations captured at Start in the same order as its ProxyGeometries
        /// list; the proxy update loop reads them by index, so that list must keep its count and
        /// order during the operation.
        /// </summary>
        private Dictionary<Vertex, IList<Quaternion>> originalProxyRotations;

        public RotateOperation(CustomViewportVM parentVM) : base(parentVM)
        {
            RotateCommand = new LCommand(x =>
            {
                this.Start(parentVM.ViewportControl);
            });
            InteractionModeChanged += RotateOperation_InteractionModeChanged;

            angleInDeg = 0;
            // Default axis before Start replaces it with the camera look direction.
            rotationAxis = new Vector3D(0, 1, 0);
            fromPoint = new Point3D(0, 0, 0);
            toPoint = new Point3D(0, 0, 0);
            isFromSelected = false;
            isToSelected = false;
        }

        #region Start Transformation

        /// <summary>
        /// Only starts from None, so a second command during a running rotation is ignored.
        /// </summary>
        public void Start(Viewport3DX viewport)
        {
            // Any Mode other than None means a rotation is already running, so the call does
            // nothing.
            if (Mode == TransformInteractionModeEnum.None)
            {
                var transformVertices = GetTransformVertices();
                var geometry = transformVertices.Item1;
                var referencePoint = transformVertices.Item2;

                Start(viewport, geometry, referencePoint);
            }
        }

        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> geometry, Point3D referencePoint)
        {
            Start(viewport, geometry, referencePoint, new List<RotateModeEnum>() { RotateModeEnum.ViewRotation, RotateModeEnum.Absolute, RotateModeEnum.FromTo });
        }

        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> geometry, Point3D referencePoint, List<RotateModeEnum> availableModes)
        {
            this.StartOperation();

            // HasFlag with the combined value requires both Move and Delete; geometry lacking
            // either is dropped from the rotation entirely.
            var allowedGeometries = geometry.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Move | GeometryOperationPermissions.Delete));

            //clear transformation lists
            this.tfGeometries.Clear();
            this.tfVertices.Clear();
            this.vertexInitialPositions.Clear();
            this.parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
            if (allowedGeometries != null && allowedGeometries.Count() > 0)
            {
                this.referencePoint = referencePoint;
                this.parentVM.OverlayVM.TransformReferencePoint = this.referencePoint;

                // A fresh dictionary per start, not a cleared one, so undo items built from the
                // previous run keep their own proxy data.
                originalProxyRotations = new Dictionary<Vertex, IList<Quaternion>>();

                foreach (var g in allowedGeometries)
                {
                    //Restrict tfGeometries to geometries with transformable control points
                    tfGeometries.Add(g);

                    if (g is Vertex v)
                    {
                        tfVertices.Add(v);
                        vertexInitialPositions[v] = v.Position;

                        if (v.ProxyGeometries.Count > 0)
                        {
                            // Keeps an existing list if the same vertex is met again, so it is not
                            // replaced.
                            if (!originalProxyRotations.ContainsKey(v))
                                originalProxyRotations[v] = new List<Quaternion>();

                            foreach (var proxy in v.ProxyGeometries)
                                originalProxyRotations[v].Add(proxy.Rotation);
                        }
                    }
                }

                //Get the affected geometry models
                this.tfModels = tfVertices.Select(x => x.ModelGeometry).Distinct().ToList();


                //Get the start position for the transform window
                var rotateInputWindowStartPosition = viewport.PointToScreen(Mouse.GetPosition(viewport));
                // When the cursor is outside the viewport the window opens at the reference
                // point's projected screen position instead.
                if (!viewport.IsMouseOver)
                    rotateInputWindowStartPosition = viewport.PointToScreen(viewport.Project(referencePoint));

                PresentationSource source = PresentationSource.FromVisual(viewport);
                // Screen coordinates are in device pixels; scaling by TransformFromDevice converts
                // them to device-independent units, e.g. at 150% display scaling M11 is 1/1.5, so
                // a pixel X of 300 becomes 200.
                Point rotateInputWindowStartPositionDevice = new Point(rotateInputWindowStartPosition.X * source.CompositionTarget.TransformFromDevice.M11,
                    rotateInputWindowStartPosition.Y * source.CompositionTarget.TransformFromDevice.M22);

                // Closes a window left over from an earlier start before a new one is created.
                if (this.rotateInputWindow != null)
                    CloseRotateInputWindow();

                this.rotateInputWindowVM = new RotateInputWindowVM(viewport, availableModes);
                this.rotateInputWindowVM.Dimensions.TransformationChanged += RotateInputWindowVM_TransformChanged;
                this.rotateInputWindowVM.ModeChanged += RotateInputWindowVM_ModeChanged;
                rotateInputWindow = MouseFollowWindowBase.StartInNewThread<RotateInputWindow>(viewport, rotateInputWindowVM, rotateInputWindowStartPositionDevice);



                tfVertices.First().ModelGeometry.OffsetModel.Generator.Algorithm = Algorithms.Generation.OffsetAlgorithm.FromPlane;
                this.Mode = TransformInteractionModeEnum.Transform;

                // The initial axis points along the view, which makes ViewRotation spin the
                // geometry in the screen plane.
                this.rotationAxis = parentVM.Camera.LookDirection;
                this.rotationAxis.Normalize();
                NotifyTransformStarted(new GeometryTransformStartedEventArgs(GeometryModelAlgorithms.GetAllAffectedGeometries(tfVertices).ToList()));

                // This horizontal line to the right marks the zero-degree direction used by the
                // angle calculation in Transform.
                parentVM.OverlayVM.RotationBaseLineEndPoint = new Point(10000, parentVM.OverlayVM.TransformReferencePoint2D.Y); //Avoid NaN

                // Applies the current cursor position at once so the preview matches the mouse
                // without waiting for a move.
                if (viewport.IsMouseOver)
                    Transform(Mouse.GetPosition(viewport), viewport);
            }
        }

        #endregion

        #region Mouse Handling

        public override void Transform(Point p, Viewport3DX viewport)
        {
            // Ignores mouse moves until an operation has been started.
            if (!this.isStarted) return;

            var mouseVectorFromCameraTransposed = viewport.UnProject(p.ToVector2());

            var screenPoint = viewport.PointToScreen(p);
            PresentationSource source = PresentationSource.FromVisual(viewport);
            // Same device-pixel to device-independent conversion as in Start, used to move the
            // input window with the cursor.
            Point screenPointDevice = new Point(screenPoint.X * source.CompositionTarget.TransformFromDevice.M11, screenPoint.Y * source.CompositionTarget.TransformFromDevice.M22);

            if (Mode == TransformInteractionModeEnum.Transform)
            {
                var mousePosition = p;

                parentVM.OverlayVM.MousePosition = mousePosition;

                if (rotateInputWindowVM.Mode == RotateModeEnum.ViewRotation || rotateInputWindowVM.Mode == RotateModeEnum.Absolute)
                {
                    var referencePoint2D = parentVM.OverlayVM.TransformReferencePoint2D;

                    //2D Vector from the origin to the mouse on the viewport in 360DegA
                    var mouseVector = mousePosition - referencePoint2D;
                    // AngleBetween returns a signed value in degrees, measured from the mouse
                    // vector to the positive X axis; screen Y grows downwards, so a cursor
                    // straight above the reference gives 90 and one straight below gives -90,
                    // which the next step maps to 270, keeping the range 0 to 360.
                    angleInDeg = Vector.AngleBetween(mouseVector, new Vector(1, 0));
                    if (angleInDeg < 0)
                        angleInDeg = 360 + angleInDeg;
                }
                else if (rotateInputWindowVM.Mode == RotateModeEnum.FromTo)
                {
                    this.parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
                    // Snapping is recomputed on each move in FromTo mode so clicks can pick
                    // existing points.
                    this.parentVM.OverlayVM.HandleSnap(mouseVectorFromCameraTransposed, p, viewport, SnapModeEnum.All);

                    // The overlay follows the cursor only while the second point is still open;
                    // once both are chosen the display stays fixed.
                    if (!isToSelected)
                    {
                        if (parentVM.OverlayVM.Mode == SnapModeEnum.Point)
                            parentVM.OverlayVM.MousePosition = parentVM.OverlayVM.Position;

                        if (!isFromSelected)
                        {
                            parentVM.OverlayVM.RotationBaseLineEndPoint = parentVM.OverlayVM.RotationIndicatorLineEndPoint;
                        }
                        else
                        {
                            // After the first point is chosen, the base line runs 2000 pixels from
                            // the reference point towards the projected from point, long enough to
                            // cross the viewport.
                            Vector projectedFromPoint = (parentVM.ViewportControl.Project(this.fromPoint) - parentVM.OverlayVM.TransformReferencePoint2D);
                            if (projectedFromPoint.LengthSquared > 0)
                            {
                                projectedFromPoint.Normalize();
                                parentVM.OverlayVM.RotationBaseLineEndPoint = parentVM.OverlayVM.TransformReferencePoint2D + projectedFromPoint * 2000;
                            }
                            else //Avoid NaN values
                            {
                                parentVM.OverlayVM.RotationBaseLineEndPoint = new Point(10000, parentVM.OverlayVM.TransformReferencePoint2D.Y);
                            }
                        }
                    }

                    if (isFromSelected && isToSelected)
                    {
                        // Both directions are taken relative to the reference point and
                        // normalized, so the dot product is the cosine of the angle between them.
                        Vector3D vFrom = fromPoint - referencePoint;
                        vFrom.Normalize();

                        Vector3D vTo = toPoint - referencePoint;
                        vTo.Normalize();

                        double cosBeta = Vector3D.DotProduct(vFrom, vTo);

                        // Near 0 or 180 degrees the cross product is close to zero and cannot be
                        // normalized into an axis, so the previous angle and axis stay in effect.
                        if (Math.Abs(cosBeta) < 0.99999) //Esnures that the editor does not crash if angle in between is 0 or PI
                        {
                            rotationAxis = Vector3D.CrossProduct(vFrom, vTo);
                            // Negated because RotateAround negates again; e.g. from (1,0,0) to
                            // (0,1,0) gives axis (0,0,1) and -90, which RotateAround applies as
                            // +90 about Z, turning the from direction onto the to direction.
                            angleInDeg = -Math.Acos(cosBeta) * 180 / Math.PI;
                            rotationAxis.Normalize();
                        }
                    }

                }

                // Passes the current angle, axis and reference point to the input window's view
                // model.
                rotateInputWindowVM.Transform(angleInDeg, rotationAxis, referencePoint);
            }
            else if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                // While choosing a new reference point only the snap indicator is updated; the
                // vertices are not moved here.
                this.parentVM.OverlayVM.HandleSnap(mouseVectorFromCameraTransposed, p, viewport, SnapModeEnum.All);
            }

            if (Mode != TransformInteractionModeEnum.None)
                rotateInputWindow.Move(screenPointDevice);
        }

        public override void Commit()
        {
            // Read before the window closes and the operation ends, because ending it may change
            // the overlay's snap state.
            var lastSnap = this.parentVM.OverlayVM.SnapGeometry;
            isEndingClick = false;
            this.CloseRotateInputWindow();
            var endParams = this.EndOperation(true, lastSnap);
            // Resetting both flags makes the next FromTo rotation start by picking a new from
            // point.
            isToSelected = false;
            isFromSelected = false;
            if (endParams.RegisterUndo)
            {
                RotateUndoItem rotateUndoItem = new RotateUndoItem(
                    new Dictionary<Vertex, Point3D>(vertexInitialPositions),
                    GeometryTransformOperation.TransformRange,
                    originalProxyRotations,
                    referencePoint,
                    angleInDeg,
                    rotationAxis);

                this.parentVM.ParentVM.UndoManager.Register(rotateUndoItem);
            }

            if (endParams.InvokeOperationFinished)
                this.tfGeometries.First().ModelGeometry.OnOperationFinished(tfGeometries);
        }

        public override void Abort()
        {
            isEndingClick = false;
            this.CloseRotateInputWindow();
            var endParams = this.EndOperation(false, null);
            isToSelected = false;
            isFromSelected = false;
            if (endParams.UndoTransform)
            {
                // Uses the same data an undo item would hold and calls Undo straight away, putting
                // vertices and proxies back to their state at Start instead of registering
                // anything.
                var undoItem = new RotateUndoItem(
                    new Dictionary<Vertex, Point3D>(vertexInitialPositions),
                    GeometryTransformOperation.TransformRange,
                    originalProxyRotations,
                    referencePoint,
                    angleInDeg,
                    rotationAxis);

                undoItem.Undo();
            }
        }

        public override void KeyDown(KeyEventArgs args)
        {
            if (Mode != TransformInteractionModeEnum.None)
            {
                // Cancel and accept only act in Transform mode, but the key is consumed in every
                // active mode so it does not reach other handlers.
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
                    //Set reference point on hover
                    SwitchToReferencePointMode();

                    //Get update for the current axis
                    rotateInputWindowVM.Transform(this.angleInDeg, this.rotationAxis, referencePoint);
                    args.Handled = true;
                }
                else
                {
                    //Forward to transformation window
                    rotateInputWindowVM.KeyDown(args);
                }
            }
        }

        public override void KeyUp(KeyEventArgs args)
        {
            // Releasing the reference-point gesture returns to Transform at the current cursor
            // position and clears the snap indicator used while choosing the point.
            if (!isStarted) return;

            if (UserSettings.SetReferencePointGesture.Matches(this, args))
            {
                //Set reference point on hover
                this.SwitchToTransformMode(Mouse.GetPosition(this.parentVM.ViewportControl), this.parentVM.ViewportControl);
                this.parentVM.OverlayVM.CancelSnap();
            }
        }

        public override void MouseDown(MouseButtonEventArgs args)
        {
            if (Mode == TransformInteractionModeEnum.Transform)
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    //Handle reference point selection, if we are in FromTo rotation mode and any point is not set
                    if (rotateInputWindowVM.Mode == RotateModeEnum.FromTo && (!isFromSelected || !isToSelected))
                    {
                        Func<Point3D> getRotationPoint = () =>
                        {
                            // Prefers a snapped point; otherwise the cursor ray is intersected
                            // with the plane through the reference point facing the camera, and if
                            // the ray misses that plane the origin is used.
                            if (parentVM.OverlayVM.Mode == SnapModeEnum.Point)
                            {
                                return parentVM.OverlayVM.Position3D;
                            }
                            else
                            {
                                var mousePosition = args.GetPosition(parentVM.ViewportControl);
                                var mouseVectorFromCamera = parentVM.ViewportControl.UnProject(new Vector2((float)mousePosition.X, (float)mousePosition.Y));
                                Plane p = new Plane(referencePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                                if (p.Intersects(ref mouseVectorFromCamera, out Vector3 pointOnPlane))
                                    return pointOnPlane.ToPoint3D();
                                return new Point3D(0, 0, 0);
                            }
                        };

                        if (!isFromSelected)
                        {
                            fromPoint = getRotationPoint();
                            isFromSelected = true;
                        }
                        else if (!isToSelected)
                        {
                            toPoint = getRotationPoint();
                            isToSelected = true;
                        }

                        args.Handled = true;
                    }
                    else
                    {
                        //End transform
                        this.Commit();
                        // Set after Commit so the matching MouseUp, now in None, is still
                        // consumed.
                        isEndingClick = true;

                        args.Handled = true;
                    }
                }
            }
            else if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                // Clicks are swallowed while choosing a reference point; the point itself is set
                // on MouseUp.
                args.Handled = true;
            }
        }

        public override void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                // The new reference point is taken on release, from the snap or plane position
                // under the cursor.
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

        private void RotateInputWindowVM_TransformChanged(object sender, EventArgs e)
        {
            // In FromTo mode the angle and axis come from the picked points in Transform, so the
            // window's values are only read in the other modes.
            if (rotateInputWindowVM.Mode != RotateModeEnum.FromTo)
            {
                //Read out the info from the window
                (var angle, var axis) = rotateInputWindowVM.GetRotation();
                this.angleInDeg = angle;
                this.rotationAxis = axis;

                //Update overlay rotation display
                var angleInRad = -this.angleInDeg * (Math.PI / 180f);
                double radius = 100d;
                Point delta = new Point(Math.Cos(angleInRad), Math.Sin(angleInRad));
                parentVM.OverlayVM.MousePosition = parentVM.OverlayVM.TransformReferencePoint2D + (Vector)(delta) * radius;
                // Applied after the overlay position is set: if the axis points against the view
                // direction the sign flips, so the rotation turns the same way on screen as the
                // overlay shows.
                this.angleInDeg *= Vector3D.DotProduct(parentVM.Camera.LookDirection, this.rotationAxis) < 0 ? -1 : 1;

                //Calculate Rotation axis endpoints
                float axisHalfLength = 3;
                // The drawn axis extends 3 units to each side of the reference point, projected to
                // screen coordinates.
                parentVM.OverlayVM.RotationAxisStart = parentVM.ViewportControl.Project(referencePoint - axisHalfLength * rotationAxis);
                parentVM.OverlayVM.RotationAxisEnd = parentVM.ViewportControl.Project(referencePoint + axisHalfLength * rotationAxis);
            }

            //Transform control points
            if (tfVertices.Count > 0)
            {
                var modelsInvolved = tfModels;
                modelsInvolved.ForEach(x => x.StartBatchOperation());

                foreach (var v in tfVertices)
                {
                    // While choosing a reference point, or while FromTo still lacks a point,
                    // vertices are held at their starting positions instead of rotated.
                    if (Mode == TransformInteractionModeEnum.SetReferencePoint)
                    {
                        v.Position = vertexInitialPositions[v];
                    }
                    else if (rotateInputWindowVM.Mode == RotateModeEnum.FromTo && (!isFromSelected || !isToSelected))
                    {
                        v.Position = vertexInitialPositions[v];
                    }
                    else
                    {
                        // a bit more magic
                        v.Position = RotateOperation.RotateAround(vertexInitialPositions[v], referencePoint, rotationAxis, angleInDeg);
                    }
                }
                modelsInvolved.ForEach(x => x.EndBatchOperation());
            }

            //Transform linked proxy geometries (rotations)
            if (GeometryTransformOperation.TransformRange != GeometryTransformRange.NoProxy)
            {
                foreach (var v in tfVertices)
                {
                    if (originalProxyRotations.ContainsKey(v))
                    {
                        for (int ptr = 0; ptr < v.ProxyGeometries.Count; ptr++)
                        {
                            var proxy = v.ProxyGeometries[ptr];
                            var origRot = originalProxyRotations[v][ptr];
                            proxy.Rotation = RotateOperation.ComputeProxyRotation(origRot, rotationAxis, angleInDeg);
                        }
                    }
                }
            }

            if (rotateInputWindowVM.Mode == RotateModeEnum.FromTo && isFromSelected && isToSelected)
            {
                // Once both FromTo points are picked the rotation is final, so it commits straight
                // away, which closes the input window.
                Commit();
            }
        }

        /// <summary>
        /// Rotates p about an axis through center; the angle is negated to match the sign used in
        /// Transform and ComputeProxyRotation, e.g. (1,0,0) about the origin on axis (0,0,1) with
        /// -90 gives (0,1,0).
        /// </summary>
        public static Point3D RotateAround(Point3D p, Point3D center, Vector3D axis, double degrees)
        {
            RotateTransform3D rot = new RotateTransform3D(new AxisAngleRotation3D(axis, -degrees), center);
            return rot.Transform(p);
        }

        private void RotateInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            // Any mode change re-enables the rotation gizmo and resets the base line to the
            // horizontal zero-degree direction.
            parentVM.OverlayVM.IsRotateGizmoEnabled = true;
            parentVM.OverlayVM.RotationBaseLineEndPoint = new Point(10000, parentVM.OverlayVM.TransformReferencePoint2D.Y);

            if (rotateInputWindowVM.Mode == RotateModeEnum.ViewRotation)
            {
                // Switching to ViewRotation realigns the axis with the current camera view and
                // applies the cursor position again.
                rotationAxis = parentVM.Camera.LookDirection;
                rotationAxis.Normalize();
                this.Transform(Mouse.GetPosition(parentVM.ViewportControl), parentVM.ViewportControl);
            }
            else if (rotateInputWindowVM.Mode == RotateModeEnum.FromTo)
            {
                // When a from point already exists, the base line is pointed through it again so
                // the display matches the kept selection.
                if (isFromSelected)
                {
                    var fromPointTransformed = parentVM.ViewportControl.Project(fromPoint);
                    var projectedFromPoint = (fromPointTransformed - parentVM.OverlayVM.TransformReferencePoint2D);
                    if (projectedFromPoint.LengthSquared > 0)
                    {
                        projectedFromPoint.Normalize();
                        parentVM.OverlayVM.RotationBaseLineEndPoint = fromPointTransformed + projectedFromPoint * 2000;
                    }
                }
                this.Transform(Mouse.GetPosition(parentVM.ViewportControl), parentVM.ViewportControl);
            }
        }

        private void RotateOperation_InteractionModeChanged(object sender, EventArgs e)
        {
            // Both gizmos are shown only in Transform mode and hidden while choosing a reference
            // point or when idle.
            this.parentVM.OverlayVM.IsRotateGizmoEnabled = this.Mode == TransformInteractionModeEnum.Transform;
            this.parentVM.OverlayVM.IsTransformReferencePointGizmoEnabled = this.Mode == TransformInteractionModeEnum.Transform;
        }

        #endregion

        #region ReferencePoint

        private void CloseRotateInputWindow()
        {
            //Remove eventhandler
            this.rotateInputWindowVM.Dimensions.TransformationChanged -= RotateInputWindowVM_TransformChanged;

            //Close the window instead
            this.rotateInputWindow.Close();
            this.rotateInputWindow = null;
        }

        protected void SetReferencePoint(Point point, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                // A snapped point wins; otherwise the cursor ray is intersected with the plane
                // through the current reference point facing the camera, and a miss leaves the
                // reference point unchanged.
                if (parentVM.OverlayVM.Mode == SnapModeEnum.Point)
                {
                    referencePoint = parentVM.OverlayVM.Position3D;
                }
                else
                {
                    var mouseVectorFromCamera = viewport.UnProject(new Vector2((float)point.X, (float)point.Y));
                    Plane p = new Plane(this.referencePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                    if (p.Intersects(ref mouseVectorFromCamera, out Vector3 pointOnPlane))
                        referencePoint = pointOnPlane.ToPoint3D();
                }
                parentVM.OverlayVM.TransformReferencePoint = referencePoint;
            }
        }

        #endregion

        public static Quaternion ComputeProxyRotation(Quaternion origRot, Vector3D rotationAxis, double angleInDeg)
        {
            // Pre-multiplying applies the new rotation after the proxy's original one, about the
            // same axis and with the same negated angle as RotateAround, so proxies turn together
            // with their vertices.
            return (new Quaternion(rotationAxis, -angleInDeg) * origRot);
        }
    }

}
