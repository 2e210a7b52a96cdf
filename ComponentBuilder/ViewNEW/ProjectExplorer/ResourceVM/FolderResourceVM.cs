/*
 * View model for a directory in the project explorer. Renaming asks the project to validate the
 * new name before renaming the entry, and opening moves the explorer tree to this folder. As a
 * drop target, it copies or moves resources dragged within the explorer into itself. It links
 * files dragged from the file system into the folder through Interactions. AcceptsDrop chooses the
 * effects offered to the user, and Drop receives the chosen effect.
 */
using ParameterStructure.Assets;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    public class FolderResourceVM : BaseResourceVM
    {
        public override bool IsFile => false;

        public override string Name
        {
            get => Resource.Name;
            set
            {
                // prevent_name_setter is raised while the error message is open. Any assignment to
                // Name that arrives during that message is ignored instead of being validated and
                // reported again.
                if (!prevent_name_setter)
                {
                    // CanRenameResourceEntry returns both the verdict and the new full name. The
                    // rename below uses that full name, not the raw value typed by the user.
                    var canRename = this.Project.CanRenameResourceEntry(this.Resource, value);
                    if (!canRename.canRename)
                    {
                        prevent_name_setter = true;
                        ServiceProvider.GetService<IMessageService>()?.ShowMessage(
                            msg: Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RENAME_INVALID,
                            buttons: MessageBoxButton.OK,
                            defaultResult: MessageBoxResult.OK,
                            title: Lang.CM_ERROR,
                            type: MessageType.Error);
                        prevent_name_setter = false;
                        // The entry stays unchanged, so the getter still reports the old
                        // Resource.Name.
                        return;
                    }

                    this.Project.RenameResourceEntry(this.Resource, canRename.newFullName);
                }
            }
        }

        public FolderResourceVM(ResourceDirectoryEntry resource, ProjectExplorerVM projectexplorerVM,
            Project.HierarchicalProject project, IServicesProvider serviceProvider) :
            base(resource, projectexplorerVM, project, serviceProvider, false)
        {
            Icon = LocalizationProvider.Instance.ResourceToImageSource("folder_closed_48");
        }

        #region Commands

        protected override void OnOpenCommand()
        {
            // Opening a folder starts no process. It selects this directory in the explorer's
            // tree.
            this.ProjectExplorerVM.SelectTree((ResourceDirectoryEntry)this.Resource);
        }
        protected override bool OnOpenCommand_CanExecute()
        {
            return this.Resource.Exists;
        }

        public override (DragDropEffects effect, bool handled) AcceptsDrop(IDataObject data)
        {
            // Resources dragged inside the explorer arrive as a List<ResourceEntry>.
            if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                List<ResourceEntry> files = (List<ResourceEntry>)data.GetData(typeof(List<ResourceEntry>));
                if (this.Resource is ResourceDirectoryEntry)
                {
                    // When this folder is among the dragged entries, only Copy is offered, so a
                    // folder cannot be moved into itself. In every other case both copy and move
                    // are allowed.
                    if (files.Any(x => x == this.Resource))
                        return (DragDropEffects.Copy, true);
                    else
                        return (DragDropEffects.Copy | DragDropEffects.Move, true);
                }
                else
                    return (DragDropEffects.None, false);
            }
            // Paths dropped from the file system are offered as Link only when at least one of
            // them is not a directory. A drop made up only of directories falls through to None.
            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    if (files.Any(x => !File.GetAttributes(x).HasFlag(FileAttributes.Directory)))
                    {
                        return (DragDropEffects.Link, true);
                    }
                }
            }

            // Any other data is refused with None, but it is still reported as handled.
            return (DragDropEffects.None, true);
        }

        public override void Drop(IDataObject data, DragDropEffects effect)
        {
            // Drop expects AcceptsDrop to have refused any target that is not a folder. Reaching
            // this point with another entry type throws.
            if (!(this.Resource is ResourceDirectoryEntry)) throw new Exception("Cannot move, copy or link a resource to a resource that is not a folder.");

            if (data.GetDataPresent(typeof(List<ResourceEntry>)))
            {
                var entries = data.GetData(typeof(List<ResourceEntry>)) as List<ResourceEntry>;
                if (entries != null)
                {
                    // A move whose selection includes this folder is dropped as a whole, which
                    // matches the Copy-only effect offered in AcceptsDrop.
                    if (entries.Any(x => x == this.Resource) && effect == DragDropEffects.Move) return;

                    foreach (var resource in entries)
                    {
                        // Copy is tested as a flag, so an effect holding both Copy and Move is
                        // handled as a copy. Move and Link must match exactly. For example, Copy |
                        // Move takes this branch and never reaches the Move branch.
                        if (effect.HasFlag(DragDropEffects.Copy))
                        {
                            Console.WriteLine("Copy to Folder");

                            var copyable = this.Project.CanCopyResource(resource, this.Resource as ResourceDirectoryEntry);
                            if (String.IsNullOrEmpty(copyable.message))
                            {
                                Console.WriteLine("Failed to copy resource to the working Directory! Should not happen!!!");
                            }
                            else
                            {
                                // The copy is made on behalf of the current user from the
                                // project's users manager.
                                this.Project.CopyResource(resource, this.Resource as ResourceDirectoryEntry, this.Project.AllProjectDataManagers.UsersManager.CurrentUser);
                            }
                        }
                        else if (effect == DragDropEffects.Move)
                        {
                            Console.WriteLine("Move to Folder");

                            var back = this.Project.CanMoveResourceEntry(resource, this.Resource as ResourceDirectoryEntry);

                            if (!back.moveable && String.IsNullOrEmpty(back.msg))
                            {
                                Console.WriteLine("Failed to move resource to the Folder! Should not happen!!!");
                            }
                            else
                            {
                                this.Project.MoveResourceEntry(resource, this.Resource as ResourceDirectoryEntry, true);
                            }
                        }
                        else if (effect == DragDropEffects.Link)
                        {
                            Console.WriteLine("Link in Folder");
                        }
                    }
                }
            }
            else if (data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    // Directories are filtered out again, so only paths of plain files are linked
                    // into the folder.
                    var folder_paths = files.Where(x => !File.GetAttributes(x).HasFlag(FileAttributes.Directory)).ToArray();

                    // Link
                    if (effect == DragDropEffects.Link)
                    {
                        Console.WriteLine("Link the following files in the folder:");
                        foreach (var path in folder_paths)
                        {
                            Console.WriteLine(path);
                            // Each file is linked on its own, against the folder's current
                            // location on disk.
                            Interactions.TryDropLinkedResourceAndPath(this.ServiceProvider, this.Project, new DirectoryInfo(this.Resource.CurrentFullPath), path);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
