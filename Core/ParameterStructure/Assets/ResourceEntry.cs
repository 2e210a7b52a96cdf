using ParameterStructure.Component;
using SIMULTAN.Util;
using System.IO;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// A file or folder registered as a resource of a project in an <see cref="AssetManager"/>. Entries are created,
    /// renamed, moved and removed through their manager.
    /// </summary>
    public abstract class ResourceEntry : PropertyChangedBase
    {
        /// <summary>
        /// The text of <see cref="CurrentFullPath"/> when the entry cannot be located on disk
        /// </summary>
        public const string UnknownPath = "?";

        /// <summary>
        /// The key of the entry, unique within its manager (-1 while the entry belongs to no manager)
        /// </summary>
        public int Key { get; internal set; } = -1;

        /// <summary>
        /// The manager the entry belongs to
        /// </summary>
        public AssetManager Manager { get; internal set; }

        /// <summary>
        /// The folder entry containing this entry; null for top-level entries
        /// </summary>
        public ResourceDirectoryEntry Parent { get; internal set; }

        /// <summary>
        /// The file or folder name, including the extension. Changed through <see cref="AssetManager.RenameResourceEntry"/>.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            internal set
            {
                if (this.SetProperty(ref this.name, value))
                {
                    this.NotifyPropertyChanged(nameof(NameWithoutExtension));
                    this.NotifyLocationChanged();
                }
            }
        }
        private string name;

        /// <summary>
        /// The name without its extension
        /// </summary>
        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(this.name ?? string.Empty);

        /// <summary>
        /// Who may see the resource
        /// </summary>
        public ComponentVisibility Visibility
        {
            get { return this.visibility; }
            set { this.SetProperty(ref this.visibility, value); }
        }
        private ComponentVisibility visibility;

        /// <summary>
        /// The role that may change the resource
        /// </summary>
        public ComponentManagerType UserWithWritingAccess
        {
            get { return this.userWithWritingAccess; }
            set { this.SetProperty(ref this.userWithWritingAccess, value); }
        }
        private ComponentManagerType userWithWritingAccess;

        /// <summary>
        /// The full path of the file or folder on disk, or <see cref="UnknownPath"/> when it cannot be located
        /// </summary>
        public abstract string CurrentFullPath { get; }

        /// <summary>
        /// The path relative to the folder the entry is stored under (the working directory for contained entries, a link
        /// folder for linked ones)
        /// </summary>
        public abstract string CurrentRelativePath { get; }

        /// <summary>
        /// True when the file or folder exists on disk
        /// </summary>
        public abstract bool Exists { get; }

        /// <summary>
        /// Initializes the entry
        /// </summary>
        /// <param name="name">The file or folder name</param>
        /// <param name="userWithWritingAccess">The role that may change the resource</param>
        protected ResourceEntry(string name, ComponentManagerType userWithWritingAccess)
        {
            this.name = name;
            this.userWithWritingAccess = userWithWritingAccess;
        }

        /// <summary>
        /// Announces that the location (and so <see cref="CurrentFullPath"/>, <see cref="CurrentRelativePath"/> and
        /// <see cref="Exists"/>) may have changed
        /// </summary>
        internal virtual void NotifyLocationChanged()
        {
            this.NotifyPropertyChanged(nameof(CurrentFullPath));
            this.NotifyPropertyChanged(nameof(CurrentRelativePath));
            this.NotifyPropertyChanged(nameof(Exists));
        }

        /// <summary>
        /// The path of the folder that contained entries directly inside this entry's parent are stored in
        /// </summary>
        /// <returns>The full folder path, or null when the manager has no working directory</returns>
        internal string ContainingFolderPath()
        {
            if (this.Parent != null)
            {
                var parentPath = this.Parent.CurrentFullPath;
                return parentPath == UnknownPath ? null : parentPath;
            }
            return this.Manager?.WorkingDirectory?.FullName;
        }

        /// <summary>
        /// The path relative to the working directory built from the names of the parent folders
        /// </summary>
        internal string ContainedRelativePath()
        {
            return this.Parent == null ? this.name : Path.Combine(this.Parent.ContainedRelativePath(), this.name);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.name, this.Key);
        }
    }
}
