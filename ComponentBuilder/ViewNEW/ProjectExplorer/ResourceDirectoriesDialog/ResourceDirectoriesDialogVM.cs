using ParameterStructure.Assets;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using static SIMULTAN.Lang;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceDirectoriesDialog
{
    /// <summary>
    /// This class represents the ViewModel for the <see cref="ResourceDirectoriesDialog"/>
    /// </summary>
    public class ResourceDirectoriesDialogVM : ServiceProviderVM
    {
        /// <summary>
        /// All resource folders
        /// </summary>
        public ObservableCollection<ResourceDirectoryVM> Directories { get; private set; }
        /// <summary>
        /// All resource folders sorted alphabetically
        /// </summary>
        public ICollectionView DirectoriesView { get; private set; }

        /// <summary>
        /// Asset manager that manages resources of the current project
        /// </summary>
        private AssetManager assetManager;

        /// <summary>
        /// Command
        /// </summary>
        public ICommand AddFolderCommand { get; private set; }
        /// <summary>
        /// Command
        /// </summary>
        public ICommand RemoveFolderCommand { get { return this.removeFolderCommand; } }
        /// <summary>
        /// A concrete LCommand is kept so that RaiseExecuteChanged can be called when the selection
        /// changes.
        /// </summary>
        private LCommand removeFolderCommand;

        /// <summary>
        /// Event, which is fired when focus should be set on a view
        /// </summary>
        public event EventHandler<EventArgs> RequestFocus;

        /// <summary>
        /// Creates a new instance of <see cref="ResourceDirectoriesDialogVM"/>
        /// </summary>
        /// <param name="assetManager">AssetManager of the current project</param>
        /// <param name="serviceProvider"></param>
        public ResourceDirectoriesDialogVM(AssetManager assetManager, IServicesProvider serviceProvider) :
            base(serviceProvider)
        {
            // The directory list is seeded once here; after that it is kept in step only while
            // attached.
            this.assetManager = assetManager;
            Directories = new ObservableCollection<ResourceDirectoryVM>(assetManager.PathsToResourceFiles.Select(x => new ResourceDirectoryVM(x)));
            // The default view of an ObservableCollection is a ListCollectionView, which supports
            // live sorting.
            var view = CollectionViewSource.GetDefaultView(Directories) as ListCollectionView;
            // With live sorting on, entries stay in Path order as they are added, without calling
            // Refresh.
            view.IsLiveSorting = true;
            view.LiveSortingProperties.Add(nameof(ResourceDirectoryVM.Path));
            view.SortDescriptions.Add(new SortDescription(nameof(ResourceDirectoryVM.Path), ListSortDirection.Ascending));
            DirectoriesView = view;

            AddFolderCommand = new LCommand(x => OnAddFolderCommand());
            this.removeFolderCommand = new LCommand(x => OnRemoveFolderCommand(), x => OnRemoveFolderCommand_CanExecute());
        }

        #region Updates from assetManager

        /// <summary>
        /// Updates <see cref="Directories"/> if something changes in the <see cref="assetManager"/>
        /// </summary>
        /// <param name="sender">The asset manager</param>
        /// <param name="e">Event arguemnts</param>
        private void PathsToResourceFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The handler mirrors the asset manager's path list into Directories one change at a
            // time.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (string item in e.NewItems)
                        this.Directories.Add(new ResourceDirectoryVM(item));
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (string item in e.OldItems)
                        this.Directories.RemoveWhere(x => x.Key == item);
                    break;
                // Replace, Move and Reset are rejected, so the asset manager's list must only ever
                // raise Add and Remove.
                default:
                    throw new NotSupportedException("This type of operation is not supported. Call JD");
            }
        }

        /// <summary>
        /// Will raise a warning to the user, when trying to add a child directory of an existing asset dir
        /// </summary>
        /// <param name="sender">The asset manager</param>
        /// <param name="index"></param>
        /// <param name="item"></param>
        private void PathsToResourceFiles_AttemptedToAddInadmissible(object sender, int index, string item)
        {
            // The asset manager raises this instead of adding a rejected path, so the dialog only
            // needs to warn the user.
            ServiceProvider.GetService<IMessageService>()?.ShowMessage(string.Format(CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, CM_PROJECTEXPLORER_RESOURCE_ERR_RESOURCE_FOLDER_ERR), MessageBoxButton.OK, MessageBoxResult.OK, CM_WARNING, MessageType.WARNING);
        }

        #endregion

        #region Command Logic

        /// <summary>
        /// Determines whether the <see cref="RemoveFolderCommand"/> can execute
        /// </summary>
        /// <returns>Can execute</returns>
        private bool OnRemoveFolderCommand_CanExecute()
        {
            // Remove is enabled only while at least one entry is selected.
            return this.Directories.Any(x => x.IsSelected);
        }

        /// <summary>
        /// Removes the currently selected directories
        /// </summary>
        private void OnRemoveFolderCommand()
        {
            // ToList takes a snapshot, because each removal raises CollectionChanged and changes
            // Directories while the loop runs.
            foreach (var entry in this.Directories.Where(x => x.IsSelected).ToList())
                this.assetManager.PathsToResourceFiles.Remove(entry.Key);
        }

        /// <summary>
        /// Opens a folder dialog and adds the selected entry to the workspace list
        /// </summary>
        private void OnAddFolderCommand()
        {

            ISelectFolderService resDialogService = ServiceProvider.GetService<ISelectFolderService>();
            var folder = resDialogService.SelectFolder(CM_ASSETDIR_SELECTFOLDER_TITLE);
            // Cancelling the dialog yields null, and a folder deleted meanwhile is skipped.
            if (folder != null && folder.Exists)
            {
                // Adding raises CollectionChanged synchronously, so the new entry already exists
                // in Directories by the next line.
                this.assetManager.PathsToResourceFiles.Add(folder.FullName);

                var vm = Directories.FirstOrDefault(x => x.Key == folder.FullName);
                // vm stays null if the asset manager rejected the path, and then the selection is
                // left as it was.
                if (vm != null)
                {
                    Directories.ForEach(x => x.IsSelected = false);
                    vm.IsSelected = true;
                }

                // Focus goes back to the list so the new selection is visible and can be used from
                // the keyboard.
                this.RequestFocus?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Is called when the user is selecting different entries in the EntryList in the UI.
        /// </summary>
        public void SelectionChanged()
        {
            // The Remove button's enabled state depends on the selection, so WPF is told to query
            // CanExecute again.
            this.removeFolderCommand.RaiseExecuteChanged();
        }

        /// <summary>
        /// Attaches events
        /// </summary>
        public void Attach()
        {
            // Attach and Detach must be called in pairs, or events are handled twice or the
            // handlers keep this view model alive.
            this.assetManager.PathsToResourceFiles.CollectionChanged += PathsToResourceFiles_CollectionChanged;
            this.assetManager.PathsToResourceFiles.AttemptedToAddInadmissible += PathsToResourceFiles_AttemptedToAddInadmissible;
        }

        /// <summary>
        /// detachs events
        /// </summary>
        public void Detach()
        {
            this.assetManager.PathsToResourceFiles.CollectionChanged -= PathsToResourceFiles_CollectionChanged;
            this.assetManager.PathsToResourceFiles.AttemptedToAddInadmissible -= PathsToResourceFiles_AttemptedToAddInadmissible;
        }
    }
}
