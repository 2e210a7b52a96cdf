using ParameterStructure.SitePlanner;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Component = ParameterStructure.Component.Component;

namespace SitePlanner.ValueMapping
{
    /// <summary>
    /// Property editor entry that shows the component linked to a building and lets the user link another component
    /// or remove the link. The linked component gives the building its values for the value mapping.
    /// </summary>
    public class BuildingComponentControlVM : ServiceProviderVM
    {
        private readonly SitePlannerBuilding building;
        private readonly ComponentSitePlannerExchange sitePlannerCommunicator;

        private Component Component => sitePlannerCommunicator.GetComponent(building);

        /// <summary>
        /// The name of the linked component, empty when there is none
        /// </summary>
        public string ComponentName => Component?.Name ?? string.Empty;

        /// <summary>
        /// Lets the user choose a component and links it to the building
        /// </summary>
        public ICommand SelectComponentCommand { get; }

        /// <summary>
        /// Removes the link of the building
        /// </summary>
        public ICommand RemoveComponentCommand { get; }

        /// <summary>
        /// Creates the entry for a building
        /// </summary>
        /// <param name="servicesProvider">The services provider (provides <see cref="IComponentSelectionService"/>)</param>
        /// <param name="sitePlannerCommunicator">Keeps the links between buildings and components</param>
        public BuildingComponentControlVM(IServicesProvider servicesProvider, SitePlannerBuilding building, ComponentSitePlannerExchange sitePlannerCommunicator)
            : base(servicesProvider)
        {
            this.building = building;
            this.sitePlannerCommunicator = sitePlannerCommunicator;

            SelectComponentCommand = new LCommand(x => OnSelectComponent());
            RemoveComponentCommand = new LCommand(x => sitePlannerCommunicator.RemoveBuildingComponentAssociation(building), x => Component != null);

            sitePlannerCommunicator.BuildingAssociationChanged += SitePlannerCommunicator_BuildingAssociationChanged;
        }

        private void OnSelectComponent()
        {
            var selectionService = ServiceProvider.GetService<IComponentSelectionService>();
            if (selectionService == null)
                return;

            var component = selectionService.SelectComponent(new List<IFilter<Component>>(), Component);
            if (component != null)
                sitePlannerCommunicator.AddBuildingComponentAssociation(building, component);
        }

        private void SitePlannerCommunicator_BuildingAssociationChanged(object sender, IEnumerable<SitePlannerBuilding> affectedBuildings)
        {
            if (affectedBuildings.Contains(building))
                NotifyPropertyChanged(nameof(ComponentName));
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
                sitePlannerCommunicator.BuildingAssociationChanged -= SitePlannerCommunicator_BuildingAssociationChanged;
            base.Dispose(disposing);
        }
    }
}
