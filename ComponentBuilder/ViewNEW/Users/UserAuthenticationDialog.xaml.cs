/*
 * Login dialog. On an accepted close it passes the entered password to
 * UserAuthenticationDialogVM.Authenticate, which looks up the bound username through UsersManager
 * and keeps the authenticated user and encryption key. On failure both input fields are marked
 * invalid, the error text is shown and the close is cancelled so the user can try again.
 */
using SIMULTAN.UI.Utils;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// Interaction logic for UserAuthenticationDialog.xaml
  /// </summary>
  public partial class UserAuthenticationDialog : SIMULTAN.UI.Controls.Windows.DTInputDialog
  {
    private UserAuthenticationDialogVM vm;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="vm">The VM for the dialog</param>
    public UserAuthenticationDialog(UserAuthenticationDialogVM vm)
    {
      this.vm = vm;
      this.DataContext = vm;
      this.InitializeComponent();
    }

    private void DialogBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if(this.WindowDialogResult == true)
      {
        SecureString password = this.PART_Password.PasswordBox.SecurePassword;
        if(!this.vm.Authenticate(password))
        {
          this.PART_Textbox_Username.IsValid = false;
          this.PART_Password.IsValid = false;
          this.PART_TextBlock_Error.Visibility = Visibility.Visible;
          // Cancelling keeps the window open with the invalid marks and the error visible.
          e.Cancel = true;
        }
      }
    }

    private void DialogBase_Loaded(object sender, RoutedEventArgs e)
    {
      this.PART_Textbox_Username.Focus();
    }
  }
}
