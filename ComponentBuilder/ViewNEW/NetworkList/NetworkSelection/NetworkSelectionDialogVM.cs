using ComponentBuilder.ViewNEW.MainWindowContent;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Filters;
using System.Text.RegularExpressions;

namespace ComponentBuilder.ViewNEW.NetworkList.NetworkSelection
{
    /// <summary>
    /// Dialog state for choosing one flow network from a tree; the filter and the selection filter
    /// are forwarded to the list VM as they are set.
    /// </summary>
    public class NetworkSelectionDialogVM : ViewModelBase
    {
        #region Filter
        private IFilter currentFilter;
        private Regex currentHighlightRegex;
        #endregion

        #region Data Display

        private ReadOnlyNetworkListVM networkListVM;

        #endregion

        #region Selected Network

        private ParameterStructure.FlowNetworks.FlowNetwork currentNetwork;

        #endregion

        #region Network Display


        /// <summary>
        /// Gets the <see cref="NetworkListVM"/> used for displaying networks in a treeview.
        /// </summary>
        public ReadOnlyNetworkListVM NetworkListVM
        {
            get { return networkListVM; }
            private set
            {
                networkListVM = value;
                NotifyPropertyChanged(nameof(NetworkListVM));
            }
        }

        /// <summary>
        /// Gets/sets the current Network
        /// </summary>
        public ParameterStructure.FlowNetworks.FlowNetwork CurrentNetwork
        {
            get { return currentNetwork; }
            set
            {
                currentNetwork = value;
                NotifyPropertyChanged(nameof(CurrentNetwork));
            }
        }
        #endregion

        #region Component Selection Filter

        private IFilter<BaseNetworkListVM> additionalFilter;
        /// <summary>
        /// Gets/sets an additional filter that might set additional restrictions to the
        /// selection of the parameters
        /// </summary>
        public IFilter<BaseNetworkListVM> AdditionalFilter
        {
            get { return additionalFilter; }
            set
            {
                additionalFilter = value;
                // The additional filter becomes the active filter only while no search filter has
                // been applied through Filter, so a later search replaces it.
                if (currentFilter == null)
                {
                    currentFilter = value;
                    NetworkListVM?.Filter(currentFilter, currentHighlightRegex);
                }
            }
        }

        private IFilter<BaseNetworkListVM> selectionFilter;
        /// <summary>
        /// Gets/sets a filter used for setting the IsEnabled-Property of parameters
        /// </summary>
        public IFilter<BaseNetworkListVM> SelectionFilter
        {
            get { return selectionFilter; }
            set
            {
                selectionFilter = value;
                // The list VM created in the constructor receives the selection filter at once, so
                // setting it before InitView still affects item enabling.
                if (NetworkListVM != null)
                    NetworkListVM.SelectionFilter = SelectionFilter;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="NetworkSelectionDialogVM"/>
        /// </summary>
        /// <param name="mainVM">The main window content to use</param>
        public NetworkSelectionDialogVM(MainWindowVM mainVM) : base()
        {
            NetworkListVM = new ReadOnlyNetworkListVM(mainVM, mainVM.ServiceProvider);
        }

        /// <summary>
        /// Sets a filter for filtering the available parameters
        /// </summary>
        /// <param name="filter">The filter to use</param>
        /// <param name="highlightRegex">The highlight regex found by the filter</param>
        public void Filter(IFilter filter, Regex highlightRegex)
        {
            // Both values are kept so that AdditionalFilter can tell whether a search filter is
            // active and can reuse the current highlight regex.
            currentFilter = filter;
            currentHighlightRegex = highlightRegex;

            NetworkListVM.Filter(filter, highlightRegex);
        }

        /// <summary>
        /// Notifies the component selection VM of a selection change
        /// </summary>
        /// <param name="reason">The reason of the selection change</param>
        public void OnSelectionChanged(MultiSelectionChangedReason reason)
        {
            // The backing field is cleared without a change notification, so bindings to
            // CurrentNetwork still show the earlier network after a selection change.
            currentNetwork = null;

            NetworkListVM?.OnSelectionChanged();
        }

        /// <summary>
        /// Initializes the widget to initial state.
        /// </summary>
        public void InitView()
        {
            if (CurrentNetwork != null)
            {
                var hierarchy = NetworkListVM.GetVMHierarchy(CurrentNetwork);
                if (hierarchy != null && hierarchy.Count > 0)
                {
                    // The last hierarchy entry is the network's own item; only the entries before
                    // it are expanded. For a path of 3 items, entries 0 and 1 are expanded and
                    // entry 2 is selected.
                    for (int i = 0; i < hierarchy.Count - 1; ++i)
                    {
                        hierarchy[i].IsExpanded = true;
                    }
                    hierarchy[hierarchy.Count - 1].IsSelected = true;
                }
            }
        }
    }
}
