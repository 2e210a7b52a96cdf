/*
 * Asks for server login details through a modal LoginDialog owned by the main window, returns them
 * as a tuple and also records the outcome in Canceled.
 */
using ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects;
using SIMULTAN.Project.Services;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Services
{
    internal class DistributedServerLoginService : IDistributedServerLoginService
    {
        public bool Canceled { get; set; }

        private Window owner;

        public DistributedServerLoginService(MainWindow owner)
        {
            this.owner = owner;
        }

        public (string username, string password, bool saveCredentials, bool canceled) Authenticate(string title, string defaultUsername = "")
        {
            var diag_vm = new LoginDialogVM();
            if (new LoginDialog(diag_vm) { Owner = owner }.ShowWindowDialog() == true)
            {
                Canceled = false;
                return (diag_vm.Username, diag_vm.Password, diag_vm.StoreCredentials, false);
            }
            // Any dialog result other than true, including null, counts as a cancel: both strings
            // are null and nothing is saved.
            Canceled = true;
            return (null, null, false, true);
        }
    }
}
