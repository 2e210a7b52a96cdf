/*
 * Closes the project that the main view model holds open, and offers this as a command that can
 * run only while a project is open. The command's CanExecute is re-checked each time the main view
 * model raises ProjectChanged. CloseProject first clears the main view model's project references,
 * then asks the geometry viewer service to close its tabs, and restores the references and stops
 * if it refuses. It then saves project settings into the recent-file entry, closes and unloads the
 * project through a ZipProjectIO, and resets the shared ProjectDataManager. Close failures are
 * logged to the project's unpack folder and shown through the message service.
 */
using ComponentBuilder.Settings;
using SIMULTAN;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    public class CloseProjectVM
    {
        private ProjectDataManager projectManager;
        private MainWindowVM mainWindowVM;

        public LCommand CloseProjectCommand { get; private set; }

        public CloseProjectVM(MainWindowVM mainWindowVM, ProjectDataManager projectManager)
        {
            this.mainWindowVM = mainWindowVM;
            this.mainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;

            this.projectManager = projectManager;

            CloseProjectCommand = new LCommand(
                x => CloseProject(),
                x => this.mainWindowVM.IsProjectOpen);
        }

        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            CloseProjectCommand.RaiseExecuteChanged();
        }

        public bool CloseProject()
        {
            if (mainWindowVM.CurrentProject != null && mainWindowVM.IsProjectOpen)
            {
                RecentFileInfo projectFile = mainWindowVM.CurrentProjectFile;
                var project = mainWindowVM.CurrentProject;

                // Each catch has a !Debugger.IsAttached filter, so with a debugger attached the
                // exceptions propagate instead of being logged and shown.
                try
                {
                    //Unload all tabs
                    mainWindowVM.CurrentProjectFile = null;
                    // CurrentProjectFile is cleared first so that IsProjectOpen is already false
                    // when this setter raises ProjectChanged, and the close command refreshes as
                    // disabled.
                    mainWindowVM.CurrentProject = null;

                    //Close geometry viewer tabs
                    var geometryViewerService = mainWindowVM.ServiceProvider.GetService<GeometryViewer.IGeometryViewerService>();
                    // A missing geometry viewer service yields null, which counts as success here;
                    // only an explicit false aborts the close.
                    bool? close_result = geometryViewerService?.CloseAll(new System.ComponentModel.CancelEventArgs(false));
                    if (close_result == false)
                    {
                        // Restores both references so the project stays open when a viewer refuses
                        // to close its tabs.
                        mainWindowVM.CurrentProjectFile = projectFile;
                        mainWindowVM.CurrentProject = project;
                        return false;
                    }

                    //Save recent files
                    projectFile.SettingsFromProject(project);

                    //ComponentList
                    bool wasDirty = project.ContainsUnsavedChanges;


                    var manager = new ZipProjectIO(mainWindowVM.ServiceProvider);
                    // Close runs only on an opened project and Unload only on a loaded one, in
                    // that order.
                    if (project.IsOpened) manager.Close(project, false, true);
                    if (project.IsLoaded) manager.Unload(project);

                    this.projectManager.Reset();

                    return true;
                }
                catch (ProjectIOException e) when (!Debugger.IsAttached)
                {
                    // The log receives the single error code of this exception.
                    var writeErr = new List<int>() { (int)e.Code };
                    ExceptionToFileWriter.WriteErrorLog(project.ProjectUnpackFolder.FullName, e, writeErr);

                    string message = string.Format(Lang.CM_PROJECT_ERR_CLOSE, FileAccessErrCodeUtils.Translation[e.Code]) + Environment.NewLine + e.Cause;
                    if (e.IsFatal) message += Environment.NewLine + Lang.CM_PROJECT_ERR_RECOVERY_NO;
                    mainWindowVM.ServiceProvider.GetService<IMessageService>()?.ShowMessage(message, MessageBoxButton.OK, MessageBoxResult.OK, Lang.CM_WARNING, MessageType.Warning, null);
                    return false;
                }
                catch (ProjectIOMultiException e) when (!Debugger.IsAttached)
                {
                    // Codes of all inner exceptions, deduplicated; for example, inner codes A, A
                    // and B give the list [A, B].
                    var writeErr = e.IndividualExceptions.Select(x => (int)x.Code).Distinct().ToList();
                    ExceptionToFileWriter.WriteErrorLog(project.ProjectUnpackFolder.FullName, e, writeErr);

                    string message = string.Empty;
                    bool isFatal = false;
                    // Builds one message block per inner exception; the no-recovery note is
                    // appended once if any of them is fatal.
                    foreach (var proj in e.IndividualExceptions)
                    {
                        message += string.Format(Lang.CM_PROJECT_ERR_CLOSE, FileAccessErrCodeUtils.Translation[proj.Code]) + Environment.NewLine + proj.Cause + Environment.NewLine + Environment.NewLine;
                        isFatal |= proj.IsFatal;
                    }
                    if (isFatal) message += Lang.CM_PROJECT_ERR_RECOVERY_NO;


                    mainWindowVM.ServiceProvider.GetService<IMessageService>()?.ShowMessage(message, MessageBoxButton.OK, MessageBoxResult.OK, Lang.CM_WARNING, MessageType.Warning, null);
                    return false;
                }
                catch (Exception ex) when (!Debugger.IsAttached)
                {
                    // Exceptions of other types are logged as UnknownError, and the message points
                    // to the written log file.
                    var writeErr = new List<int>() { (int)ProjectErrCode.UnknownError };
                    var fileInfo = ExceptionToFileWriter.WriteErrorLog(project.ProjectUnpackFolder.FullName, ex, writeErr);
                    var message = string.Format(Lang.CM_PROJECT_ERR_CLOSE, FileAccessErrCodeUtils.Translation[ProjectErrCode.UnknownError])
                                    + Environment.NewLine + Lang.CM_PROJECT_ERR_RECOVERY_YES
                                    + Environment.NewLine + string.Format(Lang.CM_PROJECT_ERR_LOG_LOCATION, fileInfo.FullName);

                    mainWindowVM.ServiceProvider.GetService<IMessageService>()?.ShowMessage(message, MessageBoxButton.OK, MessageBoxResult.OK, Lang.CM_ERROR, MessageType.Error, null);

                    return false;
                }
            }
            // With no project open there is nothing to close, so the caller may proceed.
            return true;
        }
    }
}
