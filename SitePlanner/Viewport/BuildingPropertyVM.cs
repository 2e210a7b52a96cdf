/*
 * Exposes one SitePlannerBuilding to the property editor. The attributes supply localized
 * display-name and category keys, sort keys and editor templates, and each property reads from or
 * writes to the building directly.
 */
using ParameterStructure.SitePlanner;
using SIMULTAN.UI;

using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.DataExchange;
using System.ComponentModel;

namespace SitePlanner.Viewport
{
    public class BuildingPropertyVM : ServiceProviderVM
    {
        private SitePlannerBuilding building;

        /// <summary>
        /// The name of the geometry model of the provided building
        /// </summary>
        [DisplayName("SP_PROP_BUILDING_GEOMETRY_FILE")]
        [Category("SP_PROP_BUILDING_CATEGORY_GENERAL")]
        [LogicalSortKey("A", "A")]
        public string BuildingFile
        {
            // Read from the building's geometry resource on every access; nothing is cached, so a
            // renamed file shows up the next time the editor reads it.
            get { return building.GeometryModelRes.ResourceFile.Name; }
        }

        /// <summary>
        /// The color of the provided building
        /// </summary>
        [DisplayName("SP_PROP_BUILDING_COLOR")]
        [Category("SP_PROP_BUILDING_CATEGORY_GENERAL")]
        [LogicalSortKey("A", "B")]
        [EditorTemplate("EditorTemplate_ColorPicker", ResourcePath = "pack://application:,,,/SitePlanner;Component/PropertyEditor/SitePlannerEditorTemplates.xaml")]
        public System.Windows.Media.Color CustomColor
        {
            get { return building.CustomColor; }
            // The color is stored on the building itself, and the notification lets the editor
            // refresh its display.
            set { building.CustomColor = value; NotifyPropertyChanged("CustomColor"); }
        }

        [DisplayName("SP_PROP_BUILDING_COMPONENT")]
        [LogicalSortKey("A", "C")]
        [EditorTemplate("EditorTemplate_ValueFieldComponent", ResourcePath = "pack://application:,,,/SitePlanner;Component/PropertyEditor/SitePlannerEditorTemplates.xaml")]
        [Category("SP_PROP_BUILDING_CATEGORY_GENERAL")]
        public ValueMapping.BuildingComponentControlVM Component { get; private set; }

        public BuildingPropertyVM(SitePlannerBuilding building, IServicesProvider serviceProvider, ComponentSitePlannerExchange sitePlannerCommunicator) : base(serviceProvider)
        {
            this.building = building;

            // Built once per property view model; it receives the same building and exchange
            // object, so component changes made through it reach the shared building data.
            this.Component = new ValueMapping.BuildingComponentControlVM(ServiceProvider, building, sitePlannerCommunicator);
        }
    }
}
