using ParameterStructure.Users;
using System.ComponentModel;
using System.Security;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// VM for the UserAuthenticationDialog
  /// </summary>
  public class UserAuthenticationDialogVM : INotifyPropertyChanged
  {
    private string username;
    private UsersManager userManager;
    /// <summary>
    /// Only stored for the caller; Authenticate does not read it.
    /// </summary>
    private bool storeCredentials;

    /// <summary>
    /// The input username
    /// </summary>
    public string Username
    {
      get => this.username;
      set
      {
        this.username = value;
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Username)));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The authenticated user
    /// </summary>
    public User AuthenticatedUser
    {
      get;
      private set;
    }
    /// <summary>
    /// The encryption key for the encrypted data
    /// </summary>
    public byte[] EncryptionKey
    {
      get;
      private set;
    }

    /// <summary>
    /// Whether the credentials should be stored and reused with each open operation
    /// </summary>
    public bool StoreCredentials
    {
      get => this.storeCredentials;
      set
      {
        this.storeCredentials = value;
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StoreCredentials)));
      }
    }

    /// <summary>
    /// Constructor for a <see cref="UserAuthenticationDialogVM"/>
    /// </summary>
    /// <param name="userManager">The current instance of the <see cref="UsersManager"/></param>
    public UserAuthenticationDialogVM(UsersManager userManager)
    {
      this.storeCredentials = false;
      this.userManager = userManager;
      this.EncryptionKey = null;
    }

    /// <summary>
    /// Checks if the password is correct to the current username and keeps the authenticated user
    /// </summary>
    /// <param name="password">The password that's input</param>
    /// <returns>True, if the user is authenticated. False if not.</returns>
    public bool Authenticate(SecureString password)
    {
      // Each attempt overwrites both the user and the key, so a failed retry does not keep a
      // previous attempt's result.
      this.EncryptionKey = null;
      (this.AuthenticatedUser, this.EncryptionKey) = this.userManager.Authenticate(this.Username, password);
      
      // Success depends only on a user being returned, not on the key.
      return this.AuthenticatedUser != null;
    }
  }
}
