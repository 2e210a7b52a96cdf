using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for faces: triangulation (also of faces with holes), area, center and splitting faces with holes
    /// </summary>
    public static class FaceAlgorithms
    {
        private const double Epsilon = 1e-10;

        #region Triangulation

        /// <summary>
        /// Triangulates a face with its holes
        /// </summary>
        /// <param name="orientation">Forward: the triangles face along the face normal, Backward: they face the other way</param>
        /// <returns>The positions (boundary and hole vertices), one normal per position, and three indices per triangle</returns>
        public static (List<Point3D> positions, List<Vector3D> normals, List<int> indices) Triangulate(Face face,
            GeometricOrientation orientation = GeometricOrientation.Forward)
        {
            var normal = face.Normal;
            var boundary = EdgeLoopAlgorithms.GetVertices(face.Boundary).Select(x => x.Position).ToList();
            var holes = face.Holes.Select(h => EdgeLoopAlgorithms.GetVertices(h).Select(x => x.Position).ToList());

            var result = Triangulate(boundary, holes, normal, orientation);
            var n = orientation == GeometricOrientation.Backward ? -normal : normal;
            return (result.positions, Enumerable.Repeat(n, result.positions.Count).ToList(), result.indices);
        }

        /// <summary>
        /// Triangulates a planar polygon with holes
        /// </summary>
        /// <param name="boundary">The outer boundary</param>
        /// <param name="normal">The normal the triangles are oriented to (the zero vector: the boundary's own normal)</param>
        /// <param name="orientation">Forward/POS: counter-clockwise around <paramref name="normal"/>, Backward/NEG: the other way</param>
        /// <returns>The positions (boundary followed by the holes) and three indices per triangle</returns>
        public static (List<Point3D> positions, List<int> indices) Triangulate(List<Point3D> boundary, IEnumerable<List<Point3D>> holes,
            Vector3D normal, GeometricOrientation orientation)
        {
            var positions = new List<Point3D>(boundary);
            var holeRings = new List<List<int>>();
            if (holes != null)
            {
                foreach (var h in holes)
                {
                    if (h == null || h.Count < 3)
                        continue;
                    holeRings.Add(Enumerable.Range(positions.Count, h.Count).ToList());
                    positions.AddRange(h);
                }
            }

            var indices = TriangulateRings(positions, Enumerable.Range(0, boundary.Count).ToList(), holeRings, normal);
            if (orientation == GeometricOrientation.Backward)
                FlipTriangles(indices);
            return (positions, indices);
        }

        /// <summary>
        /// Triangulates a planar polygon without holes
        /// </summary>
        /// <param name="boundary">The polygon</param>
        /// <param name="normal">The normal the triangles are oriented to</param>
        /// <param name="orientation">Forward/POSITIVE: counter-clockwise around <paramref name="normal"/>, Backward: the other way</param>
        /// <returns>The positions the indices refer to and three indices per triangle</returns>
        public static (List<Point3D> ExtendedBoundary, List<int> Triangulation) TriangulateBoundary(List<Point3D> boundary, Vector3D normal,
            GeometricOrientation orientation)
        {
            var result = Triangulate(boundary, null, normal, orientation);
            return (result.positions, result.indices);
        }

        private static void FlipTriangles(List<int> indices)
        {
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                var tmp = indices[i + 1];
                indices[i + 1] = indices[i + 2];
                indices[i + 2] = tmp;
            }
        }

        /// <summary>
        /// Ear clipping of an outer ring with holes. The holes are first joined to the outer ring through bridges to visible
        /// vertices, which gives one ring that touches itself along the bridges.
        /// </summary>
        private static List<int> TriangulateRings(List<Point3D> positions, List<int> outer, List<List<int>> holes, Vector3D normal)
        {
            var result = new List<int>();
            if (outer.Count < 3)
                return result;

            if (normal.LengthSquared < Epsilon)
                normal = EdgeLoopAlgorithms.NormalCCW(outer.Select(i => positions[i]).ToList());
            if (normal.LengthSquared < Epsilon)
                return result;
            normal.Normalize();

            var p2 = Project(positions, normal);

            var ring = new List<int>(outer);
            if (SignedArea(ring, p2) < 0)
                ring.Reverse();

            var holeRings = new List<List<int>>();
            foreach (var h in holes)
            {
                var hr = new List<int>(h);
                if (SignedArea(hr, p2) > 0)
                    hr.Reverse();
                holeRings.Add(hr);
            }

            // Holes with the rightmost vertex first
            foreach (var hole in holeRings.OrderByDescending(h => h.Max(i => p2[i].X)).ToList())
            {
                int mIndex = 0;
                for (int i = 1; i < hole.Count; i++)
                    if (p2[hole[i]].X > p2[hole[mIndex]].X)
                        mIndex = i;
                int m = hole[mIndex];

                var others = holeRings.Where(h => h != hole).ToList();
                int bridgePos = FindBridge(ring, m, p2, others);
                if (bridgePos < 0)
                    continue;

                var merged = new List<int>();
                merged.AddRange(ring.Take(bridgePos + 1));
                for (int i = 0; i < hole.Count; i++)
                    merged.Add(hole[(mIndex + i) % hole.Count]);
                merged.Add(m);
                merged.Add(ring[bridgePos]);
                merged.AddRange(ring.Skip(bridgePos + 1));
                ring = merged;
                holeRings.Remove(hole);
            }

            EarClip(ring, p2, result);
            return result;
        }

        private static int FindBridge(List<int> ring, int m, List<(double X, double Y)> p2, List<List<int>> otherHoles)
        {
            var candidates = Enumerable.Range(0, ring.Count)
                .OrderBy(i => Dist2(p2[ring[i]], p2[m]))
                .ToList();

            foreach (var c in candidates)
            {
                var a = p2[m];
                var b = p2[ring[c]];
                if (!SegmentIntersectsRing(a, b, ring, p2) && !otherHoles.Any(h => SegmentIntersectsRing(a, b, h, p2)) &&
                    MidpointInside(a, b, ring, p2))
                    return c;
            }
            return candidates.Count > 0 ? candidates[0] : -1;
        }

        private static bool MidpointInside(( double X, double Y) a, (double X, double Y) b, List<int> ring, List<(double X, double Y)> p2)
        {
            var mid = ((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            return PointInRing(mid, ring, p2);
        }

        private static bool SegmentIntersectsRing((double X, double Y) a, (double X, double Y) b, List<int> ring, List<(double X, double Y)> p2)
        {
            for (int i = 0; i < ring.Count; i++)
            {
                var c = p2[ring[i]];
                var d = p2[ring[(i + 1) % ring.Count]];
                if (SamePoint(a, c) || SamePoint(a, d) || SamePoint(b, c) || SamePoint(b, d))
                    continue;
                if (SegmentsIntersect(a, b, c, d))
                    return true;
            }
            return false;
        }

        private static void EarClip(List<int> ring, List<(double X, double Y)> p2, List<int> result)
        {
            var work = new List<int>(ring);
            int guard = 0;
            while (work.Count > 3 && guard < 100000)
            {
                guard++;
                bool clipped = false;
                int n = work.Count;
                for (int i = 0; i < n; i++)
                {
                    int ip = work[(i + n - 1) % n], ic = work[i], inx = work[(i + 1) % n];
                    if (Cross(p2[ip], p2[ic], p2[inx]) <= Epsilon)
                        continue;
                    if (AnyPointInTriangle(work, ip, ic, inx, p2))
                        continue;

                    result.Add(ip); result.Add(ic); result.Add(inx);
                    work.RemoveAt(i);
                    clipped = true;
                    break;
                }

                if (!clipped)
                {
                    // Only degenerate corners are left (collinear points or touching bridges): drop the flattest corner
                    int best = 0;
                    double bestArea = double.MaxValue;
                    for (int i = 0; i < n; i++)
                    {
                        var area = Math.Abs(Cross(p2[work[(i + n - 1) % n]], p2[work[i]], p2[work[(i + 1) % n]]));
                        if (area < bestArea) { bestArea = area; best = i; }
                    }
                    int ip = work[(best + n - 1) % n], ic = work[best], inx = work[(best + 1) % n];
                    if (Cross(p2[ip], p2[ic], p2[inx]) > Epsilon)
                    {
                        result.Add(ip); result.Add(ic); result.Add(inx);
                    }
                    work.RemoveAt(best);
                }
            }

            if (work.Count == 3 && Cross(p2[work[0]], p2[work[1]], p2[work[2]]) > Epsilon)
            {
                result.Add(work[0]); result.Add(work[1]); result.Add(work[2]);
            }
        }

        private static bool AnyPointInTriangle(List<int> ring, int ia, int ib, int ic, List<(double X, double Y)> p2)
        {
            var a = p2[ia]; var b = p2[ib]; var c = p2[ic];
            foreach (var idx in ring)
            {
                if (idx == ia || idx == ib || idx == ic)
                    continue;
                var p = p2[idx];
                if (SamePoint(p, a) || SamePoint(p, b) || SamePoint(p, c))
                    continue;
                if (Cross(a, b, p) >= -Epsilon && Cross(b, c, p) >= -Epsilon && Cross(c, a, p) >= -Epsilon)
                    return true;
            }
            return false;
        }

        #endregion

        #region 2D helpers

        /// <summary>
        /// Projects points onto the plane through the origin with the given normal. Polygons that run counter-clockwise around
        /// the normal are counter-clockwise in the projection.
        /// </summary>
        internal static List<(double X, double Y)> Project(IList<Point3D> points, Vector3D normal)
        {
            var (u, v) = PlaneBasis(normal);
            return points.Select(p => (Vector3D.DotProduct((Vector3D)p, u), Vector3D.DotProduct((Vector3D)p, v))).ToList();
        }

        /// <summary>
        /// Two unit vectors that form a right-handed system (u, v, normal)
        /// </summary>
        internal static (Vector3D u, Vector3D v) PlaneBasis(Vector3D normal)
        {
            normal.Normalize();
            var helper = Math.Abs(normal.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0);
            var u = Vector3D.CrossProduct(helper, normal);
            u.Normalize();
            var v = Vector3D.CrossProduct(normal, u);
            v.Normalize();
            return (u, v);
        }

        private static double SignedArea(List<int> ring, List<(double X, double Y)> p2)
        {
            double a = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                var c = p2[ring[i]];
                var n = p2[ring[(i + 1) % ring.Count]];
                a += c.X * n.Y - n.X * c.Y;
            }
            return a / 2;
        }

        private static double Cross((double X, double Y) a, (double X, double Y) b, (double X, double Y) c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static double Dist2((double X, double Y) a, (double X, double Y) b)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        }

        private static bool SamePoint((double X, double Y) a, (double X, double Y) b)
        {
            return Dist2(a, b) < Epsilon * Epsilon;
        }

        internal static bool SegmentsIntersect((double X, double Y) a, (double X, double Y) b, (double X, double Y) c, (double X, double Y) d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            if (((d1 > Epsilon && d2 < -Epsilon) || (d1 < -Epsilon && d2 > Epsilon)) &&
                ((d3 > Epsilon && d4 < -Epsilon) || (d3 < -Epsilon && d4 > Epsilon)))
                return true;
            // Touching or overlapping cases
            if (Math.Abs(d1) <= Epsilon && OnSegment(c, d, a)) return true;
            if (Math.Abs(d2) <= Epsilon && OnSegment(c, d, b)) return true;
            if (Math.Abs(d3) <= Epsilon && OnSegment(a, b, c)) return true;
            if (Math.Abs(d4) <= Epsilon && OnSegment(a, b, d)) return true;
            return false;
        }

        private static bool OnSegment((double X, double Y) a, (double X, double Y) b, (double X, double Y) p)
        {
            return Math.Min(a.X, b.X) - Epsilon <= p.X && p.X <= Math.Max(a.X, b.X) + Epsilon &&
                   Math.Min(a.Y, b.Y) - Epsilon <= p.Y && p.Y <= Math.Max(a.Y, b.Y) + Epsilon;
        }

        internal static bool PointInRing((double X, double Y) p, IList<int> ring, IList<(double X, double Y)> p2)
        {
            bool inside = false;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                var a = p2[ring[i]];
                var b = p2[ring[j]];
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        #endregion

        #region Measures

        /// <summary>
        /// The area of the face without its holes
        /// </summary>
        public static double Area(this Face face)
        {
            var area = EdgeLoopAlgorithms.Area(EdgeLoopAlgorithms.GetVertices(face.Boundary).Select(x => x.Position).ToList());
            foreach (var h in face.Holes)
                area -= EdgeLoopAlgorithms.Area(EdgeLoopAlgorithms.GetVertices(h).Select(x => x.Position).ToList());
            return Math.Max(0.0, area);
        }

        /// <summary>
        /// The average of the boundary vertices of the face
        /// </summary>
        public static Point3D Center(this Face face)
        {
            var vertices = EdgeLoopAlgorithms.GetVertices(face.Boundary);
            var sum = new Vector3D(0, 0, 0);
            foreach (var v in vertices)
                sum += (Vector3D)v.Position;
            return vertices.Count > 0 ? (Point3D)(sum / vertices.Count) : new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Adds the face, its boundary and hole loops, their edges and vertices to <paramref name="geometries"/>
        /// </summary>
        /// <param name="geometries">The list to add to</param>
        public static void ContainedGeometry(this Face face, ref List<BaseGeometry> geometries)
        {
            geometries.Add(face);
            foreach (var loop in new[] { face.Boundary }.Concat(face.Holes))
            {
                geometries.Add(loop);
                foreach (var pe in loop.Edges)
                    pe.Edge.ContainedGeometry(ref geometries);
            }
        }

        /// <summary>
        /// The edges of a face with the direction (+1: from first to second vertex) in which the face passes them when its
        /// boundary runs counter-clockwise around the face normal. Holes are passed the other way round.
        /// </summary>
        internal static IEnumerable<(Edge edge, int direction)> EdgeDirections(Face face)
        {
            var faceNormal = face.Normal;
            foreach (var loop in new[] { face.Boundary }.Concat(face.Holes))
            {
                var loopNormal = EdgeLoopAlgorithms.NormalCCW(EdgeLoopAlgorithms.GetVertices(loop).Select(x => x.Position).ToList());
                bool agrees = Vector3D.DotProduct(loopNormal, faceNormal) >= 0;
                // The boundary is passed counter-clockwise, holes clockwise around the face normal
                int loopSign = loop == face.Boundary ? (agrees ? 1 : -1) : (agrees ? -1 : 1);

                foreach (var pe in loop.Edges)
                {
                    int dir = pe.Orientation == GeometricOrientation.Backward ? -1 : 1;
                    yield return (pe.Edge, dir * loopSign);
                }
            }
        }

        #endregion

        #region Split

        /// <summary>
        /// Replaces a face with holes by faces without holes. Each hole is cut out through two new edges that connect it to the
        /// boundary, which divides the face into two parts; parts that still contain holes are divided further. The new faces take
        /// the place of the old one in its volumes. Holes that cannot be reached by cuts stay in the faces.
        /// </summary>
        /// <param name="face">The face to split</param>
        /// <returns>The faces that replace <paramref name="face"/> (the face itself when nothing was split)</returns>
        public static List<Face> SplitFace(Face face)
        {
            if (face.Holes.Count == 0)
                return new List<Face> { face };

            var model = face.ModelGeometry;
            var normal = EdgeLoopAlgorithms.NormalCCW(EdgeLoopAlgorithms.GetVertices(face.Boundary).Select(x => x.Position).ToList());
            if (normal.LengthSquared < Epsilon)
                return new List<Face> { face };

            model.StartBatchOperation();

            var outer = EdgeLoopAlgorithms.GetVertices(face.Boundary);
            var holes = face.Holes.Select(h => EdgeLoopAlgorithms.GetVertices(h)).ToList();

            var pieces = new List<(List<Vertex> outer, List<List<Vertex>> holes)>();
            SplitPolygon(outer, holes, normal, face.Layer, pieces);

            if (pieces.Count <= 1)
            {
                model.EndBatchOperation();
                return new List<Face> { face };
            }

            var newFaces = new List<Face>();
            foreach (var piece in pieces)
            {
                var loop = new EdgeLoop(face.Layer, EdgesAlong(piece.outer, face.Layer))
                {
                    Color = new DerivedColor(face.Boundary.Color),
                };
                var holeLoops = piece.holes.Select(h => face.Holes.First(l => EdgeLoopAlgorithms.GetVertices(l).All(h.Contains))).ToList();
                var newFace = new Face(face.Layer, loop, face.Orientation, holeLoops)
                {
                    Name = face.Name,
                    Color = new DerivedColor(face.Color),
                    IsVisible = face.IsVisible,
                };
                newFaces.Add(newFace);
            }

            // The new faces take the place of the old one in its volumes
            foreach (var pf in face.PFaces.ToList())
            {
                var volume = pf.Volume;
                volume.Faces.Remove(pf);
                foreach (var nf in newFaces)
                    volume.Faces.Add(new PFace(nf, volume, GeometricOrientation.Undefined));
            }

            var boundary = face.Boundary;
            var oldHoles = face.Holes.ToList();
            face.RemoveFromModel();
            if (boundary.Faces.Count == 0)
                boundary.RemoveFromModel();
            foreach (var h in oldHoles)
                if (h.Faces.Count == 0)
                    h.RemoveFromModel();

            model.EndBatchOperation();
            return newFaces;
        }

        private static List<Edge> EdgesAlong(List<Vertex> ring, Layer layer)
        {
            var edges = new List<Edge>();
            for (int i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];
                var edge = a.Edges.FirstOrDefault(e => e.IsInModel && e.Vertices.Contains(b) && (a != b));
                if (edge == null)
                    edge = new Edge(layer, new Vertex[] { a, b });
                edges.Add(edge);
            }
            return edges;
        }

        private static void SplitPolygon(List<Vertex> outer, List<List<Vertex>> holes, Vector3D normal, Layer layer,
            List<(List<Vertex> outer, List<List<Vertex>> holes)> result)
        {
            if (holes.Count == 0)
            {
                result.Add((outer, holes));
                return;
            }

            var all = outer.Concat(holes.SelectMany(h => h)).Distinct().ToList();
            var index = all.Select((v, i) => (v, i)).ToDictionary(x => x.v, x => x.i);
            var p2 = Project(all.Select(v => v.Position).ToList(), normal);

            var outerRing = outer.Select(v => index[v]).ToList();
            if (SignedArea(outerRing, p2) < 0)
            {
                outer = Enumerable.Reverse(outer).ToList();
                outerRing.Reverse();
            }
            var holeRings = holes.Select(h => h.Select(v => index[v]).ToList()).ToList();
            for (int i = 0; i < holes.Count; i++)
            {
                if (SignedArea(holeRings[i], p2) > 0)
                {
                    holes[i] = Enumerable.Reverse(holes[i]).ToList();
                    holeRings[i].Reverse();
                }
            }

            // Try to cut out one hole through two cuts to the boundary
            for (int hi = 0; hi < holes.Count; hi++)
            {
                var hole = holeRings[hi];
                var otherHoles = holeRings.Where((h, i) => i != hi).ToList();
                int n = hole.Count;

                for (int a = 0; a < n; a++)
                {
                    int b = (a + n / 2) % n;
                    var cutA = FindVisible(hole[a], outerRing, hole, otherHoles, p2, null);
                    if (cutA < 0) continue;
                    var cutB = FindVisible(hole[b], outerRing, hole, otherHoles, p2, (hole[a], outerRing[cutA]));
                    if (cutB < 0 || outerRing[cutB] == outerRing[cutA]) continue;

                    // Piece 1: boundary from cutA to cutB, then the hole from b to a; piece 2 the rest
                    var piece1 = new List<int>();
                    for (int i = cutA; ; i = (i + 1) % outerRing.Count)
                    {
                        piece1.Add(outerRing[i]);
                        if (i == cutB) break;
                    }
                    for (int i = b; ; i = (i + 1) % n)
                    {
                        piece1.Add(hole[i]);
                        if (i == a) break;
                    }

                    var piece2 = new List<int>();
                    for (int i = cutB; ; i = (i + 1) % outerRing.Count)
                    {
                        piece2.Add(outerRing[i]);
                        if (i == cutA) break;
                    }
                    for (int i = a; ; i = (i + 1) % n)
                    {
                        piece2.Add(hole[i]);
                        if (i == b) break;
                    }

                    // The remaining holes go to the piece that contains them
                    var holes1 = new List<List<Vertex>>();
                    var holes2 = new List<List<Vertex>>();
                    for (int i = 0; i < holes.Count; i++)
                    {
                        if (i == hi) continue;
                        if (PointInRing(p2[holeRings[i][0]], piece1, p2))
                            holes1.Add(holes[i]);
                        else
                            holes2.Add(holes[i]);
                    }

                    // The cut edges are shared by both pieces
                    CreateCut(all[hole[a]], all[outerRing[cutA]], layer);
                    CreateCut(all[hole[b]], all[outerRing[cutB]], layer);

                    SplitPolygon(piece1.Select(i => all[i]).ToList(), holes1, normal, layer, result);
                    SplitPolygon(piece2.Select(i => all[i]).ToList(), holes2, normal, layer, result);
                    return;
                }
            }

            // No hole could be cut out
            result.Add((outer, holes));
        }

        private static void CreateCut(Vertex a, Vertex b, Layer layer)
        {
            if (!a.Edges.Any(e => e.IsInModel && e.Vertices.Contains(b)))
                new Edge(layer, new Vertex[] { a, b });
        }

        private static int FindVisible(int from, List<int> outerRing, List<int> hole, List<List<int>> otherHoles,
            List<(double X, double Y)> p2, (int a, int b)? otherCut)
        {
            var order = Enumerable.Range(0, outerRing.Count).OrderBy(i => Dist2(p2[outerRing[i]], p2[from])).ToList();
            foreach (var i in order)
            {
                var a = p2[from];
                var b = p2[outerRing[i]];
                if (SegmentIntersectsRing(a, b, outerRing, p2) || SegmentIntersectsRing(a, b, hole, p2) ||
                    otherHoles.Any(h => SegmentIntersectsRing(a, b, h, p2)))
                    continue;
                if (otherCut.HasValue)
                {
                    var c = p2[otherCut.Value.a];
                    var d = p2[otherCut.Value.b];
                    if (!SamePoint(a, c) && !SamePoint(a, d) && !SamePoint(b, c) && !SamePoint(b, d) && SegmentsIntersect(a, b, c, d))
                        continue;
                }
                var mid = ((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                if (!PointInRing(mid, outerRing, p2) || PointInRing(mid, hole, p2))
                    continue;
                return i;
            }
            return -1;
        }

        #endregion
    }
}
