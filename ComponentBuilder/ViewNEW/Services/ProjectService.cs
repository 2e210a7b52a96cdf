/*
 * Gives other code dialog-based access to the open project's resources: choosing one or several
 * resource files, choosing a location to save to, and running the project save command. Each
 * dialog method needs an open project and sets the title and filter on a fresh view model. It
 * shows the dialog modally over the given owner or else the main window. The selection is read
 * only when the dialog returns true; otherwise the method returns null.
 */
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ProjectExplorer.Dialogs;
using ParameterStructure.Assets;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Services
{
    public class ProjectService : IProjectService
    {
        MainWindowVM mainWindowVM;

        public ProjectService(MainWindowVM mainWindowVM)
        {
            this.mainWindowVM = mainWindowVM;
        }

        public ResourceFileEntry OpenFile(string title, string filter, Window owner)
        {
            // The check runs before any dialog is built, so callers get an exception rather than
            // null when no project is loaded.
            if (!mainWindowVM.IsProjectOpen)
                throw new Exception("Only availble when a project has been loaded");

            SelectResourceDialogVM vm = new SelectResourceDialogVM(mainWindowVM, mainWindowVM.ServiceProvider);
            vm.Title = title;
            vm.Filter = filter;
            // Single limits the dialog to one resource, which is read back from SelectedResource;
            // OpenFiles uses Extended and reads SelectedResources instead.
            vm.SelectionMode = SelectionMode.Single;

            SelectResourceDialog dialog = new SelectResourceDialog(vm);

            // The fallback owner is read from the main window view model at call time rather than
            // stored in this service.
            if (owner != null)
                dialog.Owner = owner;
            else
                dialog.Owner = mainWindowVM.Window;

            var result = dialog.ShowWindowDialog();
            if (result == true)
                return vm.SelectedResource;

            return null;
        }

        public List<ResourceFileEntry> OpenFiles(string title, string filter, Window owner)
        {
            if (!mainWindowVM.IsProjectOpen)
                throw new Exception("Only availble when a project has been loaded");

            SelectResourceDialogVM vm = new SelectResourceDialogVM(mainWindowVM, mainWindowVM.ServiceProvider);
            vm.Title = title;
            vm.Filter = filter;
            vm.SelectionMode = SelectionMode.Extended;

            SelectResourceDialog dialog = new SelectResourceDialog(vm);

            if (owner != null)
                dialog.Owner = owner;
            else
                dialog.Owner = mainWindowVM.Window;

            var result = dialog.ShowWindowDialog();
            if (result == true)
                return vm.SelectedResources;

            return null;
        }

        /// <summary>
        /// Returns true only when the save command could execute and ran without throwing. A
        /// command that cannot execute, or any exception thrown while saving, yields false.
        /// </summary>
        public bool Save()
        {
            try
            {
                if (mainWindowVM.SaveProjectVM.SaveCommand.CanExecute(null))
                {
                    mainWindowVM.SaveProjectVM.SaveCommand.Execute(null);
                    return true;
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public FileInfo SaveFile(string title, string filter, string appendExtension = null, Window owner = null)
        {
            if (!mainWindowVM.IsProjectOpen)
                throw new Exception("Only availble when a project has been loaded");

            SaveResourceDialogVM vm = new SaveResourceDialogVM(mainWindowVM, mainWindowVM.ServiceProvider);
            vm.Title = title;
            // A null appendExtension is passed through to the view model unchanged.
            vm.AppendExtension = appendExtension;
            vm.Filter = filter;

            SaveResourceDialog dialog = new SaveResourceDialog(vm);

            if (owner != null)
                dialog.Owner = owner;
            else
                dialog.Owner = mainWindowVM.Window;

            var result = dialog.ShowWindowDialog();
            if (result == true)
                return vm.SelectedFile;

            return null;
        }
    }
}
