/*
 * Tree node view model for a whole hierarchical project. Its child nodes are a component list node
 * (only when it has a parent node), one folder node per top-level resource directory, and one
 * nested project node per child project. It keeps these nodes in sync with the asset manager's
 * resources and the project's Children collection. The node is read-only and its Name cannot be
 * set. Its commands detach a child project from its parent, or close the parent and open the child
 * in its place. Drag and drop copies or moves resource entries to the project's top level, or
 * links dropped files into the project's unpack folder.
 */
using ParameterStructure.Assets;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static SIMULTAN.Lang;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM
{
    public class ProjectTreeProjectVM : BaseProjectTreeVM
    {
        private Project.HierarchicalProject project;

        /// <inheritdoc />
        public override Project.HierarchicalProject Project
        {
            get { return this.project; }
        }

        /// <summary>
        /// The AssetManager
        /// </summary>
        public AssetManager AssetManager { get { return this.Project.AllProjectDataManagers.AssetManager; } }

        /// <summary>
        /// The name of the associated project
        /// </summary>
        public override string Name
        {
            get { return this.Project.Name; }
            // The setter is empty, so editing the name in the tree has no effect on the project.
            set {  }
        }

        /// <inheritdoc />
        public override IEnumerable<ResourceEntry> Resources
        {
            get { return this.Project.AllProjectDataManagers.AssetManager.Resources; }
        }

        /// <inheritdoc />
        public override DirectoryInfo Directory
        {
            // The unpack folder is the directory that dropped files are linked into.
            get { return this.Project.ProjectUnpackFolder; }
        }

        /// <inheritdoc />
        public override bool IsReadOnly { get { return true; } }

        /// <inheritdoc />
        public override bool IsResourceContainer { get { return true; } }

        /// <summary>
        /// The command to close this project as child project
        /// </summary>
        public ICommand RemoveAsChildProjectCommand { get; private set; }

        /// <summary>
        /// The command to switch the child project with the parent project
        /// </summary>
        public ICommand OpenAsChildProjectCommand { get; private set; }

        /// <summary>
        /// Constructs a new ProjectTreeProjectVM
        /// </summary>
        /// <param name="project">The project which this tree entry represents</param>
        /// <param name="controlVM">The ViewModell of the project explorer control</param>
        /// <param name="parentVM">The parent of this entry (project explorer or a parent project or null if this is the active project)</param>
        /// <param name="serviceProvider">The service provider used for searching for services like the message service</param>
        public ProjectTreeProjectVM(Project.HierarchicalProject project,
            ProjectExplorerVM controlVM, BaseProjectTreeVM parentVM, IServicesProvider serviceProvider) : base (controlVM, parentVM, serviceProvider)
        {
            this.project = project;

            // This subscription, and the one on the asset manager's resources, are removed again
            // in Dispose.
            this.project.Children.CollectionChanged += ProjectChildren_CollectionChanged;

            this.RemoveAsChildProjectCommand = new LCommand(x => this.OnRemoveAsChildProjectCommand(), x => this.OnRemoveAsChildProjectCommand_CanExecute());
            this.OpenAsChildProjectCommand = new LCommand(x => OnOpenAsChildProjectCommand(), x => OnOpenAsChildProjectCommand_CanExecute());

            // A component list node is added only when there is a parent node, so a root project
            // node (parentVM null) has none. When a node has one, it comes first in Folders.
            if (parentVM != null)
                this.Folders.Add(new ProjectTreeComponentListVM(project, controlVM, this, serviceProvider));

            // Only directory entries among the top-level resources become folder nodes, and each
            // builds its own subtree.
            foreach (var subFolder in this.project.AllProjectDataManagers.AssetManager.Resources.Where(x => x is ResourceDirectoryEntry))
                this.Folders.Add(new ProjectTreeFolderVM((ResourceDirectoryEntry)subFolder, project, controlVM, this, serviceProvider));

            // Each child project is wrapped recursively with this node as its parent. Because that
            // parent is non-null, every child project node gets a component list node.
            foreach (var subFolder in project.Children)
            {
                this.Folders.Add(new ProjectTreeProjectVM(subFolder, controlVM, this, this.ServiceProvider));
            }

            //Register to collection updates
            ((INotifyCollectionChanged)this.project.AllProjectDataManagers.AssetManager.Resources).CollectionChanged += Resources_CollectionChanged;

            // The warning is computed once, from the top-level resources' Exists flags only.
            var warning = this.project.AllProjectDataManagers.AssetManager.Resources.Any(x => !x.Exists);
            if (warning)
            {
                WarningText = CM_PROJECTEXPLORER_MISSING_CHILD;
            }
            this.HasWarnings = warning;

            // Project nodes start expanded, so their folders are visible immediately.
            this.IsExpanded = true;
        }

        /// <summary>
        /// Reacts to a collection changed event of the subproject collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Child project nodes are matched by GlobalID rather than by reference. Reset disposes
            // and removes every child node, including the component list and folder nodes. Any
            // other action throws.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        if (item is Project.HierarchicalProject subProject)
                        {
                            this.Folders.Add(new ProjectTreeProjectVM(subProject, this.ControlVM, this, this.ServiceProvider));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        if (item is Project.HierarchicalProject project && this.Folders.RemoveFirst(
                            x => x is ProjectTreeProjectVM
                            && ((ProjectTreeProjectVM)x).project.GlobalID == project.GlobalID, out var removed))
                        {
                            removed.Dispose();
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.Folders.ForEach(x => x.Dispose());
                    this.Folders.Clear();
                    break;
                default:
                    throw new NotImplementedException("Operation not implemented. Call 911 or KM");
            }
        }

        /// <summary>
        /// Reacts to a collection changed event of the AssetManager resources
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Resources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only directory entries get nodes, and new ones are appended at the end of Folders.
            // As in the project handler, Reset disposes and removes every child node, not only
            // folder nodes.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        if (item is ResourceDirectoryEntry res)
                        {
                            this.Folders.Add(new ProjectTreeFolderVM(res,
                                this.project, this.ControlVM, this, this.ServiceProvider));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        if (item is ResourceDirectoryEntry dir && this.Folders.RemoveFirst(
                            x => x is ProjectTreeFolderVM
                            && ((ProjectTreeFolderVM)x).Resource == dir, out BaseProjectTreeVM removed))
                        {
                            removed.Dispose();
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.Folders.ForEach(x => x.Dispose());
                    this.Folders.Clear();
                    break;
                default:
                    throw new NotImplementedException("Operation not implemented. Call 911 or JD");
            }
        }

        /// <summary>
        /// Is called when the component builder should remove this project as child project
        /// </summary>
        private void OnRemoveAsChildProjectCommand()
        {
            // Removal needs the parent node's project to be among this project's ParentProjects,
            // plus a Yes from the user. Without a message service, result is null and nothing is
            // removed.
            var parentUI = this.ParentVM?.Project;
            if (parentUI != null && project != null && project.ParentProjects.Any(x => x.GlobalID == parentUI.GlobalID))
            {
                var result = this.ServiceProvider.GetService<IMessageService>()?.ShowMessage(
                    CM_PROJECTEXPLORER_CHILD_DELETE_CONFIRM,
                    MessageBoxButton.YesNo, MessageBoxResult.Yes,
                    CM_WARNING, MessageType.Warning);

                if (result == MessageBoxResult.Yes)
                    parentUI.RemoveChildProject(this.project);
            }
        }
        /// <summary>
        /// Can the command RemoveAsChildProjectCommand be executed
        /// </summary>
        private bool OnRemoveAsChildProjectCommand_CanExecute()
        {
            // The command is enabled only for a loaded project that has at least one parent
            // project.
            return project.IsLoaded && this.project.ParentProjects.Count > 0;
        }

        /// <summary>
        /// Is called when the command OpenAsChildProjectCommand is Executed
        /// </summary>
        private void OnOpenAsChildProjectCommand()
        {
            // The cast relies on CanExecute, which requires the parent node to be a
            // ProjectTreeProjectVM.
            Console.WriteLine("Closing parent project {0}...", (this.ParentVM as ProjectTreeProjectVM).Project.Name);
            // If closing the current project is aborted, the child project is not opened.
            if (!this.ControlVM.CloseProject())
            {
                Console.WriteLine("Could not close parent project!");
                return; //Closing aborted
            }

            Console.WriteLine("Opening child project {0}...", Project.Name);
            this.ControlVM.OpenProject(this.Project);
        }
        /// <summary>
        /// Can the command OpenAsChildProjectCommand be executed
        /// </summary>
        private bool OnOpenAsChildProjectCommand_CanExecute()
        {
            return this.ParentVM != null && this.ParentVM is ProjectTreeProjectVM;
        }

        protected override void Dispose(bool isDisposing)
        {
            // Both collection handlers are unsubscribed, and each child node is disposed, only on
            // the first call.
            if (!this.IsDisposed)
            {
                this.project.Children.CollectionChanged -= ProjectChildren_CollectionChanged;
                ((INotifyCollectionChanged)this.project.AllProjectDataManagers.AssetManager.Resources).CollectionChanged -= Resources_CollectionChanged;

                foreach(var child in this.Folders)
                {
                    child.Dispose();
                }
            }

            base.Dispose(isDisposing);
        }

        /// <inheritdoc />
        public override DragDropEffects AcceptsDrop(IDataObject data)
        {
            // This follows the same rules as the folder node: internal drags may be copied or
            // moved, and external drops are linked when they contain at least one file.
            if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                return DragDropEffects.Copy | DragDropEffects.Move;
            }
            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var dropped_items = data.GetData(DataFormats.FileDrop) as string[];
                if (dropped_items != null)
                {
                    if (dropped_items.Any(x => !File.GetAttributes(x).HasFlag(FileAttributes.Directory)))
                    {
                        return DragDropEffects.Link;
                    }
                }
            }

            return DragDropEffects.None;
        }


        /// <inheritdoc />
        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Copies and moves pass null as the target folder, which the log messages call the
            // working directory, meaning the project's top level.
            if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                var dragged_items = data.GetData(typeof(List<ResourceEntry>)) as List<ResourceEntry>;

                if (dragged_items != null)
                {
                    foreach (var item in dragged_items)
                    {
                        if (effect.HasFlag(DragDropEffects.Copy))
                        {
                            Console.WriteLine("Copy to working Directory");
                            if (string.IsNullOrEmpty(this.project.CanCopyResource(item, null).Item2)) Console.WriteLine("Failed to copy resource to the working Directory! Should not happen!!!");
                            else this.project.CopyResource(item, null, this.project.AllProjectDataManagers.UsersManager.CurrentUser);
                        }
                        else if (effect == DragDropEffects.Move)
                        {
                            Console.WriteLine("Move to working Directory");
                            var move_result = this.project.CanMoveResourceEntry(item, null);
                            if (!move_result.Item1 && string.IsNullOrEmpty(move_result.Item2)) Console.WriteLine("Failed to move resource to the working Directory! Should not happen!!!");
                            else this.project.MoveResourceEntry(item, null);
                        }
                        else if (effect == DragDropEffects.Link)
                        {
                            Console.WriteLine("Link in working Directory");
                        }
                    }
                }
            }
            else if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var dropped_items = data.GetData(DataFormats.FileDrop) as string[];

                if (dropped_items != null)
                {
                    // Dropped directories are skipped. Each file is linked with the project's
                    // unpack folder as the target directory.
                    var files = dropped_items.Where(x => !File.GetAttributes(x).HasFlag(FileAttributes.Directory)).ToArray();

                    if (effect == DragDropEffects.Link)
                    {
                        foreach (var file in files)
                        {
                            Interactions.TryDropLinkedResourceAndPath(this.ServiceProvider, this.Project, this.Directory, file);
                        }
                    }
                }
            }
        }
    }
}
