/*
 * Asks the user for a project file through the registered IOpenFileService and returns the child
 * project the parent reports for it via CanAddChildProject. A missing service leaves the filename
 * null through the null-conditional call, as does a cancelled dialog, and either way the method
 * returns null.
 */
using System.Windows;
using SIMULTAN.Project;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Helper class for doing navigation-actions interactively
    /// </summary>
    public static class InteractionsWithProjects
    {

        public static SIMULTAN.Project.Project.HierarchicalProject TryChooseChildProjectFile(
            IServicesProvider _services, SIMULTAN.Project.Project.HierarchicalProject _parent_project)
        {            
            var fileopen_service = _services.GetService<IOpenFileService>();

            var filename = fileopen_service?.OpenFile(SIMULTAN.Lang.CM_ADD_CHILD_PROJECT_DIALOG_TITLE, SIMULTAN.Lang.SIM_FILTER_SIMULTANPROJECT);
            SIMULTAN.Project.Project.HierarchicalProject childProject = null;
            if (filename != null)
            {
                childProject = _parent_project.CanAddChildProject(filename);
            }
            return childProject;
        }
    }
}
