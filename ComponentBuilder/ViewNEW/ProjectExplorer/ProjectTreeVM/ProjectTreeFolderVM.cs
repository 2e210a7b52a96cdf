/*
 * Tree node view model for one resource folder of a hierarchical project. It mirrors the folder's
 * subdirectories as nested child nodes, keeps them in sync through the folder's collection change
 * events, and relays folder property changes to the bound view. Renaming goes through the Name
 * setter, which confirms any extension change and asks the project whether the rename is allowed
 * before performing it. Drag and drop either copies or moves project resource entries into this
 * folder through the project, or links files dropped from disk. Write access compares the current
 * user's role with the folder's writing-access role.
 */
using ParameterStructure.Assets;
using ParameterStructure.Users;
using SIMULTAN.Project;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Debugging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static SIMULTAN.Lang;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ProjectTreeVM
{
    public class ProjectTreeFolderVM : BaseProjectTreeVM
    {
        /// <summary>
        /// The folder entry this node wraps; its Children collection and PropertyChanged event
        /// drive the node's contents.
        /// </summary>
        private ResourceDirectoryEntry directory;
        private Project.HierarchicalProject project;
        /// <summary>
        /// Set while the rename error message is open. Any Name assignment made during that time
        /// returns at once instead of validating again and showing a second message.
        /// </summary>
        private bool prevent_name_setter;

        /// <summary>
        /// Maps folder property names to the view model properties that depend on them. For
        /// example, a change of UserWithWritingAccess on the folder raises IsReadOnly on this node.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ResourceDirectoryEntry.Name), new List<string>() { nameof(Name) } },
            { nameof(ResourceDirectoryEntry.UserWithWritingAccess), new List<string>() { nameof(IsReadOnly) } },
            { nameof(ResourceDirectoryEntry.Visibility), new List<string>() { nameof(IsPublic) } },
        };

        /// <summary>
        /// The Folder Resource of this Folder
        /// </summary>
        public ResourceDirectoryEntry Resource { get { return this.directory; } }

        /// <inheritdoc />
        public override string Name
        {
            get { return this.directory.Name; }
            set
            {
                if (prevent_name_setter) return;

                // Path.GetExtension returns the part from the last dot on. Renaming "a.txt" to
                // "a.csv" compares ".txt" with ".csv" and asks for confirmation, while "a.TXT"
                // matches ".txt" because the comparison ignores case.
                var oldExtension = System.IO.Path.GetExtension(directory.Name);
                var newExtension = System.IO.Path.GetExtension(value);

                bool valueOk = true;
                if (!string.Equals(oldExtension, newExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    var warned = ServiceProvider.GetService<IMessageService>()?.ShowMessage(CM_PROJECTEXPLORER_EXTENSION_CHANGE_CONFIRM,
                          MessageBoxButton.YesNo, MessageBoxResult.Yes, CM_WARNING, MessageType.Warning);
                    // If no message service is registered, warned is null, so an extension change
                    // is rejected without any prompt.
                    valueOk = warned == MessageBoxResult.Yes;
                }

                if (valueOk)
                {
                    // The project decides whether the name is valid, and Item1 holds its verdict.
                    // A rejected name leaves the folder unchanged.
                    var rename = this.Project.CanRenameResourceEntry(this.Resource, value);
                    if (!rename.Item1)
                    {
                        prevent_name_setter = true;
                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(CM_PROJECTEXPLORER_RESOURCE_ERR_RENAME_INVALID,
                           MessageBoxButton.OK, MessageBoxResult.OK, CM_ERROR, MessageType.Error);
                        prevent_name_setter = false;
                        return;
                    }
                    else
                    {
                        // The rename is done by the project. The displayed name updates when the
                        // folder raises PropertyChanged for Name, which Directory_PropertyChanged
                        // relays.
                        this.Project.RenameResourceEntry(this.Resource, value);
                    }
                }
            }
        }

        /// <summary>
        /// Removed the Folder from the project
        /// </summary>
        public ICommand RemoveFolderCommand { get { return this.ControlVM.RemoveFolderCommand; } }

        /// <inheritdoc />
        public override bool IsReadOnly
        {
            get
            {
                // Without a users manager or a current user, the folder is treated as read-only.
                if (project.AllProjectDataManagers.UsersManager == null) return true;
                if (this.project.AllProjectDataManagers.UsersManager.CurrentUser == null) return true;
                // The folder is writable when the user's role equals the folder's writing-access
                // role, or when the user is a Lead.
                return this.directory.UserWithWritingAccess != this.project.AllProjectDataManagers.UsersManager.CurrentUser.Role
                    && this.project.AllProjectDataManagers.UsersManager.CurrentUser.Role != UserRole.Lead;
            }
        }

        /// <summary>
        /// Edit command
        /// </summary>
        public ICommand EditCommand { get; private set; }

        /// <inheritdoc />
        public override bool IsPublic { get { return this.Resource.Visibility == ParameterStructure.Component.ComponentVisibility.Public; } }

        /// <summary>
        /// Constructs a new folder tree entry
        /// </summary>
        /// <param name="directory">The resource that is described by this element of the Tree</param>
        /// <param name="project">The project which contains this folder tree entry</param>
        /// <param name="controlVM">The VM of the project explorer control</param>
        /// <param name="parent">The parents of this folder tree entry (Dirs and the project)</param>
        /// <param name="serviceProvider">The service provider used to create this element</param>
        public ProjectTreeFolderVM(ResourceDirectoryEntry directory, Project.HierarchicalProject project,
            ProjectExplorerVM controlVM, BaseProjectTreeVM parent, IServicesProvider serviceProvider) : base(controlVM, parent, serviceProvider)
        {
            this.directory = directory;
            this.project = project;

            // Only subdirectories become child nodes; files are not represented as nodes. Each
            // child builds its own children, so the whole subtree is created together with this
            // node.
            foreach (var subFolder in directory.Children.Where(x => x is ResourceDirectoryEntry))
                this.Folders.Add(new ProjectTreeFolderVM((ResourceDirectoryEntry)subFolder, project, controlVM, this, this.ServiceProvider));

            // The warning state is computed once here from the children's Exists flags and is not
            // recomputed by the collection handler.
            var warning = directory.Children.Any(x => !x.Exists);
            if (warning)
            {
                WarningText = CM_PROJECTEXPLORER_MISSING_CHILD;
            }
            this.HasWarnings = warning;
            // In debug mode the resource key is appended to WarningText even when HasWarnings is
            // false.
            if (DebuggingManager.Instance.ShowDebugInfo) WarningText += string.Format("\n[ID = {0}]", this.Resource.Key);

            //Register to Collection update
            directory.Children.CollectionChanged += Children_CollectionChanged;
            directory.PropertyChanged += Directory_PropertyChanged;

            // The edit command is enabled exactly when the folder is not read-only.
            this.EditCommand = new LCommand(x => OnEditCommand(), x => OnEditCommand_CanExecute());
        }


        private void Directory_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out var translated))
            {
                translated.ForEach(x => this.NotifyPropertyChanged(x));
            }

            // A name change can move this node within its siblings, so the parent node is asked to
            // re-sort.
            if (e.PropertyName == nameof(ResourceEntry.Name))
                this.ParentVM.SortingChanged();
        }

        /// <summary>
        /// Reacts to a collection changed event of the linked folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove create or dispose nodes for directory entries only. Any other action,
            // including Reset, Replace or Move, throws.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        if (item is ResourceDirectoryEntry res)
                        {
                            this.Folders.Add(new ProjectTreeFolderVM(res, this.project, this.ControlVM, this, this.ServiceProvider));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        // The node is matched by reference to the removed folder entry. The
                        // removed node is disposed, which detaches it from its folder's collection
                        // events.
                        if (item is ResourceDirectoryEntry dir
                            && this.Folders.RemoveFirst(x => x is ProjectTreeFolderVM && ((ProjectTreeFolderVM)x).Resource == dir, out BaseProjectTreeVM removed))
                        {
                            removed.Dispose();
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException("Operation not implemented. Call 911 or JD");
            }
        }

        /// <inheritdoc />
        public override IEnumerable<ResourceEntry> Resources
        {
            get { return this.directory.Children; }
        }

        /// <inheritdoc />
        public override Project.HierarchicalProject Project
        {
            get { return this.project; }
        }

        /// <inheritdoc />
        public override DirectoryInfo Directory
        {
            // A new DirectoryInfo is built on each access from the folder's current full path, so
            // it follows renames and moves.
            get { return new DirectoryInfo(this.Resource.CurrentFullPath); }
        }

        /// <inheritdoc />
        public override bool IsResourceContainer { get { return true; } }


        /// <inheritdoc />
        protected override void Dispose(bool isDisposing)
        {
            // The IsDisposed guard ensures the unsubscribe and the disposal of children happen
            // only once.
            if (!this.IsDisposed)
            {
                //unregister collection changed
                this.directory.Children.CollectionChanged -= Children_CollectionChanged;

                // Each child disposes its own children in turn, so the whole subtree is released.
                foreach (var folder in this.Folders) folder.Dispose();
            }

            base.Dispose(isDisposing);
        }

        /// <inheritdoc />
        public override DragDropEffects AcceptsDrop(IDataObject data)
        {
            // Internal drags carry a List<ResourceEntry> and may be copied or moved. An external
            // file drop is offered as a link only if at least one dropped path is a file rather
            // than a directory.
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
            if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                var dragged_items = data.GetData(typeof(List<ResourceEntry>)) as List<ResourceEntry>;

                if (dragged_items != null)
                {
                    foreach (var item in dragged_items)
                    {
                        // Copy wins whenever its flag is set, even when combined with other flags.
                        // Move and Link are tested as exact values only.
                        if (effect.HasFlag(DragDropEffects.Copy))
                        {
                            Console.WriteLine("Copy to outlined Folder");
                            if (string.IsNullOrEmpty(this.project.CanCopyResource(item, this.Resource).Item2)) Console.WriteLine("Failed to copy resource to the outlined Folder! Should not happen!!!");
                            else this.project.CopyResource(item, this.Resource, this.project.AllProjectDataManagers.UsersManager.CurrentUser);
                        }
                        else if (effect == DragDropEffects.Move)
                        {
                            Console.WriteLine("Move to outlined Folder");

                            var move_result = this.project.CanMoveResourceEntry(item, this.Resource);
                            if (!move_result.Item1 && string.IsNullOrEmpty(move_result.Item2)) Console.WriteLine("Failed to move resource to the outlined Folder! Should not happen!!!");
                            else this.project.MoveResourceEntry(item, this.Resource);
                        }
                        else if (effect == DragDropEffects.Link)
                        {
                            Console.WriteLine("Link in outlined Folder");
                        }
                    }
                }
            }
            else if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var dropped_items = data.GetData(DataFormats.FileDrop) as string[];

                if (dropped_items != null)
                {
                    // Dropped directories are skipped. Each remaining file is passed to
                    // Interactions.TryDropLinkedResourceAndPath with this folder's directory as
                    // the target.
                    var files = dropped_items.Where(x => !File.GetAttributes(x).HasFlag(FileAttributes.Directory)).ToArray();

                    // Only the Link effect, which is the one AcceptsDrop offers for file drops,
                    // does anything here.
                    if (effect == DragDropEffects.Link)
                    {
                        Console.WriteLine("Link the following files in the outlined folder:");

                        foreach (var file in files)
                        {
                            Console.WriteLine(file);
                            Interactions.TryDropLinkedResourceAndPath(this.ServiceProvider, this.Project, this.Directory, file);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Is called when the edit of the view is triggered
        /// </summary>
        private void OnEditCommand()
        {
            // The read-only check is repeated, so a direct call has no effect if the folder became
            // read-only after CanExecute was last evaluated.
            if (this.OnEditCommand_CanExecute())
            {
                this.IsEditing = true;
            }
        }
        /// <summary>
        /// Does the edit command has enough data
        /// </summary>
        private bool OnEditCommand_CanExecute()
        {
            return !this.IsReadOnly;
        }
    }
}
