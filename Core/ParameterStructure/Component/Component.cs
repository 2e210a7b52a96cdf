using ParameterStructure.Assets;
using ParameterStructure.Components;
using ParameterStructure.EXCEL;
using ParameterStructure.Geometry;
using ParameterStructure.Instances;
using ParameterStructure.Mapping;
using ParameterStructure.Referencing;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.Util;
using SIMULTAN.Util.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ParameterType = ParameterStructure.Parameter.Parameter;
using CalculationType = ParameterStructure.Parameter.Calculation;

namespace ParameterStructure.Component
{
    /// <summary>
    /// A component: a named, access controlled container of sub-components (in slots), parameters and calculations. It
    /// references other components (also in slots), assets and geometry (its instances), and can map its parameters to
    /// calculator components.
    /// <para>
    /// The collections tell every change (the user interface builds its tree from them). Adding a component, parameter or
    /// calculation to a collection makes this component its owner; removing it releases it. Changes that need access
    /// checks go through <see cref="ParameterStructure.Algorithms.Component.ComponentManagement"/>,
    /// <see cref="ParameterStructure.Algorithms.Component.ComponentParameters"/> and
    /// <see cref="ParameterStructure.Algorithms.Component.ComponentCalculations"/>.
    /// </para>
    /// </summary>
    public class Component : SimObject, IReference
    {
        #region Structure

        private ComponentFactory factory;
        /// <summary>
        /// The factory (component manager) of the project that holds the component; set for the whole subtree
        /// </summary>
        public ComponentFactory Factory
        {
            get { return this.factory; }
            internal set
            {
                if (this.factory != value)
                {
                    this.factory = value;
                    if (value != null)
                        this.ID = value.CreateId(this.ID == SimObjectId.Empty ? value.NextId() : value.ReserveId(this.ID.LocalId));
                    foreach (var child in this.ContainedComponents.Values.Where(x => x != null))
                        child.Factory = value;
                    this.NotifyPropertyChanged(nameof(Factory));
                }
            }
        }

        private Component parent;
        /// <summary>
        /// The component that contains this one in one of its slots; null for root components
        /// </summary>
        public Component Parent
        {
            get { return this.parent; }
            internal set { this.SetProperty(ref this.parent, value); }
        }

        private string currentSlot = ComponentUtils.SLOT_UNDEFINED;
        /// <summary>
        /// The full slot (base and extension) the component occupies in its parent, or its slot among the root components
        /// </summary>
        [ExcelMappingProperty("CM_PROP_COMPONENT_SLOT", FilterKey = "Slot")]
        public string CurrentSlot
        {
            get { return this.currentSlot; }
            set { this.SetProperty(ref this.currentSlot, value); }
        }

        /// <summary>
        /// The slot bases this component fits into; the first is its type slot
        /// </summary>
        public ObservableCollection<string> FitsInSlots { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The sub-components by full slot. A slot with a null value is an empty slot (placeholder).
        /// </summary>
        public ObservableDictionary<string, Component> ContainedComponents { get; } = new ObservableDictionary<string, Component>();

        /// <summary>
        /// The parameters by their id
        /// </summary>
        public ObservableDictionary<long, ParameterType> ContainedParameters { get; } = new ObservableDictionary<long, ParameterType>();

        /// <summary>
        /// The calculations
        /// </summary>
        public ObservableCollection<CalculationType> ContainedCalculations { get; } = new ObservableCollection<CalculationType>();

        /// <summary>
        /// References to other components; a reference without target is an empty reference slot
        /// </summary>
        public ObservableCollection<ComponentReference> ReferencedComponents { get; } = new ObservableCollection<ComponentReference>();

        /// <summary>
        /// The components that reference this one (maintained by <see cref="ComponentReference"/>)
        /// </summary>
        public ObservableCollection<Component> ReferencedBy { get; } = new ObservableCollection<Component>();

        /// <summary>
        /// The assets (documents, geometry files) of the component
        /// </summary>
        public ObservableCollection<Asset> ReferencedAssets { get; } = new ObservableCollection<Asset>();

        /// <summary>
        /// The placements of the component in geometry (its instances)
        /// </summary>
        public ObservableCollection<GeometricRelationship> GeometryInstances { get; } = new ObservableCollection<GeometricRelationship>();

        /// <summary>
        /// Mappings of this component's parameters to calculator components
        /// </summary>
        public ObservableCollection<CalculatorMapping> CalculatorMappings { get; } = new ObservableCollection<CalculatorMapping>();

        /// <summary>
        /// The components that map their parameters to this (calculator) component
        /// </summary>
        public ObservableCollection<Component> MappedToBy { get; } = new ObservableCollection<Component>();

        /// <summary>
        /// Rules that map this component to excel tools: tool name → (path of the mapping → rule)
        /// </summary>
        public Dictionary<string, Dictionary<string, ExcelMappingNode>> MappingsPerExcelTool { get; } = new Dictionary<string, Dictionary<string, ExcelMappingNode>>();

        #endregion

        #region Access

        private ComponentAccessProfile accessLocal;
        /// <summary>
        /// The access rights of all roles. Setting it, or changing any right or access time in it, raises
        /// <see cref="AccessChanged"/> and PropertyChanged for AccessLocal.
        /// </summary>
        public ComponentAccessProfile AccessLocal
        {
            get { return this.accessLocal; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (this.accessLocal != value)
                {
                    if (this.accessLocal != null)
                        this.accessLocal.AccessChanged -= this.AccessLocal_AccessChanged;
                    this.accessLocal = value;
                    this.accessLocal.AccessChanged += this.AccessLocal_AccessChanged;
                    this.OnAccessChanged();
                }
            }
        }

        /// <summary>
        /// Raised when <see cref="AccessLocal"/> or anything in it changes
        /// </summary>
        public event EventHandler AccessChanged;

        /// <summary>
        /// Returns true when the role of the user has all of the requested rights. Binary components can always be read.
        /// A missing user has no rights.
        /// </summary>
        /// <param name="access">The requested rights</param>
        public bool HasAccess(User user, ComponentAccessType access)
        {
            if (user == null)
                return false;
            return this.HasAccess(user.Role, access);
        }

        /// <summary>
        /// Returns true when the role has all of the requested rights. Binary components can always be read.
        /// </summary>
        /// <param name="access">The requested rights</param>
        public bool HasAccess(ComponentManagerType role, ComponentAccessType access)
        {
            if (access == ComponentAccessType.Read && this.Visibility == ComponentVisibility.Binary)
                return true;
            return this.AccessLocal[role].HasAccess(access);
        }

        private void AccessLocal_AccessChanged(object sender, EventArgs e)
        {
            this.OnAccessChanged();
        }

        private void OnAccessChanged()
        {
            this.NotifyPropertyChanged(nameof(AccessLocal));
            this.AccessChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        private ComponentVisibility visibility = ComponentVisibility.Hidden;
        /// <summary>
        /// Who may see the component outside of the project
        /// </summary>
        public ComponentVisibility Visibility
        {
            get { return this.visibility; }
            set { this.SetProperty(ref this.visibility, value); }
        }

        private bool isAutomaticallyGenerated;
        /// <summary>
        /// True for components that the program generated (e.g. from geometry); users do not edit them
        /// </summary>
        public bool IsAutomaticallyGenerated
        {
            get { return this.isAutomaticallyGenerated; }
            set { this.SetProperty(ref this.isAutomaticallyGenerated, value); }
        }

        private ComponentContentSorting sortingType = ComponentContentSorting.Name;
        /// <summary>
        /// How the children are sorted in the user interface
        /// </summary>
        public ComponentContentSorting SortingType
        {
            get { return this.sortingType; }
            set { this.SetProperty(ref this.sortingType, value); }
        }

        private uint componentColorArgb = 0xFF808080;
        /// <summary>
        /// The color of the component as 0xAARRGGBB
        /// </summary>
        public uint ComponentColorArgb
        {
            get { return this.componentColorArgb; }
            set
            {
                if (this.SetProperty(ref this.componentColorArgb, value))
                    this.NotifyPropertyChanged(nameof(ComponentColor));
            }
        }

        /// <summary>
        /// The color in which the component is shown
        /// </summary>
        public Color ComponentColor
        {
            get
            {
                return this.componentColorArgb.ArgbToColor();
            }
            set
            {
                this.ComponentColorArgb = value.ToArgb();
            }
        }

        private long symbolId = -1;
        /// <summary>
        /// The id of the symbol (image) of the component; negative for none
        /// </summary>
        public long SymbolId
        {
            get { return this.symbolId; }
            set { this.SetProperty(ref this.symbolId, value); }
        }

        private object symbolImage;
        /// <summary>
        /// The image of the symbol (an ImageSource), set from <see cref="SymbolId"/> when a project is loaded
        /// </summary>
        public object SymbolImage
        {
            get { return this.symbolImage; }
            set { this.SetProperty(ref this.symbolImage, value); }
        }

        private SimInstanceType instanceType = SimInstanceType.None;
        /// <summary>
        /// The kind of geometry the instances of the component are placed in
        /// </summary>
        public SimInstanceType InstanceType
        {
            get { return this.instanceType; }
            set { this.SetProperty(ref this.instanceType, value); }
        }

        private bool isBoundInNW;
        /// <summary>
        /// True when an instance of the component is placed in a flow network
        /// </summary>
        public bool IsBoundInNW
        {
            get { return this.isBoundInNW; }
            set { this.SetProperty(ref this.isBoundInNW, value); }
        }

        /// <summary>
        /// The combined state of the geometric instances: the type of the first instance, realized when any instance is
        /// realized, and the worst connection state of the realized instances.
        /// </summary>
        [ExcelMappingProperty("CM_PROP_COMPONENT_GEOMRELATION")]
        public GeometryRelationState GeometryRelationState
        {
            get { return GeometryRelationState.Combine(this.GeometryInstances.Select(x => x.State)); }
        }

        /// <summary>
        /// Removes all instances of the component (and of its sub-components) that are no longer connected to existing
        /// geometry. The parameter of Execute is the component to clean up (this component when null).
        /// </summary>
        public ICommand DeleteChildenFromAssociationWGeometry { get; }

        /// <summary>
        /// Raised when the component is deleted, before it leaves its parent or the factory
        /// </summary>
        public event IsBeingDeletedEventHandler IsBeingDeleted;

        #endregion

        #region IReference

        /// <summary>
        /// The local id (<see cref="SimObjectId.LocalId"/>)
        /// </summary>
        [ExcelMappingProperty("CM_PROP_ID")]
        public long LocalID { get { return this.ID.LocalId; } }

        /// <summary>
        /// The global id of the project (<see cref="SimObjectId.GlobalId"/>)
        /// </summary>
        public Guid GlobalID { get { return this.ID.GlobalId; } }

        #endregion

        /// <summary>
        /// Creates an empty component with the default access profile. Components are created by
        /// <see cref="ComponentFactory.CreateEmptyComponent"/>, which also places them in the factory.
        /// </summary>
        public Component()
        {
            this.Name = string.Empty;
            this.AccessLocal = new ComponentAccessProfile();
            this.DeleteChildenFromAssociationWGeometry = new LCommand(x => (x as Component ?? this).RemoveDisconnectedInstances());

            this.ContainedComponents.CollectionChanged += this.ContainedComponents_CollectionChanged;
            this.ContainedParameters.CollectionChanged += this.ContainedParameters_CollectionChanged;
            this.ContainedCalculations.CollectionChanged += this.ContainedCalculations_CollectionChanged;
            this.ReferencedComponents.CollectionChanged += this.ReferencedComponents_CollectionChanged;
            this.GeometryInstances.CollectionChanged += this.GeometryInstances_CollectionChanged;
        }

        #region Collection handling

        private void ContainedComponents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<string, Component> entry in e.OldItems)
                    if (entry.Value != null && entry.Value.Parent == this && !this.ContainedComponents.Values.Contains(entry.Value))
                        entry.Value.Parent = null;
            }
            if (e.NewItems != null)
            {
                foreach (KeyValuePair<string, Component> entry in e.NewItems)
                {
                    if (entry.Value != null)
                    {
                        entry.Value.Parent = this;
                        entry.Value.Factory = this.Factory;
                        entry.Value.CurrentSlot = entry.Key;
                    }
                }
            }
        }

        private void ContainedParameters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<long, ParameterType> entry in e.OldItems)
                {
                    if (entry.Value != null && entry.Value.Component == this)
                    {
                        entry.Value.Component = null;
                        entry.Value.PropertyChanged -= this.Parameter_PropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (KeyValuePair<long, ParameterType> entry in e.NewItems)
                {
                    if (entry.Value != null)
                    {
                        entry.Value.Component = this;
                        entry.Value.PropertyChanged += this.Parameter_PropertyChanged;
                        if (entry.Value.Propagation == InfoFlow.REF_IN)
                            this.PullReferencedValue(entry.Value);
                    }
                }
            }
            // Pointers set before their parameter joined the component find its offset parameters now
            var changed = new[] { e.NewItems, e.OldItems }.Where(x => x != null).SelectMany(x => x.Cast<KeyValuePair<long, ParameterType>>())
                .Select(x => x.Value).Where(x => x != null).ToList();
            foreach (var p in this.ContainedParameters.Values.Where(x => x?.MultiValuePointer != null &&
                changed.Any(c => c == x || c.Name?.StartsWith(string.Format(MultiValuePointer.OffsetParameterNameFormat, x.Name, string.Empty)) == true)))
            {
                p.MultiValuePointer.TargetParameter = null;
                p.MultiValuePointer.TargetParameter = p;
                p.ValueCurrent = p.MultiValuePointer.GetValue();
            }
            this.UpdateParameterStates();
            this.NotifyReferencingComponents();
        }

        private void ContainedCalculations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (CalculationType calc in e.OldItems)
                    if (calc.Component == this && !this.ContainedCalculations.Contains(calc))
                        calc.Component = null;
            if (e.NewItems != null)
                foreach (CalculationType calc in e.NewItems)
                    calc.Component = this;
        }

        private void ReferencedComponents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (ComponentReference reference in e.OldItems)
                    reference.PropertyChanged -= this.Reference_PropertyChanged;
            if (e.NewItems != null)
                foreach (ComponentReference reference in e.NewItems)
                    reference.PropertyChanged += this.Reference_PropertyChanged;
            this.UpdateReferencedParameters();
        }

        private void Reference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ComponentReference.Reference))
                this.UpdateReferencedParameters();
        }

        private void GeometryInstances_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (GeometricRelationship instance in e.OldItems)
                {
                    instance.PropertyChanged -= this.Instance_PropertyChanged;
                    if (instance.Component == this)
                        instance.Component = null;
                }
            if (e.NewItems != null)
                foreach (GeometricRelationship instance in e.NewItems)
                {
                    instance.Component = this;
                    instance.PropertyChanged += this.Instance_PropertyChanged;
                }
            this.NotifyPropertyChanged(nameof(GeometryRelationState));
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GeometricRelationship.State))
                this.NotifyPropertyChanged(nameof(GeometryRelationState));
        }

        #endregion

        #region Parameters and references

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ParameterType.ValueCurrent) || e.PropertyName == nameof(ParameterType.TextValue))
                this.NotifyReferencingComponents();
        }

        /// <summary>
        /// Called by a parameter of this component after its name changed
        /// </summary>
        internal void OnParameterNameChanged(ParameterType parameter)
        {
            if (parameter.Propagation == InfoFlow.REF_IN)
                this.PullReferencedValue(parameter);
            this.UpdateParameterStates();
            this.NotifyReferencingComponents();
        }

        /// <summary>
        /// Called by a parameter of this component after its propagation changed
        /// </summary>
        internal void OnParameterPropagationChanged(ParameterType parameter)
        {
            if (parameter.Propagation == InfoFlow.REF_IN)
                this.PullReferencedValue(parameter);
        }

        /// <summary>
        /// Returns the parameter with the given name in the first referenced component that has one, or null
        /// </summary>
        /// <param name="name">The parameter name</param>
        public ParameterType FindReferencedParameter(string name)
        {
            foreach (var reference in this.ReferencedComponents)
            {
                if (reference.Reference != null)
                {
                    var found = reference.Reference.ContainedParameters.Values.FirstOrDefault(x => x != null && x.Name == name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the values of the referenced parameters into all parameters with <see cref="InfoFlow.REF_IN"/> and
        /// recomputes the parameter states
        /// </summary>
        public void UpdateReferencedParameters()
        {
            foreach (var parameter in this.ContainedParameters.Values.Where(x => x != null && x.Propagation == InfoFlow.REF_IN).ToList())
                this.PullReferencedValue(parameter);
            this.UpdateParameterStates();
        }

        private void PullReferencedValue(ParameterType parameter)
        {
            var source = this.FindReferencedParameter(parameter.Name);
            if (source != null && source != parameter)
            {
                parameter.ValueCurrent = source.ValueCurrent;
                parameter.TextValue = source.TextValue;
            }
        }

        private void UpdateParameterStates()
        {
            foreach (var parameter in this.ContainedParameters.Values.Where(x => x != null).ToList())
                parameter.UpdateState();
        }

        private void NotifyReferencingComponents()
        {
            foreach (var referencing in this.ReferencedBy.Distinct().ToList())
                referencing.UpdateReferencedParameters();
        }

        #endregion

        #region Deletion and instances

        /// <summary>
        /// Raises <see cref="IsBeingDeleted"/> for this component and all its sub-components (sub-components first). References
        /// to them lose their target.
        /// </summary>
        internal void NotifyIsBeingDeleted()
        {
            foreach (var child in this.ContainedComponents.Values.Where(x => x != null).ToList())
                child.NotifyIsBeingDeleted();
            this.IsBeingDeleted?.Invoke(this);
        }

        /// <summary>
        /// Removes the instances of this component and of its sub-components that are not realized or whose geometry is
        /// disconnected
        /// </summary>
        public int RemoveDisconnectedInstances()
        {
            int removed = 0;
            foreach (var instance in this.GeometryInstances.Where(x => !x.State.IsRealized || x.State.ConnectionState == GeometryConnectionState.Disconnected).ToList())
            {
                this.GeometryInstances.Remove(instance);
                removed++;
            }
            foreach (var child in this.ContainedComponents.Values.Where(x => x != null))
                removed += child.RemoveDisconnectedInstances();
            return removed;
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.Name, this.ID.LocalId);
        }
    }
}
