using GeometryViewer.Model.Geometry;
using SharpDX;
using System;
using System.Collections.Generic;

namespace GeometryViewer.Algorithms.Converter
{
    /// <summary>
    /// Cache to sum up values for geometry conversion
    /// </summary>
    public class GeometryConversionCache<T>
    {
        /// <summary>
        /// Cache to store the triangulated positions for a given item
        /// </summary>
        internal Dictionary<T, (List<Vector3> vertices, List<int> indices, Vector3 normal)> TriangulationCache { get; private set; }

        /// <summary>
        /// Creates a new instance of the GeometryConversionCache
        /// </summary>
        public GeometryConversionCache()
        {
            this.TriangulationCache = new Dictionary<T, (List<Vector3> vertices, List<int> indices, Vector3 normal)>();
        }
    }
}
