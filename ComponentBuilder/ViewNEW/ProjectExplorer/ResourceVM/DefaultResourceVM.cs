/*
 * View model for a project resource that has no dedicated viewer. Opening it hands the file's
 * current full path to the external process service. Any exception thrown while doing so is shown
 * through the message service as an error, with the exception text put into the localized message.
 */
using ParameterStructure.Assets;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    public class DefaultResourceVM : BaseResourceVM
    {
        public DefaultResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM,
            Project.HierarchicalProject project, IServicesProvider serviceProvider) :
            base(resource, projectexplorerVM, project, serviceProvider)
        {
        }

        #region Commands

        protected override void OnOpenCommand()
        {
            // The command body repeats the existence check, so a file deleted after the command
            // became enabled is skipped without a message.
            if (OnOpenCommand_CanExecute())
            {
                Open(this.Resource, this.ServiceProvider);
            }
        }
        protected override bool OnOpenCommand_CanExecute()
        {
            return this.Resource.Exists;
        }

        /// <summary>
        /// This is static so a resource can be opened from its entry and a service provider alone.
        /// When a service lookup yields null, the ?. operator skips the open or the error message.
        /// </summary>
        public static void Open(ResourceEntry resource, IServicesProvider serviceProvider)
        {
            try
            {
                var processService = serviceProvider.GetService<IStartExternalProcessService>();
                processService?.Open(resource.CurrentFullPath, true);
            }
            catch (Exception ex)
            {
                serviceProvider.GetService<IMessageService>()?.ShowMessage(
                    String.Format(Lang.CM_FAILED_TO_OPEN_RESOURCE, ex.Message),
                    Lang.CM_FAILED_TO_OPEN_RESOURCE_TITLE,
                    MessageType.Error);
            }
        }

        #endregion
    }
}
