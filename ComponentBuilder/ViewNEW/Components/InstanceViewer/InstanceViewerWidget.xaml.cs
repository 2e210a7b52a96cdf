using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    /// <summary>
    /// Shows the instances of a component grouped by their placement (data context: <see cref="InstanceViewerWidgetVM"/>)
    /// </summary>
    public partial class InstanceViewerWidget : UserControl
    {
        public InstanceViewerWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Filters the instances by name; an empty search shows all of them
        /// </summary>
        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            if (!(this.DataContext is InstanceViewerWidgetVM vm))
                return;

            if (string.IsNullOrEmpty(e.SearchString))
                vm.Filter(null, null);
            else
                vm.Filter(new PredicateFilter<object>(x => x is InstanceViewerInstanceVM instance && instance.Name != null && e.MatchRegex.IsMatch(instance.Name)),
                    e.HighlightRegex);
        }
    }
}
