/*
 * View model for the ribbon commands that convert a master file into a new project and that export
 * or import component-to-value references. Each command is an LCommand whose can-execute test asks
 * the main window VM whether a project is open. Conversion is allowed only without an open
 * project, and the reference commands only with one. The ProjectChanged subscription makes the
 * ribbon re-query those tests. Dialogs and messages come from services found through the service
 * provider. Every command catches any exception, writes it to a file with ExceptionToFileWriter
 * and shows an error message naming that file.
 */
using SIMULTAN;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.Users;
using ParameterStructure.Component;
using ParameterStructure.Users;

namespace ComponentBuilder.ViewNEW.MainWindowContent.OldUI
{
    /// <summary>
    /// VM class for the ribbon menu
    /// </summary>
    public class OldUIRibbonVM : ServiceProviderVM
    {
        /// <summary>
        /// Supplies the open-project state, the owner window, the current project and the view
        /// models that open and close projects.
        /// </summary>
        private MainWindowVM mainWindowVM;
        #region Commands

        /// <summary>
        /// Converts a master file into a new project file
        /// </summary>
        public LCommand ConvertMasterfileCommand { get; private set; }

        /// <summary>
        /// Export references from the component manager to the parameter manager
        /// </summary>
        public LCommand ExportReferncesFromComponentsToValuesCommand { get; private set; }
        /// <summary>
        /// Import references from the parameter manager to the component manager
        /// </summary>
        public LCommand ImportReferencesFromComponentsToValuesCommand { get; private set; }
        /// <summary>
        /// Export references from the component manager to the parameter manager (verbose mode)
        /// </summary>
        public LCommand ExportReferncesFromComponentsToValuesVerboseCommand { get; private set; }
        /// <summary>
        /// Import references from the parameter manager to the component manager (verbose mode)
        /// </summary>
        public LCommand ImportReferencesFromComponentsToValuesVerboseCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new VM
        /// </summary>
        /// <param name="mainWindowVM">The main window VM instance</param>
        /// <param name="serviceProvider">The service provider</param>
        public OldUIRibbonVM(MainWindowVM mainWindowVM, SIMULTAN.UI.Services.IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.mainWindowVM = mainWindowVM;
            // Without this handler the ribbon buttons would keep the enabled state they had before
            // a project was opened or closed.
            this.mainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;

            // This command is enabled only while no project is open; see
            // OnConvertMasterFileCommand_CanExecute.
            ConvertMasterfileCommand = new LCommand(
                (x) => { OnConvertMasterFileCommand(); },
                (x) => OnConvertMasterFileCommand_CanExecute());

            // All four reference commands share the same condition, because they read from or
            // write into mainWindowVM.CurrentProject.
            ExportReferncesFromComponentsToValuesCommand = new LCommand(
                (x) => { OnExportReferencesFromComponentsToValuesCommand(); },
                (x) => { return mainWindowVM.IsProjectOpen; });
            ImportReferencesFromComponentsToValuesCommand = new LCommand(
                (x) => { OnImportReferencesFromComponentsToValuesCommand(); },
                (x) => { return mainWindowVM.IsProjectOpen; });
            ExportReferncesFromComponentsToValuesVerboseCommand = new LCommand(
                (x) => { OnExportReferencesFromComponentsToValuesVerboseCommand(); },
                (x) => { return mainWindowVM.IsProjectOpen; });
            ImportReferencesFromComponentsToValuesVerboseCommand = new LCommand(
                (x) => { OnImportReferencesFromComponentsToValuesVerboseCommand(); },
                (x) => { return mainWindowVM.IsProjectOpen; });
        }

        private void MainWindowVM_ProjectChanged(object sender, System.EventArgs e)
        {
            // Each command raises its own notification so its bound control calls the can-execute
            // test again.
            ConvertMasterfileCommand.RaiseExecuteChanged();

            ExportReferncesFromComponentsToValuesCommand.RaiseExecuteChanged();
            ImportReferencesFromComponentsToValuesCommand.RaiseExecuteChanged();
            ExportReferncesFromComponentsToValuesVerboseCommand.RaiseExecuteChanged();
            ImportReferencesFromComponentsToValuesVerboseCommand.RaiseExecuteChanged();
        }
        #endregion

        #region ConvertMasterfile

        /// <summary>
        /// The conversion steps run in this order: pick the master file, pick the target file, read
        /// the master record and extract components and parameters, generate a project key, and
        /// create an admin user through a dialog. After that, any open project is closed, the new
        /// project is saved, and the result is opened. If any dialog is cancelled, the method
        /// returns without a message.
        /// </summary>
        private void OnConvertMasterFileCommand()
        {
            try
            {
                var openFileService = ServiceProvider.GetService<IOpenFileService>();
                // A missing service or a cancelled dialog yields null, which ends the command
                // silently.
                var sourceFilePath = openFileService?.OpenFile(Lang.CM_OLDUI_OPENFILE_TITLE,
                    Lang.CM_OLDUI_OPENFILE_FILTER);
                if (sourceFilePath != null)
                {
                    if (sourceFilePath.Exists)
                    {
                        var saveFileService = ServiceProvider.GetService<ISaveFileService>();
                        var targetFilePath = saveFileService?.SaveFile(Lang.CM_OLDUI_TARGETFILE_TITLE,
                            Lang.SIM_FILTER_SIMULTANPROJECT);
                        if (targetFilePath != null)
                        {
                            var record = new MasterSaveRecord();
                            // The master record supplies the paths of the value, component and
                            // Excel tool files that are extracted together with the master file.
                            record.OpenMaster(sourceFilePath.FullName);

                            var (components, parameters) = ProjectIO.ExtractFromMasterFile(sourceFilePath.FullName,
                                new[]
                                {
                                    record.PathToMultiValueFile, record.PathToComponentFile,
                                    record.PathToExcelToolsFile
                                });

                            // Creates a new random 32-byte (256-bit) key for each converted
                            // project. The same key is given to the dialog's users manager, to the
                            // new data manager and to OpenProject.
                            byte[] encryptionKey;
                            using (var cryptoRandom = new RNGCryptoServiceProvider())
                            {
                                encryptionKey = new byte[32];
                                cryptoRandom.GetBytes(encryptionKey);
                            }

                            // The new-user dialog works against this manager, which holds the new
                            // project key.
                            var usersManager = new UsersManager { EncryptionKey = encryptionKey };

                            //create a new users
                            var newUser = new NewUserDialogVM(usersManager)
                            {
                                Role = ComponentManagerType.Admin,
                                AllowRoleSelection = false
                            };

                            // ShowWindowDialog returns a nullable bool, and only an explicit true
                            // continues. Closing or cancelling the dialog leaves no project file
                            // written.
                            bool? status =  new NewUserDialog(newUser) { Owner = mainWindowVM.Window, Title = Lang.CM_NEW_PROJECT_USERDIAG_TITLE }.ShowWindowDialog();

                            if (status == true)
                            {
                                //close the currently opened project
                                if(mainWindowVM.IsProjectOpen)
                                    mainWindowVM.CloseProjectVM.CloseProject();

                                //create the user
                                User user = new User(Guid.NewGuid(), newUser.Username, newUser.PasswordHash,
                                    newUser.EncryptedEncryptionKey, ComponentManagerType.Admin);

                                // SaveAsProject receives the extracted components and parameters,
                                // an empty file list, this data manager, the application-wide key
                                // from AppSettings and the new admin user.
                                ZipProjectIO project = new ZipProjectIO(this.ServiceProvider);
                                SIMULTAN.Project.ProjectData.ProjectDataManager dataManager = new ProjectDataManager(ParameterStructure.Component.ComponentManagerType.Admin);

                                // Gives the project's data manager the same key that the users
                                // manager held while the user was created in the dialog.
                                dataManager.UsersManager.EncryptionKey = encryptionKey;

                                ((IProjectLoader)project).SaveAsProject(targetFilePath, components, parameters, new List<FileInfo>(), dataManager, AppSettings.Instance.EncryptionKey, user);

                                //open the newly create project
                                mainWindowVM.OpenProjectVM.OpenProject(new RecentFileInfo(targetFilePath, DateTime.Now), user, encryptionKey);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the conversion ends here, including one after the current
                // project was closed. The exception is written to a file, and the file path and
                // message are shown to the user.
                var file = ExceptionToFileWriter.Write(ex);
                ServiceProvider.GetService<IMessageService>().ShowMessage(
                    String.Format(Lang.CM_OLDUI_FAILED_TO_CONVERT, file.FullName, ex.Message),
                    Lang.CM_OLDUI_FAILED_TO_CONVERT_TITLE, MessageType.Error, null);
            }
        }

        /// <summary>
        /// The negation of the test used by the reference commands, so exactly one group of
        /// commands is enabled at a time.
        /// </summary>
        private bool OnConvertMasterFileCommand_CanExecute()
        {
            return !mainWindowVM.IsProjectOpen;
        }
        #endregion

        #region Reference Export

        private void OnExportReferencesFromComponentsToValuesCommand()
        {
            ExportReferencesFromComponentsToValues(false);
        }

        private void OnExportReferencesFromComponentsToValuesVerboseCommand()
        {
            ExportReferencesFromComponentsToValues(true);
        }

        /// <summary>
        /// Shared by the normal and verbose commands. The verbose flag is passed unchanged to
        /// ProjectExportImport.
        /// </summary>
        private void ExportReferencesFromComponentsToValues(bool verbose)
        {
            try
            {
                var saveFileService = ServiceProvider.GetService<ISaveFileService>();
                var fileName = saveFileService?.SaveFile(Lang.CM_OLDUI_IMPORT_REFS_TITLE,
                    Lang.CM_OLDUI_IMPORT_REFS_FILTER + "|" + Lang.SIM_FILTER_ALL_FILES);
                if (fileName != null)
                {
                    // Exports from the current project's component and network manager. The
                    // command is enabled only while a project is open.
                    ProjectExportImport.ExportAllRelationshipsToValues(fileName, mainWindowVM.CurrentProject.AllProjectDataManagers.ComponentAndNetworkManager, verbose);
                }
            }
            catch (Exception ex)
            {
                var file = ExceptionToFileWriter.Write(ex);
                // If no message service is registered, the null-conditional suppresses the
                // message, but the exception file is still written.
                ServiceProvider.GetService<IMessageService>()?
                    .ShowMessage(String.Format(Lang.CM_REFEXPORT_FAILED, file.FullName),
                        Lang.CM_REFEXPORT_FAILED_TITLE, MessageType.Error, null);
            }
        }

        #endregion

        #region Reference Import

        private void OnImportReferencesFromComponentsToValuesCommand()
        {
            ImportReferencesFromComponentsToValues(false);
        }

        private void OnImportReferencesFromComponentsToValuesVerboseCommand()
        {
            ImportReferencesFromComponentsToValues(true);
        }

        /// <summary>
        /// Same pattern as the export, but it uses the open-file dialog and requires the chosen
        /// file to exist.
        /// </summary>
        private void ImportReferencesFromComponentsToValues(bool verbose)
        {
            try
            {
                var openFileService = ServiceProvider.GetService<IOpenFileService>();
                var fileName = openFileService?.OpenFile(Lang.CM_OLDUI_IMPORT_REFS_TITLE,
                    Lang.CM_OLDUI_IMPORT_REFS_FILTER + "|" + Lang.SIM_FILTER_ALL_FILES);
                if (fileName != null)
                {
                    // A file name that does not exist on disk is ignored without any message.
                    if (fileName.Exists)
                    {
                        // The import receives the whole current project, whereas the export
                        // receives only its component and network manager.
                        ProjectExportImport.ImportSomeRelationshipsToValues(mainWindowVM.CurrentProject, fileName, verbose);
                    }
                }
            }
            catch (Exception ex)
            {
                var file = ExceptionToFileWriter.Write(ex);
                ServiceProvider.GetService<IMessageService>()?.ShowMessage(
                    String.Format(Lang.CM_REFIMPORT_FAILED, file.FullName), Lang.CM_REFIMPORT_FAILED_TITLE,
                    MessageType.Error, null);
            }
        }

        #endregion

    }
}
