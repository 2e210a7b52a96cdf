using HelixToolkit.Wpf.SharpDX;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// The mesh model used for the faces of the geometry in the viewport. Its DataContext holds one entry per
    /// triangle (see <see cref="Algorithms.Converter.GeometryToMeshConverter"/>), so a hit triangle index maps
    /// back to the face it belongs to.
    /// </summary>
    public class CustomMeshModel3D : MeshGeometryModel3D
    {
    }
}
