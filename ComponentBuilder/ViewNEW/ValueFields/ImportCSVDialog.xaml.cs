using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Asks for the settings of a CSV import of a value field (data context: <see cref="CSVExpImpSettingsDialogVM"/>)
    /// </summary>
    public partial class ImportCSVDialog : DTOkCancelDialog
    {
        public ImportCSVDialog()
        {
            InitializeComponent();
        }
    }
}
