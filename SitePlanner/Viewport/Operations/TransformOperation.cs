using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.UI.Controls.MouseFollowWindow;
using SIMULTAN.Util;
using SitePlanner.Viewport.DimensionInputWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport.Operations
{
    /// <summary>
    /// Event Arguments for the <see cref="GeometryTransformOperation.TransformFinished"/>-Event.
    /// </summary>
    public class GeometryTransformFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets whether the transform operation has been committed. This value is false if the transform is canceld.
        /// </summary>
        public bool IsCommitted { get; private set; }

        /// <summary>
        /// Gets or sets whether the geometry transformation should be undone. If true and <see cref="IsCommitted"/> the geometry should have been returned to the initial state.
        /// </summary>
        public bool UndoTransform { get; set; }

        /// <summary>
        /// Gets or sets whether an undo operation should be registered to the geometry undo stack.
        /// </summary>
        public bool RegisterUndo { get; set; }

        /// <summary>
        /// Gets or sets whether the operation finished notification should be invoked after the changed operation.
        /// </summary>
        public bool InvokeOperationFinished { get; set; }

        /// <summary>
        /// Gets the list of <see cref="GeoReference"/>-instances that would be transformed by this operation
        /// </summary>
        public IEnumerable<GeoReference> AffectedGeoReferences { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="GeometryTransformFinishedEventArgs"/>
        /// </summary>
        /// <param name="isCommitted">Indicates whether the transformation has been committed (true) or canceld (false)</param>
        /// <param name="affectedGeoReferences">The affected <see cref="GeoReference"/>s</param>
        public GeometryTransformFinishedEventArgs(bool isCommitted, IEnumerable<GeoReference> affectedGeoReferences)
        {
            // Committed or not, the args default to undoing the transform, registering undo and
            // notifying; handlers clear the flags they don't want.
            this.IsCommitted = isCommitted;
            this.InvokeOperationFinished = true;
            this.UndoTransform = true;
            this.RegisterUndo = true;
            this.AffectedGeoReferences = affectedGeoReferences;
        }
    }

    /// <summary>
    /// Event Arguments for the <see cref="GeometryTransformOperation.TransformStarted"/> Event.
    /// </summary>
    public class GeometryTransformStartedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the list of <see cref="GeometryModelData"/>-instances that are affected by the transform
        /// </summary>
        public List<GeometryModelData> AffectedGeometry { get; private set; }

        /// <summary>
        /// Creates a new instance of <see cref="GeometryTransformStartedEventArgs"/>
        /// </summary>
        /// <param name="affectedGeometry">The affected geometry</param>
        public GeometryTransformStartedEventArgs(List<GeometryModelData> affectedGeometry)
        {
            // The list is passed as is, so handlers see the same instance as tfModels and later
            // Clear calls on it.
            this.AffectedGeometry = affectedGeometry;
        }
    }

    /// <summary>
    /// Base class for geometry transform operations.
    /// </summary>
    public abstract class GeometryTransformOperation
    {
        #region Members

        /// <summary>
        /// Gets or sets the transform mode for this operation.
        /// </summary>
        public static GeometryTransformRange TransformRange { get; set; }

        /// <summary>
        /// The parent viewmodel
        /// </summary>
        protected SitePlannerViewportWidgetVM parentVM;

        /// <summary>
        /// Every set raises InteractionModeChanged, even when the value does not change.
        /// </summary>
        protected TransformInteractionModeEnum Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
                NotifyInteractionModeChanged();
            }
        }
        private TransformInteractionModeEnum mode;


        /// <summary>
        /// The current reference point for this geometry transformation
        /// </summary>
        protected Point3D referencePoint;

        /// <summary>
        /// Gets whether the operation has been started
        /// </summary>
        public bool IsStarted { get; private set; }


        /// <summary>
        /// The buildings to transform
        /// </summary>
        protected List<BuildingVM> tfBuildings;

        /// <summary>
        /// The current transformable geometry
        /// </summary>
        protected List<GeometryModelData> tfModels;

        /// <summary>
        /// Stores the initial references of all geometry. Used to undo operations
        /// </summary>
        protected Dictionary<GeometryModelData, List<GeoReference>> initialGeoReferences;

        #endregion

        #region Events

        /// <summary>
        /// This Event is fired whenever a geometry transformation has been started
        /// </summary>
        public event EventHandler<GeometryTransformStartedEventArgs> TransformStarted;

        /// <summary>
        /// This Event is fired whenever the Transformation finishes
        /// </summary>
        public event EventHandler<GeometryTransformFinishedEventArgs> TransformFinished;

        /// <summary>
        /// This event is fired when the <see cref="Mode"/> changes
        /// </summary>
        public event EventHandler InteractionModeChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new Instance of GeometryTranformOperation
        /// </summary>
        /// <param name="parentVM">The parent VM</param>
        protected GeometryTransformOperation(SitePlannerViewportWidgetVM parentVM)
        {
            // The lists are created once and reused; each Start clears them so a new operation
            // never sees the last one's buildings.
            this.parentVM = parentVM;

            this.tfBuildings = new List<BuildingVM>();
            this.tfModels = new List<GeometryModelData>();
            this.initialGeoReferences = new Dictionary<GeometryModelData, List<GeoReference>>();
        }

        #endregion

        #region Transform

        /// <summary>
        /// This method is called while the transformation is active to live update geometry transformation
        /// </summary>
        /// <param name="p">The current mouse position (in viewport space)</param>
        /// <param name="viewport">The current viewport</param>
        /// <param name="mousePointWGS">The wgs position of the current mouse position. only valid if the mouse in over the view</param>
        public abstract void Transform(Point p, Viewport3DX viewport, Vector3D mousePointWGS);

        /// <summary>
        /// When the transformation completes, it is committed.
        /// </summary>
        public abstract void Commit();

        /// <summary>
        /// When the transformation is aborted, the original operation is restored
        /// </summary>
        public abstract void Abort();

        #endregion

        #region Events

        /// <summary>
        /// This event is fired when <see cref="Commit"/> or <see cref="Abort"/> is called
        /// </summary>
        /// <param name="committed">Indicates whether the operation has been committed (true) or canceld (false)</param>
        /// <param name="snapGeometry">The geometry under the mouse when the operation started (currently not used)</param>
        /// <returns>The <see cref="GeometryTransformFinishedEventArgs"/>-instance created in this call</returns>
        protected GeometryTransformFinishedEventArgs EndOperation(bool committed, BaseGeometry snapGeometry)
        {
            // Mode and IsStarted are reset before TransformFinished fires, so handlers already see
            // None and an operation started from them stays started.
            Mode = TransformInteractionModeEnum.None;
            this.IsStarted = false;
            // This query is deferred: it reads tfModels when enumerated, so a handler that keeps
            // it and enumerates after the next Start sees the new models.
            IEnumerable<GeoReference> affectedReferences = this.tfModels.SelectMany(x => x.GeoReferences);

            var finishedEventArgs = new GeometryTransformFinishedEventArgs(committed, affectedReferences);
            NotifyTransformFinished(finishedEventArgs);

            return finishedEventArgs;
        }

        /// <summary>
        /// Invoked after <see cref="EndOperation(bool, BaseGeometry)"/> to fire the <see cref="TransformFinished"/>-Event.
        /// </summary>
        /// <param name="args">The event args to use for the event</param>
        protected void NotifyTransformFinished(GeometryTransformFinishedEventArgs args)
        {
            TransformFinished?.Invoke(this, args);
        }

        /// <summary>
        /// Invoked after an operation has been started to fire the <see cref="TransformStarted"/>-event
        /// </summary>
        /// <param name="args">The event args to use</param>
        protected void NotifyTransformStarted(GeometryTransformStartedEventArgs args)
        {
            TransformStarted?.Invoke(this, args);
        }

        /// <summary>
        /// Invoked when the <see cref="Mode"/> state changes.
        /// </summary>
        protected void NotifyInteractionModeChanged()
        {
            InteractionModeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Setupss the <see cref="IsStarted"/> value
        /// </summary>
        protected void StartOperation()
        {
            this.IsStarted = true;
        }

        /// <summary>
        /// Switches from transform mode to reference point mode
        /// </summary>
        public void SwitchToReferencePointMode()
        {
            // Only Transform can switch to SetReferencePoint; from None this does nothing.
            if (Mode == TransformInteractionModeEnum.Transform)
            {
                Mode = TransformInteractionModeEnum.SetReferencePoint;
            }
        }
        /// <summary>
        /// Switches from reference point mode back to transform mode
        /// </summary>
        public void SwitchToTransformMode(Point point, Viewport3DX viewport)
        {
            // The point and viewport are not used here; only the mode changes.
            if (Mode == TransformInteractionModeEnum.SetReferencePoint)
            {
                Mode = TransformInteractionModeEnum.Transform;
            }
        }

        /// <summary>
        /// Handles key down events while the operation is active
        /// </summary>
        /// <param name="args">The input event args</param>
        public abstract void KeyDown(KeyEventArgs args);

        public abstract void KeyUp(KeyEventArgs args);

        public abstract void MouseDown(MouseButtonEventArgs args);

        public abstract void MouseUp(MouseButtonEventArgs args, Viewport3DX viewport);

        #endregion

        /// <summary>
        /// Returns (null, origin) when nothing is selected, the building has no models, or its
        /// models hold fewer than three georeferences together.
        /// </summary>
        protected (List<BuildingVM>, Point3D) GetTransformBuildings()
        {
            var selectedBuilding = this.parentVM.SelectedBuildingVM;
            if (selectedBuilding == null)
                return (null, new Point3D());

            var models = selectedBuilding.Models;

            if (models == null || models.Count < 1)
            {
                return (null, new Point3D());
            }

            // SelectMany never yields null, so only the count test can fail here.
            var geoReferences = models.SelectMany(x => x.GeoReferences).ToList();

            if (geoReferences == null || geoReferences.Count < 3)
            {
                return (null, new Point3D());
            }

            Point3D p = new Point3D(0, 0, 0);
            // The reference point is the first georeference's WGS point; the origin assigned above
            // is always overwritten.
            p = geoReferences[0].ReferencePoint;

            return (new List<BuildingVM>() { selectedBuilding }, p);
        }
    }
}
