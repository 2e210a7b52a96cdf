using SIMULTAN.UI.Controls.Windows;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Dialog to enter the position of a pointer into a 3D value field (<see cref="MultiValueField3DPointerDialogVM"/>)
    /// </summary>
    public partial class MultiValueField3DPointerDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Creates the dialog
        /// </summary>
        /// <param name="vm">The ViewModel</param>
        public MultiValueField3DPointerDialog(MultiValueField3DPointerDialogVM vm)
        {
            this.DataContext = vm;
            InitializeComponent();
        }
    }
}
