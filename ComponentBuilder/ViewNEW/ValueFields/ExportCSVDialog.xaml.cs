using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Asks for the settings of a CSV export of a value field (data context: <see cref="CSVExpImpSettingsDialogVM"/>)
    /// </summary>
    public partial class ExportCSVDialog : DTOkCancelDialog
    {
        public ExportCSVDialog()
        {
            InitializeComponent();
        }
    }
}
