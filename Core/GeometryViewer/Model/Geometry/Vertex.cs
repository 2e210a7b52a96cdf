using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A point in space
    /// </summary>
    public class Vertex : BaseGeometry
    {
        private Point3D position;

        /// <summary>
        /// The position of the vertex. Changing it changes all geometry built on the vertex.
        /// </summary>
        public Point3D Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    position = value;
                    NotifyPropertyChanged(nameof(Position));
                    NotifyShapeChanged();
                }
            }
        }

        /// <summary>
        /// The edges that use this vertex
        /// </summary>
        public List<Edge> Edges { get; } = new List<Edge>();

        /// <summary>
        /// The proxy geometries attached to this vertex
        /// </summary>
        public List<ProxyGeometry> ProxyGeometries { get; } = new List<ProxyGeometry>();

        /// <summary>
        /// Creates a new vertex with a new id and adds it to the model
        /// </summary>
        public Vertex(Layer layer, Point3D position) : this(layer.Model.GetFreeId(), layer, null, position) { }

        /// <summary>
        /// Creates a new vertex with the given id and adds it to the model
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        public Vertex(ulong id, Layer layer, string name, Point3D position) : base(id, layer, name)
        {
            this.position = position;
            AddToModel();
        }

        /// <summary>
        /// Creates a copy of this vertex (new id, same layer, position, name, visibility and color) in the model
        /// </summary>
        public Vertex Clone()
        {
            return Clone(this.Layer);
        }

        /// <summary>
        /// Creates a copy of this vertex (new id, same position, name, visibility and color) on another layer of the model
        /// </summary>
        /// <param name="layer">The layer of the copy</param>
        public Vertex Clone(Layer layer)
        {
            var clone = new Vertex(layer, this.position)
            {
                Name = this.Name,
                IsVisible = this.IsVisible,
            };
            if (this.Color.Parent == this.Layer)
                clone.Color = new DerivedColor(this.Color.LocalColor, layer, nameof(Layer.Color)) { IsFromParent = this.Color.IsFromParent };
            else
                clone.Color = new DerivedColor(this.Color);
            return clone;
        }

        /// <inheritdoc />
        protected override void RegisterReferences() { }

        /// <inheritdoc />
        protected override void UnregisterReferences() { }
    }
}
