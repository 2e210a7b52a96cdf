using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A triangle mesh (e.g. an imported object) placed at a vertex. The mesh is scaled by <see cref="Size"/>, rotated by
    /// <see cref="Rotation"/> and moved to the position of <see cref="Vertex"/>.
    /// </summary>
    public class ProxyGeometry : BaseGeometry
    {
        private Vertex vertex;
        private Vector3D size = new Vector3D(1, 1, 1);
        private Quaternion rotation = Quaternion.Identity;
        private List<Point3D> positions;
        private List<Vector3D> normals;
        private List<int> indices;

        /// <summary>
        /// The vertex the proxy is attached to
        /// </summary>
        public Vertex Vertex
        {
            get { return vertex; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (vertex != value)
                {
                    if (IsInModel)
                        vertex.ProxyGeometries.Remove(this);
                    vertex = value;
                    if (IsInModel && !vertex.ProxyGeometries.Contains(this))
                        vertex.ProxyGeometries.Add(this);
                    NotifyPropertyChanged(nameof(Vertex));
                    NotifyPropertyChanged(nameof(Transformation));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// The mesh positions in the proxy's own coordinate system
        /// </summary>
        public List<Point3D> Positions
        {
            get { return positions; }
            set { positions = value ?? new List<Point3D>(); NotifyPropertyChanged(nameof(Positions)); NotifyGeometryChanged(); }
        }

        /// <summary>
        /// One normal per position
        /// </summary>
        public List<Vector3D> Normals
        {
            get { return normals; }
            set { normals = value ?? new List<Vector3D>(); NotifyPropertyChanged(nameof(Normals)); NotifyGeometryChanged(); }
        }

        /// <summary>
        /// Three indices into <see cref="Positions"/> per triangle
        /// </summary>
        public List<int> Indices
        {
            get { return indices; }
            set { indices = value ?? new List<int>(); NotifyPropertyChanged(nameof(Indices)); NotifyGeometryChanged(); }
        }

        /// <summary>
        /// Scaling along the proxy's own axes
        /// </summary>
        public Vector3D Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    size = value;
                    NotifyPropertyChanged(nameof(Size));
                    NotifyPropertyChanged(nameof(Transformation));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// Rotation of the proxy
        /// </summary>
        public Quaternion Rotation
        {
            get { return rotation; }
            set
            {
                if (rotation != value)
                {
                    rotation = value;
                    NotifyPropertyChanged(nameof(Rotation));
                    NotifyPropertyChanged(nameof(Transformation));
                    NotifyGeometryChanged();
                }
            }
        }

        /// <summary>
        /// The transformation from the proxy's coordinate system to model coordinates: scale, then rotate, then move to the vertex
        /// </summary>
        public Matrix3D Transformation
        {
            get
            {
                var m = Matrix3D.Identity;
                m.Scale(size);
                m.Rotate(rotation);
                m.Translate((Vector3D)vertex.Position);
                return m;
            }
        }

        /// <summary>
        /// Creates a new proxy geometry with the given id and adds it to the model
        /// </summary>
        public ProxyGeometry(ulong id, Layer layer, string name, Vertex vertex, List<Point3D> positions, List<Vector3D> normals,
            List<int> indices)
            : base(id, layer, name)
        {
            if (vertex == null)
                throw new ArgumentNullException(nameof(vertex));
            this.vertex = vertex;
            this.positions = positions ?? new List<Point3D>();
            this.normals = normals ?? new List<Vector3D>();
            this.indices = indices ?? new List<int>();
            AddToModel();
        }

        /// <inheritdoc />
        protected override void RegisterReferences()
        {
            if (!vertex.ProxyGeometries.Contains(this))
                vertex.ProxyGeometries.Add(this);
        }

        /// <inheritdoc />
        protected override void UnregisterReferences()
        {
            vertex.ProxyGeometries.Remove(this);
        }
    }
}
