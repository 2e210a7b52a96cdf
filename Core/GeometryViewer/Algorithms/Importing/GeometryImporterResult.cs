using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Importing
{
    /// <summary>
    /// A triangle mesh read by an <see cref="IGeometryImporter"/>: positions with one normal each and three indices per triangle
    /// </summary>
    public class GeometryImporterResult
    {
        /// <summary>
        /// The positions
        /// </summary>
        public List<Point3D> Vertices { get; } = new List<Point3D>();

        /// <summary>
        /// One normal per position
        /// </summary>
        public List<Vector3D> Normals { get; } = new List<Vector3D>();

        /// <summary>
        /// Three indices into <see cref="Vertices"/> per triangle
        /// </summary>
        public List<int> Indices { get; } = new List<int>();
    }
}
