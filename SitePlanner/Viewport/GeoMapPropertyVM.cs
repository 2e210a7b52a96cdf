/*
 * Exposes one SitePlannerMap to the property editor, passing the elevation provider and the grid
 * cell size straight through to the map.
 */
using ParameterStructure.SitePlanner;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util.ElevationProvider;
using System.ComponentModel;

namespace SitePlanner.Viewport
{
    public class GeoMapPropertyVM : ViewModelBase
    {
        private SitePlannerMap map;

        /// <summary>
        /// The elevation provider of the provided map
        /// </summary>
        [DisplayName("SP_PROP_GEOMAP_ELEVATION")]
        [LogicalSortKey("A", "A")]
        [EditorTemplate("EditorTemplate_ElevationProvider", ResourcePath = "pack://application:,,,/SitePlanner;Component/PropertyEditor/SitePlannerEditorTemplates.xaml")]
        [Category("SP_PROP_MAP_CATEGORY_GENERAL")]
        public IBulkElevationProvider ElevationProvider
        {
            // No copy is kept here; the getter and setter act directly on the map's
            // ElevationProvider.
            get { return map.ElevationProvider; }
            set { map.ElevationProvider = value; }
        }

        /// <summary>
        /// The size of one cell of the current grid
        /// </summary>
        [DisplayName("SP_PROP_GEOMAP_GRID_SIZE")]
        [LogicalSortKey("A", "B")]
        [Category("SP_PROP_MAP_CATEGORY_GENERAL")]
        public int GridSize
        {
            get { return map.GridCellSize; }
            set
            {
                // The value is clamped to the range 1 to 1000 before it is stored: 0 becomes 1,
                // 5000 becomes 1000, and 250 is kept.
                int temp = value;
                if (temp < 1) temp = 1;
                if (temp > 1000) temp = 1000;

                map.GridCellSize = temp;
                // Notification is raised after clamping, so an out-of-range entry in the editor
                // snaps back to the stored value.
                NotifyPropertyChanged("GridSize");
            }
        }

        public IServicesProvider ServiceProvider;

        public GeoMapPropertyVM(SitePlannerMap map, IServicesProvider serviceProvider)
        {
            this.map = map;

            this.ServiceProvider = serviceProvider;
        }
    }
}
