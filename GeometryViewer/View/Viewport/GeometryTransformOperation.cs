using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Linq;
using System;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Event args used when the geometry transform has finished
    /// </summary>
    public class GeometryTransformFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// True, if the operation was committed, else the operation was aborted
        /// </summary>
        public bool IsCommitted { get; private set; }

        /// <summary>
        /// Set to true, to undo the transformation, default: true
        /// </summary>
        public bool UndoTransform { get; set; }

        /// <summary>
        /// Set to true, to register an undo item, default: true
        /// </summary>
        public bool RegisterUndo { get; set; }

        /// <summary>
        /// Set to true, to invoke geometry model operation finished, default: true
        /// </summary>
        public bool InvokeOperationFinished { get; set; }

        /// <summary>
        /// The geometry, where the snap occurred
        /// </summary>
        public BaseGeometry SnapGeometry { get; private set; }

        /// <summary>
        /// The geometry affected by the transformation
        /// </summary>
        public IEnumerable<BaseGeometry> AffectedGeometry { get; private set; }

        /// <summary>
        /// Creates a new GeometryTransformFinishedEventArgs instance
        /// </summary>
        /// <param name="isCommitted">True, if the operation is committed</param>
        /// <param name="snapGeometry">The snap geometry</param>
        /// <param name="affectedGeometry">The geometry affected by the transformation</param>
        public GeometryTransformFinishedEventArgs(bool isCommitted, BaseGeometry snapGeometry, IEnumerable<BaseGeometry> affectedGeometry)
        {
            IsCommitted = isCommitted;
            SnapGeometry = snapGeometry;
            // All three flags default to true; handlers opt out by clearing them before the
            // raising code reads them after the event returns.
            InvokeOperationFinished = true;
            UndoTransform = true;
            RegisterUndo = true;

            this.AffectedGeometry = affectedGeometry;
        }
    }

    /// <summary>
    /// Args for the geometry transform started event
    /// </summary>
    public class GeometryTransformStartedEventArgs : EventArgs
    {
        /// <summary>
        /// The geometry affected by the transform
        /// </summary>
        public List<BaseGeometry> AffectedGeometry { get; private set; }

        /// <summary>
        /// Creates a new GeometryTransformStartedEventArgs instance
        /// </summary>
        /// <param name="affectedGeometry">The geometry affected by the transform</param>
        public GeometryTransformStartedEventArgs(List<BaseGeometry> affectedGeometry)
        {
            AffectedGeometry = affectedGeometry;
        }
    }

    /// <summary>
    /// Abstract base class for all geometry transform operations
    /// </summary>
    public abstract class GeometryTransformOperation
    {
        /// <summary>
        /// Raised when the transform operation begins
        /// </summary>
        public event EventHandler<GeometryTransformStartedEventArgs> TransformStarted;

        /// <summary>
        /// Raised when the transform operation ends
        /// </summary>
        public event EventHandler<GeometryTransformFinishedEventArgs> TransformFinished;

        /// <summary>
        /// Raised when the interaction mode changes
        /// </summary>
        public event EventHandler InteractionModeChanged;

        /// <summary>
        /// Defines how selected geometry is converted to the geometry that gets transformed
        /// </summary>
        public static GeometryTransformRange TransformRange { get; set; }

        protected CustomViewportVM parentVM;

        TransformInteractionModeEnum mode;
        /// <summary>
        /// Defines the interaction mode of this operation
        /// </summary>
        protected TransformInteractionModeEnum Mode
        {
            get { return this.mode; }
            set
            { this.mode = value; NotifyInteractionModeChanged(); }
        }

        /// <summary>
        /// The start point of the transform operation
        /// </summary>
        protected Point3D referencePoint;

        /// <summary>
        /// Stores the initial positions of the affected vertices
        /// </summary>
        protected Dictionary<Vertex, Point3D> vertexInitialPositions;

        /// <summary>
        /// The geometry affected by the transformation operation
        /// </summary>
        protected List<BaseGeometry> tfGeometries;

        /// <summary>
        /// The vertices affected by the transformation operation
        /// </summary>
        protected List<Vertex> tfVertices;

        /// <summary>
        /// The geometry models affected by the transformation operation
        /// </summary>
        protected List<GeometryModelData> tfModels;

        /// <summary>
        /// Indicates if this operation has been started
        /// </summary>
        protected bool isStarted { get; private set; }

        /// <summary>
        /// Creates a new GeometryTransformOperation
        /// </summary>
        /// <param name="parentVM">A reference to the parent view model</param>
        protected GeometryTransformOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;
            this.tfGeometries = new List<BaseGeometry>();
            this.tfVertices = new List<Vertex>();
            this.vertexInitialPositions = new Dictionary<Vertex, Point3D>();
            this.tfModels = new List<GeometryModelData>();
        }

        /// <summary>
        /// Notifies the TransformStarted event, if registered
        /// </summary>
        /// <param name="args">The event args</param>
        protected void NotifyTransformStarted(GeometryTransformStartedEventArgs args)
        {
            this.TransformStarted?.Invoke(this, args);
        }

        /// <summary>
        /// Notify the TransformFinished event, if registered
        /// </summary>
        /// <param name="args">The event args</param>
        protected void NotifyTransformFinished(GeometryTransformFinishedEventArgs args)
        {
            this.TransformFinished?.Invoke(this, args);
        }

        /// <summary>
        /// Notifies the InteractionModeChanged event, if registered
        /// </summary>
        protected void NotifyInteractionModeChanged()
        {
            this.InteractionModeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Transforms the geometry
        /// </summary>
        /// <param name="p">The cursor position in control space</param>
        /// <param name="viewport">The viewport to use</param>
        abstract public void Transform(Point p, Viewport3DX viewport);

        /// <summary>
        /// Commits this operation
        /// </summary>
        abstract public void Commit();

        /// <summary>
        /// Aborts this operation
        /// </summary>
        abstract public void Abort();

        /// <summary>
        /// Calls when a key was pressed
        /// </summary>
        /// <param name="args">The key event args</param>
        abstract public void KeyDown(KeyEventArgs args);

        /// <summary>
        /// Calls when a key was released
        /// </summary>
        /// <param name="args">The key event args</param>
        abstract public void KeyUp(KeyEventArgs args);

        /// <summary>
        /// Calls when the mouse was pressed down
        /// </summary>
        /// <param name="args">The mouse event args</param>
        abstract public void MouseDown(MouseButtonEventArgs args);

        /// <summary>
        /// Calls when the mouse was raised
        /// </summary>
        /// <param name="args">The mouse event args</param>
        /// <param name="viewport">The viewport to use</param>
        abstract public void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport);

        /// <summary>
        /// Starts this operation
        /// </summary>
        protected void StartOperation()
        {
            isStarted = true;
        }

        /// <summary>
        /// Ends this operation
        /// </summary>
        /// <param name="committed">True, if the operation is committed, false if it is aborted</param>
        /// <param name="snapGeometry">The geometry, where the snap occurred</param>
        protected GeometryTransformFinishedEventArgs EndOperation(bool committed, BaseGeometry snapGeometry)
        {
            // Cleared before the handlers run, so an operation they start stays started.
            isStarted = false;
            Mode = TransformInteractionModeEnum.None;
            parentVM.OverlayVM.HideSnap();
            parentVM.OverlayVM.Show2DCoordinateSystem = false;

            // Assumes at least one vertex is being transformed; First throws on an empty list.
            // Resetting the offset algorithm here undoes the Interpolate setting applied when the
            // move started.
            tfVertices.First().ModelGeometry.OffsetModel.Generator.Algorithm = GeometryViewer.Algorithms.Generation.OffsetAlgorithm.Uninitialized;

            // Args are built before the event so handlers can change the flags, and the caller
            // reads those flags from the returned instance.
            var args = new GeometryTransformFinishedEventArgs(committed, snapGeometry, tfVertices.GetAllAffectedGeometries());
            NotifyTransformFinished(args);
            return args;
        }

        /// <summary>
        /// Switches the current interaction mode to reference point mode
        /// </summary>
        public void SwitchToReferencePointMode()
        {
            // Only valid from Transform mode; calls in None or SetReferencePoint mode are ignored.
            if (Mode == TransformInteractionModeEnum.Transform)
            {
                Mode = TransformInteractionModeEnum.SetReferencePoint;
                // The moving geometry must be snappable while a new reference point is picked, so
                // it is taken off the ignore list.
                parentVM.OverlayVM.SnapIgnoreGeometry.Clear();
            }
        }

        /// <summary>
        /// Switches to transform interaction mode
        /// </summary>
        public void SwitchToTransformMode(Point point, Viewport3DX viewport)
        {
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                Mode = TransformInteractionModeEnum.Transform;
                // Restores the ignore list cleared when entering reference point mode, so the
                // moving geometry does not snap to itself.
                foreach (var geometry in tfGeometries)
                {
                    parentVM.OverlayVM.SnapIgnoreGeometry.Add(geometry);
                }

                // Recomputes the move at once so the new reference point takes effect without
                // waiting for the next mouse move.
                Transform(point, viewport);
            }
        }

        /// <summary>
        /// Collects the geometry to transform and the reference point from the selected geometry
        /// </summary>
        protected (List<BaseGeometry> affectedGeometry, Point3D referencePoint) GetTransformVertices()
        {
            var model = parentVM.SelectionModel;

            var tfGeometries = new List<BaseGeometry>();

            foreach (var geometry in model.SelectedGeometry)
            {
                if (geometry is Vertex)
                {
                    tfGeometries.Add(geometry);
                }
                else if (geometry is Edge)
                {
                    ((Edge)geometry).ContainedGeometry(ref tfGeometries);
                }
                else if (geometry is Face)
                {
                    ((Face)geometry).ContainedGeometry(ref tfGeometries);
                }
                else if (geometry is Volume)
                {
                    ((Volume)geometry).ContainedGeometry(ref tfGeometries);
                }
            }

            // Edges, faces and volumes can share contained geometry, so duplicates are removed
            // before vertices are collected.
            tfGeometries = tfGeometries.Distinct().ToList();

            // Stays at the origin when there is no active geometry or its type matches none of the
            // branches below.
            var referencePoint = new Point3D(0, 0, 0);
            if (model.ActiveGeometry is Vertex)
            {
                referencePoint = (model.ActiveGeometry as Vertex).Position;
            }
            else if (model.ActiveGeometry is Edge)
            {
                var te = (Edge)model.ActiveGeometry;

                //center
                referencePoint = (Point3D)(((Vector3D)te.Vertices[0].Position + (Vector3D)te.Vertices[1].Position) / 2);
            }
            else if (model.ActiveGeometry is Face)
            {
                //center
                referencePoint = ((Face)model.ActiveGeometry).Center();
            }
            else if (model.ActiveGeometry is Volume)
            {
                //center
                referencePoint = ((Volume)model.ActiveGeometry).Center();
            }

            // Snap directions follow the active geometry, not the whole selection.
            SnapDirectionFromGeometry(model.ActiveGeometry);

            return (tfGeometries, referencePoint);
        }

        /// <summary>
        /// Gets the snap vectors, if applicable
        /// </summary>
        /// <param name="geometry">The geometry</param>
        private void SnapDirectionFromGeometry(BaseGeometry geometry)
        {
            // Cleared always, so a non-vertex active geometry leaves no snap directions from a
            // previous operation.
            parentVM.OverlayVM.SnapDirection.Clear();

            if (geometry is Vertex vertex)
            {
                parentVM.OverlayVM.SnapReferencePoint = vertex.Position;

                // Both directions of every edge are added so snapping works moving either way
                // along it. Example: edge direction (1,0,0) adds (1,0,0) and (-1,0,0).
                foreach (var edge in vertex.Edges)
                {
                    var dir = edge.Direction();
                    parentVM.OverlayVM.SnapDirection.Add(dir);
                    parentVM.OverlayVM.SnapDirection.Add(-dir);
                }
            }
        }
    }
}
