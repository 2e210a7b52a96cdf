/*
 * Lists the calculator mappings of one component for the component list and adds new ones. In
 * single selection it builds a CalculatorMappingVM per mapping and follows the component's
 * CalculatorMappings collection to add or remove item VMs; otherwise the list stays empty and the
 * add command is disabled. Adding asks the component selection service for a target, creates a
 * mapping under a unique name and opens EditMappingWindow, which either commits the mapping or has
 * it removed. After either outcome the component's list item is told its errors changed, and
 * Dispose releases the item VMs and the collection subscription.
 */
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Mapping;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    public class CalculatorMappingListVM : ServiceProviderVM
    {
        /// <summary>
        /// Backing field for HasNoMappings. It is taken from the constructor and then kept in sync
        /// as mappings are added or removed.
        /// </summary>
        private bool hasNoMappings;

        public ComponentListVM ComponentList { get; }

        public Component Component { get; }

        public SIMULTAN.Project.Project.HierarchicalProject RootProject { get; }

        public bool HasNoMappings
        {
            get => hasNoMappings;
            set
            {
                hasNoMappings = value;
                NotifyPropertyChanged(nameof(HasNoMappings));
            }
        }

        public ICommand AddMappingCommand { get;  }
        public ObservableCollection<CalculatorMappingVM> Mappings { get; }

        /// <summary>
        /// isSingleSelected decides both whether AddMappingCommand can execute and whether mappings
        /// are loaded and tracked at all.
        /// </summary>
        public CalculatorMappingListVM(Component component, bool isSingleSelected, bool hasNoMappings, ComponentListVM componentList, SIMULTAN.Project.Project.HierarchicalProject rootProject, IServicesProvider serviceProvider)
            : base(serviceProvider)
        {
            this.ComponentList = componentList;
            this.RootProject = rootProject;
            this.Component = component;

            this.AddMappingCommand = new LCommand(x => OnAddMappingCommand(), x => isSingleSelected);

            HasNoMappings = hasNoMappings;
            // With several components selected no mapping VMs are built and no collection handler
            // is attached, so Mappings stays empty for the VM's lifetime.
            if (!isSingleSelected)
            {
                this.Mappings = new ObservableCollection<CalculatorMappingVM>();
            }
            else
            {
                Mappings = new ObservableCollection<CalculatorMappingVM>(component.CalculatorMappings.Select(x => new CalculatorMappingVM(x, this, serviceProvider)));
                this.Component.CalculatorMappings.CollectionChanged += CalculatorMappings_CollectionChanged;
            }
        }

        /// <summary>
        /// Mirrors changes of the component's mapping collection into Mappings. Only Add and Remove
        /// are handled; any other action, such as Replace, Move or Reset, throws
        /// NotSupportedException.
        /// </summary>
        private void CalculatorMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.Mappings.Add(new CalculatorMappingVM((CalculatorMapping)item, this, ServiceProvider));

                        //We had no mappings, but now there is one - set HasNoMappings to false
                        if (HasNoMappings) HasNoMappings = false;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        // The item VM is matched by the mapping instance it wraps and disposed, so
                        // it stops listening to that mapping's PropertyChanged.
                        this.Mappings.RemoveFirst(x => x.Mapping == item, out var vm);
                        vm.Dispose();

                        // Recomputed after each removal, so HasNoMappings turns true once the last
                        // item VM is gone.
                        HasNoMappings = this.Mappings.Count == 0;
                    }
                    break;
                default: throw new NotSupportedException("Operation not supported");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                // Disposes every item VM. Unsubscribing when no handler was attached, as in multi
                // selection, does nothing.
                this.Mappings.ForEach(x => x.Dispose());
                if (this.Component != null)
                    this.Component.CalculatorMappings.CollectionChanged -= CalculatorMappings_CollectionChanged;
            }

            base.Dispose(disposing);
        }

        private void OnAddMappingCommand()
        {
            // The component's list item is looked up before the dialogs, so its errors can be
            // refreshed once the mapping is committed or dropped.
            BaseComponentListVM compVM = ComponentList.GetVM(Component);

            //Select the component to map to
            var filters = new SIMULTAN.UI.Filters.IFilter<Component>[] { new SIMULTAN.UI.Filters.PredicateFilter<Component>(x => x != Component) };
            // The filter keeps the component itself out of the choice, so a mapping cannot target
            // its own component. A null result means the selection was cancelled.
            Component targetComponent = ServiceProvider.GetService<IComponentSelectionService>().SelectComponent(filters);

            if (targetComponent != null)
            {
                //Create a new mapping. We need to create a unique name first
                var newName = Lang.CM_CALCMAPPING_NEWNAME;
                // Tries the base name first, then the collision format with 1, 2, and so on. For
                // example, if the base name and the name formatted with 1 are both taken, the loop
                // stops at the name formatted with 2.
                int number = 1;
                while (Component.CalculatorMappings.Any(x => x.Name == newName))
                {
                    newName = string.Format(Lang.CM_CALCMAPPING_NEWNAME_COLLISION, number);
                    number++;
                }

                //Open window
                CalculatorMapping newMapping = ComponentMapping.CreateMappingTo(this.Component, newName, targetComponent);
                var windowVM = new EditMappingWindowVM(newMapping, Component, RootProject, ServiceProvider);
                // The mapping already exists on the component while the window is open, because
                // CreateMappingTo added it beforehand.
                bool? windowResult = new EditMappingWindow(windowVM) { Owner = ServiceProvider.GetService<Window>() }.ShowWindowDialog();
                // Any result other than true, including a closed window, counts as cancel and
                // removes the freshly created mapping again.
                if (windowResult == true)
                {
                    //User clicked ok
                    //Commit changes
                    windowVM.CommitChanges();
                }
                else
                {
                    //User clicked cancel
                    //Cancel changes
                    ComponentMapping.RemoveMapping(Component, newMapping);
                }

                compVM.NotifyErrorsChanged();
            }
        }
    }
}
