using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms that work on any kind of geometry
    /// </summary>
    public static class BaseGeometryAlgorithms
    {
        /// <summary>
        /// All vertices a geometry is made of, each once (for a proxy geometry its vertex)
        /// </summary>
        public static List<Vertex> GetVertices(BaseGeometry geometry)
        {
            switch (geometry)
            {
                case Vertex v:
                    return new List<Vertex> { v };
                case Edge e:
                    return e.Vertices.Distinct().ToList();
                case BaseEdgeContainer c:
                    return EdgeLoopAlgorithms.GetVertices(c).Distinct().ToList();
                case Face f:
                    return EdgeLoopAlgorithms.GetVertices(f.Boundary).Concat(f.Holes.SelectMany(h => EdgeLoopAlgorithms.GetVertices(h)))
                        .Distinct().ToList();
                case Volume vol:
                    return vol.Faces.SelectMany(pf => GetVertices(pf.Face)).Distinct().ToList();
                case ProxyGeometry p:
                    return new List<Vertex> { p.Vertex };
                default:
                    return new List<Vertex>();
            }
        }
    }
}
