/*
 * Wraps components that reference a given component as view models and keeps them in an observable
 * list. Each one carries a command that navigates a ComponentListVM to it. The command asks the
 * list for the view-model chain leading to the component. It expands every entry except the last,
 * clears the selection, then selects and scrolls to the last entry.
 */
using ParameterStructure.Component;
using SIMULTAN.Util;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    public class ReferencedByCollection : ObservableCollection<ReferencedByComponentVM>
    {
        public ReferencedByCollection()
            : base()
        { }
    }

    public class ReferencedByComponentVM
    {
        private Component component;
        private ComponentListVM componentList;

        public Component Component { get { return this.component; } }
        public string Name { get { return component.Name; } }

        public ICommand GoToCommand { get; private set; }

        public ReferencedByComponentVM(Component component, ComponentListVM componentList)
        {
            this.component = component;
            this.componentList = componentList;

            this.GoToCommand = new LCommand(x => OnGoToCommand());
        }

        private void OnGoToCommand()
        {
            var hierarchy = componentList.GetVMHierarchy(component);
            // A null chain leaves the list unchanged.
            if (hierarchy != null)
            {
                // The last entry is the target itself, so only the entries before it are expanded.
                for (int i = 0; i < hierarchy.Count - 1; i++)
                {
                    hierarchy[i].IsExpanded = true;
                }

                componentList.DeselectAll();
                hierarchy[hierarchy.Count - 1].IsSelected = true;
                hierarchy[hierarchy.Count - 1].BringIntoView();
            }
        }
    }
}
