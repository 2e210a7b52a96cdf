using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.UI.Controls.MouseFollowWindow;
using SIMULTAN.Util;
using SitePlanner.Viewport.DimensionInputWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport.Operations
{
    /// <summary>
    /// This class implements the <see cref="GeometryTransformOperation"/> for rofation operations
    /// </summary>
    public class RotateOperation : GeometryTransformOperation
    {
        #region Commands

        /// <summary>
        /// The command triggered by the rotation button
        /// </summary>
        public ICommand RotateCommand { get; private set; }

        #endregion

        #region Member

        /// <summary>
        /// The rotation input window
        /// </summary>
        private SIMULTAN.UI.Controls.MouseFollowWindow.MouseFollowWindowHandle<SitePlanner.Viewport.DimensionInputWindow.RotateInputWindow> rotateInputWindow;

        /// <summary>
        /// The viewmodel of the rotation input window
        /// </summary>
        private SitePlanner.Viewport.DimensionInputWindow.RotateInputWindowVM rotateInputWindowVM;

        /// <summary>
        /// The current angle of the rotation
        /// </summary>
        private double angleInDeg;
        /// <summary>
        /// Set on Start to the normalized direction from the earth centre to the reference point,
        /// so rotation turns about the local vertical.
        /// </summary>
        private Vector3D rotationAxis;
        /// <summary>
        /// Cross product of world Y with the rotation axis; it becomes zero length, and normalizing
        /// gives NaN, when the reference point lies on the Y axis.
        /// </summary>
        private Vector3D referenceAxis;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="RotateOperation"/>
        /// </summary>
        /// <param name="parentVM">The parent manager</param>
        public RotateOperation(SitePlannerViewportWidgetVM parentVM) : base(parentVM)
        {
            // The command always uses the parent's viewport and ignores its parameter.
            RotateCommand = new LCommand(x => this.Start((Viewport3DX)parentVM.ViewportControl.ViewportControl));
            this.InteractionModeChanged += RotateOperation_InteractionModeChanged;

            angleInDeg = 0;
            rotationAxis = new Vector3D(0, 1, 0);
        }

        #endregion

        /// <summary>
        /// Starts a new rotation operation on the given viewport.
        /// </summary>
        /// <param name="viewport">The current viewport</param>
        public void Start(Viewport3DX viewport)
        {
            // A second start while an operation runs is ignored, so a running preview is never
            // overwritten.
            if (Mode == TransformInteractionModeEnum.None)
            {
                var (buildings, referencePoint) = GetTransformBuildings();
                this.Start(viewport, buildings, referencePoint);
            }
        }
        /// <summary>
        /// Starts a new rotation operation on the given viewport.
        /// </summary>
        /// <param name="viewport">The current viewport</param>
        public void Start(Viewport3DX viewport, IEnumerable<BuildingVM> buildings, Point3D referencePoint)
        {
            this.Start(viewport, buildings, referencePoint, new List<RotateModeEnum>() { RotateModeEnum.Relative });
        }
        /// <summary>
        /// Starts a new rotation operation on the given viewport.
        /// </summary>
        /// <param name="viewport">The current viewport</param>
        public void Start(Viewport3DX viewport, IEnumerable<BuildingVM> buildings, Point3D referencePoint, List<RotateModeEnum> availableModes)
        {
            var mgr = buildings;

            tfBuildings.Clear();
            tfModels.Clear();
            this.initialGeoReferences.Clear();

            // Null or empty buildings (as GetTransformBuildings returns for an unusable selection)
            // leave the operation without a window.
            if (mgr != null && mgr.Count() > 0)
            {
                this.StartOperation();
                this.referencePoint = referencePoint;

                foreach (var b in mgr)
                {
                    tfBuildings.Add(b);
                    tfModels.AddRange(b.Models);

                    foreach (var model in b.Models)
                    {
                        // Add throws on a model shared by two buildings, or listed twice, since
                        // the dictionary key already exists.
                        this.initialGeoReferences.Add(model, new List<GeoReference>());

                        foreach (var geoReference in model.GeoReferences)
                        {
                            // Copies are stored so later edits of the live georeferences leave the
                            // originals intact for Abort and for each preview step.
                            this.initialGeoReferences[model].Add(new GeoReference(geoReference.Vertex, geoReference.ReferencePoint));
                        }
                    }
                }

                //Determines if the mouse is currently over the viewport.
                Point sp = viewport.PointToScreen(Mouse.GetPosition(viewport));
                // Without the mouse over the viewport, the window is placed at the projected
                // reference point instead.
                if (!viewport.IsMouseOver)
                {
                    sp = viewport.PointToScreen(viewport.Project(referencePoint));
                }
                
                PresentationSource source = PresentationSource.FromVisual(viewport);
                // PointToScreen gives device pixels; M11 and M22 scale them back to
                // device-independent units, e.g. 300 px at 150% DPI gives 200.
                Point wp = new Point(sp.X * source.CompositionTarget.TransformFromDevice.M11, sp.Y * source.CompositionTarget.TransformFromDevice.M22);

                // A window left from an earlier run is closed and unsubscribed before a new one is
                // created.
                if (rotateInputWindow != null)
                {
                    CloseRotateInputWindow();
                }

                rotateInputWindowVM = new RotateInputWindowVM(viewport, availableModes);
                rotateInputWindowVM.Dimensions.TransformationChanged += RotateInputWindowVM_TransformChanged;
                rotateInputWindowVM.ModeChanged += RotateInputWindowVM_ModeChanged;
                // The window runs on its own thread; the handle is kept to move and close it.
                rotateInputWindow = MouseFollowWindowBase.StartInNewThread<RotateInputWindow>(viewport, rotateInputWindowVM, wp);

                // Mode is set after the window exists, because Transform moves the window whenever
                // Mode is not None.
                this.Mode = TransformInteractionModeEnum.Transform;

                rotationAxis = (Vector3D)VertexAlgorithms.FromMathematicalCoordinateSystem(GeoReferenceAlgorithms.WGS84ToCart(referencePoint));
                rotationAxis.Normalize();

                referenceAxis = Vector3D.CrossProduct(new Vector3D(0, 1, 0), rotationAxis);
                referenceAxis.Normalize();

                NotifyTransformStarted(new GeometryTransformStartedEventArgs(tfModels));
            }
        }

        /// <summary>
        /// This method is called while the transformation is active to live update geometry transformation
        /// </summary>
        /// <param name="p">The current mouse position (in viewport space)</param>
        /// <param name="viewport">The current viewport</param>
        public override void Transform(Point p, Viewport3DX viewport, Vector3D e)
        {
            if (!IsStarted)
                return;

            // The result is discarded; this call has no effect on what follows.
            viewport.UnProject(p.ToVector2());
            Point sp = viewport.PointToScreen(p);

            PresentationSource source = PresentationSource.FromVisual(viewport);
            Point wp = new Point(sp.X * source.CompositionTarget.TransformFromDevice.M11, sp.Y * source.CompositionTarget.TransformFromDevice.M22);

            if (this.Mode == TransformInteractionModeEnum.Transform)
            {
                // The reference point is converted from WGS to world space before projecting,
                // because Project works in viewport space.
                Point3D ptOnScreen = this.parentVM.FromWGSToWS(referencePoint);
                var projectedPoint = p;
                var projectedReferencePoint = ((Viewport3DX)this.parentVM.ViewportControl.ViewportControl).Project(ptOnScreen);

                var projectedVector = projectedPoint - projectedReferencePoint;

                // AngleBetween gives -180 to 180 degrees and is measured against screen X, whose Y
                // axis points down.
                angleInDeg = Vector.AngleBetween(projectedVector, new Vector(1, 0));
                if (angleInDeg < 0)
                {
                    // Maps negatives into 0 to 360, e.g. -90 becomes 270.
                    angleInDeg = 360 + angleInDeg;
                }

                // The window VM receives the angle; geometry changes only when it raises
                // TransformationChanged.
                rotateInputWindowVM.Transform(angleInDeg, rotationAxis, referencePoint);
            }

            if (this.Mode != TransformInteractionModeEnum.None)
            {
                rotateInputWindow.Move(wp);
            }

        }

        #region Events

        /// <summary>
        /// When the transformation completes, it is committed.
        /// </summary>
        public override void Commit()
        {
            // Commit clears the flag; MouseDown sets it afterwards so the releasing click is
            // swallowed.
            isEndingClick = false;

            CloseRotateInputWindow();
            this.EndOperation(true, null);
        }

        /// <summary>
        /// Assumes a window is open: it dereferences the VM and handle, so calling it twice throws.
        /// </summary>
        private void CloseRotateInputWindow()
        {
            // ModeChanged stays subscribed, but the VM is replaced on the next Start.
            rotateInputWindowVM.Dimensions.TransformationChanged -= RotateInputWindowVM_TransformChanged;
            rotateInputWindow.Close();
            rotateInputWindow = null;
        }

        /// <summary>
        /// When the transformation is aborted, the original operation is restored
        /// </summary>
        public override void Abort()
        {
            // The window is closed first so no further preview event rewrites the points while
            // they are restored.
            isEndingClick = false;
            CloseRotateInputWindow();

            //Move control point back to original pos
            this.tfModels.ForEach(x => x.StartBatchOperation());

            // Relies on each model keeping the same count and order of georeferences as when Start
            // copied them.
            foreach (var model in this.tfModels)
            {
                for (int i = 0; i < model.GeoReferences.Count; i++)
                {
                    var oldReference = this.initialGeoReferences[model][i];
                    model.GeoReferences[i].ReferencePoint = oldReference.ReferencePoint;
                }
            }

            this.tfModels.ForEach(x => x.EndBatchOperation());

            this.EndOperation(false, null);
        }

        private void RotateInputWindowVM_TransformChanged(object sender, EventArgs e)
        {
            var (angleDeg, ptToRotate) = rotateInputWindowVM.GetRotation();

            // Batching collects the per-point changes so the model updates once per step, not once
            // per point.
            this.tfModels.ForEach(x => x.StartBatchOperation());

            foreach (var model in this.tfModels)
            {
                for (int i = 0; i < model.GeoReferences.Count; i++)
                {
                    var gr = model.GeoReferences[i];
                    // Each step starts from the stored initial point, so rotations never add up
                    // over repeated previews.
                    var rPoint = initialGeoReferences[model][i].ReferencePoint;

                    // Distance and bearing from the reference point to the original point on the
                    // ellipsoid.
                    var (dist, ang) = GeoReferenceAlgorithms.VincentyIndirect(referencePoint, rPoint);

                    // The point is rotated by placing it at the same distance with the bearing
                    // reduced by the angle; the reference point itself stays fixed.
                    var (p2, ang1) = GeoReferenceAlgorithms.VincentyDirect(referencePoint, ang - angleDeg, dist);
                    
                    gr.ReferencePoint = p2;
                }
            }


            this.tfModels.ForEach(x => x.EndBatchOperation());
        }

        private void RotateInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
        }

        private void RotateOperation_InteractionModeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles key down events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public override void KeyDown(KeyEventArgs args)
        {
            if (this.Mode != TransformInteractionModeEnum.None)
            {
                // Cancel is checked before accept, so a key matching both cancels.
                if (UserSettings.CancelGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        this.Abort();
                    }
                    // Gestures are marked handled even in SetReferencePoint mode, where they do
                    // nothing.
                    args.Handled = true;

                    return;
                }

                if (UserSettings.AcceptGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        this.Commit();
                    }
                    args.Handled = true;

                    return;
                }

                // Any other key goes to the input window so the user can type exact values.
                rotateInputWindowVM.KeyDown(args);
            }
        }

        public override void KeyUp(KeyEventArgs args)
        {
            if (!IsStarted)
                return;
        }

        public override void MouseDown(MouseButtonEventArgs args)
        {
            if (this.Mode == TransformInteractionModeEnum.Transform && args.ChangedButton == MouseButton.Left)
            {
                //The click commits the operation.
                this.Commit();
                // Set after Commit, which clears it; the matching MouseUp then sees it.
                isEndingClick = true;


                args.Handled = true;
            }
        }

        private bool isEndingClick;

        /// <summary>
        /// While running, every mouse up is swallowed; after a committing click, only that one is
        /// swallowed, so the viewport does not treat it as a selection.
        /// </summary>
        public override void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport)
        {
            if (this.Mode != TransformInteractionModeEnum.None)
            {
                args.Handled = true;
                return;
            }
            else if (this.isEndingClick)
            {
                args.Handled = true;
                isEndingClick = false;
            }
        }

        #endregion
    }

    /// <summary>
    /// This class implements the <see cref="GeometryTransformOperation"/> for move operations
    /// </summary>
    public class MoveOperation : GeometryTransformOperation
    {
        #region Members

        /// <summary>
        /// The position input window
        /// </summary>
        private SIMULTAN.UI.Controls.MouseFollowWindow.MouseFollowWindowHandle<SitePlanner.Viewport.DimensionInputWindow.PositionInputWindow> positionInputWindow;

        /// <summary>
        /// The viewmodel of the position input window
        /// </summary>
        private SitePlanner.Viewport.DimensionInputWindow.PositionInputWindowVM positionInputWindowVM;

        private bool isEndingClick;

        #endregion

        #region Commands

        /// <summary>
        /// The command triggered by the move button
        /// </summary>
        public ICommand MoveCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="MoveOperation"/>
        /// </summary>
        /// <param name="parentVM">The parent viewmodel</param>
        public MoveOperation(SitePlannerViewportWidgetVM parentVM) : base(parentVM)
        {
            // Like rotate, the command ignores its parameter and uses the parent's viewport.
            MoveCommand = new LCommand(x => this.Start((Viewport3DX)parentVM.ViewportControl.ViewportControl));
        }

        #endregion

        #region Transform

        /// <summary>
        /// Starts a new move operation on the given viewport
        /// </summary>
        /// <param name="viewport">The viewport for the move operation</param>
        public void Start(Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.None)
            {
                var (buildings, referencePoint) = GetTransformBuildings();

                this.Start(viewport, buildings, referencePoint);
            }
        }

        /// <summary>
        /// Starts a move operation with the given parameters
        /// </summary>
        /// <param name="viewport">The viewport in which to perform the move</param>
        /// <param name="movingBuildings">The generator generating the buildings that should be moved</param>
        /// <param name="referencePoint">The reference point for the move operation (NYI)</param>
        public void Start(Viewport3DX viewport, IEnumerable<BuildingVM> movingBuildings, Point3D referencePoint)
        {
            // Move offers the relative, absolute, north-only and east-only input modes by default.
            this.Start(viewport, movingBuildings, referencePoint, new List<PositionModeEnum>() { PositionModeEnum.Relative, PositionModeEnum.Absolute, PositionModeEnum.RelativeNorth, PositionModeEnum.RelativeEast});
        }
        /// <summary>
        /// Starts a move operation with the given parameters
        /// </summary>
        /// <param name="viewport">The viewport in which to perform the move</param>
        /// <param name="movingBuildings">The generator generating the buildings that should be moved</param>
        /// <param name="referencePoint">The reference point for the move operation (NYI)</param>
        public void Start(Viewport3DX viewport, IEnumerable<BuildingVM> movingBuildings, Point3D referencePoint, List<PositionModeEnum> availableModes)
        {
            var mgr = movingBuildings;

            tfBuildings.Clear();
            tfModels.Clear();
            this.initialGeoReferences.Clear();

            if (mgr != null && mgr.Count() > 0)
            {
                this.StartOperation();
                this.referencePoint = referencePoint;

                foreach (var building in mgr)
                {
                    tfBuildings.Add(building);
                    tfModels.AddRange(building.Models);


                    foreach (var model in building.Models)
                    {
                        // Throws if the same model appears twice among the buildings.
                        this.initialGeoReferences.Add(model, new List<GeoReference>());

                        foreach (var geoReference in model.GeoReferences)
                        {
                            this.initialGeoReferences[model].Add(new GeoReference(geoReference.Vertex, geoReference.ReferencePoint));
                        }
                    }
                }

                //Determines if the mouse is currently over the viewport.
                Point sp = viewport.PointToScreen(Mouse.GetPosition(viewport));
                if (!viewport.IsMouseOver)
                {
                    sp = viewport.PointToScreen(viewport.Project(referencePoint));
                }

                // Here Mode is set before the window exists; a Transform arriving in between would
                // dereference a null window.
                this.Mode = TransformInteractionModeEnum.Transform;
                PresentationSource source = PresentationSource.FromVisual(viewport);
                Point wp = new Point(sp.X * source.CompositionTarget.TransformFromDevice.M11, sp.Y * source.CompositionTarget.TransformFromDevice.M22);

                if (positionInputWindow != null)
                {
                    ClosePositionInputWindow();
                }

                positionInputWindowVM = new PositionInputWindowVM(viewport, availableModes);
                positionInputWindowVM.Dimensions.TransformationChanged += PositionInputWindowVM_TransformChanged;
                // The window shows after Mode becomes Transform, so the Move call in Transform
                // finds the handle set.
                positionInputWindow = MouseFollowWindowBase.StartInNewThread<PositionInputWindow>(viewport, positionInputWindowVM, wp);

                NotifyTransformStarted(new GeometryTransformStartedEventArgs(tfModels));
            }
        }

        private void PositionInputWindowVM_TransformChanged(object sender, EventArgs e)
        {
            // The VM turns its input into a WGS offset from the reference point.
            OnTransformChanged(positionInputWindowVM.TransformVector(referencePoint));
        }

        /// <summary>
        /// Closes the position input window
        /// </summary>
        private void ClosePositionInputWindow()
        {
            positionInputWindowVM.Dimensions.TransformationChanged -= PositionInputWindowVM_TransformChanged;
            positionInputWindow.Close();
            positionInputWindow = null;
        }

        /// <summary>
        /// This method is called while the transformation is active to live update geometry transformation
        /// </summary>
        /// <param name="p">The current mouse position (in viewport space)</param>
        /// <param name="viewport">The current viewport</param>
        public override void Transform(Point p, Viewport3DX viewport, Vector3D mousePointWGS)
        {
            // The result is discarded; this call has no effect.
            viewport.UnProject(new SharpDX.Vector2((float)p.X, (float)p.Y));
            Point sp = viewport.PointToScreen(p);

            PresentationSource source = PresentationSource.FromVisual(viewport);
            Point wp = new Point(sp.X * source.CompositionTarget.TransformFromDevice.M11, sp.Y * source.CompositionTarget.TransformFromDevice.M22);

            if (Mode == TransformInteractionModeEnum.Transform)
            {
                // The mouse WGS point is only meaningful while the mouse is over the viewport.
                this.positionInputWindowVM.Transform(mousePointWGS, this.referencePoint);
            }

            if (this.Mode != TransformInteractionModeEnum.None)
            {
                positionInputWindow.Move(wp);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// When the transformation completes, it is committed.
        /// </summary>
        public override void Commit()
        {
            isEndingClick = false;

            ClosePositionInputWindow();
            this.EndOperation(true, null);
        }

        /// <summary>
        /// When the transformation is aborted, the original operation is restored
        /// </summary>
        public override void Abort()
        {
            isEndingClick = false;
            ClosePositionInputWindow();

            //Move control point back to original pos
            this.tfModels.ForEach(x => x.StartBatchOperation());

            foreach (var model in this.tfModels)
            {
                for (int i = 0; i < model.GeoReferences.Count; i++)
                {
                    var oldReference = this.initialGeoReferences[model][i];
                    model.GeoReferences[i].ReferencePoint = oldReference.ReferencePoint;
                }
            }

            this.tfModels.ForEach(x => x.EndBatchOperation());


            this.EndOperation(false, null);
        }

        /// <summary>
        /// Invoked when the transformation needs to change
        /// </summary>
        /// <param name="relativeWGS">The relative offset in WGS coordinates</param>
        private void OnTransformChanged(Vector3D relativeWGS)
        {
            // The reference point's height is set to the target height so the Vincenty
            // calculations ignore height.
            var endPoint = referencePoint + relativeWGS;
            var startPoint = referencePoint;
            startPoint.Z = endPoint.Z;
            // One distance and bearing from the reference point to the target is applied to every
            // point, so the whole building moves the same way.
            var (dist, ang) = GeoReferenceAlgorithms.VincentyIndirect(startPoint, endPoint);

            this.tfModels.ForEach(x => x.StartBatchOperation());

            foreach (var model in this.tfModels)
            {
                for (int i = 0; i < model.GeoReferences.Count; i++)
                {
                    var gr = model.GeoReferences[i];
                    var rPoint = initialGeoReferences[model][i].ReferencePoint;
                    // Each point gets the target height and is moved from its initial position, so
                    // repeated previews do not accumulate; e.g. 10 m at 90° puts every point 10 m
                    // east of where it started.
                    rPoint.Z = endPoint.Z;
                    var (p2, ang2) = GeoReferenceAlgorithms.VincentyDirect(rPoint, ang, dist);
                    gr.ReferencePoint = p2;
                }
            }

            this.tfModels.ForEach(x => x.EndBatchOperation());

        }

        /// <summary>
        /// Handles key down events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public override void KeyDown(KeyEventArgs args)
        {
            if (this.Mode != TransformInteractionModeEnum.None)
            {
                if (UserSettings.CancelGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        this.Abort();
                    }
                    args.Handled = true;

                    return;
                }

                if (UserSettings.AcceptGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        this.Commit();
                    }
                    args.Handled = true;

                    return;
                }

                // Other keys go to the window for typing values.
                positionInputWindowVM.KeyDown(args);
            }

        }

        /// <summary>
        /// Handles key up events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public override void KeyUp(KeyEventArgs args)
        {
        }

        /// <summary>
        /// Handles mouse down events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public override void MouseDown(MouseButtonEventArgs args)
        {
            if (this.Mode == TransformInteractionModeEnum.Transform && args.ChangedButton == MouseButton.Left)
            {
                //The click commits the operation.
                this.Commit();
                // Set after Commit, which resets it, so the next MouseUp is swallowed.
                isEndingClick = true;

                args.Handled = true;
            }
        }

        /// <summary>
        /// Handles mouse up events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public override void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport)
        {
            // After Commit, Mode is None, so only the flag can swallow the releasing click.
            if (this.Mode != TransformInteractionModeEnum.None)
            {
                args.Handled = true;
                return;
            }
            else if (this.isEndingClick)
            {
                args.Handled = true;
                isEndingClick = false;
            }
        }

        #endregion

    }
}
