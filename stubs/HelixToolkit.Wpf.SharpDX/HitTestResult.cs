// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: results of hit tests.
using System;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// One intersection of a ray with a model.
    /// </summary>
    public class HitTestResult
    {
        /// <summary>Distance from the ray origin to the hit point (world space).</summary>
        public double Distance { get; set; }
        /// <summary>The hit point in world space.</summary>
        public Vector3 PointHit { get; set; }
        /// <summary>The surface normal at the hit point.</summary>
        public Vector3 NormalAtHit { get; set; }
        /// <summary>The model (element) that was hit.</summary>
        public object ModelHit { get; set; }
        public bool IsValid { get; set; }
        /// <summary>Extra data of the hit: the triangle, line or point number.</summary>
        public object Tag { get; set; }
        /// <summary>The indices of the hit triangle's corners, for mesh hits.</summary>
        public Tuple<int, int, int> TriangleIndices { get; set; }
        /// <summary>The geometry that was hit.</summary>
        public Geometry3D Geometry { get; set; }
    }

    /// <summary>
    /// One intersection of a ray with a line of a line geometry.
    /// </summary>
    public class LineHitTestResult : HitTestResult
    {
        /// <summary>Number of the line in the geometry.</summary>
        public int LineIndex { get; set; }
        /// <summary>Shortest distance between the ray and the line (world space).</summary>
        public double RayToLineDistance { get; set; }
        /// <summary>Parameter of the closest point along the ray direction.</summary>
        public double RayHitPointScalar { get; set; }
        /// <summary>Parameter (0..1) of the closest point along the line.</summary>
        public double LineHitPointScalar { get; set; }
    }
}
