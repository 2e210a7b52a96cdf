using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.OffsetSurface;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// Handler for events that report a set of geometries
    /// </summary>
    /// <param name="sender">The <see cref="GeometryModelData"/> raising the event</param>
    /// <param name="geometry">The geometries concerned</param>
    public delegate void GeometryChangedEventHandler(object sender, IEnumerable<BaseGeometry> geometry);

    /// <summary>
    /// The geometry of a <see cref="GeometryModel"/>: layers, all geometry elements and geo references.
    /// Changes are reported through <see cref="GeometryAdded"/>, <see cref="GeometryRemoved"/> and <see cref="GeometryChanged"/>.
    /// Between <see cref="StartBatchOperation"/> and <see cref="EndBatchOperation"/> the events are collected and raised once
    /// when the outermost batch ends.
    /// </summary>
    public class GeometryModelData : PropertyChangedBase
    {
        private ulong nextId = 1;
        private bool isVisible = true;
        private int batchCounter = 0;

        private readonly Dictionary<ulong, BaseGeometry> geometryLookup = new Dictionary<ulong, BaseGeometry>();

        private readonly List<BaseGeometry> batchAdded = new List<BaseGeometry>();
        private readonly List<BaseGeometry> batchRemoved = new List<BaseGeometry>();
        private readonly List<BaseGeometry> batchChanged = new List<BaseGeometry>();
        private readonly HashSet<BaseGeometry> batchAddedLookup = new HashSet<BaseGeometry>();
        private readonly HashSet<BaseGeometry> batchRemovedLookup = new HashSet<BaseGeometry>();
        private readonly HashSet<BaseGeometry> batchChangedLookup = new HashSet<BaseGeometry>();

        #region Events

        /// <summary>
        /// Raised when geometry has been added to the model
        /// </summary>
        public event GeometryChangedEventHandler GeometryAdded;
        /// <summary>
        /// Raised when geometry has been removed from the model
        /// </summary>
        public event GeometryChangedEventHandler GeometryRemoved;
        /// <summary>
        /// Raised when geometry in the model has changed (position, topology, visibility, color)
        /// </summary>
        public event GeometryChangedEventHandler GeometryChanged;
        /// <summary>
        /// Raised by <see cref="OnOperationFinished(IEnumerable{BaseGeometry})"/> when a user operation has been completed
        /// </summary>
        public event GeometryChangedEventHandler OperationFinished;
        /// <summary>
        /// Raised when the outermost batch operation has ended (after the geometry events)
        /// </summary>
        public event EventHandler BatchOperationFinished;

        #endregion

        #region Properties

        /// <summary>
        /// The model this geometry belongs to (null while it belongs to none)
        /// </summary>
        public GeometryModel Model { get; internal set; }

        /// <summary>
        /// Source of the offset distances of faces (may be null, then all offsets are zero)
        /// </summary>
        public IOffsetQueryable OffsetQuery { get; }

        /// <summary>
        /// The offset surfaces of the faces of this model
        /// </summary>
        public OffsetModel OffsetModel { get; }

        /// <summary>
        /// The top-level layers
        /// </summary>
        public ObservableCollection<Layer> Layers { get; }

        /// <summary>
        /// All vertices
        /// </summary>
        public ObservableCollection<Vertex> Vertices { get; }
        /// <summary>
        /// All edges
        /// </summary>
        public ObservableCollection<Edge> Edges { get; }
        /// <summary>
        /// All edge loops
        /// </summary>
        public ObservableCollection<EdgeLoop> EdgeLoops { get; }
        /// <summary>
        /// All polylines
        /// </summary>
        public ObservableCollection<Polyline> Polylines { get; }
        /// <summary>
        /// All faces
        /// </summary>
        public ObservableCollection<Face> Faces { get; }
        /// <summary>
        /// All volumes
        /// </summary>
        public ObservableCollection<Volume> Volumes { get; }
        /// <summary>
        /// All proxy geometries
        /// </summary>
        public ObservableCollection<ProxyGeometry> ProxyGeometries { get; }
        /// <summary>
        /// All geo references (vertices with a position on the earth)
        /// </summary>
        public ObservableCollection<GeoReference> GeoReferences { get; }

        /// <summary>
        /// All geometry of the model
        /// </summary>
        public IEnumerable<BaseGeometry> Geometries
        {
            get
            {
                return Vertices.Cast<BaseGeometry>().Concat(Edges).Concat(EdgeLoops).Concat(Polylines)
                    .Concat(Faces).Concat(Volumes).Concat(ProxyGeometries);
            }
        }

        /// <summary>
        /// Visibility of the whole model
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (SetProperty(ref isVisible, value))
                    NotifyGeometryChanged(Geometries.ToList());
            }
        }

        #endregion

        /// <summary>
        /// Creates an empty model
        /// </summary>
        /// <param name="offsetQuery">Source of the offset distances of faces (may be null)</param>
        public GeometryModelData(IOffsetQueryable offsetQuery)
        {
            this.OffsetQuery = offsetQuery;

            this.Layers = new ObservableCollection<Layer>();
            this.Layers.CollectionChanged += Layers_CollectionChanged;

            this.Vertices = new ObservableCollection<Vertex>();
            this.Edges = new ObservableCollection<Edge>();
            this.EdgeLoops = new ObservableCollection<EdgeLoop>();
            this.Polylines = new ObservableCollection<Polyline>();
            this.Faces = new ObservableCollection<Face>();
            this.Volumes = new ObservableCollection<Volume>();
            this.ProxyGeometries = new ObservableCollection<ProxyGeometry>();
            this.GeoReferences = new ObservableCollection<GeoReference>();

            this.OffsetModel = new OffsetModel(this);
        }

        #region Ids

        /// <summary>
        /// Returns an id that no layer or geometry of this model uses yet
        /// </summary>
        public ulong GetFreeId()
        {
            return nextId++;
        }

        /// <summary>
        /// Makes sure that <see cref="GetFreeId"/> never returns <paramref name="id"/> (used for elements with a given id)
        /// </summary>
        internal void ReserveId(ulong id)
        {
            if (id >= nextId)
                nextId = id + 1;
        }

        /// <summary>
        /// Returns the geometry with the given id, or null when the model contains no such geometry
        /// </summary>
        public BaseGeometry GeometryFromId(ulong id)
        {
            if (geometryLookup.TryGetValue(id, out var geometry))
                return geometry;
            return null;
        }

        /// <summary>
        /// Returns the layer with the given id (searching all layer levels), or null
        /// </summary>
        public Layer LayerFromId(ulong id)
        {
            return AllLayers().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// All layers of all levels, parents before their children
        /// </summary>
        public IEnumerable<Layer> AllLayers()
        {
            var stack = new Stack<Layer>(this.Layers.Reverse());
            while (stack.Count > 0)
            {
                var l = stack.Pop();
                yield return l;
                foreach (var sub in l.Layers.Reverse())
                    stack.Push(sub);
            }
        }

        #endregion

        #region Batch operations

        /// <summary>
        /// Starts a batch operation. Batches may be nested; events are raised when the outermost batch ends.
        /// </summary>
        public void StartBatchOperation()
        {
            batchCounter++;
        }

        /// <summary>
        /// Ends a batch operation. When the outermost batch ends, the collected changes are reported.
        /// </summary>
        public void EndBatchOperation()
        {
            if (batchCounter == 0)
                throw new InvalidOperationException("EndBatchOperation called without a matching StartBatchOperation");

            batchCounter--;
            if (batchCounter == 0)
            {
                var removed = batchRemoved.ToList();
                var added = batchAdded.ToList();
                var changed = batchChanged.Where(x => x.IsInModel).ToList();

                batchAdded.Clear(); batchAddedLookup.Clear();
                batchRemoved.Clear(); batchRemovedLookup.Clear();
                batchChanged.Clear(); batchChangedLookup.Clear();

                // The offset surfaces are brought up to date first, so that handlers of the events below find them
                OffsetModel.Generator.Update(added, removed, changed);

                if (removed.Count > 0)
                    GeometryRemoved?.Invoke(this, removed);
                if (added.Count > 0)
                    GeometryAdded?.Invoke(this, added);
                if (changed.Count > 0)
                    GeometryChanged?.Invoke(this, changed);

                BatchOperationFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tells listeners that an operation of the user on the given geometry has been completed
        /// </summary>
        /// <param name="affectedGeometry">The geometry concerned</param>
        public void OnOperationFinished(IEnumerable<BaseGeometry> affectedGeometry)
        {
            OperationFinished?.Invoke(this, affectedGeometry.ToList());
        }

        #endregion

        #region Geometry bookkeeping (called by BaseGeometry)

        internal void AddGeometry(BaseGeometry geometry)
        {
            if (geometryLookup.TryGetValue(geometry.Id, out var existing) && existing != geometry)
                throw new ArgumentException(string.Format("The model already contains a geometry with id {0}", geometry.Id));

            ReserveId(geometry.Id);
            geometryLookup[geometry.Id] = geometry;

            switch (geometry)
            {
                case Vertex v: Vertices.Add(v); break;
                case Edge e: Edges.Add(e); break;
                case EdgeLoop l: EdgeLoops.Add(l); break;
                case Polyline p: Polylines.Add(p); break;
                case Face f: Faces.Add(f); break;
                case Volume vol: Volumes.Add(vol); break;
                case ProxyGeometry pr: ProxyGeometries.Add(pr); break;
                default: throw new NotSupportedException("Unknown geometry type " + geometry.GetType().Name);
            }

            if (batchRemovedLookup.Remove(geometry))
            {
                batchRemoved.Remove(geometry);
                MarkChanged(geometry);
            }
            else if (batchAddedLookup.Add(geometry))
                batchAdded.Add(geometry);

            if (batchCounter == 0)
                FlushSingle();
        }

        internal void RemoveGeometry(BaseGeometry geometry)
        {
            if (geometryLookup.TryGetValue(geometry.Id, out var existing) && existing == geometry)
                geometryLookup.Remove(geometry.Id);

            switch (geometry)
            {
                case Vertex v: Vertices.Remove(v); break;
                case Edge e: Edges.Remove(e); break;
                case EdgeLoop l: EdgeLoops.Remove(l); break;
                case Polyline p: Polylines.Remove(p); break;
                case Face f: Faces.Remove(f); break;
                case Volume vol: Volumes.Remove(vol); break;
                case ProxyGeometry pr: ProxyGeometries.Remove(pr); break;
            }

            if (batchAddedLookup.Remove(geometry))
                batchAdded.Remove(geometry);
            else if (batchRemovedLookup.Add(geometry))
                batchRemoved.Add(geometry);

            if (batchChangedLookup.Remove(geometry))
                batchChanged.Remove(geometry);

            if (batchCounter == 0)
                FlushSingle();
        }

        /// <summary>
        /// Reports that the given geometries have changed
        /// </summary>
        /// <param name="geometries">The changed geometries</param>
        public void NotifyGeometryChanged(IEnumerable<BaseGeometry> geometries)
        {
            bool any = false;
            foreach (var g in geometries)
            {
                if (g.IsInModel && g.ModelGeometry == this)
                {
                    MarkChanged(g);
                    any = true;
                }
            }

            if (any && batchCounter == 0)
                FlushSingle();
        }

        private void MarkChanged(BaseGeometry geometry)
        {
            if (!batchAddedLookup.Contains(geometry) && batchChangedLookup.Add(geometry))
                batchChanged.Add(geometry);
        }

        private void FlushSingle()
        {
            // Outside of a batch every change is its own batch
            batchCounter++;
            EndBatchOperation();
        }

        #endregion

        #region Layers

        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Layer l in e.NewItems)
                    l.Parent = null;
            }

            // Geometry in added layers (e.g. moved here from another parent layer) may change its visibility
            var touched = new List<BaseGeometry>();
            if (e.NewItems != null)
                foreach (Layer l in e.NewItems)
                    touched.AddRange(l.AllElements());
            if (touched.Count > 0)
                NotifyGeometryChanged(touched);
        }

        #endregion

        /// <summary>
        /// Creates a copy of this model with the same ids. The copy belongs to no <see cref="GeometryModel"/>.
        /// </summary>
        public GeometryModelData Clone()
        {
            var clone = new GeometryModelData(this.OffsetQuery);
            clone.isVisible = this.isVisible;
            GeometryModelAlgorithms.CopyContent(this, clone, null);
            return clone;
        }
    }
}
