/*
 * Hosts a delete or move dialog: the window takes any BaseDeleteDialogVM and shows it in an
 * OK/Cancel dialog frame.
 */
using ComponentBuilder.ViewNEW.Components.DeleteDialog;
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// Interaction logic for DeleteDialogWindow.xaml
    /// </summary>
    public partial class DeleteDialogWindow : DTOkCancelDialog
    {
        public DeleteDialogWindow(BaseDeleteDialogVM vm) : base()
        {
            // The view model is assigned before InitializeComponent, so the XAML bindings find it
            // as soon as they load.
            this.DataContext = vm;
            InitializeComponent();
        }
    }
}
