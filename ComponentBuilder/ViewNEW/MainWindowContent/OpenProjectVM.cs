/*
 * Backs an open-project view: it mirrors the application settings' recent compact and recent
 * distributed project lists into one observable RecentFiles collection, and opens projects from a
 * file dialog, a recent entry or a server-connect dialog. The constructor builds RecentFiles from
 * both settings lists and then subscribes to their change events, so later adds and removes in the
 * settings show up in the view. Opening a compact file first closes any open project, records the
 * file in the recent list, loads the zip, authenticates and then either opens or unloads it. A
 * distributed project is either cloned from its URI or opened from an existing local folder and
 * pulled.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects;
using ComponentBuilder.ViewNEW.MainWindowContent.RecentProjects;
using ComponentBuilder.ViewNEW.Services;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Project;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using static SIMULTAN.Project.Project;
using SIMULTAN.Project.Services;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    public class OpenProjectVM
    {
        /// <summary>
        /// Only Recent exists and currentMode is only set in the constructor, so IsRecentSelected
        /// always returns true.
        /// </summary>
        private enum DisplayMode { Recent }

        #region Members

        private MainWindowVM parentVM;
        ProjectDataManager projectData;
        private IServicesProvider serviceProvider;

        public System.Windows.Input.ICommand BrowseCommand { get; private set; }
        public System.Windows.Input.ICommand ConnectCommand { get; private set; }

        private DisplayMode currentMode;
        public bool IsRecentSelected { get => currentMode == DisplayMode.Recent; }

        /// <summary>
        /// At construction the compact entries come first, then the distributed ones; later
        /// additions from either list are appended at the end.
        /// </summary>
        public ObservableCollection<BaseRecentProjectVM> RecentFiles { get; private set; }

        #endregion

        public OpenProjectVM(MainWindowVM parentVM, ProjectDataManager projectData, IServicesProvider serviceProvider)
        {
            this.projectData = projectData;
            this.parentVM = parentVM;
            this.serviceProvider = serviceProvider;

            this.currentMode = DisplayMode.Recent;

            this.BrowseCommand = new LCommand((x) => this.OnBrowseCommand());
            this.ConnectCommand = new LCommand((x) => this.OnConnectCommand());

            List<BaseRecentProjectVM> recentFiles = new List<BaseRecentProjectVM>();
            recentFiles.AddRange(AppSettings.Instance.RecentProjects.Select(x => new RecentCompactProjectVM(x, this)));
            recentFiles.AddRange(AppSettings.Instance.RecentDistributedProjects.Select(x => new RecentDistributedProjectVM(x, this)));
            this.RecentFiles = new ObservableCollection<BaseRecentProjectVM>(recentFiles);

            // These subscriptions are never removed in this class, so the settings singleton keeps
            // a reference to this instance.
            AppSettings.Instance.RecentProjects.CollectionChanged += this.RecentProjects_CollectionChanged;
            AppSettings.Instance.RecentDistributedProjects.CollectionChanged += this.RecentDistributedProjects_CollectionChanged;
        }

        #region Helper

        /// <summary>
        /// Without both a user and a key, authentication uses only the application encryption key;
        /// with both, the given user is authenticated and, on success, becomes the current user
        /// together with the key. A failed authentication unloads the loaded project instead of
        /// opening it.
        /// </summary>
        public void OpenProject(RecentFileInfo file, User user = null, byte[] userEncryptionKey = null)
        {
            if(this.parentVM.IsProjectOpen)
            {
                // If closing the current project is declined, nothing is opened and the recent
                // list stays untouched.
                if (!this.parentVM.CloseProjectVM.CloseProject())
                    return;
            }

            this.parentVM.Window.CloseBackstage();
            
            file.LastAccess = DateTime.Now;
            // Entries are matched by full path, so reopening a file passed as a new RecentFileInfo
            // reuses the stored entry instead of adding a duplicate.
            var fileVm = AppSettings.Instance.RecentProjects.FirstOrDefault(x => x.File.FullName == file.File.FullName);

            if (fileVm == null)
            {
                AppSettings.Instance.RecentProjects.Add(file);
                // Evicts the entry with the oldest LastAccess until the count fits. With a maximum
                // of 10 and 11 entries after adding, one pass removes the oldest entry; the new
                // file was stamped with the current time just above, so it is the newest.
                while (AppSettings.Instance.RecentProjects.Count > AppSettings.Instance.MaxRecentProjectCount)
                {
                    var minIdx = AppSettings.Instance.RecentProjects.ArgMin(rp => rp.LastAccess);
                    AppSettings.Instance.RecentProjects.RemoveAt(minIdx.Item3);
                }
                fileVm = file;
            }
            // Refreshes the stored entry, which differs from file when an existing entry was
            // matched.
            fileVm.LastAccess = DateTime.Now;

            ZipProjectIO zipIO = new ZipProjectIO(this.parentVM.ServiceProvider);

            // The as cast yields null if the loaded project is not a CompactProject.
            var newProject = zipIO.Load(fileVm.File, projectData) as CompactProject;
            bool reopen = false;
            if (user == null || userEncryptionKey == null)
            {
                // Here reopen becomes the authentication result.
                reopen = zipIO.AuthenticateUserAfterLoading(newProject, projectData, AppSettings.Instance.EncryptionKey);
            }
            else
            {
                var auth_user = zipIO.AuthenticateUserAfterLoading(newProject, projectData, user, AppSettings.Instance.EncryptionKey);
                if (auth_user != null)
                {
                    this.parentVM.ProjectData.UsersManager.CurrentUser = auth_user;
                    this.parentVM.ProjectData.UsersManager.EncryptionKey = userEncryptionKey;

                    reopen = true;
                }
            }

            if (reopen)
            {
                // Only after successful authentication is the project opened and handed to the
                // parent view model as the current file and project.
                zipIO.OpenAfterAuthentication(newProject, projectData, -1);

                this.parentVM.CurrentProjectFile = fileVm;
                this.parentVM.CurrentProject = newProject;
            }
            else
            {
                // Releases the loaded but unauthenticated project so it does not stay loaded.
                zipIO.Unload(newProject);
            }
        }

        /// <summary>
        /// Exceptions thrown inside are logged and shown as a message, not rethrown to the caller.
        /// </summary>
        public void OpenProject(RecentDistributedProject recentProject, bool clone)
        {
            try
            {
                // The ?. makes two entries without a local folder compare equal, since both sides
                // are then null.
                var project = AppSettings.Instance.RecentDistributedProjects.FirstOrDefault(x => x.LocalFolder?.FullName == recentProject.LocalFolder?.FullName);

                if (project == null)
                {
                    // Adding raises CollectionChanged, which appends a matching view model to
                    // RecentFiles.
                    AppSettings.Instance.RecentDistributedProjects.Add(recentProject);
                    project = recentProject;
                }
                else
                {
                    project.LastAccess = DateTime.Now;
                }

                DistributedProject loaded = null;
                if (clone)
                {
                    loaded = DistributedProjectIO.CreateProject(new Uri(project.Uri), project.LocalFolder, this.serviceProvider);
                    // Credentials are copied into the recent entry only if the cloned project
                    // stores them; otherwise any saved ones are cleared.
                    if (loaded.StoreCredentials)
                    {
                        project.Password = loaded.Password;
                        project.Username = loaded.Username;
                        project.HasCredentials = true;
                    }
                    else
                    {
                        project.Password = "";
                        project.Username = "";
                        project.HasCredentials = false;
                    }
                }
                else
                {
                    // The argument's folder has the same path as the matched entry's folder.
                    loaded = DistributedProjectIO.CreateProject(recentProject.LocalFolder);
                    // Saved credentials are applied before the pull so it can use them.
                    if (project.HasCredentials)
                    {
                        loaded.Username = project.Username;
                        loaded.Password = project.Password;
                        loaded.StoreCredentials = true;
                    }

                    // The pull runs as a freshly created system user with a new id and empty byte
                    // arrays.
                    DistributedProjectIO.Pull(loaded, this.serviceProvider, new User(Guid.NewGuid(), "system", new byte[0], new byte[0], ComponentManagerType.ResourceList));

                }
            }
            catch (Exception ex)
            {
                ExceptionToFileWriter.Write(ex);
                // The message service is optional here; without it the failure is only logged.
                serviceProvider.GetService<IMessageService>()?.ShowMessage(String.Format(SIMULTAN.Lang.CM_OPEN_PROJECT_FAILED, ex.Message), SIMULTAN.Lang.CM_OPEN_PROJECT_FAILED_TITLE, MessageType.Error);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A cancelled dialog (null) or a file that no longer exists does nothing; any exception
        /// while opening is logged and reported.
        /// </summary>
        private void OnBrowseCommand()
        {
            try
            {
                var file = this.serviceProvider.GetService<IOpenFileService>()?.OpenFile(SIMULTAN.Lang.CM_OPEN_PROJECT_TITLE,
                    $"{SIMULTAN.Lang.SIM_FILTER_SIMULTANPROJECT}|{SIMULTAN.Lang.SIM_FILTER_ALL_FILES}");
                if (file != null && file.Exists)
                {
                    this.OpenProject(new RecentFileInfo(file, DateTime.Now));
                }
            }
            catch (Exception ex)
            {
                ShowOpenFailed(ex);
            }
        }

        /// <summary>
        /// Writes the error of a failed open to the log file and tells the user where it is
        /// </summary>
        internal void ShowOpenFailed(Exception ex)
        {
            // The message shows the log file path; here the message service is used without a null
            // check.
            var logFile = ExceptionToFileWriter.Write(ex);
            this.serviceProvider.GetService<IMessageService>().ShowMessage(String.Format(SIMULTAN.Lang.CM_OPEN_FAILED, logFile.FullName),
                SIMULTAN.Lang.CM_OPEN_FAILED_TITLE, MessageType.Error);
        }

        /// <summary>
        /// Shows the connect dialog repeatedly, reusing one dialog view model so entered values and
        /// ErrorText persist between attempts. The loop ends when an open succeeds, the dialog is
        /// not confirmed, or, for new projects, the login service reports cancellation.
        /// </summary>
        private void OnConnectCommand()
        {
            var dialogVM = new ConnectToServerDialogVM(serviceProvider);

            // The field is reset at the start of each command run.
            retryConnect = true;
            while(retryConnect)
            {
                // A new window is created on each attempt, since a closed WPF window cannot be
                // shown again.
                var dialog = new ConnectToServerDialog(dialogVM);
                dialog.Owner = this.parentVM.Window;
                var result = dialog.ShowWindowDialog();
                if (result == true)
                {
                    //Open the project
                    if (dialogVM.Mode == ConnectToServerMode.New)
                    {
                        //ensure that the login service is not cancelled when opening a new project
                        var loginService = this.serviceProvider.GetService<IDistributedServerLoginService>() as DistributedServerLoginService;
                        // The cast is null for other login service types; then every failure leads
                        // to another attempt.
                        if (loginService != null)
                            loginService.Canceled = false;
                        try
                        {
                            var recent = new RecentDistributedProject(new DirectoryInfo(dialogVM.DirectoryPath), dialogVM.Uri, DateTime.Now);
                            this.OpenProject(recent, true);

                            retryConnect = false;
                        }
                        catch (Exception e)
                        {
                            dialogVM.ErrorText = e.Message;
                            // A cancelled login ends the loop; otherwise the dialog reappears
                            // showing the error.
                            if (loginService != null)
                                retryConnect = !loginService.Canceled;
                        }
                    }
                    else if(dialogVM.Mode == ConnectToServerMode.Existing)
                    {
                        try
                        {
                            var recent = new RecentDistributedProject(new DirectoryInfo(dialogVM.DirectoryPath), dialogVM.Uri, DateTime.Now);
                            this.OpenProject(recent, false);

                            retryConnect = false;
                        }
                        catch (Exception e)
                        {
                            // Failures in Existing mode always lead to another attempt with the
                            // error shown.
                            dialogVM.ErrorText = e.Message;
                        }
                    }
                }
                else
                {
                    // A dialog result of false or null ends the loop.
                    retryConnect = false;
                }
            }
            
        }
        

        #endregion

        #region Callbacks

        /// <summary>
        /// Each added RecentFileInfo gets a view model appended, and each removed one drops the
        /// first view model that wraps it. Any other action, such as Reset, Replace or Move,
        /// throws.
        /// </summary>
        private void RecentProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.RecentFiles.Add(new RecentCompactProjectVM((item as RecentFileInfo), this));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        // Evictions made by OpenProject reach this branch and remove the matching
                        // view model.
                        this.RecentFiles.RemoveFirst(x => x is RecentCompactProjectVM && (x as RecentCompactProjectVM).File == (item as RecentFileInfo));
                    }

                    break;

                default:
                    throw new NotSupportedException("This operation is not supported. Call JD");
            }
        }

        /// <summary>
        /// Works like the compact handler, but matches distributed view models by their Project.
        /// </summary>
        private void RecentDistributedProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        this.RecentFiles.Add(new RecentDistributedProjectVM((item as RecentDistributedProject), this));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        this.RecentFiles.RemoveFirst(x => x is RecentDistributedProjectVM && (x as RecentDistributedProjectVM).Project == (item as RecentDistributedProject));
                    }

                    break;

                default:
                    throw new NotSupportedException("This operation is not supported. Call JD");
            }
        }

        #endregion

        /// <summary>
        /// Holds the loop state for OnConnectCommand; the catch blocks and dialog results set it to
        /// stop or continue.
        /// </summary>
        private bool retryConnect = true;
    }
}
