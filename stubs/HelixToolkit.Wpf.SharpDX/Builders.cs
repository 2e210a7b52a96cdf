// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: builders that assemble mesh and line geometry.
using System;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// Collects quads into a triangle mesh.
    /// </summary>
    public class MeshBuilder
    {
        private readonly Vector3Collection positions = new Vector3Collection();
        private readonly IntCollection indices = new IntCollection();
        private readonly Vector3Collection normals;
        private readonly Vector2Collection textureCoordinates;

        /// <param name="generateNormals">Store a normal for each vertex.</param>
        /// <param name="generateTexCoords">Store the texture coordinates that are passed in.</param>
        /// <param name="tangentSpace">Tangents are not kept by the stand-in.</param>
        public MeshBuilder(bool generateNormals = true, bool generateTexCoords = true, bool tangentSpace = false)
        {
            if (generateNormals)
                normals = new Vector3Collection();
            if (generateTexCoords)
                textureCoordinates = new Vector2Collection();
        }

        /// <summary>
        /// Adds the quad p0 p1 p2 p3 (counter-clockwise seen from the front) as the triangles p0 p1 p2 and p2 p3 p0.
        /// </summary>
        public void AddQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3)
        {
            int first = positions.Count;
            positions.Add(p0);
            positions.Add(p1);
            positions.Add(p2);
            positions.Add(p3);
            if (normals != null)
            {
                var normal = Vector3.Cross(p1 - p0, p2 - p0);
                if (normal.LengthSquared() == 0)
                    normal = Vector3.Cross(p2 - p0, p3 - p0);
                normal.Normalize();
                for (int i = 0; i < 4; i++)
                    normals.Add(normal);
            }
            if (textureCoordinates != null)
            {
                textureCoordinates.Add(uv0);
                textureCoordinates.Add(uv1);
                textureCoordinates.Add(uv2);
                textureCoordinates.Add(uv3);
            }
            indices.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 3, first });
        }

        /// <summary>The mesh built so far.</summary>
        public MeshGeometry3D ToMeshGeometry3D()
        {
            return new MeshGeometry3D
            {
                Positions = new Vector3Collection(positions),
                Indices = new IntCollection(indices),
                Normals = normals != null ? new Vector3Collection(normals) : null,
                TextureCoordinates = textureCoordinates != null ? new Vector2Collection(textureCoordinates) : null,
            };
        }
    }

    /// <summary>
    /// Collects lines into a line geometry.
    /// </summary>
    public class LineBuilder
    {
        private readonly Vector3Collection positions = new Vector3Collection();
        private readonly IntCollection indices = new IntCollection();

        public void AddLine(Vector3 p0, Vector3 p1)
        {
            indices.Add(positions.Count);
            positions.Add(p0);
            indices.Add(positions.Count);
            positions.Add(p1);
        }

        /// <summary>The lines built so far.</summary>
        public LineGeometry3D ToLineGeometry3D()
        {
            return new LineGeometry3D { Positions = new Vector3Collection(positions), Indices = new IntCollection(indices) };
        }

        /// <summary>
        /// The closest points between a ray (from its origin on) and the segment t0-t1.
        /// </summary>
        /// <param name="sp">Closest point on the ray.</param>
        /// <param name="tp">Closest point on the segment.</param>
        /// <param name="sc">sp = ray.Position + sc * ray.Direction (sc &gt;= 0).</param>
        /// <param name="tc">tp = t0 + tc * (t1 - t0) (0 &lt;= tc &lt;= 1).</param>
        /// <returns>The distance between sp and tp.</returns>
        public static float GetRayToLineDistance(Ray ray, Vector3 t0, Vector3 t1, out Vector3 sp, out Vector3 tp, out float sc, out float tc)
        {
            var u = ray.Direction;
            var v = t1 - t0;
            var w = ray.Position - t0;
            float a = Vector3.Dot(u, u), b = Vector3.Dot(u, v), c = Vector3.Dot(v, v);
            float d = Vector3.Dot(u, w), e = Vector3.Dot(v, w);
            const float eps = 1e-12f;

            if (c <= eps)
            {
                // The segment is a point.
                tc = 0;
                sc = a > eps ? Math.Max(0, -d / a) : 0;
            }
            else
            {
                float denominator = a * c - b * b;
                sc = denominator > eps ? Math.Max(0, (b * e - c * d) / denominator) : 0;
                tc = (b * sc + e) / c;
                if (tc < 0)
                {
                    tc = 0;
                    sc = a > eps ? Math.Max(0, -d / a) : 0;
                }
                else if (tc > 1)
                {
                    tc = 1;
                    sc = a > eps ? Math.Max(0, (b - d) / a) : 0;
                }
            }
            sp = ray.Position + sc * u;
            tp = t0 + tc * v;
            return (sp - tp).Length();
        }
    }
}
