/*
 * Represents one error or warning for an item in the component list, with a command that navigates
 * to that item. GoToCommand clears the list's selection and asks the list for the view-model
 * hierarchy of the source. It then expands every element except the last, and selects the last one
 * and scrolls it into view.
 */
using SIMULTAN.Util;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Errors
{
    public class ComponentListErrorVM : BaseListItemErrorVM
    {
        public BaseComponentListVM Source { get; private set; }

        public ICommand GoToCommand { get; private set; }

        private ComponentListVM componentList;

        public ComponentListErrorVM(ComponentListItemState state, string message, BaseComponentListVM source, ComponentListVM componentList)
        {
            this.Source = source;
            this.Message = message;
            this.State = state;
            this.componentList = componentList;

            this.GoToCommand = new LCommand((x) => OnGoToCommand());
        }

        private void OnGoToCommand()
        {
            // The selection is cleared first, so only the source ends up selected. If no hierarchy
            // is found, the list is left with nothing selected.
            this.componentList.DeselectAll();

            var hierarchy = this.componentList.GetVMHierarchy(this.Source);
            if (hierarchy != null)
            {
                // Ancestors are expanded before the last item is selected and brought into view.
                for (int i = 0; i < hierarchy.Count - 1; i++)
                    hierarchy[i].IsExpanded = true;
                hierarchy[hierarchy.Count - 1].IsSelected = true;
                hierarchy[hierarchy.Count - 1].BringIntoView();
            }
        }
    }

}
