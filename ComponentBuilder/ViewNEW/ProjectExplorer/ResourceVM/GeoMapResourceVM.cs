/*
 * View model for a GeoMap resource in the project explorer, shown with the site planner icon.
 * Opening first checks that the file exists. It then hands the file to the site planner service to
 * show the map and marks the entry as selected. The site planner manager given to the constructor
 * is kept in a private property.
 */
using ParameterStructure.Assets;
using ParameterStructure.SitePlanner;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using SitePlanner.Services;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    public class GeoMapResourceVM : BaseResourceVM
    {
        private SitePlannerManager SitePlannerManager { get; set; }


        public GeoMapResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM,
        Project.HierarchicalProject project, SitePlannerManager sitePlannerManager, IServicesProvider serviceProvider) :
         base(resource, projectexplorerVM, project, serviceProvider, false)
        {
            this.SitePlannerManager = sitePlannerManager;

            Icon = LocalizationProvider.Instance.ResourceToImageSource("sp_gmdxf_48");
        }

        #region Commands

        protected override bool OnOpenCommand_CanExecute()
        {
            return this.Resource.Exists;
        }

        protected override void OnOpenCommand()
        {
            if (OnOpenCommand_CanExecute())
            {
                Open(this.Resource as ResourceFileEntry, this.ServiceProvider);
                // Selection is set only after the map has been handed to the site planner, so the
                // entry opened is also the one highlighted.
                this.IsSelected = true;
            }
        }

        /// <summary>
        /// This is static so a map can be opened from a file entry and a service provider alone,
        /// without a view model.
        /// </summary>
        public static void Open(ResourceFileEntry resource, IServicesProvider serviceProvider)
        {
            serviceProvider.GetService<ISitePlannerService>().OpenSitePlannerMap(resource);
        }

        #endregion
    }
}
