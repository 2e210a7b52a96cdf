/*
 * Pairs a SitePlannerMap with a Helix mesh model. Map is fixed at construction, while Mesh stays
 * settable.
 */
using ParameterStructure.SitePlanner;

namespace SitePlanner.Viewport
{
    public class GeoMapVM
    {
        public ParameterStructure.SitePlanner.SitePlannerMap Map
        {
            get; private set;
        }

        public HelixToolkit.Wpf.SharpDX.MeshGeometryModel3D Mesh
        {
            get;
            set;
        }

        public GeoMapVM(ParameterStructure.SitePlanner.SitePlannerMap map, HelixToolkit.Wpf.SharpDX.MeshGeometryModel3D mesh)
        {
            this.Map = map;
            this.Mesh = mesh;
        }
    }
}
