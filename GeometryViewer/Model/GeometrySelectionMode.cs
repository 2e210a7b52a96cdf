/*
 * Geometry levels that a selection can target, from volumes down to vertices.
 */
namespace GeometryViewer.Model
{
    public enum GeometrySelectionMode
    {
        Volumes,
        Faces,
        Edges,
        Vertices,
    }
}
