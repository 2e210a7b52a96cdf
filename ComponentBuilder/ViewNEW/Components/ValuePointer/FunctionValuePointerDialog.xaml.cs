using SIMULTAN.UI.Controls.Windows;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Interaction logic for FunctionValuePointerDialog.xaml
    /// </summary>
    public partial class FunctionValuePointerDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Creates a new <see cref="FunctionValuePointerDialog"/>
        /// </summary>
        /// <param name="vm">The view-model for this view</param>
        public FunctionValuePointerDialog(FunctionValuePointerDialogVM vm)
        {
            this.DataContext = vm;

            InitializeComponent();
        }
    }
}
