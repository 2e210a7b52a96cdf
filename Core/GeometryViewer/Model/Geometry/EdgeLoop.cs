using System.Collections.Generic;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// A closed chain of edges, the boundary or a hole of faces
    /// </summary>
    public class EdgeLoop : BaseEdgeContainer
    {
        /// <summary>
        /// The faces that use this loop as boundary or as hole
        /// </summary>
        public List<Face> Faces { get; } = new List<Face>();

        /// <summary>
        /// Creates a new edge loop with a new id and adds it to the model
        /// </summary>
        /// <param name="edges">The edges in loop order</param>
        public EdgeLoop(Layer layer, IEnumerable<Edge> edges) : this(layer.Model.GetFreeId(), layer, null, edges) { }

        /// <summary>
        /// Creates a new edge loop with the given id and adds it to the model
        /// </summary>
        /// <param name="name">The name (null for a default name)</param>
        /// <param name="edges">The edges in loop order</param>
        public EdgeLoop(ulong id, Layer layer, string name, IEnumerable<Edge> edges) : base(id, layer, name, edges)
        {
            UpdateOrientations();
            AddToModel();
        }
    }
}
