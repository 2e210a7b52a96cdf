using SIMULTAN.Util;
using SIMULTAN.Util.ElevationProvider;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// A geo-referenced map placed in a site planner project, with the elevation provider that gives the terrain heights
    /// </summary>
    public class SitePlannerMap : PropertyChangedBase
    {
        /// <summary>
        /// The map file (a <see cref="GeoMap"/>)
        /// </summary>
        public ResourceReference GeoMapRes { get; }

        /// <summary>
        /// The short type name of the elevation provider, empty when the map has none. Kept when the provider
        /// itself is not available.
        /// </summary>
        public string ElevationProviderTypeName
        {
            get { return this.elevationProviderTypeName; }
            set
            {
                if (this.elevationProviderTypeName != value)
                {
                    this.elevationProviderTypeName = value ?? string.Empty;
                    this.NotifyPropertyChanged(nameof(ElevationProviderTypeName));
                }
            }
        }
        private string elevationProviderTypeName = string.Empty;

        /// <summary>
        /// The elevation provider; setting it also sets <see cref="ElevationProviderTypeName"/> (except to null,
        /// which keeps the name of a provider that could not be found)
        /// </summary>
        public IBulkElevationProvider ElevationProvider
        {
            get { return this.elevationProvider; }
            set
            {
                if (this.elevationProvider != value)
                {
                    this.elevationProvider = value;
                    if (value != null)
                        this.ElevationProviderTypeName = value.GetType().Name;
                    this.NotifyPropertyChanged(nameof(ElevationProvider));
                }
            }
        }
        private IBulkElevationProvider elevationProvider;

        /// <summary>
        /// The size of one cell of the terrain grid
        /// </summary>
        public int GridCellSize
        {
            get { return this.gridCellSize; }
            set { this.SetProperty(ref this.gridCellSize, value); }
        }
        private int gridCellSize = 100;

        /// <summary>
        /// Creates a new map entry
        /// </summary>
        /// <param name="geoMapRes">The map file</param>
        public SitePlannerMap(ResourceReference geoMapRes)
        {
            this.GeoMapRes = geoMapRes;
        }
    }
}
