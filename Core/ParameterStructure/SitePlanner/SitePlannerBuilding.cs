using SIMULTAN.Util;
using System.Windows.Media;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// A building of a site planner project: a geometry file placed on the site, optionally linked to a component
    /// that provides its values for value mapping
    /// </summary>
    public class SitePlannerBuilding : PropertyChangedBase
    {
        /// <summary>
        /// The id of the building, unique within its site planner manager
        /// </summary>
        public ulong ID { get; }

        /// <summary>
        /// The geometry file of the building
        /// </summary>
        public ResourceReference GeometryModelRes { get; }

        /// <summary>
        /// The name of the building: the name of its geometry file without extension
        /// </summary>
        public string Name => this.GeometryModelRes?.ResourceFile?.NameWithoutExtension ?? string.Empty;

        /// <summary>
        /// The colour of the building when it is not coloured by value mapping
        /// </summary>
        public Color CustomColor
        {
            get { return this.customColor; }
            set { this.SetProperty(ref this.customColor, value); }
        }
        private Color customColor = Colors.White;

        /// <summary>
        /// The local id of the linked component, -1 when no component is linked
        /// (see <see cref="SIMULTAN.DataExchange.ComponentSitePlannerExchange"/>)
        /// </summary>
        public long AssociatedComponentId
        {
            get { return this.associatedComponentId; }
            internal set { this.SetProperty(ref this.associatedComponentId, value); }
        }
        private long associatedComponentId = -1;

        /// <summary>
        /// Creates a new building
        /// </summary>
        /// <param name="id">The id (see <see cref="SitePlannerManager.GenerateUniqueBuildingID"/>)</param>
        /// <param name="geometryModelRes">The geometry file</param>
        public SitePlannerBuilding(ulong id, ResourceReference geometryModelRes)
        {
            this.ID = id;
            this.GeometryModelRes = geometryModelRes;
        }
    }
}
