using ParameterStructure.Assets;
using ParameterStructure.SitePlanner.ValueMapping;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// A site planner project: buildings and maps placed on a site, and the value mappings that colour the buildings.
    /// Stored in its own file.
    /// </summary>
    public class SitePlannerProject
    {
        /// <summary>
        /// The file the project is stored in
        /// </summary>
        public ResourceFileEntry SitePlannerFile { get; }

        public ObservableCollection<SitePlannerBuilding> Buildings { get; } = new ObservableCollection<SitePlannerBuilding>();

        public ObservableCollection<SitePlannerMap> Maps { get; } = new ObservableCollection<SitePlannerMap>();

        /// <summary>
        /// The value mappings
        /// </summary>
        public ValueMap ValueMap { get; } = new ValueMap();

        /// <summary>
        /// Creates an empty project
        /// </summary>
        /// <param name="sitePlannerFile">The file the project is stored in</param>
        public SitePlannerProject(ResourceFileEntry sitePlannerFile)
        {
            this.SitePlannerFile = sitePlannerFile;
        }

        /// <summary>
        /// True when a building with the given geometry file is part of the project
        /// </summary>
        public bool ContainsGeometryModel(ResourceFileEntry geometryFile)
        {
            return this.Buildings.Any(x => x.GeometryModelRes?.ResourceFile == geometryFile);
        }

        /// <summary>
        /// True when the given map file is part of the project
        /// </summary>
        public bool ContainsGeoMap(ResourceFileEntry geoMapFile)
        {
            return this.Maps.Any(x => x.GeoMapRes?.ResourceFile == geoMapFile);
        }
    }
}
