/*
 * Presents a project's root components as a tree view model. Each readable root component becomes
 * a ComponentListComponentVM, and these are grouped by their CurrentSlot into sorted, filterable
 * ComponentListSlotVM entries. Opening or closing a project rebuilds everything, while changes to
 * the root collection and to a root's CurrentSlot update or regroup the slots. Every selection
 * change recomputes typed selection lists, regenerates property-editor groups and refreshes the
 * CanExecute state of the toolbar commands, which all read those lists. Commands and drag-and-drop
 * then change the component data through factory and management helpers, and reselect the
 * resulting view models.
 */
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Converter;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Parameters;
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows.Data;
using ComponentBuilder.ViewNEW.Components.Filter;
using System.Text.RegularExpressions;
using SIMULTAN.Project.ProjectUtils;
using ComponentBuilder.ViewNEW.MainWindowContent;
using System.Collections.Specialized;
using ParameterStructure.Users;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Project;
using static SIMULTAN.Project.Project;
using System.Windows.Threading;
using System.Globalization;
using SIMULTAN.UI.Controls.Windows;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// ViewModel for a list of components
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_ComponentList")]
    public class ComponentListVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Owner view model that supplies IsProjectOpen, CurrentProject and the ProjectChanged
        /// event that drives rebuilding of this list.
        /// </summary>
        private MainWindowVM mainWindowVM;
        /// <summary>
        /// Source of CurrentUser and its Role, which every access check and every data change in
        /// this class uses.
        /// </summary>
        private UsersManager usersManager;
        /// <summary>
        /// Backing field for SlotsView. It is replaced on every full slot rebuild and may be null
        /// before the first one, which is why Filter refreshes it with a null-conditional call.
        /// </summary>
        private ICollectionView slotsView;
        private bool useComponentColors = false;

        /// <summary>
        /// Gets a value indicating whether this list is editable / readonly
        /// </summary>
        public bool IsReadOnlyList { get; }

        /// <summary>
        /// Gets or sets the current dispatcher
        /// </summary>
        private Dispatcher Dispatcher { get; set; }


        /// <summary>
        /// Gets all slots inside this list
        /// </summary>
        public ObservableCollection<ComponentListSlotVM> Slots { get; private set; }
        /// <summary>
        /// Gets an ICollectionView on <see cref="Slots"/>
        /// </summary>
        public ICollectionView SlotsView
        {
            get { return slotsView; }
            // Each new view raises a change notification. This is how bindings learn about a
            // rebuilt Slots collection, because the Slots auto-property itself raises none.
            private set
            {
                slotsView = value;
                NotifyPropertyChanged(nameof(SlotsView));
            }
        }
        /// <summary>
        /// Gets the list of components of this list. This is always a subset of <see cref="RootComponents"/>
        /// </summary>
        public List<ComponentListComponentVM> Components { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this list has a project/components record to show.
        /// False indicates that this list can't show any data
        /// </summary>
        public bool HasProject { get { return this.mainWindowVM.IsProjectOpen; } }
        /// <summary>
        /// Gets the ComponentFactory that builds the <see cref="Components"/>.
        /// If this ComponentList shows top level objects of a HierarchicalProject, the ComponentManager is retrieved and made accessable
        /// </summary>
        public ComponentFactory Factory { get; }
        /// <summary>
        /// Gets the HierarchicalProject whose <see cref="Components"/> are shown.
        /// If this list doesn't show a HierarchicalProject, this is null
        /// </summary>
        public HierarchicalProject Project { get; private set; }
        /// <summary>
        /// Gets the MainWindowVM that contains this ComponentListVM
        /// </summary>
        public MainWindowVM MainWindowVM { get { return this.mainWindowVM; } }

        private bool updateErrors = true;
        /// <summary>
        /// Changing this from false to true makes every top-level component VM recompute its errors
        /// once. Setting the current value again does nothing, and no change notification is
        /// raised. MainWindowVM_ProjectChanged switches it off during a rebuild and on afterwards,
        /// so errors are computed once for the new set of VMs.
        /// </summary>
        public bool UpdateErrors
        {
            get { return updateErrors; }
            set
            {
                if (updateErrors != value)
                {
                    updateErrors = value;
                    if (updateErrors == true)
                        Components.ForEach(x => x.UpdateErrors());
                }

            }
        }

        /// <summary>
        /// Raises a change notification only when the value actually differs.
        /// </summary>
        public bool UseComponentColors
        {
            get { return this.useComponentColors; }
            set { if (this.useComponentColors != value) { this.useComponentColors = value; NotifyPropertyChanged(nameof(UseComponentColors)); } }
        }

        /// <summary>
        /// Gets the components to generate this list
        /// </summary>
        public ObservableCollection<Component> RootComponents { get; private set; }

        /// <summary>
        /// Gets a <see cref="IFilter{Type}"/> that changes which VMs are shown
        /// </summary>
        public IFilter<Type> GenerationFilter { get; }

        /// <summary>
        /// Gets or sets a filter to change which vms are displayed
        /// </summary>
        public IFilter<BaseComponentListVM> SelectionFilter { get; set; }

        #region Selection

        /// <summary>
        /// Raised if this list wants to be focused by the view
        /// </summary>
        public event EventHandler RequestFocus;

        /// <summary>
        /// Gets a List of all selected Objects
        /// </summary>
        public List<BaseComponentListVM> SelectedObjects { get; private set; } = new List<BaseComponentListVM>();
        /// <summary>
        /// Gets a List of all selected Components
        /// </summary>
        public List<ComponentListComponentVM> SelectedComponents { get; private set; } = new List<ComponentListComponentVM>();
        /// <summary>
        /// Gets a List of all selected ComponentPlaceholders
        /// </summary>
        public List<ComponentListComponentPlaceholderVM> SelectedComponentPlaceholders { get; private set; } = new List<ComponentListComponentPlaceholderVM>();
        /// <summary>
        /// Gets a List of all selected Component References
        /// </summary>
        public List<ComponentListReferenceVM> SelectedReferences { get; private set; } = new List<ComponentListReferenceVM>();
        /// <summary>
        /// Gets a List of all selected Component Reference Placeholders
        /// </summary>
        public List<ComponentListReferencePlaceholderVM> SelectedReferencePlaceholders { get; private set; } = new List<ComponentListReferencePlaceholderVM>();
        /// <summary>
        /// Gets a List of all selected Parameters
        /// </summary>
        public List<ComponentListParameterVM> SelectedParameters { get; private set; } = new List<ComponentListParameterVM>();
        /// <summary>
        /// Gets a List of all selected Calculations
        /// </summary>
        public List<ComponentListCalculationVM> SelectedCalculations { get; private set; } = new List<ComponentListCalculationVM>();

        /// <summary>
        /// Raised if the selection changed
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Raises SelectionChanged first and then lets each top-level component VM react. It is
        /// called last in OnSelectionChanged, after the selection lists and command states are
        /// already up to date.
        /// </summary>
        private void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            Components.ForEach(x => x.OnSelectionChanged());
        }

        #endregion

        #region Toolbar Commands

        /// <summary>
        /// Each command is created in the constructor with a handler and a CanExecute check. The
        /// checks read the Selected* lists, so OnSelectionChanged calls RaiseExecuteChanged on the
        /// commands after replacing those lists.
        /// </summary>
        public LCommand SuperviseCommand { get; private set; }
        public LCommand PublishCommand { get; private set; }
        public LCommand AddParameterCommand { get; private set; }
        public LCommand DeleteCommand { get; private set; }

        public LCommand AddComponentCommand { get; private set; }
        public LCommand AddComponentPlaceholderCommand { get; private set; }
        public LCommand AddReferencePlaceholderCommand { get; private set; }
        public LCommand AddCalculationCommand { get; private set; }

        public LCommand CalculateCommand { get; private set; }
        public LCommand AggregateCommand { get; private set; }
        public LCommand UnparentCommand { get; private set; }
        public LCommand ImportComponentsCommand { get; private set; }
        public LCommand ExportComponentsCommand { get; private set; }

        #endregion


        /// <summary>
        /// Shows the project's ComponentAndNetworkManager as an editable list. The project's data
        /// managers are read in the initializer, so a null project fails here.
        /// </summary>
        public ComponentListVM(HierarchicalProject project, UsersManager usersManager, MainWindowVM mainWindowVM, IServicesProvider serviceProvider)
            : this(project, project.AllProjectDataManagers.ComponentAndNetworkManager, usersManager, mainWindowVM, serviceProvider, false, null)
        {
        }
        /// <summary>
        /// Shows an arbitrary factory as an editable list with no project. Project is assigned
        /// later only if the factory is the open project's ComponentAndNetworkManager.
        /// </summary>
        public ComponentListVM(ComponentFactory componentFactory, UsersManager usersManager, MainWindowVM mainWindowVM, IServicesProvider serviceProvider)
            : this(null, componentFactory, usersManager, mainWindowVM, serviceProvider, false, null)
        {
        }

        /// <summary>
        /// Shared constructor. A non-null rootComponents requires isReadOnlyList, and it is kept
        /// only when a project is also given. Otherwise RootComponents stays null until a project
        /// is open and is then filled from Factory.ComponentRecord.
        /// </summary>
        protected ComponentListVM(HierarchicalProject project, ComponentFactory componentFactory, UsersManager usersManager, MainWindowVM mainWindowVM, IServicesProvider serviceProvider,
            bool isReadOnlyList, ObservableCollection<Component> rootComponents = null, bool showProperties = true, IFilter<Type> generationFilter = null)
            : base(nameof(ComponentListVM), showProperties, serviceProvider)
        {
            if (!isReadOnlyList && rootComponents != null)
                throw new ArgumentException("rootComponents are only supported in readonly lists");

            if (generationFilter != null)
                this.GenerationFilter = generationFilter;
            else
                this.GenerationFilter = new ComponentListDefaultGenerationFilter();

            this.IsReadOnlyList = isReadOnlyList;

            // Captures the dispatcher of the constructing thread; OnCalculateCommand passes it to
            // the calculation chains.
            this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            this.SupportsReopen = true;
            this.mainWindowVM = mainWindowVM;
            // Subscribed for the lifetime of this VM. The same handler also runs at the end of the
            // constructor when a project is already open.
            this.mainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;
            this.usersManager = usersManager;
            this.Project = project;
            this.RootComponents = (this.Project != null) ? rootComponents : null;
            this.Factory = componentFactory;
            this.Title = Lang.CM_COMPONENTLIST_TITLE;

            // Must exist before any handler runs, because MainWindowVM_ProjectChanged,
            // UpdateErrors and NotifySelectionChanged all iterate it.
            this.Components = new List<ComponentListComponentVM>();

            // All commands are created before the initial MainWindowVM_ProjectChanged call below.
            // That call raises RaiseExecuteChanged on several of them and would otherwise hit
            // null.
            this.SuperviseCommand = new LCommand((x) => OnSuperviseCommand(), (x) => OnSuperviseCommand_CanExecute());
            this.PublishCommand = new LCommand((x) => OnPublishCommand(), (x) => OnPublishCommand_CanExecute());
            this.AddParameterCommand = new LCommand((x) => OnAddParameterCommand(), (x) => OnAddParameterCommand_CanExecute());
            this.AddCalculationCommand = new LCommand((x) => OnAddCalculationCommand(), (x) => OnAddCalculationCommand_CanExecute());
            this.DeleteCommand = new LCommand((x) => OnDeleteCommand(), (x) => OnDeleteCommand_CanExecute());
            this.UnparentCommand = new LCommand((x) => OnUnparentCommand(), (x) => OnUnparentCommand_CanExecute());

            this.AddComponentCommand = new LCommand((x) => OnAddComponentCommand(), (x) => OnAddComponentCommand_CanExecute());
            this.AddComponentPlaceholderCommand = new LCommand((x) => OnAddComponentPlaceholderCommand(), (x) => OnAddComponentPlaceholderCommand_CanExecute());
            this.AddReferencePlaceholderCommand = new LCommand((x) => OnAddReferencePlaceholderCommand(), (x) => OnAddReferencePlaceholderCommand_CanExecute());
            this.CalculateCommand = new LCommand((x) => OnCalculateCommand(), (x) => OnCalculateCommand_CanExecute());
            this.AggregateCommand = new LCommand((x) => OnAggregateCommand(), (x) => OnAggregateCommand_CanExecute());
            this.ImportComponentsCommand = new LCommand((x) => OnImportComponentsCommand(), (x) => OnImportComponentsCommand_CanExecute());
            this.ExportComponentsCommand = new LCommand((x) => OnExportComponentsCommand(), (x) => OnExportComponentsCommand_CanExecute());

            // Starts empty so the first UpdateSlots call has a collection in which to look up
            // earlier expansion states.
            this.Slots = new ObservableCollection<ComponentListSlotVM>();


            // Builds the initial content right away; otherwise the list would stay empty until the
            // next ProjectChanged event.
            if (this.HasProject)
                MainWindowVM_ProjectChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Is called on load or project change.
        /// Shows the components that belong to a project and sets changed events
        /// </summary>
        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            if (MainWindowVM.IsProjectOpen)
            {
                // Project is assigned only when this list shows the open project's own component
                // manager. Lists over other factories keep their Project.
                if (Factory == MainWindowVM.CurrentProject.AllProjectDataManagers.ComponentAndNetworkManager)
                   Project = MainWindowVM.CurrentProject;

                // Suppresses error updates while the VMs are rebuilt. It is set back to true at
                // the end of this branch, which recomputes errors on the new VMs once.
                UpdateErrors = false;


                // Keeps roots given to a read-only list. An editable list, or one whose roots were
                // cleared on close, takes the factory's ComponentRecord.
                if (RootComponents == null)
                    RootComponents = Factory.ComponentRecord;

                // Detaches from the components of the previous VMs before clearing, so re-adding
                // handlers below never subscribes a component twice. Read-only lists never
                // subscribe, because their handlers throw.
                if (!IsReadOnlyList)
                    foreach (var item in Components)
                    {
                        item.Component.PropertyChanged -= (Component_PropertyChanged);
                    }

                // Rebuilt from scratch. Roots the current user cannot read get no VM at all, so
                // they are absent from slots, VM lookups and selection.
                Components.Clear();
                // Only show components that the current user has read access to
                foreach (var c in RootComponents.Where(x=> x.HasAccess(usersManager.CurrentUser, ComponentAccessType.Read)))
                {
                    var vm = VMFromComponent(c, c.CurrentSlot);
                    Components.Add(vm);
                }

                if (!IsReadOnlyList)
                    foreach (var item in Components)
                    {
                        item.Component.PropertyChanged += (Component_PropertyChanged);
                    }

                // Regroups all new VMs into slots; expansion is carried over by slot name.
                UpdateSlots();

                // Recomputes the selection lists, property groups and command states from the new
                // tree.
                OnSelectionChanged(MultiSelectionChangedReason.Other);

                if (!IsReadOnlyList)
                {
                    // Live add and remove tracking applies only to editable lists. The handler is
                    // added on each open, and the close branch removes it from the same collection
                    // before RootComponents is set to null.
                    RootComponents.CollectionChanged += Components_CollectionChanged;
                }

                UpdateErrors = true;
            }
            else
            {
                // On close the VMs are detached and dropped and RootComponents is cleared, so the
                // next open reads the factory's record again.
                if (!IsReadOnlyList)
                    foreach (var item in Components)
                    {
                        item.Component.PropertyChanged -= (Component_PropertyChanged);
                    }

                Components.Clear();
                OnSelectionChanged(MultiSelectionChangedReason.Other);

                if (!IsReadOnlyList)
                { 
                RootComponents.CollectionChanged -= Components_CollectionChanged;
                }
                RootComponents = null;
            }

            // HasProject reads through to mainWindowVM, so it is notified on both branches.
            // AddComponent and Import are refreshed here as well, because they depend on
            // HasProject even when the selection is empty.
            NotifyPropertyChanged(nameof(this.HasProject));
            AddComponentCommand.RaiseExecuteChanged();
            ImportComponentsCommand.RaiseExecuteChanged();
        }

        /// <summary>
        /// Is called if the root component collection changes.
        /// Takes care of adding new VMs or removing unnecessary ones
        /// </summary>
        private void Components_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Enforces the rule that only editable lists subscribe to RootComponents.
            if (IsReadOnlyList)
                throw new NotSupportedException("Readonly Lists may not listen to updates");

            // Collects the VMs created or removed by this change, so only their slots are touched.
            List<ComponentListComponentVM> affectedVMs = new List<ComponentListComponentVM>();

            if (HasProject)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var obj in e.NewItems)
                        {
                            // New roots the user cannot read are skipped, as in the full rebuild.
                            // Each readable one gets a VM, a CurrentSlot listener and an entry in
                            // Components before the slots are updated.
                            if (obj is Component newComp && newComp.HasAccess(usersManager.CurrentUser, ComponentAccessType.Read))
                            {
                                var newVM = VMFromComponent(newComp, newComp.CurrentSlot);
                                affectedVMs.Add(newVM);

                                newComp.PropertyChanged += Component_PropertyChanged;

                                Components.Add(newVM);
                            }
                        }

                        UpdateSlots(affectedVMs, NotifyCollectionChangedAction.Add);
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (var old in e.OldItems)
                        {
                            ((Component)old).PropertyChanged -= (Component_PropertyChanged);

                            // Every removed component is detached, readable or not. RemoveWhere
                            // hands each matching VM to the callback, which records it so it can
                            // be removed from its slot.
                            Components.RemoveWhere(x => x.Component == old, x => affectedVMs.Add(x));
                        }

                        UpdateSlots(affectedVMs, NotifyCollectionChangedAction.Remove);
                        break;

                    // Reset only regroups the existing Components into slots; Components itself is
                    // not rebuilt here.
                    case NotifyCollectionChangedAction.Reset:
                        UpdateSlots();
                        break;
                    // Move and Replace actions end here and throw.
                    default:
                        throw new NotSupportedException("Operation not supported");
                }
            }
        }
        /// <summary>
        /// Is called if a property of a component changes.
        /// Takes care of changing the slot or building new VMs based on the new owner
        /// </summary>
        private void Component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsReadOnlyList)
                throw new NotSupportedException("Readonly Lists may not listen to updates");

            // Only CurrentSlot matters here. The component may leave one slot group and join
            // another, so all slots are regrouped rather than patched.
            if (e.PropertyName == nameof(Component.CurrentSlot))
            {
                UpdateSlots();

                if (sender is Component comp)
                {
                    // After regrouping, the slot named after the component's current slot is
                    // expanded and the component's VM is scrolled into view, so it stays visible
                    // after changing groups.
                    var oldSlot = Slots.FirstOrDefault(x => x.Name == comp.CurrentSlot);
                    if (oldSlot != null)
                        oldSlot.IsExpanded = true;

                    GetVM(comp).BringIntoView();
                }
            }
        }


        /// <summary>
        /// Updates the current list of <see cref="Slots"/> according to their parent <see cref="Components"/>
        /// </summary>
        private void UpdateSlots()
        {
            // Keeps the previous collection so each new slot can inherit IsExpanded from the slot
            // with the same name. Slots with new names start collapsed.
            var oldSlots = Slots;

            // Groups Components by their Slot string. For example, roots in slots A, B and A yield
            // two slot VMs: A with two components and B with one.
            Slots = Components.
                GroupBy(x => x.Slot).
                Select(x =>
                {
                    bool expanded = false;
                    var old = oldSlots.FirstOrDefault(oX => oX.Name == x.Key);
                    if (old != null)
                        expanded = old.IsExpanded;

                    return new ComponentListSlotVM(x.Key, x.ToObservableCollection(), this, this.ServiceProvider) { IsExpanded = expanded };
                }).
                ToObservableCollection();

            // A fresh default view is taken for the new collection, sorted by Name ascending and
            // filtered through ViewFilter. For an ObservableCollection, WPF supplies a
            // ListCollectionView, which this cast relies on.
            var defaultView = CollectionViewSource.GetDefaultView(this.Slots) as ListCollectionView;
            defaultView.SortDescriptions.Add(new SortDescription(nameof(ComponentListSlotVM.Name), ListSortDirection.Ascending));
            defaultView.Filter = ViewFilter;
            this.SlotsView = defaultView;
        }
        /// <summary>
        /// Updates the list of <see cref="Slots"/> according to the changes of a parent <see cref="Component"/>
        /// </summary>
        /// <param name="sources">The <see cref="ComponentListComponentVM"/>s that are added or removed</param>
        private void UpdateSlots(IEnumerable<ComponentListComponentVM> sources, NotifyCollectionChangedAction action)
        {
            // Incremental update used by Components_CollectionChanged. It edits the current Slots
            // collection in place, so its default view keeps its sort and filter.
            switch (action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var source in sources)
                    {
                        // A VM joins the slot with its Slot name, and that slot is created if it
                        // doesn't exist yet. The Contains check keeps a VM from being listed
                        // twice.
                        var slot = Slots.FirstOrDefault(x => x.Name == source.Slot);
                        if (slot == null)
                        {
                            slot = new ComponentListSlotVM(source.Slot,
                                new ObservableCollection<ComponentListComponentVM>() { source }, this, this.ServiceProvider);
                            this.Slots.Add(slot);
                        }
                        else if (!slot.Components.Contains(source))
                            slot.Components.Add(source);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var source in sources)
                    {
                        var slot = Slots.FirstOrDefault(x => x.Name == source.Slot);
                        if (slot != null)
                        {
                            slot.Components.Remove(source);
                            // A slot that loses its last component is removed, so removals never
                            // leave empty slot groups behind.
                            if (slot.ComponentCount == 0)
                                Slots.Remove(slot);
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException("Operation not supported. Use UpdateSlots() instead");
            }
        }


        /// <summary>
        /// Creates a <see cref="ComponentListComponentVM"/> for a <paramref name="component"/>
        /// </summary>
        /// <param name="component">The component that the new VM should represent</param>
        /// <param name="slot">The component's current slot</param>
        private ComponentListComponentVM VMFromComponent(Component component, string slot)
        {
            // Each call creates a new VM, so a component that is re-added to the roots gets a
            // fresh VM rather than a reused one.
            return new ComponentListComponentVM(component, this, null, this.usersManager, this.ServiceProvider);
        }

        /// <summary>
        /// Gets the hierarchy of <see cref="BaseComponentListVM"/>s from a data point. This includes SubComponents, Parameters, ...
        /// </summary>
        /// <param name="target">The data point</param>
        public List<BaseComponentListVM> GetVMHierarchy(Component target)
        {
            // The data path runs root-first; for C inside B inside A it is [A, B, C].
            var hierarchy = GetDataHierarchy(target);

            var result = new List<BaseComponentListVM>();

            // Returns null when the top-level component has no VM, for example when the user lacks
            // read access. Callers must handle null.
            var topLevel = this.Components.FirstOrDefault(x => x != null && x.Component == hierarchy[0]);
            if (topLevel == null)
                return null;

            // A top-level VM without a matching slot breaks the grouping kept by the UpdateSlots
            // methods, so it is reported as an exception.
            var topSlot = this.Slots.FirstOrDefault(x => x.Name == topLevel.Slot);
            if (topSlot == null)
                throw new Exception("Invalid hierarchy");

            // The result starts with the slot, so the example above becomes [slot of A, vmA, vmB,
            // vmC]. Callers expand every element except the last.
            result.Add(topSlot);
            result.Add(topLevel);

            var parent = topLevel;
            for (int i = 1; i < hierarchy.Count; i++)
            {
                // Each step looks only at the direct component children of the previous VM; a
                // missing child VM makes the whole lookup return null.
                var next = (ComponentListComponentVM)parent.ChildrenCollection.FirstOrDefault(x => x is ComponentListComponentVM && ((ComponentListComponentVM)x).Component == hierarchy[i]);
                if (next == null)
                    return null;

                result.Add(next);

                parent = next;
            }

            return result;
        }
        /// <summary>
        /// Gets the hierarchy of <see cref="BaseComponentListVM"/>s from a <paramref name="parameter"/>'s parent <see cref="Component"/>
        /// </summary>
        public List<BaseComponentListVM> GetVMHierarchy(Parameter parameter)
        {
            // Extends the owning component's path with the parameter's VM. A null path is passed
            // on when the component isn't shown, but a shown component without the parameter VM
            // throws.
            var parent = GetVMHierarchy(parameter.Component);
            if (parent == null)
                return null;

            // The last element is the owning component's VM, since the component path ends with
            // one.
            var parentComp = parent[parent.Count - 1] as ComponentListComponentVM;
            if (parentComp != null)
            {
                var p = parentComp.ChildrenCollection.FirstOrDefault(x => x is ComponentListParameterVM && ((ComponentListParameterVM)x).Parameter == parameter);
                if (p == null)
                    throw new Exception("Invalid hierarchy");

                parent.Add(p);
            }
            else
                throw new Exception("Invalid hierarchy");

            return parent;
        }
        /// <summary>
        /// Gets the hierarchy of <see cref="BaseComponentListVM"/>s from a <paramref name="calculation"/>'s parent <see cref="Component"/>
        /// </summary>
        public List<BaseComponentListVM> GetVMHierarchy(Calculation calculation)
        {
            // Same procedure as the parameter overload, matching a calculation VM among the
            // component's children by identity.
            var parent = GetVMHierarchy(calculation.Component);
            if (parent == null)
                return null;

            var parentComp = parent[parent.Count - 1] as ComponentListComponentVM;
            if (parentComp != null)
            {
                var p = parentComp.ChildrenCollection.FirstOrDefault(x => x is ComponentListCalculationVM && ((ComponentListCalculationVM)x).Calculation == calculation);
                if (p == null)
                    throw new Exception("Invalid hierarchy");

                parent.Add(p);
            }
            else
                throw new Exception("Invalid hierarchy");

            return parent;
        }
        /// <summary>
        /// Gets the hierarchy from a <see cref="BaseComponentListVM"/> upwards to the root
        /// </summary>
        public List<BaseComponentListVM> GetVMHierarchy(BaseComponentListVM vm)
        {
            // Walks Parent links up from vm and reverses the list, so the result runs root-first
            // and ends with vm itself. A vm without a Parent yields a one-item list.
            var result = new List<BaseComponentListVM>() { vm };

            var parent = vm;
            while (parent.Parent != null)
            {
                parent = parent.Parent;
                result.Add(parent);
            }

            result.Reverse();

            return result;
        }

        /// <summary>
        /// Gets the data hierarchy of a <see cref="Component"/>. This includes the hierarchy of parent components
        /// </summary>
        private List<Component> GetDataHierarchy(Component target)
        {
            // Follows Parent links from target up to the root. After the reverse the root comes
            // first and target last, which GetVMHierarchy uses to find the top-level VM at index
            // 0.
            var result = new List<Component>() { target };

            var current = target;
            while (current.Parent != null)
            {
                var parent = current.Parent;
                result.Add(parent);

                current = parent;
            }

            result.Reverse();
            return result;
        }

        /// <summary>
        /// Finds the <see cref="BaseComponentListVM"/> representing the requested <paramref name="target"/>
        /// </summary>
        public BaseComponentListVM GetVM(Component target)
        {
            // Depth-first search through each top-level VM, in Components order. Returns the first
            // match, or null if the component has no VM in this list.
            foreach (var c in this.Components)
            {
                var vm = GetVM(target, c);
                if (vm != null)
                    return vm;
            }

            return null;
        }
        /// <summary>
        /// Recursively finds the <see cref="BaseComponentListVM"/> representing the requested <paramref name="target"/> starting from the <paramref name="root"/>
        /// </summary>
        private BaseComponentListVM GetVM(Component target, ComponentListComponentVM root)
        {
            if (root.Component == target)
                return root;

            // Only component children are searched recursively; other kinds of child VM are
            // skipped.
            foreach (var c in root.ChildrenCollection.Where(x => x is ComponentListComponentVM).Cast<ComponentListComponentVM>())
            {
                var vm = GetVM(target, c);
                if (vm != null)
                    return vm;
            }

            return null;
        }
        /// <summary>
        /// Finds the <see cref="BaseComponentListVM"/> representing the requested <paramref name="target"/>
        /// </summary>
        public BaseComponentListVM GetVM(Component target, Slot slot, List<Type> allowedTypes = null)
        {
            // Finds the component's VM, then returns the first child whose exact runtime type is
            // allowed and whose getVMPredicates entry matches slot. Types missing from
            // getVMPredicates, such as parameter and calculation VMs, are never returned.
            // Subclasses aren't matched either, because the lookup uses GetType.
            var parent = GetVM(target) as ComponentListComponentVM;
            if (parent != null)
            {
                foreach (var child in parent.ChildrenCollection)
                {
                    var type = child.GetType();
                    if (allowedTypes == null || allowedTypes.Contains(type))
                    {
                        if (getVMPredicates.TryGetValue(type, out var pred))
                            if (pred((child, slot)))
                                return child;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Finds the <see cref="ComponentListCalculationVM"/> representing the requested <paramref name="calculation"/>
        /// </summary>
        public ComponentListCalculationVM GetVM(Calculation calculation)
        {
            // Null when the owning component has no VM, or when the calculation has no child VM
            // under it.
            var parent = GetVM(calculation.Component) as ComponentListComponentVM;
            if (parent != null)
            {
                return (ComponentListCalculationVM)parent.ChildrenCollection.FirstOrDefault(x => x is ComponentListCalculationVM && ((ComponentListCalculationVM)x).Calculation == calculation);
            }
            return null;
        }
        /// <summary>
        /// Finds the <see cref="ComponentListParameterVM"/> representing the requested <paramref name="parameter"/>
        /// </summary>
        public ComponentListParameterVM GetVM(Parameter parameter)
        {
            // Null when the owning component has no VM, or when the parameter has no child VM
            // under it.
            var parent = GetVM(parameter.Component) as ComponentListComponentVM;
            if (parent != null)
            {
                return (ComponentListParameterVM)parent.ChildrenCollection.FirstOrDefault(x => x is ComponentListParameterVM && ((ComponentListParameterVM)x).Parameter == parameter);
            }
            return null;
        }


        /// <summary>
        /// Slot matchers keyed by exact VM type. Component and component-placeholder VMs hold their
        /// slot as a string, which is compared with SlotFull. Reference and reference-placeholder
        /// VMs hold a Slot, which is compared with == against the given slot.
        /// </summary>
        private static Dictionary<Type, Predicate<(object, Slot)>> getVMPredicates = new Dictionary<Type, Predicate<(object, Slot)>>()
        {
            { typeof(ComponentListComponentVM), (x) => ((ComponentListComponentVM)x.Item1).Slot == x.Item2.SlotFull }
            , { typeof(ComponentListComponentPlaceholderVM),(x) => ((ComponentListComponentPlaceholderVM)x.Item1).Slot == x.Item2.SlotFull }
            , { typeof(ComponentListReferenceVM),(x) => ((ComponentListReferenceVM)x.Item1).Slot == x.Item2 }
            , { typeof(ComponentListReferencePlaceholderVM),(x) => ((ComponentListReferencePlaceholderVM)x.Item1).Slot == x.Item2 }
        };

        #region Selection

        /// <summary>
        /// Is called if the selection of any item in this list contained in this list changes
        /// </summary>
        /// <param name="reasons">All reasons causing a change in selection</param>
        public void OnSelectionChanged(MultiSelectionChangedReason reasons)
        {
            #region Update

            // The selection is read back from the VM tree rather than tracked incrementally, so
            // after this call the Selected* lists mirror the IsSelected flags as they are at that
            // moment.
            this.SelectedObjects = GetSelectedVMs().ToList();

            //Items
            this.SelectedComponents.ForEach(x => x.Component.PropertyChanged -= SelectedComponent_PropertyChanged);
            // The previous components were detached just before this list is replaced. As a result
            // each selected component carries one AccessLocal listener and deselected ones carry
            // none.
            this.SelectedComponents = this.SelectedObjects.Where(x => x is ComponentListComponentVM).Select(x => ((ComponentListComponentVM)x)).ToList();
            this.SelectedComponents.ForEach(x => x.Component.PropertyChanged += SelectedComponent_PropertyChanged);

            // Each typed list keeps only its own VM type, while SelectedObjects holds every
            // selected VM. Comparing the counts therefore tells whether the selection is all of
            // one kind.
            this.SelectedComponentPlaceholders = this.SelectedObjects.Where(x => x is ComponentListComponentPlaceholderVM).Select(x => ((ComponentListComponentPlaceholderVM)x)).ToList();
            this.SelectedReferences = this.SelectedObjects.Where(x => x is ComponentListReferenceVM).Select(x => ((ComponentListReferenceVM)x)).ToList();
            this.SelectedReferencePlaceholders = this.SelectedObjects.Where(x => x is ComponentListReferencePlaceholderVM).Select(x => ((ComponentListReferencePlaceholderVM)x)).ToList();

            this.SelectedParameters = this.SelectedObjects.Where(x => x is ComponentListParameterVM).Select(x => ((ComponentListParameterVM)x)).ToList();
            this.SelectedCalculations = this.SelectedObjects.Where(x => x is ComponentListCalculationVM).Select(x => ((ComponentListCalculationVM)x)).ToList();

            #endregion

            #region Properties

            // Property groups are rebuilt only for lists that show properties and only when there
            // is an actual reason. MultiSelectionChangedReason.None leaves PropertyGroups
            // unchanged.
            if (this.ShowProperties && reasons != MultiSelectionChangedReason.None)
            {
                // Groups are added in this order: components, references, component placeholders,
                // reference placeholders, parameters, calculations. Each kind contributes at most
                // one group.
                List<PropertyItemsGroup> generator = new List<PropertyItemsGroup>();
                generator.AddRange(ComponentsToPropertyEditor());
                generator.AddRange(ReferencesToPropertyEditor());
                generator.AddRange(ComponentPlaceholdersToPropertyEditor());
                generator.AddRange(ReferencePlaceholdersToPropertyEditor());
                generator.AddRange(ParametersToPropertyEditor());
                generator.AddRange(CalculationsToPropertyEditor());

                // When more than one kind is selected, a combined group holding every item is put
                // first. For example, two components and one parameter give two groups, so a group
                // titled with 3 items is inserted at index 0.
                if (generator.Count > 1)
                {
                    var differentGroup = new PropertyItemsGroup(string.Format(Lang.CM_PROP_DIFFERENT_TITLE, generator.SelectMany(x => x.Items).Count()), "differentgroup", generator.SelectMany(x => x.Items));
                    generator.Insert(0, differentGroup);
                }

                this.PropertyGroups = generator;
            }

            #endregion

            #region Update Commands

            // Command states are refreshed after the selection lists are replaced, because every
            // CanExecute check reads them.
            SuperviseCommand.RaiseExecuteChanged();
            PublishCommand.RaiseExecuteChanged();
            AddParameterCommand.RaiseExecuteChanged();
            AddCalculationCommand.RaiseExecuteChanged();
            DeleteCommand.RaiseExecuteChanged();

            AddComponentCommand.RaiseExecuteChanged();
            AddComponentPlaceholderCommand.RaiseExecuteChanged();
            AddReferencePlaceholderCommand.RaiseExecuteChanged();
             
            AggregateCommand.RaiseExecuteChanged();
            CalculateCommand.RaiseExecuteChanged();
            UnparentCommand.RaiseExecuteChanged();
            ExportComponentsCommand.RaiseExecuteChanged();

            #endregion

            NotifySelectionChanged();
        }

        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedComponents"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> ComponentsToPropertyEditor()
        {
            // Iterator that runs only when AddRange in OnSelectionChanged enumerates it. One
            // selected component titles the group with its name; several title it with their
            // count.
            if (SelectedComponents.Count > 0)
            {
                string title = "";

                if (SelectedComponents.Count == 1)
                    title = string.Format(Lang.CM_PROP_COMPONENT_TITLE_SINGLE, SelectedComponents.First().Component.Name);
                else if (SelectedComponents.Count > 1)
                    title = string.Format(Lang.CM_PROP_COMPONENT_TITLE_MULTIPLE, SelectedComponents.Count);

                var group = new PropertyItemsGroup(title, "componentgroup",
                    SelectedComponents.Select(x => PropertyVMFromComponent(x.Component)));

                yield return group;
            }
        }
        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedComponentPlaceholders"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> ComponentPlaceholdersToPropertyEditor()
        {
            if (SelectedComponentPlaceholders.Count > 0)
            {
                string title = "";

                // A single placeholder is titled by its slot, converted to text through
                // SlotWithExtensionToStringConverter with the invariant culture.
                if (SelectedComponentPlaceholders.Count == 1)
                {
                    var converter = new SlotWithExtensionToStringConverter();
                    title = string.Format(Lang.CM_PROP_COMPONENT_PLACEHOLDER_TITLE_SINGLE, converter.Convert(SelectedComponentPlaceholders.First().Slot, typeof(string), null, CultureInfo.InvariantCulture));
                }
                else if (SelectedComponentPlaceholders.Count > 1)
                    title = string.Format(Lang.CM_PROP_COMPONENT_PLACEHOLDER_TITLE_MULTIPLE, SelectedComponentPlaceholders.Count);

                var group = new PropertyItemsGroup(title, "componentplaceholdergroup",
                    SelectedComponentPlaceholders.Select(x => PropertyVMFromComponentPlaceholder(x.Slot, x.ParentComponent)));

                yield return group;
            }
        }
        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedParameters"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> ParametersToPropertyEditor()
        {
            if (SelectedParameters.Count > 0)
            {
                string title = "";

                if (SelectedParameters.Count == 1)
                    title = string.Format(Lang.CM_PROP_PARAMETER_TITLE_SINGLE, SelectedParameters.First().Parameter.Name);
                else if (SelectedParameters.Count > 1)
                    title = string.Format(Lang.CM_PROP_PARAMETER_TITLE_MULTIPLE, SelectedParameters.Count);

                var group = new PropertyItemsGroup(title, "parametergroup",
                    SelectedParameters.Select(x => PropertyVMFromParameter(x.Parameter)));

                yield return group;
            }
        }
        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedReferences"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> ReferencesToPropertyEditor()
        {
            if (SelectedReferences.Count > 0)
            {
                string title = "";

                if (SelectedReferences.Count == 1)
                {
                    // A single reference is titled by the name of the component it references.
                    title = string.Format(Lang.CM_PROP_REFERENCE_TITLE_SINGLE, SelectedReferences.First().Reference.Reference.Name);
                }
                else if (SelectedReferences.Count > 1)
                    title = string.Format(Lang.CM_PROP_REFERENCE_TITLE_MULTIPLE, SelectedReferences.Count);

                var group = new PropertyItemsGroup(title, "componentreferencesgroup",
                    SelectedReferences.Select(x => PropertyVMFromReference(x.Reference, x.ParentComponent)));

                yield return group;
            }
        }
        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedReferencePlaceholders"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> ReferencePlaceholdersToPropertyEditor()
        {
            if (SelectedReferencePlaceholders.Count > 0)
            {
                var converter = new SlotWithExtensionToStringConverter();

                string title = "";

                // A single reference placeholder is titled by its slot, converted to text with the
                // same converter used for component placeholders.
                if (SelectedReferencePlaceholders.Count == 1)
                {
                    title = string.Format(Lang.CM_PROP_REFERENCEPLACEHOLDER_TITLE_SINGLE, converter.Convert(SelectedReferencePlaceholders.First().Slot, typeof(string), null, CultureInfo.InvariantCulture));
                }
                else if (SelectedReferencePlaceholders.Count > 1)
                    title = string.Format(Lang.CM_PROP_REFERENCE_TITLE_MULTIPLE, SelectedReferencePlaceholders.Count);

                var group = new PropertyItemsGroup(title, "componentreferenceplaceholdersgroup",
                    SelectedReferencePlaceholders.Select(x => PropertyVMFromReferencePlaceholder(x.Reference, x.ParentComponent)));

                yield return group;
            }
        }
        /// <summary>
        /// Creates <see cref="PropertyItemsGroup"/>s from all <see cref="SelectedCalculations"/>
        /// </summary>
        private IEnumerable<PropertyItemsGroup> CalculationsToPropertyEditor()
        {
            if (SelectedCalculations.Count > 0)
            {
                string title = "";

                if (SelectedCalculations.Count == 1)
                    title = string.Format(Lang.CM_PROP_CALCULATION_TITLE_SINGLE, SelectedCalculations.First().Calculation.Name);
                else if (SelectedCalculations.Count > 1)
                    title = string.Format(Lang.CM_PROP_CALCULATION_TITLE_MULTIPLE, SelectedCalculations.Count);

                var group = new PropertyItemsGroup(title, "calculationsgroup",
                    SelectedCalculations.Select(x => PropertyVMFromCalculation(x.Calculation)));

                yield return group;
            }
        }

        /// <summary>
        /// Is called if the property of a <see cref="SelectedComponents"/> changes
        /// </summary>
        private void SelectedComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AccessLocal changes matter here: the four commands refreshed below check the
            // write, supervise or release rights of the selected components.
            if (e.PropertyName == nameof(Component.AccessLocal))
            {
                SuperviseCommand.RaiseExecuteChanged();
                PublishCommand.RaiseExecuteChanged();
                AddCalculationCommand.RaiseExecuteChanged();
                AddParameterCommand.RaiseExecuteChanged();
            }
        }

        /// <summary>
        /// Creates a property vm from a <see cref="Component"/>
        /// </summary>
        private object PropertyVMFromComponent(Component comp)
        {
            // The component, placeholder, reference and reference-placeholder wrappers all reuse
            // ComponentPropertyDescriptor, while parameters use ParameterPropertyDescriptor. Each
            // wrapped VM is told whether the list is read-only.
            return new PropertyEditorTypeDescriptor<ComponentPropertyVM>(
                            new ComponentPropertyVM(comp, this.IsReadOnlyList, this, this.usersManager),
                            (prop, val) => new ComponentPropertyDescriptor(prop, val, this.usersManager));
        }
        /// <summary>
        /// Creates a property vm from a <see cref="Parameter"/>
        /// </summary>
        private object PropertyVMFromParameter(Parameter parameter)
        {
            // Unlike the other property VMs, this one receives mainWindowVM instead of this list.
            return new PropertyEditorTypeDescriptor<ParameterPropertyVM>(
                             new ParameterPropertyVM(parameter, this.IsReadOnlyList, this.mainWindowVM, this.usersManager),
                             (prop, val) => new ParameterPropertyDescriptor(prop, val, this.usersManager));
        }
        /// <summary>
        /// Creates a property vm from a <see cref="ComponentPlaceholderPropertyVM"/>
        /// </summary>
        private object PropertyVMFromComponentPlaceholder(string slot, Component parent)
        {
            return new PropertyEditorTypeDescriptor<ComponentPlaceholderPropertyVM>(
                 new ComponentPlaceholderPropertyVM(slot, parent, this.IsReadOnlyList, this.usersManager),
                 (prop, val) => new ComponentPropertyDescriptor(prop, val, this.usersManager));
        }
        /// <summary>
        /// Creates a property vm from a <see cref="ComponentReference"/>
        /// </summary>
        private object PropertyVMFromReference(ComponentReference reference, Component parentComponent)
        {
            return new PropertyEditorTypeDescriptor<ComponentReferencePropertyVM>(
                             new ComponentReferencePropertyVM(reference, parentComponent, this.IsReadOnlyList, this.usersManager),
                             (prop, val) => new ComponentPropertyDescriptor(prop, val, this.usersManager));
        }
        /// <summary>
        /// Creates a property vm from a <see cref="ComponentReferencePlaceholderPropertyVM"/>
        /// </summary>
        private object PropertyVMFromReferencePlaceholder(ComponentReference reference, Component parentComponent)
        {
            return new PropertyEditorTypeDescriptor<ComponentReferencePlaceholderPropertyVM>(
                            new ComponentReferencePlaceholderPropertyVM(reference, parentComponent, this.IsReadOnlyList, this.usersManager),
                            (prop, val) => new ComponentPropertyDescriptor(prop, val, this.usersManager));
        }
        /// <summary>
        /// Creates a property vm from a <see cref="Calculation"/>
        /// </summary>
        private object PropertyVMFromCalculation(Calculation calculation)
        {
            // Calculations are not wrapped in PropertyEditorTypeDescriptor. They are made
            // read-only through ReadonlyTypeDescriptor when the list is read-only or the user
            // lacks write access to the owning component.
            var calcVm = new CalculationPropertyVM(calculation, this, this.usersManager, this.ServiceProvider);
            if (this.IsReadOnlyList || !calculation.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write))
            {
                return new ReadonlyTypeDescriptor<CalculationPropertyVM>(calcVm);
            }
            else
                return calcVm;
        }

        #endregion

        /// <summary>
        /// Gets all currently selected <see cref="BaseComponentListVM"/> in this list.
        /// </summary>
        private IList<BaseComponentListVM> GetSelectedVMs()
        {
            var resultList = new List<BaseComponentListVM>();

            // Each top-level VM adds its selected items to the shared list, so the order follows
            // Components.
            Components.ForEach(x => x.GetSelectedChildren(resultList));

            return resultList;
        }

        /// <summary>
        /// Deselects all <see cref="BaseComponentListVM"/>s in this list
        /// </summary>
        public void DeselectAll()
        {
            this.Components.ForEach(x => DeselectAll(x));
        }
        /// <summary>
        /// Deselects all <see cref="BaseComponentListVM"/>s recursively 
        /// </summary>
        /// <param name="root">The starting point where the process should start</param>
        private void DeselectAll(BaseComponentListVM root)
        {
            // Clears IsSelected on every VM reached. Only component VMs are descended into; other
            // VMs are cleared without visiting children.
            root.IsSelected = false;
            if (root is ComponentListComponentVM)
                ((ComponentListComponentVM)root).ChildrenCollection.ForEach(x => DeselectAll(x));
        }

        /// <summary>
        /// Checks whether all selected <see cref="Components"/> give the current user the required permissions
        /// </summary>
        /// <param name="type">The required permissions</param>
        private bool SelectionHasPermission(ComponentAccessType type)
        {
            // Checks the flags that the current user's role has in each selected component's
            // AccessLocal. With no selection, All returns true, so callers add their own Count > 0
            // check.
            return SelectedComponents.All(x => x.Component.AccessLocal[usersManager.CurrentUser.Role].AccessTypeFlags.HasFlag(type));
        }

        #region Commands

        #region Supervise Command

        private void OnSuperviseCommand()
        {
            // Re-checks CanExecute so the action runs only when the current selection allows it.
            if (this.OnSuperviseCommand_CanExecute())
            {
                var mService = this.ServiceProvider.GetService<IMessageService>();
                // The confirmation defaults to Yes. On Yes, each selected component records the
                // current time as LastAccess_Supervize for the user's role.
                var result = mService.ShowMessage(Lang.CM_COMPONENT_ASKSUPERVISE, MessageBoxButton.YesNo, MessageBoxResult.Yes, Lang.CM_COMPONENT_ASKSUPERVISE_TITLE, MessageType.Question);
                if (result == MessageBoxResult.Yes)
                    this.SelectedComponents.ForEach(x => x.Component.AccessLocal[usersManager.CurrentUser.Role].LastAccess_Supervize = DateTime.Now);
            }

            // Focus is requested whether or not anything was done.
            RequestFocus?.Invoke(this, EventArgs.Empty);
        }
        private bool OnSuperviseCommand_CanExecute()
        {
            // Requires a non-empty selection made only of components (equal counts) and supervise
            // rights on every one of them.
            return !IsReadOnlyList && SelectedComponents.Count > 0 &&
                SelectionHasPermission(ComponentAccessType.Supervise) && SelectedComponents.Count == SelectedObjects.Count;
        }

        #endregion

        #region Publish Command

        private void OnPublishCommand()
        {
            if (this.OnPublishCommand_CanExecute())
            {
                var mService = this.ServiceProvider.GetService<IMessageService>();
                // Same flow as supervising, except the dialog defaults to No and the release
                // timestamp is set.
                var result = mService.ShowMessage(Lang.CM_COMPONENT_ASKRELEASE, MessageBoxButton.YesNo, MessageBoxResult.No, Lang.CM_COMPONENT_ASKRELEASE_TITLE, MessageType.Question);
                if (result == MessageBoxResult.Yes)
                    this.SelectedComponents.ForEach(x => x.Component.AccessLocal[usersManager.CurrentUser.Role].LastAccess_Release = DateTime.Now);
            }

            RequestFocus?.Invoke(this, EventArgs.Empty);
        }
        private bool OnPublishCommand_CanExecute()
        {
            return !IsReadOnlyList && SelectedComponents.Count > 0 &&
                SelectionHasPermission(ComponentAccessType.Release) && SelectedComponents.Count == SelectedObjects.Count;
        }

        #endregion

        #region AddParameter Command

        private void OnAddParameterCommand()
        {
            RequestFocus?.Invoke(this, EventArgs.Empty);
            if (OnAddParameterCommand_CanExecute())
            {
                // Searches for a unique name: the format is first filled with an empty string,
                // then with 1, 2, and so on, until no contained parameter uses it. For example, if
                // the empty-index name and index 1 are taken, the parameter gets index 2.
                string newParameterName = string.Format(Lang.CM_NEWPARAMETER_NAME_FORMAT, "");
                int i = 0;

                while (SelectedComponents[0].Component.ContainedParameters.Any(x => x.Value.Name == newParameterName))
                {
                    i++;
                    newParameterName = string.Format(Lang.CM_NEWPARAMETER_NAME_FORMAT, i);
                }

                // The new parameter starts at 0.0 with all parameter operations allowed and is
                // added under the current user's role.
                Parameter newParameter = new Parameter(newParameterName, Lang.CM_NEWPARAMETER_UNIT, 0.0, ParameterOperations.All);
                ComponentParameters.AddParameter(SelectedComponents[0].Component, newParameter, usersManager.CurrentUser.Role);

                // The parameter VM is expected in ChildrenCollection right after adding. If it
                // isn't there, the parameter is still added but nothing gets selected.
                var item = SelectedComponents[0].ChildrenCollection.FirstOrDefault(x => x is ComponentListParameterVM && ((ComponentListParameterVM)x).Parameter == newParameter) as ComponentListParameterVM;
                if (item != null)
                {
                    SelectedComponents[0].IsExpanded = true;

                    DeselectAll();

                    item.IsSelected = true;
                    item.IsEditing = true;
                    item.BringIntoView();
                }
            }
        }
        private bool OnAddParameterCommand_CanExecute()
        {
            // Exactly one selected object, which must be a component the user may write.
            return !IsReadOnlyList && SelectedComponents.Count == 1 &&
                SelectionHasPermission(ComponentAccessType.Write) && SelectedComponents.Count == SelectedObjects.Count;
        }

        #endregion

        #region Delete Command

        private void OnDeleteCommand()
        {
            RequestFocus?.Invoke(this, EventArgs.Empty);
            if (OnDeleteCommand_CanExecute())
            {
                // Snapshot of the selection, so deletion works on a fixed list even after
                // DeselectAll changes selection state.
                var toDelete = SelectedObjects.ToList();

                var dialogVM = new DeleteComponentDialogVM(toDelete, this.ServiceProvider, usersManager);

                // Without problems the dialog is skipped and deletion proceeds as if confirmed. A
                // dialog that returns false or null deletes nothing.
                bool? result = true;
                if (dialogVM.Problems.Count > 0)
                {
                    var window = new DeleteDialogWindow(dialogVM);
                    window.Owner = this.ServiceProvider.GetService<Window>();
                    result = window.ShowWindowDialog();
                }

                if (result == true)
                {
                    // Problems are solved before anything is deleted. The tree is then deselected,
                    // and each VM deletes its item for the current user.
                    dialogVM.SolveProblems();

                    DeselectAll();
                    toDelete.ForEach(x => x.Delete(usersManager.CurrentUser));
                }
            }
        }
        private bool OnDeleteCommand_CanExecute()
        {
            // Every selected VM, of any kind, must allow deletion by the current user.
            return !IsReadOnlyList && SelectedObjects.Count > 0 && SelectedObjects.All(x => x.CanDelete(usersManager.CurrentUser));
        }

        #endregion

        #region AddComponent Command

        private void OnAddComponentCommand()
        {
            RequestFocus?.Invoke(this, EventArgs.Empty);

            // Always offers the single base slot "Undefined Slot". Under a selected parent, new
            // components land in Undefined Slot_00, _01 and so on; at root level they go to the
            // slot named exactly Undefined Slot.
            AddComponent(Lang.CM_COMPONENT_NEW_NAME, Lang.CM_COMPONENT_NEW_NAME_COLLISION, new List<string>() { "Undefined Slot" });
        }
        private bool OnAddComponentCommand_CanExecute()
        {
            if (!HasProject || IsReadOnlyList)
                return false;

            // Allowed at root level when nothing is selected, or inside a single selected
            // component the user may write. AddComponent uses that component as the parent.
            var rootAccess = (SelectedObjects.Count == 0);
            var insideComponentAccess = (SelectedObjects.Count == 1 && SelectedComponents.Count == 1 && SelectedComponents[0].Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write));
            return HasProject && (rootAccess || insideComponentAccess);
        }

        #endregion

        #region AddComponentPlaceholder Command

        private void OnAddComponentPlaceholderCommand()
        {
            if (OnAddComponentPlaceholderCommand_CanExecute())
            {
                var comp = SelectedComponents[0];

                // Picks the lowest free Undefined Slot_0n among the existing sub-component slots
                // and adds an empty slot there, which appears as a component placeholder VM.
                var nextSlot = FindAvailableSlot(new List<string>() { "Undefined Slot" }, comp.Component.ContainedComponents.Keys);

                ComponentManagement.AddSubComponentSlot(comp.Component, nextSlot, usersManager.CurrentUser.Role);

                // The placeholder is matched by its slot string, and it is selected and scrolled
                // to only if its VM already exists.
                var newItem = comp.ChildrenCollection.FirstOrDefault(x => x is ComponentListComponentPlaceholderVM && ((ComponentListComponentPlaceholderVM)x).Slot == nextSlot);
                if (newItem != null)
                {
                    comp.IsExpanded = true;

                    DeselectAll();

                    newItem.IsSelected = true;
                    newItem.BringIntoView();
                }
            }
        }
        private bool OnAddComponentPlaceholderCommand_CanExecute()
        {
            if (!HasProject || IsReadOnlyList)
                return false;

            return (SelectedObjects.Count == 1 && SelectedComponents.Count == 1 && SelectedComponents[0].Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write));
        }

        #endregion

        #region AddReferencePlaceholder Command

        private void OnAddReferencePlaceholderCommand()
        {
            if (OnAddReferencePlaceholderCommand_CanExecute())
            {
                var comp = SelectedComponents[0];

                // Used names come from the SlotFull of each reference's slot, so the new reference
                // slot gets the next free Undefined Slot_0n.
                var nextSlot = FindAvailableSlot(new List<string>() { "Undefined Slot" }, comp.Component.ReferencedComponents.Select(x => x.ReferenceFunction.SlotFull));

                ComponentManagement.AddReferencedComponentSlot(comp.Component, new Slot(nextSlot), usersManager.CurrentUser.Role);

                var newItem = comp.ChildrenCollection.FirstOrDefault(x => x is ComponentListReferencePlaceholderVM && ((ComponentListReferencePlaceholderVM)x).Slot.SlotFull == nextSlot);
                if (newItem != null)
                {
                    comp.IsExpanded = true;

                    DeselectAll();

                    newItem.IsSelected = true;
                    newItem.BringIntoView();
                }
            }
        }
        private bool OnAddReferencePlaceholderCommand_CanExecute()
        {
            if (!HasProject || IsReadOnlyList)
                return false;

            return (SelectedObjects.Count == 1 && SelectedComponents.Count == 1 && SelectedComponents[0].Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write));
        }

        #endregion

        #region AddCalculation Command

        private void OnAddCalculationCommand()
        {
            if (OnAddCalculationCommand_CanExecute())
            {
                var comp = SelectedComponents[0];

                // Calculation names start at index 0 and count up until no contained calculation
                // uses the name.
                int i = 0;
                var name = string.Format(Lang.CM_DEFAULT_CALC_NAME, i);
                while (comp.Component.ContainedCalculations.Any(x => x.Name == name))
                {
                    i++;
                    name = string.Format(Lang.CM_DEFAULT_CALC_NAME, i);
                }

                // The calculation is created for the current user. Its VM is then found by
                // identity, selected, scrolled into view and put into editing.
                var calc = ComponentCalculations.CreateEmptyCalculation(comp.Component, name, usersManager.CurrentUser);

                var item = comp.ChildrenCollection.FirstOrDefault(x => x is ComponentListCalculationVM && ((ComponentListCalculationVM)x).Calculation == calc);
                if (item != null)
                {
                    DeselectAll();
                    comp.IsExpanded = true;
                    item.IsSelected = true;
                    item.BringIntoView();
                    item.IsEditing = true;
                }
            }
        }
        private bool OnAddCalculationCommand_CanExecute()
        {
            if (!HasProject || IsReadOnlyList)
                return false;

            return (SelectedObjects.Count == 1 && SelectedComponents.Count == 1 && SelectedComponents[0].Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write));
        }

        #endregion

        #region Calculate Command

        private void OnCalculateCommand()
        {
            if (OnCalculateCommand_CanExecute())
            {
                // Selected descendants are dropped first, so each subtree is processed once from
                // its topmost selected component. Mappings are evaluated before the calculation
                // chains run with the project's value manager and the captured dispatcher.
                foreach (var c in GetSelectionWithoutChildren())
                {
                    ComponentMapping.EvaluateAllMappings(c, true);
                    ComponentCalculations.ExecuteAllCalculationChains(c, true, null, this.mainWindowVM.CurrentProject.AllProjectDataManagers.ValueManager, this.Dispatcher);
                }
            }
        }
        private bool OnCalculateCommand_CanExecute()
        {
            // Also requires an open project, because the value manager is read from
            // CurrentProject.
            return !IsReadOnlyList && SelectedComponents.Count > 0 && mainWindowVM.CurrentProject != null;
        }

        #endregion

        #region Aggregate Command

        private void OnAggregateCommand()
        {
            if (OnAggregateCommand_CanExecute())
            {
                // Aggregation also runs once per topmost selected component, using the project's
                // value manager.
                foreach (var c in GetSelectionWithoutChildren())
                    ComponentParameters.PerformAggregation(c, true, this.mainWindowVM.CurrentProject.AllProjectDataManagers.ValueManager);
            }
        }
        private bool OnAggregateCommand_CanExecute()
        {
            return !IsReadOnlyList && SelectedComponents.Count > 0;
        }

        #endregion

        #region Unparent Command

        private void OnUnparentCommand()
        {
            if (this.OnUnparentCommand_CanExecute())
            {
                // Unparenting is a move with a null target, meaning root level, so it goes through
                // the same problem dialog and reselection as drag and drop.
                this.CopyOrMoveComponent(SelectedComponents.Select(x => x.Component).ToList(), DragDropEffects.Move, null);
            }
        }
        private bool OnUnparentCommand_CanExecute()
        {
            // Each selected component must be writable and have a writable parent, so a root
            // component can't be unparented.
            return !IsReadOnlyList
                && SelectedComponents.Count > 0
                && SelectedComponents.All(comp => comp.Component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write)
                && comp.Component.Parent != null
                && comp.Component.Parent.HasAccess(usersManager.CurrentUser, ComponentAccessType.Write));
        }

        #endregion

        #region ExportComponents Command

        private void OnExportComponentsCommand()
        {
            // Returns silently when no save-file service is available or when no file is chosen.
            var saveFileDialog = this.ServiceProvider.GetService<ISaveFileService>();
            if (saveFileDialog == null)
                return;

            var file = saveFileDialog.SaveFile(Lang.CM_EXPORT_COMPONENT_TITLE, Lang.SIM_FILTER_ZIP_FILES + "|" + Lang.SIM_FILTER_ALL_FILES, Lang.CM_EXPORT_LIB_DEFAULT_NAME);
            if (file != null)
            {
                // Writes the selected components of Factory to the chosen file.
                ProjectExportImport.SaveSelectiveComponentAndValuesFile(file, this.Factory, SelectedComponents.Select(x => x.Component));
            }
        }
        private bool OnExportComponentsCommand_CanExecute()
        {
            // Export needs only a non-empty component selection, so it is also available in
            // read-only lists.
            return SelectedComponents.Count > 0;
        }

        #endregion

        #region ImportComponents Command

        private void OnImportComponentsCommand()
        {
            var openFileDialog = this.ServiceProvider.GetService<IOpenFileService>();
            if (openFileDialog == null)
                return;

            var file = openFileDialog.OpenFile(Lang.CM_IMPORT_COMPONENT_TITLE, Lang.SIM_FILTER_ZIP_FILES + "|" + Lang.SIM_FILTER_ALL_FILES);
            if (file != null)
            {
                // Merges into the main window's current project, which need not own Factory.
                ProjectExportImport.MergeComponentAndValuesFileWithProject(this.mainWindowVM.CurrentProject, file);
            }
        }
        private bool OnImportComponentsCommand_CanExecute()
        {
            return !IsReadOnlyList && this.HasProject;
        }

        #endregion

        #endregion

        #region Commons

        /// <summary>
        /// Checks whether this list object manages <see cref="Component"/>s, <see cref="Parameter"/>s and <see cref="Calculation"/>s
        /// that may be dragged
        /// </summary>
        public bool CanDrag()
        {
            // Dragging needs a selection of a single kind: all parameters, all components or all
            // calculations. Mixed selections, placeholders and references can't be dragged.
            return (this.SelectedParameters.Count > 0 && this.SelectedObjects.Count == this.SelectedParameters.Count)
                    || (this.SelectedComponents.Count > 0 && this.SelectedObjects.Count == this.SelectedComponents.Count)
                    || (this.SelectedCalculations.Count > 0 && this.SelectedObjects.Count == this.SelectedCalculations.Count);
        }

        /// <summary>
        /// Finds an available slot with the lowest number possible
        /// </summary>
        /// <param name="availableSlotsWithoutExtension">Slots that are possible without the extension</param>
        /// <param name="alreadyUsedSlots">Slots that are already used</param>
        public static string FindAvailableSlot(List<string> availableSlotsWithoutExtension, IEnumerable<string> alreadyUsedSlots)
        {
            // Tries every base name with the suffix _0 followed by the extension, and raises the
            // extension until a free name turns up. For example, with base [Undefined Slot] and
            // Undefined Slot_00 used, it returns Undefined Slot_01. Extension 10 produces _010.
            int extension = 0;

            while (true)
            {
                foreach (var slot in availableSlotsWithoutExtension)
                {
                    var testSlot = slot + "_0" + extension.ToString();
                    if (!alreadyUsedSlots.Contains(testSlot))
                        return testSlot;
                    // otherwise continue with next slot
                }
                extension++;
            }
        }

        /// <summary>
        /// Finds an available name for a new component based in the desired name and optional parent component
        /// </summary>
        /// <param name="parentComponent">The parent component where the new component is to be placed</param>
        /// <param name="initialName">The desired name of the component</param>
        /// <returns>The initial name if no component with this name exists, otherwise a new name based in this component's name</returns>
        public string FindAvailableComponentName(Component parentComponent, string initialName, string collisionNameFormat)
        {
            // Names are compared against the root components, or against the non-null
            // sub-components of parentComponent.
            IEnumerable<Component> components = RootComponents;
            if (parentComponent != null)
                components = parentComponent.ContainedComponents.Values.Where(x => x != null).ToList();

            var newName = initialName;

            // With a null collision format, the initial name is returned even if it is taken.
            // Otherwise indices start at 1; for example, with format "New ({0})" and both "New"
            // and "New (1)" taken, the result is "New (2)".
            if (collisionNameFormat != null)
            {
                int i = 1;
                while (components.Any(x => x.Name == newName))
                {
                    newName = string.Format(collisionNameFormat, i);
                    i++;
                }
            }

            return newName;
        }

        /// <summary>
        /// Applies a filter to the <see cref="Slots"/> and refreshes the view
        /// </summary>
        /// <param name="filter">The filter that is applied</param>
        /// <param name="highlightRegex">Gets or sets a Regex to highlight matching texts on the <see cref="Slots"/>' target objects</param>
        public void Filter(IFilter filter, Regex highlightRegex)
        {
            // Each slot evaluates the filter and highlight for itself. Refresh then re-runs
            // ViewFilter, so slots without a match are hidden.
            foreach (var slot in this.Slots)
            {
                slot.Filter(filter, highlightRegex);
            }

            slotsView?.Refresh();
        }
        /// <summary>
        /// Filters according to the <see cref="ComponentListSlotVM.IsMatch"/>
        /// </summary>
        private bool ViewFilter(object obj)
        {
            // Items that aren't slots are never shown.
            var vm = obj as ComponentListSlotVM;
            return vm != null && vm.IsMatch;
        }

        #region Add in code

        /// <summary>
        /// Gets all selected components without the child components if their parents are also selected
        /// </summary>
        /// <remarks>If a parent is selected, all childs and their childs will be calculated</remarks>
        private List<Component> GetSelectionWithoutChildren()
        {
            // Removes every selected component that has a selected ancestor; for example, with A,
            // its child B and its grandchild C all selected, only A remains. The index is stepped
            // back after each removal so the next item isn't skipped.
            var componentsToCalculate = SelectedComponents.Select(x => x.Component).ToList();
            for (int i = 0; i < componentsToCalculate.Count; i++)
            {
                var comp = componentsToCalculate[i];
                var parents = GetDataHierarchy(comp);
                // Drops the component itself, leaving only its ancestors.
                parents.RemoveAt(parents.Count - 1);

                if (parents.Any(x => componentsToCalculate.Contains(x)))
                {
                    componentsToCalculate.RemoveAt(i); i--;
                }
            }

            return componentsToCalculate;
        }

        /// <summary>
        /// Adds a new component with the <paramref name="desiredName"/> to the (optionally) selected component. If no component is selected, the new component is placed inside the <see cref="RootComponents"/> list 
        /// </summary>
        /// <param name="desiredName">The desired name of the new component</param>
        /// <param name="nameCollisionFormat">If the desired name of the component is already in use, this format string is used to create a new component with an index as format argument</param>
        /// <param name="possibleSlots">All slots that the new component may be placed in. Its final destination is determined by availability.
        /// The slot may not contain the slot seperator '_0'</param>
        public Component AddComponent(string desiredName, string nameCollisionFormat, List<string> possibleSlots, bool startEditing = true)
        {
            if (desiredName == null)
                throw new ArgumentNullException(nameof(desiredName));
            if (possibleSlots == null)
                throw new ArgumentNullException(nameof(possibleSlots));
            // An empty possibleSlots list is also rejected, with ArgumentNullException.
            if (possibleSlots.Count <= 0)
                throw new ArgumentNullException($"{nameof(possibleSlots)} may not be empty");

            Component parentComponent = null;
            ComponentListComponentVM vmParentComponent = null;
            // Only the first selected component becomes the parent. With no component selected,
            // the new one goes to root level.
            if (SelectedComponents.Count > 0)
            {
                parentComponent = SelectedComponents[0].Component;
                vmParentComponent = SelectedComponents[0];
            }

            var newName = FindAvailableComponentName(parentComponent, desiredName, nameCollisionFormat);

            // The parent's AccessLocal, or null at root level, is passed to the factory for the
            // new component.
            var newComponent = Factory.CreateEmptyComponent(true, true, parentComponent?.AccessLocal);
            newComponent.Name = newName;

            if (parentComponent != null)
            {
                List<string> usedSlots = new List<string>();
                if (parentComponent != null)
                    usedSlots = parentComponent.ContainedComponents.Keys.ToList();

                // Under a parent, the slot gets the lowest free extension, for example Undefined
                // Slot_00. The slot is added before the component is placed into it.
                var nextSlot = FindAvailableSlot(possibleSlots, usedSlots);

                ComponentManagement.AddSubComponentSlot(parentComponent, nextSlot, usersManager.CurrentUser.Role);
                ComponentManagement.AddSubComponent(parentComponent, nextSlot, newComponent, usersManager.CurrentUser.Role);

                // Refreshes the parent's children view so the new child appears.
                vmParentComponent.ChildrenView.Refresh();
            }
            else
            {
                // At root level the slot is the first base name without an extension. The
                // Undefined Slot group's view is refreshed if that group exists.
                newComponent.CurrentSlot = possibleSlots.First();

                var undefinedSlot = Slots.FirstOrDefault(x => x.Name == "Undefined Slot");
                undefinedSlot?.ChildrenView.Refresh();
            }
            // Wait for RootComponents.CollectionChanged Event to create VM and add to GUI

            var hierarchy = GetVMHierarchy(newComponent);
            // If no VM path exists yet, the component is returned without being selected.
            if (hierarchy == null)
                return newComponent;
            // Expands the slot and the ancestors but not the new component itself, then selects it
            // alone, scrolls to it and optionally starts editing.
            for (int i = 0; i < hierarchy.Count - 1; i++)
                hierarchy[i].IsExpanded = true;

            var vm = hierarchy[hierarchy.Count - 1];
            DeselectAll();
            vm.IsSelected = true;
            vm.BringIntoView();
            if (startEditing)
                vm.IsEditing = true;
            return newComponent;
        }

        /// <summary>
        /// Checks whether the data contains valid components that can be dropped onto a parent component
        /// </summary>
        public (DragDropEffects, string) AcceptsDrop(System.Windows.IDataObject data)
        {
            // Only a List<Component> payload is accepted. Every component, and its parent if it
            // has one, must be writable; then both copy and move are offered. The message is
            // always null.
            if (data.GetDataPresent(typeof(List<Component>)))
            {
                if (((List<Component>)data.GetData(typeof(List<Component>))).All(x => x.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write)
                    && (x.Parent == null || x.Parent.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write))))
                    return (DragDropEffects.Copy | DragDropEffects.Move, null);
            }

            return (DragDropEffects.None, null);
        }
        /// <summary>
        /// Accepts data containing valid components and copies or moves the components into this list
        /// </summary>
        public void Drop(System.Windows.IDataObject data, DragDropEffects effect)
        {
            if (data.GetDataPresent(typeof(List<Component>)))
            {
                // Combined or other effects are ignored. The access check is repeated, and
                // accepted components always go to root level.
                if (effect == DragDropEffects.Move || effect == DragDropEffects.Copy)
                {
                    var (effects, message) = AcceptsDrop(data);
                    if (effects != DragDropEffects.None)
                    {
                        var components = (List<Component>)data.GetData(typeof(List<Component>));
                        CopyOrMoveComponent(components, effect, null);
                    }
                }
            }
        }

        /// <summary>
        /// Copies or moves the components into the given parent
        /// </summary>
        /// <param name="components">The components to be moved or copied</param>
        /// <param name="effect">Gets or Sets the effect of component transfer (copy or move)</param>
        /// <param name="targetParent">The component into which the components are placed. Null places them at the root level</param>
        public void CopyOrMoveComponent(List<Component> components, DragDropEffects effect, ComponentListComponentVM targetParent)
        {
            // Only moves build a problem dialog; copies start with result true and skip it.
            MoveComponentDeleteDialogVM dialogVM = null;

            bool? result = true;
            if (effect == DragDropEffects.Move)
            {
                dialogVM = new MoveComponentDeleteDialogVM(components, targetParent?.Component, this.ServiceProvider, usersManager, this);

                if (dialogVM.Problems.Count > 0)
                {
                    var window = new DeleteDialogWindow(dialogVM);
                    window.Owner = this.ServiceProvider.GetService<Window>();
                    result = window.ShowWindowDialog();
                }
            }

            if (result == true)
            {
                if (effect == DragDropEffects.Move)
                {
                    // Every reported problem is solved before the first component is moved.
                    dialogVM.Problems.ForEach(x => x.Solve());
                }

                // Maps each source to its copy; for moves a component maps to itself, so the final
                // loop reselects results of both kinds the same way.
                Dictionary<Component, Component> copiedComponents = new Dictionary<Component, Component>();

                foreach (var sourceComponent in components)
                {
                    Component newComponent = null;
                    bool nameCollisionExists = false;

                    if (effect == DragDropEffects.Copy)
                    {
                        if (targetParent != null)
                        {
                            // A copy into a parent gets a slot with the source slot's base part
                            // and the lowest free extension among the parent's slots. The slot is
                            // created before the component is copied into it.
                            nameCollisionExists = targetParent.Component.ContainedComponents.Values.Any(x => x != null && x.Name == sourceComponent.Name);
                            var newSlot = FindAvailableSlot(new List<string>() { ComponentUtils.SplitExtensionSlot(sourceComponent.CurrentSlot).Item1 }, targetParent.Component.ContainedComponents.Keys);

                            ComponentManagement.AddSubComponentSlot(targetParent.Component, newSlot, usersManager.CurrentUser.Role);
                            newComponent = ComponentFactoryManagement.CopyComponent(Factory, sourceComponent, targetParent.Component, newSlot, false);
                        }
                        else
                        {
                            // Root copies are checked for a name clash against all RootComponents.
                            nameCollisionExists = RootComponents.Any(x => x.Name == sourceComponent.Name);
                            newComponent = ComponentFactoryManagement.CopyComponent(Factory, sourceComponent, null, null, false);
                        }

                        if (newComponent != null)
                        {
                            copiedComponents.Add(sourceComponent, newComponent);

                            // On a clash, FindCopyName gets a predicate that tells whether a
                            // candidate name is already used among the target's siblings.
                            if (nameCollisionExists)
                                newComponent.Name = AdmissibilityQueries.FindCopyName(newComponent.Name, name =>
                                {
                                    if (targetParent != null)
                                        return targetParent.Component.ContainedComponents.Values.Any(x => x != null && x.Name == name);
                                    return RootComponents.Any(x => x.Name == name);
                                });
                        }
                        else
                        {
                            // A failed copy shows an error and returns at once. Components handled
                            // earlier stay copied, and nothing is reselected.
                            this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_MOVE_COMPONENT_FAILED,Lang.CM_MOVE_COMPONENT_FAILED, MessageType.Error);
                            return;
                        }

                        // Clears the selection on the VMs of sources copied so far, so only the
                        // copies end up selected by the final loop.
                        copiedComponents.Where(x => GetVM(x.Key) != null).Select(x => GetVM(x.Key)).Where(x => x != null).ForEach(x => x.IsSelected = false);
                    }
                    else if (effect == DragDropEffects.Move)
                    {
                        // A failed move also stops processing of the remaining components after
                        // showing the error.
                        if (!ComponentFactoryManagement.MoveComponent(Factory, sourceComponent, targetParent?.Component, this.usersManager.CurrentUser))
                        {
                            this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_MOVE_COMPONENT_FAILED, Lang.CM_MOVE_COMPONENT_FAILED,MessageType.Error);
                            return;
                        }

                        copiedComponents.Add(sourceComponent, sourceComponent);
                    }
                }

                // Expands the path to each copied or moved component and adds it to the selection.
                // Components without a VM path are skipped.
                foreach (var comp in copiedComponents.Values)
                {
                    var hierarchy = GetVMHierarchy(comp);
                    if (hierarchy == null)
                        continue;
                    for (int i = 0; i < hierarchy.Count - 1; i++)
                        hierarchy[i].IsExpanded = true;

                    var vm = hierarchy[hierarchy.Count - 1];
                    vm.IsSelected = true;
                    vm.BringIntoView();
                }
            }
        }

        #endregion

        #endregion

    }
}
