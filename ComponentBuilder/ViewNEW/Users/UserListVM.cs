using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Project;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.Users
{
    using PropertyEditor = SIMULTAN.UI.Controls.PropertyEditor;

    /// <summary>
    /// This view model handles the UI for displaying and editing users.
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_UserManagement")]
    public class UserListVM : BaseDockWidgetVM
    {
        private UsersManager usersManager;
        private ProjectDataManager projectManager;

        private MainWindowVM mainWindowVM;
        private Regex highlightRegex;

        #region Properties

        /// <summary>
        /// True, if a project has been loaded, otherwise false.
        /// Linked through the <see cref="MainWindowVM"/>
        /// </summary>
        public bool HasProject => this.mainWindowVM.IsProjectOpen;

        /// <summary>
        /// List of all users in the list
        /// </summary>
        public ObservableCollection<UserListUserVM> Users { get; private set; }
        /// <summary>
        /// Gets the filtered collection view for the <see cref="Users"/> list
        /// </summary>
        public ICollectionView UsersView { get; private set; }

        /// <summary>
        /// Create a new user
        /// </summary>
        public LCommand NewUserCommand { get; private set; }

        /// <summary>
        /// Delete the selected <see cref="User"/>
        /// </summary>
        public LCommand DeleteUserCommand { get; private set; }

        /// <summary>
        /// Shows the properties of the selected users and sets the focus on the property editor
        /// </summary>
        public System.Windows.Input.ICommand ShowPropertiesCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a project is loaded and the user can be edited.
        /// </summary>
        public bool CanEditUsers
        {
            // Requires an open project and an admin current user; a missing current user counts as
            // not allowed.
            get => this.HasProject && this.usersManager.CurrentUser != null && this.usersManager.CurrentUser.Role == ComponentManagerType.Admin;
        }

        /// <summary>
        /// Filter text for the user list
        /// </summary>
        public string FilterText { get; set; }

        /// <summary>
        /// Gets or sets the regex used for extracting the terms for highlighting the search string.
        /// </summary>
        public Regex HighlightRegex
        {
            get => this.highlightRegex;
            set
            {
                this.highlightRegex = value;
                this.NotifyPropertyChanged(nameof(HighlightRegex));
            }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="UserListVM"/>
        /// </summary>
        /// <param name="usersManager">The <see cref="UsersManager"/> to display</param>
        /// <param name="projectManager">The project manager</param>
        /// <param name="mainWindowVM">The MainWindow VM</param>
        /// <param name="serviceProvider">The service provider</param>
        public UserListVM(UsersManager usersManager,
            ProjectDataManager projectManager,
            MainWindowVM mainWindowVM,
            IServicesProvider serviceProvider) : base("UserList", serviceProvider)
        {
            this.SupportsReopen = true;

            this.mainWindowVM = mainWindowVM;
            // Users stay empty until the first ProjectChanged, because the constructor fills
            // nothing.
            this.mainWindowVM.ProjectChanged += this.MainWindowVM_ProjectChanged;

            this.Title = SIMULTAN.Lang.CM_USERLIST_TITLE;

            this.usersManager = usersManager;
            this.projectManager = projectManager;

            this.NewUserCommand = new LCommand(x => this.OnNewUserCommand(), x => this.CanEditUsers);
            this.DeleteUserCommand = new LCommand(x => this.OnDeleteUserCommand(), x => this.CanEditUsers);

            this.ShowPropertiesCommand = new LCommand(x => this.OnShowPropertiesCommand());

            // Create user view model list and view
            this.Users = new ObservableCollection<UserListUserVM>();
            // The default view is shared with any other binding to the same collection, so this
            // filter also applies there.
            this.UsersView = CollectionViewSource.GetDefaultView(this.Users);
            this.UsersView.Filter = this.UserViewFilter;
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(HasProject));
            this.NewUserCommand.RaiseExecuteChanged();
            this.DeleteUserCommand.RaiseExecuteChanged();

            // Clear the list anyway
            this.Users.Clear();

            if (this.mainWindowVM.IsProjectOpen)
            {
                // Initially add the users
                this.usersManager.Users.ForEach(x => this.Users.Add(new UserListUserVM(x, this, this.usersManager)));

                // Recreate collection callback
                this.usersManager.Users.CollectionChanged += Users_CollectionChanged;
            }
            else
            {
                // Remove callback
                this.usersManager.Users.CollectionChanged -= Users_CollectionChanged;
            }
        }

        private void Users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors adds and removes from the manager collection into Users, wrapping each new
            // user in a view model.
            e.HandleCollectionChanged(this.Users, x => new UserListUserVM(x, this, this.usersManager));

            // Rebuilds the property groups so a deleted user disappears from the property editor.
            this.OnSelectionChanged();
        }

        /// <summary>
        /// Highlights and filters the user list based on a search term
        /// </summary>
        /// <param name="filterText">The filter search term</param>
        /// <param name="highlightRegex">A regex used to extract the search terms (with `Highlight` group) for highlighting. Is used for UI only</param>
        public void Filter(string filterText, Regex highlightRegex)
        {
            this.FilterText = filterText;
            // The view is refreshed before the highlight is changed, so the rows are filtered
            // first and then highlighted.
            this.UsersView.Refresh();
            this.HighlightRegex = highlightRegex;
        }


        /// <summary>
        /// Callback for the filtering of users in the list
        /// </summary>
        /// <param name="obj">Element to filter</param>
        /// <returns>TRUE if obj shoud be shown, FALSE if the elemenet should be hidden (filtered out)</returns>
        private bool UserViewFilter(object obj)
        {
            // Ordinal and case-sensitive: "ad" does not match "Admin". A null filter shows
            // everything; an empty one matches every name.
            if (this.FilterText != null)
            {
                return obj is UserListUserVM user &&
                    user.Name.Contains(this.FilterText);
            }
            return true;
        }


        private void OnNewUserCommand()
        {
            if (this.CanEditUsers)
            {
                NewUserDialogVM diag_vm = new NewUserDialogVM(this.usersManager);
                if (new NewUserDialog(diag_vm) { Owner = this.mainWindowVM.Window }.ShowWindowDialog() == true)
                {
                    var user = new User(Guid.NewGuid(), diag_vm.Username, diag_vm.PasswordHash, diag_vm.EncryptedEncryptionKey, diag_vm.Role.Value);
                    this.usersManager.Users.Add(user);

                    // Relies on the collection handler having already added the view model, which
                    // happens within the Add call above.
                    var created_user = this.Users.FirstOrDefault(x => x.User == user);
                    if (created_user != null)
                        created_user.IsSelected = true;
                    this.Users.Where(x => x != created_user).ForEach(x => x.IsSelected = false);

                    this.IsFocused = true;
                }
            }
        }

        private void OnDeleteUserCommand()
        {
            if (this.CanEditUsers)
            {
                // Copied to a list because removing from the manager also removes items from Users
                // while it is being looped over.
                var selected_users = this.Users.Where(x => x.IsSelected).ToList();
                bool contains_current_user = false;

                foreach (var user_vm in selected_users)
                {
                    // The current user is skipped and reported once afterwards; the other selected
                    // users are still deleted.
                    if (user_vm.User == this.usersManager.CurrentUser)
                        contains_current_user = true;
                    else
                        this.usersManager.Users.Remove(user_vm.User);
                }

                if (contains_current_user)
                {
                    var msg_service = this.ServiceProvider.GetService<IMessageService>();
                    msg_service?.ShowMessage(SIMULTAN.Lang.CM_USER_CANNOT_DELETE_ITSELF, SIMULTAN.Lang.CM_USER_CANNOT_DELETE_ITSELF_TITLE, MessageType.Warning, null);
                }

                this.IsFocused = true;
            }
        }

        private void OnShowPropertiesCommand()
        {
            // Rebuilds the groups first so the focused property editor shows the current
            // selection.
            this.OnSelectionChanged();
            this.mainWindowVM.PropertyEditorVM.IsFocused = true;
        }

        /// <summary>
        /// The selection of users has been changed
        /// </summary>
        public void OnSelectionChanged()
        {
            // Check for selected users
            var selected_users = this.Users.Where(x => x.IsSelected).ToList();
            if (selected_users.Count > 0)
            {
                string title;
                // For example, one selected user puts that name in the title, while three put the
                // count 3 in it.
                if (selected_users.Count == 1)
                    title = String.Format(SIMULTAN.Lang.CM_PROPERTYGROUP_USERTITLE_SINGLE, selected_users[0].Name);
                else
                    title = String.Format(SIMULTAN.Lang.CM_PROPERTYGROUP_USERTITLE_MULTIPLE, selected_users.Count);

                PropertyEditor.PropertyItemsGroup component_group = new PropertyEditor.PropertyItemsGroup(title, "usergroup", selected_users.Select(u => this.PropertyVMFromUser(u.User)));

                this.PropertyGroups = new List<PropertyEditor.PropertyItemsGroup>() { component_group };
            }
            else
            {
                this.PropertyGroups = null;
            }
        }

        private object PropertyVMFromUser(User user)
        {
            // The current user, and every user when the viewer is not an admin, gets a read-only
            // wrapper.
            if (!this.CanEditUsers || user == this.usersManager.CurrentUser) // Cannot edit oneself
                return new PropertyEditor.ReadonlyTypeDescriptor<UserPropertyVM>(new UserPropertyVM(user));
            else
                return new UserPropertyVM(user);
        }
    }
}
