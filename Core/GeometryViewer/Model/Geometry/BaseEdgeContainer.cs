using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// Base class of geometry that consists of a chain of edges (<see cref="EdgeLoop"/>, <see cref="Polyline"/>)
    /// </summary>
    public abstract class BaseEdgeContainer : BaseGeometry
    {
        /// <summary>
        /// The edges in chain order. Changing the collection updates the back references of the edges and the orientations.
        /// </summary>
        public ObservableCollection<PEdge> Edges { get; }

        /// <summary>
        /// Initializes the edge chain
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="edges">The edges in chain order</param>
        protected BaseEdgeContainer(ulong id, Layer layer, string name, IEnumerable<Edge> edges) : base(id, layer, name)
        {
            if (edges == null)
                throw new ArgumentNullException(nameof(edges));

            this.Edges = new ObservableCollection<PEdge>(edges.Select(x => new PEdge(x, GeometricOrientation.Forward, this)));
            if (this.Edges.Count == 0)
                throw new ArgumentException("At least one edge is needed");
            this.Edges.CollectionChanged += Edges_CollectionChanged;
        }

        private void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsInModel)
            {
                if (e.OldItems != null)
                    foreach (PEdge pe in e.OldItems)
                        pe.Edge.PEdges.Remove(pe);
                if (e.NewItems != null)
                    foreach (PEdge pe in e.NewItems)
                        if (!pe.Edge.PEdges.Contains(pe))
                            pe.Edge.PEdges.Add(pe);
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    RegisterReferences();
            }

            UpdateOrientations();
            NotifyPropertyChanged(nameof(Edges));
            NotifyShapeChanged();
        }

        /// <summary>
        /// Sets the orientation of each PEdge by walking along the chain: the first edge is entered through the vertex it does
        /// not share with the second edge, every further edge through the vertex where the previous one was left.
        /// </summary>
        internal void UpdateOrientations()
        {
            int count = Edges.Count;
            if (count == 0)
                return;

            var first = Edges[0].Edge;
            Vertex current;
            if (count > 1)
            {
                var second = Edges[1].Edge;
                bool v0Shared = second.Vertices.Contains(first.Vertices[0]);
                bool v1Shared = second.Vertices.Contains(first.Vertices[1]);
                // Enter the first edge through the vertex that is not shared with the second edge
                Edges[0].Orientation = (v0Shared && !v1Shared) ? GeometricOrientation.Backward : GeometricOrientation.Forward;
            }
            else
                Edges[0].Orientation = GeometricOrientation.Forward;
            current = Edges[0].EndVertex;

            for (int i = 1; i < count; i++)
            {
                var edge = Edges[i].Edge;
                if (edge.Vertices[0] == current)
                    Edges[i].Orientation = GeometricOrientation.Forward;
                else if (edge.Vertices[1] == current)
                    Edges[i].Orientation = GeometricOrientation.Backward;
                else
                    Edges[i].Orientation = GeometricOrientation.Forward; // chain is broken here, continue from this edge
                current = Edges[i].EndVertex;
            }
        }

        /// <inheritdoc />
        protected override void RegisterReferences()
        {
            foreach (var pe in Edges)
                if (!pe.Edge.PEdges.Contains(pe))
                    pe.Edge.PEdges.Add(pe);
        }

        /// <inheritdoc />
        protected override void UnregisterReferences()
        {
            foreach (var pe in Edges)
                pe.Edge.PEdges.Remove(pe);
        }
    }
}
