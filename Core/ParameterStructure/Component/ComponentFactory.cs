using ParameterStructure.Algorithms.Component;
using ParameterStructure.Assets;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Referencing;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The component manager of a project: holds the root components (<see cref="ComponentRecord"/>) with their subtrees,
    /// the flow networks (<see cref="NetworkRecord"/>) and the resources/assets (<see cref="GeneralAssetManager"/>), and
    /// hands out the ids of the components. The operations that change the record (copy, move, remove) are in
    /// <see cref="ParameterStructure.Algorithms.Component.ComponentFactoryManagement"/>.
    /// </summary>
    public class ComponentFactory : PropertyChangedBase
    {
        private long lastLocalId = 0;

        /// <summary>
        /// The role of the user the factory works for
        /// </summary>
        public ComponentManagerType CalculatorRole { get; }

        private Guid globalId = Guid.NewGuid();
        /// <summary>
        /// The id of the project (the id of <see cref="Location"/> when it is set). Setting it moves every component into the
        /// new project id (the local ids stay).
        /// </summary>
        public Guid GlobalId
        {
            get { return this.location != null ? this.location.GlobalID : this.globalId; }
            set
            {
                if (this.globalId != value || this.location != null)
                {
                    this.globalId = value;
                    this.location = null;
                    this.UpdateComponentIds();
                    this.NotifyPropertyChanged(nameof(GlobalId));
                }
            }
        }

        private IReferenceLocation location;
        /// <summary>
        /// The project the components belong to; their ids refer to it (<see cref="SimObjectId.GlobalLocation"/>)
        /// </summary>
        public IReferenceLocation Location
        {
            get { return this.location; }
            set
            {
                if (this.location != value)
                {
                    this.location = value;
                    if (value != null)
                        this.globalId = value.GlobalID;
                    this.UpdateComponentIds();
                    this.NotifyPropertyChanged(nameof(Location));
                    this.NotifyPropertyChanged(nameof(GlobalId));
                }
            }
        }

        /// <summary>
        /// Creates the id of a component of this factory
        /// </summary>
        internal SimObjectId CreateId(long localId)
        {
            return this.location != null ? new SimObjectId(this.location, localId) : new SimObjectId(this.globalId, localId);
        }

        private void UpdateComponentIds()
        {
            foreach (var component in this.GetAllComponents().ToList())
                component.ID = this.CreateId(component.ID.LocalId);
        }

        /// <summary>
        /// The root components
        /// </summary>
        public ObservableCollection<Component> ComponentRecord { get; } = new ObservableCollection<Component>();

        /// <summary>
        /// The flow networks
        /// </summary>
        public ObservableCollection<FlowNetwork> NetworkRecord { get; } = new ObservableCollection<FlowNetwork>();

        /// <summary>
        /// The resources of the project and the assets that tie them to components
        /// </summary>
        public AssetManager GeneralAssetManager { get; } = new AssetManager();

        private bool enableAsyncUpdates = true;
        /// <summary>
        /// Whether changes may be handled later. The factory handles every change at once; the program switches the flag off
        /// (together with <c>ComponentGeometryExchange.EnableAsyncUpdates</c>, which does queue) while it opens geometry files.
        /// </summary>
        public bool EnableAsyncUpdates
        {
            get { return this.enableAsyncUpdates; }
            set { this.SetProperty(ref this.enableAsyncUpdates, value); }
        }

        /// <summary>
        /// Creates an empty factory
        /// </summary>
        /// <param name="calculatorRole">The role of the user the factory works for</param>
        public ComponentFactory(ComponentManagerType calculatorRole)
        {
            this.CalculatorRole = calculatorRole;
            this.ComponentRecord.CollectionChanged += this.ComponentRecord_CollectionChanged;
        }

        #region Ids

        /// <summary>
        /// Returns a new local id
        /// </summary>
        internal long NextId()
        {
            return Interlocked.Increment(ref this.lastLocalId);
        }

        /// <summary>
        /// Keeps the given local id (of a loaded or moved component) from being handed out again
        /// </summary>
        /// <param name="localId">The id in use</param>
        /// <returns>The id</returns>
        internal long ReserveId(long localId)
        {
            long current;
            while ((current = Interlocked.Read(ref this.lastLocalId)) < localId)
                Interlocked.CompareExchange(ref this.lastLocalId, localId, current);
            return localId;
        }

        #endregion

        #region Components

        /// <summary>
        /// Creates an empty component of this factory
        /// </summary>
        /// <param name="addToRecord">When true, the component becomes a root component (it appears in <see cref="ComponentRecord"/>)</param>
        /// <param name="userDefined">False for components the program generates (<see cref="Component.IsAutomaticallyGenerated"/>)</param>
        /// <param name="accessProfile">The profile to copy (e.g. the one of the future parent); null for the default profile</param>
        public Component CreateEmptyComponent(bool addToRecord, bool userDefined, ComponentAccessProfile accessProfile)
        {
            var component = new Component();
            component.Factory = this;
            component.IsAutomaticallyGenerated = !userDefined;
            if (accessProfile != null)
                component.AccessLocal = new ComponentAccessProfile(accessProfile);
            if (addToRecord)
                this.ComponentRecord.Add(component);
            return component;
        }

        /// <summary>
        /// Returns all components: the root components and all their sub-components
        /// </summary>
        public IEnumerable<Component> GetAllComponents()
        {
            return this.ComponentRecord.SelectMany(ComponentStructure.GetSubtree);
        }

        /// <summary>
        /// Returns the component with the local id, or null
        /// </summary>
        public Component GetByID(long localId)
        {
            return this.GetAllComponents().FirstOrDefault(x => x.ID.LocalId == localId);
        }

        /// <summary>
        /// Returns the root components that are shown: with user-defined visibility only the public (and binary) ones,
        /// otherwise all of them.
        /// </summary>
        /// <param name="userDefinedVisibility">True to apply <see cref="Component.Visibility"/></param>
        public List<Component> ExtractVisibleComponents(bool userDefinedVisibility)
        {
            if (!userDefinedVisibility)
                return this.ComponentRecord.ToList();
            return this.ComponentRecord.Where(x => x.Visibility != ComponentVisibility.Hidden).ToList();
        }

        private void ComponentRecord_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Component component in e.NewItems)
                {
                    component.Factory = this;
                    component.Parent = null;
                    // Root components carry no slot extension
                    component.CurrentSlot = ComponentUtils.SplitExtensionSlot(component.CurrentSlot).Item1;
                }
            }
        }

        #endregion

        #region Networks

        /// <summary>
        /// Creates an empty network and adds it to <see cref="NetworkRecord"/>
        /// </summary>
        /// <param name="role">The role that owns the network</param>
        public FlowNetwork CreateEmptyNetwork(ComponentManagerType role)
        {
            var network = new FlowNetwork(this.GlobalId, "Network", string.Empty, role);
            this.NetworkRecord.Add(network);
            return network;
        }

        #endregion

        /// <summary>
        /// Removes all components and networks, and all resources and assets; ids start anew
        /// </summary>
        public void ClearRecord()
        {
            foreach (var component in this.ComponentRecord.ToList())
                this.ComponentRecord.Remove(component);
            foreach (var network in this.NetworkRecord.ToList())
                this.NetworkRecord.Remove(network);
            this.GeneralAssetManager.Clear();
            Interlocked.Exchange(ref this.lastLocalId, 0);
        }
    }
}
