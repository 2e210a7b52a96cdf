/*
 * Opens, focuses and closes site planner projects and geo-reference maps as editor dock widgets,
 * and selects buildings inside an open project. Each resource file maps to one widget keyed "SP_"
 * or "GM_" plus the file's Key. The manager's open state decides whether a new view model is built
 * and registered, or the existing widget is found and focused. SelectBuilding reuses the same key
 * scheme, opening the project first when no widget exists, then selects the building in its
 * viewport.
 */
using SitePlanner.GeoReferenceMap;
using ParameterStructure.Assets;
using ParameterStructure.SitePlanner;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using System.Linq;

namespace SitePlanner.Services
{
    public class SitePlannerService : ISitePlannerService
    {
        /// <summary>
        /// The constructor sets these fields and nothing here replaces them. The manager behind
        /// sitePlannerCommunicator holds the open state that every method checks.
        /// </summary>
        private ComponentSitePlannerExchange sitePlannerCommunicator;
        private IServicesProvider serviceProvider;
        private IComponentGeometryExchange geometryCommunicator;

        public ComponentSitePlannerExchange SitePlannerCommunicator { get { return sitePlannerCommunicator; } }

        public SitePlannerService(IServicesProvider servicesProvider, ComponentSitePlannerExchange sitePlannerCommunicator, IComponentGeometryExchange geometryCommunicator)
        {
            this.serviceProvider = servicesProvider;
            this.sitePlannerCommunicator = sitePlannerCommunicator;
            this.geometryCommunicator = geometryCommunicator;
        }

        public bool IsOpen(ResourceFileEntry file)
        {
            return this.SitePlannerCommunicator.Manager.IsFileOpen(file);
        }

        public SitePlannerVM OpenSitePlannerProject(ResourceFileEntry file)
        {
            if (file == null)
                return null;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.CurrentFullPath);
            var editorWidgetService = serviceProvider.GetService<IEditorWidgetService>();

            if (!SitePlannerCommunicator.Manager.IsSitePlannerFileOpen(fileInfo))
            {
                SitePlannerProject sitePlannerProject = sitePlannerCommunicator.Manager.GetSitePlannerProjectByFile(fileInfo);
                // Marks the project open in the manager. The open check above reads the manager,
                // not the widget service.
                sitePlannerCommunicator.Manager.OpenSitePlannerProject(sitePlannerProject);

                SitePlannerVM target = new SitePlannerVM(this.serviceProvider, sitePlannerProject, this.sitePlannerCommunicator, this.geometryCommunicator);

                // For example, a file with Key 7 is registered as "SP_7". SelectBuilding and
                // CloseSitePlannerProject look it up by that same string.
                editorWidgetService.Open("SP_" + file.Key.ToString(), target);
                return target;

            }
            else
            {
                var widgetPage = editorWidgetService.Find("SP_" + file.Key.ToString());
                widgetPage.IsFocused = true;
                // The cast yields null if the widget under this key is not a SitePlannerVM.
                return widgetPage as SitePlannerVM;
            }
        }

        public GeoReferenceMapVM OpenSitePlannerMap(ResourceFileEntry file)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.CurrentFullPath);
            var editorWidgetService = serviceProvider.GetService<IEditorWidgetService>();

            if (!sitePlannerCommunicator.Manager.IsMapFileOpen(fileInfo))
            {
                GeoMap geoMap = sitePlannerCommunicator.Manager.GetGeoMapByFile(fileInfo);
                sitePlannerCommunicator.Manager.OpenSitePlannerMap(geoMap);

                GeoReferenceMapVM target = new GeoReferenceMapVM(this.serviceProvider, geoMap, sitePlannerCommunicator.Manager);

                // The "GM_" prefix keeps a map and a project with the same Key in separate widget
                // entries.
                editorWidgetService.Open("GM_" + file.Key.ToString(), target);
                return target;

            }
            else
            {
                var widgetPage = editorWidgetService.Find("GM_" + file.Key.ToString());
                widgetPage.IsFocused = true;
                return widgetPage as GeoReferenceMapVM;
            }
        }

        public void CloseSitePlannerProject(ResourceFileEntry file)
        {
            if (file == null)
                return;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.CurrentFullPath);
            var editorWidgetService = serviceProvider.GetService<IEditorWidgetService>();

            // Only files the manager reports as open are looked up. Setting IsClosed on the widget
            // is the whole close request, and the manager is not called here.
            if (SitePlannerCommunicator.Manager.IsSitePlannerFileOpen(fileInfo))
            {
                var widgetPage = editorWidgetService.Find("SP_" + file.Key.ToString());

                if (widgetPage != null)
                    widgetPage.IsClosed = true;
            }
        }

        public void CloseSitePlannerMap(ResourceFileEntry file)
        {
            if (file == null)
                return;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.CurrentFullPath);
            var editorWidgetService = serviceProvider.GetService<IEditorWidgetService>();

            if (SitePlannerCommunicator.Manager.IsMapFileOpen(fileInfo))
            {
                var widgetPage = editorWidgetService.Find("GM_" + file.Key.ToString());

                if (widgetPage != null)
                    widgetPage.IsClosed = true;
            }
        }

        /// <summary>
        /// resourceID must equal the file Key used when the project was opened, since the widget is
        /// found by "SP_" plus that number.
        /// </summary>
        public void SelectBuilding(int resourceID, ulong buildingID)
        {
            var editorWidgetService = serviceProvider.GetService<IEditorWidgetService>();

            BaseDockWidgetVM widget = editorWidgetService.Find("SP_" + resourceID.ToString());

            SitePlannerVM sitePlannerVM = null;

            if (widget == null)
            {
                // With no widget open, the ID is resolved in the current project's asset manager.
                // A missing or non-file resource ends the call without any change.
                var assetService = serviceProvider.GetService<IAssetManagerService>();
                var assetManager = assetService.GetAssetManager(assetService.CurrentProjectGuid);
                ResourceFileEntry resourceFileEntry = assetManager.GetResource(resourceID) as ResourceFileEntry;

                if (resourceFileEntry == null)
                    return;

                sitePlannerVM = OpenSitePlannerProject(resourceFileEntry);

                // Found again after opening so that the widget focused below is the registered
                // one.
                widget = editorWidgetService.Find("SP_" + resourceFileEntry.Key.ToString());
            }
            else
            {
                sitePlannerVM = widget as SitePlannerVM;
            }

            // The first building with a matching ID is selected. If none matches, nothing is
            // selected and focus is left unchanged.
            var building = sitePlannerVM.SitePlannerProject.Buildings.FirstOrDefault(x => x.ID == buildingID);

            if (building != null)
            {
                sitePlannerVM.ViewportVM.SelectedBuilding = building;
                widget.IsFocused = true;
            }
        }
    }
}
