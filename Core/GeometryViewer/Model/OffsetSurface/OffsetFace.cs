using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Model.OffsetSurface
{
    /// <summary>
    /// The offset surface of one side of a face: the face moved by its offset distance, with its corners cut against the offset
    /// surfaces of the neighboring faces
    /// </summary>
    public class OffsetFace
    {
        public Face Face { get; }

        /// <summary>
        /// The side: POS along the face normal, NEG against it
        /// </summary>
        public GeometricOrientation Orientation { get; }

        /// <summary>
        /// The boundary of the offset surface (one point per boundary vertex of the face, in loop order)
        /// </summary>
        public List<Point3D> Boundary { get; } = new List<Point3D>();

        /// <summary>
        /// The holes of the offset surface, one point per vertex of each hole of the face
        /// </summary>
        public Dictionary<EdgeLoop, List<Point3D>> Openings { get; } = new Dictionary<EdgeLoop, List<Point3D>>();

        /// <summary>
        /// Quads (four points in order) that close the gap between both offset surfaces along free edges of the face
        /// </summary>
        public List<Point3D[]> AdditionalQuads { get; } = new List<Point3D[]>();

        /// <summary>
        /// Line segments (two consecutive points each) between both offset surfaces at the ends of free edges
        /// </summary>
        public List<Point3D> AdditionalEdges { get; } = new List<Point3D>();

        /// <summary>
        /// Creates an empty offset face
        /// </summary>
        /// <param name="orientation">The side</param>
        public OffsetFace(Face face, GeometricOrientation orientation)
        {
            this.Face = face;
            this.Orientation = orientation;
        }
    }
}
