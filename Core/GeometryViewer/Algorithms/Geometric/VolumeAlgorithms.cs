using GeometryViewer.Model.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Geometric
{
    /// <summary>
    /// Algorithms for volumes
    /// </summary>
    public static class VolumeAlgorithms
    {
        /// <summary>
        /// The enclosed volume (divergence theorem over the triangulated, outward oriented faces)
        /// </summary>
        public static double Volume(this Volume volume)
        {
            double result = 0;
            foreach (var pf in volume.Faces)
            {
                double sign = pf.Orientation == GeometricOrientation.Backward ? -1.0 : 1.0;
                result += sign * SignedVolumeContribution(pf.Face);
            }
            return Math.Abs(result);
        }

        /// <summary>
        /// The average of all vertices of the volume
        /// </summary>
        public static Point3D Center(this Volume volume)
        {
            var vertices = BaseGeometryAlgorithms.GetVertices(volume);
            var sum = new Vector3D(0, 0, 0);
            foreach (var v in vertices)
                sum += (Vector3D)v.Position;
            return vertices.Count > 0 ? (Point3D)(sum / vertices.Count) : new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Adds the volume and everything its faces consist of to <paramref name="geometries"/>
        /// </summary>
        /// <param name="geometries">The list to add to</param>
        public static void ContainedGeometry(this Volume volume, ref List<BaseGeometry> geometries)
        {
            geometries.Add(volume);
            foreach (var pf in volume.Faces)
                pf.Face.ContainedGeometry(ref geometries);
        }

        /// <summary>
        /// Signed volume of the tetrahedra spanned by the origin and the triangles of the face (oriented along its normal)
        /// </summary>
        private static double SignedVolumeContribution(Face face)
        {
            var (positions, _, indices) = FaceAlgorithms.Triangulate(face, GeometricOrientation.Forward);
            double v = 0;
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                var a = (Vector3D)positions[indices[i]];
                var b = (Vector3D)positions[indices[i + 1]];
                var c = (Vector3D)positions[indices[i + 2]];
                v += Vector3D.DotProduct(a, Vector3D.CrossProduct(b, c)) / 6.0;
            }
            return v;
        }

        /// <summary>
        /// Determines for each face whether its normal (Forward) or the opposite direction (Backward) points out of the volume.
        /// Faces that share an edge must pass it in opposite directions; each connected group of faces is then flipped as a whole
        /// so that its enclosed volume is positive.
        /// </summary>
        /// <param name="faces">The faces of the volume</param>
        /// <returns>One orientation per face</returns>
        public static GeometricOrientation[] OutwardOrientations(IList<Face> faces)
        {
            var result = new GeometricOrientation[faces.Count];
            if (faces.Count == 0)
                return result;

            // For each edge: the faces that use it and the direction in which each face (seen along its normal) passes it
            var edgeUses = new Dictionary<Edge, List<(int face, int direction)>>();
            for (int i = 0; i < faces.Count; i++)
            {
                foreach (var (edge, direction) in FaceAlgorithms.EdgeDirections(faces[i]))
                {
                    if (!edgeUses.TryGetValue(edge, out var list))
                    {
                        list = new List<(int, int)>();
                        edgeUses.Add(edge, list);
                    }
                    list.Add((i, direction));
                }
            }

            var sign = new int[faces.Count];
            var component = new int[faces.Count];
            int componentCount = 0;
            for (int start = 0; start < faces.Count; start++)
            {
                if (sign[start] != 0)
                    continue;

                sign[start] = 1;
                component[start] = componentCount;
                var queue = new Queue<int>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    foreach (var (edge, direction) in FaceAlgorithms.EdgeDirections(faces[f]))
                    {
                        foreach (var (other, otherDirection) in edgeUses[edge])
                        {
                            if (other == f || sign[other] != 0)
                                continue;
                            // Consistent when sign[f] * direction == -sign[other] * otherDirection
                            sign[other] = -sign[f] * direction * otherDirection;
                            component[other] = componentCount;
                            queue.Enqueue(other);
                        }
                    }
                }
                componentCount++;
            }

            // Flip components whose enclosed volume is negative
            var componentVolume = new double[componentCount];
            for (int i = 0; i < faces.Count; i++)
                componentVolume[component[i]] += sign[i] * SignedVolumeContribution(faces[i]);

            for (int i = 0; i < faces.Count; i++)
            {
                int s = componentVolume[component[i]] < 0 ? -sign[i] : sign[i];
                result[i] = s > 0 ? GeometricOrientation.Forward : GeometricOrientation.Backward;
            }
            return result;
        }
    }
}
