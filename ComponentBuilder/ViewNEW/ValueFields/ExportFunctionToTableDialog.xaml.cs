using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.Util;
using System.Windows;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Dialog for exporting a <see cref="ParameterStructure.Values.MultiValueFunction"/> to a <see cref="ParameterStructure.Values.MultiValueBigTable"/> 
    /// </summary>
    public partial class ExportFunctionToTableDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Creates a new ExportFunctionToTableDialog
        /// </summary>
        /// <param name="vm">The view model</param>
        public ExportFunctionToTableDialog(ExportFunctionToTableDialogVM vm)
        {
            // DataContext is set before InitializeComponent so bindings resolve against the view
            // model from the start.
            this.DataContext = vm;
            InitializeComponent();
        }

        private void DTOkCancelDialog_Closing(object sender, CancelEventArgs e)
        {
            // Validation only runs on OK; Cancel closes without checks.
            if (this.WindowDialogResult == true)
            {
                var result = ((ExportFunctionToTableDialogVM)this.DataContext).Validate();

                e.Cancel = !result.Item1;
                // Item2 turns an OK into a not-confirmed close, so the caller skips the export.
                if (result.Item2) this.WindowDialogResult = false;
            }
        }
    }
}
