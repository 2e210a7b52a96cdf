using SIMULTAN.UI.Controls.FastTreeView;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    public partial class ExcelToolsEditWidget : UserControl
    {
        #region INITIALIZATION
        /// <summary>
        /// The four tree views are wired up in XAML to the selection handlers below.
        /// </summary>
        public ExcelToolsEditWidget()
        {
            InitializeComponent();
        }
        #endregion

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
