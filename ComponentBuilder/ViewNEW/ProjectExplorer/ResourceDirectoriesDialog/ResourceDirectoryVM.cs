using SIMULTAN.UI;
using System.IO;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceDirectoriesDialog
{
    /// <summary>
    /// This class represents a resource directory
    /// </summary>
    public class ResourceDirectoryVM : ViewModelBase
    {
        /// <summary>
        /// Identifier for resource folders
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Full Path to the resource folder
        /// </summary>
        public string Path { get { return directory.FullName; } }

        /// <summary>
        /// Path is built from this DirectoryInfo, so it may differ from Key, which is the string
        /// exactly as passed in.
        /// </summary>
        private DirectoryInfo directory;

        private bool isSelected;
        /// <summary>
        /// Marks an entry as selected
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Must notify so the selection bound two-way in the list stays in step with this
                // value.
                NotifyPropertyChanged(nameof(IsSelected)); // Must notify so, the remove folder command can be enabled
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ResourceDirectoryVM"/>
        /// </summary>
        /// <param name="path">Full path to the directory</param>
        public ResourceDirectoryVM(string path)
        {
            // The DirectoryInfo is created without touching the disk, so a missing folder still
            // gives an entry.
            this.directory = new DirectoryInfo(path);
            // Key stays the raw string so it matches the entries of the asset manager's path list
            // exactly.
            this.Key = path;
        }
    }
}
