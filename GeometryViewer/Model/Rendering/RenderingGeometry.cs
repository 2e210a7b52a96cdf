using GeometryViewer.Model.Geometry;
using GeometryViewer.Plugins;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace GeometryViewer.Model.Rendering
{
    /// <summary>
    /// Stores four 3D-Geometry Controls for displaying the a GeometryModel
    /// </summary>
    public class RenderingGeometry
    {
        /// <summary>
        /// The GeometryModel that is being drawn
        /// </summary>
        public GeometryModel Model { get; private set; }

        /// <summary>
        /// The PointGeometryModel3D control to display the vertices
        /// </summary>
        public PointGeometryModel3D PointGeometry { get; private set; }

        /// <summary>
        /// The LineGeometryModel3D control to display the edges
        /// </summary>
        public LineGeometryModel3D LineGeometry { get; private set; }

        /// <summary>
        /// The MeshGeometryModel3D control to display the faces
        /// </summary>
        public MeshGeometryModel3D MeshGeometry { get; private set; }

        /// <summary>
        /// The MeshGeometryModel3D control to display the proxygeometries
        /// </summary>
        public MeshGeometryModel3D ProxyGeometry { get; private set; }

        /// <summary>
        /// Initialize a new Instance of a <see cref="RenderingGeometry"/>
        /// </summary>
        /// <param name="model">The GeometryModel displayed in these controls</param>
        /// <param name="pointGeometry">The PointGeometryModel3D control to display the vertices</param>
        /// <param name="lineGeometry">The LineGeometryModel3D control to display the edges</param>
        /// <param name="meshGeometry">The MeshGeometryModel3D control to display the faces</param>
        /// <param name="proxyGeometry">The MeshGeometryModel3D control to display the proxygeometries</param>
        public RenderingGeometry(GeometryModel model, PointGeometryModel3D pointGeometry,
                                 LineGeometryModel3D lineGeometry, MeshGeometryModel3D meshGeometry,
                                 MeshGeometryModel3D proxyGeometry)
        {
            // The controls are stored as given, without null checks. They cannot be replaced later
            // because the setters are private, so showing a model through other controls needs a
            // new instance. MeshGeometry and ProxyGeometry share a type, so swapping those two
            // arguments compiles but draws faces and proxy geometries in each other's control.
            this.Model = model;
            this.PointGeometry = pointGeometry;
            this.LineGeometry = lineGeometry;
            this.MeshGeometry = meshGeometry;
            this.ProxyGeometry = proxyGeometry;
        }
    }
}
