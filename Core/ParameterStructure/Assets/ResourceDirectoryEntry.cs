using ParameterStructure.Component;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// A read-only view of resource entries whose <see cref="CollectionChanged"/> event is public
    /// </summary>
    public class ResourceEntryCollection : ReadOnlyObservableCollection<ResourceEntry>
    {
        /// <summary>
        /// Creates a view of the given list
        /// </summary>
        /// <param name="list">The list to show</param>
        public ResourceEntryCollection(ObservableCollection<ResourceEntry> list) : base(list) { }

        /// <summary>
        /// Raised when entries are added or removed
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
    }

    /// <summary>
    /// A folder inside the project (below the working directory of the <see cref="AssetManager"/>) that groups resources
    /// </summary>
    public class ResourceDirectoryEntry : ResourceEntry
    {
        internal ObservableCollection<ResourceEntry> ChildrenList { get; } = new ObservableCollection<ResourceEntry>();

        /// <summary>
        /// The entries in this folder
        /// </summary>
        public ResourceEntryCollection Children { get; }

        /// <inheritdoc />
        public override string CurrentFullPath
        {
            get
            {
                var folder = this.ContainingFolderPath();
                return folder == null ? UnknownPath : Path.Combine(folder, this.Name);
            }
        }

        /// <inheritdoc />
        public override string CurrentRelativePath => this.ContainedRelativePath();

        /// <inheritdoc />
        public override bool Exists
        {
            get
            {
                var path = this.CurrentFullPath;
                return path != UnknownPath && Directory.Exists(path);
            }
        }

        /// <summary>
        /// Creates a new folder entry. Add it with <see cref="AssetManager.AddResourceDirectory"/>.
        /// </summary>
        /// <param name="name">The folder name</param>
        /// <param name="userWithWritingAccess">The role that may change the folder</param>
        public ResourceDirectoryEntry(string name, ComponentManagerType userWithWritingAccess) : base(name, userWithWritingAccess)
        {
            this.Children = new ResourceEntryCollection(this.ChildrenList);
        }

        /// <inheritdoc />
        internal override void NotifyLocationChanged()
        {
            base.NotifyLocationChanged();
            // Contained children are located through this folder
            foreach (var child in this.ChildrenList)
                child.NotifyLocationChanged();
        }
    }
}
