using ParameterStructure.Component;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// Manages the resources of a project and the assets that tie resources to components.
    /// 
    /// Resources are files and folders. Contained resources (<see cref="ContainedResourceFileEntry"/>,
    /// <see cref="ResourceDirectoryEntry"/>) lie inside the <see cref="WorkingDirectory"/>, in the folder of their parent
    /// entry. Linked resources (<see cref="LinkedResourceFileEntry"/>) lie outside of the project below one of the link
    /// folders (<see cref="PathsToResourceFiles"/>) and are stored relative to it. Every entry has a key that is unique
    /// within the manager.
    /// </summary>
    public class AssetManager
    {
        private readonly ObservableCollection<ResourceEntry> resources = new ObservableCollection<ResourceEntry>();
        private readonly Dictionary<int, ResourceEntry> entriesByKey = new Dictionary<int, ResourceEntry>();
        private readonly List<Asset> assets = new List<Asset>();
        private int nextKey = 0;
        private DirectoryInfo workingDirectory;

        /// <summary>
        /// The top-level resources
        /// </summary>
        public ResourceEntryCollection Resources { get; }

        /// <summary>
        /// The link folders under which linked resources are looked up
        /// </summary>
        public ResourcePathCollection PathsToResourceFiles { get; }

        /// <summary>
        /// The folder the contained resources are stored in (the folder the project is unpacked to)
        /// </summary>
        public DirectoryInfo WorkingDirectory
        {
            get { return this.workingDirectory; }
            set
            {
                this.workingDirectory = value;
                this.NotifyAllLocationsChanged();
            }
        }

        /// <summary>
        /// All assets
        /// </summary>
        public IEnumerable<Asset> Assets => this.assets;

        /// <summary>
        /// Creates an empty manager
        /// </summary>
        public AssetManager()
        {
            this.Resources = new ResourceEntryCollection(this.resources);
            this.PathsToResourceFiles = new ResourcePathCollection(this);
        }

        #region Lookup

        /// <summary>
        /// Returns the entry with the given key, at any depth
        /// </summary>
        /// <returns>The entry, or null</returns>
        public ResourceEntry GetResource(int key)
        {
            this.entriesByKey.TryGetValue(key, out var entry);
            return entry;
        }

        /// <summary>
        /// Returns all entries, at any depth, parents before their children
        /// </summary>
        public IEnumerable<ResourceEntry> GetAllResources()
        {
            var stack = new Stack<ResourceEntry>(this.resources.Reverse());
            while (stack.Count > 0)
            {
                var entry = stack.Pop();
                yield return entry;
                if (entry is ResourceDirectoryEntry dir)
                    foreach (var child in dir.ChildrenList.Reverse())
                        stack.Push(child);
            }
        }

        /// <summary>
        /// Returns the extension of a file resource. The file on disk is used when it exists, the entry's name otherwise.
        /// </summary>
        /// <param name="key">The key of the resource</param>
        /// <param name="withDot">True to include the leading '.'</param>
        /// <returns>The extension as written in the file name; empty for folders and unknown keys</returns>
        public string GetFileExtension(int key, bool withDot = false)
        {
            var entry = this.GetResource(key) as ResourceFileEntry;
            if (entry == null)
                return string.Empty;

            var path = entry.CurrentFullPath;
            var extension = path != ResourceEntry.UnknownPath && File.Exists(path) ? Path.GetExtension(path) : entry.Extension;
            return withDot ? extension : extension.TrimStart('.');
        }

        /// <summary>
        /// Returns the extension of a file resource (without '.') from the entry's name alone, without looking at the disk
        /// </summary>
        /// <param name="key">The key of the resource</param>
        /// <returns>The extension; empty for folders and unknown keys</returns>
        public string GetFileExtensionVeryFast(int key)
        {
            if (this.entriesByKey.TryGetValue(key, out var entry) && entry is ResourceFileEntry file)
                return file.Extension.TrimStart('.');
            return string.Empty;
        }

        /// <summary>
        /// Checks whether a file can be linked as a resource at its location
        /// </summary>
        /// <returns><see cref="ResourceLocationError.None"/> when it can be linked, the reasons otherwise</returns>
        public ResourceLocationError CanLinkAsResource(FileInfo file)
        {
            if (file == null)
                return ResourceLocationError.UnknownErr;

            var result = ResourceLocationError.None;
            var full = ResourcePathCollection.Normalize(file.FullName);
            if (this.workingDirectory != null && IsSameOrInside(full, ResourcePathCollection.Normalize(this.workingDirectory.FullName)))
                result |= ResourceLocationError.InOutputFolder;
            if (this.PathsToResourceFiles.FindContainingFolder(full) == null)
                result |= ResourceLocationError.NotUnderLinkedFolder;
            return result;
        }

        /// <summary>
        /// Checks whether an entry can get a new name
        /// </summary>
        /// <param name="newName">The new file or folder name</param>
        /// <returns>True when the name is a valid file name and no other entry in the same folder has it</returns>
        public bool CanRenameResourceEntry(ResourceEntry entry, string newName)
        {
            if (entry == null || entry.Manager != this || !IsValidName(newName))
                return false;
            return !this.SiblingList(entry.Parent).Any(x => x != entry && string.Equals(x.Name, newName, StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        #region Adding

        /// <summary>
        /// Registers a file that lies in the folder of <paramref name="parent"/> (the working directory for top-level
        /// entries) as a contained resource
        /// </summary>
        /// <param name="parent">The folder entry, or null for a top-level entry</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        /// <param name="key">The key to use (for example when a project is loaded); -1 for a new key</param>
        public ContainedResourceFileEntry AddContainedResourceFile(FileInfo file, ResourceDirectoryEntry parent, ComponentManagerType userWithWritingAccess, int key = -1)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            this.CheckParent(parent);

            var folder = parent == null ? this.workingDirectory?.FullName : parent.CurrentFullPath;
            if (folder == null || folder == ResourceEntry.UnknownPath)
                throw new InvalidOperationException("The folder for contained resources is not known");
            if (!string.Equals(ResourcePathCollection.Normalize(file.DirectoryName), ResourcePathCollection.Normalize(folder), StringComparison.InvariantCultureIgnoreCase))
                throw new ArgumentException("A contained file has to lie in the folder of its parent entry", nameof(file));

            var entry = new ContainedResourceFileEntry(file.Name, userWithWritingAccess);
            this.Register(entry, parent, key);
            return entry;
        }

        /// <summary>
        /// Registers a file below one of the link folders as a linked resource
        /// </summary>
        /// <param name="parent">The folder entry the link is shown in, or null for a top-level entry</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        public LinkedResourceFileEntry AddLinkedResourceFile(FileInfo file, ResourceDirectoryEntry parent, ComponentManagerType userWithWritingAccess)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            this.CheckParent(parent);

            var relativePath = this.GetLinkRelativePath(file);
            var entry = new LinkedResourceFileEntry(file.Name, relativePath, userWithWritingAccess);
            this.Register(entry, parent, -1);
            return entry;
        }

        /// <summary>
        /// Registers a linked resource by its path relative to the link folders, for example when a project is loaded. The
        /// file does not have to exist.
        /// </summary>
        /// <param name="name">The displayed name</param>
        /// <param name="relativePath">The path relative to a link folder</param>
        /// <param name="parent">The folder entry the link is shown in, or null for a top-level entry</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        /// <param name="key">The key to use; -1 for a new key</param>
        public LinkedResourceFileEntry AddLinkedResourceFile(string name, string relativePath, ResourceDirectoryEntry parent, ComponentManagerType userWithWritingAccess, int key = -1)
        {
            if (string.IsNullOrEmpty(relativePath) || Path.IsPathRooted(relativePath))
                throw new ArgumentException("A relative path is needed", nameof(relativePath));
            this.CheckParent(parent);

            var entry = new LinkedResourceFileEntry(name, relativePath, userWithWritingAccess);
            this.Register(entry, parent, key);
            return entry;
        }

        /// <summary>
        /// Registers a folder inside the folder of <paramref name="parent"/> (the working directory for top-level entries).
        /// The folder is created on disk when it does not exist.
        /// </summary>
        /// <param name="name">The folder name</param>
        /// <param name="parent">The parent folder entry, or null for a top-level entry</param>
        /// <param name="userWithWritingAccess">The role that may change the folder</param>
        /// <param name="key">The key to use (for example when a project is loaded); -1 for a new key</param>
        public ResourceDirectoryEntry AddResourceDirectory(string name, ResourceDirectoryEntry parent, ComponentManagerType userWithWritingAccess, int key = -1)
        {
            if (!IsValidName(name))
                throw new ArgumentException("The folder name is not valid", nameof(name));
            this.CheckParent(parent);

            var folder = parent == null ? this.workingDirectory?.FullName : parent.CurrentFullPath;
            if (folder == null || folder == ResourceEntry.UnknownPath)
                throw new InvalidOperationException("The folder for contained resources is not known");

            Directory.CreateDirectory(Path.Combine(folder, name));
            var entry = new ResourceDirectoryEntry(name, userWithWritingAccess);
            this.Register(entry, parent, key);
            return entry;
        }

        #endregion

        #region Changing

        /// <summary>
        /// Renames an entry. Contained files and folders are renamed on disk as well; for a linked file only the displayed
        /// name changes.
        /// </summary>
        public void RenameResourceEntry(ResourceEntry entry, string newName)
        {
            if (!this.CanRenameResourceEntry(entry, newName))
                throw new ArgumentException("The entry cannot get this name", nameof(newName));
            if (entry.Name == newName)
                return;

            if (!(entry is LinkedResourceFileEntry) && entry.Exists)
            {
                var oldPath = entry.CurrentFullPath;
                var newPath = Path.Combine(Path.GetDirectoryName(oldPath), newName);
                MoveOnDisk(entry, oldPath, newPath);
            }
            entry.Name = newName;
        }

        /// <summary>
        /// Moves an entry into another folder entry (or to the top level). Contained files and folders are moved on disk
        /// as well.
        /// </summary>
        /// <param name="target">The new parent folder entry, or null for the top level</param>
        public void MoveResourceEntry(ResourceEntry entry, ResourceDirectoryEntry target)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            if (entry.Manager != this)
                throw new ArgumentException("The entry belongs to another manager", nameof(entry));
            this.CheckParent(target);
            if (entry.Parent == target)
                return;
            for (var p = target; p != null; p = p.Parent)
                if (p == entry)
                    throw new ArgumentException("A folder cannot be moved into itself", nameof(target));
            if (this.SiblingList(target).Any(x => string.Equals(x.Name, entry.Name, StringComparison.InvariantCultureIgnoreCase)))
                throw new ArgumentException("The target folder already contains an entry with this name", nameof(target));

            if (!(entry is LinkedResourceFileEntry) && entry.Exists)
            {
                var folder = target == null ? this.workingDirectory?.FullName : target.CurrentFullPath;
                if (folder == null || folder == ResourceEntry.UnknownPath)
                    throw new InvalidOperationException("The target folder is not known");
                MoveOnDisk(entry, entry.CurrentFullPath, Path.Combine(folder, entry.Name));
            }

            this.SiblingList(entry.Parent).Remove(entry);
            entry.Parent = target;
            this.SiblingList(target).Add(entry);
            entry.NotifyLocationChanged();
        }

        /// <summary>
        /// Points a linked entry to another file below the link folders
        /// </summary>
        /// <param name="file">The new file</param>
        public void ReplaceLinkedResourceFile(LinkedResourceFileEntry entry, FileInfo file)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            entry.RelativePath = this.GetLinkRelativePath(file);
        }

        /// <summary>
        /// Removes an entry (a folder with all its content) together with the assets of the removed resources
        /// </summary>
        /// <param name="deleteContainedFiles">True to delete contained files and folders from disk as well. Linked files
        /// are never deleted.</param>
        /// <returns>True when the entry belonged to this manager</returns>
        public bool RemoveResourceEntry(ResourceEntry entry, bool deleteContainedFiles)
        {
            if (entry == null || entry.Manager != this)
                return false;

            if (deleteContainedFiles && !(entry is LinkedResourceFileEntry) && entry.Exists)
            {
                // Linked files inside a contained folder live elsewhere and stay untouched
                if (entry is ResourceDirectoryEntry)
                    Directory.Delete(entry.CurrentFullPath, true);
                else
                    File.Delete(entry.CurrentFullPath);
            }

            var removed = new List<ResourceEntry> { entry };
            if (entry is ResourceDirectoryEntry dir)
                removed.AddRange(this.Descendants(dir));

            this.SiblingList(entry.Parent).Remove(entry);
            foreach (var r in removed)
            {
                this.entriesByKey.Remove(r.Key);
                this.assets.RemoveAll(a => a.ResourceKey == r.Key);
                r.Manager = null;
            }
            entry.Parent = null;
            return true;
        }

        /// <summary>
        /// Removes all entries, assets and link folders (nothing is deleted on disk)
        /// </summary>
        public void Clear()
        {
            foreach (var entry in this.resources.ToList())
                this.RemoveResourceEntry(entry, false);
            foreach (var path in this.PathsToResourceFiles.ToList())
                this.PathsToResourceFiles.Remove(path);
            this.assets.Clear();
            this.nextKey = 0;
        }

        #endregion

        #region Assets

        /// <summary>
        /// Ties a resource (or a part of it) to a component. Components referencing the same part share one asset.
        /// </summary>
        /// <param name="componentId">The id of the component</param>
        /// <param name="resourceKey">The key of the resource</param>
        /// <param name="containedObjectId">The part of the resource (page, element id); empty for the whole resource</param>
        public Asset CreateAsset(long componentId, int resourceKey, string containedObjectId)
        {
            if (this.GetResource(resourceKey) == null)
                throw new ArgumentException("There is no resource with this key", nameof(resourceKey));

            containedObjectId = containedObjectId ?? string.Empty;
            var asset = this.assets.FirstOrDefault(x => x.ResourceKey == resourceKey && x.ContainedObjectId == containedObjectId);
            if (asset == null)
            {
                asset = new Asset(this, resourceKey, containedObjectId);
                this.assets.Add(asset);
            }
            if (!asset.ReferencingComponentIdsList.Contains(componentId))
                asset.ReferencingComponentIdsList.Add(componentId);
            return asset;
        }

        /// <summary>
        /// Releases the tie between a component and an asset. An asset that no component references any more is removed.
        /// </summary>
        /// <param name="componentId">The id of the component</param>
        /// <returns>True when the component referenced the asset</returns>
        public bool RemoveAsset(Asset asset, long componentId)
        {
            if (asset == null || asset.Manager != this)
                return false;
            bool removed = asset.ReferencingComponentIdsList.Remove(componentId);
            if (asset.ReferencingComponentIdsList.Count == 0)
                this.assets.Remove(asset);
            return removed;
        }

        /// <summary>
        /// Returns the assets of a resource
        /// </summary>
        /// <param name="resourceKey">The key of the resource</param>
        public IEnumerable<Asset> GetAssets(int resourceKey)
        {
            return this.assets.Where(x => x.ResourceKey == resourceKey);
        }

        #endregion

        #region Helpers

        internal void OnLinkFoldersChanged()
        {
            this.NotifyAllLocationsChanged();
        }

        /// <summary>
        /// True when <paramref name="path"/> equals <paramref name="folder"/> or lies inside it (both full paths, compared
        /// without case)
        /// </summary>
        internal static bool IsSameOrInside(string path, string folder)
        {
            if (string.Equals(path, folder, StringComparison.InvariantCultureIgnoreCase))
                return true;
            var prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsValidName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name != "." && name != "..";
        }

        private string GetLinkRelativePath(FileInfo file)
        {
            var full = ResourcePathCollection.Normalize(file.FullName);
            var error = this.CanLinkAsResource(file);
            if (error != ResourceLocationError.None)
                throw new ArgumentException(string.Format("The file cannot be linked at its location ({0})", error), nameof(file));

            var folder = this.PathsToResourceFiles.FindContainingFolder(full);
            return full.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private void CheckParent(ResourceDirectoryEntry parent)
        {
            if (parent != null && parent.Manager != this)
                throw new ArgumentException("The parent entry belongs to another manager", nameof(parent));
        }

        private ObservableCollection<ResourceEntry> SiblingList(ResourceDirectoryEntry parent)
        {
            return parent == null ? this.resources : parent.ChildrenList;
        }

        private IEnumerable<ResourceEntry> Descendants(ResourceDirectoryEntry dir)
        {
            foreach (var child in dir.ChildrenList)
            {
                yield return child;
                if (child is ResourceDirectoryEntry sub)
                    foreach (var d in this.Descendants(sub))
                        yield return d;
            }
        }

        private void Register(ResourceEntry entry, ResourceDirectoryEntry parent, int key)
        {
            if (this.SiblingList(parent).Any(x => string.Equals(x.Name, entry.Name, StringComparison.InvariantCultureIgnoreCase)))
                throw new ArgumentException(string.Format("The folder already contains an entry named \"{0}\"", entry.Name));
            if (key >= 0 && this.entriesByKey.ContainsKey(key))
                throw new ArgumentException(string.Format("The key {0} is already in use", key), nameof(key));

            entry.Key = key >= 0 ? key : this.nextKey;
            this.nextKey = Math.Max(this.nextKey, entry.Key + 1);
            entry.Manager = this;
            entry.Parent = parent;
            this.entriesByKey.Add(entry.Key, entry);
            this.SiblingList(parent).Add(entry);
        }

        private static void MoveOnDisk(ResourceEntry entry, string oldPath, string newPath)
        {
            if (string.Equals(oldPath, newPath, StringComparison.InvariantCulture))
                return;
            if (entry is ResourceDirectoryEntry)
                Directory.Move(oldPath, newPath);
            else
                File.Move(oldPath, newPath);
        }

        private void NotifyAllLocationsChanged()
        {
            foreach (var entry in this.resources)
                entry.NotifyLocationChanged();
        }

        #endregion
    }
}
