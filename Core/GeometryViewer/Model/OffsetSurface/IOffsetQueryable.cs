using GeometryViewer.Model.Geometry;

namespace GeometryViewer.Model.OffsetSurface
{
    /// <summary>
    /// Tells how far the offset surfaces of a face lie from the face (e.g. the thickness of a wall on each side)
    /// </summary>
    public interface IOffsetQueryable
    {
        /// <summary>
        /// The offset distances of a face
        /// </summary>
        /// <returns>The distance against the face normal (inner, the negative side) and along the normal (outer, the positive
        /// side), both in model units and not negative</returns>
        (double inner, double outer) GetFaceOffset(Face face);
    }
}
