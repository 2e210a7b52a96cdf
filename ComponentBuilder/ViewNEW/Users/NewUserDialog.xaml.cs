/*
 * Dialog for creating a user, bound to a NewUserDialogVM. When it is closed with a positive
 * result, the SecureStrings from both password boxes go to the VM's Validate, and the close is
 * cancelled if that fails so the input can be corrected.
 */
using SIMULTAN.UI.Utils;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// Interaction logic for NewUserDialog.xaml
  /// </summary>
  public partial class NewUserDialog : SIMULTAN.UI.Controls.Windows.DTInputDialog
  {
    private NewUserDialogVM vm;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="vm">The view model</param>
    public NewUserDialog(NewUserDialogVM vm)
    {
      this.vm = vm;
      this.DataContext = vm;

      this.InitializeComponent();
    }

    private void DialogBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Only an accepted dialog is validated; a cancelled dialog closes without any checks.
      if(this.WindowDialogResult == true)
      {
        e.Cancel = !this.vm.Validate(this.PART_Password.PasswordBox.SecurePassword, this.PART_Password_Repeat.PasswordBox.SecurePassword);
      }
    }

    private void DialogBase_Loaded(object sender, RoutedEventArgs e)
    {
      this.PART_Textbox_Username.Focus();
    }
  }
}
