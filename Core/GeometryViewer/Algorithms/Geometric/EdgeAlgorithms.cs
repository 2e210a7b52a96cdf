using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.UndoRedo;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for edges
    /// </summary>
    public static class EdgeAlgorithms
    {
        /// <summary>
        /// The unit direction from the first to the second vertex of the edge (zero for an edge of length zero)
        /// </summary>
        public static Vector3D Direction(this Edge edge)
        {
            var d = edge.Vertices[1].Position - edge.Vertices[0].Position;
            if (d.LengthSquared > 0)
                d.Normalize();
            return d;
        }

        /// <summary>
        /// Adds the edge and its vertices to <paramref name="geometries"/>
        /// </summary>
        /// <param name="geometries">The list to add to</param>
        public static void ContainedGeometry(this Edge edge, ref List<BaseGeometry> geometries)
        {
            geometries.Add(edge);
            geometries.AddRange(edge.Vertices);
        }

        /// <summary>
        /// Splits an edge at a point. The point is projected onto the edge; a new vertex is created there and the edge is replaced by
        /// two edges in all loops and polylines that use it. The split is carried out at once.
        /// </summary>
        /// <param name="edge">The edge to split</param>
        /// <param name="point">The split point</param>
        /// <returns>The new vertex, the two new edges, and an undo item describing the split (already carried out)</returns>
        public static (Vertex newVertex, List<Edge> newEdges, IUndoItem undoItem) SplitEdge(Edge edge, Point3D point)
        {
            var model = edge.ModelGeometry;
            var a = edge.Vertices[0];
            var b = edge.Vertices[1];

            // Project onto the edge, staying strictly inside
            var ab = b.Position - a.Position;
            double t = ab.LengthSquared > 0 ? Vector3D.DotProduct(point - a.Position, ab) / ab.LengthSquared : 0.5;
            t = Math.Max(0.0, Math.Min(1.0, t));
            var splitPosition = a.Position + t * ab;

            var undoItems = new List<IUndoItem>();
            model.StartBatchOperation();

            var newVertex = new Vertex(edge.Layer, splitPosition);
            var e1 = new Edge(edge.Layer, new Vertex[] { a, newVertex }) { Color = new DerivedColor(edge.Color) };
            var e2 = new Edge(edge.Layer, new Vertex[] { newVertex, b }) { Color = new DerivedColor(edge.Color) };
            var created = new List<BaseGeometry> { newVertex, e1, e2 };
            undoItems.Add(new GeometryAddUndoItem(created, model));

            foreach (var container in edge.PEdges.Select(x => x.Parent).Distinct().ToList())
            {
                int index = container.Edges.IndexOf(container.Edges.First(x => x.Edge == edge));
                var old = container.Edges[index];
                var forward = old.Orientation != GeometricOrientation.Backward;

                var remove = CollectionUndoItem.Remove(container.Edges, old);
                remove.Execute();
                undoItems.Add(remove);

                // Keep the order in which the container passes the edge
                var first = forward ? e1 : e2;
                var second = forward ? e2 : e1;
                var insert1 = CollectionUndoItem.Insert(container.Edges, new PEdge(first, GeometricOrientation.Forward, container), index);
                insert1.Execute();
                undoItems.Add(insert1);
                var insert2 = CollectionUndoItem.Insert(container.Edges, new PEdge(second, GeometricOrientation.Forward, container), index + 1);
                insert2.Execute();
                undoItems.Add(insert2);
            }

            edge.RemoveFromModel();
            undoItems.Add(new GeometryRemoveUndoItem(new List<BaseGeometry> { edge }, model));

            model.EndBatchOperation();

            return (newVertex, new List<Edge> { e1, e2 }, new ExecutedUndoItem(new BatchOperationGroupUndoItem(model, undoItems)));
        }
    }
}
