/*
 * Login dialog bound to LoginDialogVM. It focuses the user name box on load, and on a confirming
 * close it hands the typed password to the view model, cancelling the close when it is rejected.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog : DTInputDialog
    {
        LoginDialogVM vm;
        public LoginDialog(LoginDialogVM vm)
        {
            this.DataContext = vm;
            this.vm = vm;
            InitializeComponent();
        }

        private void DTInputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            PART_Textbox_Username.Focus();
        }

        private void DTInputDialog_Closing(object sender, CancelEventArgs e)
        {
            if (this.WindowDialogResult == true)
            {
                // The password is read directly from the PasswordBox at closing time rather than
                // through a binding; the view model keeps it only when it accepts.
                e.Cancel = !vm.Validate(PART_Password.PasswordBox.Password);
            }
        }
    }
}
