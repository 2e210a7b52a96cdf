using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Dialog to edit the names and units of all headers of a big table (data context: <see cref="BulkEditColandRowHeadersDialogVM"/>)
    /// </summary>
    public partial class BulkEditColandRowHeadersDialog : DTOkCancelDialog
    {
        public BulkEditColandRowHeadersDialog()
        {
            InitializeComponent();
        }
    }
}
