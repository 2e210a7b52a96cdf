using ParameterStructure.Parameter;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Interaction logic for ReservedParametersDialog.xaml
    /// </summary>
    public partial class ReservedParametersDialog : DTOkCancelDialog
    {
        public ReservedParametersDialog()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Get the ViewModel of the Parameters
        /// </summary>
        private ReservedParametersDialogVM VM { get { return this.DataContext as ReservedParametersDialogVM; } }


    }



}
