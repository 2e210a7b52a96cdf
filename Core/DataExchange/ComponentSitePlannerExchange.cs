using ParameterStructure.SitePlanner;
using ParameterStructure.SitePlanner.ValueMapping;
using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Component = ParameterStructure.Component.Component;
using ComponentFactory = ParameterStructure.Component.ComponentFactory;

namespace SIMULTAN.DataExchange
{
    /// <summary>
    /// Handler for a change of the component links of several buildings
    /// </summary>
    public delegate void BuildingAssociationChangedEventHandler(object sender, IEnumerable<SitePlannerBuilding> affectedBuildings);

    /// <summary>
    /// Handler for a change of the component (or its parameters) linked to a building
    /// </summary>
    public delegate void BuildingComponentParameterChangedEventHandler(object sender, SitePlannerBuilding affectedBuilding);

    /// <summary>
    /// Connects the buildings of the site planner with components. A building can be linked to one component; the
    /// component gives the building its place in the value table of a value mapping (see <see cref="GetValueMappingIndex"/>).
    /// Changes of the links and of the linked components are announced, so that the value mapping can be redone.
    /// </summary>
    public class ComponentSitePlannerExchange
    {
        /// <summary>
        /// The site planner manager of the project
        /// </summary>
        public SitePlannerManager Manager { get; }

        /// <summary>
        /// The component manager of the project
        /// </summary>
        public ComponentFactory ComponentManager { get; }

        /// <summary>
        /// Raised when buildings were linked to components or unlinked
        /// </summary>
        public event BuildingAssociationChangedEventHandler BuildingAssociationChanged;

        /// <summary>
        /// Raised when the component linked to a building, or one of its parameters, changed
        /// </summary>
        public event BuildingComponentParameterChangedEventHandler BuildingComponentParamaterChanged;

        private Dictionary<SitePlannerBuilding, Component> associations = new Dictionary<SitePlannerBuilding, Component>();
        private Dictionary<object, List<SitePlannerBuilding>> watched = new Dictionary<object, List<SitePlannerBuilding>>();

        /// <summary>
        /// Creates a new exchange. Buildings of projects opened through the manager are connected with their components.
        /// </summary>
        /// <param name="componentManager">The component manager of the project</param>
        /// <param name="manager">The site planner manager of the project</param>
        public ComponentSitePlannerExchange(ComponentFactory componentManager, SitePlannerManager manager)
        {
            this.ComponentManager = componentManager;
            this.Manager = manager ?? throw new ArgumentNullException(nameof(manager));
            this.Manager.SitePlannerProjectOpened += this.Manager_SitePlannerProjectOpened;
            this.Manager.SitePlannerProjectClosing += this.Manager_SitePlannerProjectClosing;
        }

        #region Associations

        /// <summary>
        /// The component linked to a building, null when there is none
        /// </summary>
        public Component GetComponent(SitePlannerBuilding building)
        {
            if (building != null && this.associations.TryGetValue(building, out var component))
                return component;
            return null;
        }

        /// <summary>
        /// Links a building to a component, replacing an existing link
        /// </summary>
        public void AddBuildingComponentAssociation(SitePlannerBuilding building, Component component)
        {
            if (building == null)
                throw new ArgumentNullException(nameof(building));
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            this.Associate(building, component);
            this.BuildingAssociationChanged?.Invoke(this, new[] { building });
        }

        /// <summary>
        /// Removes the link of a building
        /// </summary>
        /// <returns>True when the building was linked</returns>
        public bool RemoveBuildingComponentAssociation(SitePlannerBuilding building)
        {
            if (building == null || !this.associations.ContainsKey(building))
                return false;

            this.Disassociate(building);
            building.AssociatedComponentId = -1;
            this.BuildingAssociationChanged?.Invoke(this, new[] { building });
            return true;
        }

        private void Associate(SitePlannerBuilding building, Component component)
        {
            this.Disassociate(building);
            this.associations[building] = component;
            building.AssociatedComponentId = component.ID.LocalId;

            this.Watch(component, building);
            foreach (var parameter in component.ContainedParameters.Values.Where(x => x != null))
                this.Watch(parameter, building);
        }

        private void Disassociate(SitePlannerBuilding building)
        {
            if (!this.associations.Remove(building))
                return;

            foreach (var key in this.watched.Keys.ToList())
            {
                var buildings = this.watched[key];
                buildings.Remove(building);
                if (buildings.Count == 0)
                {
                    ((INotifyPropertyChanged)key).PropertyChanged -= this.Watched_PropertyChanged;
                    this.watched.Remove(key);
                }
            }
        }

        private void Watch(INotifyPropertyChanged item, SitePlannerBuilding building)
        {
            if (!this.watched.TryGetValue(item, out var buildings))
            {
                buildings = new List<SitePlannerBuilding>();
                this.watched.Add(item, buildings);
                item.PropertyChanged += this.Watched_PropertyChanged;
            }
            if (!buildings.Contains(building))
                buildings.Add(building);
        }

        private void Watched_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.watched.TryGetValue(sender, out var buildings))
            {
                foreach (var building in buildings.ToList())
                    this.BuildingComponentParamaterChanged?.Invoke(this, building);
            }
        }

        private void Manager_SitePlannerProjectOpened(object sender, SitePlannerProject project)
        {
            var affected = new List<SitePlannerBuilding>();
            var components = this.ComponentManager == null ? new Dictionary<long, Component>() :
                this.ComponentManager.GetAllComponents().GroupBy(x => x.ID.LocalId).ToDictionary(x => x.Key, x => x.First());

            foreach (var building in project.Buildings)
            {
                if (building.AssociatedComponentId >= 0 && components.TryGetValue(building.AssociatedComponentId, out var component))
                {
                    this.Associate(building, component);
                    affected.Add(building);
                }
            }
            if (affected.Count > 0)
                this.BuildingAssociationChanged?.Invoke(this, affected);
        }

        private void Manager_SitePlannerProjectClosing(object sender, SitePlannerProject project)
        {
            foreach (var building in project.Buildings)
                this.Disassociate(building);
        }

        #endregion

        #region Value mapping

        /// <summary>
        /// The component index of a building for a value mapping: the linked component has a parameter that points
        /// into the value table of the mapping; the index is the row of that cell (<see cref="ComponentIndexUsage.LinkedColumn"/>)
        /// or its column (<see cref="ComponentIndexUsage.LinkedRow"/>).
        /// </summary>
        /// <param name="parameters">The value mapping</param>
        /// <returns>The index, -1 when the building has no linked component or none of its parameters points into the table</returns>
        public int GetValueMappingIndex(SitePlannerBuilding building, ValueMappingParameters parameters)
        {
            var component = this.GetComponent(building);
            if (component == null || parameters == null)
                return -1;

            var pointer = component.ContainedParameters.Values
                .Where(x => x != null)
                .Select(x => x.MultiValuePointer as MultiValueBigTable.MultiValueBigTablePointer)
                .FirstOrDefault(x => x != null && x.Table == parameters.ValueTable);
            if (pointer == null)
                return -1;

            return parameters.ComponentIndexUsage == ComponentIndexUsage.LinkedColumn ? pointer.Row : pointer.Column;
        }

        #endregion
    }
}
