using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Util;
using System.ComponentModel;
using System.Security;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// VM for a <see cref="ResetPasswordDialog"/>
  /// </summary>
  public class ResetPasswordDialogVM : INotifyPropertyChanged
  {
    /// <summary>
    /// Usable only by an admin or by the user themselves; the constructor throws SecurityException
    /// otherwise.
    /// </summary>
    private User user;
    private UsersManager userManager;
    private string errorText;
    private bool isOldPasswordValid = true;
    private bool isNewPasswordValid = true;

    /// <summary>
    /// The username
    /// </summary>
    public string Username
    {
      get => this.user.Name;
    }
    /// <summary>
    /// The user's role
    /// </summary>
    public ComponentManagerType Role
    {
      get => user.Role;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// True, if the current user needs the old password to authenticate before resetting the password
    /// </summary>
    public bool NeedOldPassword
    {
      // Depends on the logged-in user's role, not the target user's, so an admin changing their
      // own password also skips the old password.
      get => this.userManager.CurrentUser.Role != ComponentManagerType.Admin;
    }
    /// <summary>
    /// Decides, whether the old password is valid and can be accepted
    /// </summary>
    public bool IsOldPasswordValid
    {
      get
      {
        return this.isOldPasswordValid;
      }
      set
      {
        this.isOldPasswordValid = value;
        this.NotifyPropertyChanged(nameof(IsOldPasswordValid));
      }
    }
    /// <summary>
    /// Decides, whether the new password is valid and can be accepted
    /// </summary>
    public bool IsNewPasswordValid
    {
      get
      {
        return this.isNewPasswordValid;
      }
      set
      {
        this.isNewPasswordValid = value;
        this.NotifyPropertyChanged(nameof(IsNewPasswordValid));
      }
    }
    /// <summary>
    /// The error message to show if the password is incorrect
    /// </summary>
    public string ErrorText
    {
      get
      {
        return this.errorText;
      }
      set
      {
        this.errorText = value;
        this.NotifyPropertyChanged(nameof(ErrorText));
      }
    }

    /// <summary>
    /// The password hash to store
    /// </summary>
    public byte[] PasswordHash
    {
      get;
      private set;
    }
    /// <summary>
    /// Encryption key encrypted with the password
    /// </summary>
    public byte[] EncryptedEncryptionKey
    {
      get;
      private set;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="user">The user for which the password should be rest</param>
    /// <param name="userManager">The <see cref="UsersManager"/></param>
    public ResetPasswordDialogVM(User user, UsersManager userManager)
    {
      this.userManager = userManager;
      this.user = user;
      // UsersManager.CurrentUser must be set before construction, since its Role is read directly.
      if(this.userManager.CurrentUser.Role != ComponentManagerType.Admin && this.userManager.CurrentUser != this.user)
      {
        throw new SecurityException(Lang.CM_NO_PASSWORD_PERMISSION);
      }
    }

    /// <summary>
    /// Validates the user input and sets the password hash if valid
    /// </summary>
    /// <param name="oldPassword">The old password</param>
    /// <param name="newPassword1">The new password</param>
    /// <param name="newPassword2">A second input of the new password for double checking</param>
    /// <returns>True, if the inputs are valid</returns>
    public bool Validate(SecureString oldPassword, SecureString newPassword1, SecureString newPassword2)
    {
      // Flags and the encrypted key are reset on every call.
      this.IsOldPasswordValid = true;
      this.IsNewPasswordValid = true;
      this.EncryptedEncryptionKey = null;

      // Non-admins must authenticate the target user with the old password. By the constructor
      // rule, the target is then the current user. A wrong old password is reported before any
      // new-password problem.
      if (this.userManager.CurrentUser.Role != ComponentManagerType.Admin && !this.userManager.Authenticate(this.user, oldPassword))
      {
        this.IsOldPasswordValid = false;
        this.ErrorText = Lang.CM_RESETPASSWORD_WRONGPASSWORD;
        return false;
      }
      // Empty new passwords are rejected, reusing the new-user dialog's messages.
      if(newPassword1.Length <= 0)
      {
        this.IsNewPasswordValid = false;
        this.ErrorText = Lang.CM_NEWUSER_PASSWORD_EMPTY;
        return false;
      }
      if(!newPassword1.SecureEquals(newPassword2))
      {
        this.IsNewPasswordValid = false;
        this.ErrorText = Lang.CM_NEWUSER_PASSWORD_NOT_EQUAL;
        return false;
      }

      // The existing encryption key is encrypted with the new password, and the new hash is
      // produced alongside it. Both are computed only after all checks pass.
      this.EncryptedEncryptionKey = UsersManager.EncryptEncryptionKey(this.userManager.EncryptionKey, newPassword1);
      this.PasswordHash = UsersManager.HashPassword(newPassword1);
      return true;
    }

    private void NotifyPropertyChanged(string prop)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
    }
  }
}
