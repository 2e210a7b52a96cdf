/*
 * Exposes the logged-in user's name, role and login state from a UsersManager for binding, and
 * offers commands to log out or log in again. Each getter reads UsersManager.CurrentUser on every
 * access, so nothing is cached. A CurrentUser change on the manager is passed on as change
 * notifications for all three derived properties. Both commands act only when a project is open,
 * and drop the stored credentials for its file only after closing succeeds. Relog then reopens the
 * same file, passing null for the other two arguments.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// User to show in the current user and project
  /// </summary>
  public class CurrentUserVM : INotifyPropertyChanged
  {
    private UsersManager userManager;
    private MainWindowVM mainWindowVM;

    /// <summary>
    /// The username
    /// </summary>
    public string Username
    {
      get
      {
        // A null CurrentUser yields an empty string rather than null, so bound text shows blank.
        if (this.userManager.CurrentUser != null) return this.userManager.CurrentUser.Name;
        else return "";
      }
    }

    /// <summary>
    /// The role of the user
    /// </summary>
    public ComponentManagerType Role
    {
      get
      {
        // Returns ComponentManagerType.None when no user is logged in.
        if (this.userManager.CurrentUser != null) return this.userManager.CurrentUser.Role;
        else return ComponentManagerType.None;
      }
    }

    /// <summary>
    /// Determines whether a user is currently logged in
    /// </summary>
    public bool IsLoggedIn
    {
      get { return this.userManager.CurrentUser != null;  }
    }

    /// <summary>
    /// Log the current user out
    /// </summary>
    public ICommand LogoutCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// Log the current user out and in again
    /// </summary>
    public ICommand RelogCommand
    {
      get;
      private set;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Constructor
    /// </summary>
    public CurrentUserVM(UsersManager userManager, MainWindowVM mainWindowVM)
    {
      this.mainWindowVM = mainWindowVM;
      this.userManager = userManager;
      // This subscription is what lets Username, Role and IsLoggedIn raise change notifications,
      // since their getters keep no state of their own.
      this.userManager.PropertyChanged += this.UserManager_PropertyChanged;
      this.LogoutCommand = new LCommand((x) => this.OnLogoutCommand());
      this.RelogCommand = new LCommand((x) => this.OnRelogCommand());
    }

    private void OnLogoutCommand()
    {
      if (this.mainWindowVM.IsProjectOpen)
      {
        // The path is read before CloseProject so it is still at hand as the StoredCredentials key
        // once the project is closed.
        var previousPathProtection = this.mainWindowVM.CurrentProjectFile.File.FullName;
        // When CloseProject returns false, the stored credentials are kept and nothing else
        // changes.
        if (this.mainWindowVM.CloseProjectVM.CloseProject())
        {
          AppSettings.Instance.StoredCredentials.Remove(previousPathProtection);
        }
      }
    }

    private void OnRelogCommand()
    {
      if (this.mainWindowVM.IsProjectOpen)
      {
        var previousPathProtection = this.mainWindowVM.CurrentProjectFile.File.FullName;
        // The file entry is kept so the same project can be reopened once it has been closed.
        var previousRecentFileInfo = this.mainWindowVM.CurrentProjectFile;
        if (this.mainWindowVM.CloseProjectVM.CloseProject())
        {
          AppSettings.Instance.StoredCredentials.Remove(previousPathProtection);
          this.mainWindowVM.OpenProjectVM.OpenProject(previousRecentFileInfo, null, null);
        }
      }
    }

    private void UserManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(UsersManager.CurrentUser))
      {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Username)));
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Role)));
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsLoggedIn)));
      }
    }
  }
}
