/*
 * Logs a user into a project's UsersManager. It first tries credentials stored in AppSettings
 * under the project file's full path, and otherwise shows a modal UserAuthenticationDialog owned
 * by the given window. Either successful path sets CurrentUser and EncryptionKey on the manager. A
 * stored entry that names an unknown user id or fails authentication is removed, and the dialog
 * can add a new entry.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.Users;
using ParameterStructure.Users;
using SIMULTAN.Project.Services;
using System.IO;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Services
{
    /// <summary>
    /// Service providing authenitcation for ComponentBuilder
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Owner of the authentication dialog, so the dialog opens modal over this window.
        /// </summary>
        private Window window;

        public AuthenticationService(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// Authenticates a user
        /// </summary>
        /// <param name="usersManager">The user manager</param>
        /// <param name="projectFile">The project file</param>
        /// <returns>The current user of the user manager after the authentication</returns>
        public User Authenticate(UsersManager usersManager, FileInfo projectFile)
        {
            // Set only by the stored-credential path; while it is still false, the dialog is
            // shown.
            bool is_authenticated = false;

            // Look, if credentials for this project are already stored in the settings
            if (AppSettings.Instance.StoredCredentials.ContainsKey(projectFile.FullName))
            {
                var stored_credential = AppSettings.Instance.StoredCredentials[projectFile.FullName];
                // Matches by id only; a stored id that none of the manager's users has falls to
                // the else branch, which drops the entry.
                var user = usersManager.Users.FirstOrDefault(x => x.Id == stored_credential.Id);
                if (user != null)
                {
                    if (usersManager.Authenticate(user, stored_credential.PasswordHash, true))
                    {
                        usersManager.CurrentUser = user;
                        // The key comes from the stored entry, not from the user object.
                        usersManager.EncryptionKey = stored_credential.EncryptionKey;

                        is_authenticated = true;
                    }
                    else
                    {
                        // Remove invlaid credentials from list
                        AppSettings.Instance.StoredCredentials.Remove(projectFile.FullName);
                    }
                }
                else
                {
                    // Remove credentials with unknown ids from list
                    AppSettings.Instance.StoredCredentials.Remove(projectFile.FullName);
                }
            }

            // Not authenticated, show dialog
            if (!is_authenticated)
            {
                var user_diag_vm = new UserAuthenticationDialogVM(usersManager);
                // Only an explicit true result counts; a false or null dialog result leaves the
                // manager unchanged.
                if (new UserAuthenticationDialog(user_diag_vm) { Owner = this.window }.ShowWindowDialog() == true)
                {
                    if (user_diag_vm.AuthenticatedUser != null)
                    {
                        usersManager.CurrentUser = user_diag_vm.AuthenticatedUser;
                        usersManager.EncryptionKey = user_diag_vm.EncryptionKey;

                        if (user_diag_vm.StoreCredentials)
                        {
                            // Overwrites any entry for the same path, so the next call for this
                            // project file can skip the dialog.
                            AppSettings.Instance.StoredCredentials[projectFile.FullName] = new StoredCredential(
                                user_diag_vm.AuthenticatedUser.Id, user_diag_vm.AuthenticatedUser.PasswordHash, user_diag_vm.EncryptionKey);
                        }

                        is_authenticated = true;
                    }
                }
            }

            // Returns the manager's current user in every case, so after a cancelled dialog this
            // is whatever it held before the call.
            return usersManager.CurrentUser;
        }
    }
}
