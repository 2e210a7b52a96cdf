/*
 * Backs a two-part explorer for the open project: a tree of the project and its resource folders,
 * and a list of the resources inside the folder selected in that tree. Project changes from the
 * main window rebuild the tree. Changing the tree selection sets SelectedFolder, which rebuilds
 * the resource view models, subscribes to that folder's resource collection and refreshes the
 * property editor from the selected rows. Ribbon commands create, import, link or delete resources
 * in SelectedFolder and then select the new entry. The stored filter is reapplied whenever the
 * list is rebuilt, so it survives folder changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceDirectoriesDialog;
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using ParameterStructure.Assets;
using SIMULTAN.DataExchange;
using SIMULTAN.Project;
using SIMULTAN.Project.ManagedData;
using SIMULTAN.Util;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    [ContextRibbonGroup(false)]
    public class ProjectExplorerVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Last filter passed to ApplyFilter; UpdateResources applies it to every freshly built
        /// resource view model, and null means no filtering.
        /// </summary>
        IResourceFilter filter;
        MainWindowVM mainWindowVM;

        /// <summary>
        /// Root nodes of the tree; the project-changed handler only ever adds the single current
        /// project, and TreeVMHierarchy relies on Folders.First().
        /// </summary>
        public ObservableCollection<ProjectTreeProjectVM> Folders { get; private set; }
        public ICollectionView FoldersView { get; private set; }

        ObservableCollection<BaseResourceVM> resources;
        public ObservableCollection<BaseResourceVM> Resources
        {
            get { return resources; }
            private set
            {
                resources = value;
                NotifyPropertyChanged(nameof(Resources));
            }
        }

        ICollectionView resourcesView;
        public ICollectionView ResourcesView
        {
            get { return resourcesView; }
            set { resourcesView = value; NotifyPropertyChanged("ResourcesView"); }
        }

        /// <summary>
        /// Orders the resource list so folders come before files, then by name within each group.
        /// Example: a folder "Z" and a file "A" give priorities 0 and 100, so Compare returns -1
        /// and the folder is listed first; two files "b" and "a" share priority 100 and fall back
        /// to Name.CompareTo.
        /// </summary>
        private class ResourceSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                if (x is BaseResourceVM bx && y is BaseResourceVM by)
                {
                    int xPrio = (x is FolderResourceVM) ? 0 : 100;
                    int yPrio = (y is FolderResourceVM) ? 0 : 100;

                    if (xPrio == yPrio)
                        return bx.Name.CompareTo(by.Name);
                    else if (xPrio < yPrio)
                        return -1;
                    else
                        return 1;
                }
                else
                    throw new NotSupportedException("Only BaseResourceVMs can be compared");
            }
        }

        /// <summary>
        /// Tree node whose resources fill the list; changed through OnFolderSelectionChanged or the
        /// project-changed handler.
        /// </summary>
        ProjectTreeVM.BaseProjectTreeVM selectedFolder;
        public ProjectTreeVM.BaseProjectTreeVM SelectedFolder
        {
            get { return selectedFolder; }
            // The order matters: unhook the old folder's collection, store the new value, rebuild
            // Resources, then hook the new folder. Rebuilding before subscribing means the new
            // folder's changes are only applied to a list that already reflects it, and no events
            // from the old folder reach the new list.
            private set
            {
                if (selectedFolder != null)
                    ((INotifyCollectionChanged)selectedFolder.Resources).CollectionChanged -= SelectedFolder_Resource_CollectionChanged;

                selectedFolder = value;

                UpdateResources();

                if (selectedFolder != null)
                    ((INotifyCollectionChanged)selectedFolder.Resources).CollectionChanged += SelectedFolder_Resource_CollectionChanged;

                NotifyPropertyChanged("SelectedFolder");
            }
        }

        /// <summary>
        /// Snapshot of the rows whose IsSelected is true, recomputed by OnResourceSelectionChanged;
        /// it is replaced with a new list, not edited in place.
        /// </summary>
        public List<BaseResourceVM> SelectedResourceVMs { get; private set; }

        public ComponentSitePlannerExchange SitePlannerCommunicator
        {
            // Forwards to the main window's project data, so it is only valid while project data
            // exists.
            get { return mainWindowVM.ProjectData.SitePlannerCommunicator; }
        }

        public LCommand AddResourceCommand { get; private set; }
        public LCommand AddResourceDirectoryCommand { get; private set; }
        public LCommand AddLinkedResourceCommand { get; private set; }
        public LCommand NewGeometryResourceCommand { get; private set; }
        public LCommand NewSiteplannerResourceCommand { get; private set; }
        public LCommand NewMapResourceCommand { get; private set; }
        public LCommand AddSubProjectCommand { get; private set; }

        private LCommand removeCommand;
        public ICommand RemoveCommand { get { return removeCommand; } }

        private LCommand removeFolderCommand;
        public ICommand RemoveFolderCommand { get { return removeFolderCommand; } }

        private LCommand manageFolderCommand;
        public ICommand ManageFolderCommand { get { return manageFolderCommand; } }

        public event EventHandler<BringResourceInViewEventArgs> BringResourceInView;

        public event EventHandler ResourceSelectionChanged;
        protected virtual void NotifyResourceSelectionChanged()
        {
            ResourceSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets up the name-sorted tree view, hooks project changes and creates every command with
        /// a CanExecute that depends on whether a project is open. Live sorting on Name re-sorts a
        /// project node when it is renamed.
        /// </summary>
        public ProjectExplorerVM(MainWindowVM mainWindowVM, IServicesProvider servicesProvider) : base("OutlinerVM", servicesProvider)
        {
            Title = SIMULTAN.Lang.CM_PROJECTEXPLORER_TITLE;
            PreferredPane = "PART_BottomToolPane";

            Folders = new ObservableCollection<ProjectTreeProjectVM>();
            FoldersView = CollectionViewSource.GetDefaultView(Folders);
            FoldersView.SortDescriptions.Add(new SortDescription(nameof(ProjectTreeProjectVM.Name), ListSortDirection.Ascending));
            ((ListCollectionView)FoldersView).IsLiveSorting = true;
            ((ListCollectionView)FoldersView).LiveSortingProperties.Add(nameof(ProjectTreeProjectVM.Name));

            this.mainWindowVM = mainWindowVM;
            this.mainWindowVM.ProjectChanged += MainWindowVM_ProjectChanged;

            Resources = new ObservableCollection<BaseResourceVM>();

            AddResourceCommand = new LCommand((x) => OnAddResourceCommand(), (x) => OnAddResourceCommand_CanExecute());
            AddResourceDirectoryCommand = new LCommand((x) => OnAddResourceDirectoryCommand((ProjectExplorerCommandSource)x), (x) => OnAddResourceDirectoryCommand_CanExecute());
            AddLinkedResourceCommand = new LCommand((x) => OnAddLinkedResourceCommand(), (x) => OnAddLinkedResourceCommand_CanExecute());
            NewGeometryResourceCommand = new LCommand((x) => OnNewGeometryResourceCommand(), (x) => OnNewGeometryResourceCommand_CanExecute());
            NewSiteplannerResourceCommand = new LCommand((x) => OnNewSiteplannerResourceCommand(), (x) => OnNewSiteplannerResourceCommand_CanExecute());
            NewMapResourceCommand = new LCommand((x) => OnNewMapResourceCommand(), (x) => OnNewMapResourceCommand_CanExecute());
            AddSubProjectCommand = new LCommand((x) => OnAddSubProjectCommand(), (x) => OnAddSubProjectCommand_CanExecute());
            removeCommand = new LCommand((x) => OnRemoveCommand(), (x) => OnRemoveCommand_CanExecute());
            removeFolderCommand = new LCommand((x) => OnRemoveSelectedFolderCommand(), (x) => OnRemoveSelectedFolderCommand_CanExecute());
            manageFolderCommand = new LCommand((x) => OnManageFolderCommand(), (x) => OnManageFolderCommand_CanExecute());

            SelectedResourceVMs = new List<BaseResourceVM>();

            // A project opened before this view model existed raised its change event earlier, so
            // the handler is run by hand to build the tree for it.
            if (this.mainWindowVM.IsProjectOpen)
                MainWindowVM_ProjectChanged(null, EventArgs.Empty);
        }

        #region RIBBON

        /// <summary>
        /// Lets the user pick any file and copies it into the selected folder's directory, then
        /// selects and scrolls to the new row. A null path from a cancelled dialog, or a missing
        /// file service, does nothing.
        /// </summary>
        private void OnAddResourceCommand()
        {
            var openFileService = ServiceProvider.GetService<IOpenFileService>();
            var path = openFileService?.OpenFile(SIMULTAN.Lang.CM_ADD_RESOURCE_DIALOG_TITILE, SIMULTAN.Lang.SIM_FILTER_ALL_FILES);

            if (path != null)
            {
                var resource = SelectedFolder.Project.CopyResourceAsContainedFileEntry(path, SelectedFolder.Directory);
                SelectResource(resource, true);
            }
        }
        private bool OnAddResourceCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        /// <summary>
        /// Creates a new directory under the selected folder with a name produced from the
        /// localized format. The predicate rejects names already used by siblings: the children of
        /// a folder node, or the project's top-level asset resources for a project node. Item2 of
        /// the result is the accepted name. The source argument decides whether the list row or the
        /// tree row enters rename mode.
        /// </summary>
        private void OnAddResourceDirectoryCommand(ProjectExplorerCommandSource source)
        {
            var newName = AdmissibilityQueries.PropertyNameIsAdmissible(SIMULTAN.Lang.CM_FOLDER_NEW_NAME_FORMAT,
                    x =>
                    {
                        if (SelectedFolder is ProjectTreeFolderVM folderVM)
                            return !folderVM.Resource.Children.Any(rc => rc.Name == x);
                        else if (SelectedFolder is ProjectTreeProjectVM projectVM)
                            return !projectVM.Project.AllProjectDataManagers.AssetManager.Resources.Any(rc => rc.Name == x);

                        // Only folder and project nodes are expected here; any other tree node
                        // type throws.
                        throw new NotImplementedException("Unsupported project tree type");
                    }).Item2;

            var resource = SelectedFolder.Project.CreateResourceDirIn(newName, SelectedFolder.Directory);

            if (source == ProjectExplorerCommandSource.List)
                SelectResource(resource, true).IsEditing = true;
            else if (source == ProjectExplorerCommandSource.Tree)
                SelectTree((resource as ResourceDirectoryEntry), true).IsEditing = true;
        }
        private bool OnAddResourceDirectoryCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        private void OnAddLinkedResourceCommand()
        {
            // Adds a linked resource into the selected folder's directory; the dialog and path
            // handling happen in the interactions helper.
            Interactions.TryAddLinkedResourceAndPath(ServiceProvider, SelectedFolder.Project, SelectedFolder.Directory, false);
        }
        private bool OnAddLinkedResourceCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }
        /// <summary>
        /// Creates an empty geometry resource with a default file name in the selected directory
        /// and puts its row into rename mode.
        /// </summary>
        private void OnNewGeometryResourceCommand()
        {
            var newResource = mainWindowVM.CurrentProject.AddEmptyGeometryResource(SelectedFolder.Directory, SIMULTAN.Lang.CM_NEW_GM_RESOURCE_FILENAME, ServiceProvider);
            SelectResource(newResource, true).IsEditing = true;
        }
        private bool OnNewGeometryResourceCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }
        /// <summary>
        /// create new site planner resource
        /// </summary>
        private void OnNewSiteplannerResourceCommand()
        {
            var newResource = mainWindowVM.CurrentProject.AddEmptySitePlannerResource(SelectedFolder.Directory, SIMULTAN.Lang.CM_NEW_SP_RESOURCE_FILENAME);
            SelectResource(newResource, true).IsEditing = true;
        }
        private bool OnNewSiteplannerResourceCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        /// <summary>
        /// create new geo map resource
        /// </summary>
        private void OnNewMapResourceCommand()
        {
            var newResource = mainWindowVM.CurrentProject.AddEmptyGeoMapResource(SelectedFolder.Directory, SIMULTAN.Lang.CM_NEW_GEOMAP_RESOURCE_FILENAME);
            SelectResource(newResource, true).IsEditing = true;
        }
        private bool OnNewMapResourceCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        /// <summary>
        /// Let the user select a file, and adds it as child project
        /// </summary>
        private void OnAddSubProjectCommand()
        {
            // Returns null when the user cancels, in which case nothing is added.
            var childProject = InteractionsWithProjects.TryChooseChildProjectFile(ServiceProvider, mainWindowVM.CurrentProject);

            if (childProject != null)
                mainWindowVM.CurrentProject.AddChildProject(childProject, true);
        }
        private bool OnAddSubProjectCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }

        /// <summary>
        /// After one Yes confirmation, deletes each selected resource from the current project and
        /// reports each failure separately. The resource sequence is only evaluated inside the
        /// loop, over the SelectedResourceVMs list captured at that moment.
        /// </summary>
        private void OnRemoveCommand()
        {
            var resources = SelectedResourceVMs.Select(x => x.Resource);

            // ask the user about permanent deletion of resource(s)
            var result = ServiceProvider.GetService<IMessageService>()?.ShowMessage(SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_DELETE_CONFIRM,
                                                MessageBoxButton.YesNo, MessageBoxResult.Yes, 
                                                SIMULTAN.Lang.CM_WARNING, SIMULTAN.UI.Services.MessageType.Question);
            // A missing message service yields null, which is not Yes, so nothing is deleted
            // without a confirmation.
            if (result == MessageBoxResult.Yes)
            {
                foreach (var resource in resources)
                {
                    // delete resources from project
                    var (found, deleted) = mainWindowVM.CurrentProject.DeleteResource(resource);
                    OnRemoveCommand_Feedback(found, deleted);
                }
            }
        }
        /// <summary>
        /// Enabled only with a project open, at least one selected row, and no read-only row among
        /// the selection; one read-only entry blocks the whole batch.
        /// </summary>
        private bool OnRemoveCommand_CanExecute()
        {
            if (mainWindowVM.IsProjectOpen && SelectedResourceVMs.Count > 0)
                return SelectedResourceVMs.All(x => !x.IsReadOnly);
            return false;
        }
        /// <summary>
        /// Deletes the directory behind the selected tree node after confirmation; the cast holds
        /// because CanExecute allows only folder nodes.
        /// </summary>
        private void OnRemoveSelectedFolderCommand()
        {
            // ask the user about permanent deletion of resource(s)
            var result = ServiceProvider.GetService<IMessageService>()?.ShowMessage(SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_DELETE_CONFIRM,
                                                    MessageBoxButton.YesNo, MessageBoxResult.Yes, 
                                                    SIMULTAN.Lang.CM_WARNING, SIMULTAN.UI.Services.MessageType.Question);
            if (result == MessageBoxResult.Yes)
            {
                var (found, deleted) = mainWindowVM.CurrentProject.DeleteResource((SelectedFolder as ProjectTreeFolderVM).Resource);
                OnRemoveCommand_Feedback(found, deleted);
            }
        }
        private bool OnRemoveSelectedFolderCommand_CanExecute()
        {
            // Project nodes are excluded, so a project root cannot be removed through this
            // command.
            return mainWindowVM.IsProjectOpen && SelectedFolder != null && SelectedFolder is ProjectTreeFolderVM;
        }
        /// <summary>
        /// Maps the result of DeleteResource to a message: not found gives the missing-resource
        /// text, found but not deleted gives the file-in-use text, and found and deleted shows
        /// nothing.
        /// </summary>
        private void OnRemoveCommand_Feedback(bool found, bool deleted)
        {
            if (found == false)
            {
                // resource wasn't found in project
                ServiceProvider.GetService<IMessageService>()?.ShowMessage(string.Format(SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_DELETE_FAILED_DUE_TO_MISSING),
                                                                           MessageBoxButton.OK, MessageBoxResult.OK,
                                                                           SIMULTAN.Lang.CM_ERROR, SIMULTAN.UI.Services.MessageType.Information);
            }
            else if (deleted == false)
            {
                // resource has been found in project, but not deleted
                // due to an OpenFileCannotDelete exeption
                ServiceProvider.GetService<IMessageService>()?.ShowMessage(string.Format(SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, SIMULTAN.Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_DELETE_FAILED_DUE_TO_OPEN),
                                                                           MessageBoxButton.OK, MessageBoxResult.OK,
                                                                           SIMULTAN.Lang.CM_ERROR, SIMULTAN.UI.Services.MessageType.Information);
            }
        }

        /// <summary>
        /// The CanExecute check is repeated because the method can be reached without the command
        /// binding. The dialog edits the current project's asset manager directories and is owned
        /// by the main window.
        /// </summary>
        private void OnManageFolderCommand()
        {
            if (OnManageFolderCommand_CanExecute())
            {
                var dialog = new ResourceDirectoriesDialog.ResourceDirectoriesDialog(new ResourceDirectoriesDialogVM(mainWindowVM.CurrentProject.AllProjectDataManagers.AssetManager, ServiceProvider));
                dialog.Owner = mainWindowVM.Window;
                dialog.ShowWindowDialog();
            }
        }

        private bool OnManageFolderCommand_CanExecute()
        {
            return mainWindowVM.IsProjectOpen;
        }
        #endregion

        /// <summary>
        /// Delegates closing to the main window's close logic and returns its result.
        /// </summary>
        internal bool CloseProject()
        {
            return mainWindowVM.CloseProjectVM.CloseProject();
        }

        /// <summary>
        /// Only compact projects can be reopened this way; they are recorded as a recent file
        /// stamped with the current time. Other project types are ignored.
        /// </summary>
        internal void OpenProject(Project.HierarchicalProject project)
        {
            if (project is Project.CompactProject cp)
            {
                var file = new RecentFileInfo(cp.ProjectFile, DateTime.Now);
                mainWindowVM.OpenProjectVM.OpenProject(file, null, null);
            }
        }

        #region EVENT HANDLERS

        /// <summary>
        /// Clearing SelectedFolder first makes its setter unhook the old folder and dispose the old
        /// resource view models before the tree nodes themselves are disposed. With a new project,
        /// a single root node is built, selected, expanded and scrolled into view. Finally, the
        /// commands whose CanExecute depends on IsProjectOpen are told to re-query.
        /// </summary>
        private void MainWindowVM_ProjectChanged(object sender, EventArgs e)
        {
            SelectedFolder = null;
            Folders.ForEach(x => x.Dispose());
            Folders.Clear();
            if (mainWindowVM.CurrentProject != null)
            {
                ProjectTreeProjectVM topProject = new ProjectTreeProjectVM(mainWindowVM.CurrentProject, this, null, ServiceProvider);

                Folders.Add(topProject);
                FoldersView.Refresh();

                // select top project in tree view
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    topProject.IsSelected = true;
                    topProject.IsExpanded = true;
                    topProject.BringIntoView();

                    // If selecting the root did not already move SelectedFolder to it, the
                    // selection update is forced so the list shows the root's resources.
                    if (SelectedFolder != topProject)
                        OnFolderSelectionChanged();
                });
            }

            AddResourceCommand.RaiseExecuteChanged();
            AddLinkedResourceCommand.RaiseExecuteChanged();
            NewGeometryResourceCommand.RaiseExecuteChanged();
            NewSiteplannerResourceCommand.RaiseExecuteChanged();
            NewMapResourceCommand.RaiseExecuteChanged();
            removeCommand.RaiseExecuteChanged();
            AddSubProjectCommand.RaiseExecuteChanged();

            manageFolderCommand.RaiseExecuteChanged();
        }

        /// Refreshes the SelectedFolder property to ensure atleast one folder is selected.
        /// 
        /// This method was seperated SelectedFolderChanged, so that the method would not be triggered by e.g. clicking on the checkbox
        /// This method handles changes by the user not by the code.
        public void OnFolderSelectionChanged()
        {
            // Collects the selected nodes across every tree root; the method only acts when the
            // current SelectedFolder is no longer among them.
            var selectedFolders = Folders.SelectMany(x => x.GetSelected()).ToList();

            if (!selectedFolders.Contains(SelectedFolder))
            {
                // A removed folder or child project gives way to its parent
                var parent = SelectedFolder?.ParentVM;
                // The first selected node wins. If no node is selected and the old folder is no
                // longer among its parent's Folders, meaning it was removed, the parent takes
                // over. Otherwise null is passed and the overload leaves the selection as it is.
                // Example: folder B under A is deleted while selected, nothing else is selected,
                // A.Folders no longer contains B, so A becomes SelectedFolder.
                OnFolderSelectionChanged(selectedFolders.FirstOrDefault() ?? (parent?.Folders.Contains(SelectedFolder) == false ? parent : null));
            }
        }

        protected virtual void OnFolderSelectionChanged(ProjectTreeVM.BaseProjectTreeVM selectedFolder)
        {
            // Nodes that cannot hold resources are ignored, so SelectedFolder always refers to a
            // resource container or null.
            if (selectedFolder != null && selectedFolder.IsResourceContainer)
            {
                SelectedFolder = selectedFolder;
                UpdateResources();
            }
        }
        /// <summary>
        /// Unhooks and disposes every current row, then rebuilds the list from SelectedFolder, or
        /// empties it when there is none. The new list gets a default view with live filtering and
        /// sorting, the folders-first comparer and the IsMatch filter. Each new row is hooked for
        /// extension changes, and the selection state and property editor are recomputed from the
        /// new rows.
        /// </summary>
        private void UpdateResources()
        {
            foreach (var res in Resources)
            {
                res.ExtensionChanged -= Resource_ExtensionChanged;
                res.Dispose();
            }

            if (SelectedFolder == null)
            {
                Resources.Clear();
            }
            else
            {
                Resources = GetResourceVMs(SelectedFolder.Resources, SelectedFolder.Project, SelectedFolder.Project.AllProjectDataManagers.AssetManager, this, ServiceProvider, x => true, SitePlannerCommunicator);
                foreach (var res in Resources)
                {
                    // Each row computes its own match state from the stored filter, which
                    // ResourceViewFilter then reads.
                    res.Filter(filter);
                }

                var resView = CollectionViewSource.GetDefaultView(Resources) as ListCollectionView;
                resView.IsLiveFiltering = true;
                resView.SortDescriptions.Add(new SortDescription(nameof(BaseResourceVM.Name), ListSortDirection.Ascending));
                resView.IsLiveSorting = true;
                resView.LiveSortingProperties.Add(nameof(BaseResourceVM.Name));
                resView.CustomSort = new ResourceSorter();
                resView.Filter = ResourceViewFilter;
                ResourcesView = resView;
            }

            foreach (var res in Resources)
            {
                res.ExtensionChanged += Resource_ExtensionChanged;
            }

            OnResourceSelectionChanged();
        }

        /// <summary>
        /// The view model type depends on the file extension, so a row whose extension changed is
        /// replaced. The old row is disposed, a new one is built for the same resource and hooked,
        /// and the resource is selected again. Example: renaming "plan.txt" to "plan.pdf" swaps a
        /// DefaultResourceVM for a PDFResourceVM.
        /// </summary>
        private void Resource_ExtensionChanged(object sender, EventArgs e)
        {
            var resVM = sender as BaseResourceVM;
            var resource = resVM.Resource;

            resVM.ExtensionChanged -= Resource_ExtensionChanged;
            resVM.Dispose();

            var resVM2 = GetResourceVM(resource, SelectedFolder.Project, SelectedFolder.Project.AllProjectDataManagers.AssetManager, this, ServiceProvider, SelectedFolder.Project.AllProjectDataManagers.SitePlannerCommunicator);
            resVM2.ExtensionChanged += Resource_ExtensionChanged;

            Resources.Remove(resVM);
            Resources.Add(resVM2);

            SelectResource(resource, true);
        }

        /// <summary>
        /// Keeps Resources in step with the selected folder's collection without a full rebuild for
        /// adds and removes. Each added entry gets a new hooked view model, and each removed entry
        /// drops its first matching row. A reset rebuilds everything, and any other action such as
        /// move or replace throws.
        /// </summary>
        private void SelectedFolder_Resource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ResourceEntry res in e.NewItems)
                    {
                        var resVM = GetResourceVM(res, SelectedFolder.Project, SelectedFolder.Project.AllProjectDataManagers.AssetManager, this, ServiceProvider, SitePlannerCommunicator);
                        Resources.Add(resVM);

                        resVM.ExtensionChanged += Resource_ExtensionChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var res in e.OldItems)
                    {
                        // Rows are matched by their underlying ResourceEntry, not by view model
                        // identity, and only a row that was actually found is unhooked.
                        if (Resources.RemoveFirst(x => x.Resource == (ResourceEntry)res, out var resVM))
                            resVM.ExtensionChanged -= Resource_ExtensionChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    UpdateResources();
                    break;
                default:
                    throw new NotImplementedException("Operation not implemented. Call JD");
            }
        }

        public virtual void OnResourceSelectionChanged()
        {
            OnResourceSelectionChanged(true);
        }

        /// <summary>
        /// Recomputes SelectedResourceVMs from the rows' IsSelected flags and refreshes the remove
        /// command. When requested and at least one row is selected, it publishes one property
        /// group with a descriptor per selected resource. A single selection uses its name in the
        /// header; three selected rows format the multiple-selection header with 3. Otherwise
        /// PropertyGroups is cleared.
        /// </summary>
        protected void OnResourceSelectionChanged(bool showPropertyEditor)
        {
            SelectedResourceVMs = Resources.Where(x => x.IsSelected).ToList();
            removeCommand.RaiseExecuteChanged();

            // Show PropertyItems in the PropertyGrid
            if (showPropertyEditor && SelectedResourceVMs.Count > 0)
            {
                string groupHeader;
                if (SelectedResourceVMs.Count == 1)
                {
                    groupHeader = string.Format(SIMULTAN.Lang.CM_RESOURCE_GROUP_SINGLE, SelectedResourceVMs[0].Name);
                }
                else
                {
                    groupHeader = string.Format(SIMULTAN.Lang.CM_RESOURCE_GROUP_MULTIPLE, SelectedResourceVMs.Count);
                }
                PropertyGroups = new List<PropertyItemsGroup>()
                {
                    new PropertyItemsGroup(groupHeader, "resourcegroup", SelectedResourceVMs.Select(x => new PropertyEditorTypeDescriptor<ResourcePropertyVM>(new ResourcePropertyVM(x.Resource, x.Project, ServiceProvider),
                                              (prop, val) => new ResourcePropertyDescriptor(prop, x.Resource, mainWindowVM.ProjectData.UsersManager))))
                };

            }
            else
            {
                PropertyGroups = null;
            }

            NotifyResourceSelectionChanged();
        }

        /// <summary>
        /// The filter is stored even without an open project, so the next rebuild of the list
        /// applies it. With a project open, the tree nodes receive the two parts of the filter's
        /// tree filter, or null for both when clearing. The current rows are re-matched, and both
        /// views are refreshed.
        /// </summary>
        public void ApplyFilter(IResourceFilter filter)
        {
            this.filter = filter;
            if (mainWindowVM.IsProjectOpen)
            {
                if (filter != null)
                {
                    var treeFilter = filter.GetTreeFilter();

                    Folders.ForEach(x => x.Filter(treeFilter.Item1, treeFilter.Item2));
                }
                else
                {
                    Folders.ForEach(x => x.Filter(null, null));
                }
                FoldersView.Refresh();

                Resources.ForEach(x => x.Filter(filter));
                // ResourcesView is only created once a folder has been shown, so it can still be
                // null here.
                ResourcesView?.Refresh();
            }
        }

        #endregion

        #region STATIC METHODS
        /// <summary>
        /// Builds one view model per entry that passes canConvert, in the input's order; an empty
        /// input gives an empty collection.
        /// </summary>
        public static ObservableCollection<BaseResourceVM> GetResourceVMs(IEnumerable<ResourceEntry> resources, Project.HierarchicalProject project, AssetManager assetManager, ProjectExplorerVM parentVM, IServicesProvider servicesProvider,
                                                                            Predicate<ResourceEntry> canConvert, ComponentSitePlannerExchange sitePlannerCommunicator)
        {
            ObservableCollection<BaseResourceVM> result = new ObservableCollection<BaseResourceVM>();
            foreach (var res in resources.Where(x => canConvert(x)))
            {
                result.Add(GetResourceVM(res, project, assetManager, parentVM, servicesProvider, sitePlannerCommunicator));
            }
            return result;
        }

        /// <summary>
        /// Chooses the view model class from the entry. Directories become folder rows; files are
        /// matched by the extension the asset manager reports for their key. Geometry only gets its
        /// own row type when CurrentFullPath is not the literal "?"; such entries, like any unknown
        /// extension, fall back to the default row.
        /// </summary>
        public static BaseResourceVM GetResourceVM(ResourceEntry resource, Project.HierarchicalProject project, AssetManager assetManager, ProjectExplorerVM parentVM, IServicesProvider servicesProvider, ComponentSitePlannerExchange sitePlannerCommunicator)
        {
            if (resource is ResourceDirectoryEntry folder)
            {
                return new FolderResourceVM(folder, parentVM, project, servicesProvider);
            }

            var extension = assetManager.GetFileExtensionVeryFast(resource.Key);
            if (extension == "pdf")
            {
                return new PDFResourceVM(resource, parentVM, project, servicesProvider);
            }
            else if (extension == "simgeo" && resource.CurrentFullPath != "?")
            {
                // Geometry rows need the main window's component list, which is reached through
                // parentVM, so parentVM must not be null for this branch.
                return new GeometryResourceVM(resource, parentVM, project, parentVM.mainWindowVM.ComponentListVM, servicesProvider);
            }
            else if (extension == "gmdxf")
            {
                return new GeoMapResourceVM(resource, parentVM, project, sitePlannerCommunicator.Manager, servicesProvider);
            }
            else if (extension == "spdxf")
            {
                return new SitePlannerResourceVM(resource, parentVM, project, sitePlannerCommunicator, servicesProvider);
            }
            else
            {
                return new DefaultResourceVM(resource, parentVM, project, servicesProvider);
            }
        }

        /// <summary>
        /// Opens an asset with the same extension dispatch as GetResourceVM, without needing a row.
        /// For a PDF, ContainedObjectId is the page number: "7" opens page 7, and text that does
        /// not parse opens page 1. For geometry, ContainedObjectId is parsed as the part to open.
        /// </summary>
        public static void Open(Asset asset, Project.HierarchicalProject project, MainWindowVM mainWindowVM, IServicesProvider serviceProvider)
        {
            var extension = project.ManagedFiles.ComponentEntry.DataManager.GeneralAssetManager.GetFileExtension(asset.Resource.Key, false);
            if (extension == "pdf")
            {
                if (!int.TryParse(asset.ContainedObjectId, out int pageNr))
                    pageNr = 1;

                PDFResourceVM.Open(asset.Resource, pageNr, serviceProvider);
            }
            else if (extension == "simgeo" && asset.Resource.CurrentFullPath != "?")
            {
                ulong part = ulong.MaxValue;
                ulong.TryParse(asset.ContainedObjectId, out part);

                var vm = new GeometryResourceVM(asset.Resource, mainWindowVM.ProjectExplorerVM, project, mainWindowVM.ComponentListVM, serviceProvider);
                vm.Open(part);
            }
            else if (extension == "gmdxf")
            {
                GeoMapResourceVM.Open(asset.Resource as ResourceFileEntry, serviceProvider);
            }
            else if (extension == "spdxf")
            {
                SitePlannerResourceVM.Open(asset.Resource as ResourceFileEntry, serviceProvider);
            }
            else
            {
                DefaultResourceVM.Open(asset.Resource, serviceProvider);
            }
        }

        /// <summary>
        /// Returns the tree nodes from the root project down to the node for entry. The entry and
        /// its directory ancestors are collected bottom-up, then walked from the last collected
        /// ancestor back to entry. Example: entry B inside folder A gives [B, A], and the walk
        /// finds A under the root, then B under A, giving [root, A, B]. Only the first root is
        /// searched; a missing step throws, and an empty tree gives an empty list.
        /// </summary>
        public List<ProjectTreeVM.BaseProjectTreeVM> TreeVMHierarchy(ResourceEntry entry)
        {
            //if there is no sub-folders, we can't do anything
            if (Folders.Count > 0)
            {
                List<ResourceEntry> folderHierarchy = new List<ResourceEntry> { entry };
                ResourceEntry currentFolder = entry;
                while (currentFolder.Parent != null && currentFolder.Parent is ResourceDirectoryEntry parentFolder)
                {
                    folderHierarchy.Add(parentFolder);
                    currentFolder = parentFolder;
                }

                //Get top-level project
                //Supporting multiple top-level projects is too cumbersome with the current MainWindow TreeView structure
                ProjectTreeProjectVM projectVM = Folders.First();
                List<ProjectTreeVM.BaseProjectTreeVM> folderHierarchyVM = new List<ProjectTreeVM.BaseProjectTreeVM>() { projectVM };
                ProjectTreeVM.BaseProjectTreeVM current = projectVM;

                //Find sub-folders
                for (int i = folderHierarchy.Count - 1; i >= 0; i--)
                {
                    current = current.Folders.FirstOrDefault(x => x is ProjectTreeFolderVM && ((ProjectTreeFolderVM)x).Resource == folderHierarchy[i]);
                    if (current != null)
                        folderHierarchyVM.Add(current);
                    else
                        throw new NotImplementedException("Folder not found in top-level projects. Hierarchical projects are not supported");
                }

                return folderHierarchyVM;
            }
            else
            {
                return new List<ProjectTreeVM.BaseProjectTreeVM>();
            }
        }

        /// <summary>
        /// Clears every tree selection, expands every node above the target and selects the target.
        /// Example: a path of [root, A, B] expands A and root and selects B.
        /// OnFolderSelectionChanged is called directly so the list follows. Returns null when there
        /// is no tree.
        /// </summary>
        public ProjectTreeVM.BaseProjectTreeVM SelectTree(ResourceDirectoryEntry directory, bool focus = false)
        {
            //deselect first
            DeselectAllTree();

            //if there is no sub-folders, we can't do anything
            if (Folders.Count > 0)
            {
                List<ProjectTreeVM.BaseProjectTreeVM> folderHierarchyVM = TreeVMHierarchy(directory);

                for (int i = folderHierarchyVM.Count - 2; i >= 0; i--)
                {
                    folderHierarchyVM[i].IsExpanded = true;
                }

                var current = folderHierarchyVM[folderHierarchyVM.Count - 1];
                current.IsSelected = true;
                // A row that is not listed yet raises no selection change
                OnFolderSelectionChanged();
                if (focus)
                    current.BringIntoView();

                return current;
            }

            return null;
        }

        /// <summary>
        /// Selects only the row for resource, clearing the others, and raises BringResourceInView
        /// when focus is set. Returns null when the resource has no row in the current list, for
        /// example when it lives in another folder.
        /// </summary>
        public BaseResourceVM SelectResource(ResourceEntry resource, bool focus = false)
        {
            var resVM = Resources.FirstOrDefault(x => x.Resource == resource);
            if (resVM != null)
            {
                Resources.Where(x => x != resVM).ForEach(x => x.IsSelected = false);

                resVM.IsSelected = true;
                if (focus)
                {
                    BringResourceInView?.Invoke(this, new BringResourceInViewEventArgs() { Resource = resVM });
                }
            }

            return resVM;
        }

        public void DeselectAllTree()
        {
            foreach (var folder in Folders)
                DeselectAllTree(folder);
        }
        /// <summary>
        /// Recurses through every descendant, so nodes in collapsed branches are deselected too.
        /// </summary>
        private void DeselectAllTree(ProjectTreeVM.BaseProjectTreeVM item)
        {
            item.IsSelected = false;

            foreach (var subFolder in item.Folders)
            {
                DeselectAllTree(subFolder);
            }
        }

        /// <summary>
        /// Hides anything that is not a resource row; rows are shown according to the IsMatch state
        /// set by their last Filter call.
        /// </summary>
        private bool ResourceViewFilter(object obj)
        {
            if (obj is BaseResourceVM bVM)
                return bVM.IsMatch;
            else
                return false;
        }

        /// <summary>
        /// Depth-first search that checks each node before its children and returns the first
        /// folder node for dir, or null.
        /// </summary>
        protected ProjectTreeFolderVM FindFolderVM(ResourceDirectoryEntry dir, IEnumerable<ProjectTreeVM.BaseProjectTreeVM> current)
        {
            foreach (var fld in current)
            {
                if (fld is ProjectTreeFolderVM cast && cast.Resource == dir)
                    return cast;

                var deep = FindFolderVM(dir, fld.Folders);
                if (deep != null)
                    return deep;
            }

            return null;
        }
        /// <summary>
        /// Builds the same descriptor that OnResourceSelectionChanged creates inline for each
        /// selected row, with property edits checked against the project's users manager.
        /// </summary>
        private SIMULTAN.UI.Controls.PropertyEditor.PropertyEditorTypeDescriptor<ResourcePropertyVM> CreatePropertyDescriptor(BaseResourceVM x)
        {
            return new SIMULTAN.UI.Controls.PropertyEditor.PropertyEditorTypeDescriptor<ResourcePropertyVM>(
                                                new ResourcePropertyVM(x.Resource, x.Project, ServiceProvider),
                                                (prop, val) => new ResourcePropertyDescriptor(prop, x.Resource, mainWindowVM.ProjectData.UsersManager));
        }

        #endregion
    }
}
