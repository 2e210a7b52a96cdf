using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.Users
{
    /// <summary>
    /// VM for editing the properties of a user in the Property Editor
    /// </summary>
    public class UserPropertyVM : ViewModelBase
    {
        /// <summary>
        /// Maps User property names to the names of this class, for example Name to Username.
        /// </summary>
        private static readonly Dictionary<string, string> propertyTranslation = new Dictionary<string, string>()
        {
            { nameof(ParameterStructure.Users.User.Name), nameof(Username) },
            { nameof(ParameterStructure.Users.User.Role), nameof(Role) },
        };

        private User user;

        /// <summary>
        /// Create new instance of <see cref="UserPropertyVM"/>
        /// </summary>
        /// <param name="user">The user with the properties</param>
        public UserPropertyVM(User user)
        {
            this.user = user;
            this.user.PropertyChanged += User_PropertyChanged;
        }

        #region Properties

        /// <summary>
        /// The username of the user
        /// </summary>
        [DisplayName(nameof(SIMULTAN.Lang.CM_PROP_USERNAME)), Category(nameof(SIMULTAN.Lang.CM_PROPCATEGORY_USER))]
        public string Username
        {
            get => this.user.Name;
            // No role check here; read-only access relies on the ReadonlyTypeDescriptor wrapper
            // from UserListVM.
            set => this.user.Name = value;
        }

        /// <summary>
        /// The role of the user
        /// </summary>
        [DisplayName(nameof(SIMULTAN.Lang.CM_PROP_ROLE)), Category(nameof(SIMULTAN.Lang.CM_PROPCATEGORY_USER))]
        public ComponentManagerType Role
        {
            get => this.user.Role;
            set => this.user.Role = value;
        }
        #endregion

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (UserPropertyVM.propertyTranslation.ContainsKey(e.PropertyName))
            {
                this.NotifyPropertyChanged(UserPropertyVM.propertyTranslation[e.PropertyName]);
            }
        }

        /// <summary>
        /// Dispose the object, releases all managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // Unsubscribes so that a disposed editor item is no longer kept alive by the user.
                this.user.PropertyChanged -= User_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
