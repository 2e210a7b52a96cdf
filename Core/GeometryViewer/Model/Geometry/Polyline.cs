using System.Collections.Generic;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// An open chain of edges
    /// </summary>
    public class Polyline : BaseEdgeContainer
    {
        /// <summary>
        /// Creates a new polyline with the given id and adds it to the model
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="edges">The edges in chain order</param>
        public Polyline(ulong id, Layer layer, string name, IEnumerable<Edge> edges) : base(id, layer, name, edges)
        {
            UpdateOrientations();
            AddToModel();
        }
    }
}
