using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for edge loops and other edge chains
    /// </summary>
    public static class EdgeLoopAlgorithms
    {
        /// <summary>
        /// The vertices of an edge chain in chain order. For a closed loop every vertex appears once, for an open chain the end
        /// vertex of the last edge is included.
        /// </summary>
        /// <param name="container">The edge loop or polyline</param>
        public static List<Vertex> GetVertices(BaseEdgeContainer container)
        {
            var result = container.Edges.Select(x => x.StartVertex).ToList();
            if (container is Polyline && container.Edges.Count > 0)
                result.Add(container.Edges[container.Edges.Count - 1].EndVertex);
            return result;
        }

        /// <summary>
        /// The unit normal of a polygon whose points run counter-clockwise around it (Newell's method, works for non-convex
        /// polygons). Returns the zero vector for degenerate polygons.
        /// </summary>
        /// <param name="polygon">The points in order</param>
        public static Vector3D NormalCCW(IList<Point3D> polygon)
        {
            var n = NewellVector(polygon);
            if (n.LengthSquared > 0)
                n.Normalize();
            return n;
        }

        /// <summary>
        /// The area of a planar polygon (the absolute value, independent of the point order)
        /// </summary>
        /// <param name="polygon">The points in order</param>
        public static double Area(IList<Point3D> polygon)
        {
            return NewellVector(polygon).Length / 2.0;
        }

        /// <summary>
        /// Newell's vector: twice the area times the unit normal of the polygon
        /// </summary>
        internal static Vector3D NewellVector(IList<Point3D> polygon)
        {
            double x = 0, y = 0, z = 0;
            int count = polygon.Count;
            for (int i = 0; i < count; i++)
            {
                var c = polygon[i];
                var n = polygon[(i + 1) % count];
                x += (c.Y - n.Y) * (c.Z + n.Z);
                y += (c.Z - n.Z) * (c.X + n.X);
                z += (c.X - n.X) * (c.Y + n.Y);
            }
            return new Vector3D(x, y, z);
        }
    }
}
