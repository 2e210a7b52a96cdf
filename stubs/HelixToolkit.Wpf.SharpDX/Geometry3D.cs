// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: geometry data (positions, indices, colours) with
// bounds and ray hit tests computed from it.
using System;
using System.Collections.Generic;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// Vertex data of a model. The lists are kept as given; assigning a list replaces it.
    /// </summary>
    public abstract class Geometry3D
    {
        public Vector3Collection Positions { get; set; }
        public IntCollection Indices { get; set; }
        public Color4Collection Colors { get; set; }
        /// <summary>Marks geometry that changes often (a hint for the renderer).</summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// The axis-aligned box around all positions, computed from the current positions (empty box without any).
        /// </summary>
        public BoundingBox Bound
        {
            get
            {
                if (Positions == null || Positions.Count == 0)
                    return new BoundingBox();
                return BoundingBox.FromPoints(Positions.ToArray());
            }
        }

        /// <summary>
        /// Tests the ray (world space) against this geometry placed with modelMatrix and adds the nearest hit to hits.
        /// hitThickness is the pick distance in screen pixels for lines and points.
        /// </summary>
        public abstract bool HitTest(RenderContext context, Matrix modelMatrix, ref Ray rayWS, ref List<HitTestResult> hits,
            object originalSource, float hitThickness);
    }

    /// <summary>
    /// A spatial index that speeds up hit tests of large meshes.
    /// </summary>
    public interface IOctree
    {
        bool HitTest(RenderContext context, object model, Geometry3D geometry, Matrix modelMatrix, Ray rayWS, ref List<HitTestResult> hits);
    }

    /// <summary>
    /// A triangle mesh: every three indices form one triangle.
    /// </summary>
    public class MeshGeometry3D : Geometry3D
    {
        /// <summary>Three corners of a mesh triangle.</summary>
        public struct Triangle
        {
            public Vector3 P0;
            public Vector3 P1;
            public Vector3 P2;
        }

        public Vector3Collection Normals { get; set; }
        public Vector2Collection TextureCoordinates { get; set; }

        /// <summary>
        /// The spatial index of the mesh. The stand-in builds none (null), so hit tests go through the triangles.
        /// </summary>
        public IOctree Octree { get { return null; } }

        /// <summary>The triangles in index order.</summary>
        public IEnumerable<Triangle> Triangles
        {
            get
            {
                if (Positions == null || Indices == null)
                    yield break;
                for (int i = 0; i + 2 < Indices.Count; i += 3)
                    yield return new Triangle { P0 = Positions[Indices[i]], P1 = Positions[Indices[i + 1]], P2 = Positions[Indices[i + 2]] };
            }
        }

        /// <summary>
        /// Adds the nearest triangle in front of the ray origin (hitThickness is not used for meshes).
        /// </summary>
        public override bool HitTest(RenderContext context, Matrix modelMatrix, ref Ray rayWS, ref List<HitTestResult> hits,
            object originalSource, float hitThickness)
        {
            if (Positions == null || Indices == null)
                return false;
            Matrix inverse = modelMatrix.Inverted();
            if (inverse == Matrix.Zero)
                return false;
            var ray = new Ray(Vector3.TransformCoordinate(rayWS.Position, inverse), Vector3.TransformNormal(rayWS.Direction, inverse));

            HitTestResult nearest = null;
            int index = 0;
            foreach (var t in Triangles)
            {
                var p0 = t.P0; var p1 = t.P1; var p2 = t.P2;
                if (Collision.RayIntersectsTriangle(ref ray, ref p0, ref p1, ref p2, out float d) && d > 0)
                {
                    var point = Vector3.TransformCoordinate(ray.Position + ray.Direction * d, modelMatrix);
                    double distance = (rayWS.Position - point).Length();
                    if (nearest == null || distance < nearest.Distance)
                    {
                        var normal = Vector3.Cross(Vector3.TransformCoordinate(p1, modelMatrix) - Vector3.TransformCoordinate(p0, modelMatrix),
                                                   Vector3.TransformCoordinate(p2, modelMatrix) - Vector3.TransformCoordinate(p0, modelMatrix));
                        normal.Normalize();
                        nearest = new HitTestResult
                        {
                            Distance = distance,
                            PointHit = point,
                            NormalAtHit = normal,
                            ModelHit = originalSource,
                            IsValid = true,
                            Tag = index,
                            TriangleIndices = Tuple.Create(Indices[index * 3], Indices[index * 3 + 1], Indices[index * 3 + 2]),
                            Geometry = this,
                        };
                    }
                }
                index++;
            }
            if (nearest == null)
                return false;
            hits.Add(nearest);
            return true;
        }
    }

    /// <summary>
    /// Lines: every two indices form one line.
    /// </summary>
    public class LineGeometry3D : Geometry3D
    {
        /// <summary>Both ends of a line.</summary>
        public struct Line
        {
            public Vector3 P0;
            public Vector3 P1;
        }

        /// <summary>The lines in index order.</summary>
        public IEnumerable<Line> Lines
        {
            get
            {
                if (Positions == null || Indices == null)
                    yield break;
                for (int i = 0; i + 1 < Indices.Count; i += 2)
                    yield return new Line { P0 = Positions[Indices[i]], P1 = Positions[Indices[i + 1]] };
            }
        }

        /// <summary>
        /// Adds the line nearest to the ray origin among those that pass within hitThickness screen pixels of the ray.
        /// Tag and LineIndex hold the line's number.
        /// </summary>
        public override bool HitTest(RenderContext context, Matrix modelMatrix, ref Ray rayWS, ref List<HitTestResult> hits,
            object originalSource, float hitThickness)
        {
            var screen = context.ScreenViewProjectionMatrix;
            LineHitTestResult nearest = null;
            int index = 0;
            foreach (var line in Lines)
            {
                var p0 = Vector3.TransformCoordinate(line.P0, modelMatrix);
                var p1 = Vector3.TransformCoordinate(line.P1, modelMatrix);
                float rayToLine = LineBuilder.GetRayToLineDistance(rayWS, p0, p1, out Vector3 onRay, out Vector3 onLine, out float sc, out float tc);
                var s0 = Vector3.TransformCoordinate(onRay, screen);
                var s1 = Vector3.TransformCoordinate(onLine, screen);
                if (new Vector2(s1.X - s0.X, s1.Y - s0.Y).Length() <= hitThickness)
                {
                    double distance = (rayWS.Position - onRay).Length();
                    if (nearest == null || distance < nearest.Distance)
                        nearest = new LineHitTestResult
                        {
                            Distance = distance,
                            PointHit = onRay,
                            NormalAtHit = onRay - onLine,
                            RayToLineDistance = rayToLine,
                            RayHitPointScalar = sc,
                            LineHitPointScalar = tc,
                            ModelHit = originalSource,
                            IsValid = true,
                            Tag = index,
                            LineIndex = index,
                            Geometry = this,
                        };
                }
                index++;
            }
            if (nearest == null)
                return false;
            hits.Add(nearest);
            return true;
        }
    }

    /// <summary>
    /// Points: every position is one point.
    /// </summary>
    public class PointGeometry3D : Geometry3D
    {
        /// <summary>
        /// Adds the point whose screen position is nearest to the ray's, if it is within hitThickness pixels.
        /// Tag holds the point's number.
        /// </summary>
        public override bool HitTest(RenderContext context, Matrix modelMatrix, ref Ray rayWS, ref List<HitTestResult> hits,
            object originalSource, float hitThickness)
        {
            if (Positions == null)
                return false;
            var screen = context.ScreenViewProjectionMatrix;
            var click = Vector3.TransformCoordinate(rayWS.Position + rayWS.Direction, screen);
            HitTestResult nearest = null;
            float nearestPixels = float.MaxValue;
            for (int i = 0; i < Positions.Count; i++)
            {
                var world = Vector3.TransformCoordinate(Positions[i], modelMatrix);
                if (Vector3.Dot(world - rayWS.Position, rayWS.Direction) <= 0)
                    continue;
                var s = Vector3.TransformCoordinate(world, screen);
                float pixels = new Vector2(s.X - click.X, s.Y - click.Y).Length();
                if (pixels <= hitThickness && pixels < nearestPixels)
                {
                    nearestPixels = pixels;
                    nearest = new HitTestResult
                    {
                        Distance = (rayWS.Position - world).Length(),
                        PointHit = world,
                        ModelHit = originalSource,
                        IsValid = true,
                        Tag = i,
                        Geometry = this,
                    };
                }
            }
            if (nearest == null)
                return false;
            hits.Add(nearest);
            return true;
        }
    }
}
