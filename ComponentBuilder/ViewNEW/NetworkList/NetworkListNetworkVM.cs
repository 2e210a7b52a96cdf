/*
 * Acts as the view model for one flow network in the network list tree and keeps that tree in step
 * with the network's nested networks. The constructor builds child view models recursively for
 * contained networks. It also subscribes to events from the network, its nested nodes, their
 * geometric instances and its contained networks. Most of these events end in Update, which
 * rebuilds NetworkGeometryState from whether a representation file exists and refreshes which
 * commands can run. Children are shown through a default collection view that stays sorted by
 * Name. Dispose removes the network and contained-collection handlers and disposes the child view
 * models recursively.
 */
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.FlowNetworks;
using ParameterStructure.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SIMULTAN.Util;
using SIMULTAN.UI.Controls.TypeEditors;
using System.IO;
using SIMULTAN.UI;
using ParameterStructure.Assets;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    public class NetworkListNetworkVM : BaseNetworkListVM
    {
        /// <summary>
        /// Maps network property names to this view model's property names. Network_PropertyChanged
        /// re-raises only the keys found here, so a network Name change is raised as Name on this
        /// object, and that lets live sorting reorder siblings.
        /// </summary>
        static readonly Dictionary<string, string> propertyTranslation = new Dictionary<string, string>()
        {
            { nameof(NetworkListNetworkVM.Name), nameof(NetworkListNetworkVM.Name) },
        };

        private MainWindowContent.MainWindowVM mainWindowVM;

        /// <summary>
        /// The wrapped network; the name, the geometry state and every command read from or act on
        /// it.
        /// </summary>
        public FlowNetwork Network;

        /// <summary>
        /// Has no backing field of its own; reads and writes go straight to Network, and change
        /// notification comes through Network_PropertyChanged.
        /// </summary>
        public string Name
        {
            get => Network.Name;
            set => Network.Name = value;
        }

        ObservableCollection<NetworkListNetworkVM> children = new ObservableCollection<NetworkListNetworkVM>();
        /// <summary>
        /// The setter raises a change notification so that bindings follow when InitChildren swaps
        /// in a new collection.
        /// </summary>
        public ObservableCollection<NetworkListNetworkVM> ChildrenNetworks
        {
            get => this.children;
            private set
            {
                this.children = value;
                this.NotifyPropertyChanged(nameof(ChildrenNetworks));
            }
        }

        public ComponentFactory ComponentAndNetworkManager { get; private set; }

        public System.ComponentModel.ICollectionView ChildNetworksView { get; private set; }

        /// <summary>
        /// Children exposes the sorted view, while UnfilteredChildren exposes the raw collection
        /// behind it.
        /// </summary>
        public override System.Collections.IEnumerable Children => this.ChildNetworksView;

        public override System.Collections.IEnumerable UnfilteredChildren => this.ChildrenNetworks;

        /// <summary>
        /// Update replaces this state object rather than changing it, and then raises a
        /// notification so bindings pick up the new instance.
        /// </summary>
        public NetworkGeometryState NetworkGeometryState { get; set; }

        public LCommand EditCommand { get; private set; }

        public LCommand DuplicateCommand { get; private set; }

        public LCommand RemoveGeomRepCommand { get; private set; }

        public LCommand SelectGeometryFileCommand { get; private set; }

        public LCommand DeleteCommand { get; private set; }

        public LCommand ExportAggregatedCommand { get; private set; }

        public LCommand OpenNetworkGeometryCommand { get; set; }


        public NetworkListNetworkVM(FlowNetwork network, MainWindowContent.MainWindowVM mainWindowVM, NetworkListVM networkListVM)
            : base(networkListVM)
        {
            Network = network;
            this.mainWindowVM = mainWindowVM;
            ComponentAndNetworkManager = mainWindowVM.ProjectData.ComponentAndNetworkManager;

            // Must run before the CollectionChanged subscription and before the default view is
            // taken, because InitChildren replaces the collection; hooking earlier would attach to
            // a discarded collection. Each child constructor calls InitChildren again, so the
            // whole nested tree is built here.
            this.InitChildren(network);

            {
                // The network counts as having a geometric representation when the network
                // communicator returns a file for it.
                bool hasGeometricRep = this.mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(Network) != null;
                NetworkGeometryState = new NetworkGeometryState(Network, hasGeometricRep);

                // Each nested node, and its current geometric instance if there is one, calls
                // Update on any property change. Instances created later are picked up in
                // Network_PropertyChanged.
                foreach (FlNetNode node in Network.GetNestedNodes())
                {
                    node.PropertyChanged += NetworkNode_PropertyChanged;
                    GeometricRelationship fn_instance = node.GetUpdatedInstance();
                    if (fn_instance != null)
                        fn_instance.PropertyChanged += Fn_instance_PropertyChanged;
                }
            }

            foreach (var containedNetwork in Network.ContainedFlowNetworks)
            {
                containedNetwork.Value.PropertyChanged += Value_PropertyChanged;
            }

            // Elements added after construction get a property handler, and deleted elements lose
            // it; elements that already existed are covered only by the node loop above.
            Network.ElementAdded += Network_ElementAdded;
            Network.ElementDeleted += Network_ElementDeleted;

            Network.PropertyChanged += Network_PropertyChanged;

            ChildrenNetworks.CollectionChanged += this.ChildrenNetworks_CollectionChanged;
            Network.ContainedFlowNetworks.CollectionChanged += this.ContainedFlowNetworks_CollectionChanged;

            // Sorting is live on Name, so a child whose Name notification fires moves to its new
            // place without a manual refresh.
            this.ChildNetworksView = System.Windows.Data.CollectionViewSource.GetDefaultView(this.ChildrenNetworks);
            this.ChildNetworksView.SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(NetworkListNetworkVM.Name), System.ComponentModel.ListSortDirection.Ascending));
            ((System.Windows.Data.ListCollectionView)this.ChildNetworksView).IsLiveSorting = true;
            ((System.Windows.Data.ListCollectionView)this.ChildNetworksView).LiveSortingProperties.Add(nameof(NetworkListNetworkVM.Name));


            // Duplicate and Delete require a writable list, and Delete also requires a top-level
            // network with no Parent. The geometry commands depend on NetworkGeometryState, whose
            // result is re-queried whenever Update raises RaiseExecuteChanged.
            EditCommand = new LCommand(x => this.OnEditCommand());
            DuplicateCommand = new LCommand(x => OnDuplicateCommand(), x => !this.NetworkListVM.IsReadOnlyList);
            RemoveGeomRepCommand = new LCommand(x => this.OnRemoveGeomRepCommand(), x => NetworkGeometryState.HasSetParentInGeometry && !this.NetworkListVM.IsReadOnlyList);
            SelectGeometryFileCommand = new LCommand(x => this.OnSelectGeometryFileCommand(), x => NetworkGeometryState.HasGeometricRep);
            DeleteCommand = new LCommand(x => this.OnRemoveCommand(), x => Network.Parent == null && !this.NetworkListVM.IsReadOnlyList);
            OpenNetworkGeometryCommand = new LCommand(x => this.OnOpenNetworkGeometryCommand(), x => NetworkGeometryState.HasGeometricRep);
        }

        private void ChildrenNetworks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Update();
        }

        private void NetworkNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Update();
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Mirrors changes to the network's contained networks into ChildrenNetworks. Items arrive
        /// as KeyValuePair&lt;long, FlowNetwork&gt;. Replace and Move are ignored, and Reset only
        /// clears the list.
        /// </summary>
        private void ContainedFlowNetworks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Each new network gets a child view model that builds its own subtree; adding
                    // it raises ChildrenNetworks_CollectionChanged and so calls Update.
                    foreach (KeyValuePair<long, FlowNetwork> newItem in e.NewItems)
                    {
                        NetworkListNetworkVM childNetworkVM =
                            new NetworkListNetworkVM(newItem.Value, this.mainWindowVM, this.NetworkListVM);
                        this.ChildrenNetworks.Add(childNetworkVM);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<long, FlowNetwork> oldItem in e.OldItems)
                    {
                        // Matches children by reference to the removed network and disposes every
                        // match so that its event handlers are released.
                        this.ChildrenNetworks.RemoveWhere(x => x.Network == oldItem.Value, x => x.Dispose());
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    this.ChildrenNetworks.Clear();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                default:
                    break;
            }
        }

        private void Network_ElementDeleted(object sender, FlNetElement deletedElement)
        {
            deletedElement.PropertyChanged -= AddedElement_PropertyChanged;
        }

        private void Network_ElementAdded(object sender, FlNetElement addedElement)
        {
            addedElement.PropertyChanged += AddedElement_PropertyChanged;
        }

        private void AddedElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }

        private void Fn_instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Re-raises translated names first. The state is refreshed only while the network reports
        /// a consistent state. The -= then += pairs leave exactly one subscription per handler, so
        /// repeated notifications never stack duplicates, and instances created since construction
        /// get hooked.
        /// </summary>
        private void Network_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check Translation Table
            if (propertyTranslation.TryGetValue(e.PropertyName, out string localPropertyName))
            {
                this.NotifyPropertyChanged(localPropertyName);
            }

            if (Network.IsInConsistentState)
            {
                Network.PropertyChanged -= Network_PropertyChanged;
                Network.PropertyChanged += Network_PropertyChanged;

                foreach (var node in Network.GetNestedNodes())
                {
                    GeometricRelationship fn_instance = node.GetUpdatedInstance();
                    if (fn_instance != null)
                    {
                        fn_instance.PropertyChanged -= Fn_instance_PropertyChanged;
                        fn_instance.PropertyChanged += Fn_instance_PropertyChanged;
                    }
                }
                Update();
            }
        }

        /// <summary>
        /// Recomputes the geometry state and then re-queries the three geometry commands. For
        /// example, if the representation file is gone, hasGeometricRep becomes false, and
        /// SelectGeometryFile and OpenNetworkGeometry are disabled after their RaiseExecuteChanged.
        /// </summary>
        private void Update()
        {
            bool hasGeometricRep = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(Network) != null;
            this.NetworkGeometryState = new NetworkGeometryState(Network, hasGeometricRep);

            SelectGeometryFileCommand.RaiseExecuteChanged();
            RemoveGeomRepCommand.RaiseExecuteChanged();
            OpenNetworkGeometryCommand.RaiseExecuteChanged();

            this.NotifyPropertyChanged(nameof(NetworkGeometryState));
        }

        /// <summary>
        /// Returns true if any nested node reports its bound instance as realized; any exception
        /// during the check is treated as not realized.
        /// </summary>
        private bool CheckIfRealized()
        {
            try
            {
                return Network.GetNestedNodes().Any(n => n.GetBoundInstanceRealizedStatus());
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Skips contained entries whose value is null. It builds into a temporary collection and
        /// assigns it once, so only one ChildrenNetworks change notification is raised.
        /// </summary>
        private void InitChildren(FlowNetwork network)
        {
            var tmp = new ObservableCollection<NetworkListNetworkVM>();
            foreach (var item in network.ContainedFlowNetworks)
            {
                if (item.Value != null)
                {
                    var child = new NetworkListNetworkVM(item.Value, mainWindowVM, this.NetworkListVM);
                    tmp.Add(child);
                }
            }
            ChildrenNetworks = tmp;
        }

        /// <summary>
        /// Re-queries the select-file and remove-geometry commands for this node and, recursively,
        /// for every descendant.
        /// </summary>
        public void OnSelectionChanged()
        {
            SelectGeometryFileCommand.RaiseExecuteChanged();
            RemoveGeomRepCommand.RaiseExecuteChanged();

            this.ChildrenNetworks.ForEach(x => x.OnSelectionChanged());
        }

        /// <summary>
        /// Walks depth-first and adds children before their parent, all into the same list, which
        /// is returned. For example, if parent A is selected and its child B is selected, the
        /// result is [B, A].
        /// </summary>
        public override List<BaseNetworkListVM> GetSelectedItems(List<BaseNetworkListVM> resultList)
        {
            this.ChildrenNetworks.ToList().ForEach(x => x.GetSelectedItems(resultList));

            if (this.IsSelected) resultList.Add(this);
            return resultList;
        }

        /// <summary>
        /// Keeps at most one editor per network: it returns early when OpenEditors already holds
        /// this network, and registers the new window before showing it.
        /// </summary>
        private void OnEditCommand()
        {
            if (NetworkListVM.OpenEditors.ContainsKey(this.Network)) return;

            var window = new NetworkEditor.FlowNetworkGraphWindow(this.mainWindowVM.ComponentListVM, this.mainWindowVM.NetworkListVM, this.NetworkListVM.ServiceProvider);
            NetworkListVM.OpenEditors.Add(Network, window);
            window.Network = Network;
            window.CompManager = ComponentAndNetworkManager;

            window.Show();
        }

        /// <summary>
        /// The IsDisposed guard keeps a repeated call from unhooking or disposing the children
        /// twice; base.Dispose runs in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                Network.PropertyChanged -= Network_PropertyChanged;
                Network.ContainedFlowNetworks.CollectionChanged -= ContainedFlowNetworks_CollectionChanged;

                this.ChildrenNetworks.ForEach(x => x.Dispose());
                ChildrenNetworks.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes every selected network in the list, not only this one. It iterates a copy of the
        /// selection, so changes to the selection during removal do not disturb the loop.
        /// </summary>
        private void OnRemoveCommand()
        {
            foreach (var network in this.NetworkListVM.SelectedNetworks.ToList())
                Remove(ComponentAndNetworkManager, network.Network);
        }

        /// <summary>
        /// Like removal, duplicates every selected network, iterating a snapshot of the selection.
        /// </summary>
        private void OnDuplicateCommand()
        {
            foreach (var network in this.NetworkListVM.SelectedNetworks.ToList())
                Duplicate(ComponentAndNetworkManager, network.Network);
        }

        /// <summary>
        /// The representation file is looked up once, before any instance is changed. For each node
        /// with a geometric instance, that instance is marked not realized, and the components
        /// contained in every nested node are disconnected from the file's plan index.
        /// </summary>
        private void OnRemoveGeomRepCommand()
        {
            FileInfo file = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(this.Network);
            foreach (FlNetNode node in Network.GetNestedNodes())
            {
                GeometricRelationship fn_instance = node.GetUpdatedInstance();
                if (fn_instance != null)
                {
                    fn_instance.SetToNotRealized();

                    //Remove NetworkInstances from Component instances
                    int planindex = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFileIndex(file);
                    foreach (FlNetNode n in Network.GetNestedNodes())
                    {
                        // Every contained component of each node is disconnected.
                        if (n.Content != null && n.Content.ContainedComponents != null)
                            foreach (var contained in n.Content.ContainedComponents)
                                ComponentInstantiation.DisconnectInstances(
                                    contained.Value, planindex);
                    }

                    // -1 is the index that marks the network as having no geometric representation
                    // file.
                    Network.IndexOfGeometricRepFile = -1;
                }
            }
        }

        private bool OnRemoveGeomRepCommand_CanExecute()
        {
            if (NetworkGeometryState.HasSetParentInGeometry)
                return true;
            return false;
        }

        /// <summary>
        /// Resolves the representation file to its index and then to a project resource. When a
        /// resource is found, its parent folder is selected first and then the entry itself; when
        /// none is found, nothing happens.
        /// </summary>
        private void OnSelectGeometryFileCommand()
        {
            FileInfo file = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(this.Network);
            int index = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFileIndex(file);
            var resourceEntry = this.GetResourceEntry(index);
            if (resourceEntry == null)
                return;

            if (resourceEntry.Parent != null)
                mainWindowVM.ProjectExplorerVM.SelectTree(resourceEntry.Parent, true);

            mainWindowVM.ProjectExplorerVM.SelectResource(resourceEntry, true);
        }

        /// <summary>
        /// Searches the top-level resources by Key first. Failing that, it searches recursively
        /// only when there is exactly one root folder, going through that folder's subfolders; zero
        /// or several roots give null.
        /// </summary>
        private ResourceEntry GetResourceEntry(int fileIndex)
        {
            var result = this.mainWindowVM.ProjectExplorerVM.Resources.Where(r => r.Resource.Key == fileIndex).Select(x => x.Resource).FirstOrDefault();
            if (result != null) return result;

            if (this.mainWindowVM.ProjectExplorerVM.Folders.Count == 0)
                return null;
            else if (this.mainWindowVM.ProjectExplorerVM.Folders.Count == 1)
            {
                foreach (var folder in this.mainWindowVM.ProjectExplorerVM.Folders.FirstOrDefault().Folders)
                {
                    var found = GetResourceEntry(folder, fileIndex);
                    if (found != null) return found;
                }
                return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Depth-first search: this folder's own resources are checked before each subfolder in
        /// order, and the first match is returned.
        /// </summary>
        private ResourceEntry GetResourceEntry(ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM.BaseProjectTreeVM folder, int fileIndex)
        {
            var result = folder.Resources.FirstOrDefault(x => x.Key == fileIndex);
            if (result != null) return result;

            foreach (var child in folder.Folders)
            {
                var found = GetResourceEntry(child, fileIndex);
                if (found != null) return found;
            }
            return null;
        }

        private bool OnSelectGeometryFileCommand_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the resolved resource file in the geometry viewer with its linked geometry and
        /// focuses the viewer instance it returns. Any exception from the service lookup or the
        /// open is shown to the user as an error message that includes the exception text.
        /// </summary>
        private void OnOpenNetworkGeometryCommand()
        {
            FileInfo file = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFile(this.Network);
            int index = mainWindowVM.ProjectData.GeometryCommunicator.NetworkCommunicator.GetNetworkRepresentationFileIndex(file);
            var resourceEntry = this.GetResourceEntry(index);

            try
            {
                var vm = this.mainWindowVM.ServiceProvider.GetService<GeometryViewer.IGeometryViewerService>();
                var resourceFile = resourceEntry as ResourceFileEntry;
                if (resourceEntry != null)
                {
                    var instance = vm.Open(resourceFile, GeometryViewer.OpenMode.PrimaryAndLinked, this.mainWindowVM.ComponentListVM.MainWindowVM.ProjectData.GeometryCommunicator);

                    if (instance != null)
                        instance.Focus();
                }
            }
            catch (Exception ex)
            {
                mainWindowVM.ServiceProvider.GetService<SIMULTAN.UI.Services.IMessageService>()
                    .ShowMessage(string.Format(SIMULTAN.Lang.CM_COMPONENT_GEOMETRYSELECTFAILED, ex.Message),
                    SIMULTAN.Lang.CM_COMPONENT_GEOMETRYSELECTFAILED_TITLE,
                    SIMULTAN.UI.Services.MessageType.Error);
            }
        }

        /// <summary>
        /// Removes networks from ComponentAndNetworkManager
        /// </summary>
        /// <param name="compFactory">The factory holding the network</param>
        /// <param name="selectedNetwork">The network to remove</param>
        public void Remove(ComponentFactory compFactory, FlowNetwork selectedNetwork)
        {
            // Delegates the removal to ComponentFactoryManagement; the list view updates through
            // the contained-network and collection events rather than here.
            ComponentFactoryManagement.RemoveOneNetwork(compFactory, selectedNetwork);
        }

        /// <summary>
        /// Creates a Duplicate of the network
        /// </summary>
        /// <param name="compFactory">The factory holding the network</param>
        /// <param name="selectedNetwork">The network to copy</param>
        public void Duplicate(ComponentFactory compFactory, FlowNetwork selectedNetwork)
        {
            // Delegates the copy to ComponentFactoryManagement.
            ComponentFactoryManagement.CopyNetwork(compFactory, selectedNetwork);
        }
    }
}
