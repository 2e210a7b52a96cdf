/*
 * Keeps a sorted, filterable list of view models that mirrors the flow networks in the project's
 * network record, and runs add, remove, duplicate and edit commands on the selected ones. The
 * constructor builds one NetworkListNetworkVM per existing network. It then listens to the
 * record's collection changes to add or dispose entries, and to project changes to close open
 * editors and empty the list. Selection arrives through OnSelectionChanged, which rebuilds
 * SelectedNetworks and re-evaluates the commands before raising SelectionChanged. Filter pushes a
 * filter and highlight regex into every entry and refreshes the view, which shows only entries
 * whose IsMatch is true.
 */
namespace ComponentBuilder.ViewNEW.NetworkList
{
    using ComponentBuilder.ViewNEW.MainWindowContent;
    using ComponentBuilder.ViewNEW.NetworkEditor;
    using GeometryViewer;
    using ParameterStructure.Component;
    using ParameterStructure.FlowNetworks;
    using SIMULTAN.UI;
    using SIMULTAN.UI.Controls;
    using SIMULTAN.UI.Filters;
    using SIMULTAN.UI.Services;
    using SIMULTAN.Util;
    using SIMULTAN.Util.Collections;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Data;

    [ContextRibbonGroupAttribute("PART_Contextual_NetworkList")]
    public class NetworkListVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Static and shared by every list (also the read-only lists of the selection dialogs); made by the first one
        /// </summary>
        public static Dictionary<ParameterStructure.FlowNetworks.FlowNetwork, FlowNetworkGraphWindow> OpenEditors { get; private set; }
        /// <summary>
        /// Holds the top-level entries only; nested networks are reached through each entry's
        /// ChildrenNetworks, which is how GetVM and GetVMHierarchy walk them.
        /// </summary>
        public BulkObservableCollection<NetworkListNetworkVM> Networks { get; private set; }
        /// <summary>
        /// The default WPF view over Networks, sorted by Name and filtered through ViewFilter.
        /// </summary>
        public ICollectionView NetworksView { get; private set; }

        public bool HasProject => MainWindowVM.IsProjectOpen;

        public MainWindowVM MainWindowVM { get; }

        public LCommand AddNetworkCommand { get; private set; }
        public LCommand RemoveCommand { get; private set; }
        public LCommand ExportAggregatedCommand { get; private set; }
        public LCommand DuplicateCommand { get; private set; }
        public LCommand EditCommand { get; private set; }

        public ComponentFactory ComponentAndNetworkManager { get; private set; }

        private bool hasSelectedItems;

        public bool HasSelectedItems
        {
            get { return hasSelectedItems; }
            // Re-evaluates the commands whose availability depends on the selection; no property
            // change notification is raised for this property itself.
            set
            {
                hasSelectedItems = value;
                this.RemoveCommand.RaiseExecuteChanged();
                this.DuplicateCommand.RaiseExecuteChanged();
                this.EditCommand.RaiseExecuteChanged();
            }
        }

        public IFilter CurrentFilter { get; private set; }

        private Regex highlightRegex;
        public Regex HighlightRegex
        {
            get { return highlightRegex; }
            set { highlightRegex = value; NotifyPropertyChanged(nameof(HighlightRegex)); }
        }


        public bool IsReadOnlyList { get; }

        /// <summary>
        /// Builds an editable list by passing false for isReadOnlyList.
        /// </summary>
        public NetworkListVM(MainWindowVM mainWindowVM, IServicesProvider serviceProvider) : this(mainWindowVM, false, serviceProvider)
        { }

        /// <summary>
        /// All selected networks
        /// </summary>
        public List<NetworkListNetworkVM> SelectedNetworks { get; private set; } = new List<NetworkListNetworkVM>();

        /// <summary>
        /// A filter to specify the type of element, that can be selected inside this window
        /// </summary>
        public IFilter<BaseNetworkListVM> SelectionFilter { get; set; }

        /// <summary>
        /// Constructor for read-only instances
        /// </summary>
        /// <param name="mainWindowVM"></param>
        /// <param name="serviceProvider"></param>
        protected NetworkListVM(MainWindowVM mainWindowVM, bool isReadOnlyList, IServicesProvider serviceProvider) : base("NetworkList", serviceProvider)
        {
            this.IsReadOnlyList = isReadOnlyList;
            this.SupportsReopen = true;
            this.Title = SIMULTAN.Lang.CM_WINDOW_TITLE_NETWORKS;

            this.MainWindowVM = mainWindowVM;
            this.ComponentAndNetworkManager = mainWindowVM.ProjectData.ComponentAndNetworkManager;
            this.Networks = new BulkObservableCollection<NetworkListNetworkVM>();
            // Change notifications stay off while no project is open; MainWindowVM_ProjectChanged
            // switches them on or off again.
            this.Networks.SuppressNotification = !this.HasProject;

            // Existing networks are added before subscribing to NetworkRecord changes, so each is
            // wrapped once and only later additions come through the handler.
            this.InitializeChildren();

            // The first instance creates the shared dictionary and later instances reuse it.
            if (OpenEditors == null)
                OpenEditors = new Dictionary<ParameterStructure.FlowNetworks.FlowNetwork, FlowNetworkGraphWindow>();

            this.MainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;

            this.ComponentAndNetworkManager.NetworkRecord.CollectionChanged += NetworkRecord_CollectionChanged;

            this.NetworksView = CollectionViewSource.GetDefaultView(this.Networks);
            this.NetworksView.SortDescriptions.Add(new SortDescription(nameof(NetworkListNetworkVM.Name), ListSortDirection.Ascending));

            // The cast assumes WPF made a ListCollectionView for this list; live sorting re-sorts
            // an entry when its Name changes, not only on Refresh.
            var view = (ListCollectionView)NetworksView;
            view.IsLiveSorting = true;
            view.LiveSortingProperties.Add(nameof(NetworkListNetworkVM.Name));

            this.NetworksView.Filter = ViewFilter;

            //Commands
            this.AddNetworkCommand = new LCommand((x) => { this.OnAddCommand(); }, (x) => this.HasProject && this.SelectedNetworks.Count == 0);
            // Remove is enabled only when every selected network has no Parent, so selecting any
            // nested network disables it.
            this.RemoveCommand = new LCommand((x) => { this.OnRemoveCommand(); }, (x) => this.HasSelectedItems
                && this.SelectedNetworks.All(n => n.Network.Parent == null));

            this.DuplicateCommand = new LCommand((x) => { this.OnDuplicateCommand(); }, (x) => this.HasSelectedItems);
            // Exactly one selection is required, which OnEditCommand relies on when it takes the
            // first selected entry.
            this.EditCommand = new LCommand((x) => { this.OnEditCommand(); }, (x) => this.SelectedNetworks.Count == 1);
            this.ExportAggregatedCommand = new LCommand((x) => { this.OnExportAggregatedCommand(); }, (x) => true);
        }

        private void InitializeChildren()
        {
            foreach (var model in this.ComponentAndNetworkManager.NetworkRecord)
            {
                this.AddItem(new NetworkListNetworkVM(model, this.MainWindowVM, this));
            }
        }

        private void NetworkRecord_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added network gets a new entry; its place in the view comes from the
                    // Name sort, not from the insertion order.
                    foreach (var newItem in e.NewItems)
                    {
                        var network = new NetworkListNetworkVM((FlowNetwork)newItem, this.MainWindowVM, this);
                        if (network != null)
                            AddItem(network);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        if (oldItem is FlowNetwork nw)
                        {
                            // Entries are matched to the removed model by reference;
                            // SingleOrDefault throws if two entries wrap the same network, and
                            // networks with no entry are ignored.
                            var item = Networks.Where(n => n.Network == nw).SingleOrDefault();
                            if (item != null)
                            {
                                this.Networks.Remove(item);
                                // The entry is disposed only after it has left the list.
                                item.Dispose();
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A reset disposes every entry before clearing the list.
                    this.Networks.ForEach(x => x.Dispose());
                    this.Networks.Clear();
                    break;
                // Replace and Move leave the list unchanged.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                default:
                    break;
            }
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            // Every open editor is closed on any project change; the loop runs over a copy, so it
            // does not depend on OpenEditors staying the same while editors close.
            foreach(var editor in OpenEditors.Values.ToList())
            {
                editor.Close();
            }

            if (this.HasProject)
            {
                this.Networks.SuppressNotification = false;
            }
            else
            {
                // Notifications are suppressed before the entries are disposed and cleared.
                this.Networks.SuppressNotification = true;
                this.Networks.ForEach(x => x.Dispose());
                this.Networks.Clear();
            }
            this.NotifyPropertyChanged(nameof(this.HasProject));

            this.AddNetworkCommand.RaiseExecuteChanged();
        }

        private void AddItem(NetworkListNetworkVM network)
        {
            this.Networks.Add(network);
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Triggered if the TreeView selection has changed
        /// </summary>
        public void OnSelectionChanged()
        {
            List<BaseNetworkListVM> selection = new List<BaseNetworkListVM>();
            // Each top-level entry adds its selected items to the shared list; every item must be
            // a NetworkListNetworkVM or the cast below throws.
            this.Networks.ForEach(x => x.GetSelectedItems(selection));

            this.SelectedNetworks.Clear();
            foreach (var item in selection)
            {
                this.SelectedNetworks.Add((NetworkListNetworkVM)item);
            }

            this.HasSelectedItems = selection.Count > 0;

            this.Networks.ForEach(n => n.OnSelectionChanged());

            // The HasSelectedItems setter already refreshes Remove, Duplicate and Edit; Add is
            // refreshed here because it depends on SelectedNetworks being empty.
            this.EditCommand.RaiseExecuteChanged();
            this.AddNetworkCommand.RaiseExecuteChanged();

            //Raise Selection Changed
            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the entries from the top-level network down to the target. Example: if C's
        /// parent is B and B's parent is the top-level A, the data path is [A, B, C], and the
        /// result is A's entry, B's entry from A's children and C's entry from B's children. It
        /// throws if any step has no entry.
        /// </summary>
        public List<BaseNetworkListVM> GetVMHierarchy(ParameterStructure.FlowNetworks.FlowNetwork target)
        {
            var hierarchyData = this.GetDataHierarchy(target);
            List<BaseNetworkListVM> res = new List<BaseNetworkListVM>();

            var cur = this.Networks.FirstOrDefault(n => n != null && n.Network == hierarchyData[0]);
            if (cur == null) throw new Exception("Invalid hierarchy");
            res.Add(cur);

            for (int i = 1; i < hierarchyData.Count; i++)
            {
                var child = cur.ChildrenNetworks.FirstOrDefault(x => x != null && x.Network == hierarchyData[i]);
                if (child == null) throw new Exception("Invalid hierarchy");
                res.Add(child);
                cur = child;
            }

            return res;
        }

        /// <summary>
        /// Walks Parent links upward, casting each parent to FlowNetwork, then reverses the list so
        /// that the root comes first and the target comes last.
        /// </summary>
        private List<FlowNetwork> GetDataHierarchy(ParameterStructure.FlowNetworks.FlowNetwork target)
        {
            List<FlowNetwork> res = new List<FlowNetwork>();
            res.Add(target);

            var cur = target;
            while (cur.Parent != null)
            {
                var parent = (FlowNetwork)cur.Parent;
                res.Add(parent);
                cur = parent;
            }

            res.Reverse();
            return res;
        }

        /// <summary>
        /// Depth-first search below root; returns null when the target is not in this subtree.
        /// </summary>
        private BaseNetworkListVM GetVM(ParameterStructure.FlowNetworks.FlowNetwork target, NetworkListNetworkVM root)
        {
            if (root.Network == target)
                return root;
            else
            {
                foreach (var child in root.ChildrenNetworks.Where(x => x != null))
                {
                    var res = GetVM(target, child);
                    if (res != null)
                        return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the top-level entries in order and returns the first match, or null.
        /// </summary>
        public BaseNetworkListVM GetVM(ParameterStructure.FlowNetworks.FlowNetwork target)
        {
            foreach (var networkVM in this.Networks)
            {
                var res = GetVM(target, networkVM);
                if (res != null)
                    return res;
            }

            return null;
        }

        public void Filter(IFilter filter, Regex highlightRegex)
        {
            this.CurrentFilter = filter;
            this.HighlightRegex = highlightRegex;
            // Each entry evaluates the filter itself; Refresh then re-runs ViewFilter against the
            // IsMatch values set by that evaluation.
            this.Networks.ForEach(x => x.Filter(filter, highlightRegex));

            NetworksView.Refresh();
        }
        private bool ViewFilter(object obj)
        {
            // Objects that are not BaseNetworkListVM are always hidden.
            if (obj is BaseNetworkListVM c)
                return c.IsMatch;
            return false;
        }

        private void OnExportAggregatedCommand()
        {
        }

        private void OnAddCommand()
        {
            // The network is created with the current user's role.
            var newNetwork = this.MainWindowVM.ProjectData.ComponentAndNetworkManager.CreateEmptyNetwork(this.MainWindowVM.CurrentUserVM.Role);
            // The entry is found only if NetworkRecord_CollectionChanged already added it while
            // CreateEmptyNetwork ran; otherwise nothing is selected.
            var newNWVM = this.Networks.FirstOrDefault(x => x.Network == newNetwork);
            if (newNWVM != null)
            {
                // Clearing every other selection first leaves the new network as the only selected
                // entry before it enters editing mode.
                this.DeselectAll();
                newNWVM.IsSelected = true;
                newNWVM.IsEditing = true;
            }
        }

        private void OnRemoveCommand()
        {
            // Iterates a copy, so the loop does not depend on SelectedNetworks staying unchanged
            // while networks are removed.
            foreach (var x in SelectedNetworks.ToList())
            {
                x.Remove(this.ComponentAndNetworkManager, x.Network);
            }
        }

        private void OnDuplicateCommand()
        {
            // Each selected network is duplicated through its own entry, using a copy of the
            // selection.
            foreach (var x in SelectedNetworks.ToList())
                x.Duplicate(this.ComponentAndNetworkManager, x.Network);
        }

        private void OnEditCommand()
        {
            // Delegates to the single selected entry's own EditCommand.
            SelectedNetworks.FirstOrDefault().EditCommand.Execute(null);
        }

        public void DeselectAll()
        {
            // Clears the selection at every depth; children are cleared before their parent.
            foreach (var x in this.Networks)
            {
                if (x.ChildrenNetworks != null)
                    DeselectChildren(x);
                x.IsSelected = false;
            }
        }

        internal void DeselectChildren(NetworkListNetworkVM network)
        {
            // The caller checks that ChildrenNetworks is not null before this runs.
            foreach (var x in network.ChildrenNetworks)
            {
                if (x.ChildrenNetworks != null)
                    DeselectChildren(x);
                x.IsSelected = false;
            }
        }
    }
}
