using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.OffsetSurface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Generation
{
    /// <summary>
    /// Computes the offset surfaces of the faces of a model. Each face is moved along its normal by its outer offset (POS side) and
    /// against it by its inner offset (NEG side). With a full algorithm every offset corner is the point where the offset planes
    /// of the face and of its neighbors (faces sharing an edge at that vertex) meet; the quick algorithms only move the face.
    /// </summary>
    public class OffsetSurfaceGenerator
    {
        private readonly OffsetModel offsetModel;
        private OffsetAlgorithm algorithm = OffsetAlgorithm.Uninitialized;
        private readonly HashSet<Face> notFullyComputed = new HashSet<Face>();

        /// <summary>
        /// The algorithm used for the next updates. Switching to a full algorithm recomputes all faces that were computed with a
        /// quick one.
        /// </summary>
        public OffsetAlgorithm Algorithm
        {
            get { return algorithm; }
            set
            {
                if (algorithm != value)
                {
                    algorithm = value;
                    if (IsFull(value) && notFullyComputed.Count > 0)
                    {
                        var faces = notFullyComputed.Where(f => f.IsInModel && f.ModelGeometry == offsetModel.Model).ToList();
                        notFullyComputed.Clear();
                        foreach (var f in WithNeighbors(faces))
                            Compute(f);
                    }
                }
            }
        }

        public OffsetSurfaceGenerator(OffsetModel offsetModel)
        {
            this.offsetModel = offsetModel ?? throw new ArgumentNullException(nameof(offsetModel));
        }

        private static bool IsFull(OffsetAlgorithm a)
        {
            return a == OffsetAlgorithm.Uninitialized || a == OffsetAlgorithm.Simgeo || a == OffsetAlgorithm.FromPolyline;
        }

        /// <summary>
        /// Brings the offset surfaces up to date after geometry has been added, removed or changed
        /// </summary>
        /// <param name="added">Added geometry</param>
        /// <param name="removed">Removed geometry</param>
        /// <param name="changed">Changed geometry (including everything built on changed vertices)</param>
        public void Update(IEnumerable<BaseGeometry> added, IEnumerable<BaseGeometry> removed, IEnumerable<BaseGeometry> changed)
        {
            foreach (var face in removed.OfType<Face>())
            {
                offsetModel.Faces.Remove((face, GeometricOrientation.NEG));
                offsetModel.Faces.Remove((face, GeometricOrientation.POS));
                notFullyComputed.Remove(face);
            }

            // Faces whose loops or edges changed are contained in changed (through the dependent geometry)
            var toUpdate = added.OfType<Face>().Concat(changed.OfType<Face>()).Where(f => f.IsInModel).Distinct().ToList();
            if (IsFull(algorithm))
                toUpdate = WithNeighbors(toUpdate);

            foreach (var face in toUpdate)
                Compute(face);
        }

        /// <summary>
        /// The faces plus all faces that share a vertex with them (their offset corners depend on each other)
        /// </summary>
        private static List<Face> WithNeighbors(List<Face> faces)
        {
            var result = new HashSet<Face>(faces);
            foreach (var f in faces)
                foreach (var v in BaseGeometryAlgorithms.GetVertices(f))
                    foreach (var n in FacesAt(v))
                        result.Add(n);
            return result.Where(x => x.IsInModel).ToList();
        }

        private static IEnumerable<Face> FacesAt(Vertex v)
        {
            return v.Edges.SelectMany(e => e.PEdges).Select(pe => pe.Parent).OfType<EdgeLoop>().SelectMany(l => l.Faces).Distinct();
        }

        private void Compute(Face face)
        {
            bool full = IsFull(algorithm);
            if (full)
                notFullyComputed.Remove(face);
            else
                notFullyComputed.Add(face);

            (double inner, double outer) offsets = offsetModel.Model.OffsetQuery != null ? offsetModel.Model.OffsetQuery.GetFaceOffset(face) : (0.0, 0.0);
            var normal = face.Normal;
            bool noOffset = algorithm == OffsetAlgorithm.NoOffset || normal.LengthSquared < 1e-20;

            var neg = new OffsetFace(face, GeometricOrientation.NEG);
            var pos = new OffsetFace(face, GeometricOrientation.POS);

            var negPoints = new Dictionary<Vertex, Point3D>();
            var posPoints = new Dictionary<Vertex, Point3D>();
            foreach (var v in BaseGeometryAlgorithms.GetVertices(face))
            {
                if (noOffset)
                {
                    negPoints[v] = v.Position;
                    posPoints[v] = v.Position;
                }
                else
                {
                    negPoints[v] = OffsetPoint(v, face, normal, -1, offsets.inner, full);
                    posPoints[v] = OffsetPoint(v, face, normal, 1, offsets.outer, full);
                }
            }

            foreach (var loop in new[] { face.Boundary }.Concat(face.Holes))
            {
                var vertices = EdgeLoopAlgorithms.GetVertices(loop);
                var negLoop = vertices.Select(v => negPoints[v]).ToList();
                var posLoop = vertices.Select(v => posPoints[v]).ToList();
                if (loop == face.Boundary)
                {
                    neg.Boundary.AddRange(negLoop);
                    pos.Boundary.AddRange(posLoop);
                }
                else
                {
                    neg.Openings[loop] = negLoop;
                    pos.Openings[loop] = posLoop;
                }

                // Free edges (used by no other face) get a closing quad between both sides, stored with the POS side
                var edgeEnds = new HashSet<Vertex>();
                for (int i = 0; i < loop.Edges.Count; i++)
                {
                    var edge = loop.Edges[i].Edge;
                    bool isFree = !edge.PEdges.Select(pe => pe.Parent).OfType<EdgeLoop>().SelectMany(l => l.Faces).Any(f => f != face && f.IsInModel);
                    if (!isFree)
                        continue;

                    var a = vertices[i];
                    var b = vertices[(i + 1) % vertices.Count];
                    if (negPoints[a] != posPoints[a] || negPoints[b] != posPoints[b])
                        pos.AdditionalQuads.Add(new[] { negPoints[a], negPoints[b], posPoints[b], posPoints[a] });
                    edgeEnds.Add(a);
                    edgeEnds.Add(b);
                }
                foreach (var v in edgeEnds)
                {
                    pos.AdditionalEdges.Add(negPoints[v]);
                    pos.AdditionalEdges.Add(posPoints[v]);
                }
            }

            offsetModel.Faces[(face, GeometricOrientation.NEG)] = neg;
            offsetModel.Faces[(face, GeometricOrientation.POS)] = pos;
        }

        /// <summary>
        /// The offset position of a vertex of a face on one side
        /// </summary>
        /// <param name="v">The vertex</param>
        /// <param name="normal">The unit normal of the face</param>
        /// <param name="side">+1 along the normal, -1 against it</param>
        /// <param name="distance">The offset distance on this side</param>
        /// <param name="full">When false the vertex is only moved along the normal</param>
        private Point3D OffsetPoint(Vertex v, Face face, Vector3D normal, int side, double distance, bool full)
        {
            var moved = v.Position + side * distance * normal;
            if (!full)
                return moved;

            // The offset plane of the face itself and of every neighbor that shares an edge with it at v
            var planes = new List<(Vector3D n, double c)> { (normal, Vector3D.DotProduct(normal, (Vector3D)moved)) };
            double maxDistance = distance;

            var faceDirections = FaceAlgorithms.EdgeDirections(face).ToList();
            foreach (var (edge, direction) in faceDirections.Where(x => x.edge.Vertices.Contains(v)))
            {
                foreach (var neighbor in edge.PEdges.Select(pe => pe.Parent).OfType<EdgeLoop>().SelectMany(l => l.Faces)
                    .Where(f => f != face && f.IsInModel).Distinct())
                {
                    var nNormal = neighbor.Normal;
                    if (nNormal.LengthSquared < 1e-20 || Math.Abs(Vector3D.DotProduct(nNormal, normal)) > 0.9999)
                        continue;

                    var nDirection = FaceAlgorithms.EdgeDirections(neighbor).Where(x => x.edge == edge).Select(x => x.direction).FirstOrDefault();
                    if (nDirection == 0)
                        continue;

                    // Consistently oriented neighbors pass the shared edge the other way; then the same side is used
                    int nSide = direction == -nDirection ? side : -side;
                    (double inner, double outer) nOffsets = offsetModel.Model.OffsetQuery != null ? offsetModel.Model.OffsetQuery.GetFaceOffset(neighbor) : (0.0, 0.0);
                    double nDistance = nSide > 0 ? nOffsets.outer : nOffsets.inner;
                    maxDistance = Math.Max(maxDistance, nDistance);

                    planes.Add((nNormal, Vector3D.DotProduct(nNormal, (Vector3D)v.Position) + nSide * nDistance));
                }
            }

            if (planes.Count == 1)
                return moved;

            var result = LeastSquaresPoint(planes, moved);
            if (!result.HasValue || (result.Value - moved).Length > 50 * maxDistance + 1e-9)
                return moved;
            return result.Value;
        }

        /// <summary>
        /// The point closest to all planes n * x = c, pulled slightly towards <paramref name="reference"/> so that the result is
        /// unique when the planes meet in a line
        /// </summary>
        private static Point3D? LeastSquaresPoint(List<(Vector3D n, double c)> planes, Point3D reference)
        {
            const double lambda = 1e-9;
            var m = new double[3, 3];
            var b = new double[3];
            foreach (var (n, c) in planes)
            {
                var nn = new[] { n.X, n.Y, n.Z };
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                        m[i, j] += nn[i] * nn[j];
                    b[i] += c * nn[i];
                }
            }
            var r = new[] { reference.X, reference.Y, reference.Z };
            for (int i = 0; i < 3; i++)
            {
                m[i, i] += lambda;
                b[i] += lambda * r[i];
            }

            double det = Det(m);
            if (Math.Abs(det) < 1e-30)
                return null;

            var x = new double[3];
            for (int k = 0; k < 3; k++)
            {
                var mk = (double[,])m.Clone();
                for (int i = 0; i < 3; i++)
                    mk[i, k] = b[i];
                x[k] = Det(mk) / det;
            }
            return new Point3D(x[0], x[1], x[2]);
        }

        private static double Det(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }
    }
}
