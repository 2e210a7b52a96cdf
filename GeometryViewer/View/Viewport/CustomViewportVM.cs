/*
 * Keeps the viewport's rendering models in step with the loaded geometry models and routes
 * viewport input to the editing operations. Each geometry model gets one entry in the rendering
 * dictionary with four rendering models in the viewport, plus two offset surface models while the
 * user settings show them. The model's data events only record which geometry changed; the
 * batch-finished event turns that record into one rendering update, in which only the listed faces
 * are triangulated again. Selection and setting changes reuse the same update path. Mouse and key
 * events go through the operations in a fixed order until one marks them handled, and an unhandled
 * left-button release becomes a selection click.
 */
using GeometryViewer.Algorithms.Converter;
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.OffsetSurface;
using GeometryViewer.Model.Rendering;
using HelixToolkit.Wpf.SharpDX;
using SIMULTAN.UI.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// View model of the 3D viewport of the GeometryViewer. Holds the viewport control with the rendering models of
    /// all loaded geometry models, the overlay and the operations (select, move, rotate, extrude, ...) and routes the
    /// input of the viewport control to them.
    /// </summary>
    public class CustomViewportVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Rendering data of one geometry model
        /// </summary>
        private class ModelRendering
        {
            /// <summary>
            /// Data is the geometry data currently attached to the model; it is null while detached
            /// or when the model has no geometry, and every update then does nothing.
            /// </summary>
            public GeometryModel Model;
            public GeometryModelData Data;
            public RenderingGeometry Rendering;
            /// <summary>
            /// Both caches belong to one model's current data; when the data is replaced they are
            /// swapped for new, empty caches so entries built from the old data are not used for
            /// the new one.
            /// </summary>
            public GeometryConversionCache<Face> FaceCache = new GeometryConversionCache<Face>();
            public GeometryConversionCache<OffsetFace> OffsetCache = new GeometryConversionCache<OffsetFace>();
            /// <summary>
            /// OffsetMesh and OffsetLines are set and cleared together, and they are non-null only
            /// while their two models are in the viewport's items.
            /// </summary>
            public MeshGeometryModel3D OffsetMesh;
            public LineGeometryModel3D OffsetLines;
            /// <summary>
            /// Collects the geometry reported by the add and change events until the data's batch
            /// finishes; as a set, geometry reported several times within one batch is handled
            /// once.
            /// </summary>
            public HashSet<BaseGeometry> Invalidated = new HashSet<BaseGeometry>();
        }

        /// <summary>
        /// Holds at most one entry per geometry model, because AddModel skips models already
        /// present; RenderingFromData scans its values to map an event sender back to its entry.
        /// </summary>
        private Dictionary<GeometryModel, ModelRendering> renderings = new Dictionary<GeometryModel, ModelRendering>();

        /// <summary>
        /// True while a move operation is running (between its started and finished events)
        /// </summary>
        private bool isMoving = false;

        #region Properties

        /// <summary>
        /// The view model of the main window
        /// </summary>
        public MainWindowVM ParentVM { get; }

        /// <summary>
        /// The models shown in the viewport
        /// </summary>
        public ObservableCollection<GeometryModel> Models { get; }

        /// <summary>
        /// The selection model of the main window
        /// </summary>
        public GeometrySelectionModel SelectionModel => this.ParentVM.SelectionModel;

        /// <summary>
        /// Its Items hold the four rendering models of each geometry model and, when shown, the
        /// offset models; its preview input events feed the operations below.
        /// </summary>
        public Viewport3DX ViewportControl { get; }

        /// <summary>
        /// The camera of the viewport
        /// </summary>
        public HelixToolkit.Wpf.SharpDX.PerspectiveCamera Camera { get; }

        /// <summary>
        /// The view model of the 2D overlay (snap markers, gizmos)
        /// </summary>
        public ViewportOverlayVM OverlayVM { get; }

        /// <summary>
        /// The plane in which the last drawing took place, or null when nothing has been drawn yet
        /// </summary>
        public SharpDX.Plane? LastDrawPlane { get; set; }

        /// <summary>
        /// The point models of all geometry models (one per model, DataContext holds the drawn vertices)
        /// </summary>
        public IEnumerable<PointGeometryModel3D> PointGeometryModels => this.renderings.Values.Select(x => x.Rendering.PointGeometry);

        /// <summary>
        /// The line models of all geometry models (one per model, DataContext holds the drawn edges)
        /// </summary>
        public IEnumerable<LineGeometryModel3D> LineGeometryModels => this.renderings.Values.Select(x => x.Rendering.LineGeometry);

        /// <summary>
        /// The face models of all geometry models (one per model, DataContext holds the face of each triangle)
        /// </summary>
        public IEnumerable<MeshGeometryModel3D> FaceGeometryModels => this.renderings.Values.Select(x => x.Rendering.MeshGeometry);

        #endregion

        #region Operations

        /// <summary>
        /// Selection by clicks
        /// </summary>
        public SelectOperation SelectOperation { get; }
        /// <summary>
        /// Moves geometry
        /// </summary>
        public MoveOperation MoveOperation { get; }
        /// <summary>
        /// Rotates geometry
        /// </summary>
        public RotateOperation RotateOperation { get; }
        /// <summary>
        /// Scales geometry
        /// </summary>
        public ScaleOperation ScaleOperation { get; }
        /// <summary>
        /// Extrudes geometry
        /// </summary>
        public ExtrudeOperation ExtrudeOperation { get; }
        /// <summary>
        /// Deletes geometry
        /// </summary>
        public DeleteOperation DeleteOperation { get; }
        /// <summary>
        /// Copies and pastes geometry
        /// </summary>
        public CopyPasteOperation CopyPasteOperation { get; }
        /// <summary>
        /// Draws polylines
        /// </summary>
        public DrawPolylineOperation DrawPolylineOperation { get; }
        /// <summary>
        /// Splits edges
        /// </summary>
        public SplitOperation SplitOperation { get; }
        /// <summary>
        /// Merges edges at a vertex
        /// </summary>
        public UnsplitOperation UnsplitOperation { get; }
        /// <summary>
        /// Splits faces along their holes
        /// </summary>
        public SplitFaceOperation SplitFaceOperation { get; }

        #endregion

        /// <summary>
        /// Command that zooms onto the selected geometry
        /// </summary>
        public ICommand ZoomSelectedCommand { get; }
        /// <summary>
        /// Command that zooms onto all visible geometry
        /// </summary>
        public ICommand ZoomAllCommand { get; }

        /// <summary>
        /// Creates a new viewport view model
        /// </summary>
        /// <param name="models">The models to show</param>
        public CustomViewportVM(ObservableCollection<GeometryModel> models, MainWindowVM parentVM)
            : base("Viewport", false, parentVM.ServiceProvider)
        {
            this.ParentVM = parentVM;
            this.Models = models;
            // The title is null when the main window has no root model.
            this.Title = parentVM.RootModel != null ? parentVM.RootModel.Name : null;

            // The camera starts at (-10, 10, 10) with a look direction of (10, -10, -10), so it
            // looks at the origin; geometry outside the range 0.1 to 10000 in front of it is not
            // drawn.
            this.Camera = new HelixToolkit.Wpf.SharpDX.PerspectiveCamera()
            {
                Position = new Point3D(-10, 10, 10),
                LookDirection = new Vector3D(10, -10, -10),
                UpDirection = new Vector3D(0, 1, 0),
                FieldOfView = 45,
                NearPlaneDistance = 0.1,
                FarPlaneDistance = 10000,
            };

            this.ViewportControl = new Viewport3DX()
            {
                Camera = this.Camera,
                EffectsManager = new DefaultEffectsManager(),
                Focusable = true,
            };
            // Preview events tunnel and reach these handlers before the bubbling mouse and key
            // events of the control, so an operation that sets Handled here stops those later
            // events.
            this.ViewportControl.PreviewMouseMove += this.ViewportControl_PreviewMouseMove;
            this.ViewportControl.PreviewMouseDown += this.ViewportControl_PreviewMouseDown;
            this.ViewportControl.PreviewMouseUp += this.ViewportControl_PreviewMouseUp;
            this.ViewportControl.PreviewKeyDown += this.ViewportControl_PreviewKeyDown;
            this.ViewportControl.PreviewKeyUp += this.ViewportControl_PreviewKeyUp;

            // The overlay gets this view model before any operation is created.
            this.OverlayVM = new ViewportOverlayVM(this);

            //Operations (the move operation first, other operations subscribe to it)
            this.SelectOperation = new SelectOperation(this);
            this.MoveOperation = new MoveOperation(this);
            this.RotateOperation = new RotateOperation(this);
            this.ScaleOperation = new ScaleOperation(this);
            this.ExtrudeOperation = new ExtrudeOperation(this);
            this.DeleteOperation = new DeleteOperation(this);
            this.CopyPasteOperation = new CopyPasteOperation(this);
            this.DrawPolylineOperation = new DrawPolylineOperation(this);
            this.SplitOperation = new SplitOperation(this);
            this.UnsplitOperation = new UnsplitOperation(this);
            this.SplitFaceOperation = new SplitFaceOperation(this);

            // Only while this flag is true does a mouse move reach the move operation's Transform.
            this.MoveOperation.TransformStarted += (s, e) => this.isMoving = true;
            this.MoveOperation.TransformFinished += (s, e) => this.isMoving = false;

            this.ZoomSelectedCommand = new SIMULTAN.Util.LCommand(x => this.OnZoomSelected());
            // Passing null makes ZoomOnto fall back to all visible geometry.
            this.ZoomAllCommand = new SIMULTAN.Util.LCommand(x => this.ZoomOnto(null));

            // Models present now are added directly; later changes arrive through
            // CollectionChanged, which is subscribed only afterwards.
            foreach (var model in this.Models)
                this.AddModel(model);
            this.Models.CollectionChanged += this.Models_CollectionChanged;

            // The main window's selection model must already exist here, as it is dereferenced
            // without a null check.
            this.SelectionModel.SelectionChanged += this.SelectionModel_SelectionChanged;
            UserSettings.Instance.PropertyChanged += this.UserSettings_PropertyChanged;
        }

        #region Rendering

        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no old items, so the current entries are all removed and the
            // collection is read again from scratch.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The keys are copied because RemoveModel removes entries from the dictionary
                // during the loop.
                foreach (var model in this.renderings.Keys.ToList())
                    this.RemoveModel(model);
                foreach (var model in this.Models)
                    this.AddModel(model);
                return;
            }

            // Old items are removed before new ones are added, so a replace or move that lists the
            // same model in both recreates its rendering instead of being skipped by the duplicate
            // check in AddModel.
            if (e.OldItems != null)
            {
                foreach (GeometryModel model in e.OldItems)
                    this.RemoveModel(model);
            }
            if (e.NewItems != null)
            {
                foreach (GeometryModel model in e.NewItems)
                    this.AddModel(model);
            }
        }

        private void AddModel(GeometryModel model)
        {
            if (this.renderings.ContainsKey(model))
                return;

            // The rendering models are created empty first; AttachData fills them once the data is
            // known.
            var rendering = new ModelRendering()
            {
                Model = model,
                Rendering = GeometryToMeshConverter.ConvertEmpty(model),
            };
            // Later point size changes are applied in UserSettings_PropertyChanged.
            rendering.Rendering.PointGeometry.Size = UserSettings.Instance.PointSize;
            this.renderings.Add(model, rendering);

            this.ViewportControl.Items.Add(rendering.Rendering.MeshGeometry);
            this.ViewportControl.Items.Add(rendering.Rendering.ProxyGeometry);
            this.ViewportControl.Items.Add(rendering.Rendering.LineGeometry);
            this.ViewportControl.Items.Add(rendering.Rendering.PointGeometry);

            // Subscribed before the data is attached, so a replacement of the model's geometry
            // from now on moves the rendering to the new data.
            model.Replaced += this.Model_Replaced;
            // Attaching triggers a full update, because UpdateRendering receives null and so
            // triangulates every face.
            this.AttachData(rendering, model.Geometry);
        }

        private void RemoveModel(GeometryModel model)
        {
            // Models without an entry are ignored, so removing twice does nothing.
            if (!this.renderings.TryGetValue(model, out var rendering))
                return;

            model.Replaced -= this.Model_Replaced;
            this.DetachData(rendering);

            this.ViewportControl.Items.Remove(rendering.Rendering.MeshGeometry);
            this.ViewportControl.Items.Remove(rendering.Rendering.ProxyGeometry);
            this.ViewportControl.Items.Remove(rendering.Rendering.LineGeometry);
            this.ViewportControl.Items.Remove(rendering.Rendering.PointGeometry);
            this.RemoveOffsetSurfaces(rendering);

            this.renderings.Remove(model);
        }

        private void Model_Replaced(object sender, GeometryModelReplacedEventArgs e)
        {
            // The model keeps its entry and its four viewport items; only the data, the caches and
            // the offset models are renewed, and the offset models are built again from the new
            // data on the next offset update.
            var model = (GeometryModel)sender;
            if (this.renderings.TryGetValue(model, out var rendering))
            {
                this.DetachData(rendering);
                rendering.FaceCache = new GeometryConversionCache<Face>();
                rendering.OffsetCache = new GeometryConversionCache<OffsetFace>();
                this.RemoveOffsetSurfaces(rendering);
                this.AttachData(rendering, e.NewGeometry);
            }
        }

        private void AttachData(ModelRendering rendering, GeometryModelData data)
        {
            // Data is assigned even when null so the entry no longer matches events from the
            // previous data in RenderingFromData.
            rendering.Data = data;
            if (data == null)
                return;

            data.GeometryAdded += this.Data_GeometryInvalidated;
            data.GeometryChanged += this.Data_GeometryInvalidated;
            data.BatchOperationFinished += this.Data_BatchOperationFinished;

            // Subscriptions are made before the first update, so changes raised from here on are
            // recorded.
            this.UpdateRendering(rendering, null);
        }

        private void DetachData(ModelRendering rendering)
        {
            if (rendering.Data != null)
            {
                rendering.Data.GeometryAdded -= this.Data_GeometryInvalidated;
                rendering.Data.GeometryChanged -= this.Data_GeometryInvalidated;
                rendering.Data.BatchOperationFinished -= this.Data_BatchOperationFinished;
                rendering.Data = null;
            }
            // Pending changes of the old data are dropped so they are not applied to the next
            // data.
            rendering.Invalidated.Clear();
        }

        private ModelRendering RenderingFromData(object data)
        {
            // Data is compared by reference, since the parameter is typed as object; null is
            // returned when no entry holds this data, for example after it was detached.
            return this.renderings.Values.FirstOrDefault(x => x.Data == data);
        }

        /// <summary>
        /// Changes are only recorded here; nothing is redrawn until the same data reports the end
        /// of its batch.
        /// </summary>
        private void Data_GeometryInvalidated(object sender, IEnumerable<BaseGeometry> geometry)
        {
            var rendering = this.RenderingFromData(sender);
            if (rendering != null)
            {
                foreach (var g in geometry)
                    rendering.Invalidated.Add(g);
            }
        }

        private void Data_BatchOperationFinished(object sender, EventArgs e)
        {
            var rendering = this.RenderingFromData(sender);
            if (rendering != null)
            {
                // The set is copied and cleared before the update, so the update works on a fixed
                // snapshot and the set is empty for the next batch.
                var invalidated = rendering.Invalidated.ToList();
                rendering.Invalidated.Clear();
                this.UpdateRendering(rendering, invalidated);
            }
        }

        /// <summary>
        /// Writes the geometry of a model into its rendering models
        /// </summary>
        /// <param name="rendering">The rendering data</param>
        /// <param name="invalidated">The geometry that has changed (faces in it are triangulated again), or null to
        /// triangulate all faces</param>
        private void UpdateRendering(ModelRendering rendering, IEnumerable<BaseGeometry> invalidated)
        {
            var data = rendering.Data;
            if (data == null)
                return;

            // Vertices, edges and proxy geometries are always rewritten in full; only faces use
            // the cache and the invalidated list.
            GeometryToMeshConverter.UpdateModel(rendering.Rendering.PointGeometry, data.Vertices, this.SelectionModel);
            GeometryToMeshConverter.UpdateModel(rendering.Rendering.LineGeometry, data.Edges, this.SelectionModel);
            GeometryToMeshConverter.UpdateModel(rendering.Rendering.MeshGeometry, data.Faces, this.SelectionModel, rendering.FaceCache, invalidated);
            GeometryToMeshConverter.UpdateModel(rendering.Rendering.ProxyGeometry, data.ProxyGeometries, this.SelectionModel);

            // The offset surfaces receive the same invalidated list, so a null list also rebuilds
            // all of their faces.
            this.UpdateOffsetSurfaces(rendering, invalidated);
        }

        private void UpdateOffsetSurfaces(ModelRendering rendering, IEnumerable<BaseGeometry> invalidated)
        {
            // With the setting off, the offset models are taken out of the viewport and dropped
            // instead of being updated.
            if (!UserSettings.Instance.ShowOffsetSurfaces)
            {
                this.RemoveOffsetSurfaces(rendering);
                return;
            }

            // With no offset models present (first display, after hiding or after a replacement)
            // they are built from scratch; otherwise the existing ones are updated.
            if (rendering.OffsetMesh == null)
            {
                rendering.OffsetMesh = OffsetModelToMeshConverter.ModelToMesh(rendering.Data.OffsetModel, rendering.OffsetCache);
                rendering.OffsetLines = OffsetModelToMeshConverter.ModelToLineMesh(rendering.Data.OffsetModel);
                this.ViewportControl.Items.Add(rendering.OffsetMesh);
                this.ViewportControl.Items.Add(rendering.OffsetLines);
            }
            else
            {
                // Only faces are passed on, and null stays null to mean all faces; for example an
                // invalidated list [edge, face A] becomes [face A], and an empty list stays empty.
                OffsetModelToMeshConverter.UpdateGeometry(rendering.Data.OffsetModel, rendering.OffsetMesh, rendering.OffsetCache,
                    invalidated == null ? null : invalidated.OfType<Face>().ToList());
                OffsetModelToMeshConverter.UpdateGeometry(rendering.Data.OffsetModel, rendering.OffsetLines);
            }
        }

        private void RemoveOffsetSurfaces(ModelRendering rendering)
        {
            // Both offset models are checked through OffsetMesh alone because they are always set
            // and cleared together.
            if (rendering.OffsetMesh != null)
            {
                this.ViewportControl.Items.Remove(rendering.OffsetMesh);
                this.ViewportControl.Items.Remove(rendering.OffsetLines);
                rendering.OffsetMesh = null;
                rendering.OffsetLines = null;
            }
        }

        /// <summary>
        /// Every model is updated on each selection change, with an empty list rather than null.
        /// </summary>
        private void SelectionModel_SelectionChanged(object sender, GeometrySelectionModel.SelectionChangedEventArgs e)
        {
            //Colors only, no triangulation
            foreach (var rendering in this.renderings.Values)
                this.UpdateRendering(rendering, new BaseGeometry[0]);
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Toggling the setting either removes the offset models or builds or fully updates
            // them, as null stands for all faces.
            if (e.PropertyName == nameof(UserSettings.ShowOffsetSurfaces))
            {
                foreach (var rendering in this.renderings.Values)
                    this.UpdateOffsetSurfaces(rendering, null);
            }
            else if (e.PropertyName == nameof(UserSettings.PointSize))
            {
                // The point size is set directly on each point model, without a rendering update.
                foreach (var rendering in this.renderings.Values)
                    rendering.Rendering.PointGeometry.Size = UserSettings.Instance.PointSize;
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Zooms onto the selected geometry. Zooms onto all visible geometry when nothing is selected
        /// </summary>
        public void OnZoomSelected()
        {
            // An empty selection falls back to null, which ZoomOnto reads as all visible geometry.
            this.ZoomOnto(this.SelectionModel.SelectedGeometry.Any() ? this.SelectionModel.SelectedGeometry : null);
        }

        /// <summary>
        /// Zooms onto the given geometry, or onto all visible geometry when it is null
        /// </summary>
        private void ZoomOnto(IEnumerable<BaseGeometry> geometry)
        {
            if (geometry == null)
                geometry = this.Models.SelectMany(x => x.Geometry.Geometries).Where(x => x.IsActuallyVisible);

            // Vertices shared by several geometries are counted once by Distinct; with no vertices
            // at all the camera stays where it is.
            var positions = geometry.SelectMany(x => BaseGeometryAlgorithms.GetVertices(x)).Distinct().Select(x => x.Position).ToList();
            if (positions.Count == 0)
                return;

            // Union on an empty Rect3D with the first point gives a box of size zero at that
            // point, and later points grow it; for example (0,0,0) and (2,1,3) give a box at the
            // origin of size 2 by 1 by 3.
            Rect3D bounds = Rect3D.Empty;
            foreach (var p in positions)
                bounds.Union(p);

            this.ViewportControl.ZoomExtents(bounds);
            // The gizmos are updated after the camera has moved, as their screen positions depend
            // on it.
            this.OverlayVM.UpdateGizmos();
        }

        #endregion

        #region Input

        private void ViewportControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var p = e.GetPosition(this.ViewportControl);

            // Mouse moves are not marked handled; each operation after move is called on every
            // move and decides for itself whether it is active.
            if (this.isMoving)
                this.MoveOperation.Transform(p, this.ViewportControl);
            this.RotateOperation.Transform(p, this.ViewportControl);
            this.ScaleOperation.Transform(p, this.ViewportControl);
            this.SplitOperation.Move(p, this.ViewportControl);
            this.UnsplitOperation.Move(p, this.ViewportControl);
        }

        private void ViewportControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this.ViewportControl);
            // Focus is taken on each press so the key handlers of the control receive the
            // following key presses.
            this.ViewportControl.Focus();

            // The first operation that marks the press handled keeps it from the operations after
            // it in this chain.
            this.MoveOperation.MouseDown(e);
            if (!e.Handled)
                this.RotateOperation.MouseDown(e);
            if (!e.Handled)
                this.ScaleOperation.MouseDown(e);
            if (!e.Handled)
                this.SplitOperation.MouseDown(p, this.ViewportControl, e);
            if (!e.Handled)
                this.UnsplitOperation.MouseDown(p, this.ViewportControl, e);
        }

        private void ViewportControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.MoveOperation.MouseUp(e, this.ViewportControl);
            if (!e.Handled)
                this.RotateOperation.MouseUp(e, this.ViewportControl);
            if (!e.Handled)
                this.ScaleOperation.MouseUp(e, this.ViewportControl);
            if (!e.Handled)
                this.SplitOperation.MouseUp(e);
            if (!e.Handled)
                this.UnsplitOperation.MouseUp(e);

            // A left release that no operation handled is a selection click; Ctrl or Shift adds to
            // the current selection instead of replacing it.
            if (!e.Handled && e.ChangedButton == MouseButton.Left)
            {
                bool add = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
                this.SelectOperation.Select(e.GetPosition(this.ViewportControl), this.ViewportControl, add);
                e.Handled = true;
            }
        }

        private void ViewportControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A drawn polyline takes Accept before the move of its next point does
            this.DrawPolylineOperation.KeyDown(e);
            // Each operation sees the key only if no earlier one in this chain handled it.
            if (!e.Handled)
                this.MoveOperation.KeyDown(e);
            if (!e.Handled)
                this.RotateOperation.KeyDown(e);
            if (!e.Handled)
                this.ScaleOperation.KeyDown(e);
            if (!e.Handled)
                this.SplitOperation.KeyDown(e);
            if (!e.Handled)
                this.UnsplitOperation.KeyDown(e);
            if (e.Handled)
                return;

            var vc = this.ViewportControl;
            bool handled = true;
            // The first matching gesture wins, so where two gestures could match the same key
            // press the one earlier in this chain takes it, such as the unfiltered select all
            // before select all and aligned paste before paste.
            if (UserSettings.SelectAllNoFilterGesture.Matches(vc, e))
                this.SelectOperation.SelectAll(false);
            else if (UserSettings.SelectAllGesture.Matches(vc, e))
                this.SelectOperation.SelectAll(true);
            else if (UserSettings.CancelGesture.Matches(vc, e))
                this.SelectionModel.Clear();
            else if (UserSettings.MoveGesture.Matches(vc, e))
                this.MoveOperation.Start(vc);
            else if (UserSettings.RotateGesture.Matches(vc, e))
                this.RotateOperation.Start(vc);
            else if (UserSettings.ScaleGesture.Matches(vc, e))
                this.ScaleOperation.Start(vc);
            else if (UserSettings.ExtrudeGesture.Matches(vc, e))
                this.ExtrudeOperation.Start(vc);
            else if (UserSettings.DeleteGesture.Matches(vc, e))
                this.DeleteOperation.Start();
            else if (UserSettings.PasteAlignedGesture.Matches(vc, e))
                this.CopyPasteOperation.PasteAlignedCommand.Execute(null);
            else if (UserSettings.CopyGesture.Matches(vc, e))
                this.CopyPasteOperation.CopyCommand.Execute(null);
            else if (UserSettings.PasteGesture.Matches(vc, e))
                this.CopyPasteOperation.PasteCommand.Execute(null);
            else if (UserSettings.DrawPolylineGesture.Matches(vc, e))
                this.DrawPolylineOperation.Start();
            else if (UserSettings.SelectVerticesGesture.Matches(vc, e))
                this.SelectOperation.SelectionMode = GeometrySelectionMode.Vertices;
            else if (UserSettings.SelectEdgesGesture.Matches(vc, e))
                this.SelectOperation.SelectionMode = GeometrySelectionMode.Edges;
            else if (UserSettings.SelectFacesGesture.Matches(vc, e))
                this.SelectOperation.SelectionMode = GeometrySelectionMode.Faces;
            else if (UserSettings.SelectVolumesGesture.Matches(vc, e))
                this.SelectOperation.SelectionMode = GeometrySelectionMode.Volumes;
            else
                handled = false;

            // Keys that match no gesture stay unhandled and continue to the control.
            e.Handled = handled;
        }

        private void ViewportControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key releases go only to move, rotate and scale, in the same order as the key
            // presses.
            this.MoveOperation.KeyUp(e);
            if (!e.Handled)
                this.RotateOperation.KeyUp(e);
            if (!e.Handled)
                this.ScaleOperation.KeyUp(e);
        }

        #endregion

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                this.Models.CollectionChanged -= this.Models_CollectionChanged;
                this.SelectionModel.SelectionChanged -= this.SelectionModel_SelectionChanged;
                UserSettings.Instance.PropertyChanged -= this.UserSettings_PropertyChanged;
                // Removing each model detaches its data and takes its rendering and offset models
                // out of the viewport; the keys are copied because the dictionary shrinks during
                // the loop.
                foreach (var model in this.renderings.Keys.ToList())
                    this.RemoveModel(model);
            }

            base.Dispose(disposing);
        }
    }
}
