/*
 * Dialog view bound to a ConnectToServerDialogVM. It focuses the folder box on load, and it blocks
 * a confirming close until the view model's Validate accepts the URI.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects
{
    /// <summary>
    /// Interaction logic for ConnectToServerDialog.xaml
    /// </summary>
    public partial class ConnectToServerDialog : DTInputDialog
    {
        ConnectToServerDialogVM vm;
        public ConnectToServerDialog(ConnectToServerDialogVM vm)
        {
            // DataContext is assigned before InitializeComponent, so the bindings in the XAML
            // resolve against the view model as soon as they are created.
            this.DataContext = vm;
            this.vm = vm;
            InitializeComponent();
        }

        private void DTInputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            PART_TextBox_Folder.Focus();
        }

        private void DTInputDialog_Closing(object sender, CancelEventArgs e)
        {
            // Only a confirming close is checked; any other close goes through unvalidated.
            if (this.WindowDialogResult == true)
            {
                if (!vm.Validate())
                    e.Cancel = true;
            }
        }
    }
}
