/*
 * Builds a component list view model over a project's component manager, always passing true for
 * the base's flag, and titles it with the project name.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using static SIMULTAN.Project.Project;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.ObjectModel;

namespace ComponentBuilder.ViewNEW.Components
{
    public class ReadOnlyComponentListVM : ComponentListVM
    {
        public ReadOnlyComponentListVM(SIMULTAN.Project.Project.HierarchicalProject project, UsersManager usersManager, MainWindowVM mainWindowVM, IServicesProvider serviceProvider,
            ObservableCollection<Component> rootComponents = null,
            bool showProperties = true, IFilter<Type> generationFilter = null)
            : base(project, project.AllProjectDataManagers.ComponentAndNetworkManager, usersManager, mainWindowVM, serviceProvider, true, rootComponents, showProperties, generationFilter)
        {
            this.Title = string.Format(Lang.CM_COMPONENTLIST_TITLE_WITH_PROJECT, project.Name);
        }

        public static string GetContentId(HierarchicalProject project)
        {
            // A null project has no content id. Otherwise the id is a fixed prefix plus the
            // project's GlobalID in "N" format, so the same project always maps to the same id.
            if (project == null)
                return null;
            else
                return "ReadonlyComponentList" + project.GlobalID.ToString("N");
        }
    }
}
