/*
 * Code-behind of the network list control, which forwards tree multi-selection changes and
 * search-box input to the NetworkListVM in its DataContext.
 */
namespace ComponentBuilder.ViewNEW.NetworkList
{
    using GeometryViewer;
    using SIMULTAN;
    using SIMULTAN.UI.Controls;
    using SIMULTAN.UI.Controls.FastTreeView;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NetworklistWidget.xaml
    /// </summary>
    public partial class NetworklistWidget : UserControl
    {
        private NetworkListVM VM => this.DataContext as NetworkListVM;

        public NetworklistWidget()
        {
            InitializeComponent();
        }

        private void TreeView_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            if (this.DataContext is NetworkListVM vm)
            {
                vm.OnSelectionChanged();
            }
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            if (String.IsNullOrEmpty(e.SearchString))
            {
                // An empty search passes null for both the filter and the highlight, and calls are
                // skipped when the DataContext is not a NetworkListVM.
                VM?.Filter(null, null);
                return;
            }

            // The match regex builds the filter, while the separate highlight regex only marks
            // matching text.
            VM?.Filter(new NetworkListRegexFilter(e.MatchRegex, null), e.HighlightRegex);
        }
    }
}
