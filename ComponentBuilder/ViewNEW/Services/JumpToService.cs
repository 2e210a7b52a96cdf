/*
 * Navigates to a component in the component list of the project that holds it. It reuses an open
 * ComponentListVM for that project or opens a read-only one through the editor widget service. It
 * then expands the component's ancestors, selects and scrolls to the component, and focuses the
 * list.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using static SIMULTAN.Project.Project;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Services
{
    /// <summary>
    /// A service for navigating the the passed component in the <see cref="ComponentListVM"/>
    /// </summary>
    public class JumpToService : IJumpToService
    {
        private MainWindowVM mainWindowVM;
        private IServicesProvider serviceProvider;

        public JumpToService(MainWindowVM mainWindowVM, IServicesProvider serviceProvider)
        {
            this.mainWindowVM = mainWindowVM;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Jump to a Component in the <see cref="ComponentListVM"/>
        /// </summary>
        /// <param name="component">The component to jump to</param>
        public void JumpTo(Component component)
        {
            // The cast yields null if the component's global location is not a
            // HierarchicalProject.
            var project = component.ID.GlobalLocation as HierarchicalProject;

            var cmp_list = this.mainWindowVM.Documents.FirstOrDefault(x => x is ComponentListVM cl && cl.Project == component.ID.GlobalLocation) as ComponentListVM;
            if (cmp_list == null)
            {
                // Open a new one (read-only)
                var edt_id = ReadOnlyComponentListVM.GetContentId(project);

                cmp_list = new ReadOnlyComponentListVM(project, mainWindowVM.CurrentProject.AllProjectDataManagers.UsersManager, this.mainWindowVM, this.serviceProvider, null, true, null);
                serviceProvider.GetService<IEditorWidgetService>().Open(edt_id, cmp_list);
            }

            if (cmp_list != null)
            {
                // Every entry but the last is expanded and the last is selected and brought into
                // view, so for three items indices 0 and 1 are expanded and index 2 is selected.
                List<BaseComponentListVM> hierarchy_to_goto_root = cmp_list.GetVMHierarchy(component);
                // Clears any earlier selection so that only the target ends up selected.
                cmp_list.DeselectAll();

                for (int i = 0; i < hierarchy_to_goto_root.Count - 1; i++)
                    hierarchy_to_goto_root[i].IsExpanded = true;

                cmp_list.IsActive = true;
                cmp_list.IsFocused = true;

                hierarchy_to_goto_root[hierarchy_to_goto_root.Count - 1].IsSelected = true;
                hierarchy_to_goto_root[hierarchy_to_goto_root.Count - 1].BringIntoView();
            }
        }
    }
}
