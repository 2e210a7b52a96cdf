using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A straight line between two vertices
    /// </summary>
    public class Edge : BaseGeometry
    {
        /// <summary>
        /// The two vertices of the edge. Replacing a vertex updates the edge lists of the vertices.
        /// </summary>
        public ObservableCollection<Vertex> Vertices { get; }

        /// <summary>
        /// The uses of this edge in edge loops and polylines
        /// </summary>
        public List<PEdge> PEdges { get; } = new List<PEdge>();

        /// <summary>
        /// Creates a new edge with a new id and adds it to the model
        /// </summary>
        /// <param name="vertices">The two vertices</param>
        public Edge(Layer layer, IEnumerable<Vertex> vertices) : this(layer.Model.GetFreeId(), layer, null, vertices) { }

        /// <summary>
        /// Creates a new edge with the given id and adds it to the model
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="vertices">The two vertices</param>
        public Edge(ulong id, Layer layer, string name, IEnumerable<Vertex> vertices) : base(id, layer, name)
        {
            if (vertices == null)
                throw new ArgumentNullException(nameof(vertices));
            var list = vertices.ToList();
            if (list.Count != 2)
                throw new ArgumentException("An edge needs exactly two vertices");
            if (list.Any(x => x == null))
                throw new ArgumentNullException(nameof(vertices));

            this.Vertices = new ObservableCollection<Vertex>(list);
            this.Vertices.CollectionChanged += Vertices_CollectionChanged;
            AddToModel();
        }

        private void Vertices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsInModel)
            {
                if (e.OldItems != null)
                    foreach (Vertex v in e.OldItems)
                        if (!Vertices.Contains(v))
                            v.Edges.Remove(this);
                RegisterReferences();
            }

            // The direction of the edge may have changed, so loops and polylines recompute how they use it
            foreach (var pe in PEdges.ToList())
                pe.Parent.UpdateOrientations();

            NotifyPropertyChanged(nameof(Vertices));
            NotifyShapeChanged();
        }

        /// <inheritdoc />
        protected override void RegisterReferences()
        {
            foreach (var v in Vertices.Distinct())
                if (!v.Edges.Contains(this))
                    v.Edges.Add(this);
        }

        /// <inheritdoc />
        protected override void UnregisterReferences()
        {
            foreach (var v in Vertices.Distinct())
                v.Edges.Remove(this);
        }
    }
}
