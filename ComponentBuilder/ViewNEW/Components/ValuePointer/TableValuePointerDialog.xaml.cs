/*
 * Dialog window for picking a table pointer; it binds to the given view model, which is set as
 * DataContext before the XAML loads.
 */
using SIMULTAN.UI.Controls.Windows;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Interaction logic for TableValuePointerDialog.xaml
    /// </summary>
    public partial class TableValuePointerDialog : DTOkCancelDialog
    {
        public TableValuePointerDialog(TableValuePointerDialogVM vm)
        {
            this.DataContext = vm;
            InitializeComponent();
        }
    }
}
