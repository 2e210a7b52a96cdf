/*
 * Hosts the OK/Cancel dialog for entering a geo reference point, with the view model as its data
 * context.
 */
using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Input;

namespace GeometryViewer.View.GeoReferences
{
    /// <summary>
    /// Interaction logic for SetGeoReferenceDialog.xaml
    /// </summary>
    public partial class SetGeoReferenceDialog : DTOkCancelDialog
    {
        public SetGeoReferenceDialog(SetGeoReferenceDialogVM vm)
        {
            this.DataContext = vm;
            // Both the data context and the view model's back reference are set before
            // InitializeComponent.
            vm.MainDialog = this;
            InitializeComponent();
        }
        /// <summary>
        /// Puts keyboard focus on the longitude box when the dialog opens.
        /// </summary>
        private void DialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.PART_TextBox_Longitude.Focus();
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
    }
}
