/*
 * Password-change dialog bound to ResetPasswordDialogVM. On an accepted close it validates the old
 * and new passwords and cancels the close on failure. The VM's NeedOldPassword, which is true
 * unless the current user is an admin, decides which box gets focus and whether the old password
 * is read.
 */
using SIMULTAN.UI.Utils;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// Interaction logic for ResetPasswordDialog.xaml
  /// </summary>
  public partial class ResetPasswordDialog : SIMULTAN.UI.Controls.Windows.DTInputDialog
  {
    private ResetPasswordDialogVM vm;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="vm">The VM</param>
    public ResetPasswordDialog(ResetPasswordDialogVM vm)
    {
      this.vm = vm;
      this.DataContext = vm;

      this.InitializeComponent();
    }

    private void DialogBase_Loaded(object sender, RoutedEventArgs e)
    {
      if(this.vm.NeedOldPassword)
        this.PART_OldPassword.Focus();
      else
        this.PART_NewPassword.Focus();
    }

    private void DialogBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (this.WindowDialogResult == true)
      {
        // For admins an empty SecureString takes the old password's place, and the VM's Validate
        // skips authentication for admins, so that value is never checked.
        if (this.vm.NeedOldPassword)
          e.Cancel = !this.vm.Validate(this.PART_OldPassword.PasswordBox.SecurePassword, this.PART_NewPassword.PasswordBox.SecurePassword, this.PART_NewPassword_Repeat.PasswordBox.SecurePassword);
        else
          e.Cancel = !this.vm.Validate(new SecureString(), this.PART_NewPassword.PasswordBox.SecurePassword, this.PART_NewPassword_Repeat.PasswordBox.SecurePassword);
      }
    }
  }
}
