using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.MouseFollowWindow;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System;
using GeometryViewer.Algorithms.Generation;
using Point = System.Windows.Point;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Operation for moving geometry
    /// </summary>
    public class MoveOperation : GeometryTransformOperation
    {
        /// <summary>
        /// Command for moving
        /// </summary>
        public ICommand MoveCommand { get; private set; }

        /// <summary>
        /// True, if keyboard input was done
        /// </summary>
        public bool HasKeyboardInput => this.Mode == TransformInteractionModeEnum.Transform
            ? positionInputWindowVM.Dimensions.Items.Any(x => x.HasInput)
            : false;

        /// <summary>
        /// The cursor offset vector, which is defined by the distance of the cursor ray and the reference point
        /// </summary>
        private Vector3D moveVector;

        /// <summary>
        /// The window for entering positions via keyboard
        /// </summary>
        private MouseFollowWindowHandle<PositionInputWindow> positionInputWindow;

        /// <summary>
        /// The input window ViewModel
        /// </summary>
        PositionInputWindowVM positionInputWindowVM;

        /// <summary>
        /// True, if the left mouse button was clicked to end the move operation
        /// </summary>
        private bool isEndingClick;

        /// <summary>
        /// Creates a new MoveOperation instance
        /// </summary>
        /// <param name="parentVM">The parent ViewModel</param>
        public MoveOperation(CustomViewportVM parentVM) : base(parentVM)
        {
            this.positionInputWindowVM = null;
            // The command always starts on the parent's viewport control and ignores the command
            // parameter.
            this.MoveCommand = new LCommand(x => Start(this.parentVM.ViewportControl));
        }

        /// <summary>
        /// Starts this MoveOperation
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        public void Start(Viewport3DX viewport)
        {
            // Ignored while an operation is already running, so a second start cannot reset the
            // collected geometry.
            if (this.Mode == TransformInteractionModeEnum.None)
            {
                var (affectedGeometry, referencePoint) = GetTransformVertices();
                Start(viewport, affectedGeometry, referencePoint);
            }
        }

        /// <summary>
        /// Starts this operation with the supplied geometry
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        /// <param name="movingGeometry">The geometry to transform</param>
        /// <param name="referencePoint">The start point of the transform operation</param>
        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> movingGeometry, Point3D referencePoint)
        {
            Start(viewport, movingGeometry, referencePoint, new List<PositionModeEnum> { PositionModeEnum.Relative2D, PositionModeEnum.Relative, PositionModeEnum.Absolute });
        }

        /// <summary>
        /// Starts this operation with the supplied geometry
        /// </summary>
        /// <param name="viewport">The viewport to use</param>
        /// <param name="movingGeometry">The geometry to transform</param>
        /// <param name="referencePoint">The start point of the transform operation</param>
        /// <param name="availableModes">List of available <see cref="PositionModeEnum"/> modes</param>
        public void Start(Viewport3DX viewport, IEnumerable<BaseGeometry> movingGeometry, Point3D referencePoint, List<PositionModeEnum> availableModes)
        {
            StartOperation();

            //Get geometry to move
            var filteredGeometry = movingGeometry.Where(x => x.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Deform | GeometryOperationPermissions.Move));

            this.tfGeometries.Clear();
            this.tfVertices.Clear();
            this.vertexInitialPositions.Clear();
            // State from the previous run is cleared before the emptiness check, so an empty
            // filtered set still leaves the lists empty.
            parentVM.OverlayVM.SnapIgnoreGeometry.Clear();

            // With nothing movable the mode stays None and no window or event is started.
            if (filteredGeometry != null && filteredGeometry.Count() > 0)
            {
                this.referencePoint = referencePoint;

                foreach (var geometry in filteredGeometry)
                {
                    this.tfGeometries.Add(geometry);
                    parentVM.OverlayVM.SnapIgnoreGeometry.Add(geometry);

                    if (geometry is Vertex)
                    {
                        Vertex vertex = geometry as Vertex;
                        this.tfVertices.Add(vertex);
                        this.vertexInitialPositions[vertex] = vertex.Position;
                    }
                }

                // One entry per model so each model gets exactly one batch start and end per
                // update.
                tfModels = tfVertices.Select(x => x.ModelGeometry).Distinct().ToList();

                Point p = viewport.PointToScreen(Mouse.GetPosition(viewport));
                // With the cursor outside the viewport the input window is placed at the projected
                // reference point instead.
                if (!viewport.IsMouseOver) { p = viewport.PointToScreen(viewport.Project(referencePoint)); }

                Mode = TransformInteractionModeEnum.Transform;

                var source = PresentationSource.FromVisual(viewport);
                // Scales device pixels to device independent units. Example: at 150% scaling M11
                // is about 0.667, so 300 device pixels become 200 units.
                Point deviceP = new Point(p.X * source.CompositionTarget.TransformFromDevice.M11, p.Y * source.CompositionTarget.TransformFromDevice.M22);

                // A still open window from a previous run is closed first so its handler is
                // unhooked.
                if (this.positionInputWindow != null) { ClosePositionInputWindow(); }

                positionInputWindowVM = new PositionInputWindowVM(viewport, availableModes);
                positionInputWindowVM.Dimensions.TransformationChanged += PositionInputWindowVM_TransformChanged;
                positionInputWindowVM.ModeChanged += PositionInputWindowVM_ModeChanged;
                positionInputWindow = MouseFollowWindowBase.StartInNewThread<PositionInputWindow>(viewport, positionInputWindowVM, deviceP);
                Show2DCoordinateSystem(positionInputWindowVM.Mode == PositionModeEnum.Relative2D);

                // Set on the first vertex's model only; EndOperation resets the same model.
                tfVertices.First().ModelGeometry.OffsetModel.Generator.Algorithm = OffsetAlgorithm.Interpolate;

                NotifyTransformStarted(new GeometryTransformStartedEventArgs(this.tfVertices.GetAllAffectedGeometries().ToList()));

                // Only applied when the cursor is inside, since the ray comes from the cursor
                // position.
                if (viewport.IsMouseOver) { Transform(Mouse.GetPosition(viewport), viewport); }
            }
        }

        /// <summary>
        /// Transforms the geometry
        /// </summary>
        /// <param name="p">The cursor position in control space</param>
        /// <param name="viewport">The viewport</param>
        public override void Transform(Point p, Viewport3DX viewport)
        {
            var ray = viewport.UnProject(new Vector2((float)p.X, (float)p.Y));
            var p2 = viewport.PointToScreen(p);
            var source = PresentationSource.FromVisual(viewport);
            var p3 = new Point(p2.X * source.CompositionTarget.TransformFromDevice.M11, p2.Y * source.CompositionTarget.TransformFromDevice.M22);

            if (Mode == TransformInteractionModeEnum.Transform)
            {
                parentVM.OverlayVM.HandleSnap(ray, p, viewport, SnapModeEnum.All);

                if (parentVM.OverlayVM.Mode == SnapModeEnum.None)
                {
                    // With no snap, the cursor ray is intersected with the plane through the
                    // reference point facing the camera, so the move stays at the reference
                    // point's depth.
                    SharpDX.Plane plane = new SharpDX.Plane(referencePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());

                    SharpDX.Vector3 pos;
                    // When the ray is parallel to the plane there is no hit and moveVector keeps
                    // its previous value.
                    if (plane.Intersects(ref ray, out pos))
                    {
                        moveVector = pos.ToVector3D() - (Vector3D)referencePoint;
                        // The vector goes to the input window VM, which applies it through its
                        // TransformationChanged event rather than moving vertices here.
                        positionInputWindowVM.Transform(moveVector, referencePoint, viewport.Camera.GetViewMatrix3D());
                    }
                }
                else
                {
                    //if it is the snap geometry 
                    moveVector = parentVM.OverlayVM.Position3D - referencePoint;
                    positionInputWindowVM.Transform(moveVector, referencePoint, viewport.Camera.GetViewMatrix3D());
                }
            }
            else if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {

                // In reference point mode only the snap marker follows the cursor; the geometry
                // does not move.
                parentVM.OverlayVM.HandleSnap(ray, p, viewport, SnapModeEnum.All);
            }

            // Skipped after Commit or Abort ended the operation during this call, since the window
            // is already closed and null.
            if (this.Mode != TransformInteractionModeEnum.None) { positionInputWindow.Move(p3); }
        }

        /// <summary>
        /// Commits this MoveOperation
        /// </summary>
        public override void Commit()
        {
            // Read before EndOperation, which hides the snap and could clear it.
            var snapGeometry = parentVM.OverlayVM.SnapGeometry;

            //Reset internal variables
            this.isEndingClick = false;

            ClosePositionInputWindow();

            var endArgs = EndOperation(committed: true, snapGeometry: snapGeometry);

            if (endArgs.RegisterUndo)
            {
                // A copy of the start positions so later runs clearing the dictionary do not alter
                // the undo item.
                var undoItem = new MoveUndoItem(new Dictionary<Vertex, Point3D>(this.vertexInitialPositions), this.moveVector);
                this.parentVM.ParentVM.UndoManager.Register(undoItem);
            }

            if (endArgs.InvokeOperationFinished)
            {
                // Uses the first geometry's model for all moved geometry; assumes the list is not
                // empty.
                this.tfGeometries.First().ModelGeometry.OnOperationFinished(this.tfGeometries);
            }
        }

        /// <summary>
        /// Aborts this MoveOperation
        /// </summary>
        public override void Abort()
        {
            //Reset internal variables
            this.isEndingClick = false;
            this.ClosePositionInputWindow();

            var args = EndOperation(committed: false, snapGeometry: null);
            // Undoing the move item restores the vertices to their start positions.
            if (args.UndoTransform)
            {
                var undo = new MoveUndoItem(new Dictionary<Vertex, Point3D>(this.vertexInitialPositions), this.moveVector);
                undo.Undo();
            }
        }

        /// <summary>
        /// Closes the position input window and removes the event registration
        /// </summary>
        private void ClosePositionInputWindow()
        {
            // Only TransformationChanged is unhooked; ModeChanged stays on the old VM, which is
            // replaced at the next start.
            positionInputWindowVM.Dimensions.TransformationChanged -= PositionInputWindowVM_TransformChanged;
            this.positionInputWindow.Close();
            this.positionInputWindow = null;
        }

        /// <summary>
        /// Transforms all affected vertices
        /// </summary>
        /// <param name="relative">The offset relative to the initial positions</param>
        private void OnTransformChanged(Vector3D relative)
        {
            if (this.tfVertices.Count > 0)
            {
                // Vertex updates are batched per model so each model processes one combined change
                // per update.
                tfModels.ForEach(x => x.StartBatchOperation());

                foreach (var vertex in this.tfVertices)
                {
                    // Positions are always start position plus offset, never accumulated, so
                    // repeated updates do not drift.
                    vertex.Position = this.vertexInitialPositions[vertex] + relative;
                }

                tfModels.ForEach(x => x.EndBatchOperation());
            }
        }

        /// <summary>
        /// Handles changes on the position input window 
        /// </summary>
        private void PositionInputWindowVM_TransformChanged(object sender, EventArgs e)
        {
            // The VM turns its state, typed or from the cursor, into a world offset using the
            // reference point and current view.
            OnTransformChanged(positionInputWindowVM.TransformVector(referencePoint, parentVM.Camera.GetViewMatrix3D()));
        }

        /// <summary>
        /// Handles mode changes on the position input window VM
        /// </summary>
        private void PositionInputWindowVM_ModeChanged(object sender, EventArgs e)
        {
            Show2DCoordinateSystem(((PositionInputWindowVM)sender).Mode == PositionModeEnum.Relative2D);
        }

        /// <summary>
        /// Shows or hides the 2D coordinate system
        /// </summary>
        /// <param name="show">True to show it</param>
        private void Show2DCoordinateSystem(bool show)
        {
            parentVM.OverlayVM.Show2DCoordinateSystem = show;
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
                    // The cancel key is consumed even in reference point mode, where it does
                    // nothing.
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        Abort();
                    }
                    args.Handled = true;
                }
                else if (UserSettings.AcceptGesture.Matches(this, args))
                {
                    if (Mode == TransformInteractionModeEnum.Transform)
                    {
                        Commit();
                    }

                    args.Handled = true;
                }
                else if (UserSettings.SetReferencePointGesture.Matches(this, args))
                {
                    SwitchToReferencePointMode();
                    args.Handled = true;
                }
                else
                {
                    // Other keys go to the input window for typed offsets.
                    positionInputWindowVM.KeyDown(args);
                }
            }
        }

        /// <summary>
        /// Calls when a key was released
        /// </summary>
        /// <param name="args"></param>
        public override void KeyUp(KeyEventArgs args)
        {
            // Releasing the reference point key returns to transform mode using the current cursor
            // position.
            if (UserSettings.SetReferencePointGesture.Matches(this, args))
            {
                SwitchToTransformMode(Mouse.GetPosition(parentVM.ViewportControl), parentVM.ViewportControl);
            }
        }

        /// <summary>
        /// Calls when the mouse was pressed down
        /// </summary>
        /// <param name="args"></param>
        public override void MouseDown(MouseButtonEventArgs args)
        {
            if (Mode == TransformInteractionModeEnum.Transform)
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    Commit();
                    // Set after Commit, which clears it, so the matching mouse up is still
                    // swallowed.
                    this.isEndingClick = true;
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
        /// <param name="args"></param>
        /// <param name="viewport">The viewport of the CustomViewportVM instance</param>
        public override void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport)
        {
            //handle input
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                SetReferencePoint(args.GetPosition(viewport), viewport);
                args.Handled = true;
                return;
            }

            //eat click on mouse up when was pressed to cancel the operation 
            if (this.Mode != TransformInteractionModeEnum.None) { args.Handled = true; return; }
            if (this.isEndingClick)
            {
                args.Handled = true;
                this.isEndingClick = false;
                return;
            }
        }

        /// <summary>
        /// Sets the reference point from the specified point
        /// </summary>
        /// <param name="point">The point</param>
        /// <param name="viewport">The viewport</param>
        protected void SetReferencePoint(Point point, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                if (parentVM.OverlayVM.Mode == SnapModeEnum.Point)
                {
                    // A reference point is picked in displaced space, so subtracting the current
                    // offset keeps moveVector valid against the original positions. Example: snap
                    // at (5,0,0) with moveVector (2,0,0) gives (3,0,0).
                    referencePoint = parentVM.OverlayVM.Position3D;
                    referencePoint -= moveVector;
                }
                else
                {
                    //Intersect geometry with current plane
                    var ray = viewport.UnProject(new Vector2((float)point.X, (float)point.Y));
                    SharpDX.Plane plane = new SharpDX.Plane(referencePoint.ToVector3(), parentVM.Camera.LookDirection.ToVector3());
                    SharpDX.Vector3 pos;
                    // A ray parallel to the plane leaves the reference point unchanged.
                    if (plane.Intersects(ref ray, out pos))
                    {
                        referencePoint = pos.ToPoint3D();
                        referencePoint -= moveVector;
                    }
                }
            }
        }
    }
}
