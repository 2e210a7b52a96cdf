using ParameterStructure.Assets;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    /// <summary>
    /// This class represents a ResourceEntry for SitePlanner files
    /// </summary>
    public class SitePlannerResourceVM : BaseResourceVM
    {
        /// <summary>
        /// Responsible for communication with Siteplanner
        /// </summary>
        private ComponentSitePlannerExchange SitePlannerCommunicator { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="SitePlannerResourceVM"/>
        /// </summary>
        /// <param name="resource">The <see cref="ResourceEntry"/> this ProjectTreeVM represents</param>
        /// <param name="projectexplorerVM">The ProjectExplorerVM</param>
        /// <param name="project">The project this entry belongs to</param>
        /// <param name="sitePlannerCommunicator">Responsible for communication with Siteplanner</param>
        /// <param name="serviceProvider">The SerivceProvider of the application</param>
        public SitePlannerResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM, SIMULTAN.Project.Project.HierarchicalProject project, ComponentSitePlannerExchange sitePlannerCommunicator, IServicesProvider serviceProvider)
            : base(resource, projectexplorerVM, project, serviceProvider, false)
        {
            // The communicator is stored but not used by the open path, which goes through the
            // site planner service.
            this.SitePlannerCommunicator = sitePlannerCommunicator;
            // Site planner entries get their own icon in place of the default one.
            this.Icon = LocalizationProvider.Instance.ResourceToImageSource("sp_spdxf_48");
        }

        /// <summary>
        /// Determines whether the Open Command can be executed
        /// </summary>
        /// <returns></returns>
        protected override bool OnOpenCommand_CanExecute()
        {
            // Opening is only offered when the file backing the resource exists.
            return Resource.Exists;
        }

        /// <summary>
        /// Gets executed when the OpenCommand gets called. Opens the SitePlanner-file with the SitePlanner.
        /// </summary>
        protected override void OnOpenCommand()
        {
            // CanExecute is checked again in case the command is invoked without it.
            if (OnOpenCommand_CanExecute())
            {
                // The "as" cast yields null if the resource is not a file entry, and that null is
                // passed on to the service.
                Open(Resource as ResourceFileEntry, this.ServiceProvider);
                IsSelected = true;
            }
        }

        /// <summary>
        /// Opens a SitePlanner resource
        /// </summary>
        /// <param name="resource">The resource entry</param>
        /// <param name="serviceProvider">An instance of IServicesProvider</param>
        public static void Open(ResourceFileEntry resource, IServicesProvider serviceProvider)
        {
            // The service is fetched on every call, so it must be registered before any site
            // planner entry is opened.
            serviceProvider.GetService<SitePlanner.Services.ISitePlannerService>().OpenSitePlannerProject((resource));
        }
    }
}
