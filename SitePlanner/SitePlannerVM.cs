/*
 * Drives a dockable site planner tab for one SitePlannerProject. It owns a viewport view model and
 * keeps a sorted, search-filtered list of building view models in step with the project's building
 * collection. Commands and dropped resources become added or removed buildings (.simgeo) and geo
 * maps (.gmdxf). Selection flows both ways: picking from the search list sets the viewport's
 * selected building, and a viewport selection change marks the matching list entry and rewrites
 * the search text. Events from the exchange object trigger value mapping on the affected
 * buildings, and Dispose removes the subscriptions made in the constructor and closes the project.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.DataExchange;
using SIMULTAN.Util.ElevationProvider;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SitePlanner.ValueMapping;
using SitePlanner.Viewport;
using Microsoft.Win32;
using ParameterStructure.SitePlanner;
using ParameterStructure.Assets;
using System.Collections.Specialized;
using System.Windows.Data;
using CM = SIMULTAN.UI;

namespace SitePlanner
{
    [ContextRibbonGroup("PART_Contextual_SitePlanner")]
    public class SitePlannerVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Text the building list is filtered by; it starts as a localized string rather than empty
        /// and is overwritten whenever the viewport selection changes.
        /// </summary>
        private string buildingSearchText = SIMULTAN.Lang.SP_SEARCHBOX_EMPTY;

        private bool isBuildingSearchPopupOpen;

        /// <summary>
        /// View models for the project's buildings; filled in the constructor and then kept in step
        /// with SitePlannerProject.Buildings through SitePlannerBuildings_CollectionChanged.
        /// </summary>
        private ObservableCollection<SitePlannerBuildingVM> sitePlannerBuildingVMs;

        /// <summary>
        /// Default collection view of SitePlannerBuildingVMs, sorted by name and filtered by
        /// BuildingCollectionViewFilter.
        /// </summary>
        private ICollectionView buildingCollectionView;

        public SitePlannerViewportWidgetVM ViewportVM { get; private set; }

        public SitePlannerProject SitePlannerProject { get; private set; }

        public SitePlannerManager SitePlannerManager
        {
            get
            {
                // Read through the exchange object on every access rather than stored, so it
                // always matches the current exchange's manager.
                return SitePlannerCommunicator.Manager;
            }
        }

        public ComponentSitePlannerExchange SitePlannerCommunicator { get; private set; }

        public string BuildingSearchText
        {
            get
            {
                return buildingSearchText;
            }
            set
            {
                // Every assignment, even of identical text, notifies and refreshes the view so the
                // filter runs again against the new text.
                buildingSearchText = value;
                NotifyPropertyChanged("BuildingSearchText");
                BuildingCollectionView.Refresh();
            }
        }

        public bool IsBuildingSearchPopupOpen
        {
            get
            {
                return isBuildingSearchPopupOpen;
            }
            set
            {
                // Notification is raised only on a real change, so setting the same value twice
                // does not re-trigger bindings.
                if (isBuildingSearchPopupOpen != value)
                {
                    isBuildingSearchPopupOpen = value;
                    NotifyPropertyChanged("IsBuildingSearchPopupOpen");
                }
            }
        }

        public ObservableCollection<SitePlannerBuildingVM> SitePlannerBuildingVMs
        {
            get
            {
                return sitePlannerBuildingVMs;
            }
            private set
            {
                sitePlannerBuildingVMs = value;
                NotifyPropertyChanged("SitePlannerBuildingVMs");
            }
        }

        public ICollectionView BuildingCollectionView
        {
            get
            {
                return buildingCollectionView;
            }
            private set
            {
                buildingCollectionView = value;
                NotifyPropertyChanged("BuildingCollectionView");
            }
        }

        #region Commands

        public ICommand AddGeometryCommand { get; private set; }

        public ICommand LoadGeoMapCommand { get; private set; }

        public ICommand RemoveCommand { get; private set; }

        public ICommand OpenValueMappingToolCommand { get; private set; }

        public ICommand ZoomToSelectionCommand { get; private set; }

        #endregion

        /// <summary>
        /// Setup order matters: the project must be assigned before elevation providers are loaded,
        /// and the building list and its view are built last, after all event subscriptions are in
        /// place.
        /// </summary>
        public SitePlannerVM(IServicesProvider servicesProvider, SitePlannerProject spProject, ComponentSitePlannerExchange sitePlannerCommunicator, IComponentGeometryExchange geometryCommunicator)
            : base("SitePlannerVM", servicesProvider)
        {
            // The title has the form "SP_TITLE - file name" and is rebuilt the same way whenever
            // the site planner file raises a property change.
            Title = string.Format("{0} - {1}", SIMULTAN.Lang.SP_TITLE, spProject.SitePlannerFile.Name);

            this.SitePlannerProject = spProject;
            this.SitePlannerCommunicator = sitePlannerCommunicator;

            //Try to get the elevation providers
            LoadElevationProviders();

            AddGeometryCommand = new LCommand(x => OnAddGeometryCommand());
            LoadGeoMapCommand = new LCommand(x => OnAddGeoMapCommand());
            RemoveCommand = new LCommand(x => OnRemoveCommand());
            OpenValueMappingToolCommand = new LCommand(x => OnOpenValueMappingTool());
            ZoomToSelectionCommand = new LCommand(x => OnZoomToSelection());

            // The viewport works on the same project and exchange objects as this view model, so
            // selections and value mapping affect shared data.
            ViewportVM = new SitePlannerViewportWidgetVM(servicesProvider, SitePlannerProject, SitePlannerCommunicator, geometryCommunicator);
            ViewportVM.PropertyChanged += ViewportVM_PropertyChanged;

            SitePlannerProject.SitePlannerFile.PropertyChanged += SitePlannerFile_PropertyChanged;

            // Listens to its own property changes so the viewport is synchronized each time the
            // tab becomes active.
            this.PropertyChanged += SitePlannerVM_PropertyChanged;

            #region Communicator

            SitePlannerCommunicator.BuildingAssociationChanged += SitePlannerCommunicator_BuildingAssociationChanged;
            SitePlannerCommunicator.BuildingComponentParamaterChanged += SitePlannerCommunicator_BuildingComponentParamaterChanged;

            #endregion

            // Only buildings whose geometry resource exists get a view model here; later additions
            // and removals are forwarded by SitePlannerBuildings_CollectionChanged.
            SitePlannerBuildingVMs = SitePlannerProject.Buildings.Where(x => x.GeometryModelRes.Exists).Select(x => new SitePlannerBuildingVM(x)).ToObservableCollection();
            SitePlannerProject.Buildings.CollectionChanged += SitePlannerBuildings_CollectionChanged;

            // Uses the WPF default view, so any binding to the collection itself shares this sort
            // and filter. The sort path is the Name property, resolved on each
            // SitePlannerBuildingVM item.
            ListCollectionView view = CollectionViewSource.GetDefaultView(SitePlannerBuildingVMs) as ListCollectionView;
            view.SortDescriptions.Add(new SortDescription(nameof(ParameterStructure.SitePlanner.SitePlannerBuilding.Name), ListSortDirection.Ascending));
            view.Filter = BuildingCollectionViewFilter;
            BuildingCollectionView = view;
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only once. The viewport is released first, then the event handlers are
            // detached, the project is closed in the manager, and finally the property editor is
            // cleared.
            if (!IsDisposed)
            {
                // dispose managed state (managed objects).
                ViewportVM.DisposeViewport();

                SitePlannerProject.SitePlannerFile.PropertyChanged -= SitePlannerFile_PropertyChanged;
                SitePlannerProject.Buildings.CollectionChanged -= SitePlannerBuildings_CollectionChanged;
                SitePlannerCommunicator.BuildingAssociationChanged -= SitePlannerCommunicator_BuildingAssociationChanged;
                SitePlannerCommunicator.BuildingComponentParamaterChanged -= SitePlannerCommunicator_BuildingComponentParamaterChanged;

                SitePlannerManager.CloseSitePlannerProject(SitePlannerProject);

                var propService = this.ServiceProvider.GetService<IPropertyEditorService>();
                if (propService.Items != null)
                {
                    // The editor is cleared only when every item carries the site planner key, so
                    // items placed there by other tools survive; an empty item list also passes
                    // this check.
                    if (propService.Items.All(x => x.Key.Equals(SitePlannerViewportWidgetVM.SITEPLANNER_KEY)))
                        propService.ClearItems();
                }
            }

            base.Dispose(disposing);
        }

        public override void OnTabSelected()
        {
            // When the property editor holds only site planner items (or none, since All on an
            // empty sequence is true), the viewport rebuilds its property items. If it holds items
            // from another source, the viewport selection is cleared instead.
            var propService = this.ServiceProvider.GetService<IPropertyEditorService>();
            if (propService.Items != null)
            {
                if (propService.Items.All(x => x.Key.Equals(SitePlannerViewportWidgetVM.SITEPLANNER_KEY)))
                {
                    ViewportVM.CreatePropertyItems();
                    return;
                }
            }

            if (propService.Items != null && propService.Items.Count > 0)
            {
                ViewportVM.SelectedBuilding = null;
            }
        }

        private void SitePlannerFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Title = string.Format("{0} - {1}", SIMULTAN.Lang.SP_TITLE, SitePlannerProject.SitePlannerFile.Name);
        }

        private void SitePlannerBuildings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Applies the project collection's add, remove and reset changes to
            // SitePlannerBuildingVMs, wrapping each new building in a new SitePlannerBuildingVM.
            CollectionExtensions.HandleCollectionChanged<SitePlannerBuilding, SitePlannerBuildingVM>(e, SitePlannerBuildingVMs, x => new SitePlannerBuildingVM(x));
        }

        private bool BuildingCollectionViewFilter(object obj)
        {
            var BuildingVM = obj as SitePlannerBuildingVM;
            // Case-insensitive substring match: a building named "Tower A" passes for search text
            // "tower" or "r a". Empty search text passes every building.
            return BuildingVM.Name.ToLower().Contains(BuildingSearchText.ToLower());
        }

        #region Building Box/Visibility

        /// <summary>
        /// Select a building via search box
        /// </summary>
        /// <param name="buildingVM"></param>
        public void SelectBuilding(SitePlannerBuildingVM buildingVM)
        {
            // A null view model clears the viewport selection; the zoom is then applied to
            // whatever is selected.
            ViewportVM.SelectedBuilding = buildingVM?.Building;
            ViewportVM.ZoomToSelection();
        }

        private void ViewportVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // if the building in viewport vm changes, update the text box to the corresponding text
            if (e.PropertyName == nameof(SitePlannerViewportWidgetVM.SelectedBuilding))
            {
                // Exactly the entry whose building is the new selection becomes selected, and all
                // others are deselected. Writing its name into the search text refreshes the
                // filter, so the list narrows to names containing that text.
                foreach (var item in SitePlannerBuildingVMs)
                {
                    if (item.Building == ViewportVM.SelectedBuilding)
                    {
                        item.IsSelected = true;
                        BuildingSearchText = item.Name;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }

                // With no selection the search text becomes empty, which lets the filter show
                // every building again.
                if (ViewportVM.SelectedBuilding == null)
                    BuildingSearchText = string.Empty;
            }
        }
        #endregion

        public void SynchronizeEntities()
        {
            ViewportVM.SynchronizeEntities();
        }

        #region Resource Drag & Drop

        private void SitePlannerVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsActive))
            {
                // Synchronization runs only when IsActive turns true, not when the tab is
                // deactivated.
                if (IsActive)
                {
                    // Update the site planner viewport
                    SynchronizeEntities();
                }
            }
        }

        public void OnResourcesDropped(List<ResourceEntry> resources)
        {
            List<ResourceFileEntry> simgeoFiles = new List<ResourceFileEntry>();
            List<ResourceFileEntry> geomapFiles = new List<ResourceFileEntry>();
            List<ResourceEntry> otherEntries = new List<ResourceEntry>();
            // Dropped entries are sorted by exact, case-sensitive extension comparison, so
            // ".SIMGEO" ends up among the unsupported entries. Entries that are not files are
            // unsupported as well.
            foreach (var entry in resources)
            {
                if (entry is ResourceFileEntry file)
                {
                    if (file.Extension == ".simgeo")
                        simgeoFiles.Add(file);
                    else if (file.Extension == ".gmdxf")
                        geomapFiles.Add(file);
                    else
                        otherEntries.Add(file);
                }
                else
                    otherEntries.Add(entry);
            }

            // Each unsupported entry gets its own warning, shown before any geometry or map is
            // added.
            foreach (var entry in otherEntries)
            {
                // we received an unhandled type of resource
                ServiceProvider.GetService<IMessageService>().ShowMessage(String.Format(SIMULTAN.Lang.SP_RESOURCE_NOT_COMPATIBLE, entry.Name), "", MessageType.Warning);
            }

            AddGeometryFiles(simgeoFiles);
            AddGeoMapFiles(geomapFiles);
        }

        #endregion

        #region Geometry

        private void OnAddGeometryCommand()
        {
            var files = ServiceProvider.GetService<IProjectService>().OpenFiles(SIMULTAN.Lang.SP_GEOMETRY_OFD_TITLE, $"{SIMULTAN.Lang.GEO_GEOMETRY_FILES} ({SIMULTAN.Lang.GEO_GEOMETRY_FILES_FILTER})|{SIMULTAN.Lang.GEO_GEOMETRY_FILES_FILTER}");
            // if no file was selected, files is null
            if (files != null) AddGeometryFiles(files);
        }

        private void OnRemoveGeometryCommand()
        {
            // Only the building collection is changed here; the list of building view models
            // follows through SitePlannerBuildings_CollectionChanged.
            if (ViewportVM.SelectedBuilding != null)
            {

                SitePlannerProject.Buildings.Remove(ViewportVM.SelectedBuilding);
            }
        }
        #endregion

        private void AddGeometryFiles(List<ResourceFileEntry> simgeoFiles)
        {
            foreach (var item in simgeoFiles)
            {
                // A file already used by a building is skipped with a warning. Every other file
                // becomes a new building with an ID from the manager and a resource reference tied
                // to the current project's Guid.
                if (!SitePlannerProject.ContainsGeometryModel(item))
                {
                    var assetManager = ServiceProvider.GetService<IAssetManagerService>();
                    SitePlannerProject.Buildings.Add(new SitePlannerBuilding(SitePlannerManager.GenerateUniqueBuildingID(), new ResourceReference(assetManager.CurrentProjectGuid, item)));
                }
                else
                {
                    ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(SIMULTAN.Lang.SP_SIMGEO_ALREADY_CONTAINED, item.Name), "", MessageType.Warning);
                }
            }
        }

        #region GeoMap

        private void OnAddGeoMapCommand()
        {
            var files = ServiceProvider.GetService<IProjectService>().OpenFiles(SIMULTAN.Lang.SP_GEOMAP_OFD_TITLE, $"{SIMULTAN.Lang.SP_GEOMAP_FILE} (*{".gmdxf"})|*{".gmdxf"}");
            if (files != null) AddGeoMapFiles(files);
        }

        private void OnRemoveGeoMapCommand()
        {
            if (ViewportVM.SelectedMap != null)
            {
                SitePlannerProject.Maps.Remove(ViewportVM.SelectedMap);
            }
        }

        /// <summary>
        /// Both removals run, so when a building and a map are both selected, a single command
        /// removes both.
        /// </summary>
        private void OnRemoveCommand()
        {
            OnRemoveGeometryCommand();
            OnRemoveGeoMapCommand();
        }

        private void AddGeoMapFiles(List<ResourceFileEntry> geomapFiles)
        {
            foreach (var file in geomapFiles)
            {
                // Same pattern as AddGeometryFiles, except maps get no generated ID; files already
                // in the project are skipped with a warning.
                if (!SitePlannerProject.ContainsGeoMap(file))
                {
                    var assetManager = ServiceProvider.GetService<IAssetManagerService>();
                    SitePlannerProject.Maps.Add(new SitePlannerMap(new ResourceReference(assetManager.CurrentProjectGuid, file)));
                }
                else
                {
                    ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(SIMULTAN.Lang.SP_GEOMAP_ALREADY_CONTAINED, file.Name), "", MessageType.Warning);
                }
            }
        }

        #endregion

        private void OnZoomToSelection()
        {
            ViewportVM.ZoomToSelection();
        }


        /// <summary>
        /// Resolves each map's stored provider type name to an instance by comparing it with the
        /// simple runtime type name of each provider the service offers, taking the first match.
        /// Maps with an empty name are skipped.
        /// </summary>
        private void LoadElevationProviders()
        {
            HashSet<string> errorMaps = new HashSet<string>();

            //We don't have an elevation provider service (this won't work)
            IElevationProviderService elevationProviderService = ServiceProvider.GetService<IElevationProviderService>();
            // Without the service no map gets a provider assigned and no message is shown.
            if (elevationProviderService == null)
                return;

            foreach (var map in SitePlannerProject.Maps)
            {

                if (map.ElevationProviderTypeName != "")
                {
                    map.ElevationProvider = elevationProviderService.BulkElevationProviders.FirstOrDefault(x => x.GetType().Name == map.ElevationProviderTypeName);

                    if (map.ElevationProvider == null)
                    {
                        // A set is used so that a missing type is reported once: two maps naming
                        // the same unavailable type produce one line in the message.
                        errorMaps.Add(map.ElevationProviderTypeName);
                    }
                }
            }

            if (errorMaps.Count != 0)
            {
                string errorMessage = "";
                foreach (var error in errorMaps)
                {
                    errorMessage += string.Format(SIMULTAN.Lang.SP_ELEVATION_PROVIDER_NOT_FOUND, error);
                }

                // All missing provider names are joined into a single error message instead of one
                // dialog per map.
                ServiceProvider.GetService<IMessageService>().ShowMessage(errorMessage, SIMULTAN.Lang.CM_ERROR, MessageType.Error);
            }
        }

        /// <summary>
        /// Opens the value mapping tool
        /// </summary>
        private void OnOpenValueMappingTool()
        {
            // Requires at least one registered ValueMappingToolVM, because First throws on an
            // empty sequence; only the first one found is opened.
            var tool = ServiceProvider.GetService<IAnchorablesService>().GetAnchorablesByType<ValueMappingToolVM>().First();
            tool.OpenCommand.Execute(null);
        }

        /// <summary>
        /// Performs the value mapping and updates the geometry of the provided buildings
        /// </summary>
        /// <param name="affectedBuildings"></param>
        private void PerformValueMapping(IEnumerable<SitePlannerBuilding> affectedBuildings)
        {
            this.ViewportVM.PerformValueMapping(affectedBuildings);
        }

        private void SitePlannerCommunicator_BuildingAssociationChanged(object sender, IEnumerable<SitePlannerBuilding> affected_buildings)
        {
            PerformValueMapping(affected_buildings);
        }


        private void SitePlannerCommunicator_BuildingComponentParamaterChanged(object sender, SitePlannerBuilding affectedBuilding)
        {
            // A single building is wrapped in a list so that both exchange events share the same
            // value mapping path.
            PerformValueMapping(new List<SitePlannerBuilding>() { affectedBuilding });
        }
    }
}
