using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Users
{
    /// <summary>
    /// View model representing a user in the <see cref="UserListVM"/>
    /// </summary>
    public class UserListUserVM : ViewModelBase
    {
        /// <summary>
        /// Gets the property translation dict.
        /// Key is the property name of the <see cref="ParameterStructure.Users.User"/> and Value is a List of property names of this view model
        /// the Propertychanged will be raised for.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslator = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.Users.User.Name), new List<string>(){ nameof(Name) } },
            { nameof(ParameterStructure.Users.User.Role), new List<string>(){ nameof(Role) } },
        };

        /// <summary>
        /// Can be null; the reset-password guard checks for that, while CanEdit dereferences it
        /// without a check.
        /// </summary>
        private UsersManager userManager;
        private bool isSelected;

        /// <summary>
        /// Gets the ViewModel of the parent user list instance
        /// </summary>
        public UserListVM UserListVM { get; }

        /// <summary>
        /// Gets the user
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// The Name of the user
        /// </summary>
        public string Name
        {
            get => this.User.Name;
            set
            {
                // Writes are silently dropped when editing is not allowed, so a bound editor keeps
                // showing the old name after the next refresh.
                if (CanEdit)
                    this.User.Name = value;
            }
        }

        /// <summary>
        /// Indicates whether the user's properties can be edited.
        /// The user cannot change its own properties or can be changed by admins.
        /// This is used to disable the editing of user's own properties.
        /// </summary>
        public bool CanEdit
        {
            // Compares by reference, so a different User instance with the same id still counts as
            // another user and stays editable.
            get
            {
                // Allow editing if this user is not the current user
                // and if the current user is admin
                return this.userManager.CurrentUser != this.User &&
                    this.userManager.CurrentUser.Role == ComponentManagerType.Admin;
            }
        }

        /// <summary>
        /// The current Role of the <see cref="ParameterStructure.Users.User"/>
        /// </summary>
        public ComponentManagerType Role => this.User.Role;

        /// <summary>
        /// Reset the user's password
        /// </summary>
        public System.Windows.Input.ICommand ResetPasswordCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is selected
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                // Always notifies and updates the parent selection, even when the value is
                // unchanged, so setting it in a loop rebuilds the property groups once per item.
                this.isSelected = value;
                this.NotifyPropertyChanged(nameof(this.IsSelected));
                this.UserListVM.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="UserListUserVM"/>
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="userListVM">The view model of the parent user list</param>
        /// <param name="userManager">The user manager</param>
        public UserListUserVM(User user, UserListVM userListVM, UsersManager userManager)
        {
            this.userManager = userManager;
            this.UserListVM = userListVM;
            this.User = user;
            // The subscription keeps this view model reachable from the user until Dispose removes
            // it.
            this.User.PropertyChanged += this.User_PropertyChanged;

            // Whether the command can execute is not re-evaluated when CurrentUser or its role
            // changes, unless the command refreshes on its own.
            this.ResetPasswordCommand = new LCommand(x => this.OnResetPasswordCommand(), x => this.OnResetPasswordCommand_CanExecute());
        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name and Role changes are forwarded; other user properties such as PasswordHash
            // raise nothing here.
            if (UserListUserVM.propertyTranslator.ContainsKey(e.PropertyName))
            {
                UserListUserVM.propertyTranslator[e.PropertyName].ForEach(prop => this.NotifyPropertyChanged(prop));
            }
        }

        private void OnResetPasswordCommand()
        {
            ResetPasswordDialogVM diag_vm = new ResetPasswordDialogVM(this.User, this.userManager);
            // The owner comes from the parent list's service provider; the new hash and key are
            // applied only when the dialog returns true, so cancelling leaves the user unchanged.
            if (new ResetPasswordDialog(diag_vm) { Owner = this.UserListVM.ServiceProvider.GetService<System.Windows.Window>() }.ShowWindowDialog() == true)
            {
                this.User.PasswordHash = diag_vm.PasswordHash;
                this.User.EncryptedEncryptionKey = diag_vm.EncryptedEncryptionKey;
            }
        }

        private bool OnResetPasswordCommand_CanExecute()
        {
            // Admins may reset anyone's password and other users only their own, unlike CanEdit,
            // which excludes the current user.
            return this.userManager != null && this.userManager.CurrentUser != null &&
                (this.userManager.CurrentUser.Role == ComponentManagerType.Admin || this.userManager.CurrentUser == this.User);
        }

        /// <summary>
        /// Dispose the object, releases all managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // The IsDisposed guard keeps a second Dispose from unsubscribing twice.
                this.User.PropertyChanged -= User_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
