/*
 * Presents one Component as a node of the component list tree and keeps that node in step with the
 * model. Assigning Component calls InitChildren. InitChildren builds child view models for
 * subcomponents, slot placeholders, parameters, calculations, references and assets, choosing them
 * by the list's GenerationFilter and by read access, and shows them through a sorted and filtered
 * ListCollectionView. Unless the list is read-only, model events then add or remove child view
 * models one by one, and a child's SortKey change re-sorts the view. Errors are gathered from the
 * access profile, the calculator mappings and every child, then passed up to ParentVM. The node
 * also decides which drag-and-drop effects it accepts, performs drops and checks delete rights.
 */
using ComponentBuilder.ViewNEW.Components.Assets;
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using ComponentBuilder.ViewNEW.Components.Errors;
using ComponentBuilder.ViewNEW.Components.InstanceViewer;
using ComponentBuilder.ViewNEW.Components.Parameters;
using GeometryViewer.Service;
using ParameterStructure.Component;
using ParameterStructure.Referencing;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Converter;
using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ParameterStructure.Users;
using SIMULTAN.DataExchange;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Controls.Windows;
using static SIMULTAN.Lang;
using System.Text.RegularExpressions;
using ParameterStructure.Geometry;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Assets;
using ParameterStructure.Parameter;
using ParameterStructure.Mapping;
using SIMULTAN.UI.Controls;
using ParameterStructure.Algorithms.ComponentFactory;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.Components
{
    /// <summary>
    /// ComponentListComponentVM
    /// </summary>
    public class ComponentListComponentVM : BaseComponentListVM
    {
        /// <summary>
        /// Supplies CurrentUser for every access check here. The constructor assigns it before
        /// Component, because the Component setter and InitChildren already ask for CurrentUser.
        /// </summary>
        private UsersManager usersManager;

        /// <summary>
        /// Backing field of Component. Most members read it directly and expect it to be set by the
        /// constructor.
        /// </summary>
        private Component component;
        /// <summary>
        /// The Component
        /// </summary>
        public Component Component
        {
            get { return this.component; }
            // The old component is detached only when the list is editable, which is the same
            // condition under which handlers are attached below. Parameter and asset handlers may
            // never have been attached, and removing an unattached delegate from an event does
            // nothing.
            private set
            {
                if (this.component != null && !this.ComponentListVM.IsReadOnlyList)
                {
                    this.component.PropertyChanged -= Component_PropertyChanged;
                    this.component.ContainedComponents.CollectionChanged -= ContainedComponents_CollectionChanged;
                    this.component.ReferencedComponents.CollectionChanged -= ReferencedComponents_CollectionChanged;
                    this.component.ContainedCalculations.CollectionChanged -= ContainedCalculations_CollectionChanged;
                    this.component.GeometryInstances.CollectionChanged -= GeometryInstances_CollectionChanged;
                    this.component.ContainedParameters.CollectionChanged -= ContainedParameters_CollectionChanged;
                    this.component.ReferencedAssets.CollectionChanged -= ReferencedAssets_CollectionChanged;
                    this.component.AccessChanged -= Component_AccessChanged;
                }

                // The field must hold the new component before InitChildren runs, because
                // InitChildren reads this.component.
                this.component = value;

                if (this.component != null)
                {
                    // Children are built from the model's current contents before any handler is
                    // attached, so later collection events only add or remove the difference.
                    InitChildren();

                    if (!this.ComponentListVM.IsReadOnlyList)
                    {
                        this.component.PropertyChanged += Component_PropertyChanged;
                        this.component.ContainedComponents.CollectionChanged += ContainedComponents_CollectionChanged;
                        // One handler serves both reference view model kinds, because a single
                        // ReferencedComponents event can produce either a filled reference or a
                        // placeholder. VMFromReference picks the kind by whether Reference is
                        // null.
                        if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferenceVM)) ||
                            this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferencePlaceholderVM)))
                            this.component.ReferencedComponents.CollectionChanged += ReferencedComponents_CollectionChanged;
                        if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListCalculationVM)))
                            this.component.ContainedCalculations.CollectionChanged += ContainedCalculations_CollectionChanged;
                        // Geometry instances are watched whatever the filter says, because
                        // CanSelectGeometry and the select command depend on them.
                        this.component.GeometryInstances.CollectionChanged += GeometryInstances_CollectionChanged;
                        // Access changes only refresh errors and IsReadOnly. They do not attach or
                        // detach the parameter and asset handlers below.
                        this.component.AccessChanged += Component_AccessChanged;

                        // The parameter and asset handlers are attached only if the current user
                        // can read the component at the moment Component is assigned.
                        if (this.component.HasAccess(usersManager.CurrentUser, ComponentAccessType.Read))
                        {
                            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListParameterVM)))
                                this.component.ContainedParameters.CollectionChanged += ContainedParameters_CollectionChanged;
                            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListAssetVM)))
                                this.component.ReferencedAssets.CollectionChanged += ReferencedAssets_CollectionChanged;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Holds every child view model, including those the view filter hides. The error
        /// aggregation, selection and disposal code walk this collection, not the view.
        /// </summary>
        private ObservableCollection<BaseComponentListVM> children;
        /// <summary>
        /// Gets or sets the unfiltered children collection
        /// </summary>
        public ObservableCollection<BaseComponentListVM> ChildrenCollection
        {
            get { return this.children; }
            // The change handler is moved from the old collection to the new one, so disposal of
            // removed children and error refresh follow whichever collection is current.
            private set
            {
                if (this.children != null)
                    this.children.CollectionChanged -= Children_CollectionChanged;

                this.children = value;

                if (this.children != null)
                    this.children.CollectionChanged += Children_CollectionChanged;

                NotifyPropertyChanged(nameof(ChildrenCollection));
            }
        }
        /// <summary>
        /// The ListCollectionView created in InitChildren. It stays null until a component has been
        /// assigned.
        /// </summary>
        private ICollectionView childrenView;
        /// <summary>
        /// Gets the view of the children collection
        /// </summary>
        public override ICollectionView ChildrenView
        {
            get { return this.childrenView; }
        }

        /// <summary>
        /// The Name of the Component, isn't translated
        /// </summary>
        public string Name
        {
            // Writes straight to the model. When the list is editable, the model's Name
            // notification comes back through propertyTranslation as Name and SortKey.
            get { return this.component.Name; }
            set
            {
                this.component.Name = value;
            }
        }

        /// <summary>
        /// The description of the component
        /// </summary>
        public string Description
        {
            get { return this.component.Description; }
        }

        /// <summary>
        /// Gets the first line of the descption <see cref="ParameterStructure.Component.SimObject.Description"/>
        /// </summary>
        public string DescriptionFirstLine
        {
            get
            {
                // Returns an empty string for a null or empty description, before Split is ever
                // reached.
                if (string.IsNullOrEmpty(Component.Description))
                    return string.Empty;

                // Splits into at most two parts at Environment.NewLine and keeps the first part.
                // For example, "Walls\r\nouter shell\r\nlayer 2" gives "Walls". Only
                // Environment.NewLine counts as a break, so on Windows a bare "\n" does not split
                // the text.
                return this.component.Description.Split(new string[] { Environment.NewLine }, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// The slot with which the component is referenced in the parent
        /// </summary>
        public string Slot
        {
            // The child-removal code in the parent matches component view models by this slot
            // string.
            get { return component.CurrentSlot; }
        }

        /// <summary>
        /// True if the connected component is readonly for the user
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // An item is read-only when the user lacks write access, and also when the
                // component was generated automatically, even if write access exists.
                return !this.component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write) ||
                    this.component.IsAutomaticallyGenerated;
            }
        }

        /// <summary>
        /// True if the connected component is public visible
        /// </summary>
        public bool IsPublic
        {
            // True only for ComponentVisibility.Public. Every other visibility value gives false.
            get { return this.component.Visibility == ComponentVisibility.Public; }
        }

        /// <summary>
        /// Turns the slot into display text with the slot converter, always using the invariant
        /// culture. SortKey uses it when the parent orders its children by slot.
        /// </summary>
        private string LocalizedSlot
        {
            get
            {
                var converter = new SlotWithExtensionToStringConverter();
                return (string)converter.Convert(this.Slot, typeof(string), null, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The sort key of this element to use <see cref="SIMULTAN.UI.Sorters.CollectionSorter"/>
        /// </summary>
        public override string SortKey
        {
            // A child of a parent whose SortingType is Order sorts by its slot text. Every other
            // case, including a root component without a parent, sorts by Name. When the parent's
            // SortingType changes, the parent calls NotifySortingChanged on each child component
            // view model.
            get
            {
                // Sorting for specific parents depends on name and/or slot
                if (this.Component.Parent != null)
                {
                    var parent = this.Component.Parent;
                    if (parent.SortingType == ComponentContentSorting.Order)
                    {
                        return LocalizedSlot;
                    }
                }
                return Name;
            }
        }

        /// <summary>
        /// The current state of the geometric reference
        /// </summary>
        public GeometryRelationAndNetworkState GeometryRelationState
        {
            // Builds a new value on each read from two model properties. A change to either
            // GeometryRelationState or IsBoundInNW re-raises this property through
            // propertyTranslation.
            get { return new GeometryRelationAndNetworkState(this.Component.GeometryRelationState, this.Component.IsBoundInNW); }
        }

        /// <summary>
        /// Gets or sets the parent VM
        /// </summary>
        public BaseComponentListVM ParentVM { get; set; }

        /// <summary>
        /// Gets the parent of this element
        /// </summary>
        public override BaseComponentListVM Parent
        {
            // OnErrorsChanged passes error changes up through this parent view model.
            get { return this.ParentVM; }
        }
        /// <summary>
        /// Gets the children of this element
        /// </summary>
        public override IEnumerable Children
        {
            // The filtered and sorted view used for display, while UnfilteredChildren below
            // exposes the raw collection.
            get { return this.ChildrenView; }
        }

        /// <summary>
        /// Gets the unfiltered children of this element
        /// </summary>
        public override IEnumerable UnfilteredChildren
        {
            get { return this.ChildrenCollection; }
        }

        /// <summary>
        /// Command to select the corresponding geometry
        /// </summary>
        public LCommand SelectGeometryCommand { get; private set; }

        /// <summary>
        /// Determines whether the geometry can be selected
        /// </summary>
        public bool CanSelectGeometry
        {
            // Raised again whenever GeometryInstances changes or the model reports a new
            // GeometryRelationState.
            get { return this.component.GeometryRelationState.IsRealized; }
        }

        /// <summary>
        /// Gets the alternative line color <see cref="Component.ComponentColor"/>
        /// </summary>
        public Color AlternativeLineColor
        {
            get { return this.Component.ComponentColor; }
        }

        #region Commands

        /// <summary>
        /// Command to add a new Subcomponent
        /// </summary>
        public ICommand AddComponentCommand
        {
            // Each forwarded command returns the shared instance held by the owning
            // ComponentListVM, so every node binds to the same command object.
            get { return this.ComponentListVM.AddComponentCommand; }
        }

        /// <summary>
        /// Command to add a new reference
        /// </summary>
        public ICommand AddReferencePlaceholderCommand
        {
            get { return this.ComponentListVM.AddReferencePlaceholderCommand; }
        }

        /// <summary>
        /// Command to add a new subcomponent placeholder
        /// </summary>
        public ICommand AddComponentPlaceholderCommand
        {
            get { return this.ComponentListVM.AddComponentPlaceholderCommand; }
        }

        /// <summary>
        /// Command to add a new Parameter
        /// </summary>
        public ICommand AddParameterCommand
        {
            get { return this.ComponentListVM.AddParameterCommand; }
        }

        /// <summary>
        /// Command to add a new calculation
        /// </summary>
        public ICommand AddCalculationCommand
        {
            get { return this.ComponentListVM.AddCalculationCommand; }
        }

        /// <summary>
        /// Command to supervise
        /// </summary>
        public ICommand SuperviseCommand
        {
            get { return this.ComponentListVM.SuperviseCommand; }
        }

        /// <summary>
        /// Command to release
        /// </summary>
        public ICommand PublishCommand
        {
            get { return this.ComponentListVM.PublishCommand; }
        }

        /// <summary>
        /// Command to delete the selected objects
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return this.ComponentListVM.DeleteCommand; }
        }

        /// <summary>
        /// Command to open the instance viewer
        /// </summary>
        public LCommand OpenInstanceViewerCommand { get; set; }
        /// <summary>
        /// Command to start the edit process on the selected component
        /// </summary>
        public LCommand StartEditCommand { get; private set; }

        /// <summary>
        /// Command to delete children associated with geometry
        /// </summary>
        public LCommand CleanUpGeometryReferencesCommand { get; private set; }

        /// <summary>
        /// Command to unparent the selected elements
        /// </summary>
        public ICommand UnparentCommand
        {
            get { return this.ComponentListVM.UnparentCommand; }
        }

        #endregion

        /// <summary>
        /// Creates a new Instance of <see cref="ComponentListComponentVM"/>
        /// </summary>
        /// <param name="component">Component to display</param>
        /// <param name="componentListVM">Parent VM</param>
        /// <param name="parentVM">The VM of the parent of this element</param>
        /// <param name="usersManager">The users manager for this session</param>
        /// <param name="servicesProvider">The service provider for this session</param>
        public ComponentListComponentVM(Component component, ComponentListVM componentListVM, BaseComponentListVM parentVM, UsersManager usersManager, IServicesProvider servicesProvider)
            : base(componentListVM, servicesProvider)
        {
            // usersManager is the only argument checked here. It must exist before Component is
            // assigned on the next lines.
            if (usersManager == null) throw new ArgumentNullException(string.Format("{0} may not be null", nameof(usersManager)));

            this.usersManager = usersManager;

            // The component is assigned before ParentVM. The child view models built during the
            // assignment get this node as their parent, so they do not need ParentVM.
            this.Component = component;
            this.ParentVM = parentVM;

            // The commands are created after the component exists, because their can-execute
            // checks read Component and the list state.
            this.StartEditCommand = new LCommand(x => OnStartEditCommand(), x => OnStartEditCommand_CanExecute());
            this.CleanUpGeometryReferencesCommand = new LCommand(x => OnCleanUpGeometryReferences(), x => OnCleanUpGeometryReferences_CanExecute());
            this.SelectGeometryCommand = new LCommand(x => OnSelectGeometryCommand(), x => OnSelectGeometryCommand_CanExecute());
            // Opening the instance viewer is always allowed, even for a read-only list.
            this.OpenInstanceViewerCommand = new LCommand(x => OnOpenInstanceViewerCommand(), x => true);
            // Requests a first error evaluation once the children and commands exist.
            NotifyErrorsChanged();
        }

        /// <summary>
        /// Does the same conversion as LocalizedSlot, but turns the result into text with ToString
        /// instead of a cast.
        /// </summary>
        private string GetLocalizedSlot()
        {
            var converter = new SlotWithExtensionToStringConverter();
            return converter.Convert(this.Slot, typeof(string), null, CultureInfo.InvariantCulture).ToString();
        }

        #region Contained Components

        /// <summary>
        /// Items are slot-to-component pairs from ContainedComponents, and a null Value marks an
        /// empty slot. The matching child is found by slot and removed. The second delegate
        /// detaches the re-sort handler from the removed view model, and removing it from
        /// ChildrenCollection disposes it through Children_CollectionChanged.
        /// </summary>
        private void ContainedComponentsRemove(System.Collections.IList items)
        {
            //Removing a component
            foreach (var c in items)
            {
                var kvp = (KeyValuePair<string, Component>)c;
                // A filled slot is matched only against component view models, and an empty slot
                // only against placeholders. This lets a component and a placeholder for the same
                // key be told apart.
                if (kvp.Value != null)
                {
                    //Component
                    ChildrenCollection.RemoveWhere(
                        x => x is ComponentListComponentVM && ((ComponentListComponentVM)x).Slot == kvp.Key,
                        x => x.PropertyChanged -= ChildVM_PropertyChanged);
                }
                else
                {
                    //Component placeholder
                    ChildrenCollection.RemoveWhere(
                        x => x is ComponentListComponentPlaceholderVM && ((ComponentListComponentPlaceholderVM)x).Slot == kvp.Key,
                        x => x.PropertyChanged -= ChildVM_PropertyChanged);
                }
            }

        }

        /// <summary>
        /// A filled slot becomes a component view model only when the current user can read that
        /// subcomponent. Unlike placeholders, component view models are not checked against the
        /// GenerationFilter.
        /// </summary>
        private void ContainedComponentsAdd(System.Collections.IList items)
        {
            //Adding a component
            foreach (var c in items)
            {
                var kvp = (KeyValuePair<string, Component>)c;
                if (kvp.Value != null)
                {
                    //Component
                    if (kvp.Value.HasAccess(usersManager.CurrentUser, ComponentAccessType.Read))
                    {
                        // Skips a slot that already has a component view model, so a repeated Add
                        // for the same key does not show the subcomponent twice. Placeholders have
                        // no such check.
                        if (!ChildrenCollection.Any(x => x is ComponentListComponentVM && ((ComponentListComponentVM)x).Slot == kvp.Key))
                        {
                            // The new child subscribes to its own component and builds its own
                            // subtree in its constructor, so a whole branch appears at once.
                            var newVM = new ComponentListComponentVM(kvp.Value, this.ComponentListVM, this, this.usersManager, this.ServiceProvider);
                            newVM.PropertyChanged += ChildVM_PropertyChanged;
                            this.ChildrenCollection.Add(newVM);
                        }
                    }
                }
                else
                {
                    //Component placeholder
                    if (ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListComponentPlaceholderVM)))
                    {
                        // An empty slot is shown as a placeholder keyed by the slot name, and only
                        // when the filter asks for placeholders.
                        var newVM = new ComponentListComponentPlaceholderVM(kvp.Key, this, this.ComponentListVM, this.usersManager, ServiceProvider);
                        newVM.PropertyChanged += ChildVM_PropertyChanged;
                        this.ChildrenCollection.Add(newVM);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the full child list from the model on each Component assignment, with a new
        /// collection and view. The order of insertion does not matter for display, because the
        /// view sorts by type rank and then by SortKey.
        /// </summary>
        private void InitChildren()
        {
            //Initialize the collection
            this.ChildrenCollection = new ObservableCollection<BaseComponentListVM>();

            //Contained components
            foreach (var c in component.ContainedComponents)
            {
                if (c.Value != null)
                {
                    //Subcomponents
                    if (c.Value.HasAccess(usersManager.CurrentUser, ComponentAccessType.Read))
                    {
                        var newVM = new ComponentListComponentVM(c.Value, this.ComponentListVM, this, usersManager, ServiceProvider);
                        this.ChildrenCollection.Add(newVM);
                    }
                }
                else if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListComponentPlaceholderVM)))
                {
                    //Subcomponent placeholders
                    var newVM = new ComponentListComponentPlaceholderVM(c.Key, this, this.ComponentListVM, this.usersManager, ServiceProvider);
                    this.ChildrenCollection.Add(newVM);
                }
            }

            //Contained parameters
            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListParameterVM)))
            {
                // Parameters are added without a read-access check here. Only the live parameter
                // handler depends on read access.
                foreach (var param in component.ContainedParameters.Values)
                {
                    var newVM = new ComponentListParameterVM(param, this.ComponentListVM, this, this.usersManager, ServiceProvider);
                    this.ChildrenCollection.Add(newVM);
                }
            }

            //Contained Calculations
            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListCalculationVM)))
            {
                foreach (var calc in component.ContainedCalculations)
                {
                    var newVM = new ComponentListCalculationVM(calc, this, this.ComponentListVM, this.usersManager, this.ServiceProvider);
                    this.ChildrenCollection.Add(newVM);
                }
            }

            //Referenced Components
            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferenceVM)))
            {
                // References are split by whether a target is set: filled references become
                // reference view models, and empty ones become placeholders below.
                foreach (var reference in this.component.ReferencedComponents.Where(x => x.Reference != null))
                {
                    var newComponentRef = new ComponentListReferenceVM(reference, this, this.ComponentListVM, this.usersManager, this.ServiceProvider);
                    this.ChildrenCollection.Add(newComponentRef);
                }
            }

            //Referenced Component Placeholders
            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferencePlaceholderVM)))
            {
                foreach (var reference in this.component.ReferencedComponents.Where(x => x.Reference == null))
                {
                    var newComponentRefPlaceholder = new ComponentListReferencePlaceholderVM(reference, this, this.ComponentListVM, this.usersManager, ServiceProvider);
                    this.ChildrenCollection.Add(newComponentRefPlaceholder);
                }
            }

            //Referenced Assets
            if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListAssetVM)))
            {
                var assetVM = ServiceProvider.GetService<IAssetManagerService>();

                // Asset children work through the factory's GeneralAssetManager of the owning
                // list.
                foreach (var asset in component.ReferencedAssets)
                {
                    var newVM = new ComponentListAssetVM(asset, this, this.ComponentListVM, this.ComponentListVM.Factory.GeneralAssetManager, ServiceProvider);
                    this.ChildrenCollection.Add(newVM);
                }
            }

            // The re-sort handler is attached only for editable lists. A read-only list never
            // refreshes its sort order when children change.
            if (!this.ComponentListVM.IsReadOnlyList)
            {
                ChildrenCollection.ForEach(x => x.PropertyChanged += ChildVM_PropertyChanged);
            }

            //Init children list view
            var view = CollectionViewSource.GetDefaultView(ChildrenCollection) as ListCollectionView;
            // Orders children by the type rank in ChildrenAlphabeticSorter and then by SortKey.
            view.CustomSort = new ChildrenAlphabeticSorter();
            // Hides children whose IsMatch is false. Filter refreshes the view after the base
            // class has evaluated matches.
            view.Filter = ViewFilter;
            this.childrenView = view;
        }

        #region Events

        /// <summary>
        /// Maps each model property name to the view model properties that must be re-raised. For
        /// example, a model Name change raises Name and SortKey, and the parent then hears SortKey
        /// and refreshes its view, so a renamed item moves to its new place.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Component.Component.SortingType), new List<string>() { nameof(SortKey) }},
            { nameof(ParameterStructure.Component.Component.Name), new List<string>() { nameof(Name), nameof(SortKey) }},
            { nameof(ParameterStructure.Component.Component.CurrentSlot), new List<string>() { nameof(Slot), nameof(SortKey) }},
            { nameof(ParameterStructure.Component.Component.Description), new List<string>() { nameof(Description), nameof(DescriptionFirstLine) }},
            { nameof(ParameterStructure.Component.Component.GeometryRelationState), new List<string>() { nameof(GeometryRelationState), nameof(CanSelectGeometry) }},
            { nameof(ParameterStructure.Component.Component.IsBoundInNW), new List<string>() { nameof(GeometryRelationState) }},
            { nameof(ParameterStructure.Component.Component.IsAutomaticallyGenerated), new List<string>() { nameof(IsReadOnly) }},
            { nameof(ParameterStructure.Component.Component.Visibility), new List<string>() { nameof(IsPublic) }},
            { nameof(ParameterStructure.Component.Component.ComponentColor), new List<string>() { nameof(AlternativeLineColor) }},
        };

        private void Component_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Model properties that are not listed produce no notification here.
            if (propertyTranslation.ContainsKey(e.PropertyName))
                propertyTranslation[e.PropertyName].ForEach(x => NotifyPropertyChanged(x));

            // The select command's can-execute depends on CanSelectGeometry, so bound buttons must
            // be told to re-query it.
            if (e.PropertyName == nameof(Component.GeometryRelationState))
                this.SelectGeometryCommand.RaiseExecuteChanged();

            // Children compute their SortKey from this component's SortingType. When it changes,
            // each child component view model re-raises SortKey, and that refreshes this node's
            // view through ChildVM_PropertyChanged. Parameter, calculation, reference and asset
            // children are not notified.
            if (e.PropertyName == nameof(Component.SortingType))
            {
                this.ChildrenCollection.Where(x => x is ComponentListComponentVM).ForEach(x => ((ComponentListComponentVM)x).NotifySortingChanged());
            }
        }

        /// <summary>
        /// Access rights feed both the profile warnings in OnErrorsChanged and IsReadOnly, so both
        /// are refreshed on every access change.
        /// </summary>
        private void Component_AccessChanged(object sender, EventArgs e)
        {
            //Update errors
            NotifyErrorsChanged();
            //Readonly always changes when AccessChanged is raised
            NotifyPropertyChanged(nameof(this.IsReadOnly));
        }

        /// <summary>
        /// A SortKey change from any single child refreshes the whole view, re-sorting and
        /// re-filtering all siblings.
        /// </summary>
        private void ChildVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.SortKey))
            {
                //use sorting key here
                ChildrenView.Refresh();
            }
        }

        /// <summary>
        /// Replace is handled as a remove followed by an add. For example, when slot "k" changes
        /// from empty to filled, the old pair (k, null) removes the placeholder and the new pair
        /// (k, component) adds a component view model. Move and Reset throw.
        /// </summary>
        private void ContainedComponents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        ContainedComponentsAdd(e.NewItems);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        ContainedComponentsRemove(e.OldItems);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        ContainedComponentsRemove(e.OldItems);
                        ContainedComponentsAdd(e.NewItems);
                        break;
                    }
                default:
                    throw new NotImplementedException("Action not handled by this control");
            }
        }

        /// <summary>
        /// Parameter items are id-to-parameter pairs. Replace, Move and Reset throw.
        /// </summary>
        private void ContainedParameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        //Adding parameter
                        foreach (var param in e.NewItems.Cast<KeyValuePair<long, ParameterStructure.Parameter.Parameter>>())
                        {
                            var mappingVM = new ComponentListParameterVM(param.Value, this.ComponentListVM, this, this.usersManager, ServiceProvider);
                            this.ChildrenCollection.Add(mappingVM);
                            mappingVM.PropertyChanged += ChildVM_PropertyChanged;
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        //Removing parameter
                        foreach (KeyValuePair<long, ParameterStructure.Parameter.Parameter> kvp in e.OldItems)
                        {
                            // Matches the child by the identity of its parameter object, not by
                            // name, so two parameters with the same name are told apart.
                            ChildrenCollection.RemoveWhere(
                                x => x is ComponentListParameterVM && ((ComponentListParameterVM)x).Parameter == kvp.Value,
                                x => x.PropertyChanged -= ChildVM_PropertyChanged);
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException("Action not handled by this control");
            }
            // After any parameter change, this node's errors are recomputed, and so are those of
            // every component whose mappings point at this one, because mapping checks read these
            // parameters.
            NotifyErrorsChanged();
            this.Component.MappedToBy.ForEach(x => this.ComponentListVM.GetVM(x).NotifyErrorsChanged());
        }

        /// <summary>
        /// Reset is supported here, unlike in the other model handlers, and removes every
        /// calculation child at once. Replace and Move throw.
        /// </summary>
        private void ContainedCalculations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        //Adding calculation
                        foreach (var calc in e.NewItems)
                        {
                            var calcVM = new ComponentListCalculationVM((ParameterStructure.Parameter.Calculation)calc, this, this.ComponentListVM, this.usersManager, ServiceProvider);
                            calcVM.PropertyChanged += ChildVM_PropertyChanged;
                            this.ChildrenCollection.Add(calcVM);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        //Removing calculation
                        foreach (var calc in e.OldItems)
                        {
                            // The removed item is compared with each child's Calculation as an
                            // object reference.
                            ChildrenCollection.RemoveWhere(
                                x => x is ComponentListCalculationVM && ((ComponentListCalculationVM)x).Calculation == calc,
                                x => x.PropertyChanged -= ChildVM_PropertyChanged);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        ChildrenCollection.RemoveWhere(
                            x => x is ComponentListCalculationVM,
                            x => x.PropertyChanged -= ChildVM_PropertyChanged);
                        break;
                    }
                default:
                    throw new NotImplementedException("Action not handled by this control");
            }
            NotifyErrorsChanged();
            // Components that map to this one also have their errors refreshed, as in the
            // parameter handler.
            this.Component.MappedToBy.ForEach(x => this.ComponentListVM.GetVM(x).NotifyErrorsChanged());
        }

        /// <summary>
        /// Every change to the child list re-evaluates errors. Removed or replaced view models are
        /// disposed here, which detaches them from their model objects.
        /// </summary>
        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyErrorsChanged();
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (var item in e.OldItems)
                    (item as IDisposable)?.Dispose();
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Clear on ChildrenCollection raises Reset and throws here, so children must
                // always be removed one by one through Remove or RemoveWhere.
                throw new NotImplementedException("Clear does not dispose items correctly");
            }
        }

        private void ReferencedComponents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        foreach (var newReference in e.NewItems)
                        {
                            // The result is null when the GenerationFilter excludes that reference
                            // kind, and then nothing is added.
                            BaseComponentListVM vm = VMFromReference((ComponentReference)newReference);
                            if (vm != null)
                            {
                                vm.PropertyChanged += ChildVM_PropertyChanged;
                                ChildrenCollection.Add(vm);
                            }
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        // Only Add and Remove are handled. Replace, Move and Reset throw.
                        foreach (var oldRef in e.OldItems)
                        {
                            //Find and remove old vm
                            var oldComponentRef = oldRef as ComponentReference;
                            // The reference's current Reference decides which kind of view model
                            // is searched for, and the match is made on the full slot string.
                            if (oldComponentRef.Reference != null)
                            {
                                ChildrenCollection.RemoveWhere(
                                    x => x is ComponentListReferenceVM && ((ComponentListReferenceVM)x).Slot.SlotFull == oldComponentRef.ReferenceFunction.SlotFull,
                                    x => x.PropertyChanged -= ChildVM_PropertyChanged);
                            }
                            else
                            {
                                ChildrenCollection.RemoveWhere(
                                    x => x is ComponentListReferencePlaceholderVM && ((ComponentListReferencePlaceholderVM)x).Slot.SlotFull == oldComponentRef.ReferenceFunction.SlotFull,
                                    x => x.PropertyChanged -= ChildVM_PropertyChanged);
                            }
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException("Action not handled by this control");
            }
        }

        private void GeometryInstances_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only availability of geometry selection depends on the instances, so nothing else is
            // raised.
            NotifyPropertyChanged(nameof(this.CanSelectGeometry));
        }

        /// <summary>
        /// Find the VM of the given reference
        /// </summary>
        /// <param name="reference">The reference</param>
        /// <returns>The VM</returns>
        private BaseComponentListVM VMFromReference(ComponentReference reference)
        {
            // Chooses between a filled reference and a placeholder by whether Reference is set. It
            // returns null when the GenerationFilter excludes the needed kind.
            if (reference.Reference != null)
            {
                if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferenceVM)))
                    return new ComponentListReferenceVM(reference, this, this.ComponentListVM, this.usersManager, this.ServiceProvider);
            }
            else
            {
                if (this.ComponentListVM.GenerationFilter.IsMatch(typeof(ComponentListReferencePlaceholderVM)))
                    return new ComponentListReferencePlaceholderVM(reference, this, this.ComponentListVM, this.usersManager, this.ServiceProvider);
            }
            return null;
        }

        /// <summary>
        /// Change the type and Reference of an existing reference in order to change the type of the vm associated with it
        /// </summary>
        /// <param name="sender">The object which should change</param>
        /// <param name="reference">The reference the object should be changed to</param>
        public void ChangeReference(BaseComponentListVM sender, ComponentReference reference)
        {
            // Replaces a child view model with one of the kind that fits the reference's present
            // state, for example after an empty reference slot has been filled. Selection is read
            // first because removing the sender from ChildrenCollection disposes it.
            var selected = sender.IsSelected;
            sender.PropertyChanged -= this.ChildVM_PropertyChanged;
            this.ChildrenCollection.Remove(sender);

            var newVM = VMFromReference(reference);
            newVM.PropertyChanged += ChildVM_PropertyChanged;
            this.ChildrenCollection.Add(newVM);

            // Restores the selection on the new view model, so the user keeps the same item
            // selected after the swap.
            if (selected)
                newVM.IsSelected = true;
        }

        /// <summary>
        /// Only Add and Remove are handled. Other actions throw.
        /// </summary>
        private void ReferencedAssets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        foreach (var newAsset in e.NewItems)
                        {
                            var newAssetVM = new ComponentListAssetVM((Asset)newAsset, this, this.ComponentListVM, this.ComponentListVM.Factory.GeneralAssetManager, ServiceProvider);
                            newAssetVM.PropertyChanged += ChildVM_PropertyChanged;
                            ChildrenCollection.Add(newAssetVM);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        foreach (Asset oldAsset in e.OldItems)
                        {
                            //Find and remove old vm
                            ChildrenCollection.RemoveWhere(
                                x => x is ComponentListAssetVM && ((ComponentListAssetVM)x).Asset == oldAsset,
                                x => x.PropertyChanged -= ChildVM_PropertyChanged);
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException("This type of action is currently not supported");
            }
        }

        #endregion

        #region Commands

        private void OnStartEditCommand()
        {
            // Checks the same condition as the can-execute method again, so calling the command
            // directly cannot start editing in a state where it is not allowed.
            if (OnStartEditCommand_CanExecute())
            {
                IsEditing = true;
                BringIntoView();
            }
        }

        private bool OnStartEditCommand_CanExecute()
        {
            // Needs an editable list, exactly one selected object in the whole list, and write
            // access. With two items selected, editing is refused even for this node.
            // OnSelectionChanged re-queries this condition.
            return !this.ComponentListVM.IsReadOnlyList && ComponentListVM.SelectedObjects.Count == 1 && this.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write);
        }

        private void OnCleanUpGeometryReferences()
        {
            // Asks for confirmation with No as the default. Only an explicit Yes runs the model's
            // command that removes children tied to geometry.
            if (ServiceProvider.GetService<IMessageService>().ShowMessage(SIMULTAN.Lang.CM_COMPLIST_CLEANUP_WMESSAGE, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxResult.No, SIMULTAN.Lang.CM_WARNING, MessageType.Question) == System.Windows.MessageBoxResult.Yes)
                Component.DeleteChildenFromAssociationWGeometry.Execute(Component);
        }

        private bool OnCleanUpGeometryReferences_CanExecute()
        {
            if (this.ComponentListVM.IsReadOnlyList)
                return false;
            // Clean-up is offered only when the geometry connection is Disconnected or Modified.
            // Any other connection state returns false.
            if (this.Component.GeometryRelationState.ConnectionState == GeometryConnectionState.Disconnected ||
                this.Component.GeometryRelationState.ConnectionState == GeometryConnectionState.Modified)
                return true;
            return false;
        }

        private void OnSelectGeometryCommand()
        {
            // For site planner geometry only the first geometry instance is looked at, and its
            // building is selected through the site planner service.
            if (this.Component.GeometryRelationState.Type == GeometryRelationType.Sig3D)
            {
                if (this.Component.GeometryInstances[0].State.IsRealized)
                {
                    var geomRef = this.Component.GeometryInstances[0].GeomRef;
                    ServiceProvider.GetService<SitePlanner.Services.ISitePlannerService>().SelectBuilding(geomRef.FileId, geomRef.GeometryId);
                }

            }
            else
            {
                try
                {
                    // Any exception while opening or selecting is caught below and shown as an
                    // error message, instead of being passed on.
                    var pe = this.ComponentListVM.MainWindowVM.ProjectExplorerVM;
                    var resourceManager = this.component.Factory.GeneralAssetManager;
                    var viewerService = ServiceProvider.GetService<GeometryViewer.IGeometryViewerService>();

                    //Get all elements for the resource
                    var resources = from geomRef in this.component.GeometryInstances
                                    where geomRef.State.IsRealized
                                    group geomRef by geomRef.GeomRef.FileId;

                    foreach (var resource in resources)
                    {
                        //Open file
                        if (resourceManager.GetResource(resource.Key) is ResourceFileEntry fileResource)
                        {
                            // Opens the primary file together with its linked files through the
                            // project's geometry communicator. A null result means no window to
                            // focus.
                            var rhinoGeom = viewerService.Open(fileResource,
                                GeometryViewer.OpenMode.PrimaryAndLinked,
                                this.ComponentListVM.MainWindowVM.ProjectData.GeometryCommunicator);
                            rhinoGeom?.Focus();
                        }
                    }

                    //Select element
                    viewerService.Select(from geomRef in this.component.GeometryInstances
                                         where geomRef.State.IsRealized
                                         select (geomRef.GeomRef.FileId, geomRef.GeomRef.GeometryId));
                }
                catch (Exception ex)
                {
                    ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(SIMULTAN.Lang.CM_COMPONENT_GEOMETRYSELECTFAILED, ex.Message),
                        SIMULTAN.Lang.CM_COMPONENT_GEOMETRYSELECTFAILED_TITLE, MessageType.Error);
                }
            }
        }

        /// <summary>
        /// Geometry selection is disabled in read-only lists, even when geometry is realized.
        /// </summary>
        private bool OnSelectGeometryCommand_CanExecute()
        {
            return !this.ComponentListVM.IsReadOnlyList && this.CanSelectGeometry;
        }

        private void OnOpenInstanceViewerCommand()
        {
            var viewerService = ServiceProvider.GetService<IEditorWidgetService>();
            // An instance viewer already open for this view model is brought to the front instead
            // of opening a second one.
            if (viewerService.Find(this) is InstanceViewerWidgetVM widget)
            {
                widget.IsFocused = true;
            }
            else
            {
                //Instantiate vm
                widget = new InstanceViewerWidgetVM(this.component, this.ComponentListVM.MainWindowVM, this.ServiceProvider);

                //Open widget
                viewerService.Open(this, widget);
            }
        }

        #endregion

        /// <summary>
        /// Called when the selection of the VM changed
        /// </summary>
        public override void OnSelectionChanged()
        {
            // Selection changes can change the single-selection rule of StartEditCommand, so it is
            // re-queried first.
            StartEditCommand.RaiseExecuteChanged();

            // Walks the unfiltered children, so hidden items also hear about selection changes.
            this.ChildrenCollection.ForEach(x => x.OnSelectionChanged());
        }

        /// <summary>
        /// Gets all selected children of this object including itself
        /// </summary>
        /// <param name="resultList">The list of selected objects to extend</param>
        public override void GetSelectedChildren(IList<BaseComponentListVM> resultList)
        {
            // A depth-first walk that lists a parent before its children. The null check lets it
            // run before any children have been built.
            if (this.IsSelected) resultList.Add(this);
            if (this.ChildrenCollection != null) this.ChildrenCollection.ForEach(x => x.GetSelectedChildren(resultList));
        }

        #region Drag and Drop

        /// <summary>
        /// Gets a value indicating whether this element accepts a drop event of the given type, 
        /// and also the Drag or Drop allowed effects.
        /// </summary>
        /// <param name="data">The data being dragged or dropped</param>
        /// <returns>Returns the object the drop will be done on and the effect of the drop</returns>
        public override (object, DragDropEffects, string) AcceptsDrop(IDataObject data)
        {
            // Returns the drop target, the allowed effects and an optional error text. Nothing is
            // accepted without a project or in a read-only list, and a data type that is not
            // handled, or a failed access check, falls through to the empty result at the end.
            if (this.ComponentListVM.Project != null && !this.ComponentListVM.IsReadOnlyList)
            {
                if (data.GetDataPresent(typeof(List<Parameter>)))
                {
                    var draggedObjs = (List<Parameter>)data.GetData(typeof(List<Parameter>));
                    // Parameter drops need write access on this component, checked through
                    // AccessLocal for the current user.
                    if (this.component.AccessLocal[this.usersManager.CurrentUser].HasAccess(ComponentAccessType.Write))
                    {
                        //Parameters can be copied or moved only if they are in the same project (and methods are open)
                        DragDropEffects accepted = DragDropEffects.Copy;

                        var sameProject = draggedObjs.All(x => ComponentListVM.Project.IsInProject(x));

                        //Linking parameters is allowed, if all possible source components are value and in the same project
                        if (sameProject &&
                            draggedObjs.All(p => p.Component != null && !Component.ContainedParameters.Values.Any(x => x.Name == p.Name && x.Propagation != InfoFlow.FromReference)))
                            accepted |= DragDropEffects.Link;

                        //Additional allowed on move: all objects have write access, and are in the same project
                        if (!draggedObjs.Any(p => p.Component == null) &&
                            draggedObjs.All(p => p.Component.AccessLocal[this.usersManager.CurrentUser].HasAccess(ComponentAccessType.Write)) &&
                            draggedObjs.All(p => p.AllowedOperations.HasFlag(ParameterOperations.Delete)) &&
                            sameProject)
                            accepted |= DragDropEffects.Move;

                        return (this, accepted, null);
                    }
                }
                else if (data.GetDataPresent(typeof(List<Component>)))
                {
                    var draggedObjs = (List<Component>)data.GetData(typeof(List<Component>));

                    // Copying components needs write access on this target and read access on the
                    // entire subtree of every dragged component.
                    var copyAllowedTo = this.component.AccessLocal[this.usersManager.CurrentUser].HasAccess(ComponentAccessType.Write);
                    var copyAllowedFrom = draggedObjs.All(c => ComponentManagement.HasAccessOnSubtree(c, this.usersManager.CurrentUser, ComponentAccessType.Read));

                    if (copyAllowedTo && copyAllowedFrom)
                    {
                        //Additional allowed on move: all objects have write access, and are in the same project
                        var moveAllowed = draggedObjs.All(c =>
                        {
                            // Move needs write access on the current parent, or no parent at all.
                            // It also needs write access on the whole subtree, no automatically
                            // generated component, and every component inside this project.
                            if (c.Parent == null || c.Parent.AccessLocal[this.usersManager.CurrentUser].HasAccess(ComponentAccessType.Write))
                            {
                                return ComponentManagement.HasAccessOnSubtree(c, this.usersManager.CurrentUser, ComponentAccessType.Write) &&
                                       !c.IsAutomaticallyGenerated &&
                                       ComponentListVM.Project.IsInProject(c);
                            }
                            return false;
                        });

                        // Copy and Link are offered together whenever copying is allowed. Move is
                        // added only when every dragged component passed the check above.
                        DragDropEffects generalEffects = DragDropEffects.Copy | DragDropEffects.Link;
                        if (moveAllowed)
                            generalEffects |= DragDropEffects.Move;

                        return (this, generalEffects, null);
                    }
                }
                else if (data.GetDataPresent(typeof(List<Calculation>)))
                {
                    var draggedObjs = (List<Calculation>)data.GetData(typeof(List<Calculation>));
                    if (this.component.AccessLocal[this.usersManager.CurrentUser].HasAccess(ComponentAccessType.Write))
                    {
                        // Calculations may be moved only if the user can write to each source
                        // component and each calculation belongs to this project. Otherwise only
                        // Copy is offered.
                        var allowMove = draggedObjs.All(x => x.Component.HasAccess(this.usersManager.CurrentUser, ComponentAccessType.Write) && ComponentListVM.Project.IsInProject(x));

                        DragDropEffects generalEffects = DragDropEffects.Copy;
                        if (allowMove)
                            generalEffects |= DragDropEffects.Move;

                        return (this, generalEffects, null);
                    }
                }
                else if (data.GetDataPresent(typeof(List<ResourceEntry>)))
                {
                    var draggedObjs = (List<ResourceEntry>)data.GetData(typeof(List<ResourceEntry>));

                    // Resources can only be linked, and only when every entry is a file inside
                    // this project. An empty list passes this check, because All is true for no
                    // items.
                    if (draggedObjs.All(x => x is ResourceFileEntry && ComponentListVM.Project.IsInProject(x)))
                        return (this, DragDropEffects.Link, null);

                    // Rejects the drop with a message when any entry is not a file or lies outside
                    // the project.
                    return (this, DragDropEffects.None, CM_ERR_NOT_FILES_ONLY);
                }
            }
            return (null, DragDropEffects.None, null);
        }

        /// <summary>
        /// Handle a drop event on this element
        /// </summary>
        /// <param name="data">The data which is dropped</param>
        /// <param name="effect">The effect which should be applied</param>
        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Carries out the effect chosen from those AcceptsDrop allowed, checking the data
            // types in the same order.
            if (data.GetDataPresent(typeof(List<Parameter>)))
            {
                var draggedObjs = (List<Parameter>)data.GetData(typeof(List<Parameter>));

                if (effect == DragDropEffects.Move)
                {
                    //Move
                    foreach (var param in draggedObjs)
                        ComponentFactoryManagementParameters.MoveParameter(this.Component.Factory, param, this.component);
                }
                else if (effect == DragDropEffects.Copy)
                {
                    //Copy
                    bool exists;
                    foreach (var param in draggedObjs)
                    {
                        // Whether the name is already taken is checked before the copy is added,
                        // because afterwards the copy itself would always match.
                        exists = this.component.ContainedParameters.Any(x => x.Value != null && x.Value.Name == param.Name);

                        var newParam = ComponentParameters.AddCopyOfParameter(this.component, param, this.usersManager.CurrentUser.Role);
                        // Copies always get Edit, Move and Delete, whatever operations the source
                        // parameter allowed.
                        newParam.AllowedOperations = ParameterOperations.Edit | ParameterOperations.Move | ParameterOperations.Delete;

                        if (exists)
                            newParam.Name = newParam.Name.FindCopyName(name => this.component.ContainedParameters.Values.Any(x => x != null && x.Name == name));
                    }
                }
                else if (effect == DragDropEffects.Link)
                {
                    //Link
                    foreach (var param in draggedObjs)
                    {
                        if (param.Component != null)
                        {
                            //Add reference
                            if (!Component.ReferencedComponents.TryFirstOrDefault(x => x.Reference != null && x.Reference == param.Component, out var _))
                                AddReference(param.Component);

                            //Add parameter
                            var newParam = ComponentParameters.AddCopyOfParameter(this.component, param, this.usersManager.CurrentUser.Role);
                            newParam.AllowedOperations = ParameterOperations.Edit | ParameterOperations.Move | ParameterOperations.Delete;
                            // The linked copy takes its value through the reference instead of
                            // being an independent copy.
                            newParam.Propagation = InfoFlow.FromReference;
                        }
                    }
                }
            }
            else if (data.GetDataPresent(typeof(List<Component>)))
            {
                // Removes this node's own component from the dragged list, so a component is never
                // copied, moved or linked into itself.
                var draggedObjs = ((List<Component>)data.GetData(typeof(List<Component>))).Where(x => x != Component).ToList();
                if (effect == DragDropEffects.Move || effect == DragDropEffects.Copy)
                {
                    // Copying and moving components is handled by the list view model, with this
                    // node as the target.
                    ComponentListVM.CopyOrMoveComponent(draggedObjs, effect, this);
                }
                else if (effect == DragDropEffects.Link)
                {
                    //Add references
                    var newSlot = ParameterStructure.Referencing.Slot.Invalid;
                    foreach (var comp in draggedObjs)
                    {
                        newSlot = AddReference(comp);
                    }

                    //Expand this item and deselect everything else
                    if (newSlot != ParameterStructure.Referencing.Slot.Invalid)
                    {
                        this.IsExpanded = true;
                        ComponentListVM.DeselectAll();

                        // Looks for the new reference's view model by component and slot among
                        // both reference kinds, because the filter may show it as either.
                        var newVM = ComponentListVM.GetVM(component, newSlot, new List<Type> { typeof(ComponentListReferenceVM), typeof(ComponentListReferencePlaceholderVM) });
                        if (newVM != null)
                        {
                            newVM.IsSelected = true;
                            newVM.BringIntoView();
                        }
                    }
                }
            }
            else if (data.GetDataPresent(typeof(List<Calculation>)))
            {
                var draggedObjs = (List<Calculation>)data.GetData(typeof(List<Calculation>));

                this.IsExpanded = true;
                // Clears the selection once. Each moved or copied calculation is then selected in
                // turn, so all dropped calculations end up selected.
                ComponentListVM.DeselectAll();

                //Move/Copy calculations
                foreach (var calc in draggedObjs)
                {
                    Calculation resultCalc = null;
                    if (effect == DragDropEffects.Move)
                    {
                        //Move calculation
                        ComponentCalculations.MoveCalculation(this.Component, calc, this.usersManager.CurrentUser.Role);

                        // A moved calculation keeps its identity, while a copy returns a new
                        // object that must be found separately.
                        resultCalc = calc;
                    }
                    else if (effect == DragDropEffects.Copy)
                    {
                        //Copy calculation
                        resultCalc = ComponentCalculations.CopyCalculation(this.Component, calc, this.usersManager.CurrentUser.Role);
                    }

                    //Select calculation
                    if (resultCalc != null)
                    {
                        var newVM = ComponentListVM.GetVM(resultCalc);
                        if (newVM != null)
                        {
                            newVM.IsSelected = true;
                            newVM.BringIntoView();
                        }
                    }
                }
            }
            else if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                var draggedObjs = (List<ResourceEntry>)data.GetData(typeof(List<ResourceEntry>));

                //Open special dialog for pdf to select a page
                if (draggedObjs.Count == 1 && ((ResourceFileEntry)draggedObjs[0]).Extension == ".pdf")
                {
                    var selectionVM = new PageSelectionDialogVM((ResourceFileEntry)draggedObjs[0]);
                    var selectionResult = new PageSelectionDialog(selectionVM)
                    {
                        Owner = ServiceProvider.GetService<Window>(),
                    }.ShowWindowDialog();

                    // A cancelled page dialog still adds the asset, with an empty page string.
                    string page = string.Empty;
                    if (selectionResult == true)
                        page = selectionVM.Page.ToString(CultureInfo.InvariantCulture);

                    ComponentMapping.AddAsset(this.component, (ResourceFileEntry)draggedObjs[0], page);
                    this.IsExpanded = true;
                }
                else
                {
                    //All other elements are just added with empty string
                    foreach (var asset in draggedObjs)
                    {
                        // Every other file is linked without a page, one asset per dropped entry.
                        ComponentMapping.AddAsset(this.component, (ResourceFileEntry)asset, string.Empty);
                        this.IsExpanded = true;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Determine whether the current user has the rights to delete / remove this element from the tree
        /// </summary>
        /// <param name="user">The curren user</param>
        /// <returns>True, if the user has the required access rights</returns>
        public override bool CanDelete(User user)
        {
            // Deleting needs write access on the component, and on its parent when there is one. A
            // root component needs only its own write access.
            if (this.Component.HasAccess(user, ComponentAccessType.Write)) //Write needed for deleting
            {
                if (this.Component.Parent != null)
                {
                    if (this.Component.Parent.HasAccess(user, ComponentAccessType.Write))
                    {
                        // An automatically generated component may be deleted only while none of
                        // its geometry instances is both realized and connected.
                        if (this.Component.IsAutomaticallyGenerated)
                            return !this.Component.GeometryInstances.Any(x => x.State.IsRealized && x.State.ConnectionState == GeometryConnectionState.Connected);
                        return true;
                    }
                    return false;
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Delete this element
        /// </summary>
        /// <param name="user">Only delete if the user has rights</param>
        public override void Delete(User user)
        {
            if (CanDelete(user))
            {
                // Subcomponents are removed from their parent and root components from the
                // factory. Both calls use the current user's role, not that of the user argument.
                if (this.Component.Parent != null)
                    ComponentManagement.RemoveSubComponent(this.Component.Parent, this.Component, true, this.usersManager.CurrentUser.Role, false, true);
                else
                    ComponentFactoryManagement.RemoveComponent(this.Component.Factory, this.Component, true, true);
            }
        }

        /// <summary>
        /// Get a list of all problems which are caused because this object is deleted
        /// </summary>
        /// <param name="allDeletingObjects">All elements which are going to be deleted</param>
        /// <returns>The possible problems</returns>
        public override IEnumerable<BaseProblemVM> GetDeleteProblems(IEnumerable<BaseComponentListVM> allDeletingObjects)
        {
            // Collects components that reference this one and are not themselves being deleted.
            // For example, if A is referenced by B and C and both A and B are deleted, the problem
            // lists only C.
            var unreferenced = this.Component.ReferencedBy.Where(x => !allDeletingObjects.Any(dc => dc is ComponentListComponentVM && ((ComponentListComponentVM)dc).Component == x)).ToList();
            if (unreferenced.Count > 0)
            {
                yield return new ComponentReferencedProblemVM(this.Component, unreferenced, this.usersManager);
            }
        }

        /// <summary>
        /// Applies the given filter, and highlights the matching regex
        /// </summary>
        /// <param name="filter">The filter to apply</param>
        /// <param name="highlightRegex">The regex to highlight</param>
        /// <returns>True, if the filter affects this element</returns>
        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            //Also refreshes children, since direct children aren't in this collection
            bool result = base.Filter(filter, highlightRegex);
            // The children's own matches were updated by the base Filter, so the view has to be
            // refreshed to show or hide them.
            childrenView.Refresh();
            return result;
        }

        /// <summary>
        /// Called when the errors from this elemenent changed
        /// </summary>
        protected override void OnErrorsChanged(bool notifyParent)
        {
            // The error list is rebuilt from scratch on each call, with this component's own
            // entries first and the children's entries after them.
            this.Errors.Clear();

            //Actual procedure
            bool hasWarning = false;
            bool hasError = false;
            // At most one profile warning is added, because the profile states are tested as
            // alternatives.
            if (component.AccessLocal.ProfileState == ComponentValidity.WriteAfterRelease)
            {
                hasWarning = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Warning, CM_COMP_STATE_WRITE_AFTER_RELEASE, this, this.ComponentListVM));
            }
            else if (component.AccessLocal.ProfileState == ComponentValidity.WriteAfterSupervise)
            {
                hasWarning = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Warning, CM_COMP_STATE_WRITE_AFTER_SUPERVIZE, this, this.ComponentListVM));
            }
            else if (component.AccessLocal.ProfileState == ComponentValidity.SuperviseAfterRelease)
            {
                hasWarning = true;
                this.Errors.Add(new ComponentListErrorVM(ComponentListItemState.Warning, CM_COMP_STATE_SUPERVIZE_AFTER_RELEASE, this, this.ComponentListVM));
            }

            // Each calculator mapping with problems adds one entry, whose text joins the
            // descriptions of all its problems.
            foreach (var mapping in Component.CalculatorMappings)
            {
                var errors = mapping.GetErrors(Component).ToList();
                if (errors.Any())
                {
                    string message = "";
                    bool errorState = false;
                    foreach (var error in errors)
                    {
                        string errorDescription = "";
                        switch (error)
                        {
                            case CalculatorMappingErrors.InvalidPropagation:
                                {
                                    // Finds the first output pair whose data or calculator
                                    // parameter is neither Target nor TargetFromSource, and
                                    // reports its name. The break leaves only the inner loop. If
                                    // no pair qualifies, the description stays empty and the
                                    // mapping is not marked as an error.
                                    foreach (var paramTuple in mapping.OutputMapping)
                                    {
                                        if (paramTuple.DataParameter.Propagation != InfoFlow.Target && paramTuple.DataParameter.Propagation != InfoFlow.TargetFromSource)
                                        {
                                            errorState = true;
                                            errorDescription = string.Format(CM_CALCMAPPING_ERROR_INVALIDPROPAGATION, paramTuple.DataParameter.Name);
                                            break;
                                        }
                                        else if (paramTuple.CalculatorParameter.Propagation != InfoFlow.Target && paramTuple.CalculatorParameter.Propagation != InfoFlow.TargetFromSource)
                                        {
                                            errorState = true;
                                            errorDescription = string.Format(CM_CALCMAPPING_ERROR_INVALIDPROPAGATION, paramTuple.CalculatorParameter.Name);
                                            break;
                                        }
                                    }
                                    break;
                                }
                            case CalculatorMappingErrors.NoCalculator:
                                {
                                    // A missing calculator or missing output gives only a warning,
                                    // because errorState is not set.
                                    errorDescription = CM_CALCMAPPING_ERROR_NOCALC;
                                    break;
                                }
                            case CalculatorMappingErrors.NoOutput:
                                {
                                    errorDescription = CM_CALCMAPPING_ERROR_NOOUTPUT;
                                    break;
                                }
                            case CalculatorMappingErrors.SelfReference:
                                {
                                    // A self reference always makes the mapping an error.
                                    errorState = true;
                                    errorDescription = CM_CALCMAPPING_ERROR_SELFREFERENCE;
                                    break;
                                }
                        }

                        // Joins descriptions in order. For example, NoCalculator followed by
                        // NoOutput gives the append format applied to the two texts.
                        if (message.Length > 0)
                            message = string.Format(CM_CALCMAPPING_ERRORS_FORMAT_APPEND, message, errorDescription);
                        else
                            message = errorDescription;
                    }

                    // A mapping counts as an error if any of its problems set errorState, and
                    // otherwise as a warning.
                    if (errorState)
                        hasError = true;
                    else
                        hasWarning = true;

                    this.Errors.Add(new ComponentListErrorVM(errorState ? ComponentListItemState.Error : ComponentListItemState.Warning,
                        string.Format(CM_CALCMAPPING_ERROR_START, mapping.Name, message), this, this.ComponentListVM));
                }
            }

            // Child states are combined with OR and child errors are copied up, so a node shows
            // every problem in its subtree.
            foreach (var child in ChildrenCollection)
            {
                hasWarning |= child.ErrorState == ComponentListItemState.Warning;
                hasError |= child.ErrorState == ComponentListItemState.Error;
                this.Errors.AddRange(child.Errors);
            }

            //Set error state
            if (hasError)
                ErrorState = ComponentListItemState.Error;
            else if (hasWarning)
                ErrorState = ComponentListItemState.Warning;
            else
                ErrorState = ComponentListItemState.None;

            //notify parent
            //Use this.Parent to ensure that we don't circumvent the pseudo-VMs for replacing references
            if (notifyParent && this.ParentVM != null)
                this.ParentVM.NotifyErrorsChanged();
        }

        /// <summary>
        /// Updates the errors for this element and its children
        /// </summary>
        public override void UpdateErrors()
        {
            // Children are updated before this node, so its combined state uses their fresh
            // results.
            foreach (var child in ChildrenCollection)
                child.UpdateErrors();

            base.UpdateErrors();
        }

        /// <summary>
        /// Internal disposal routine
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // While the main window is closing, unsubscribing and disposing the children are
            // skipped, and only the base disposal runs.
            if (!ComponentListVM.MainWindowVM.IsClosing)
            {
                // The IsDisposed check guards only unsubscribing from the model. Child disposal
                // below still runs on each call made while the window is open.
                if (!IsDisposed)
                {
                    this.component.PropertyChanged -= Component_PropertyChanged;
                    this.component.ContainedComponents.CollectionChanged -= ContainedComponents_CollectionChanged;
                    this.component.ReferencedComponents.CollectionChanged -= ReferencedComponents_CollectionChanged;
                    this.component.ContainedCalculations.CollectionChanged -= ContainedCalculations_CollectionChanged;
                    this.component.GeometryInstances.CollectionChanged -= GeometryInstances_CollectionChanged;
                    this.component.ContainedParameters.CollectionChanged -= ContainedParameters_CollectionChanged;
                    this.component.ReferencedAssets.CollectionChanged -= ReferencedAssets_CollectionChanged;
                    this.component.AccessChanged -= Component_AccessChanged;
                }

                ChildrenCollection.ForEach(x =>
                {
                    (x as IDisposable)?.Dispose();
                    x.PropertyChanged -= ChildVM_PropertyChanged;
                });
            }

            base.Dispose(disposing);
        }

        private bool ViewFilter(object obj)
        {
            // Hides any object that is not a list view model, and any view model whose IsMatch is
            // false.
            return obj is BaseComponentListVM vm && vm.IsMatch;
        }

        /// <summary>
        /// Notifies subscribers, that the sorting type changed
        /// </summary>
        public void NotifySortingChanged()
        {
            // The parent calls this when its SortingType changes, because this node's SortKey
            // depends on it.
            NotifyPropertyChanged(nameof(this.SortKey));
        }

        private Slot AddReference(Component referenced)
        {
            // Uses the referenced component's slot without its extension as the base, and picks a
            // slot that no existing reference of this component already uses.
            string slotStr = ComponentListVM.FindAvailableSlot(
                new List<string> { ComponentUtils.SplitExtensionSlot(referenced.CurrentSlot).Item1 },
                this.Component.ReferencedComponents.Select(x => x.ReferenceFunction.SlotFull));
            var slot = new Slot(slotStr);

            // The reference slot is created first and then filled with the referenced component.
            // The slot is returned so the caller can find and select the new view model.
            ComponentManagement.AddReferencedComponentSlot(this.Component, slot, usersManager.CurrentUser.Role);
            ComponentManagement.AddReferencedComponent(this.Component, slot, referenced, usersManager.CurrentUser.Role);
            return slot;
        }

        /// <summary>
        /// Orders children first by a fixed rank for each exact type and then by SortKey. The gaps
        /// between ranks keep groups apart: components (0) come before placeholders (1), then
        /// parameters, calculations, references and assets.
        /// </summary>
        private class ChildrenAlphabeticSorter : IComparer
        {
            private static readonly Dictionary<Type, (int, Func<object, string>)> typeOrder = new Dictionary<Type, (int, Func<object, string>)>
            {
                { typeof(ComponentListComponentVM), (0, x => ((ComponentListComponentVM)x).SortKey) },
                { typeof(ComponentListComponentPlaceholderVM), (1, x => ((ComponentListComponentPlaceholderVM)x).SortKey) },
                { typeof(ComponentListParameterVM), (5, x => ((ComponentListParameterVM)x).SortKey) },
                { typeof(ComponentListCalculationVM), (7, x => ((ComponentListCalculationVM)x).SortKey) },
                { typeof(ComponentListReferenceVM), (10, x => ((ComponentListReferenceVM)x).SortKey) },
                { typeof(ComponentListReferencePlaceholderVM), (11, x => ((ComponentListReferencePlaceholderVM)x).SortKey) },
                { typeof(ComponentListAssetVM), (20, x => ((ComponentListAssetVM)x).SortKey) },
            };

            /// <summary>
            /// Uses the exact runtime type as the dictionary key, so a child of any unlisted type,
            /// subclasses included, throws KeyNotFoundException. For example, a parameter (rank 5)
            /// against a component (rank 0) returns 1. Two components are compared by SortKey with
            /// string.CompareTo, which is culture-sensitive.
            /// </summary>
            public int Compare(object x, object y)
            {
                (int xIndex, var xSorter) = typeOrder[x.GetType()];
                (int yIndex, var ySorter) = typeOrder[y.GetType()];

                if (xIndex < yIndex)
                    return -1;
                else if (xIndex > yIndex)
                    return 1;

                return xSorter(x).CompareTo(ySorter(y));
            }
        }
    }
}
