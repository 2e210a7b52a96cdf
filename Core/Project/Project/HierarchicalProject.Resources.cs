using GeometryViewer.IO;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using ParameterStructure.Assets;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN.Project.ManagedData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SIMULTAN.Project
{
    public static partial class Project
    {
        public abstract partial class HierarchicalProject
        {
            #region Queries

            /// <summary>
            /// Checks whether a file can be linked as resource (it has to lie below one of the link folders and outside of the
            /// project's folder)
            /// </summary>
            /// <returns>The reasons why it cannot be linked, <see cref="ResourceLocationError.None"/> when it can</returns>
            public ResourceLocationError CanLinkAsResource(FileInfo file)
            {
                return this.AllProjectDataManagers.AssetManager.CanLinkAsResource(file);
            }

            /// <summary>
            /// Checks whether a resource can get a new name
            /// </summary>
            /// <param name="entry">The resource</param>
            /// <param name="newName">The new name, or a path ending in the new name</param>
            /// <param name="fullPath">True to get the full path of the renamed resource, false to get its name</param>
            /// <returns>Whether the name is admissible (valid, unique among the siblings and not the name of a file the project
            /// writes itself), and the full path or name of the resource after renaming</returns>
            public (bool canRename, string newFullName) CanRenameResourceEntry(ResourceEntry entry, string newName, bool fullPath = true)
            {
                if (entry == null || string.IsNullOrEmpty(newName))
                    return (false, string.Empty);

                var name = Path.GetFileName(newName);
                bool can = this.AllProjectDataManagers.AssetManager.CanRenameResourceEntry(entry, name) &&
                    (entry.Parent != null || !this.ManagedFiles.IsManagedFileName(name));
                if (!can)
                    return (false, string.Empty);

                return (true, fullPath ? Path.Combine(this.FolderOf(entry.Parent).FullName, name) : name);
            }

            /// <summary>
            /// Checks whether a resource can be copied into a folder
            /// </summary>
            /// <param name="entry">The resource (of this or another project)</param>
            /// <param name="target">The target folder; null for the top folder of the project</param>
            /// <returns>Whether it can be copied, and the name the copy gets (empty when it cannot be copied)</returns>
            public (bool copyable, string message) CanCopyResource(ResourceEntry entry, ResourceDirectoryEntry target)
            {
                if (entry == null || !entry.Exists && !(entry is LinkedResourceFileEntry))
                    return (false, string.Empty);
                if (target != null && target.Manager != this.AllProjectDataManagers.AssetManager)
                    return (false, string.Empty);
                if (entry is ResourceDirectoryEntry dir && IsSameOrBelow(target, dir))
                    return (false, string.Empty);

                return (true, this.FreeName(entry.Name, target, entry is ResourceDirectoryEntry));
            }

            /// <summary>
            /// Checks whether a resource can be moved into a folder
            /// </summary>
            /// <param name="entry">The resource</param>
            /// <param name="target">The target folder; null for the top folder of the project</param>
            /// <returns>(true, empty) when it can be moved as it is; (false, new name) when an entry of the same name is in the
            /// target folder, so that it can only be moved under the new name; (false, empty) when it cannot be moved</returns>
            public (bool moveable, string msg) CanMoveResourceEntry(ResourceEntry entry, ResourceDirectoryEntry target)
            {
                var assets = this.AllProjectDataManagers.AssetManager;
                if (entry == null || entry.Manager != assets || target != null && target.Manager != assets)
                    return (false, string.Empty);
                if (entry.Parent == target)
                    return (false, string.Empty);
                if (entry is ResourceDirectoryEntry dir && IsSameOrBelow(target, dir))
                    return (false, string.Empty);

                var name = this.FreeName(entry.Name, target, entry is ResourceDirectoryEntry);
                if (name == entry.Name)
                    return (true, string.Empty);
                return (false, name);
            }

            #endregion

            #region Changes

            /// <summary>
            /// Renames a resource (and its file or folder)
            /// </summary>
            /// <param name="entry">The resource</param>
            /// <param name="newName">The new name, or a path ending in the new name (see <see cref="CanRenameResourceEntry"/>)</param>
            /// <param name="fullPath">Kept for symmetry with <see cref="CanRenameResourceEntry"/>; both a name and a path are
            /// accepted</param>
            public void RenameResourceEntry(ResourceEntry entry, string newName, bool fullPath = true)
            {
                if (!this.CanRenameResourceEntry(entry, newName, fullPath).canRename)
                    throw new ArgumentException("The resource cannot get this name", nameof(newName));

                this.AllProjectDataManagers.AssetManager.RenameResourceEntry(entry, Path.GetFileName(newName));
                this.OnResourcesChanged();
            }

            /// <summary>
            /// Moves a resource (and its file or folder) into a folder
            /// </summary>
            /// <param name="entry">The resource</param>
            /// <param name="target">The target folder; null for the top folder of the project</param>
            /// <param name="renameOnClash">True to rename the resource when the target folder holds an entry of the same name</param>
            public void MoveResourceEntry(ResourceEntry entry, ResourceDirectoryEntry target, bool renameOnClash = true)
            {
                var (moveable, newName) = this.CanMoveResourceEntry(entry, target);
                if (!moveable)
                {
                    if (string.IsNullOrEmpty(newName) || !renameOnClash)
                        throw new ArgumentException("The resource cannot be moved into this folder", nameof(target));
                    this.AllProjectDataManagers.AssetManager.RenameResourceEntry(entry, newName);
                }

                this.AllProjectDataManagers.AssetManager.MoveResourceEntry(entry, target);
                this.OnResourcesChanged();
            }

            /// <summary>
            /// Copies a resource into a folder. Files and folders are copied on disk; a linked file gets a new link to the same file.
            /// </summary>
            /// <param name="entry">The resource (of this or another project)</param>
            /// <param name="target">The target folder; null for the top folder of the project</param>
            /// <param name="user">The user who may change the copy (null: the role of the project's data managers)</param>
            public ResourceEntry CopyResource(ResourceEntry entry, ResourceDirectoryEntry target, User user)
            {
                var (copyable, name) = this.CanCopyResource(entry, target);
                if (!copyable)
                    throw new ArgumentException("The resource cannot be copied into this folder", nameof(entry));

                var copy = this.CopyInto(entry, target, name, user != null ? user.Role : this.AllProjectDataManagers.UserRole);
                this.OnResourcesChanged();
                return copy;
            }

            /// <summary>
            /// Copies a file into a folder of the project and adds it as contained resource
            /// </summary>
            /// <param name="targetFolder">The folder (the project's folder or one of its resource folders)</param>
            public ResourceEntry CopyResourceAsContainedFileEntry(FileInfo file, DirectoryInfo targetFolder)
            {
                if (file == null)
                    throw new ArgumentNullException(nameof(file));
                if (!file.Exists)
                    throw new FileNotFoundException("The file does not exist", file.FullName);

                var parent = this.DirectoryEntryOf(targetFolder);
                var name = this.FreeName(file.Name, parent, false);
                var path = Path.Combine(this.FolderOf(parent).FullName, name);
                File.Copy(file.FullName, path);

                var entry = this.AllProjectDataManagers.AssetManager.AddContainedResourceFile(new FileInfo(path), parent, this.CurrentRole);
                this.OnResourcesChanged();
                return entry;
            }

            /// <summary>
            /// Creates a resource folder
            /// </summary>
            /// <param name="name">The name of the folder (made unique among its siblings)</param>
            /// <param name="targetFolder">The parent folder (the project's folder or one of its resource folders)</param>
            public ResourceEntry CreateResourceDirIn(string name, DirectoryInfo targetFolder)
            {
                var parent = this.DirectoryEntryOf(targetFolder);
                var entry = this.AllProjectDataManagers.AssetManager.AddResourceDirectory(this.FreeName(name, parent, true), parent, this.CurrentRole);
                this.OnResourcesChanged();
                return entry;
            }

            /// <summary>
            /// Links a file as resource
            /// </summary>
            /// <param name="file">The file (below a link folder, see <see cref="CanLinkAsResource(FileInfo)"/>)</param>
            /// <param name="targetFolder">The folder the resource is shown in (the project's folder or one of its resource folders)</param>
            /// <param name="allowDuplicates">False to refuse the link when the folder already holds an entry of the same name;
            /// true to link under a unique name then</param>
            /// <returns>The new resource (null when refused) and whether an entry of the same name was found</returns>
            public (ResourceEntry, bool) LinkResourceFile(FileInfo file, DirectoryInfo targetFolder, bool allowDuplicates)
            {
                if (file == null)
                    throw new ArgumentNullException(nameof(file));

                var parent = this.DirectoryEntryOf(targetFolder);
                var name = this.FreeName(file.Name, parent, false);
                bool duplicate = name != file.Name;
                if (duplicate && !allowDuplicates)
                    return (null, true);

                var entry = this.AllProjectDataManagers.AssetManager.AddLinkedResourceFile(name, this.LinkRelativePath(file), parent, this.CurrentRole);
                this.OnResourcesChanged();
                return (entry, duplicate);
            }

            /// <summary>
            /// Lets a linked resource point to another file
            /// </summary>
            /// <param name="entry">The linked resource</param>
            /// <param name="file">The new file (below a link folder)</param>
            /// <param name="allowDuplicates">False to refuse when another resource in the same folder links to that file</param>
            /// <returns>True when refused because of such a duplicate, false when the link was changed</returns>
            public bool ReplaceLinkedResource(LinkedResourceFileEntry entry, FileInfo file, bool allowDuplicates)
            {
                if (entry == null)
                    throw new ArgumentNullException(nameof(entry));
                if (file == null)
                    throw new ArgumentNullException(nameof(file));

                var siblings = entry.Parent == null ? (IEnumerable<ResourceEntry>)this.AllProjectDataManagers.AssetManager.Resources : entry.Parent.Children;
                bool duplicate = siblings.OfType<LinkedResourceFileEntry>().Any(x => x != entry &&
                    string.Equals(x.CurrentFullPath, file.FullName, StringComparison.InvariantCultureIgnoreCase));
                if (duplicate && !allowDuplicates)
                    return true;

                this.AllProjectDataManagers.AssetManager.ReplaceLinkedResourceFile(entry, file);
                this.OnResourcesChanged();
                return false;
            }

            /// <summary>
            /// Turns a linked resource into a contained one: the file is copied into the project, the resource keeps its key
            /// and its assets
            /// </summary>
            /// <param name="entry">The linked resource</param>
            public ContainedResourceFileEntry LinkedToContained(LinkedResourceFileEntry entry)
            {
                if (entry == null)
                    throw new ArgumentNullException(nameof(entry));
                var source = new FileInfo(entry.CurrentFullPath);
                if (!source.Exists)
                    throw new FileNotFoundException("The linked file does not exist", entry.CurrentFullPath);

                var parent = entry.Parent;
                var target = ProjectUtils.FileUtils.CreateUniqueFileCopyPath(this.FolderOf(parent), source);
                File.Copy(source.FullName, target.FullName);

                var result = (ContainedResourceFileEntry)this.ReplaceEntry(entry, () =>
                    this.AllProjectDataManagers.AssetManager.AddContainedResourceFile(target, parent, entry.UserWithWritingAccess, entry.Key));
                this.OnResourcesChanged();
                return result;
            }

            /// <summary>
            /// Turns a contained resource into a linked one: the file is moved into a folder below a link folder, the resource
            /// keeps its key and its assets
            /// </summary>
            /// <param name="entry">The contained resource</param>
            /// <param name="targetFolder">The folder the file is moved to (below a link folder)</param>
            public LinkedResourceFileEntry ContainedToLinked(ContainedResourceFileEntry entry, DirectoryInfo targetFolder)
            {
                if (entry == null)
                    throw new ArgumentNullException(nameof(entry));
                if (targetFolder == null)
                    throw new ArgumentNullException(nameof(targetFolder));

                var source = new FileInfo(entry.CurrentFullPath);
                var target = ProjectUtils.FileUtils.CreateUniqueFileCopyPath(targetFolder, source);
                var relativePath = this.LinkRelativePath(target);
                var parent = entry.Parent;

                File.Move(source.FullName, target.FullName);
                var result = (LinkedResourceFileEntry)this.ReplaceEntry(entry, () =>
                    this.AllProjectDataManagers.AssetManager.AddLinkedResourceFile(entry.Name, relativePath, parent, entry.UserWithWritingAccess, entry.Key));
                this.OnResourcesChanged();
                return result;
            }

            /// <summary>
            /// Removes a resource from the project and deletes its file or folder when it is contained in the project
            /// </summary>
            /// <param name="entry">The resource</param>
            /// <returns>found: whether the resource belongs to the project; deleted: whether it was removed (false when its file
            /// is open and cannot be deleted)</returns>
            public (bool found, bool deleted) DeleteResource(ResourceEntry entry)
            {
                var assets = this.AllProjectDataManagers.AssetManager;
                if (entry == null || entry.Manager != assets)
                    return (false, false);

                var files = new List<ResourceEntry> { entry };
                if (entry is ResourceDirectoryEntry dir)
                    files.AddRange(assets.GetAllResources().Where(x => IsSameOrBelow(x.Parent, dir)));
                if (files.OfType<ResourceFileEntry>().Any(this.IsFileOpen))
                    return (true, false);

                var refs = this.DetachAssets(files);
                try
                {
                    assets.RemoveResourceEntry(entry, true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    refs.ForEach(x => x.c.ReferencedAssets.Add(x.a));
                    return (true, false);
                }
                this.OnResourcesChanged();
                return (true, true);
            }

            /// <summary>
            /// Creates an empty geometry file and adds it as contained resource
            /// </summary>
            /// <param name="targetFolder">The folder (the project's folder or one of its resource folders)</param>
            /// <param name="name">The file name (made unique; the geometry extension is added when missing)</param>
            /// <param name="services">The services of the program (creating the file needs none of them)</param>
            public ResourceEntry AddEmptyGeometryResource(DirectoryInfo targetFolder, string name, IServiceProvider services)
            {
                var file = this.NewResourceFile(targetFolder, name, ManagedFileCollection.FILE_EXT_GEOMETRY);
                var data = new GeometryModelData(this.AllProjectDataManagers.GeometryCommunicator);
                data.Layers.Add(new Layer(data, "0"));
                var model = new GeometryModel(Guid.NewGuid(), Path.GetFileNameWithoutExtension(file.Name), file, OperationPermission.DefaultWallModelPermissions, data);
                if (!SimGeoIO.Save(model, file, SimGeoIO.WriteMode.NoSaveModel))
                    throw new IOException(string.Format("The geometry file \"{0}\" could not be written", file.FullName));

                return this.AddNewResourceFile(file, targetFolder);
            }

            /// <summary>
            /// Creates an empty site planner file and adds it as contained resource
            /// </summary>
            /// <param name="targetFolder">The folder (the project's folder or one of its resource folders)</param>
            /// <param name="name">The file name (made unique; the site planner extension is added when missing)</param>
            public ResourceEntry AddEmptySitePlannerResource(DirectoryInfo targetFolder, string name)
            {
                var file = this.NewResourceFile(targetFolder, name, ManagedFileCollection.FILE_EXT_SITEPLANNER);
                var entry = this.AddNewResourceFile(file, targetFolder);
                var manager = this.AllProjectDataManagers.SitePlannerManager;
                manager.SaveSitePlannerProject(manager.AddSitePlannerProject(entry));
                return entry;
            }

            /// <summary>
            /// Creates an empty geo map file and adds it as contained resource
            /// </summary>
            /// <param name="targetFolder">The folder (the project's folder or one of its resource folders)</param>
            /// <param name="name">The file name (made unique; the geo map extension is added when missing)</param>
            public ResourceEntry AddEmptyGeoMapResource(DirectoryInfo targetFolder, string name)
            {
                var file = this.NewResourceFile(targetFolder, name, ManagedFileCollection.FILE_EXT_GEOMAP);
                var entry = this.AddNewResourceFile(file, targetFolder);
                var manager = this.AllProjectDataManagers.SitePlannerManager;
                manager.SaveGeoMap(manager.AddGeoMap(entry));
                return entry;
            }

            #endregion

            #region Helpers

            /// <summary>
            /// The role that gets writing access to new resources: the role of the logged-in user, or the role the data managers
            /// were created for
            /// </summary>
            private ComponentManagerType CurrentRole =>
                this.AllProjectDataManagers.UsersManager.CurrentUser?.Role ?? this.AllProjectDataManagers.UserRole;

            /// <summary>
            /// Called after every change of the resources: the managed resource files follow the change
            /// </summary>
            private void OnResourcesChanged()
            {
                this.ContainsUnsavedChanges = true;
                if (this.IsOpened)
                    this.ManagedFiles.SyncResourceFiles();
            }

            private bool IsFileOpen(ResourceFileEntry entry)
            {
                var managed = this.ManagedFiles.GeometryEntries.FirstOrDefault(x => x.Resource == entry);
                if (managed != null)
                {
                    var store = managed.DataManager.ModelStore;
                    return store != null && store.TryGetGeometryModel(managed.File, out var model, false);
                }
                if (this.ManagedFiles.SitePlannerEntries.Any(x => x.Resource == entry) || this.ManagedFiles.GeoMapEntries.Any(x => x.Resource == entry))
                    return this.AllProjectDataManagers.SitePlannerManager.IsFileOpen(entry);
                return false;
            }

            private DirectoryInfo FolderOf(ResourceDirectoryEntry directory)
            {
                return directory == null ? this.ProjectUnpackFolder : new DirectoryInfo(directory.CurrentFullPath);
            }

            /// <summary>
            /// The resource folder that stands for a folder on disk (null for the project's own folder)
            /// </summary>
            private ResourceDirectoryEntry DirectoryEntryOf(DirectoryInfo folder)
            {
                if (folder == null || ResourcePathCollection.SamePath(folder.FullName, this.ProjectUnpackFolder.FullName))
                    return null;

                var entry = this.AllProjectDataManagers.AssetManager.GetAllResources().OfType<ResourceDirectoryEntry>()
                    .FirstOrDefault(x => ResourcePathCollection.SamePath(x.CurrentFullPath, folder.FullName));
                if (entry == null)
                    throw new ArgumentException(string.Format("\"{0}\" is no folder of the project", folder.FullName), nameof(folder));
                return entry;
            }

            /// <summary>
            /// A name that no entry in the folder has yet: the name itself, or "name (n).ext"
            /// </summary>
            private string FreeName(string name, ResourceDirectoryEntry parent, bool isFolder)
            {
                var siblings = (parent == null ? this.AllProjectDataManagers.AssetManager.Resources : parent.Children)
                    .Select(x => x.Name).ToList();
                var folder = this.FolderOf(parent).FullName;
                Func<string, bool> taken = n => siblings.Any(x => string.Equals(x, n, StringComparison.InvariantCultureIgnoreCase)) ||
                    File.Exists(Path.Combine(folder, n)) || Directory.Exists(Path.Combine(folder, n)) ||
                    parent == null && this.ManagedFiles.IsManagedFileName(n);

                if (!taken(name))
                    return name;

                var stem = isFolder ? name : Path.GetFileNameWithoutExtension(name);
                var extension = isFolder ? string.Empty : Path.GetExtension(name);
                for (int i = 1; ; i++)
                {
                    var candidate = string.Format("{0} ({1}){2}", stem, i, extension);
                    if (!taken(candidate))
                        return candidate;
                }
            }

            private ResourceEntry CopyInto(ResourceEntry entry, ResourceDirectoryEntry target, string name, ComponentManagerType role)
            {
                var assets = this.AllProjectDataManagers.AssetManager;
                var folder = this.FolderOf(target);

                if (entry is ResourceDirectoryEntry dir)
                {
                    var copy = assets.AddResourceDirectory(name, target, role);
                    foreach (var child in dir.Children.ToList())
                        this.CopyInto(child, copy, child.Name, role);
                    return copy;
                }
                if (entry is LinkedResourceFileEntry linked)
                    return assets.AddLinkedResourceFile(name, linked.RelativePath, target, role);

                var path = Path.Combine(folder.FullName, name);
                File.Copy(entry.CurrentFullPath, path);
                return assets.AddContainedResourceFile(new FileInfo(path), target, role);
            }

            /// <summary>
            /// Removes an entry and adds its replacement under the same key; the assets of the entry move to the replacement
            /// </summary>
            private ResourceEntry ReplaceEntry(ResourceEntry entry, Func<ResourceEntry> addReplacement)
            {
                var assets = this.AllProjectDataManagers.AssetManager;
                var oldAssets = assets.GetAssets(entry.Key).Select(x => (x.ContainedObjectId, x.ReferencingComponentIds.ToList())).ToList();
                var refs = this.DetachAssets(new[] { entry });
                var visibility = entry.Visibility;

                assets.RemoveResourceEntry(entry, false);
                var replacement = addReplacement();
                replacement.Visibility = visibility;
                foreach (var (objectId, components) in oldAssets)
                    foreach (var component in components)
                        assets.CreateAsset(component, replacement.Key, objectId);
                refs.ForEach(x => x.c.ReferencedAssets.Add(assets.CreateAsset(x.c.ID.LocalId, replacement.Key, x.a.ContainedObjectId)));
                return replacement;
            }

            /// <summary>
            /// Takes the assets of the entries from the components that reference them (before the entries leave the manager)
            /// </summary>
            private List<(Component c, Asset a)> DetachAssets(IEnumerable<ResourceEntry> entries)
            {
                var refs = entries.SelectMany(x => this.AllProjectDataManagers.AssetManager.GetAssets(x.Key).ToList()).SelectMany(a => a.ReferencingComponentIds
                    .Select(id => (c: this.AllProjectDataManagers.ComponentAndNetworkManager.GetByID(id), a))).Where(x => x.c != null).ToList();
                refs.ForEach(x => x.c.ReferencedAssets.Remove(x.a));
                return refs;
            }

            private string LinkRelativePath(FileInfo file)
            {
                var error = this.CanLinkAsResource(file);
                if (error != ResourceLocationError.None)
                    throw new ArgumentException(string.Format("The file cannot be linked at its location ({0})", error), nameof(file));

                var full = Path.GetFullPath(file.FullName);
                var folder = this.AllProjectDataManagers.AssetManager.PathsToResourceFiles.FindContainingFolder(full);
                return full.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            private FileInfo NewResourceFile(DirectoryInfo targetFolder, string name, string extension)
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new ArgumentException("A name is needed", nameof(name));
                if (!string.Equals(Path.GetExtension(name), "." + extension, StringComparison.InvariantCultureIgnoreCase))
                    name = name + "." + extension;

                var parent = this.DirectoryEntryOf(targetFolder);
                return new FileInfo(Path.Combine(this.FolderOf(parent).FullName, this.FreeName(name, parent, false)));
            }

            private ResourceFileEntry AddNewResourceFile(FileInfo file, DirectoryInfo targetFolder)
            {
                var entry = this.AllProjectDataManagers.AssetManager.AddContainedResourceFile(file, this.DirectoryEntryOf(targetFolder), this.CurrentRole);
                this.OnResourcesChanged();
                return entry;
            }

            private static bool IsSameOrBelow(ResourceDirectoryEntry entry, ResourceDirectoryEntry folder)
            {
                for (var p = entry; p != null; p = p.Parent)
                    if (p == folder)
                        return true;
                return false;
            }

            #endregion
        }
    }
}
