using ParameterStructure.Component;
using System.ComponentModel;
using System.IO;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// A file or folder registered as a resource of a project in an <see cref="AssetManager"/>. Entries are created,
    /// renamed, moved and removed through their manager.
    /// </summary>
    public abstract class ResourceEntry : INotifyPropertyChanged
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
                if (this.name != value)
                {
                    this.name = value;
                    this.NotifyPropertyChanged(nameof(Name));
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
            set
            {
                if (this.visibility != value)
                {
                    this.visibility = value;
                    this.NotifyPropertyChanged(nameof(Visibility));
                }
            }
        }
        private ComponentVisibility visibility;

        /// <summary>
        /// The role that may change the resource
        /// </summary>
        public ComponentManagerType UserWithWritingAccess
        {
            get { return this.userWithWritingAccess; }
            set
            {
                if (this.userWithWritingAccess != value)
                {
                    this.userWithWritingAccess = value;
                    this.NotifyPropertyChanged(nameof(UserWithWritingAccess));
                }
            }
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
        /// Raised when a property changes. <see cref="Exists"/> and <see cref="CurrentFullPath"/> are announced whenever
        /// the location of the entry may have changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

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
        /// Raises <see cref="PropertyChanged"/>
        /// </summary>
        /// <param name="property">The changed property</param>
        protected void NotifyPropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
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
