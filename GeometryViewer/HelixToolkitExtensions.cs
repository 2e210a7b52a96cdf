using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using SIMULTAN.Util;
using System.Collections.Generic;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace GeometryViewer
{
    public static class HelixToolkitExtensions
    {
        /// <summary>
        /// Clamp limit for ToVector3NoInfOrNan, one tenth of float.MaxValue, so clamped coordinates
        /// stay finite with headroom for later arithmetic.
        /// </summary>
        private static readonly float CoordinateLimit = 3.4028235E+37f;

        /// <summary>
        /// Performs a HitTest against the mouse pointer's position and all the geometry's points.
        /// This differs from the HelixToolkit implementation in that it returns all intersections for points near the ray, measured by the hit thickness in screen space.
        /// </summary>        
        /// <param name="geometry">Points to hit test</param>
        /// <param name="context">RenderContext for Projection and View matrices</param>
        /// <param name="modelMatrix">Model matrix</param>
        /// <param name="rayWS">The ray to test against in world space</param>
        /// <param name="hitThickness">Point size+Margin for hit test. In screen space</param>
        /// <param name="hits">List of HitTestResults of the intersections in world space</param>
        /// <param name="originalSource">The originalSource the hit ray was cast against</param>
        /// <returns>Returns if any hits were found</returns>
        public static bool HitTestAllIntersections(this PointGeometry3D geometry, RenderContext context, SharpDX.Matrix modelMatrix, ref SharpDX.Ray rayWS, ref List<HitTestResult> hits, object originalSource, float hitThickness)
        {
            if (geometry == null)
            {
                throw new System.ArgumentNullException(string.Format(SIMULTAN.Lang.EXC_ARGUMENT_NULL, nameof(geometry)));
            }
            if (hits == null)
            {
                throw new System.ArgumentNullException(string.Format(SIMULTAN.Lang.EXC_ARGUMENT_NULL, nameof(hits)));
            }

            if (geometry.Positions == null)
                return false;

            // Points are clip-tested in clip space with this matrix, and the viewport matrix is
            // applied only to points that pass.
            var viewProjMatrix = modelMatrix * context.ViewMatrix * context.ProjectionMatrix;
            var viewportMatrix = context.ViewportMatrix;
            var screenViewProjMatrix = context.ViewMatrix * context.ProjectionMatrix * viewportMatrix;

            //get the click point in screen space
            Vector4 sp1 = new Vector4(rayWS.Position + rayWS.Direction, 1);
            Vector4 sp2 = new Vector4(rayWS.Position, 1);
            Vector4.Transform(ref sp1, ref screenViewProjMatrix, out sp1);
            Vector4.Transform(ref sp2, ref screenViewProjMatrix, out sp2);
            // Only the projection of Position + Direction is used as the click point; sp2 is
            // transformed but not read afterwards.
            Vector3 clickPoint = sp1.ToVector3();

            var pointHitThickness = hitThickness;

            int index = 0;
            foreach (var point in geometry.Positions)
            {
                var p = Vector4.Transform(new Vector4(point, 1), viewProjMatrix);
                //Clip test
                //Ref: https://docs.microsoft.com/en-us/windows/desktop/direct3d9/viewports-and-clipping#clip-testing-vertices
                if (!p.X.InRange(-p.W, p.W) || !p.Y.InRange(-p.W, p.W) || !p.Z.InRange(0, p.W))
                {
                    // Index is advanced even for clipped points so Tag always equals the point's
                    // position in Positions.
                    ++index;
                    continue;
                }
                var np = Vector4.Transform(p, viewportMatrix);
                var d = (np.ToVector3() - clickPoint);
                // The distance is measured in 3D screen space, so depth difference also counts;
                // with thickness 4 a point 3 pixels off in X and Y and 0 in depth (length about
                // 4.24) misses.
                if (d.Length() <= pointHitThickness)
                {
                    var result = new HitTestResult();
                    var wp = point;
                    // Hit point is reported in world space while the screen test used the
                    // untransformed model position.
                    var hp = Vector3.Transform(wp, modelMatrix);
                    result.Distance = (rayWS.Position - hp.ToVector3()).Length();
                    result.PointHit = hp.ToVector3();
                    result.ModelHit = originalSource;
                    result.IsValid = true;
                    // Tag carries the point index so callers can identify which vertex was hit.
                    result.Tag = index;
                    hits.Add(result);
                }
                ++index;
            }
            // Returns true when hits holds anything, including entries added before this call.
            return hits.Count > 0;
        }

        /// <summary>
        /// Performs a hittest against a given 3D mesh
        /// </summary>
        /// <returns>True if any hits were found</returns>
        public static bool HitTestAllIntersections(this MeshGeometry3D geometry, RenderContext context, SharpDX.Matrix modelMatrix, ref SharpDX.Ray rayWS, ref List<HitTestResult> hits, object originalSource)
        {
            // Empty or missing positions or indices yield no hits, so hits is left unchanged.
            if (geometry.Positions == null || geometry.Positions.Count == 0 || geometry.Indices == null || geometry.Indices.Count == 0)
                return false;

            var result = false;

            if (geometry.Octree != null)
            {
                // use octree
                result = geometry.Octree.HitTest(context, originalSource, geometry, modelMatrix, rayWS, ref hits);
            }
            else
            {
                // use boundbox
                var m = modelMatrix.Inverted();
                // Inverted yields a zero matrix for a singular model matrix; the ray cannot be
                // brought into model space then.
                if (m == Matrix.Zero)
                {
                    return false;
                }
                // The ray is moved into model space so it can be tested against the model-space
                // bound and triangles.
                var ray = new SharpDX.Ray(Vector3.TransformCoordinate(rayWS.Position, m), Vector3.TransformNormal(rayWS.Direction, m));
                var bound = geometry.Bound;
                if (ray.Intersects(ref bound))
                {
                    int i = 0;
                    foreach (var t in geometry.Triangles)
                    {
                        var p0 = t.P0; var p1 = t.P1; var p2 = t.P2;
                        float d;
                        // Intersections at distance zero or behind the ray origin are ignored.
                        if (SharpDX.Collision.RayIntersectsTriangle(ref ray, ref p0, ref p1, ref p2, out d) && d > 0)
                        {
                            var hit = new HitTestResult();
                            hit.IsValid = true;
                            hit.ModelHit = originalSource;
                            // The distance d is along the model-space ray, so the point is built
                            // there and then transformed back to world space.
                            var hp = Vector3.TransformCoordinate(ray.Position + ray.Direction * d, modelMatrix);
                            hit.PointHit = hp;
                            hit.Distance = (rayWS.Position - hp).Length();
                            var hp0 = Vector3.TransformCoordinate(p0, modelMatrix);
                            var hp1 = Vector3.TransformCoordinate(p1, modelMatrix);
                            var hp2 = Vector3.TransformCoordinate(p2, modelMatrix);
                            var normal = Vector3.Cross(hp1 - hp0, hp2 - hp0);
                            normal.Normalize();
                            hit.NormalAtHit = normal;
                            // Triangles are enumerated in index order, three indices each, so i
                            // stays aligned with Indices; Tag is the triangle number.
                            hit.TriangleIndices = new System.Tuple<int, int, int>(geometry.Indices[i], geometry.Indices[i + 1], geometry.Indices[i + 2]);
                            hit.Tag = i / 3;
                            hit.Geometry = geometry;
                            result = true;
                            hits.Add(hit);
                        }
                        i += 3;
                    }
                }
            }
            // Unlike the other overloads this returns only whether this geometry added hits.
            return result;
        }

        /// <summary>
        /// Performs a HitTest against the mouse pointer's position and all the viewport' lines.
        /// This differs from the HelixToolkit implementation in that it 
        /// P1) returns all intersections
        /// P2) HitThickness takes margins into account from the geometry
        /// </summary>        
        /// <param name="geometry">Lines to hit test</param>
        /// <param name="context">RenderContext for Projection and View matrices</param>
        /// <param name="modelMatrix">Model matrix</param>
        /// <param name="rayWS">The ray to test against in world space</param>
        /// <param name="hitTestThickness">LineThickness+Margin for hit test, in screen space</param>
        /// <param name="hits">List of HitTestResults of the intersections in world space</param>
        /// <param name="originalSource">The originalSource the hit ray was cast against</param>
        /// <returns>Returns if any hits were found</returns>
        public static bool HitTestAllIntersections(this LineGeometry3D geometry, RenderContext context, SharpDX.Matrix modelMatrix, ref SharpDX.Ray rayWS, ref List<HitTestResult> hits, object originalSource, float hitTestThickness)
        {
            if (geometry.Positions == null || geometry.Positions.Count == 0 || geometry.Indices == null || geometry.Indices.Count == 0)
                return false;
            int index = 0;
            foreach (var linePair in geometry.Lines)
            {
                var p0 = Vector3.TransformCoordinate(linePair.P0, modelMatrix);
                var p1 = Vector3.TransformCoordinate(linePair.P1, modelMatrix);
                // get line
                Vector3 rayPointOnLine, linePoint;
                float sc1, sc2;
                // Closest points between the ray and the world-space segment; sc1 and sc2 are
                // their parameters along ray and line.
                var rayToLineDistance = LineBuilder.GetRayToLineDistance(rayWS, p0, p1, out rayPointOnLine, out linePoint, out sc1, out sc2);
                var screenViewProjMatrix = context.ScreenViewProjectionMatrix;
                var scp1 = Vector3.TransformCoordinate(rayPointOnLine, screenViewProjMatrix);
                var scp2 = Vector3.TransformCoordinate(linePoint, screenViewProjMatrix);
                // Depth is dropped here, so only the 2D pixel gap is compared against the
                // thickness.
                var border = new Vector2(scp2.X - scp1.X, scp2.Y - scp1.Y);
                var d = border.Length();
                if (d <= hitTestThickness)
                {
                    var result = new LineHitTestResult()
                    {
                        PointHit = rayPointOnLine,
                        NormalAtHit = rayPointOnLine - linePoint,
                        Distance = (rayWS.Position - rayPointOnLine).Length(),
                        RayToLineDistance = rayToLineDistance,
                        ModelHit = originalSource,
                        IsValid = true,
                        Tag = index,
                        LineIndex = index,
                        TriangleIndices = null,
                        RayHitPointScalar = sc1,
                        LineHitPointScalar = sc2,
                        Geometry = geometry
                    };
                    hits.Add(result);
                }
                // Index counts every line, hit or not, so LineIndex matches the line's position in
                // Lines.
                ++index;
            }
            // Also true if hits already held results from earlier calls.
            return hits.Count > 0;
        }

        /// <summary>
        /// Converts a position to a <see cref="Vector3"/>. Ensures that if the position contains infinite or too large values,
        /// those values are clamped to a large finite value, and NaN values are replaced by 0.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static Vector3 ToVector3NoInfOrNan(this Point3D point)
        {
            Vector3 converted = point.ToVector3();
            // Both infinities and values above the limit are set to the (positive) limit; finite
            // values below it, however negative, pass through unchanged.
            if (float.IsInfinity(converted.X) || converted.X > CoordinateLimit) converted.X = CoordinateLimit;
            // NaN becomes 0 so later bound and matrix computations stay defined.
            if (float.IsNaN(converted.X)) converted.X = 0;

            if (float.IsInfinity(converted.Y) || converted.Y > CoordinateLimit) converted.Y = CoordinateLimit;
            if (float.IsNaN(converted.Y)) converted.Y = 0;

            if (float.IsInfinity(converted.Z) || converted.Z > CoordinateLimit) converted.Z = CoordinateLimit;
            if (float.IsNaN(converted.Z)) converted.Z = 0;

            return converted;
        }
    }
}
