/*
 * Code-behind for the page selection dialog. It binds the window to its view model, focuses the
 * page text box when the window loads, and keeps the window open after OK while the view model
 * reports invalid input.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components.Assets
{
    /// <summary>
    /// Interaction logic for PageSelectionDialog.xaml
    /// </summary>
    public partial class PageSelectionDialog : DTInputDialog
    {
        private PageSelectionDialogVM vm;

        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings created while the XAML loads
        /// already resolve against the view model.
        /// </summary>
        public PageSelectionDialog(PageSelectionDialogVM vm)
        {
            this.DataContext = vm;
            this.vm = vm;
            InitializeComponent();
        }

        private void PageSelectionDialog_Closing(object sender, CancelEventArgs e)
        {
            //If the user wanted to accept changes, we check if we can valitdate them
            if (this.WindowDialogResult == true)
            {
                // Validate parses the page text and sets the error text. Cancelling the close
                // keeps the dialog open, and focus goes back to the text box for correction.
                e.Cancel = !this.vm.Validate();
                if (e.Cancel)
                {
                    PART_TextBox_Page.Focus();
                }
            }
        }

        private void DTInputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            PART_TextBox_Page.Focus();
        }
    }
}
