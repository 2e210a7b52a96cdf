/*
 * Code-behind of the dialog for choosing a big table's row and column counts. When the dialog
 * closes with an accepted result, it runs the view model's Validate and cancels the close if
 * validation fails, so OK only succeeds with valid sizes. On load it focuses the columns box and
 * selects its text.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Window for changing table size
    /// </summary>
    public partial class MultiValueBigTableSizeDialog : DTInputDialog
    {
        private MultiValueBigTableSizeDialogVM VM { get { return (MultiValueBigTableSizeDialogVM)this.DataContext; } }

        /// <summary>
        /// Creates a new MultiValueBigTableSizeDialog
        /// </summary>
        /// <param name="vm">The View Model</param>
        public MultiValueBigTableSizeDialog(MultiValueBigTableSizeDialogVM vm)
        {
            this.DataContext = vm;
            InitializeComponent();
        }

        private void DTInputDialog_Closing(object sender, CancelEventArgs e)
        {
            if (WindowDialogResult == true)
            {
                // A cancelled or closed window has a result other than true, so validation and its
                // shrink warning are skipped for it.
                e.Cancel = !VM.Validate();
            }
        }

        private void DTInputDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.PART_Textbox_Columns.Focus();
            this.PART_Textbox_Columns.SelectAll();
        }
    }
}
