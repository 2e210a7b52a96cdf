/*
 * Implements the save, save-as, save-copy and new-project commands of the main window. The three
 * save commands are enabled only while MainWindowVM reports an open project, and they are
 * re-queried whenever the main window announces a project change. All writing goes through
 * ZipProjectIO. Save-as switches the window to the new file by closing and reopening, while
 * save-copy leaves the current project open. NewProject creates an administrator user through a
 * dialog, writes the project, loads and authenticates it, records it among the recent projects and
 * makes it current.
 */
using ComponentBuilder.Settings;
using Microsoft.Win32;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.Project;
using static SIMULTAN.Project.Project;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    /// <summary>
    /// Manages the commands CTRL+N, CTRL+O, CTRL+S for projects
    /// </summary>
    public class SaveProjectVM
    {
        /// <summary>
        /// The project data manager
        /// </summary>
        ProjectDataManager projectData;

        /// <summary>
        /// The <see cref="MainWindowVM"/> from which this object was created
        /// </summary>
        MainWindowVM mainWindowVM;

        /// <summary>
        /// Service provider for the UI
        /// </summary>
        IServicesProvider servicesProvider;

        /// <summary>
        /// Command to save a project
        /// </summary>
        public LCommand SaveCommand { get; }
        /// <summary>
        /// Command to open the <see cref="SIMULTAN.UI.Services.ISaveFileService"/> to save the project to a new file.
        /// Available if a project is already saved
        /// </summary>
        public LCommand SaveAsCommand { get; }
        /// <summary>
        /// Command to open the <see cref="SIMULTAN.UI.Services.ISaveFileService"/> to save the project to a new file
        /// while keeping the current project open
        /// </summary>
        public LCommand SaveCopyCommand { get; }
        /// <summary>
        /// Command to create a new project
        /// </summary>
        public System.Windows.Input.ICommand NewCommand { get; }

        /// <summary>
        /// Creates a new <see cref="SaveProjectVM"/>
        /// </summary>
        /// <param name="mainWindowVM">The <see cref="MainWindowVM"/> which created this object</param>
        /// <param name="projectData">The project data manager</param>
        /// <param name="servicesProvider">The service provider for the UI</param>
        public SaveProjectVM(MainWindowVM mainWindowVM, ProjectDataManager projectData, IServicesProvider servicesProvider)
        {
            this.projectData = projectData;
            this.mainWindowVM = mainWindowVM;
            this.servicesProvider = servicesProvider;

            // CanExecute of the save commands depends on IsProjectOpen, so the commands must be
            // re-queried when the main window reports a project change.
            this.mainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;

            SaveCommand = new LCommand(x => OnSaveCommand(), x => this.mainWindowVM.IsProjectOpen);
            SaveAsCommand = new LCommand(x => OnSaveAsCommand(), x => this.mainWindowVM.IsProjectOpen);
            SaveCopyCommand = new LCommand(x => OnSaveCopyCommand(), x => this.mainWindowVM.IsProjectOpen);
            // New is always enabled; it handles closing any open project itself.
            NewCommand = new LCommand(x => OnNewCommand());
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            SaveCommand.RaiseExecuteChanged();
            SaveAsCommand.RaiseExecuteChanged();
            SaveCopyCommand.RaiseExecuteChanged();
        }

        private void OnSaveCommand()
        {
            Save();
        }
        private void OnSaveAsCommand()
        {
            try
            {
                // The suggested name is the current file's name without its extension; for
                // example, "House.ext" proposes "House".
                var target = servicesProvider.GetService<ISaveFileService>()
                    .SaveFile(Lang.CM_SAVEAS_DIAG_TITLE, Lang.SIM_FILTER_SIMULTANPROJECT + "|" + Lang.SIM_FILTER_ALL_FILES, Path.GetFileNameWithoutExtension(mainWindowVM.CurrentProjectFile.File.Name));
                if (target != null)
                {
                    // Choosing the open compact project's own file, compared case-insensitively,
                    // is handled as a plain Save.
                    if (mainWindowVM.CurrentProject is CompactProject && string.Equals(target.FullName, (mainWindowVM.CurrentProject as CompactProject).ProjectFile.FullName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Save();
                    }
                    else
                    {
                        (new ZipProjectIO(servicesProvider)).SaveAs(mainWindowVM.CurrentProject, target);
                        // The old file is stamped before the project is closed.
                        mainWindowVM.CurrentProjectFile.LastAccess = DateTime.Now;

                        // The written file is opened only when closing returns true; a refused
                        // close or a missing close view model keeps the old project open.
                        var closeRes = mainWindowVM.CloseProjectVM?.CloseProject();
                        if (closeRes == true)
                            mainWindowVM.OpenProjectVM?.OpenProject(new RecentFileInfo(target, DateTime.Now));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to a file and the user is shown its location; nothing
                // is rethrown.
                var f = ExceptionToFileWriter.Write(ex);
                servicesProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_SAVEAS_FAILED, f.FullName), Lang.CM_SAVEAS_FAILED_TITLE);
            }

            // Guarded because save-as may have closed the project.
            if (mainWindowVM.IsProjectOpen)
                mainWindowVM.CurrentProjectFile.LastAccess = DateTime.Now;
        }
        private void OnSaveCopyCommand()
        {
            try
            {
                var target = servicesProvider.GetService<ISaveFileService>()
                    .SaveFile(Lang.CM_SAVEAS_DIAG_TITLE, Lang.SIM_FILTER_SIMULTANPROJECT + "|" + Lang.SIM_FILTER_ALL_FILES, string.Format(Lang.GEO_COPY_NAME_FORMAT,
                        Path.GetFileNameWithoutExtension(mainWindowVM.CurrentProjectFile.File.Name)));
                if (target != null)
                {
                    (new ZipProjectIO(servicesProvider)).SaveAs(mainWindowVM.CurrentProject, target);
                    mainWindowVM.CurrentProjectFile.LastAccess = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                var f = ExceptionToFileWriter.Write(ex);
                servicesProvider.GetService<IMessageService>().ShowMessage(string.Format(Lang.CM_SAVEAS_FAILED, f.FullName), Lang.CM_SAVEAS_FAILED_TITLE);
            }

            mainWindowVM.CurrentProjectFile.LastAccess = DateTime.Now;
        }

        private void OnNewCommand()
        {
            // Ask for confirmation if a project is open
            if (mainWindowVM.IsProjectOpen && !mainWindowVM.CloseProjectVM.CloseProject())
                return;

            // Create file
            var target = servicesProvider.GetService<ISaveFileService>()?.SaveFile(Lang.CM_NEW_PROJECT_DIAG_TITLE, Lang.SIM_FILTER_SIMULTANPROJECT + "|" + Lang.SIM_FILTER_ALL_FILES);

            if (target != null)
            {
                try
                {
                    NewProject(target);
                }
                catch (Exception e)
                {
                    // The user sees a generic message; details go only to the console.
                    servicesProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_FAILED_TO_CREATE_PROJECT, Lang.CM_FAILED_TO_CREATE_PROJECT_TITLE);
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Creates a new project at the given file location
        /// </summary>
        /// <param name="target">The file location</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Thrown if the target is null</exception>
        public bool NewProject(FileInfo target)
        {
            if (target == null) throw new ArgumentNullException($"{nameof(target)} may not be null");

            //Encryption key
            byte[] encryptionKey = new byte[32];
            // A fresh 32-byte key is drawn from the cryptographic random generator for each new
            // project. It goes to the users manager for the dialog and to the new project's data
            // manager.
            RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
            provider.GetBytes(encryptionKey);

            //Users manager for the new user
            UsersManager usersManager = new UsersManager();
            // Assigned before the dialog is built, so the user view model working on this manager
            // sees the key.
            usersManager.EncryptionKey = encryptionKey;

            //Ask for user
            Users.NewUserDialogVM userVM = new Users.NewUserDialogVM(usersManager) { Role = ComponentManagerType.ADMINISTRATOR, AllowRoleSelection = false };
            // The first user is fixed as administrator, with role selection disabled.
            // ShowWindowDialog returns a nullable bool; any result other than true makes
            // NewProject return false without creating anything.
            var dialogResult = new Users.NewUserDialog(userVM)
            {
                Owner = mainWindowVM.Window,
                Title = Lang.CM_NEW_PROJECT_USERDIAG_TITLE,
            }.ShowWindowDialog();

            if (dialogResult == true)
            {
                // Create user
                User u = new User(Guid.NewGuid(), userVM.Username, userVM.PasswordHash, userVM.EncryptedEncryptionKey, ComponentManagerType.ADMINISTRATOR);

                //Temp directory
                string tempDir = Path.GetTempPath();

                //Create
                IProjectLoader projectLoader = new ZipProjectIO(servicesProvider);

                //Project manager
                ProjectDataManager data = new ProjectDataManager(ComponentManagerType.ADMINISTRATOR);
                // The project's data manager gets the same key as the users manager the dialog
                // worked on.
                data.UsersManager.EncryptionKey = encryptionKey;

                // The project is written at target with the system temp folder, the
                // application-wide key and the new user.
                projectLoader.NewProject(target,
                    tempDir,
                    data,
                    AppSettings.Instance.EncryptionKey, u);

                // FileInfo caches file state, so a fresh instance is created to see whether the
                // loader actually wrote the file.
                target = new FileInfo(target.FullName);
                if (target.Exists)
                {
                    //Load project
                    var project = projectLoader.Load(target, mainWindowVM.ProjectData);

                    //Authenticate
                    var currentUser = projectLoader.AuthenticateUserAfterLoading(project, mainWindowVM.ProjectData, u, AppSettings.Instance.EncryptionKey);
                    // A null user means the just-created user could not be authenticated. The user
                    // is told, and nothing is made current.
                    if (currentUser == null)
                    {
                        servicesProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_FAILED_TO_CREATE_PROJECT, Lang.CM_FAILED_TO_CREATE_PROJECT_TITLE);
                        return false;
                    }

                    // The current user and key are set on the main project data before components
                    // are loaded from the project.
                    mainWindowVM.ProjectData.UsersManager.CurrentUser = currentUser;

                    //Load components
                    mainWindowVM.ProjectData.UsersManager.EncryptionKey = encryptionKey;
                    projectLoader.OpenAfterAuthentication(project, mainWindowVM.ProjectData, -1);

                    //Add to the pinned list
                    RecentFileInfo recentFileInfo = AppSettings.Instance.RecentProjects.FirstOrDefault(x => x.File.FullName == target.FullName);

                    // An existing recent entry for the same full path is reused; otherwise a new
                    // entry is added and the list trimmed.
                    if (recentFileInfo == null)
                    {
                        recentFileInfo = new RecentFileInfo(target, DateTime.Now);
                        AppSettings.Instance.RecentProjects.Add(recentFileInfo);
                        // Removes entries with the earliest LastAccess one at a time until the
                        // list fits MaxRecentProjectCount, using the third item of ArgMin's result
                        // as the index. With a limit of 10 and 11 entries, one oldest entry goes;
                        // the new entry, stamped now, is the newest.
                        while (AppSettings.Instance.RecentProjects.Count > AppSettings.Instance.MaxRecentProjectCount)
                        {
                            var min = AppSettings.Instance.RecentProjects.ArgMin(rp => rp.LastAccess);
                            AppSettings.Instance.RecentProjects.RemoveAt(min.Item3);
                        }
                    }

                    //Set the current project
                    mainWindowVM.CurrentProjectFile = recentFileInfo;
                    mainWindowVM.CurrentProject = project;
                    return true;
                }
                else
                {
                    // The loader returned but no file exists at target; this is reported like an
                    // authentication failure.
                    servicesProvider.GetService<IMessageService>()?.ShowMessage(Lang.CM_FAILED_TO_CREATE_PROJECT, Lang.CM_FAILED_TO_CREATE_PROJECT_TITLE);
                    return false;
                }
            }

            // Reached when the user dialog did not return true.
            return false;
        }

        /// <summary>
        /// Saves the current project
        /// </summary>
        public void Save()
        {
            // Does nothing when no project is open.
            if (mainWindowVM.IsProjectOpen)
            {
                // For a compact project, the backup file is refreshed before the main file is
                // written.
                if (mainWindowVM.CurrentProject is CompactProject)
                    (mainWindowVM.CurrentProject as CompactProject).UpdateBackupFile();

                var io = (new ZipProjectIO(servicesProvider));
                io.Save(mainWindowVM.CurrentProject, false);
                // Stamping the record after writing moves the project up in the recent list
                // ordering by access time.
                mainWindowVM.CurrentProjectFile.LastAccess = DateTime.Now;
            }
        }
    }
}
