using GeometryViewer.Algorithms.Geometric;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A planar surface bounded by an edge loop, possibly with holes
    /// </summary>
    public class Face : BaseGeometry
    {
        private EdgeLoop boundary;
        private GeometricOrientation orientation;

        /// <summary>
        /// The outer boundary
        /// </summary>
        public EdgeLoop Boundary
        {
            get { return boundary; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (boundary != value)
                {
                    if (IsInModel)
                        boundary.Faces.Remove(this);
                    boundary = value;
                    if (IsInModel && !boundary.Faces.Contains(this))
                        boundary.Faces.Add(this);
                    NotifyPropertyChanged(nameof(Boundary));
                    NotifyShapeChanged();
                }
            }
        }

        /// <summary>
        /// The holes (openings) of the face
        /// </summary>
        public ObservableCollection<EdgeLoop> Holes { get; }

        /// <summary>
        /// Forward when the normal follows the boundary counter-clockwise (right-hand rule), Backward when it is flipped
        /// </summary>
        public GeometricOrientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    NotifyPropertyChanged(nameof(Orientation));
                    NotifyShapeChanged();
                }
            }
        }

        /// <summary>
        /// The unit normal of the face (from the boundary in loop order, flipped for <see cref="GeometricOrientation.Backward"/>)
        /// </summary>
        public Vector3D Normal
        {
            get
            {
                var n = EdgeLoopAlgorithms.NormalCCW(EdgeLoopAlgorithms.GetVertices(boundary).Select(x => x.Position).ToList());
                return orientation == GeometricOrientation.Backward ? -n : n;
            }
        }

        /// <summary>
        /// The uses of this face in volumes
        /// </summary>
        public List<PFace> PFaces { get; } = new List<PFace>();

        /// <summary>
        /// Creates a new face with a new id and adds it to the model
        /// </summary>
        /// <param name="boundary">The outer boundary</param>
        /// <param name="orientation">The orientation of the normal relative to the boundary</param>
        /// <param name="holes">The holes (may be null)</param>
        public Face(Layer layer, EdgeLoop boundary, GeometricOrientation orientation = GeometricOrientation.Forward, IEnumerable<EdgeLoop> holes = null)
            : this(layer.Model.GetFreeId(), layer, null, boundary, orientation, holes) { }

        /// <summary>
        /// Creates a new face with the given id and adds it to the model
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="boundary">The outer boundary</param>
        /// <param name="orientation">The orientation of the normal relative to the boundary</param>
        /// <param name="holes">The holes (may be null)</param>
        public Face(ulong id, Layer layer, string name, EdgeLoop boundary, GeometricOrientation orientation, IEnumerable<EdgeLoop> holes)
            : base(id, layer, name)
        {
            if (boundary == null)
                throw new ArgumentNullException(nameof(boundary));

            this.boundary = boundary;
            this.orientation = orientation == GeometricOrientation.Undefined ? GeometricOrientation.Forward : orientation;
            this.Holes = new ObservableCollection<EdgeLoop>(holes ?? Enumerable.Empty<EdgeLoop>());
            this.Holes.CollectionChanged += Holes_CollectionChanged;
            AddToModel();
        }

        private void Holes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsInModel)
            {
                // A loop that has left the model keeps its list of faces (as every removed element keeps the lists of its users),
                // so that a delete can walk that list while it takes the loop out of its faces
                if (e.OldItems != null)
                    foreach (EdgeLoop l in e.OldItems)
                        if (l.IsInModel && !Holes.Contains(l) && l != boundary)
                            l.Faces.Remove(this);
                RegisterReferences();
            }
            NotifyPropertyChanged(nameof(Holes));
            NotifyShapeChanged();
        }

        /// <inheritdoc />
        protected override void RegisterReferences()
        {
            if (!boundary.Faces.Contains(this))
                boundary.Faces.Add(this);
            foreach (var h in Holes)
                if (!h.Faces.Contains(this))
                    h.Faces.Add(this);
        }

        /// <inheritdoc />
        protected override void UnregisterReferences()
        {
            boundary.Faces.Remove(this);
            foreach (var h in Holes)
                h.Faces.Remove(this);
        }
    }
}
