using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.NetworkList.NetworkSelection
{
    /// <summary>
    /// A dialog allowing the user to select a network. Defaults to allowing the user
    /// to select a network that is not read-only
    /// </summary>
    public partial class NetworkSelectionDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Throws if DataContext holds anything other than a NetworkSelectionDialogVM.
        /// </summary>
        private NetworkSelectionDialogVM VM => (NetworkSelectionDialogVM)this.DataContext;

        /// <summary>
        /// Constructs a new network selection dialog using the provided ViewModel
        /// </summary>
        /// <param name="vm">The ViewModel for which this dialog acts as a view</param>
        public NetworkSelectionDialog(NetworkSelectionDialogVM vm)
        {
            // The view model is attached and initialised before InitializeComponent, so bindings
            // created from XAML find it ready.
            DataContext = vm;
            vm.InitView();
            InitializeComponent();
        }

        private void SearchTextBox_Search(object sender, SearchEventArgs e)
        {
            // An empty search drops the regex filter, keeps only AdditionalFilter and clears
            // highlighting.
            if (string.IsNullOrEmpty(e.SearchString))
                this.VM?.Filter(VM.AdditionalFilter, null);
            else
                this.VM?.Filter(new NetworkListRegexFilter(e.MatchRegex, VM.AdditionalFilter), e.HighlightRegex);
        }

        private void NetworkListTreeWidget_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ((NetworkSelectionDialogVM)this.DataContext).OnSelectionChanged(e.Reason);
        }
    }
}
