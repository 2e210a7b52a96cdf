using SIMULTAN.UI.Controls.FastTreeView;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    public partial class ExcelToolsEditWidget : UserControl
    {
        #region INITIALIZATION
        /// <summary>
        /// The four tree views are wired up in XAML to the selection handlers below, and to
        /// <see cref="RuleList_Activated"/>.
        /// </summary>
        public ExcelToolsEditWidget()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// The list the user clicks into or moves the focus to is the one the Add, Remove, Preview
        /// and Debug commands of the view model act on: its SelectedExpanderIndex.
        /// </summary>
        private void RuleList_Activated(object sender, RoutedEventArgs e)
        {
            int index = sender == PART_WriteRules ? 0 : sender == PART_ParameterRules ? 1 : sender == PART_FilteredRules ? 2 : 3;
            var vm = (ExcelToolsEditWidgetVM)DataContext;
            if (vm.SelectedExpanderIndex != index)
                vm.SelectedExpanderIndex = index;
        }

        /// <summary>
        /// The handlers cast DataContext directly, so it must be an ExcelToolsEditWidgetVM when a
        /// selection changes; otherwise the cast throws.
        /// </summary>
        private void WriteRules_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ((ExcelToolsEditWidgetVM)DataContext).OnWriteRuleSelectionChanged();
        }

        private void ParameterRules_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ((ExcelToolsEditWidgetVM)DataContext).OnParameterRuleSelectionChanged();
        }

        private void FilteredRules_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ((ExcelToolsEditWidgetVM)DataContext).OnFilteredRuleSelectionChanged();
        }

        private void RangeRules_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ((ExcelToolsEditWidgetVM)DataContext).OnRangeRuleSelectionChanged();
        }
    }
}
