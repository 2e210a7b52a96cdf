/*
 * Opens a modal component selection dialog for the current project and returns the one component
 * or parameter the user picked. Both methods return null without showing anything when no project
 * is open. They also return null when the dialog ends with any result other than true, or when the
 * first selected entry is not of the expected list item type. Caller filters are folded into one
 * chained filter object before the dialog is shown.
 */
using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.ComponentSelection;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Filter;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Services
{
    public class ComponentSelectionService : IComponentSelectionService
    {
        Window defaultOwner;
        MainWindowVM mainWindowVM;
        public ComponentSelectionService(MainWindowVM mainWindowVM, Window defaultOwner)
        {
            this.defaultOwner = defaultOwner;
            this.mainWindowVM = mainWindowVM;
        }

        public Component SelectComponent(IEnumerable<IFilter<Component>> filters, Component currentComponent = null, Window owner = null)
        {
            if (!mainWindowVM.IsProjectOpen) return null;

            var dialogVM = new ComponentSelectionDialogVM(this.mainWindowVM.CurrentProject, this.mainWindowVM);
            dialogVM.GenerationFilter = new ComponentOnlyGenerationFilter();
            dialogVM.CurrentComponent = currentComponent;

            if (filters != null)
            {
                // Each filter wraps the chain built so far, starting from null. For filters A then
                // B the result is new(B, new(A, null)). An empty sequence leaves the chain null.
                ComponentListComponentFilter componentFilter = null;
                foreach (var filter in filters)
                    componentFilter = new ComponentListComponentFilter(filter, componentFilter);

                // The same chain both narrows what is listed and decides which entries may be
                // selected.
                dialogVM.AdditionalFilter = componentFilter;
                dialogVM.SelectionFilter = componentFilter;
            }

            if (owner == null) owner = defaultOwner;
            var dialogResult = new ComponentSelectionDialog(dialogVM) { Owner = owner }.ShowWindowDialog();
            // Only the first selected entry counts, and it must be a component entry for its
            // component to be returned.
            if (dialogResult == true && dialogVM.ComponentListVM.SelectedComponents.FirstOrDefault() is ComponentListComponentVM)
                return dialogVM.ComponentListVM.SelectedComponents.FirstOrDefault().Component;

            return null;
        }

        public Parameter SelectParameter(IEnumerable<IFilter<Parameter>> filters, Parameter currentParameter = null, Window owner = null)
        {
            if (!mainWindowVM.IsProjectOpen) return null;

            var dialogVM = new ComponentSelectionDialogVM(this.mainWindowVM.CurrentProject, this.mainWindowVM);
            dialogVM.GenerationFilter = new ParameterGenerationFilter();
            dialogVM.CurrentParameter = currentParameter;

            IFilter<BaseComponentListVM> listFilter = null;
            if (filters != null)
                foreach (var filter in filters)
                    listFilter = new ComponentListFilter(null, filter, listFilter);

            // Selectability is always decided by a new parameter filter, whatever filters were
            // passed; the caller filters only narrow the list.
            dialogVM.SelectionFilter = new ComponentListParameterFilter();
            dialogVM.AdditionalFilter = listFilter;

            if (owner == null) owner = defaultOwner;
            var dialogResult = new ComponentSelectionDialog(dialogVM) { Owner = owner }.ShowWindowDialog();
            if (dialogResult == true && dialogVM.ComponentListVM.SelectedParameters.FirstOrDefault() is ComponentListParameterVM)
                return dialogVM.ComponentListVM.SelectedParameters.FirstOrDefault().Parameter;

            return null;
        }
    }
}
