/*
 * Holds the user name, password and store-credentials choice for the login dialog. Password
 * changes only through Validate, which accepts any non-empty user name and stores the password
 * handed in by the view.
 */
using SIMULTAN.UI;

namespace ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects
{
    public class LoginDialogVM : ViewModelBase
    {
        private string username;

        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                NotifyPropertyChanged(nameof(Username));
            }
        }

        public string Password { get; private set; }

        private bool storeCredentials;

        public bool StoreCredentials
        {
            get { return storeCredentials; }
            set
            {
                storeCredentials = value;
                NotifyPropertyChanged(nameof(StoreCredentials));
            }
        }

        public LoginDialogVM()
        {
            this.Username = "";
            this.Password = "";
            this.StoreCredentials = false;
        }

        public bool Validate(string password)
        {
            // A null or empty user name is rejected without touching Password, so the earlier
            // value is kept.
            if (string.IsNullOrEmpty(Username))
                return false;

            Password = password;
            return true;
        }

    }
}
