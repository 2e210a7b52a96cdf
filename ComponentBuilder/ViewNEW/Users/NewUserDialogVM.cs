using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Util;
using System.ComponentModel;
using System.Linq;
using System.Security;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// VM for a <see cref="NewUserDialog"/>
  /// </summary>
  public class NewUserDialogVM : INotifyPropertyChanged
  {
    private UsersManager userManager;
    private string username;
    private ComponentManagerType? role;
    /// <summary>
    /// Defaults to true. Validate does not read this flag.
    /// </summary>
    private bool allowRoleSelection = true;
    private string errorText;
    private bool isPasswordValid;
    private bool isUsernameValid;
    private bool isRoleValid;

    /// <summary>
    /// The username
    /// </summary>
    public string Username
    {
      get => this.username;
      set
      {
        this.username = value;
        this.NotifyPropertyChanged(nameof(Username));
      }
    }

    /// <summary>
    /// The user's role
    /// </summary>
    public ComponentManagerType? Role
    {
      get => this.role;
      set
      {
        this.role = value;
        this.NotifyPropertyChanged(nameof(Role));
      }
    }
    /// <summary>
    /// Controls if this user can be given an admin role
    /// </summary>
    public bool AllowRoleSelection
    {
      get => this.allowRoleSelection;
      set
      {
        this.allowRoleSelection = value;
        this.NotifyPropertyChanged(nameof(AllowRoleSelection));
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
    /// Decides, whether the password is valid and can be accepted
    /// </summary>
    public bool IsPasswordValid
    {
      get
      {
        return this.isPasswordValid;
      }
      set
      {
        this.isPasswordValid = value;
        this.NotifyPropertyChanged(nameof(IsPasswordValid));
      }
    }

    /// <summary>
    /// Decides, whether the username is valid and can be accepted
    /// </summary>
    public bool IsUsernameValid
    {
      get
      {
        return this.isUsernameValid;
      }
      set
      {
        this.isUsernameValid = value;
        this.NotifyPropertyChanged(nameof(IsUsernameValid));
      }
    }

    /// <summary>
    /// Decides, whether the role is valid and can be accepted
    /// </summary>
    public bool IsRoleValid
    {
      get
      {
        return this.isRoleValid;
      }
      set
      {
        this.isRoleValid = value;
        this.NotifyPropertyChanged(nameof(IsRoleValid));
      }
    }

    /// <summary>
    /// The password hash
    /// </summary>
    public byte[] PasswordHash
    {
      get;
      set;
    }

    /// <summary>
    /// The encrypted Encryption key
    /// </summary>
    public byte[] EncryptedEncryptionKey
    {
      get;
      set;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Constructor for a <see cref="NewUserDialogVM"/>
    /// </summary>
    /// <param name="userManager">The current instance of the <see cref="UsersManager"/></param>
    public NewUserDialogVM(UsersManager userManager)
    {
      this.PasswordHash = null;
      this.EncryptedEncryptionKey = null;
      this.userManager = userManager;
      // The flags start true so no field is marked invalid before the first attempt.
      this.isUsernameValid = true;
      this.isPasswordValid = true;
      this.isRoleValid = true;
      this.errorText = "";
    }

    /// <summary>
    /// Validates the user input
    /// </summary>
    /// <param name="password1">Password</param>
    /// <param name="password2">Second input of the password for double checking</param>
    /// <returns>True, if the data chosen is valid</returns>
    public bool Validate(SecureString password1, SecureString password2)
    {
      // Every flag and result is reset on each call, so nothing from an earlier failed or
      // successful attempt remains. PasswordHash and EncryptedEncryptionKey are non-null only
      // after Validate returns true.
      this.IsPasswordValid = true;
      this.IsUsernameValid = true;
      this.IsRoleValid = true;
      this.PasswordHash = null;
      this.EncryptedEncryptionKey = null;
      // Checks run in a fixed order: username, uniqueness, role, password, repeat. The first
      // failure sets ErrorText and one flag, then returns, so later checks are skipped.
      if (this.Username == "" || this.Username == null)
      {
        this.ErrorText = Lang.CM_NEWUSER_USERNAME_EMPTY;
        this.IsUsernameValid = false;
        return false;
      }
      // String == compares ordinally and is case-sensitive, so "Admin" and "admin" count as
      // different names.
      if(this.userManager.Users.Any(x => x.Name == this.Username))
      {
        this.ErrorText = Lang.CM_NEWUSER_USERNAME_IN_USE;
        this.IsUsernameValid = false;
        return false;
      }
      // A null role is rejected; the dialog forces an explicit role choice.
      if (!this.role.HasValue)
      {
        this.ErrorText = Lang.CM_NEWUSER_ROLE_EMPTY;
        this.IsRoleValid = false;
        return false;
      }
      if(password1.Length == 0)
      {
        this.ErrorText = Lang.CM_NEWUSER_PASSWORD_EMPTY;
        this.IsPasswordValid = false;
        return false;
      }
      // The repeated password must equal the first one.
      if(!password1.SecureEquals(password2))
      {
        this.ErrorText = Lang.CM_NEWUSER_PASSWORD_NOT_EQUAL;
        this.IsPasswordValid = false;
        return false;
      }

      // Computed only after all checks pass: the manager's current encryption key is encrypted
      // with the new user's password, and the password is hashed for storage.
      this.EncryptedEncryptionKey = UsersManager.EncryptEncryptionKey(this.userManager.EncryptionKey, password1);
      this.PasswordHash = UsersManager.HashPassword(password1);
      return true;
    }

    private void NotifyPropertyChanged(string prop)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
    }
  }
}
