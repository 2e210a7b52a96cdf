using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms that find structures in geometry: planes through points, faces formed by edges
    /// </summary>
    public static class DetectionAlgorithms
    {
        /// <summary>
        /// The plane that fits the points best in the least squares sense
        /// </summary>
        /// <returns>The centroid of the points (a point on the plane) and the unit normal of the plane</returns>
        public static (Point3D, Vector3D) BestFittingPlane(IEnumerable<Point3D> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return (new Point3D(0, 0, 0), new Vector3D(0, 0, 1));

            var c = new Vector3D(0, 0, 0);
            foreach (var p in list)
                c += (Vector3D)p;
            c /= list.Count;

            // Covariance matrix
            var m = new double[3, 3];
            foreach (var p in list)
            {
                var d = new[] { p.X - c.X, p.Y - c.Y, p.Z - c.Z };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] += d[i] * d[j];
            }

            var (values, vectors) = SymmetricEigen3(m);
            int smallest = 0;
            for (int i = 1; i < 3; i++)
                if (values[i] < values[smallest])
                    smallest = i;

            var normal = new Vector3D(vectors[0, smallest], vectors[1, smallest], vectors[2, smallest]);
            if (normal.LengthSquared < 1e-20)
                normal = new Vector3D(0, 0, 1);
            normal.Normalize();
            return ((Point3D)c, normal);
        }

        /// <summary>
        /// Eigenvalues and eigenvectors (columns) of a symmetric 3x3 matrix by Jacobi rotations
        /// </summary>
        private static (double[] values, double[,] vectors) SymmetricEigen3(double[,] input)
        {
            var a = (double[,])input.Clone();
            var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-15)
                    break;

                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-300)
                            continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0) t = 1;
                        double cos = 1 / Math.Sqrt(t * t + 1);
                        double sin = t * cos;

                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cos * akp - sin * akq;
                            a[k, q] = sin * akp + cos * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cos * apk - sin * aqk;
                            a[q, k] = sin * apk + cos * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cos * vkp - sin * vkq;
                            v[k, q] = sin * vkp + cos * vkq;
                        }
                    }
                }
            }

            return (new[] { a[0, 0], a[1, 1], a[2, 2] }, v);
        }

        /// <summary>
        /// Finds closed, planar rings formed by the given edges (every vertex of the ring joins exactly two of the edges) and
        /// creates an edge loop and a face for each ring that is not yet the boundary of a loop. The new geometry is added to the
        /// model on the layer of the ring's first edge.
        /// </summary>
        /// <param name="edges">The edges to search</param>
        /// <param name="model">The model the edges belong to</param>
        /// <returns>The created edge loops and faces</returns>
        public static List<BaseGeometry> DetectFacesFromEdges(List<Edge> edges, GeometryModelData model)
        {
            var result = new List<BaseGeometry>();
            var edgeSet = edges.Where(e => e.IsInModel && e.ModelGeometry == model && e.Vertices[0] != e.Vertices[1]).Distinct().ToList();

            // Vertex -> edges of the set that use it
            var vertexEdges = new Dictionary<Vertex, List<Edge>>();
            foreach (var e in edgeSet)
                foreach (var v in e.Vertices)
                {
                    if (!vertexEdges.TryGetValue(v, out var list))
                    {
                        list = new List<Edge>();
                        vertexEdges.Add(v, list);
                    }
                    list.Add(e);
                }

            var visited = new HashSet<Edge>();
            model.StartBatchOperation();

            foreach (var startEdge in edgeSet)
            {
                if (visited.Contains(startEdge))
                    continue;

                // Collect the connected component
                var component = new List<Edge>();
                var stack = new Stack<Edge>();
                stack.Push(startEdge);
                visited.Add(startEdge);
                while (stack.Count > 0)
                {
                    var e = stack.Pop();
                    component.Add(e);
                    foreach (var v in e.Vertices)
                        foreach (var n in vertexEdges[v])
                            if (visited.Add(n))
                                stack.Push(n);
                }

                var componentVertices = component.SelectMany(e => e.Vertices).Distinct().ToList();
                if (component.Count < 3 || componentVertices.Any(v => vertexEdges[v].Count != 2) || componentVertices.Count != component.Count)
                    continue;

                // Order the edges along the ring
                var ordered = new List<Edge> { component[0] };
                var current = component[0].Vertices[1];
                while (ordered.Count < component.Count)
                {
                    var next = vertexEdges[current].FirstOrDefault(e => !ordered.Contains(e));
                    if (next == null)
                        break;
                    ordered.Add(next);
                    current = next.Vertices[0] == current ? next.Vertices[1] : next.Vertices[0];
                }
                if (ordered.Count != component.Count)
                    continue;

                // Only planar rings give faces
                var positions = componentVertices.Select(v => v.Position).ToList();
                var (point, normal) = BestFittingPlane(positions);
                double extent = positions.Max(p => (p - point).Length);
                double tolerance = 1e-6 + 1e-6 * extent;
                if (positions.Any(p => Math.Abs(Vector3D.DotProduct(p - point, normal)) > tolerance))
                    continue;

                // Rings that already bound a loop are skipped
                var ringSet = new HashSet<Edge>(ordered);
                if (model.EdgeLoops.Any(l => l.Edges.Count == ringSet.Count && l.Edges.All(pe => ringSet.Contains(pe.Edge))))
                    continue;

                var layer = ordered[0].Layer;
                var loop = new EdgeLoop(layer, ordered);
                var face = new Face(layer, loop);
                result.Add(loop);
                result.Add(face);
            }

            model.EndBatchOperation();
            return result;
        }
    }
}
