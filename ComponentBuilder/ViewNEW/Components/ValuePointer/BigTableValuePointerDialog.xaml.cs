using SIMULTAN.UI.Controls.Windows;
using System;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Interaction logic for BigTableValuePointerDialog.xaml
    /// </summary>
    public partial class BigTableValuePointerDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Creates a new <see cref="BigTableValuePointerDialog"/>
        /// </summary>
        /// <param name="vm">The view-model for this view</param>
        public BigTableValuePointerDialog(BigTableValuePointerDialogVM vm)
        {
            // The DataContext is set before InitializeComponent, so bindings in the XAML see the
            // view model as soon as they are created.
            this.DataContext = vm;

            InitializeComponent();
        }

        /// <summary>
        /// Called when a <see cref="MultiValueBigTableControl"/> cell is double-clicked
        /// </summary>
        private void MultiValueBigTableControl_ValueDoubleClick(object sender, EventArgs e)
        {
            // A double-click on a cell confirms the dialog the same way OK does.
            this.OK();
        }
    }
}
