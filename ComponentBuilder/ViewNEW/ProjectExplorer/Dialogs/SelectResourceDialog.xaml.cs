/*
 * Code-behind for the resource selection dialog. It sets the given view model as DataContext and
 * forwards the list widget's folder and resource selection events to it. A double click on an item
 * confirms the dialog.
 */
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectResourceDialog.xaml
    /// </summary>
    public partial class SelectResourceDialog : DTOkCancelDialog
    {
        private SelectResourceDialogVM VM => (SelectResourceDialogVM)this.DataContext;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="vm">The ViewModel</param>
        public SelectResourceDialog(SelectResourceDialogVM vm)
        {
            // Set before InitializeComponent so that bindings created while the XAML loads resolve
            // against the view model.
            this.DataContext = vm;
            InitializeComponent();
        }

        private void ResourceListWidget_ProjectSelectionChanged(object sender, System.EventArgs e)
        {
            this.VM.OnFolderSelectionChanged();
        }

        private void ResourceListWidget_ResourceSelectionChanged(object sender, System.EventArgs e)
        {
            this.VM.OnResourceSelectionChanged();
        }

        private void ResourceListWidget_ItemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // A double click confirms the dialog in the same way as the OK action.
            this.OK();
        }
    }
}
