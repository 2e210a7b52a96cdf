/*
 * Code-behind for an OK/Cancel dialog in which the user picks a value field from a tree. The given
 * view model becomes the DataContext, and VM reads it back from there. Search text is passed to
 * VM.Filter as match and highlight regexes, or as nulls when it is empty, which clears the filter.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    public partial class SelectValueFieldDialog : DTOkCancelDialog
    {
        public SelectValueFieldDialogVM VM { get => this.DataContext as SelectValueFieldDialogVM; }

        public SelectValueFieldDialog(SelectValueFieldDialogVM vm)
        {
            InitializeComponent();
            this.DataContext = vm;

            this.Loaded += SelectValueFieldDialog_Loaded;
        }

        private void SelectValueFieldDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set in the Loaded handler because the tree cannot take keyboard focus
            // before it is part of the visual tree.
            this.PART_TreeView_ValueList.Focus();
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            if (string.IsNullOrEmpty(e.SearchString))
                VM?.Filter(null, null);
            else
                VM?.Filter(new ValueFieldRegexFilter(e.MatchRegex), e.HighlightRegex);
        }

        private void PART_TreeView_ValueList_MultiSelectionChanged(object sender, SIMULTAN.UI.Controls.FastTreeView.MultiSelectionChangedEventArgs e)
        {
            VM.SelectionChanged();
        }
    }
}
