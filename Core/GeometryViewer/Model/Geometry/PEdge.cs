using System;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// The use of an <see cref="Edge"/> in an edge loop or a polyline, with the direction in which it is passed
    /// </summary>
    public class PEdge
    {
        public Edge Edge { get; }

        /// <summary>
        /// Forward when the container passes the edge from its first to its second vertex, Backward otherwise
        /// </summary>
        public GeometricOrientation Orientation { get; internal set; }

        /// <summary>
        /// The edge loop or polyline that uses the edge
        /// </summary>
        public BaseEdgeContainer Parent { get; }

        /// <summary>
        /// The vertex at which the container enters the edge
        /// </summary>
        public Vertex StartVertex => Orientation == GeometricOrientation.Backward ? Edge.Vertices[1] : Edge.Vertices[0];

        /// <summary>
        /// The vertex at which the container leaves the edge
        /// </summary>
        public Vertex EndVertex => Orientation == GeometricOrientation.Backward ? Edge.Vertices[0] : Edge.Vertices[1];

        /// <summary>
        /// Creates a new instance. The orientation is recomputed when the PEdge is put into its container.
        /// </summary>
        /// <param name="orientation">The direction</param>
        /// <param name="parent">The edge loop or polyline</param>
        public PEdge(Edge edge, GeometricOrientation orientation, BaseEdgeContainer parent)
        {
            if (edge == null)
                throw new ArgumentNullException(nameof(edge));
            this.Edge = edge;
            this.Orientation = orientation;
            this.Parent = parent;
        }
    }
}
